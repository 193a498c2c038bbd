/*
 * Marks the map editor intro as seen in PlayerPrefs, then closes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using MiroRix.UI;
using MiroRix.Network;

public class MapEditorIntroWindow : ProjectRomeWindow
{
    public void ClickOk()
    {
        PlayerPrefs.SetInt("PP_SEEN_MAP_EDITOR_INTRO", 1);
        CloseSelf();
    }
}
