/*
 * Stores one notification: a type code, message, creation and expiry times, a pinned flag, and
 * optional links to an entity, a floor layer and a focus player. Object links are saved as ids:
 * the entity uid, a layer reference and a player game id. Deserialise only stores those ids, and
 * OnPostDeserialise must run afterwards to turn them back into objects. GoToTarget then moves the
 * camera to the linked entity or, failing that, to the focus layer.
 */
using System;

using UnityEngine;

//A notification that holds a message and an optional in-game target.
public class Notification : ISerialisable
{
    //Note that if new types are added, the transmissions json should also be updated.
    public enum Type
    {
        CONSTRUCTION_COMPLETE = 0,
        RESEARCH_COMPLETE = 1,
        UPGRADE_COMPLETE = 2,
        BOAT_CONSTRUCTION_COMPLETE = 3,
        COLONY_SHIP_PROVISIONS_READY = 4,
        COLONY_SHIP_PROVISIONS_LOADED = 5,
        MILITARY_FIRED_UPON = 6,
        MILITARY_DECLARED_WAR_UPON = 7,
        MILITARY_PEACE_BROKEN_OUT = 8,
        MILITARY_TARGET_BUILDING_DESTROYED = 9,
        MILITARY_OWN_BUILDING_DESTROYED = 10,
        MILITARY_BUILDING_OCCUPIED = 11,
        AGE_ADVANCED = 12
    };

    //Serialised fields:
    public Type type;
    public int id;
    public string message;
    public Player player; //Note: Not currently serialised.
    public Entity entity;
    public Player focusPlayer; //Note: Player is not currently serialised.
    public TechID techTypeId;
    /// <summary>
    /// Game id of the focus player read from data. 254 is what Serialise writes when there is no
    /// focus player, and OnPostDeserialise skips the lookup for it.
    /// </summary>
    private byte ppFocusPlayerGameId;
    private FloorTileLayer focusLayer;
    /// <summary>
    /// Layer reference read by Deserialise and resolved into focusLayer by OnPostDeserialise.
    /// </summary>
    private FloorTileLayerRef ppFocusLayerRef;
    /// <summary>
    /// Entity uid read from data. -1 means no entity, matching what Serialise writes for a null
    /// entity.
    /// </summary>
    private int ppEntityUId;
    private bool isPinned;
    public int creationTime;
    public int expiryTime;

    /// <summary>
    /// focusLayer, focusPlayer and techTypeId are optional. techTypeId lives only in memory, since
    /// Serialise does not write it.
    /// </summary>
    public void OnCreation(	int id, Type type, string message, Player player, Entity entity, 
                            int creationTime, int expiryTime, FloorTileLayer focusLayer=null, Player focusPlayer=null,
                            TechID techTypeId=TechID._NONE)
    {
        this.id = id;
        this.type = type;
        this.message = message;
        this.player = player;
        this.entity = entity;
        this.focusLayer = focusLayer;
        this.focusPlayer = focusPlayer;
        this.techTypeId = techTypeId;
        this.creationTime = creationTime;
        this.expiryTime = expiryTime;
    }

    /// <summary>
    /// Must run after Deserialise, and only once the game's entities, layers and players exist,
    /// because each stored id is looked up through Game.instance here.
    /// </summary>
    public void OnPostDeserialise()
    {
        //Restore links between objects.
        if (ppEntityUId > -1)
        {
            this.entity = Game.instance.GetEntityByUId<Entity>(ppEntityUId);
        }

        if (ppFocusLayerRef != null)
        {
            this.focusLayer = ppFocusLayerRef.GetLayer();
        }

        if (ppFocusPlayerGameId != 254)
        {
            this.focusPlayer = Game.instance.playerManager.GetPlayerByGameId(ppFocusPlayerGameId);
        }
    }

    /// <summary>
    /// Prefers the entity: it centres on the entity's main base layer and selects it. An entity
    /// without occupierData falls through to focusLayer, which only moves the camera. With neither,
    /// nothing happens.
    /// </summary>
    public void GoToTarget()
    {
        if (entity != null && entity.occupierData != null)
        {
            FloorTileLayer layer = entity.occupierData.mainBaseLayer;
            Vector3 position = GameRender.instance.floorRender.GetGroundLocation(layer);
            CameraManager.instance.CentreOnFloorPosition(position, yOffset:0.35f);

            GameUI.instance.SelectEntity(entity, EntityInfo2PanelUI.Section._AUTO);
        }
        else if (focusLayer != null)
        {
            CameraManager.instance.CentreOnFloorPosition
            (
                GameRender.instance.floorRender.GetGroundLocation(focusLayer),
                yOffset:0.35f
            );
        }
    }

    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.id, buffer, offset);
        offset = DataEncoder.Encode(this.type, buffer, offset);
        offset = DataEncoder.Encode(this.message, buffer, offset);
        // Entity and focus player are written as ids, with -1 and 254 when absent, so
        // OnPostDeserialise can relink them.
        offset = DataEncoder.Encode(this.entity != null ? this.entity.uid : -1, buffer, offset);
        offset = DataEncoder.EncodeFloorTileLayer(this.focusLayer, buffer, offset);
        offset = DataEncoder.Encode(this.focusPlayer != null ? focusPlayer.gameId : (byte)254, buffer, offset);
        offset = DataEncoder.Encode(this.creationTime, buffer, offset);
        offset = DataEncoder.Encode(this.expiryTime, buffer, offset);
        offset = DataEncoder.Encode(this.isPinned, buffer, offset);

        return offset;
    }

    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.id, buffer, offset);
        offset = DataEncoder.Decode(out this.type, buffer, offset);
        offset = DataEncoder.Decode(out this.message, buffer, offset);
        offset = DataEncoder.Decode(out this.ppEntityUId, buffer, offset);

        // The layer reference and focus player id are read only from version 51 on. For earlier
        // data, ppFocusLayerRef stays null and ppFocusPlayerGameId keeps its prior value.
        if (Game.instance.currentBundleVersion >= 51)
        {
            offset = DataEncoder.DecodeFloorTileLayer(out this.ppFocusLayerRef, buffer, offset);
        }

        if (Game.instance.currentBundleVersion >= 51)
        {
            offset = DataEncoder.Decode(out this.ppFocusPlayerGameId, buffer, offset);
        }

        offset = DataEncoder.Decode(out this.creationTime, buffer, offset);
        offset = DataEncoder.Decode(out this.expiryTime, buffer, offset);
        offset = DataEncoder.Decode(out this.isPinned, buffer, offset);

        return offset;
    }
}
