/// <summary>
/// Entity event carrying the scoring player, an amount and a source entity. The constructor assigns
/// no event type.
/// </summary>
public class VictoryPointScoredEvent : EntityEvent
{
	public Player player;

	public int amount;

	public Entity sourceEntity;

	public VictoryPointScoredEvent()
	{
	}
}
