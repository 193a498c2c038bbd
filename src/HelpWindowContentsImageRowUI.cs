/*
 * Pooled help row showing one help image texture.
 */
using MiroRix.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HelpWindowContentsImageRowUI : AssetPoolItem
{
    public RawImage contentImg;
}
