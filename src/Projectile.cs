
/// <summary>
/// A building-fired entity moved each update by its direct locomotor. On arrival it deals its
/// damage to targetBuilding only if that building still stands, is not being deconstructed and has
/// an owner, then destroys itself either way. Its owner is copied from the source building. Both
/// buildings are saved as UIds, -1 meaning none, and are resolved before the base post-deserialise
/// step.
/// </summary>
public class Projectile : Entity
{
	public Building sourceBuilding { get; private set; }

	private int ppSourceBuildingUId;

	public Building targetBuilding;

	private int ppTargetBuildingUId;

	public bool isFirst;

	private int damage;

	public ProjectileID typeId;

	public override byte byteTypeId
	{
		get
		{
			return (byte)typeId;
		}
		set
		{
			typeId = (ProjectileID)value;
		}
	}

	/// <summary>
	/// ownerBuilding must be non-null because its owner is read; targetBuilding is assigned
	/// separately through its public field.
	/// </summary>
	public void OnCreation(Building ownerBuilding, bool isFirst, int damage)
	{
		sourceBuilding = ownerBuilding;
		this.isFirst = isFirst;
		this.damage = damage;
		SetOwner(ownerBuilding.ownerData.owner);
		CreateDirectLocomotor();
		SetDirty(EntityDirtyType.POSITION);
		base.OnCreation();
	}

	public override void OnPostDeserialise()
	{
		if (ppSourceBuildingUId > -1)
		{
			sourceBuilding = Game.instance.GetEntityByUId<Building>(ppSourceBuildingUId);
		}
		if (ppTargetBuildingUId > -1)
		{
			targetBuilding = Game.instance.GetEntityByUId<Building>(ppTargetBuildingUId);
		}
		base.OnPostDeserialise();
	}

	public override void ReachDestination()
	{
		// If any of these checks fails, no hit is dealt, but the projectile is still destroyed
		// below.
		if (targetBuilding != null && !targetBuilding.isDestroyed && !targetBuilding.IsUnderDeconstruction() && targetBuilding.ownerData.owner != Player.noone)
		{
			targetBuilding.militaryData.TakeHit(this, isFirst, damage);
		}
		Game.instance.DestroyProjectile(this);
	}

	public override void CustomUpdate()
	{
		directLocomotorData.CustomUpdate();
	}

	public override string ToString()
	{
		return "[Projectile(" + uid + ")";
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(sourceBuilding?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(targetBuilding?.uid ?? (-1), buffer, offset);
		offset = DataEncoder.Encode(isFirst, buffer, offset);
		offset = DataEncoder.Encode(damage, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out ppSourceBuildingUId, buffer, offset);
		offset = DataEncoder.Decode(out ppTargetBuildingUId, buffer, offset);
		// isFirst and damage are stored only from bundle version 89 on; older saves keep false and
		// 0.
		if (Game.instance.currentBundleVersion >= 89)
		{
			offset = DataEncoder.Decode(out isFirst, buffer, offset);
			offset = DataEncoder.Decode(out damage, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}
