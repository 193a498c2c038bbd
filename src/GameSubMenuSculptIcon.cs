/*
 * Holds one sculpt mode for a menu toggle and labels it with the enum's raw name. Init does not
 * activate the object.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameSubMenuSculptIcon : BaseMonoBehaviour
{
    public InputSculptState.SculptMode sculptMode { get; private set; }

    public Toggle mainTgl;
    public Text mainLbl;

    public void Init(InputSculptState.SculptMode sculptMode)
    {
        this.sculptMode = sculptMode;
        mainLbl.text = sculptMode.ToString();
    }
}
