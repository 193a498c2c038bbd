/*
 * Lists the languages reported by I2 Localization as pooled rows. Clicking one sets it as the
 * current language, calls NumberExtensions.Init and returns to OptionsWindow. Close and
 * right-click return without changing anything. Rows are returned to the pool before each draw and
 * on destroy.
 */
using MiroRix.UI;
using System.Collections.Generic;
using UnityEngine;

public class ChooseLanguageWindow : ProjectRomeWindow
{
    static public HashSet<string> validLanguageCodes = new HashSet<string>
    {
        "en",
        "de",
        "es",
        "fr",
        "jp",
        "ko",
        "zh-CN",
        "zh-TW",
        "ru",
        "it",
        "pt-BR",
        "cz",
        "tr",
    };

    public Transform rowsTfm;

    void DoChangeLanguageSettings(string langName)
    {
        I2.Loc.LocalizationManager.CurrentLanguage = langName;

        // NumberExtensions.Init runs after CurrentLanguage is set, so it sees the new language.
        NumberExtensions.Init();
    }

    void DoClose()
    {
        WindowManager.instance.OpenWindow<OptionsWindow>();
    }

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        DrawLanguageButtons();
        return base.ProcessOpen(parameters);
    }

    public override void FinaliseDestroy()
    {
        ClearLanguageButtons();
        base.FinaliseDestroy();
    }

    protected override void OnRightClick()
    {
        DoClose();
    }

    void ClearLanguageButtons()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<ChooseLanguageRowUI>();
    }

    void DrawLanguageButtons()
    {
        ClearLanguageButtons();

        // The rows come from I2's own language list, and validLanguageCodes is not consulted here.
        var langNames = I2.Loc.LocalizationManager.GetAllLanguages(true);
        foreach (var langName in langNames)
        {
            var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ChooseLanguageRowUI>();
            rowUI.Init(langName);
            rowUI.onClick += RowUI_onClick;
            rowUI.Activate(rowsTfm);
        }
    }

    void RowUI_onClick(string language)
    {
        DoChangeLanguageSettings(language);
        DoClose();
    }

    public void ClickClose()
    {
        DoClose();
    }
}
