/*
 * Stores the params holding a zip file name when opened, then defers to the base open, and offers
 * a close button.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BugUploadingWindowParams : WindowParams
{
    public string zipFileName;
}

public class BugUploadingWindow : ProjectRomeWindow
{
    public TextMeshProUGUI messageLbl;
    public TextMeshProUGUI fileLocationLbl;

    BugUploadingWindowParams param;

    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        param = parameters as BugUploadingWindowParams;

        return base.ProcessOpen(parameters);
    }

    public void ClickClose()
    {
        CloseSelf();
    }
}
