/*
 * Drives the map editor's visual options. Each option is a pair of on/off toggles, and each
 * handler acts only when its own toggle turns on, so switching a pair triggers one action.
 * RefreshToggles sets the toggle states without firing handlers. Only the headquarters overlay
 * state is read from the user's saved setting; contours, water and trees are set to fixed
 * defaults.
 */
using UnityEngine;
using UnityEngine.UI;

public class MapEditorVisualOptionsPanelUI : BaseMonoBehaviour 
{
    [Header("Contours")]
    public Toggle colonyShipOverlayOnTgl;
    public Toggle colonyShipOverlayOffTgl;
    
    [Header("Contours")]
    public Toggle contoursOnTgl;
    public Toggle contoursOffTgl;
    
    [Header("Water")]
    public Toggle waterOnTgl;
    public Toggle waterOffTgl;
    
    [Header("Trees")]
    public Toggle treesOnTgl;
    public Toggle treesOffTgl;

    public void InitMapEditor()
    {
        RefreshToggles();
    }
    
    private void RefreshToggles()
    {
        // Only this option reflects a stored value; the other pairs are reset to contours off,
        // water on and trees on, without changing the actual scene state.
        var isHeadquartersOverlayOn = ProjectRomeUser.me.IsMapEditorHeadquartersOverlayOn();
        colonyShipOverlayOnTgl.SetIsOnWithoutNotify(isHeadquartersOverlayOn);
        colonyShipOverlayOffTgl.SetIsOnWithoutNotify(!isHeadquartersOverlayOn);
        
        contoursOnTgl.SetIsOnWithoutNotify(false);
        contoursOffTgl.SetIsOnWithoutNotify(true);

        waterOnTgl.SetIsOnWithoutNotify(true);
        waterOffTgl.SetIsOnWithoutNotify(false);
        
        treesOnTgl.SetIsOnWithoutNotify(true);
        treesOffTgl.SetIsOnWithoutNotify(false);
    }
    
    public void OnColonyShipOverlayToggledOn(bool isOn)
    {
        // The handler for the toggle being switched off is skipped, so one change in a pair
        // performs exactly one call.
        if (!isOn)
        {
            return;
        }
        
        ProjectRomeUser.me.ChangeMapEditorHeadquartersOverlay(true);
    }
    
    public void OnColonyShipOverlayToggledOff(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        
        ProjectRomeUser.me.ChangeMapEditorHeadquartersOverlay(false);
    }

    public void OnContourToggledOn(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        
        ResourceSingleton<GlobalAssetManager>.Instance.ChangeContourMode(true);
    }

    public void OnContourToggledOff(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        
        ResourceSingleton<GlobalAssetManager>.Instance.ChangeContourMode(false);
    }

    public void OnWaterToggledOn(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        
        CameraManager.instance.ToggleWaterVisibility(true);
    }

    public void OnWaterToggledOff(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        
        CameraManager.instance.ToggleWaterVisibility(false);
    }

    public void OnTreesToggledOn(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        
        OnTreesToggled(true);
    }

    public void OnTreesToggledOff(bool isOn)
    {
        if (!isOn)
        {
            return;
        }
        
        OnTreesToggled(false);
    }
    
    /// <summary>
    /// Walks the flora children from last to first and shows or hides only those whose EntityRender
    /// is a TreeRender, leaving other flora visible. Only objects under floras at the moment of the
    /// click are affected.
    /// </summary>
    private void OnTreesToggled(bool isOn)
    {
        var index = GameRender.instance.floorRender.floras.childCount;
        while (index-- > 0)
        {
            var entityRender = GameRender.instance.floorRender.floras.GetChild(index).GetComponent<EntityRender>();
            if (entityRender != null && entityRender is TreeRender)
            {
                entityRender.gameObject.SetActive(isOn);
            }
        }
    }
}
