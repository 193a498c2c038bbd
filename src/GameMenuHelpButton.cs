/*
 * Highlights the help button's normal colour from Awake until ClickHelp runs, which restores the
 * original colour.
 */
using UnityEngine;
using UnityEngine.UI;
using MiroRix.UI;

public class GameMenuHelpButton : BaseMonoBehaviour
{
    public Button mainBtn;
    public Color highlightCol;

    Color defaultCol;

    void Awake()
    {
        // The original colour is saved before it is overwritten; ClickHelp needs it.
        defaultCol = mainBtn.colors.normalColor;
        ColorBlock newCol = mainBtn.colors;
        newCol.normalColor = highlightCol;
        mainBtn.colors = newCol;
    }

    public void ClickHelp()
    {
        ColorBlock newCol = mainBtn.colors;
        newCol.normalColor = defaultCol;
        mainBtn.colors = newCol;
    }
}
