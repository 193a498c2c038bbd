/*
 * Lists one pooled row per value of Unity's FullScreenMode enum. Clicking a row reopens
 * VisualSettingsWindow with that mode. The resolution and cursor setting that came in with the
 * params are passed back unchanged, so only the mode differs. Back reopens VisualSettingsWindow
 * with no params.
 */
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;

public class ChooseFullScreenModeWindowParams : WindowParams
{
    public Resolution resolution;
    public bool isCursorConstrained;
}

public class ChooseFullScreenModeWindow : ProjectRomeWindow
{
    public Button backBtn;

    [Header("Rows")]
    public Transform resolutionRowHolder;

    ChooseFullScreenModeWindowParams param;

    void ClearRows()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<FullScreenModeRowUI>();
    }

    void DrawResolutions()
    {
        ClearRows();

        // Every enum value gets a row, so the list follows the enum rather than what the display
        // supports.
        var fullScreenModes = EnumUtil.GetValues<FullScreenMode>();

        foreach (var fullScreenMode in fullScreenModes)
        {
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<FullScreenModeRowUI>();
            rowUI.Init(fullScreenMode);
            rowUI.Activate(resolutionRowHolder);
            rowUI.onClick += SelectResolution;
        }
    }

    void SelectResolution(FullScreenMode fullScreenMode)
    {
        WindowManager.instance.OpenWindow<VisualSettingsWindow>(new VisualSettingsWindowParams()
        {
            resolution = param.resolution,
            fullScreenMode = fullScreenMode,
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
        // SelectResolution reads param, so it is stored here before any row can be clicked.
        param = parameters as ChooseFullScreenModeWindowParams;

        DrawResolutions();

        return base.ProcessOpen(parameters);
    }

    public void ClickBack()
    {
        WindowManager.instance.OpenWindow<VisualSettingsWindow>();
    }
}
