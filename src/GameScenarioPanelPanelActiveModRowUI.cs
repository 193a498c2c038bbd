/*
 * Shows one active mod: its title, its version or description, an icon for where the mod came
 * from, and a link button for workshop mods. Init with an entry and an id fills every field. A
 * null entry gets a placeholder title built from the id, and all icons and the button are hidden.
 * ClickLink opens the entry's workshop page in the Steam overlay, using the published file id.
 * Deactivate clears the stored entry when the row goes back to the pool.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Steamworks;

public class GameScenarioPanelPanelActiveModRowUI : AssetPoolItem
{
	public GameObject workshopIconImg;
	public GameObject localIconImg;
	public GameObject embeddedIconImg;
	public TextMeshProUGUI modLbl;
	public TextMeshProUGUI versionLbl;
	public TextMeshProUGUI metaLbl;
	public Button linkBtn;

	ModEntry modEntry;

	public void Init(ModEntry modEntry, string modId)
	{
		this.modEntry = modEntry;
		// Ids that start with this prefix have its five characters removed before they are used in
		// the missing-mod title.
		if (modId.StartsWith("__EM_"))
		{
			modId = modId.Substring(5);
		}
		modLbl.text = modEntry != null ? modEntry.metaData.title : ReusableData.FormatString("[Missing local mod: {0}]", modId);
		versionLbl.text = modEntry != null ? ReusableData.FormatString("V{0}", modEntry.metaData.versionBundle.ToString()) : "";

		metaLbl.text = modEntry != null ? modEntry.metaData.description : "";

		// Core entries show their description instead of a version. Every other type that has an
		// entry shows the version.
		versionLbl.gameObject.SetActive(modEntry != null && modEntry.type != ModEntry.Type.Core);
		metaLbl.gameObject.SetActive(modEntry != null && modEntry.type == ModEntry.Type.Core);

		localIconImg.SetActive(modEntry != null && modEntry.type == ModEntry.Type.Local);
		workshopIconImg.SetActive(modEntry != null && modEntry.type == ModEntry.Type.Workshop);
		embeddedIconImg.SetActive(modEntry != null && modEntry.type == ModEntry.Type.MapEmbedded);

		linkBtn.gameObject.SetActive(modEntry != null && modEntry.type == ModEntry.Type.Workshop);
	}

	public void Init()
	{
		modEntry = modEntry;
		modLbl.text = modEntry != null ? modEntry.metaData.title : "[unknown mod]";
		versionLbl.text = modEntry != null ? modEntry.metaData.versionBundle.ToString() : "";
		localIconImg.SetActive(modEntry != null && modEntry.type == ModEntry.Type.Local);
		workshopIconImg.SetActive(modEntry != null && modEntry.type == ModEntry.Type.Workshop);

		linkBtn.gameObject.SetActive(modEntry != null && modEntry.type == ModEntry.Type.Workshop);
	}

	public override void Deactivate()
	{
		base.Deactivate();

		modEntry = null;
	}

	public void ClickLink()
	{
		SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + modEntry.workshopPublishedFileId.ToString(), EActivateGameOverlayToWebPageMode.k_EActivateGameOverlayToWebPageMode_Default);
	}
}
