/*
 * Whenever the number of open windows changes, this returns keyboard input and camera control to
 * gameplay only when no windows remain, and takes both away while any window is open. Each manager
 * is skipped if it has no instance.
 */
using UnityEngine;
using MiroRix.UI;

public class ProjectRomeWindowManager : WindowManager
{
    protected override void OnWindowCountChanged()
    {
        base.OnWindowCountChanged();

        //if no windows, make sure the key elements are available
        if (InputManager.instance != null)
        {
            if (currentWindowCount == 0)
            {
                InputManager.instance.areKeysAvailable = true;
            }
            else
            {
                InputManager.instance.areKeysAvailable = false;
            }
        }

        if (CameraManager.instance != null)
        {
            if (currentWindowCount == 0)
            {
                CameraManager.instance.SetEnabled(true);
            }
            else
            {
                CameraManager.instance.SetEnabled(false);
            }
        }
    }
}
