// Stand-in for I2 Localization's eSpreadsheetUpdateMode: how an imported spreadsheet meets the terms already held.
namespace I2.Loc
{
	public enum eSpreadsheetUpdateMode
	{
		Replace,
		Merge
	}
}
