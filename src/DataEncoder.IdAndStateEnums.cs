/*
 * Adds fixed-layout binary writers and readers for three kinds of values: dictionaries keyed by
 * small enums, a two-float floor vector, and many ID, type and state enums. Each enum is written
 * as a single byte. Every method writes or reads at `offset` and returns the position just past
 * what it handled, so callers chain calls by passing each returned offset into the next call.
 * Readers must be called in exactly the order the writers ran. Only the dictionary formats carry a
 * leading tag byte, which their decoders check before reading a 4-byte count and that many
 * key/value pairs.
 */
using System.Collections.Generic;

public partial class DataEncoder
{
    #region DICTS

    //KEYVALPAIRS:
    //{DICT_TYPE_Tag:1Byte}{DICTLENGTH:4Bytes}{TKEY:1Byte}{TVALUE:?}

    public static int Decode<T>(out Dictionary<MapGenerationSettings.FishAmountType, T> dict, byte[] buffer, int offset) where T : ISerialisable, new()
    {
        // The tag is read and `offset` advanced in one expression, so the message's `offset - 1`
        // points back at the tag byte itself. A mismatch means the reader is out of step with what
        // was written, and it throws at once instead of reading on from the wrong place.
        if (buffer[offset++] != DICT_ITEMID_INT_VALUE)
        {
            throw new System.Exception($"Expected DICT_ITEMID_INT_VALUE at {offset - 1} got '{buffer[offset - 1]}'");
        }

        // The count comes from the int decoder, which the layout note above gives as 4 bytes. A
        // count of zero, or a negative one, skips the loop and returns an empty dictionary, with
        // the offset positioned just past the count.
        int count = 0;
        offset = Decode(out count, buffer, offset);
        // Unlike the other dictionary decoders here, no comparer is passed, so the key type's
        // default equality comparer is used.
        dict = new Dictionary<MapGenerationSettings.FishAmountType, T>();

        for (var i = 0; i < count; i++)
        {
            byte amountType;
            // Each key is read as one byte and cast to the enum when added, so only underlying
            // values 0 to 255 can appear as keys.
            offset = Decode(out amountType, buffer, offset);

            T data = default(T);
            // How many bytes a value takes is whatever `DecodeObj` consumes for `T`. Only the
            // returned offset keeps the next key aligned, so it must be assigned back before the
            // next read.
            offset = DecodeObj<T>(out data, buffer, offset);
            // `Dictionary.Add` throws `ArgumentException` if the same key byte appears twice in
            // the stream. Decoding then stops partway, and the out dictionary holds only the pairs
            // read so far.
            dict.Add((MapGenerationSettings.FishAmountType)amountType, data);
        }

        return offset;
    }

