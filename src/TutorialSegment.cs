using System.Collections.Generic;

/// <summary>
/// One step of a tutorial: the dialogue shown, the objectives that complete it, the actions run on
/// start and on advance, and where the player's attention is pointed (focus coords, build filter
/// area, highlighted item or natural resource).
/// </summary>
public class TutorialSegment : ISerialisable
{
    public TutorialDialogueID dialogueId = TutorialDialogueID._Empty;
    public List<GameObjective> objectives = new List<GameObjective>();
    public List<TutorialActionType> startActions = new List<TutorialActionType>();
    public List<TutorialActionType> advanceActions = new List<TutorialActionType>();

    /// <summary>
    /// Advances by itself once every objective is complete, without waiting for the next button.
    /// </summary>
    public bool isAutoAdvance;
    public bool isHideable;
    public bool isSkippable;

    /// <summary>
    /// The build filter location uses the first coord; the path filter uses them all.
    /// </summary>
    public List<FloorIntVector2> focusCoords;
    public FloorIntVector2 focusRotation;
    public bool isFocusFlipped;
    public FloorIntVector2 focusStartCoord;
    public FloorIntVector2 focusEndCoord;
    public FloorIntVector2 minCoord;
    public FloorIntVector2 maxCoord;

    public ItemID focusItemTypeId = ItemID._NONE;
    public NaturalResourceID focusNaturalResourceTypeId = NaturalResourceID._NONE;

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(dialogueId, buffer, offset);
        offset = DataEncoder.EncodeList(objectives, buffer, offset);
        offset = DataEncoder.Encode(startActions, buffer, offset);
        offset = DataEncoder.Encode(advanceActions, buffer, offset);
        offset = DataEncoder.Encode(isAutoAdvance, buffer, offset);
        offset = DataEncoder.Encode(isHideable, buffer, offset);
        offset = DataEncoder.Encode(isSkippable, buffer, offset);
        offset = DataEncoder.EncodeNullableList(focusCoords, buffer, offset);
        offset = DataEncoder.EncodeObj(focusRotation, buffer, offset);
        offset = DataEncoder.Encode(isFocusFlipped, buffer, offset);
        offset = DataEncoder.EncodeObj(focusStartCoord, buffer, offset);
        offset = DataEncoder.EncodeObj(focusEndCoord, buffer, offset);
        offset = DataEncoder.EncodeObj(minCoord, buffer, offset);
        offset = DataEncoder.EncodeObj(maxCoord, buffer, offset);
        offset = DataEncoder.Encode(focusItemTypeId, buffer, offset);
        offset = DataEncoder.Encode(focusNaturalResourceTypeId, buffer, offset);
        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out dialogueId, buffer, offset);
        offset = DataEncoder.DecodeList(out objectives, buffer, offset);
        offset = DataEncoder.Decode(out startActions, buffer, offset);
        offset = DataEncoder.Decode(out advanceActions, buffer, offset);
        offset = DataEncoder.Decode(out isAutoAdvance, buffer, offset);
        offset = DataEncoder.Decode(out isHideable, buffer, offset);
        offset = DataEncoder.Decode(out isSkippable, buffer, offset);
        offset = DataEncoder.DecodeNullableList(out focusCoords, buffer, offset);
        offset = DataEncoder.DecodeObj(out focusRotation, buffer, offset);
        offset = DataEncoder.Decode(out isFocusFlipped, buffer, offset);
        offset = DataEncoder.DecodeObj(out focusStartCoord, buffer, offset);
        offset = DataEncoder.DecodeObj(out focusEndCoord, buffer, offset);
        offset = DataEncoder.DecodeObj(out minCoord, buffer, offset);
        offset = DataEncoder.DecodeObj(out maxCoord, buffer, offset);
        offset = DataEncoder.Decode(out focusItemTypeId, buffer, offset);
        offset = DataEncoder.Decode(out focusNaturalResourceTypeId, buffer, offset);
        return offset;
    }
}
