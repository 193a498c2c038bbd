/*
 * Pooled row offering one flora or utility type. Click passes the stored entity type and id to the
 * onSelect listeners.
 */
using TMPro;
using UnityEngine.UI;

public class SelectEntityTypeRowUI : AssetPoolItem
{
    public Image iconImg;
    public TextMeshProUGUI nameLbl;
    public TextMeshProUGUI ageLbl;

    EntityInfo.Type entityType;
    int entityTypeId;


    public event System.Action<EntityInfo.Type, int> onSelect;


    public void Init(EntityInfo.Type entityType, int entityTypeId)
    {
        this.entityType = entityType;
        this.entityTypeId = entityTypeId;

        // The int id is cast to the enum for its entity type. Flora sets both icon and name,
        // utility sets only its name, and any other type leaves both as they were.
        switch(entityType)
        {
            case EntityInfo.Type.FLORA:
                FloraID floraTypeId = (FloraID)entityTypeId;
                iconImg.sprite = IconManager.instance.GetSpriteIcon(floraTypeId);
                nameLbl.text = floraTypeId.ToName();
                break;
            case EntityInfo.Type.UTILITY:
                UtilityID utilityTypeId = (UtilityID)entityTypeId;
                nameLbl.text = utilityTypeId.ToName();
                break;
        }
    }

    public override void Deactivate()
    {
        // Clearing the listeners keeps a reused row from calling old handlers.
        onSelect = null;
        base.Deactivate();
    }

    void DoSelect()
    {
        if (onSelect != null) onSelect(entityType, entityTypeId);
    }

    public void Click()
    {
        DoSelect();
    }
}