    /// <summary>
    /// Writes the tag byte, then `dict.Count`, then each key and value in the dictionary's
    /// enumeration order. For example, starting at offset 10 with two entries: the tag goes at 10,
    /// the 4-byte count at 11 to 14, and the first one-byte `ItemID` key at 15, followed by its
    /// bool.
    /// </summary>
    public static int Encode(Dictionary<ItemID, bool> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ITEMID_BOOL_VALUE;
        // The count is written before any entry because the decoder sizes its loop from it. A null
        // `dict` throws here, after the tag byte has already been written into the buffer.
        offset = Encode(dict.Count, buffer, offset);
        foreach (var kvp in dict)
        {
            // `kvp.Key` resolves to the `ItemID` overload further down, so each key costs exactly
            // one byte.
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    /// <summary>
    /// Reverses the `ItemID`/bool writer above: it checks the tag, reads the count, and then reads
    /// that many pairs of one-byte key followed by bool.
    /// </summary>
    public static int Decode(out Dictionary<ItemID, bool> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ITEMID_BOOL_VALUE)
        {
            throw new System.Exception($"Expected DICT_ITEMID_BOOL_VALUE at {offset - 1} got '{buffer[offset - 1]}'");
        }

        int count = 0;
        offset = Decode(out count, buffer, offset);
        // The decoded dictionary is built with `ItemIDComparer.instance`, so lookups on the result
        // use that comparer's key equality rather than the default one.
        dict = new Dictionary<ItemID, bool>(ItemIDComparer.instance);

        for (var i = 0; i < count; i++)
        {
            ItemID itemID;
            // Uses the `Decode(out ItemID)` overload below, which reads a single byte and casts
            // it, matching the one-byte key the encoder wrote.
            offset = Decode(out itemID, buffer, offset);
            bool value;
            offset = Decode(out value, buffer, offset);
            // A repeated key byte makes `Add` throw, which aborts the decode partway.
            dict.Add(itemID, value);
        }

        return offset;
    }

    /// <summary>
    /// Same tag-count-pairs layout as the `ItemID` writer, with its own tag so the decoder can tell
    /// the two formats apart.
    /// </summary>
    public static int Encode(Dictionary<Item.Category, bool> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ITEMCATEGORY_BOOL_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (var kvp in dict)
        {
            // The key goes through `Encode(Item.Category)` near the end of this file, which writes
            // `(byte)category`.
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<Item.Category, bool> dict, byte[] buffer, int offset)
    {
        // The tag check here is the only thing that stops an `Item.Category`/int stream, which
        // differs only in its tag byte, from being read as bools.
        if (buffer[offset++] != DICT_ITEMCATEGORY_BOOL_VALUE)
        {
            throw new System.Exception($"Expected DICT_ITEMCATEGORY_BOOL_VALUE at {offset - 1} got '{buffer[offset - 1]}'");
        }

        int count = 0;
        offset = Decode(out count, buffer, offset);
        // Keys are compared with `ItemCategoryComparer.instance` in the decoded dictionary.
        dict = new Dictionary<Item.Category, bool>(ItemCategoryComparer.instance);

        for (var i = 0; i < count; i++)
        {
            byte cat;
            // The key is read as a raw byte and cast at the `Add` below, rather than through a
            // category-specific decoder. This matches the encoder because it wrote the same
            // `(byte)` cast.
            offset = Decode(out cat, buffer, offset);
            bool value;
            offset = Decode(out value, buffer, offset);
            dict.Add((Item.Category)cat, value);
        }

        return offset;
    }

    /// <summary>
    /// Layout is the tag, the 4-byte count, then for each entry a one-byte category and an int
    /// value. Per the layout note, two entries take 1 + 4 + 2×(1 + value size) bytes.
    /// </summary>
    public static int Encode(Dictionary<Item.Category, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ITEMCATEGORY_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (var kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            // The value goes through the int encoder, so it is not narrowed to a byte the way the
            // keys are.
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<Item.Category, int> dict, byte[] buffer, int offset)
    {
        // Guards against reading the category/bool layout with the int-valued decoder. Both start
        // with a byte key, so without the tag check their values would be misread silently.
        if (buffer[offset++] != DICT_ITEMCATEGORY_INT_VALUE)
        {
            throw new System.Exception($"Expected DICT_ITEMCATEGORY_INT_VALUE at {offset - 1} got '{buffer[offset - 1]}'");
        }

        int count = 0;
        offset = Decode(out count, buffer, offset);
        // Uses the same `ItemCategoryComparer.instance` as the category/bool decoder, so both
        // decoded forms compare keys alike.
        dict = new Dictionary<Item.Category, int>(ItemCategoryComparer.instance);

        for (var i = 0; i < count; i++)
        {
            byte cat;
            offset = Decode(out cat, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            dict.Add((Item.Category)cat, value);
        }

        return offset;
    }

    /// <summary>
    /// The key is written with `Encode(BuildingActiveNeedsData.SatisfactionState)`, a one-byte
    /// cast, and the value with the int encoder.
    /// </summary>
    public static int Encode(Dictionary<BuildingActiveNeedsData.SatisfactionState, int> dict, byte[] buffer, int offset)
    {
        buffer[offset++] = DICT_ACTIVENEEDSTATE_INT_VALUE;
        offset = Encode(dict.Count, buffer, offset);
        foreach (var kvp in dict)
        {
            offset = Encode(kvp.Key, buffer, offset);
            offset = Encode(kvp.Value, buffer, offset);
        }

        return offset;
    }

    public static int Decode(out Dictionary<BuildingActiveNeedsData.SatisfactionState, int> dict, byte[] buffer, int offset)
    {
        if (buffer[offset++] != DICT_ACTIVENEEDSTATE_INT_VALUE)
        {
            // A mismatched tag aborts before the count is read, leaving the out dictionary
            // unassigned to the caller because the exception escapes.
            throw new System.Exception($"Expected DICT_ACTIVENEEDSTATE_INT_VALUE at {offset - 1} got '{buffer[offset - 1]}'");
        }

        int count = 0;
        offset = Decode(out count, buffer, offset);
        // Keys are compared with `BuildingActiveNeedsDataSatisfactionStateComparer.instance` in
        // the decoded dictionary.
        dict = new Dictionary<BuildingActiveNeedsData.SatisfactionState, int>(BuildingActiveNeedsDataSatisfactionStateComparer.instance);

        for (var i = 0; i < count; i++)
        {
            BuildingActiveNeedsData.SatisfactionState state;
            // Unlike the category decoders, this key goes through its typed overload, which still
            // reads exactly one byte and casts it.
            offset = Decode(out state, buffer, offset);
            int value;
            offset = Decode(out value, buffer, offset);
            // A duplicate state byte throws from `Add`.
            dict.Add(state, value);
        }

        return offset;
    }

    #endregion

    #region ALIAS DATA TYPES

    //Aliasses are expected to be odd or unusual cases of "3rd party" managed types
    public static int Encode(FloorVector2 obj, byte[] buffer, int offset)
    {
        // `x` is written before `y`, and the decoder reads them in that same order. Swapping
        // either side would swap the axes without any error.
        offset = Encode(obj.x, buffer, offset);
        offset = Encode(obj.y, buffer, offset);
        return offset;
    }

    public static int Decode(out FloorVector2 obj, byte[] buffer, int offset)
    {
        float x;
        float y = 0f;
        // The components are read into locals first because the vector is built only once both
        // values are known.
        offset = Decode(out x, buffer, offset);
        offset = Decode(out y, buffer, offset);
        obj = new FloorVector2(x, y);
        return offset;
    }

    #endregion

    #region ENUM DATA TYPES

    /// <summary>
    /// This has its own method name rather than an `Encode` overload, so a `FloorIntVector2` is
    /// written as a rotation only when the caller asks for it. The `(byte)` cast keeps only the low
    /// 8 bits of `ToRotationInt()`.
    /// </summary>
    public static int EncodeRotation(FloorIntVector2 rot, byte[] buffer, int offset)
    {
        return Encode((byte)rot.ToRotationInt(), buffer, offset);
    }

    public static int DecodeRotation(out FloorIntVector2 rot, byte[] buffer, int offset)
    {
        byte rotInt = 0;
        offset = Decode(out rotInt, buffer, offset);
        // The vector is rebuilt from the stored byte by `CreateFromRotationInt`. This round-trips
        // only when the rotation int fitted in 0 to 255 when it was written.
        rot = FloorIntVector2.CreateFromRotationInt(rotInt);
        return offset;
    }

    /// <summary>
    /// Narrows an int to one byte. In the default unchecked context, 300 is stored as 44 (300 −
    /// 256) and −1 as 255, and those are the values read back.
    /// </summary>
    public static int EncodeIntToByte(int id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int DecodeByteToInt(out int id, byte[] buffer, int offset)
    {
        byte idByte = 0;
        offset = Decode(out idByte, buffer, offset);
        // The byte widens to int here, so the decoded `id` always lies between 0 and 255 whatever
        // was passed to the encoder.
        id = idByte;
        return offset;
    }

    /// <summary>
    /// Each enum from here on uses this same form: cast to byte and write one byte. Any underlying
    /// value above 255 keeps only its low 8 bits.
    /// </summary>
    public static int Encode(EntityInfo.Type type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    /// <summary>
    /// The cast back to the enum does not check that the byte names a defined member. C# allows any
    /// value in the enum's range, so an unexpected byte comes back as an unnamed enum value rather
    /// than an error.
    /// </summary>
    public static int Decode(out EntityInfo.Type type, byte[] buffer, int offset)
    {
        byte typeOf = 0;
        offset = Decode(out typeOf, buffer, offset);
        type = (EntityInfo.Type)typeOf;
        return offset;
    }

    /// <summary>
    /// All these enum writers use the same one-byte width. Reading a value back with the wrong
    /// overload therefore keeps later offsets aligned but yields a wrongly typed value with no
    /// exception.
    /// </summary>
    public static int Encode(EntityDataComponent.TypeID type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out EntityDataComponent.TypeID type, byte[] buffer, int offset)
    {
        byte typeValue = 0;
        offset = Decode(out typeValue, buffer, offset);
        type = (EntityDataComponent.TypeID)typeValue;
        return offset;
    }

    public static int Encode(LandRoute.RouteType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out LandRoute.RouteType type, byte[] buffer, int offset)
    {
        byte typeValue = 0;
        offset = Decode(out typeValue, buffer, offset);
        type = (LandRoute.RouteType)typeValue;
        return offset;
    }

    public static int Encode(PlayerFixedOverlayCoordEntry.DisplayType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out PlayerFixedOverlayCoordEntry.DisplayType type, byte[] buffer, int offset)
    {
        byte typeValue = 0;
        offset = Decode(out typeValue, buffer, offset);
        type = (PlayerFixedOverlayCoordEntry.DisplayType)typeValue;
        return offset;
    }

    public static int Encode(PlayerFixedOverlayCoordEntry.ColourType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out PlayerFixedOverlayCoordEntry.ColourType type, byte[] buffer, int offset)
    {
        byte typeValue = 0;
        offset = Decode(out typeValue, buffer, offset);
        type = (PlayerFixedOverlayCoordEntry.ColourType)typeValue;
        return offset;
    }

    /// <summary>
    /// The ID encoders carry no tag byte, unlike the dictionaries, so nothing in the stream says
    /// which ID type a byte belongs to. Only the caller's order of calls decides that.
    /// </summary>
    public static int Encode(AnimalID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out AnimalID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (AnimalID)val;
        return offset;
    }

    public static int Encode(BoatID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out BoatID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (BoatID)val;
        return offset;
    }

    public static int Encode(BuildingID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out BuildingID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (BuildingID)val;
        return offset;
    }

    public static int Encode(FlagID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out FlagID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (FlagID)val;
        return offset;
    }

    public static int Encode(FloraID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out FloraID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (FloraID)val;
        return offset;
    }

    /// <summary>
    /// This is also the key writer for the `ItemID`/bool dictionary near the top of the file, which
    /// is why each key there takes one byte.
    /// </summary>
    public static int Encode(ItemID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    /// <summary>
    /// The `ItemID`/bool dictionary decoder reads its keys through this overload.
    /// </summary>
    public static int Decode(out ItemID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (ItemID)val;
        return offset;
    }

    public static int Encode(UtilityID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out UtilityID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (UtilityID)val;
        return offset;
    }

    public static int Encode(ModEntry.Type id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out ModEntry.Type id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (ModEntry.Type)val;
        return offset;
    }

    public static int Encode(TerritoryOwnershipRequirementType id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TerritoryOwnershipRequirementType id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TerritoryOwnershipRequirementType)val;
        return offset;
    }

    public static int Encode(LandRouteID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out LandRouteID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (LandRouteID)val;
        return offset;
    }

    public static int Encode(RoadBridgeID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out RoadBridgeID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (RoadBridgeID)val;
        return offset;
    }

    public static int Encode(TunnelID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TunnelID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TunnelID)val;
        return offset;
    }

    public static int Encode(TunnelSegmentID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TunnelSegmentID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TunnelSegmentID)val;
        return offset;
    }

    public static int Encode(TransportRuleType id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TransportRuleType id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TransportRuleType)val;
        return offset;
    }

    public static int Encode(TransportRuleDirection id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TransportRuleDirection id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TransportRuleDirection)val;
        return offset;
    }

    public static int Encode(FloorTileLayer.RoadPathNeighbourStatus id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out FloorTileLayer.RoadPathNeighbourStatus id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (FloorTileLayer.RoadPathNeighbourStatus)val;
        return offset;
    }

    public static int Encode(FloorDirection id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out FloorDirection id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (FloorDirection)val;
        return offset;
    }

    public static int Encode(ProjectileID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out ProjectileID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (ProjectileID)val;
        return offset;
    }

    public static int Encode(TrackID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TrackID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TrackID)val;
        return offset;
    }

    public static int Encode(TrackLandMode id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TrackLandMode id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TrackLandMode)val;
        return offset;
    }

