/// <summary>
/// Sets a pier on its main tile at that tile's low height. Disables the collider for entities whose
/// uid is not positive.
/// </summary>
public class PierRender : StructureRender
{
	public override void OnCreation(Entity pier)
	{
		base.OnCreation(pier);
		if (pier.uid <= 0)
		{
			GetComponent<UnityEngine.Collider>().enabled = false;
		}
		OnPositionUpdated();
	}

	protected override void OnPositionUpdated()
	{
		GameRender.instance.floorRender.SetGroundLocationDirect(base.transform, entity.occupierData.mainBaseLayer, entity.occupierData.mainBaseLayer.lowHeight);
	}
}
