// Stand-in for RoslynCSharp's ScriptDomain (the engine plug-in loader is not rebuilt): a named
// domain that loads a mod's compiled .dll with System.Reflection.Assembly.LoadFrom into the
// running process (this runtime has a single application domain, which SandboxDomain returns).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RoslynCSharp
{
	public class ScriptDomain
	{
		private readonly List<ScriptAssembly> loadedAssemblies = new List<ScriptAssembly>();

		public string Name { get; }

		public AppDomain SandboxDomain => AppDomain.CurrentDomain;

		public IReadOnlyList<ScriptAssembly> Assemblies => loadedAssemblies;

		private ScriptDomain(string name)
		{
			Name = name;
		}

		public static ScriptDomain CreateDomain(string domainName, bool initCompiler = true, bool makeActiveDomain = true, AppDomain appDomain = null)
		{
			return new ScriptDomain(domainName);
		}

		/// <summary>
		/// False (with no assembly) when the file is missing or is not a loadable assembly.
		/// </summary>
		public bool TryLoadAssembly(string fullPath, out ScriptAssembly result, ScriptSecurityMode securityMode = ScriptSecurityMode.UseSettings)
		{
			result = null;
			if (string.IsNullOrEmpty(fullPath) || !File.Exists(fullPath))
			{
				return false;
			}

			try
			{
				result = new ScriptAssembly(this, Assembly.LoadFrom(fullPath));
			}
			catch (BadImageFormatException)
			{
				return false;
			}
			catch (FileLoadException)
			{
				return false;
			}

			loadedAssemblies.Add(result);
			return true;
		}
	}
}