    /// <summary>
    /// A nested type named `Type` is picked by its containing type. `AI2Job.Type` gets its own
    /// overload here, distinct from `EntityInfo.Type`, `ModEntry.Type` and the other `.Type` enums.
    /// </summary>
    public static int Encode(AI2Job.Type id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out AI2Job.Type id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (AI2Job.Type)val;
        return offset;
    }

    public static int Encode(StructureID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out StructureID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (StructureID)val;
        return offset;
    }

    public static int Encode(TrainEngineID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TrainEngineID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TrainEngineID)val;
        return offset;
    }

    public static int Encode(TrainHopperID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TrainHopperID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TrainHopperID)val;
        return offset;
    }

    public static int Encode(TrainID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TrainID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TrainID)val;
        return offset;
    }

    public static int Encode(UnitID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out UnitID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (UnitID)val;
        return offset;
    }

    public static int Encode(TechID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out TechID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (TechID)val;
        return offset;
    }
    
    /// <summary>
    /// Overload resolution uses the argument's static type. A network mode value held in an int
    /// variable would bind to the int encoder instead and be written as 4 bytes, not 1.
    /// </summary>
    public static int Encode(Game.NetworkMode id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out Game.NetworkMode id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (Game.NetworkMode)val;
        return offset;
    }

    public static int Encode(AchievementID id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out AchievementID id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (AchievementID)val;
        return offset;
    }

    public static int Encode(Age id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out Age id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (Age)val;
        return offset;
    }

    public static int Encode(WaterContentFishProviderDataInfo.LocationType id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out WaterContentFishProviderDataInfo.LocationType id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (WaterContentFishProviderDataInfo.LocationType)val;
        return offset;
    }

    public static int Encode(FishingBoat.TargetMode id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out FishingBoat.TargetMode id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (FishingBoat.TargetMode)val;
        return offset;
    }

    public static int Encode(Building.Category id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out Building.Category id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (Building.Category)val;
        return offset;
    }

    public static int Encode(Structure.Category id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out Structure.Category id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (Structure.Category)val;
        return offset;
    }

    public static int Encode(FloorTileLayer.Type id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out FloorTileLayer.Type id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (FloorTileLayer.Type)val;
        return offset;
    }

    public static int Encode(Notification.Type id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out Notification.Type id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (Notification.Type)val;
        return offset;
    }

    public static int Encode(Notification2.Type id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out Notification2.Type id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (Notification2.Type)val;
        return offset;
    }

    public static int Encode(PortExpeditionId id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out PortExpeditionId id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (PortExpeditionId)val;
        return offset;
    }

    public static int Encode(MarketItemInfo.AvailabilityType id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out MarketItemInfo.AvailabilityType id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (MarketItemInfo.AvailabilityType)val;
        return offset;
    }

    public static int Encode(BuildingBaseOffset.Type id, byte[] buffer, int offset)
    {
        return Encode((byte)id, buffer, offset);
    }

    public static int Decode(out BuildingBaseOffset.Type id, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        id = (BuildingBaseOffset.Type)val;
        return offset;
    }

    /// <summary>
    /// The parameter name differs from its neighbours, but the layout is the same single cast byte.
    /// </summary>
    public static int Encode(BuildingStorageData.DefaultMode defaultMode, byte[] buffer, int offset)
    {
        return Encode((byte)defaultMode, buffer, offset);
    }

    public static int Decode(out BuildingStorageData.DefaultMode defaultMode, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        defaultMode = (BuildingStorageData.DefaultMode)val;
        return offset;
    }

    public static int Encode(ItemGroupPreset.Type state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out ItemGroupPreset.Type state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (ItemGroupPreset.Type)val;
        return offset;
    }

    public static int Encode(Train.FulfillmentType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out Train.FulfillmentType type, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        type = (Train.FulfillmentType)val;
        return offset;
    }

    /// <summary>
    /// `Train` and `TransportBoat` each define their own nested `ControlState` and
    /// `FulfillmentType`, and each gets a separate overload pair. Both pairs write one byte, so
    /// which pair runs depends only on the argument's declared type.
    /// </summary>
    public static int Encode(Train.ControlState state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out Train.ControlState state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (Train.ControlState)val;
        return offset;
    }

    public static int Encode(Boat.NavigationType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out Boat.NavigationType type, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        type = (Boat.NavigationType)val;
        return offset;
    }

    public static int Encode(TransportBoat.FulfillmentType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out TransportBoat.FulfillmentType type, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        type = (TransportBoat.FulfillmentType)val;
        return offset;
    }

    public static int Encode(TransportBoat.ControlState state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out TransportBoat.ControlState state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (TransportBoat.ControlState)val;
        return offset;
    }

    public static int Encode(TutorialObjective.Type type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out TutorialObjective.Type type, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        type = (TutorialObjective.Type)val;
        return offset;
    }

	/// <summary>
	/// Same one-byte cast form as the rest of this region.
	/// </summary>
	public static int Encode(TerrainCategory type, byte[] buffer, int offset)
	{
		return Encode((byte)type, buffer, offset);
	}

	public static int Decode(out TerrainCategory type, byte[] buffer, int offset)
	{
		byte val = 0;
		offset = Decode(out val, buffer, offset);
		type = (TerrainCategory)val;
		return offset;
	}

    public static int Encode(PlayerColourId playerColourId, byte[] buffer, int offset)
    {
        return Encode((byte)playerColourId, buffer, offset);
    }

    public static int Decode(out PlayerColourId playerColourId, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        playerColourId = (PlayerColourId)val;
        return offset;
    }

    /// <summary>
    /// Unit, flag, building and production states below all follow the same single-byte cast both
    /// ways, with no range check on decode.
    /// </summary>
    public static int Encode(Unit.State state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out Unit.State state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (Unit.State)val;
        return offset;
    }

    public static int Encode(Flag.State state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out Flag.State state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (Flag.State)val;
        return offset;
    }

    public static int Encode(TerrainId terrainId, byte[] buffer, int offset)
    {
        return Encode((byte)terrainId, buffer, offset);
    }

    public static int Decode(out TerrainId terrainId, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        terrainId = (TerrainId)val;
        return offset;
    }

    public static int Encode(BiomeId biomeId, byte[] buffer, int offset)
    {
        return Encode((byte)biomeId, buffer, offset);
    }

    public static int Decode(out BiomeId biomeId, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        biomeId = (BiomeId)val;
        return offset;
    }

    public static int Encode(Player.Type type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out Player.Type type, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        type = (Player.Type)val;
        return offset;
    }

    public static int Encode(Building.State state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out Building.State state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (Building.State)val;
        return offset;
    }

    public static int Encode(BuildingProductionData.State state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out BuildingProductionData.State state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (BuildingProductionData.State)val;
        return offset;
    }

    public static int Encode(BuildingTechResearchData.State state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out BuildingTechResearchData.State state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (BuildingTechResearchData.State)val;
        return offset;
    }

    public static int Encode(EntityStorageData.StorageType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out EntityStorageData.StorageType type, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        type = (EntityStorageData.StorageType)val;
        return offset;
    }

    public static int Encode(FloorTileLayer.OccupierType type, byte[] buffer, int offset)
    {
        return Encode((byte)type, buffer, offset);
    }

    public static int Decode(out FloorTileLayer.OccupierType type, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        type = (FloorTileLayer.OccupierType)val;
        return offset;
    }

    public static int Encode(BuildingBaseOffset.AutoAdjustType mode, byte[] buffer, int offset)
    {
        return Encode((byte)mode, buffer, offset);
    }

    public static int Decode(out BuildingBaseOffset.AutoAdjustType mode, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        mode = (BuildingBaseOffset.AutoAdjustType)val;
        return offset;
    }

    public static int Encode(TimestampAction action, byte[] buffer, int offset)
    {
        return Encode((byte)action, buffer, offset);
    }

    public static int Decode(out TimestampAction action, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        action = (TimestampAction)val;
        return offset;
    }

    /// <summary>
    /// Besides standalone use, this is the key writer for the `SatisfactionState`/int dictionary
    /// above, whose decoder pairs it with the overload below.
    /// </summary>
    public static int Encode(BuildingActiveNeedsData.SatisfactionState state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    /// <summary>
    /// Called from the `SatisfactionState`/int dictionary decoder for every key.
    /// </summary>
    public static int Decode(out BuildingActiveNeedsData.SatisfactionState state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (BuildingActiveNeedsData.SatisfactionState)val;
        return offset;
    }

    /// <summary>
    /// `BuildingActiveNeed.State` is a different type from
    /// `BuildingActiveNeedsData.SatisfactionState` above, and overload resolution keeps them apart
    /// even though both write one byte.
    /// </summary>
    public static int Encode(BuildingActiveNeed.State state, byte[] buffer, int offset)
    {
        return Encode((byte)state, buffer, offset);
    }

    public static int Decode(out BuildingActiveNeed.State state, byte[] buffer, int offset)
    {
        byte val = 0;
        offset = Decode(out val, buffer, offset);
        state = (BuildingActiveNeed.State)val;
        return offset;
    }

    /// <summary>
    /// Keys in both `Item.Category` dictionaries are written through here. Their decoders read the
    /// byte with the plain byte decoder and cast it, which matches this one-byte layout.
    /// </summary>
    public static int Encode(Item.Category category, byte[] buffer, int offset)
    {
        return Encode((byte)category, buffer, offset);
    }

    #endregion
}
