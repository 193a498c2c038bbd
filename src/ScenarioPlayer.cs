/// <summary>
/// Describes one scenario participant: name, colour, whether it is the human player, AI settings,
/// starting cash, team and HQ start position. The position is held as a layer reference plus
/// rotation after loading or outside the map editor, or as a live start marker utility in the map
/// editor, where CreateStartMarker clears the reference. Serialise takes the position from the
/// marker when one exists, and OnPostDeserialise turns a loaded reference back into a marker.
/// </summary>
public class ScenarioPlayer : ISerialisable {
    public string name;
    public PlayerColourId colourId;
    public bool isPlayer;
    public ScenarioPlayerAIConfig aiConfig;
    public int startingCashMoney;

    public FloorTileLayerRef hqStartingLayerRef;
    public FloorIntVector2 hqRotation;

    private ScenarioPlayerStartMarker startMarker;

    /// <summary>
    /// Not written by Serialise, so it is not kept across a save and load.
    /// </summary>
    public int networkPlayerID;
    public int teamId;

    /// <summary>
    /// Acts only when a start layer was loaded; outside the map editor CreateStartMarker does
    /// nothing and the reference is kept.
    /// </summary>
    public void OnPostDeserialise() {
        if (hqStartingLayerRef != null) {
            CreateStartMarker(Game.instance.floorData.GetFloorTileLayerByRef(hqStartingLayerRef), hqRotation);
        }
    }

    public void OnDestroy() {
        if (startMarker != null) {
            Game.instance.DestroyUtility(startMarker);
        }
    }

    public ScenarioPlayerStartMarker GetStartMarker() {
        return startMarker;
    }

    /// <summary>
    /// In map editor mode the new marker becomes the source of the position, so the stored
    /// reference is cleared; in every other mode nothing changes.
    /// </summary>
    public void CreateStartMarker(FloorTileLayer layer, FloorIntVector2 rotation) {
        if (Game.instance.mode == Game.Mode.MAP_EDITOR) {
            hqStartingLayerRef = null;
            startMarker = Game.instance.CreateUtility(UtilityID.Scenario_Player_Start_Marker, layer, rotation) as ScenarioPlayerStartMarker;
            startMarker.scenarioPlayer = this;
            startMarker.CreateRender();
        }
    }

    public override string ToString() {
        return string.Format("ScenarioPlayer[{0}] - isPlayer: {1}", name, isPlayer);
    }

    #region Serialisation
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(name, buffer, offset);
        offset = DataEncoder.Encode(colourId, buffer, offset);
        offset = DataEncoder.Encode(isPlayer, buffer, offset);

        // Refreshes the stored reference from the marker, so serialising also updates
        // hqStartingLayerRef.
        if (startMarker != null) {
            hqStartingLayerRef = startMarker.occupierData.mainBaseLayer.GetRef();
        }

        offset = DataEncoder.EncodeObj(
            hqStartingLayerRef != null
            ? hqStartingLayerRef
            : startMarker != null
            ? startMarker.occupierData.mainBaseLayer.GetRef()
            : null,
            buffer, offset);

        offset = DataEncoder.EncodeRotation(
            startMarker != null 
            ? startMarker.occupierData.rotation 
            : hqRotation,
            buffer, offset);

        offset = DataEncoder.EncodeObj(aiConfig, buffer, offset);
        offset = DataEncoder.Encode(startingCashMoney, buffer, offset);

        offset = DataEncoder.Encode(teamId, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out name, buffer, offset);
        offset = DataEncoder.Decode(out colourId, buffer, offset);
        offset = DataEncoder.Decode(out isPlayer, buffer, offset);
        offset = DataEncoder.DecodeObj(out hqStartingLayerRef, buffer, offset);
        offset = DataEncoder.DecodeRotation(out hqRotation, buffer, offset);
        offset = DataEncoder.DecodeObj(out aiConfig, buffer, offset);

        // Leaves a non-null aiConfig after loading even when none was saved.
        if (aiConfig == null) {
            aiConfig = new ScenarioPlayerAIConfig();
        }

        // Bundles before 19 lack startingCashMoney and those before 1339 lack teamId; those fields
        // then keep their prior values.
        if (SaveGame.currentDeserialiseBundleVersion >= 19) {
            offset = DataEncoder.Decode(out startingCashMoney, buffer, offset);
        }

        if (SaveGame.currentDeserialiseBundleVersion >= 1339) {
            offset = DataEncoder.Decode(out teamId, buffer, offset);
        }

        return offset;
    }
    #endregion
}
