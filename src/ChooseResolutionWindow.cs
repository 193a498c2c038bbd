/*
 * Lists the current screen resolution, followed by the resolutions the display reports, as pooled
 * rows. Clicking one reopens VisualSettingsWindow with that resolution. The full-screen mode and
 * cursor setting from the params are passed back unchanged alongside it. Back reopens
 * VisualSettingsWindow with no params.
 */
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;

public class ChooseResolutionWindowParams : WindowParams
{
    public FullScreenMode fullScreenMode;
    public bool isCursorConstrained;
}

public class ChooseResolutionWindow : ProjectRomeWindow
{
    public Button backBtn;

    [Header("Resolution Rows")]
    public GameObject scrollView;
    public Transform resolutionRowHolder;

    ChooseResolutionWindowParams param;

    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ResolutionRowUI>();
    }

    void DrawResolutions()
    {
        ClearRows();

        // The current resolution always goes first, as its own row.
        var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ResolutionRowUI>();
        Resolution resolution = Screen.currentResolution;
        rowUI.Init(resolution);
        rowUI.Activate(resolutionRowHolder);

        var resolutions = Screen.resolutions;

        // Walking from the last entry to the first reverses the order of Screen.resolutions, which
        // Unity returns lowest first, so the largest resolutions are listed at the top.
        for (int i = resolutions.Length - 1; i >= 0; i--)
        {
            resolution = resolutions[i];
            rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ResolutionRowUI>();
            // The width test is strict: a 640-wide mode is listed, but a 480-wide one is not.
            if (resolution.width > 480)
            {
                rowUI.Init(resolution);
                rowUI.Activate(resolutionRowHolder);
                rowUI.onClick += SelectResolution;
            }
        }
    }

    void SelectResolution(Resolution resolution)
    {
        WindowManager.instance.OpenWindow<VisualSettingsWindow>(new VisualSettingsWindowParams()
        {
            resolution = resolution,
            fullScreenMode = param.fullScreenMode,
            isCursorConstrained = param.isCursorConstrained
        });
    }

    public override void FinaliseDestroy()
    {
        ClearRows();
        base.FinaliseDestroy();
    }

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as ChooseResolutionWindowParams;

        DrawResolutions();

        return base.ProcessOpen(parameters);
    }

    public void ClickBack()
    {
        WindowManager.instance.OpenWindow<VisualSettingsWindow>();
    }
}
