/// <summary>
/// Renames any entity by uid.
/// </summary>
public class ChangeEntityNameUserCommand : UserCommand
{
    int entityUId;
    string name = null;

    public override byte byteTypeId { get { return Guid; } set { } } // Do nothing, only a getter is implemented

    public ChangeEntityNameUserCommand()
    {
    }

    /// <summary>
    /// The entity must be non-null, because its uid is read straight away.
    /// </summary>
    public ChangeEntityNameUserCommand(Entity entity, string name)
    {
        this.entityUId = entity.uid;
        this.name = name;
    }

    public override bool Process()
    {
        Entity entity = Game.instance.GetEntityByUId<Entity>(entityUId);

        if (entity == null)
            return false;

        // The second argument is passed as true for every rename made through a command.
        entity.SetName(name, true);

        return true;
    }

    public override FloorTileLayer GetFocusLayer()
    {
		Entity entityToFocusOn = Game.instance.GetEntityByUId<Entity>(this.entityUId);
		if (entityToFocusOn == null)
			return null;

		// Units are focused by their current layer and buildings by their main base layer. Any
		// other entity type returns null.
		if (entityToFocusOn.type == EntityInfo.Type.UNIT)
			return (entityToFocusOn as Unit).locomotorData.currentLayer;
		else if (entityToFocusOn.type == EntityInfo.Type.BUILDING)
			return (entityToFocusOn as Building).occupierData.mainBaseLayer;

		return null;
    }

    public override string ToString()
    {
        return string.Format("{0} - entityUId: {1}, name: {2}", base.ToString(), entityUId, name);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        // The uid comes first and then the name, matching Deserialise.
        offset = DataEncoder.Encode(entityUId, buffer, offset);
        offset = DataEncoder.Encode(name, buffer, offset);

        // we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Serialise(buffer, offset);
        return offset;
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out entityUId, buffer, offset);
        offset = DataEncoder.Decode(out name, buffer, offset);

		// we need this line to base the serialisation of the base class UserCommand as well
        offset = base.Deserialise(buffer, offset);
        return offset;
    }

    public const byte Guid = 57;
}
