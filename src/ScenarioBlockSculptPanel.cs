/*
 * Hint and mode panel for block sculpting, with four toggles matching the WHOLE, SIDE, CORNER and
 * VERTEX modes. Turning a toggle on calls ChangeMode on the current input state. While the panel
 * is enabled, the state's static onModeChanged event sets the matching toggle and rewrites the
 * hint label. Each path casts InputManager.instance.currentInputState to InputGodBlockSculptState,
 * so the panel must be used only while that state is current, or the cast throws
 * InvalidCastException.
 */
using System.Collections.Generic;
using MiroRix.UI;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using I2.Loc;

public class ScenarioBlockSculptPanel : DraggablePanel
{
    public TextMeshProUGUI mainLbl;

    public Toggle modeBlockTgl;
    public Toggle modeSideTgl;
    public Toggle modeCornerTgl;
    public Toggle modeVertexTgl;

    List<InputGodBlockSculptState.SculptMode> modes;

    /// <summary>
    /// Shows the panel and writes the hint for the mode already active.
    /// </summary>
    public void Activate()
    {
        gameObject.SetActive(true);
        UpdateLabel();
    }

    /// <summary>
    /// Hooked only while the panel is enabled, so a hidden panel ignores mode changes.
    /// </summary>
    private void OnEnable()
    {
        InputGodBlockSculptState.onModeChanged += InputGodBlockSculptState_onModeChanged;
    }

    private void OnDisable()
    {
        InputGodBlockSculptState.onModeChanged -= InputGodBlockSculptState_onModeChanged;
    }

    /// <summary>
    /// Keeps the toggles in step when the mode changes from anywhere, then refreshes the hint.
    /// </summary>
    private void InputGodBlockSculptState_onModeChanged(InputGodBlockSculptState.SculptMode obj)
    {
        switch (obj)
        {
            case InputGodBlockSculptState.SculptMode.WHOLE:
                modeBlockTgl.isOn = true;
                break;
            case InputGodBlockSculptState.SculptMode.SIDE:
                modeSideTgl.isOn = true;
                break;
            case InputGodBlockSculptState.SculptMode.CORNER:
                modeCornerTgl.isOn = true;
                break;
            case InputGodBlockSculptState.SculptMode.VERTEX:
                modeVertexTgl.isOn = true;
                break;
        }

        UpdateLabel();
    }

    /// <summary>
    /// Reads the mode from the live input state instead of storing it, so the label cannot drift
    /// from that state. The hint texts are fixed English.
    /// </summary>
    void UpdateLabel()
    {
        InputGodBlockSculptState.SculptMode mode = ((InputGodBlockSculptState)InputManager.instance.currentInputState).sculptMode;

        switch (mode)
        {
            case InputGodBlockSculptState.SculptMode.WHOLE:
                mainLbl.text = "Click and drag to adjust\n" +
                    "Hold [Ctrl] to Flatten\n" +
                    "Hold [Alt] to match neighbours";
                break;
            case InputGodBlockSculptState.SculptMode.SIDE:
                mainLbl.text = "Click and drag to adjust\n" +
                    "Hold [Ctrl] to disable snapping";
                break;
            case InputGodBlockSculptState.SculptMode.CORNER:
                mainLbl.text = "Click and drag to adjust\n" +
                    "Hold [Ctrl] to disable snapping";
                break;
            case InputGodBlockSculptState.SculptMode.VERTEX:
                mainLbl.text = "Click and drag to adjust";
                break;
        }
    }

    /// <summary>
    /// Only the toggle turning on acts; the one turning off passes false and is ignored, so a
    /// switch between modes calls ChangeMode once. The three handlers below follow the same rule.
    /// </summary>
    public void ClickModeBlock(bool isOn)
    {
        if (isOn == true)
        {
            ((InputGodBlockSculptState)InputManager.instance.currentInputState).ChangeMode(InputGodBlockSculptState.SculptMode.WHOLE);
        }
    }

    public void ClickModeSide(bool isOn)
    {
        if (isOn == true)
        {
            ((InputGodBlockSculptState)InputManager.instance.currentInputState).ChangeMode(InputGodBlockSculptState.SculptMode.SIDE);
        }
    }

    public void ClickModeCorner(bool isOn)
    {
        if (isOn == true)
        {
            ((InputGodBlockSculptState)InputManager.instance.currentInputState).ChangeMode(InputGodBlockSculptState.SculptMode.CORNER);
        }
    }

    public void ClickModeVertex(bool isOn)
    {
        if (isOn == true)
        {
            ((InputGodBlockSculptState)InputManager.instance.currentInputState).ChangeMode(InputGodBlockSculptState.SculptMode.VERTEX);
        }
    }
}
