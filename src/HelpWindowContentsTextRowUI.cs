/*
 * Pooled help row holding one paragraph of text.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HelpWindowContentsTextRowUI : AssetPoolItem
{
    public TextMeshProUGUI contentLbl;
}
