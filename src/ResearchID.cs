/// <summary>
/// Research ids used as Tech_Researched requirement targets by the older production building infos.
/// </summary>
public enum ResearchID
{
	Masonry,
	Cellarwork,
	Brewing,
}
