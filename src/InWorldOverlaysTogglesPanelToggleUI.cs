/*
 * Pairs a UI toggle with the overlay type it stands for; it holds data only.
 */
using UnityEngine;
using UnityEngine.UI;

public class InWorldOverlaysTogglesPanelToggleUI : BaseMonoBehaviour
{
    public Toggle mainTgl;
    public InWorldEntityOverlayBaseUI.Type overlayType;
}
