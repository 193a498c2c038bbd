/*
 * Pooled row that shows a language name and passes it to onClick subscribers when clicked.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChooseLanguageRowUI : AssetPoolItem {
    public TMP_Text mainLbl;

    public string language { get; private set; }

    public event System.Action<string> onClick;

    public void Init(string language) {
        this.language = language;
        Refresh();
    }

    public void Refresh() {
        mainLbl.text = language;
    }

    /// <summary>
    /// Subscribers are dropped so a reused row does not notify old listeners.
    /// </summary>
    public override void Deactivate() {
        onClick = null;
        base.Deactivate();
    }

    public void Click() {
        onClick?.Invoke(language);
    }
}
