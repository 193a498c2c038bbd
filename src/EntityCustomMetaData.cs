/// <summary>
/// Holds an entity's display name and a flag saying whether that name is custom. It writes the
/// name, then the flag, then the base type id. Bundles older than version 315 carry no flag, so
/// isCustom keeps whatever value it already had.
/// </summary>
public class EntityCustomMetaData : EntityDataComponent
{
	public string name;

	public bool isCustom;

	public EntityCustomMetaData()
	{
		typeId = TypeID.Custom_Meta;
	}

	public void SetName(string newName, bool isCustom)
	{
		name = newName;
		this.isCustom = isCustom;
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(name, buffer, offset);
		offset = DataEncoder.Encode(isCustom, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out name, buffer, offset);
		if (Game.instance.currentBundleVersion >= 315)
		{
			offset = DataEncoder.Decode(out isCustom, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
