/// <summary>
/// Records the game tick at which its entity was created, taken in OnCreation. It writes that tick
/// ahead of the base component's data, so Deserialise must read it first.
/// </summary>
public class EntityLifetimeStatsData : EntityDataComponent
{
    public int creationTick;

	public EntityLifetimeStatsData ()
	{
        typeId = EntityDataComponent.TypeID.Lifetime_Stats;
    }


    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);

        creationTick = Game.instance.gameTick;
    }


    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(creationTick, buffer, offset);

        return base.Serialise(buffer, offset);
    }


    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out creationTick, buffer, offset);

        return base.Deserialise(buffer, offset);
    }
}
