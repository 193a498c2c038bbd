/*
 * Shows sliders for master, music and effects volume, fills them from AudioManager when the window
 * opens, and passes each slider change straight back to AudioManager. Saving happens once, when
 * the window is torn down, not on each change. Back and right-click both return to OptionsWindow.
 */
using MiroRix.UI;
using UnityEngine;
using UnityEngine.UI;

public class AudioSettingsWindow : ProjectRomeWindow
{
    public Slider volumeSld;
    public Slider musicSld;
    public Slider effectsSld;

    private void DoBack()
    {
        WindowManager.instance.OpenWindow<OptionsWindow>();
    }

    protected override void OnRightClick()
    {
        DoBack();
    }

    /// <summary>
    /// Slider values are set before the base open. Because this method has no yield, all of it runs
    /// as soon as it is called.
    /// </summary>
    protected override System.Collections.IEnumerator ProcessOpen(WindowParams parameters)
    {
        volumeSld.value = AudioManager.instance.masterVolume;
        musicSld.value = AudioManager.instance.musicVolume;
        effectsSld.value = AudioManager.instance.sfxVolume;

        return base.ProcessOpen(parameters);
    }

    public override void FinaliseDestroy()
    {
        AudioManager.instance.Save();
        base.FinaliseDestroy();
    }

    public void ClickClose()
    {
        DoBack();
    }

    public void OnVolumeChanged(float val)
    {
        AudioManager.instance.UpdateMasterVolume(val);
    }

    public void OnMusicChanged(float val)
    {
        AudioManager.instance.UpdateMusicVolume(val);
    }

    public void OnEffectsChanged(float val)
    {
        AudioManager.instance.UpdateSFXVolume(val);
    }

    /// <summary>
    /// Only the end of a drag plays the test clip, while OnEffectsChanged only sets the volume.
    /// </summary>
    public void OnEndEffectsDrag()
    {
        AudioManager.instance.PlayTestSFXClip();
    }
}
