/*
 * Connects the map editor's sculpt panel to the current InputGodSculptState. Sliders and input
 * fields show brush size and flow amount at ten times the state's values, and slider moves are
 * divided by ten before reaching the state. Activate syncs the controls and subscribes to the
 * state's static change events, which OnDisable removes.
 */
using UnityEngine;
using TMPro;
using I2.Loc;
using UnityEngine.UI;

public class MapEditorGodSculptPanelUI : BaseMonoBehaviour
{
    // Assigned via prefab
    public Slider brushSizeSld;
    public TMP_InputField brushSizeIpt;
    public Slider flowAmountSld;
    public TMP_InputField flowAmountIpt;
    public Toggle autoTerrainOnTgl;
    public Toggle autoTerrainOffTgl;

    /*
     * VARIABLES
     */
    bool isExternalSet;


    /*
     * METHODS
     */
    public void Activate()
    {
        isExternalSet = true;
        // Slider ranges are in tenths of the state's units: brush 10 to 100 maps to 1 to 10, and
        // flow 1 to 50 maps to 0.1 to 5.
        brushSizeSld.minValue = 10f;
        brushSizeSld.maxValue = 100f;
        flowAmountSld.minValue = 1f;
        flowAmountSld.maxValue = 50f;
        brushSizeSld.value = (InputManager.instance.currentInputState as InputGodSculptState).currentBrushSize * 10f;
        flowAmountSld.value = (InputManager.instance.currentInputState as InputGodSculptState).currentFlowAmount * 10f;
        
        // Calling the handlers directly fills the input fields before subscribing for later
        // changes.
        InputGodSculptState_onBrushSizeChanged((InputManager.instance.currentInputState as InputGodSculptState).currentBrushSize);
        InputGodSculptState_onFlowAmountChanged((InputManager.instance.currentInputState as InputGodSculptState).currentFlowAmount);
        
        InputGodSculptState.onBrushSizeChanged += InputGodSculptState_onBrushSizeChanged;
        InputGodSculptState.onFlowAmountChanged += InputGodSculptState_onFlowAmountChanged;
        
        autoTerrainOnTgl.isOn = MapEditorUI.instance.isAutoTerrain;
        autoTerrainOffTgl.isOn = !MapEditorUI.instance.isAutoTerrain;
        isExternalSet = false;
        
        gameObject.SetActive(true);
    }
    
    void OnDisable()
    {
        InputGodSculptState.onBrushSizeChanged -= InputGodSculptState_onBrushSizeChanged;
        InputGodSculptState.onFlowAmountChanged -= InputGodSculptState_onFlowAmountChanged;
    }

    void InputGodSculptState_onBrushSizeChanged(float brushSize)
    {
        // The flag stops the slider's change callback from sending the value back; for example, a
        // brush size of 2.5 sets the slider to 25 and the field to "25".
        isExternalSet = true;
        brushSizeSld.value = brushSize * 10f;
        isExternalSet = false;
        brushSizeIpt.text = (brushSize * 10f).ToString("0");
    }
    
    void InputGodSculptState_onFlowAmountChanged(float flowAmount)
    {
        isExternalSet = true;
        flowAmountSld.value = flowAmount * 10f;
        isExternalSet = false;
        flowAmountIpt.text = (flowAmount * 10f).ToString("0");
    }
    
    /*
     * EVENTS
     */
    public void OnBrushSizeChanged(float value)
    {
        // User moves are divided by ten, so a slider at 40 sets a brush size of 4.
        if (isExternalSet == false)
        {
            (InputManager.instance.currentInputState as InputGodSculptState).SetBrushSize(value / 10f);
        }
    }
    
    public void OnFlowAmountChanged(float value)
    {
        if (isExternalSet == false)
        {
            (InputManager.instance.currentInputState as InputGodSculptState).SetFlowAmount(value / 10f);
        }
    }
    
    public void OnEndEditBrushSize(string value)
    {
        // Only whole numbers parse, and the slider clamps to its range, so typing 150 gives 100
        // and typing "25.5" is ignored.
        if (int.TryParse(value, out var val))
        {
            brushSizeSld.value = val;
        }
    }
    
    public void OnEndFlowAmountSize(string value)
    {
        if (int.TryParse(value, out var val))
        {
            flowAmountSld.value = val;
        }
    }

    public void OnToggleAutoTerrainOn(bool isOn)
    {
        // Only the toggle that switches on acts, so its partner switching off does not send a
        // second change.
        if (isOn && isExternalSet == false)
        {
            MapEditorUI.instance.ToggleAutoTerrain(true);
        }
    }
    
    public void OnToggleAutoTerrainOff(bool isOn)
    {
        if (isOn && isExternalSet == false)
        {
            MapEditorUI.instance.ToggleAutoTerrain(false);
        }
    }
}
