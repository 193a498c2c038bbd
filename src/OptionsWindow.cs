/*
 * Acts as a hub menu. Each public Click method forwards to a Do method that replaces this window
 * with one settings or information window through WindowManager. Closing picks the menu to return
 * to from CoreManager's current state.
 */
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
public class OptionsWindow : ProjectRomeWindow {
	void DoVisualSettings() {
		WindowManager.instance.OpenWindow<VisualSettingsWindow>();
	}
	void DoQualitySettings() {
		WindowManager.instance.OpenWindow<QualitySettingsWindow>();
	}
	void DoAudioSettings() {
		WindowManager.instance.OpenWindow<AudioSettingsWindow>();
	}
	void DoGameControls() {
		WindowManager.instance.OpenWindow<GameControlsWindow>();
	}
	void DoKeyBindings() {
		WindowManager.instance.OpenWindow<KeyBindingsWindow>();
	}
	void DoChooseLanguage() {
		WindowManager.instance.OpenWindow<ChooseLanguageWindow>();
	}
	void DoFeedback() {
		WindowManager.instance.OpenWindow<FeedbackWindow>();
	}
	void DoCredits() {
		WindowManager.instance.OpenWindow<CreditsWindow>();
	}
	/// <summary>
	/// The state is checked in order: in game first, then the scenario editor, otherwise the main
	/// menu.
	/// </summary>
	void DoClose() {
        if ( CoreManager.instance.IsInGame() )
            WindowManager.instance.OpenWindow<GameMenuWindow>();
        else if ( CoreManager.instance.IsInScenarioEditor() )
            WindowManager.instance.OpenWindow<ScenarioMenuWindow>();
        else
            WindowManager.instance.OpenWindow<MainMenuWindow>();
	}
	/// <summary>
	/// Adds nothing to the base open behaviour.
	/// </summary>
	protected override IEnumerator ProcessOpen (WindowParams parameters) {
		return base.ProcessOpen(parameters);
	}
	protected override void OnRightClick() {
		DoClose();
	}
	public void ClickClose() {
		DoClose();
	}
	public void ClickAudioSettings() {
		DoAudioSettings();
	}
	public void ClickVisualSettings() {
		DoVisualSettings();
	}
	public void ClickQualitySettings() {
		DoQualitySettings();
	}
	public void ClickGameControlsSettings() {
		DoGameControls();
	}
	public void ClickKeyBindingsSettings() {
		DoKeyBindings();
	}
	public void ClickChooseLanguage() {
		DoChooseLanguage();
	}
	public void ClickFeedback() {
		DoFeedback();
	}
	public void ClickCredits() {
		DoCredits();
	}
}
