/*
 * Base window that fades its canvas groups in and out with iTween, setting every group's alpha
 * from one tweened value. Showing starts a fade-in, and when it ends iTween calls OnOpenComplete.
 * Closing fades out, waits the fade's length in real time, then runs the base close. While the
 * window is enabled and on top of the window stack, the right mouse button or Escape calls the
 * overridable OnRightClick.
 */
using UnityEngine;
using MiroRix.UI.Extensions;
using MiroRix.UI;

public class ProjectRomeWindow : Window
{
    public CanvasGroup[] canvasGroups;
    public GameObject darkBackgroundBlurGrp;

    protected float animationLength = 0.1f;

    protected override void Awake()
    {
        gameObject.SetActive(false);

        base.Awake();

        // Every group starts fully transparent, so the first fade-in runs its full 0.1 s.
        for (int i = 0; i < canvasGroups.Length; i++)
        {
            canvasGroups[i].alpha = 0;
        }
    }

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        if(darkBackgroundBlurGrp != null)
        {
            // The blurred dark backdrop shows only in main menu mode.
            darkBackgroundBlurGrp.gameObject.SetActive(CoreManager.instance.mode == CoreManager.Mode.MAIN_MENU);
        }

        yield break;
    }

    public override void ShowWindow()
    {
        base.ShowWindow();
        AnimateIn();
    }

    protected override System.Collections.IEnumerator ProcessClose()
    {
        //animate out
        float length = AnimateOut();
        yield return StartCoroutine(length.WaitForRealSeconds());

        yield return StartCoroutine(base.ProcessClose());
    }

    void AnimateIn()
    {
        // Stopping any running tween keeps a fade-out and a fade-in from fighting over alpha.
        iTween.Stop(gameObject);

        // The duration scales with the distance left, read from group 0, so the array needs at
        // least one entry. At alpha 0.5 the fade takes 0.1 × 0.5 = 0.05 s. iTween calls
        // OnOpenComplete by name when it finishes.
        iTween.ValueTo(gameObject, iTween.Hash(
            "time", animationLength * (1f - canvasGroups[0].alpha),
            "from", canvasGroups[0].alpha,
            "to", 1f,
            "easetype", iTween.EaseType.easeInOutSine,
            "onupdate", nameof(OnAnimateUpdate),
            "oncomplete", nameof(OnOpenComplete)
            ));
    }

    float AnimateOut()
    {
        // Fade-out time is proportional to the current alpha: a fully shown window takes 0.1 s and
        // a hidden one 0 s. ProcessClose waits exactly this long, because no completion callback
        // is set here.
        float time = animationLength * canvasGroups[0].alpha;

        iTween.Stop(gameObject);

        iTween.ValueTo(gameObject, iTween.Hash(
            "time", time,
            "from", canvasGroups[0].alpha,
            "to", 0f,
            "easetype", iTween.EaseType.easeInOutSine,
            "onupdate", nameof(OnAnimateUpdate)
        ));

        return time;
    }

    void OnAnimateUpdate(float val)
    {
        for (int i = 0; i < canvasGroups.Length; i++)
        {
            canvasGroups[i].alpha = val;
        }
    }

    protected virtual void OnRightClick()
    {

    }

    protected virtual void Update()
    {
        if (!isEnabled) return;

        if (Input.GetMouseButtonDown(1))
        {
            // Both inputs act only for the topmost window, so stacked windows don't all react to
            // one press.
            if (WindowManager.instance.GetCurrentWindow() == this)
            {
                OnRightClick();
            }
        }

        //go back if escape key
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            if (WindowManager.instance.GetCurrentWindow() == this)
            {
                OnRightClick();
            }
        }
    }
}
