// Stand-in for RoslynCSharp's ScriptAssembly (the engine plug-in loader is not rebuilt): wraps an
// assembly loaded by ScriptDomain and hands out the loaded System.Reflection.Assembly.
using System.Reflection;

namespace RoslynCSharp
{
	public class ScriptAssembly
	{
		public ScriptDomain Domain { get; }

		public Assembly SystemAssembly { get; }

		internal ScriptAssembly(ScriptDomain domain, Assembly systemAssembly)
		{
			Domain = domain;
			SystemAssembly = systemAssembly;
		}
	}
}
