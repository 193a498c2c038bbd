/*
 * Reports that a fishing location became visible. It has no fields of its own: icon, title and
 * message each look up the base entityUId in the game's entity table and cast the result to
 * WaterContent, so they reflect that entity as it exists when called. Serialisation only passes
 * through to the base class.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

public class Notification2WaterContentVisible : Notification2
{
    public override byte byteTypeId
    {
        get { return (byte) NotificationTypeId.WaterContentVisible; }
        set { }
    }

    #region Text Getting
    public override Sprite GetIcon() 
    {
        // The as cast yields null for a missing or non-WaterContent entity, and then no icon is
        // returned.
        WaterContent contentEntity = Game.instance.GetEntityByUId<Entity>(entityUId) as WaterContent;
        return contentEntity == null ? null : IconManager.instance.GetSpriteIcon(contentEntity.typeId);
    }
    public override string GetTitle()
    {
        WaterContent contentEntity = Game.instance.GetEntityByUId<Entity>(entityUId) as WaterContent;
        // With no entity the replacement is null, which String.Replace treats as empty, so
        // <fishinglocation> is simply removed.
        return base.GetTitle().Replace("<fishinglocation>", contentEntity == null ? null : contentEntity.typeId.ToName());
    }
    public override string GetMessage()
    {
        WaterContent contentEntity = Game.instance.GetEntityByUId<Entity>(entityUId) as WaterContent;
        return base.GetMessage().Replace("<fishinglocation>", contentEntity == null ? null : contentEntity.typeId.ToName());
    }
    
    #endregion

    public override string ToString () { return "[Notification2WaterContentVisible]"; }

    #region Serialisation
    /// <summary>
    /// Nothing extra to write, since all text is rebuilt from the base entity id.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        return base.Serialise (buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        return base.Deserialise (buffer, offset);
    }
    #endregion
}
