/*
 * Pooled help row holding one header label.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HelpWindowContentsHeaderRowUI : AssetPoolItem
{
    public TextMeshProUGUI contentLbl;
}
