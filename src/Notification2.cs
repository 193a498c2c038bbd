/*
 * Base class for the typed notifications. Each subclass fixes byteTypeId, from which type is
 * derived, and overrides icon, title and message, usually by replacing placeholders in the Lexicon
 * text for its type. The base keeps an id, a player id, an optional entity uid and focus
 * coordinate, the times and a pinned flag. Subclasses with extra data write and read it before
 * calling the base Serialise or Deserialise, so their fields come before the base fields in the
 * buffer. NotificationTypeComparer gives value equality for Type keys.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

//A notification that holds a message and an optional in-game target.
public class Notification2 : IExtSerialisable, ISerialisable
{
    //Note that if new types are added, the transmissions json should also be updated.
    public enum Type
    {
        /// <summary>
        /// Values are explicit because subclasses return them as bytes and type casts the byte
        /// back. Changing a number changes which type an existing subclass reports.
        /// </summary>
        BUILDING_CONSTRUCTION_COMPLETE = 0,
        TECH_RESEARCH_COMPLETE = 1,
        BUILDING_UPGRADE_COMPLETE = 2,
        BOAT_CONSTRUCTION_COMPLETE = 3,
        COLONY_BOAT_PROVISIONS_READY = 4,
        COLONY_BOAT_PROVISIONS_LOADED = 5,
        WATCHTOWER_ATTACKED = 6,
        zzz_MILITARY_DECLARED_WAR_UPON = 7,
        zzz_MILITARY_PEACE_BROKEN_OUT = 8,
        MILITARY_TARGET_BUILDING_DESTROYED = 9,
        MILITARY_OWN_BUILDING_DESTROYED = 10,
        MILITARY_BUILDING_OCCUPIED = 11,
        zzz_AGE_ADVANCED = 12,
        TRADE_CONTRACT_NEW = 13,
        TRADE_CONTRACT_COMPLETE = 14,
        MOUNTAIN_NATURAL_RESOURCE_MINE_VISIBLE = 15,
        MOUNTAIN_NATURAL_RESOURCE_MINE_AVAILABLE = 16,
        NATURAL_RESOURCE_GROUP_VISIBLE = 17,
        NATURAL_RESOURCE_GROUP_AVAILABLE = 18,
        PLAYER_HOSTILE_DISCOVERED = 19,
        PLAYER_FRIENDLY_DISCOVERED = 20,
        PLAYER_WAR_DECLARED = 21,
        PLAYER_PEACE_DECLARED = 22,
        LAND_MASS_DISCOVERED = 23,
        FIRST_RESOURCE_GENERATED = 24,
        TERRITORY_LOST = 25,
        WATCHTOWER_CAPTURED = 26,
        WATCHTOWER_LOST = 27,
        TRADER_REPUTATION_INCREASED = 28,
        BUILDING_DISMANTLED = 29,
        ROAD_BRIDGE_COMPLETED = 30,
        TEAM_STORAGE_CONTRIBUTION = 31,
        RECOVERED_CRASHED_COLONY_SHIP = 32,
        WATER_CONTENT_VISIBLE = 33,
        WATER_CONTENT_GROUP_VISIBLE = 34,
        PLAYER_GAINED_RUNESTONE = 35,
        SHARED_STORAGE_PLACED_NEXT_TO_TERRITORY = 36,
        SHARED_STORAGE_MATCH_BUILDING_CONSTRUCTED = 37,
        _NONE = 255,
    };

    //Serialised fields:
    public virtual byte byteTypeId
    {
        // 255 maps to Type._NONE. The setter discards its value, so the type can only come from an
        // override.
        get { return 255; }
        set {}
    }

    public Type type
    {
        get { return (Type)byteTypeId; }
    }                        

    public int id;

    public event Action onChanged;
    /// <summary>
    /// Set by OnCreation but not written by Serialise, so Deserialise does not restore it.
    /// </summary>
    public byte playerId;

    /// <summary>
    /// -1 means no linked entity. GetEntity and GoToTarget look the entity up by uid each time
    /// instead of holding a reference.
    /// </summary>
    public int entityUId = -1;                          

    /// <summary>
    /// Only set through SetCoord. GoToTarget treats FloorIntVector2.ZERO as no coordinate.
    /// </summary>
    private FloorIntVector2 focusCoord;
    /// <summary>
    /// Filled only when decoding with currentBundleVersion below 538, and nothing here reads it.
    /// </summary>
    private FloorTileLayerRef zzz_ppFocusLayerRef;

    private bool isPinned;

    public int creationTime;
    public int expiryTime;

    public void OnCreation(int id, byte playerId, int entityUId, int creationTime, int expiryTime)
    {
        this.id = id;
        this.playerId = playerId;
        this.entityUId = entityUId;
        this.creationTime = creationTime;
        this.expiryTime = expiryTime;
    }

    /// <summary>
    /// Empty in the base, which holds only ids. Subclasses that keep object links override it and
    /// call the base first.
    /// </summary>
    public virtual void OnPostDeserialise()
    {
        
    }

    public void SetCoord(FloorIntVector2 coord)
    {
        this.focusCoord = coord;
    }

    public virtual string GetTitle()
    {
        return Lexicon.GetTitle(this.type);
    }

    public virtual string GetMessage()
    {
        return Lexicon.GetDescription(this.type);
    }

    /// <summary>
    /// Subclasses call this to raise onChanged, and nothing happens when there are no subscribers.
    /// </summary>
    protected void OnChanged()
    {
        if (this.onChanged != null)
        {
            this.onChanged();
        }
    }

    /// <summary>
    /// Returns the placeholder Unknown when the uid resolves to no entity, so placeholder
    /// substitution still has text.
    /// </summary>
    protected virtual string GetEntityName()
    {
        Entity entity = this.GetEntity();
        if (entity == null)
        {
            return "Unknown";
        }
        
        return entity.GetName();
    }

    public virtual UnityEngine.Sprite GetIcon()
    {
        return null;
    }

    protected virtual Entity GetEntity()
    {
        return Game.instance.GetEntityByUId<Entity>(this.entityUId);
    }

    /// <summary>
    /// Handles the entity by kind. Occupiers are centred and selected, then the method returns at
    /// once. Units are centred without selection, boats are centred on their current layer's coord
    /// and selected, and road bridges centre on their middle segment. For every kind except
    /// occupiers, control then reaches the focusCoord check, which recentres the camera when a
    /// coordinate was set.
    /// </summary>
    public virtual void GoToTarget()
    {
        if (this.entityUId > -1)
        {
            Entity entity = Game.instance.GetEntityByUId<Entity>(entityUId);
            if (entity != null)
            {
                // NB. Some entities don't have a 'FootprintLocomotorData' (e.g. Boats)
                if (entity.occupierData != null)
                {
                    FloorTileLayer layer = entity.occupierData.mainBaseLayer;
                    Vector3 position = GameRender.instance.floorRender.GetGroundLocation(layer);
                    CameraManager.instance.CentreOnFloorPosition(position, yOffset:0.35f);
                    GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section._AUTO);
                    return;
                }
                else if (entity.type == EntityInfo.Type.UNIT)
                {
                    FloorTileLayer layer = entity.locomotorData.currentLayer;
                    Vector3 position = GameRender.instance.floorRender.GetGroundLocation(layer);
                    CameraManager.instance.CentreOnFloorPosition(position, yOffset:0.35f);
                }
                else if (entity.type == EntityInfo.Type.BOAT)
                {
                    Boat boat = entity as Boat;
                    CameraManager.instance.CentreOnFloorPosition(boat.boatLocomotorData.currentLayer.coord);
                    GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section._AUTO);
                }
                else if (entity.type == EntityInfo.Type.ROAD_BRIDGE)
                {
                    //	Go to the center of the road.
                    RoadBridge bridge = entity as RoadBridge;
                    if (bridge.segments.Count > 0)
                    {
                        // Picks the middle segment: 5 segments give index floor(2.5) = 2, and 4
                        // segments also give index 2, the later of the two middle ones.
                        RoadBridgeSegment midSeg = bridge.segments[Mathf.FloorToInt(bridge.segments.Count/2.0f)];
                        FloorTileLayer layer = midSeg.occupierData.mainBaseLayer;
                        Vector3 position = GameRender.instance.floorRender.GetGroundLocation(layer);
                        CameraManager.instance.CentreOnFloorPosition(position, yOffset:0.35f);
                    }
                }
            }
        }

        if (this.focusCoord != FloorIntVector2.ZERO)
        {
            CameraManager.instance.CentreOnFloorPosition(this.focusCoord);
        }
    }

    /// <summary>
    /// Type and playerId are not part of this encoding, because the subclass instance itself fixes
    /// the type.
    /// </summary>
    public virtual int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.id, buffer, offset);
        offset = DataEncoder.Encode(this.entityUId, buffer, offset);
        offset = DataEncoder.Encode(this.focusCoord, buffer, offset);
        offset = DataEncoder.Encode(this.creationTime, buffer, offset);
        offset = DataEncoder.Encode(this.expiryTime, buffer, offset);
        offset = DataEncoder.Encode(this.isPinned, buffer, offset);

        return offset;
    }

    public virtual int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.id, buffer, offset);
        offset = DataEncoder.Decode(out this.entityUId, buffer, offset);

        // Below version 538 the focus is stored as a layer reference and goes only into
        // zzz_ppFocusLayerRef, so focusCoord keeps its default.
        if (Game.instance.currentBundleVersion < 538)
        {
            offset = DataEncoder.DecodeFloorTileLayer(out this.zzz_ppFocusLayerRef, buffer, offset);
        }
        else
        {
            offset = DataEncoder.Decode(out this.focusCoord, buffer, offset);
        }

        offset = DataEncoder.Decode(out this.creationTime, buffer, offset);
        offset = DataEncoder.Decode(out this.expiryTime, buffer, offset);
        offset = DataEncoder.Decode(out this.isPinned, buffer, offset);

        return offset;
    }
}

/// <summary>
/// Equality is a plain enum comparison and the hash is the underlying number; for example,
/// TRADE_CONTRACT_NEW hashes to 13.
/// </summary>
public class NotificationTypeComparer : IEqualityComparer<Notification2.Type>
{
    public static NotificationTypeComparer instance =
        new NotificationTypeComparer();

    public bool Equals(Notification2.Type x, Notification2.Type y)
    {
        return x == y;
    }

    public int GetHashCode(Notification2.Type x)
    {
        return (int)x;
    }
}
