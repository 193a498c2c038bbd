/*
 * Each property looks up its translation by a fixed key on every read, so the text follows the
 * current language.
 */
namespace I2.Loc
{
	public static class ScriptLocalization
	{
		public static string AnyAmount 		{ get{ return LocalizationManager.GetTranslation ("AnyAmount"); } }
		public static string EntityInfoSelectResources 		{ get{ return LocalizationManager.GetTranslation ("EntityInfoSelectResources"); } }
		public static string MaximumShort 		{ get{ return LocalizationManager.GetTranslation ("MaximumShort"); } }
	}
}
