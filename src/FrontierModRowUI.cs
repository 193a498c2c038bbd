/*
 * Shows a mod's description tinted with the given colour, or a dash when no mod entry is given,
 * and activates the row.
 */
using I2.Loc;
using Steamworks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class FrontierModRowUI : BaseMonoBehaviour
{
	public TMPro.TextMeshProUGUI mainTxt;

	public void Init(Color col, ModEntry modEntry)
	{
		this.mainTxt.text = modEntry != null ? modEntry.metaData.description : "-";
		this.mainTxt.color = col;
		this.gameObject.SetActive(true);
	}
}
