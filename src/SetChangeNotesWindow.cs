/*
 * Asks for change notes before publishing a scenario and then opens the publishing overlay with
 * the notes. Skipping publishes with null notes. The overlay is opened from the close callback, so
 * it appears after this window closes.
 */
using System.Collections;
using UnityEngine;
using MiroRix.UI;
using TMPro;

public class SetChangeNotesWindowParams : WindowParams {
    public bool isNew;
    public int visibility;
    public ScenarioFile scenarioFile;
}

public class SetChangeNotesWindow : ProjectRomeWindow {

    public GameObject fadeBackgroundGrp;

    public TMP_InputField changeNotesIpt;
    public TextMeshProUGUI placeholderLbl;
    private SetChangeNotesWindowParams param;
    
    private void TrySubmitWithChangeNotes() {
        // Whitespace-only input counts as empty. Instead of submitting, the placeholder turns into
        // a red prompt.
        var message = changeNotesIpt.text.Trim();
        if (message.Length == 0) {
            placeholderLbl.text = "Add your change notes here!";
            placeholderLbl.color = Color.red;
            return;
        }

        Submit(message);
    }

    private void Submit(string changeNotes) {

        // Visibility, file and the isNew flag are passed through unchanged from the params this
        // window was opened with.
        SetCloseFunc(() => {
            WindowManager.instance.OpenWindowOverlay<PublishingScenarioWindow>(new PublishingScenarioWindowParams {
                visibility = param.visibility,
                scenarioFile = param.scenarioFile,
                changeNotes = changeNotes,
                isNew = param.isNew,
            });
        });

        CloseSelf();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        param = parameters as SetChangeNotesWindowParams;
        return base.ProcessOpen(parameters);
    }

    public void ClickSubmit() {
        TrySubmitWithChangeNotes();
    }

    public void ClickSkip() {
        Submit(null);
    }

    public void ClickClose() {
        CloseSelf();
    }
}
