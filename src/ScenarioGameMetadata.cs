/*
 * Summarises a scenario, covering bundle version, player count, victory conditions with
 * descriptions, teams, time limit and entity names, and turns it into a Base64 string and back.
 * EncodeToStr serialises into a 4096-byte buffer and encodes only the bytes written; DecodeFromStr
 * reverses this through Deserialise. Deserialise reads the bundle version first and copies it into
 * two global version fields, and that version decides which later fields are read.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using Newtonsoft.Json;

public class ScenarioGameMetadata : ISerialisable {
    public int bundleVersion;
    public List<ScenarioVictoryConditionInfo> victoryConditions = new List<ScenarioVictoryConditionInfo>();
    public List<VictoryConditionStr> victoryConditionStrs = new List<VictoryConditionStr>();
    public int playerCount;
    public List<ScenarioTeam> teams = new List<ScenarioTeam>();
    public bool needsDLC1;
    public List<ScenarioVictoryConditionGroup> victoryConditionGroups = new List<ScenarioVictoryConditionGroup>();
    public List<ScenarioVictoryConditionGroup> timeLimitVictoryConditionGroups = new List<ScenarioVictoryConditionGroup>();
    public int timeLimitInMonths; // 0 = No time limit
    public bool isDesignedForMultiplayer;
    public Dictionary<string, string> customEntityUIdNameDict = new Dictionary<string, string>();

    /// <summary>
    /// Pairs a victory condition info with a description string, empty by default.
    /// </summary>
    public class VictoryConditionStr : ISerialisable {
        public ScenarioVictoryConditionInfo victoryConditionInfo;
        public string description = "";

        public int Serialise(byte[] buffer, int offset) {
            offset = DataEncoder.Encode(victoryConditionInfo, buffer, offset);
            offset = DataEncoder.Encode(description, buffer, offset);
            return offset;
        }

        public int Deserialise(byte[] buffer, int offset) {
            offset = DataEncoder.Decode(out victoryConditionInfo, buffer, offset);
            offset = DataEncoder.Decode(out description, buffer, offset);
            return offset;
        }
    }

    /// <summary>
    /// Encode then into base 64 string.
    /// </summary>
    public string EncodeToStr() {
        // The count from GetSerialisation limits the Base64 conversion to the bytes actually
        // written, not the full 4096.
        var uncompressedData      = new byte[4096];
        var uncompressedDataCount = SerialiseUtils.GetSerialisation(this, uncompressedData);

        return Convert.ToBase64String(uncompressedData, 0, uncompressedDataCount);
    }

    /// <summary>
    /// Base 64 string then decode.
    /// </summary>
    public void DecodeFromStr(string data) {
        // Convert.FromBase64String throws FormatException for a string that is not valid Base64;
        // the offset returned by Deserialise is discarded.
        var decodedBytes = Convert.FromBase64String(data);

        Deserialise(decodedBytes, 0);
    }

    public override string ToString() {
        return string.Format("ScenarioGameMetadata - bundleVersion: {0}, victoryConditionStrs: {1}",
            bundleVersion,
            victoryConditionStrs.PrintList()
        );
    }

    #region Serialisation
    /// <summary>
    /// Writes every field in the order Deserialise reads them, with bundleVersion first because
    /// Deserialise needs it before anything else.
    /// </summary>
    public int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(bundleVersion, buffer, offset);
        offset = DataEncoder.Encode(playerCount, buffer, offset);
        offset = DataEncoder.EncodeExtList(victoryConditions, buffer, offset);
        offset = DataEncoder.EncodeList(victoryConditionStrs, buffer, offset);
        offset = DataEncoder.Encode(needsDLC1, buffer, offset);
        offset = DataEncoder.EncodeList(teams, buffer, offset);
        offset = DataEncoder.EncodeList(victoryConditionGroups, buffer, offset);
        offset = DataEncoder.EncodeList(timeLimitVictoryConditionGroups, buffer, offset);
        offset = DataEncoder.Encode(timeLimitInMonths, buffer, offset);
        offset = DataEncoder.Encode(isDesignedForMultiplayer, buffer, offset);
        offset = DataEncoder.Encode(customEntityUIdNameDict, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out bundleVersion, buffer, offset);

        // Very important!! Bundle version of this game.
        SaveGame.currentDeserialiseBundleVersion = bundleVersion;
        // Both global version fields stay set after this returns, so later reads that consult
        // them, such as ScenarioData.Deserialise and ScenarioPlayer.Deserialise, see this
        // metadata's version until something overwrites them.
        ScenarioVictoryConditionInfo.currentDeserialiseBundleVersion = bundleVersion;
        
        offset = DataEncoder.Decode(out playerCount, buffer, offset);
        // Bundles of every version carry bundleVersion, playerCount and victoryConditions; each
        // later field is read only from the version its check names.
        offset = DataEncoder.DecodeExtList(out victoryConditions, buffer, offset);

        if (bundleVersion >= 1103) {
            offset = DataEncoder.DecodeList(out victoryConditionStrs, buffer, offset);            
        }

        if (bundleVersion >= 1424) {
            offset = DataEncoder.Decode(out needsDLC1, buffer, offset);
        }

        // teams, both group lists and timeLimitInMonths are read together from 1674 on; fields
        // absent from older bundles keep their prior values.
        if (bundleVersion >= 1674) {
            offset = DataEncoder.DecodeList(out teams, buffer, offset);
            offset = DataEncoder.DecodeList(out victoryConditionGroups, buffer, offset);
            offset = DataEncoder.DecodeList(out timeLimitVictoryConditionGroups, buffer, offset);
            offset = DataEncoder.Decode(out timeLimitInMonths, buffer, offset);
        }

        if (bundleVersion >= 1680) {
            offset = DataEncoder.Decode(out isDesignedForMultiplayer, buffer, offset);
        }

        if (bundleVersion >= 1713) {
            offset = DataEncoder.Decode(out customEntityUIdNameDict, buffer, offset);
        }

        return offset;
    }
    #endregion
}
