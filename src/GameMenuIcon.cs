/*
 * Shows a menu toggle only while the core game is on, and for an input mode flagged as debug also
 * ties the object to the debug setting.
 */
using UnityEngine;
using MiroRix.UI;
using UnityEngine.UI;

public class GameMenuIcon : BaseMonoBehaviour
{
    public InputManager.InputMode inputMode;

    [HideInInspector] public Toggle mainTgl;

    void Awake()
    {
        mainTgl = GetComponent<Toggle>();
    }

    public void Refresh(bool isCoreOn, bool isDebugOn)
    {
        mainTgl.gameObject.SetActive(isCoreOn);

        // mainTgl sits on this object, so for debug modes this second SetActive overrides the
        // first.
        if (isCoreOn && InputManager.instance.GetInputState<InputBaseState>(inputMode).isDebug)
        {
            gameObject.SetActive(isDebugOn);
        }
    }
}
