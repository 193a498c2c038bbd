/*
 * Shows a message in an overlay window that can close itself after a delay. The delay starts only
 * once the open animation has completed.
 */
using MiroRix.UI;
using System.Collections;
using TMPro;
using UnityEngine;

public class ToastWindowParams : WindowParams {
    public string message;
    /// <summary>
    /// Seconds to wait after opening before closing. Zero or less turns off the automatic close.
    /// </summary>
    public float autoCloseTimer = 1f;
}

public class ToastWindow : ProjectRomeWindow {
    public GameObject bgFadeGrp;
    public TextMeshProUGUI mainLbl;


    private ToastWindowParams param;


    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        param = parameters as ToastWindowParams;
        mainLbl.text = param.message;

        return base.ProcessOpen(parameters);
    }

    protected override void OnOpenComplete() {
        base.OnOpenComplete();

        if (param.autoCloseTimer > 0) {
            StartCoroutine(AutoCloseCo(param.autoCloseTimer));
        }
    }

    private IEnumerator AutoCloseCo(float time) {
        yield return new WaitForSeconds(time);
        CloseSelf();
    }

    protected override IEnumerator ProcessClose() {
        // The close animation length is set to one second before the base close runs.
        animationLength = 1f;

        yield return StartCoroutine(base.ProcessClose());
    }
}
