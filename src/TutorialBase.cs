/*
 * Holds one scenario's tutorial definition and reads it from or writes it to a byte buffer.
 * Serialise and Deserialise pass an offset through a chain of DataEncoder calls. Each call returns
 * the position just past what it handled, so the order of the calls is the byte layout.
 * Deserialise skips some fields depending on Game.instance.currentBundleVersion, and a skipped
 * field keeps the value its initialiser gave it.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialBase :  ISerialisable
{
    public ScenarioID scenarioId;
    public List<TutorialSegment> segments;

    /// <summary>
    /// Field initialisers give each set its custom comparer. Deserialise replaces each set it reads
    /// with whatever DataEncoder.Decode produces.
    /// </summary>
    public HashSet<ItemID> visibleItemHash = new HashSet<ItemID>(new ItemIDComparer());
    public List<ItemSpecGroup> visibleItemSpecGroups = new List<ItemSpecGroup>();

    public HashSet<Item.Category> visibleItemCategoriesHash = new HashSet<Item.Category>(new ItemCategoryComparer());
    public HashSet<BuildingID> visibleBuildingsHash = new HashSet<BuildingID>(new BuildingIDComparer());
    public HashSet<BuildingID> hiddenBuildingsHash = new HashSet<BuildingID>(new BuildingIDComparer());
    public HashSet<TechID> lockedTechHash = new HashSet<TechID>(new TechIDComparer());
    public List<BuildingStack> allowedBuildingStacks = new List<BuildingStack>();
    /// <summary>
    /// Stays _NO_SCENARIO unless a creator sets it; Tutorial3 and Tutorial4 leave it unset.
    /// </summary>
    public ScenarioID nextScenarioId = ScenarioID._NO_SCENARIO;

    /// <summary>
    /// Writes each field starting at offset and returns the offset after the last write. Callers
    /// chain that result into whatever is written next.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(scenarioId, buffer, offset);
        offset = DataEncoder.Encode(visibleItemHash, buffer, offset);
        offset = DataEncoder.EncodeList(visibleItemSpecGroups, buffer, offset);
        offset = DataEncoder.Encode(visibleItemCategoriesHash, buffer, offset);
        offset = DataEncoder.Encode(visibleBuildingsHash, buffer, offset);
        offset = DataEncoder.Encode(hiddenBuildingsHash, buffer, offset);
        offset = DataEncoder.Encode(lockedTechHash, buffer, offset);
        offset = DataEncoder.EncodeList(allowedBuildingStacks, buffer, offset);
        offset = DataEncoder.EncodeList(allowedBuildingStacks, buffer, offset);
        offset = DataEncoder.EncodeList(segments, buffer, offset);
        offset = DataEncoder.Encode(nextScenarioId, buffer, offset);

        return offset;
    }

    /// <summary>
    /// Reads fields in the order Serialise writes them and returns the offset after the last one
    /// read. The instance's initialised fields act as fallbacks for any fields that are skipped.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out scenarioId, buffer, offset);
        offset = DataEncoder.Decode(out visibleItemHash, buffer, offset);
        offset = DataEncoder.DecodeList(out visibleItemSpecGroups, buffer, offset);
        offset = DataEncoder.Decode(out visibleItemCategoriesHash, buffer, offset);
        offset = DataEncoder.Decode(out visibleBuildingsHash, buffer, offset);
        // For data from a bundle version below 261, hiddenBuildingsHash is not read and keeps its
        // empty initialised set.
        if (Game.instance.currentBundleVersion >= 261)
            offset = DataEncoder.Decode(out hiddenBuildingsHash, buffer, offset);

        Debug.Log("----Game.instance.currentBundleVersion:" + Game.instance.currentBundleVersion);
        // The lockedTechHash read applies the same rule from bundle version 273; data older than
        // that leaves the set empty.
        if (Game.instance.currentBundleVersion >= 273)
        { 
             offset = DataEncoder.Decode(out lockedTechHash, buffer, offset);
        }
        offset = DataEncoder.DecodeList(out allowedBuildingStacks, buffer, offset);
        if (Game.instance.currentBundleVersion >= 390)
            offset = DataEncoder.DecodeList(out allowedBuildingStacks, buffer, offset);
        offset = DataEncoder.DecodeList(out segments, buffer, offset);
        // nextScenarioId is read last, matching its last position in Serialise.
        offset = DataEncoder.Decode(out nextScenarioId, buffer, offset);

        return offset;
    }
}
