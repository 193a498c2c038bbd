public class SheepFieldRender : AnimalFieldRender
{
	/// <summary>
	/// Left empty, so sheep fields never draw fence posts.
	/// </summary>
	protected override void CreateFences(bool isTriggerNeighbours = true)
	{
	}
}
