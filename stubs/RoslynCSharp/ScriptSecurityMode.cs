// Stand-in for RoslynCSharp's ScriptSecurityMode (the engine plug-in loader is not rebuilt): the
// security choice passed when an assembly is loaded; the stand-in does no code security checks.
namespace RoslynCSharp
{
	public enum ScriptSecurityMode
	{
		UseSettings = 0,
		EnsureLoad = 1,
		EnsureSecurity = 2,
	}
}
