/*
 * Holds the options chosen for a sandbox game: rule toggles, AI level, scenario file and identity,
 * player colour, map-generation settings and the DLC flag. Serialise writes them into a byte
 * buffer in a fixed order and returns the next free offset. Deserialise reads that same order back
 * and skips each field newer than the bundle version being read, so a skipped field keeps whatever
 * value it already had. scenarioRootDirectory and loadedScenario are not part of either method.
 * ToString reports seven of the settings.
 */
using System;
using UnityEngine;

public class SandboxGameSettings : ISerialisable
{
    public GameSettingFogOfWar fogOfWarSetting;

    public GameSettingTechResearch techResearchSetting;

    public GameSettingTerritory territorySetting;

    public GameSettingMarket marketSetting;

    public GameSettingFreeConstruction freeConstructionSetting;

    public GameSettingFreeLandRoutes freeLandRoutesSetting;

    public GameSettingUnlimitedSpacePorts unlimitedSpacePortsSetting;

    public GameSettingUnlimitedMonuments unlimitedMonumentsSetting;

    public GameSettingUnrestrictedElevatedRail unrestrictedElevatedRail;

    public GameSettingFreeResourceCreation freeResourceCreation;

    /// <summary>
    /// On a freshly constructed instance, this default survives deserialising a bundle older than
    /// version 452, because aiSetting is then not read.
    /// </summary>
    public GameSettingAI aiSetting = GameSettingAI.NORMAL;

    public string scenarioFilename = "mission2.colonistsmap";

    public ScenarioGame.Type scenarioGameType;

    public string scenarioRootDirectory = "";

    /// <summary>
    /// This default is kept when reading a bundle older than version 440, because scenarioId is
    /// only decoded from that version on.
    /// </summary>
    public ScenarioID scenarioId = ScenarioID.SCENARIO_B;

    public PlayerColourId playerPlayerColourId;

    public ScenarioGame loadedScenario;

    public MapGenerationSettings mapGenerationSettings;

    public GameSettingDLC1Enabled dlc1EnabledSetting;

    /// <summary>
    /// Only the first seven rule settings appear; the later toggles, scenario fields and map
    /// settings are left out.
    /// </summary>
    public override string ToString()
    {
        return ReusableData.FormatString<GameSettingFogOfWar, GameSettingTechResearch, GameSettingTerritory, GameSettingMarket, GameSettingFreeConstruction, GameSettingAI, GameSettingFreeLandRoutes>("SandboxGameSettings - fogOfWarSetting:{0}, techResearchSetting:{1}, territorySetting:{2}, marketSetting:{3}, freeConstructionSetting:{4}, aiSetting:{5}, freeLandRoutes:{6}",
            this.fogOfWarSetting,
            this.techResearchSetting,
            this.territorySetting,
            this.marketSetting,
            this.freeConstructionSetting,
            this.aiSetting,
            this.freeLandRoutesSetting);
    }

    /// <summary>
    /// Each Encode call writes one value at offset and returns the offset just past it, so chaining
    /// the calls packs the fields back to back. The order must match Deserialise exactly, because
    /// the reader consumes values by position.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.scenarioFilename, buffer, offset);
        offset = DataEncoder.Encode(this.scenarioId, buffer, offset);
        offset = DataEncoder.Encode(this.scenarioGameType, buffer, offset);
        offset = DataEncoder.Encode(this.fogOfWarSetting, buffer, offset);
        offset = DataEncoder.Encode(this.techResearchSetting, buffer, offset);
        offset = DataEncoder.Encode(this.territorySetting, buffer, offset);
        offset = DataEncoder.Encode(this.marketSetting, buffer, offset);
        offset = DataEncoder.Encode(this.freeConstructionSetting, buffer, offset);
        offset = DataEncoder.Encode(this.freeLandRoutesSetting, buffer, offset);
        offset = DataEncoder.Encode(this.aiSetting, buffer, offset);
        offset = DataEncoder.Encode(this.playerPlayerColourId, buffer, offset);
        offset = DataEncoder.Encode(this.unlimitedSpacePortsSetting, buffer, offset);
        offset = DataEncoder.Encode(this.unlimitedMonumentsSetting, buffer, offset);
        offset = DataEncoder.Encode(this.unrestrictedElevatedRail, buffer, offset);
        offset = DataEncoder.Encode(this.freeResourceCreation, buffer, offset);
        // The map-generation settings are written as a nested object through EncodeObj, unlike the
        // other scalar fields.
        offset = DataEncoder.EncodeObj(this.mapGenerationSettings, buffer, offset);
        offset = DataEncoder.Encode(this.dlc1EnabledSetting, buffer, offset);
        return offset;
    }

    /// <summary>
    /// Reads fields in Serialise's order, starting at offset, and returns the offset after the last
    /// field read. For example, a version 500 bundle reads scenarioId (440 or later), marketSetting
    /// (447), aiSetting (452) and playerPlayerColourId (468). It skips freeLandRoutesSetting (578)
    /// and everything newer, which leaves those fields unchanged.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.scenarioFilename, buffer, offset);
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 440)
        {
            offset = DataEncoder.Decode(out this.scenarioId, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.scenarioGameType, buffer, offset);
        offset = DataEncoder.Decode(out this.fogOfWarSetting, buffer, offset);
        offset = DataEncoder.Decode(out this.techResearchSetting, buffer, offset);
        offset = DataEncoder.Decode(out this.territorySetting, buffer, offset);
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 447)
        {
            offset = DataEncoder.Decode(out this.marketSetting, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.freeConstructionSetting, buffer, offset);
        // The gates follow stream order, not version order. freeLandRoutesSetting (578) comes
        // before aiSetting (452) because Serialise writes it first.
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 578)
        {
            offset = DataEncoder.Decode(out this.freeLandRoutesSetting, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 452)
        {
            offset = DataEncoder.Decode(out this.aiSetting, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 468)
        {
            offset = DataEncoder.Decode(out this.playerPlayerColourId, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 638)
        {
            offset = DataEncoder.Decode(out this.unlimitedSpacePortsSetting, buffer, offset);
            offset = DataEncoder.Decode(out this.unlimitedMonumentsSetting, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 696)
        {
            offset = DataEncoder.Decode(out this.unrestrictedElevatedRail, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 821)
        {
            offset = DataEncoder.Decode(out this.freeResourceCreation, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 847)
        {
            // When present, the map-generation settings are decoded as a nested object, mirroring
            // EncodeObj in Serialise.
            offset = DataEncoder.DecodeObj<MapGenerationSettings>(out this.mapGenerationSettings, buffer, offset);
        }
        if (CoreManager.instance.currentDeserialiseBundleVersion >= 1354)
        {
            offset = DataEncoder.Decode(out this.dlc1EnabledSetting, buffer, offset);
        }
        return offset;
    }
}
