/*
 * Shows the map editor's current selection by name and, for flora, a scale slider bound to the
 * select state. Refresh runs with null on Activate and with each entity reported by the select
 * state's static change event, which is subscribed only while the object is enabled. Scale slider
 * changes are sent to the state and shown with one decimal.
 */
using System;
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class MapEditorGodSelectPanelUI : BaseMonoBehaviour
{
    // Assigned via prefab
    public TextMeshProUGUI selectedLbl;
    [Header("Scale")]
    public GameObject scaleGrp;
    public Slider scaleSld;
    public TextMeshProUGUI scaleLbl;
    [Header("Rotation")]
    public GameObject rotationGrp;
    public Slider rotationSld;
    public TMP_InputField rotationIpt;

    /*
     * VARIABLES
     */
    bool isExternalSet;

    /*
     * METHODS
     */
    public void Activate()
    {
        // Starting from null shows the nothing-selected text and hides the scale group until a
        // selection event arrives.
        Refresh(null);
        
        gameObject.SetActive(true);
    }
    
    void OnEnable()
    {
        InputGodSelectState.onSelectedEntityChanged += InputGodSelectState_onSelectedEntityChanged;
    }
    
    void OnDisable()
    {
        InputGodSelectState.onSelectedEntityChanged -= InputGodSelectState_onSelectedEntityChanged;
    }

    void InputGodSelectState_onSelectedEntityChanged(Entity entity)
    {
        Refresh(entity);
    }

    void Refresh(Entity entity)
    {
        // Name
        if (entity == null)
        {
            selectedLbl.text = LocalizationManager.GetTranslation("MapEditorSelectMode_NothingSelected");
        }
        else
        {
            selectedLbl.text = entity.GetName();
        }
        
        // Scale
        var scaleYesNo = entity != null && entity.type == EntityInfo.Type.FLORA;
        scaleGrp.SetActive(scaleYesNo);

        if (scaleYesNo)
        {
            scaleSld.minValue = entity.GetInfo<FloraInfo>().minScale;
            scaleSld.maxValue = entity.GetInfo<FloraInfo>().maxScale;
            scaleSld.value = (entity as Flora).scale;
            scaleLbl.text = scaleSld.value.ToString("0.0");
        }
        
        // Rotation
        rotationGrp.SetActive(false);
    }

    /*
     * EVENTS
     */
    public void OnScaleChanged(float value)
    {
        // Values written while isExternalSet is set neither reach the state nor update the label.
        if (!isExternalSet)
        {
            (InputManager.instance.currentInputState as InputGodSelectState).SetScale(value);
            scaleLbl.text = value.ToString("0.0");
        }
    }
    
    public void OnRotationChanged(float value)
    {
    }
    
    public void OnEndEditScale(string value)
    {
        // Only whole numbers parse, so a fractional scale typed into the field is ignored;
        // accepted values are clamped by the slider's range.
        if (int.TryParse(value, out var val))
        {
            scaleSld.value = val;
        }
    }
    
    public void OnEndEditRotation(string value)
    {
        if (int.TryParse(value, out var val))
        {
            rotationSld.value = val;
        }
    }
}
