/*
 * Pops up a bug notice. It pauses the game and picks the body text by whether the report was AUTO
 * or MANUAL. It shows the file name and report message and copies the file name to the system
 * clipboard. The details group starts hidden, and its toggle button is shown only for AUTO
 * reports.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BugCaughtWindowParams : WindowParams
{
    public enum Type
    {
        AUTO,
        MANUAL,
    }

    public Type type;
    public string fileName;
    public string message;
}

public class BugCaughtWindow : ProjectRomeWindow
{
    public TextMeshProUGUI messageLbl;
    public TextMeshProUGUI fileLocationLbl;
    public Button toggleDetailsBtn;
    public GameObject detailsGrp;
    public TextMeshProUGUI reportLbl;

    BugCaughtWindowParams param;

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as BugCaughtWindowParams;
        CoreManager.instance.PauseGame();
        // Any type other than AUTO, which here means MANUAL, gets the manual body text.
        if (param.type == BugCaughtWindowParams.Type.AUTO)
        {
            messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("BugReport_Body_Auto");
        }
        else
        {
            messageLbl.text = I2.Loc.LocalizationManager.GetTranslation("BugReport_Body_Manual");
        }

        fileLocationLbl.text = param.fileName;
        reportLbl.text = param.message;

        toggleDetailsBtn.gameObject.SetActive(param.type == BugCaughtWindowParams.Type.AUTO);
        detailsGrp.SetActive(false);


        // Unity's TextEditor serves only as a clipboard helper here: selecting all of its text and
        // calling Copy puts the file name on the system clipboard.
        TextEditor textEditor = new TextEditor();
        textEditor.text = param.fileName;
        textEditor.SelectAll();
        textEditor.Copy();

        return base.ProcessOpen(parameters);
    }

    public void ClickClose()
    {
        CloseSelf();
    }

    public void ClickToggleDetails()
    {
        detailsGrp.SetActive(!detailsGrp.activeSelf);
    }

    public void ClickOpenFileInExplorer()
    {
        // Copies the file name to the clipboard again, in the same way as ProcessOpen.
        TextEditor textEditor = new TextEditor();
        textEditor.text = param.fileName;
        textEditor.SelectAll();
        textEditor.Copy();
    }
}
