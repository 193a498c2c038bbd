/**
 * 
 *  ProjectRomePublic
 *  KeyBindingsWindowAlreadyAssignedUI.cs
 *  
 */

using UnityEngine;
using TMPro;
using System.Collections;

/**
 * KeyBindingsWindowAlreadyAssignedUI.cs
 */
public class KeyBindingsWindowAlreadyAssignedUI : MonoBehaviour
{
    public TextMeshProUGUI mainLbl;
    public float showTime;

    private Coroutine showCo = null;

    public void Init(KeyCode keyCode, HotKeyID hotKeyId)
    {
        mainLbl.text = "{0} already assigned to <hotkey>{1}</hotkey>".FormatString(keyCode.ToString(), Lexicon.GetName(hotKeyId)).ParseGameText();

        // Any running hide timer is stopped, so a repeated warning gets the full showTime again.
        if (showCo != null)
        {
            CoreManager.instance.StopCoroutine(showCo);
        }

        // The coroutine runs on CoreManager because Unity can't start a coroutine on an inactive
        // object, and this object is only activated on the next line.
        showCo = CoreManager.instance.StartCoroutine(ShowCo());

        this.gameObject.SetActive(true);
    }
    public void Hide()
    {
        if (showCo != null)
        {
            CoreManager.instance.StopCoroutine(showCo);
        }
        showCo = null;

        this.gameObject.SetActive(false);
    }

    IEnumerator ShowCo()
    {
        // Hides the warning after showTime seconds unless Hide or a new Init has stopped the
        // coroutine first.
        yield return new WaitForSeconds(showTime);

        this.gameObject.SetActive(false);
    }

} // class KeyBindingsWindowAlreadyAssignedUI
