/// <summary>
/// Builds its own pier layer one step above sea level on the chosen tile and stands on it. It
/// removes that layer on destruction if the layer is still a pier, and always reports it cannot be
/// removed.
/// </summary>
public class Pier : Structure {

    public override void OnCreation(Player owner, Building parentBuilding, FloorTileLayer layer, FloorIntVector2 rotation) {
        FloorTileLayer pierLayer = layer.parentTile.AddPierLayer(FloorData.seaLevel + 1, null);
        base.OnCreation(owner, parentBuilding, pierLayer, rotation);
    }

    protected override void OnDestroy() {
        if(occupierData.mainBaseLayer.type == FloorTileLayer.Type.PIER) {
            occupierData.mainBaseLayer.parentTile.RemoveLayer(null, occupierData.mainBaseLayer);
        }

        base.OnDestroy();
    }

    public override bool CanRemove(out ValidityResultType resultType) {
        resultType = ValidityResultType.None;
        return false;
    }
}
