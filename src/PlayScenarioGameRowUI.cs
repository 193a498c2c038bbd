/*
 * Shows one saved scenario file as a pooled, clickable row and tells single clicks from double
 * clicks by the time between them, raising onSelect or onDoubleClick with the file.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.IO;

public class PlayScenarioGameRowUI : AssetPoolItem {
    public ScenarioFile scenarioGameFile { get; private set; }

    public Button mainBtn;
    public RawImage thumbnailImg;
    public TextMeshProUGUI titleLbl;
    public TextMeshProUGUI descriptionLbl;
    public TextMeshProUGUI bundleLbl;

    float lastClick = 0.0f;

    public event System.Action<ScenarioFile> onSelect;
    public event System.Action<ScenarioFile> onDoubleClick;

    public void Init(ScenarioFile scenarioGameFile, bool isEnabled) {
        this.scenarioGameFile = scenarioGameFile;

        // Disabled rows keep the filename title but replace the timestamp with a notice to resave,
        // and the button cannot be pressed.
        mainBtn.interactable = isEnabled;
        if (isEnabled) {
            titleLbl.text = (ResourceSingleton<DevTools>.Instance.isOn ? "[" + scenarioGameFile.type.ToString() + "] " : "") + Path.GetFileNameWithoutExtension(scenarioGameFile.filename);
            descriptionLbl.text = scenarioGameFile.timestamp.ToString();
        } else {
            titleLbl.text = Path.GetFileNameWithoutExtension(scenarioGameFile.filename);
            descriptionLbl.text = "Scenario needs to be resaved before it can be played!";
        }
    }

    public override void Deactivate() {
        onSelect = null;
        onDoubleClick = null;
        scenarioGameFile = null;

        base.Deactivate();
    }

    void DoClick() {
        // Handle double tap
        if (Time.time - lastClick < 0.3f) {
            if (onDoubleClick != null) {
                onDoubleClick(scenarioGameFile);
            }
        }
        else {
            if (onSelect != null) {
                onSelect(scenarioGameFile);
            }
        }

        lastClick = Time.time;
    }

    public void Click() {
        DoClick();
    }
}
