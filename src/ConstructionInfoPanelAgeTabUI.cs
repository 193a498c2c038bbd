/*
 * Holds references to one age tab's toggle, icon, new and locked markers, and prompt animator; it
 * has no behaviour of its own.
 */
using UnityEngine;
using UnityEngine.UI;

public class ConstructionInfoPanelAgeTabUI : BaseMonoBehaviour
{
    public Toggle mainTgl;
    public Image iconImg;
    public GameObject newGrp;
    public GameObject lockedGrp;
    public Animator promptAnm;
}
