/*
 * Button for one TextAsset game: Init stores the asset, titles the button with its name and
 * activates it; the click listener is added in OnEnable and removed in OnDisable, so it exists
 * only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SaveGameButton : BaseMonoBehaviour {
    public Button mainBtn;
    public Text titleLbl;

    public event System.Action<TextAsset> onClick;

    public TextAsset gameTextAsset { get; private set; }

    public void Init(TextAsset gameTextAsset) {
        this.gameTextAsset = gameTextAsset;

        titleLbl.text = gameTextAsset.name;

        gameObject.SetActive(true);
    }

    void OnEnable() {
        mainBtn.onClick.AddListener(DoClick);
    }

    void OnDisable() {
        mainBtn.onClick.RemoveListener(DoClick);
    }

    void DoClick() {
        if (onClick != null) {
            onClick(gameTextAsset);
        }
    }
}
