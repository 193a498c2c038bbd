/*
 * Shows a "saving" message while the host's save runs, then shows a completion message and closes
 * itself. After the open finishes, a coroutine checks GameNetworkManager's isHostSaveActive flag
 * once per frame.
 */
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
using MiroRix.Network;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class HostSavingGameWindow : ProjectRomeWindow
{
    public TextMeshProUGUI messageLbl;

    protected override IEnumerator ProcessOpen(WindowParams parameters)
    {
        messageLbl.text = LocalizationManager.GetTranslation("MPHostSavingGame");

        return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete()
    {
        base.OnOpenComplete();

        StartCoroutine(CheckForCompleteCo());
    }

    private IEnumerator CheckForCompleteCo()
    {
        while (GameNetworkManager.instance.isHostSaveActive)
        {
            yield return null;
        }

        messageLbl.text = LocalizationManager.GetTranslation("MPHostSaveComplete");
        CloseSelf();
    }

    protected override IEnumerator ProcessClose()
    {
        // animationLength is set to 1 before the base close runs.
        animationLength = 1f;

        yield return StartCoroutine(base.ProcessClose());
    }
}
