/*
 * Asks for change notes before publishing a mod and then opens the mod publishing overlay with
 * them. Skipping passes null notes. The overlay opens through the close callback once this window
 * has closed.
 */
using System.Collections;
using UnityEngine;
using MiroRix.UI;
using TMPro;

public class SetPublishModChangeNotesWindowParams : WindowParams {
    public bool isNew;
    public int visibility;
    public ModEntry modEntry;
}

public class SetPublishModChangeNotesWindow : ProjectRomeWindow {

    public GameObject fadeBackgroundGrp;

    public TMP_InputField changeNotesIpt;
    public TextMeshProUGUI placeholderLbl;
    private SetPublishModChangeNotesWindowParams param;
    
    private void TrySubmitWithChangeNotes() {
        // Trimmed empty input is refused, and the placeholder turns into a red prompt instead.
        var message = changeNotesIpt.text.Trim();
        if (message.Length == 0) {
            placeholderLbl.text = "Add your change notes here!";
            placeholderLbl.color = Color.red;
            return;
        }

        Submit(message);
    }

    private void Submit(string changeNotes) {

        // Visibility, mod entry and isNew are forwarded exactly as they were received in the
        // params.
        SetCloseFunc(() => {
            WindowManager.instance.OpenWindowOverlay<PublishingModWindow>(new PublishingModWindowParams {
                visibility = param.visibility,
                modEntry = param.modEntry,
                changeNotes = changeNotes,
                isNew = param.isNew,
            });
        });

        CloseSelf();
    }

    protected override IEnumerator ProcessOpen(WindowParams parameters) {
        param = parameters as SetPublishModChangeNotesWindowParams;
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
