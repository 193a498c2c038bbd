/// <summary>
/// Info dialog where close, OK and right-click all just close the window, while two buttons call
/// the core manager's wiki and Discord openers.
/// </summary>
public class ModInfoWindow : ProjectRomeWindow
{
    protected override void OnRightClick()
    {
        this.CloseSelf();
    }

    public void ClickClose()
    {
        this.CloseSelf();
    }

    public void ClickOk()
    {
        this.CloseSelf();
    }

    public void ClickWiki()
    {
        CoreManager.instance.OpenWiki();
    }

    public void ClickDiscord()
    {
        CoreManager.instance.OpenDiscord();
    }
}
