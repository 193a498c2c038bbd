/// <summary>
/// Tech research setting, with NONE as zero and ALL as one.
/// </summary>
public enum GameSettingTechResearch
{
	NONE,
	ALL
}
