/*
 * Compares a mod recorded in a ModInstance with what ModManager currently has, and shows one
 * status for it: not found, checking, not subscribed, updated or unchanged, in local and workshop
 * variants. Init shows the type icon and the recorded name and version, then runs RefreshState.
 * For a missing workshop mod whose details are unknown, RefreshState starts a query. The
 * onQueryItemCompleted subscription made in Activate reruns RefreshState when that query answers
 * for the same published id. needsResubscribe and hasError are public results that the owner can
 * read after each refresh.
 */
using System;
using MiroRix.UI;
using DarkTonic.MasterAudio;
using I2.Loc;
using TMPro;
using UnityEngine;

public class ModsChangedRowUI : AssetPoolItem
{
	public GameObject workshopIconGrp;
	public GameObject localIconGrp;

	public TextMeshProUGUI oldTitleLbl;
	public TextMeshProUGUI oldVersionLbl;

	public GameObject workshopModNotFoundGrp;
	public GameObject workshopModCheckingGrp;
	public GameObject workshopModNotSubscribedGrp;
	public GameObject workshopModUpdatedGrp;
	public TextMeshProUGUI workshopModUpdatedLbl;
	public GameObject workshopModNoChangeGrp;
	public GameObject localModNoChangeGrp;
	public GameObject localModNotFoundGrp;
	public GameObject localModUpdatedGrp;
	public TextMeshProUGUI localModUpdatedLbl;

	public bool needsResubscribe;
	public bool hasError;

	[Header("audio")]
	[SoundGroup] public string subscribeButtonSFX;

	public event Action onResubscribeChanged;

	private ulong publishedId;

	public ModInstance modInstance { get; private set; }

	public void Init(ModInstance modInstance)
	{
		this.modInstance = modInstance;
		ModEntry.Type type = ModEntry.GetTypeFromScenarioDataUniqueId(modInstance.id);

		workshopIconGrp.SetActive(type == ModEntry.Type.Workshop);
		localIconGrp.SetActive(type == ModEntry.Type.Local);

		oldTitleLbl.text = modInstance.name;
		oldVersionLbl.text = string.IsNullOrEmpty(modInstance.version) ? "Unknown version" : modInstance.version;

		RefreshState();
	}

	private void RefreshState()
	{
		// Every status group is hidden first, so only the one chosen below is visible after a
		// rerun.
		workshopModNotFoundGrp.gameObject.SetActive(false);
		localModNotFoundGrp.gameObject.SetActive(false);

		workshopModCheckingGrp.SetActive(false);
		workshopModNotSubscribedGrp.gameObject.SetActive(false);
		workshopModNoChangeGrp.gameObject.SetActive(false);
		localModNoChangeGrp.gameObject.SetActive(false);
		workshopModUpdatedGrp.gameObject.SetActive(false);
		localModUpdatedGrp.gameObject.SetActive(false);

		needsResubscribe = false;

		ModEntry modEntry = ResourceSingleton<ModManager>.Instance.GetMod(modInstance.id, 0, ModManager.MultiplayerMode.None, "");
		ModEntry.Type type = ModEntry.GetTypeFromScenarioDataUniqueId(modInstance.id);

		// hasError is set only when ModManager has no entry. A found mod, whether updated or
		// unchanged, is not an error.
		hasError = modEntry == null;

		if (modEntry == null)
		{
			if (type == ModEntry.Type.Local)
			{
				localModNotFoundGrp.SetActive(true);
			}
			else if (type == ModEntry.Type.Workshop)
			{
				// The id part of the unique id must parse as a ulong, or the row shows not found.
				// The parsed value is kept in publishedId so the query-completed handler can match
				// it.
				if (ulong.TryParse(ModEntry.GetIdFromScenarioDataUniqueId(modInstance.id), out publishedId))
				{
					// If the item has workshop details but ModManager has no entry for it, the row
					// asks for a resubscribe. Without details, it starts a query and shows the
					// checking state until the query completes.
					if (ResourceSingleton<WorkshopManager>.Instance.TryGetDetails(publishedId, out _))
					{
						needsResubscribe = true;
						workshopModNotSubscribedGrp.SetActive(true);
					}
					else
					{
						workshopModCheckingGrp.SetActive(true);
						ResourceSingleton<WorkshopManager>.Instance.QueryItem(publishedId);
					}
				}
				else
				{
					workshopModNotFoundGrp.SetActive(true);
				}
			}
		}
		else
		{
			// A mod counts as updated only when its current versionBundle is greater than the
			// recorded one. For example, recorded 3 and current 4 means updated, while current 3
			// means no change.
			bool somethingChanged = modEntry.metaData.versionBundle > modInstance.versionBundle;
			if (type == ModEntry.Type.Local)
			{
				if (somethingChanged)
				{
					localModUpdatedGrp.SetActive(true);
					localModUpdatedLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("ModsChangedGeneralUpdated"), modEntry.metaData.version);
				}
				else
				{
					localModNoChangeGrp.SetActive(true);
				}
			}
			else if (type == ModEntry.Type.Workshop)
			{
				if (somethingChanged)
				{
					workshopModUpdatedGrp.SetActive(true);
					workshopModUpdatedLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("ModsChangedGeneralUpdated"), modEntry.metaData.version);
				}
				else
				{
					workshopModNoChangeGrp.SetActive(true);
				}
			}
		}

		// onResubscribeChanged fires only when a resubscribe is needed, not when the need clears.
		if (needsResubscribe)
		{
			onResubscribeChanged?.Invoke();
		}
	}

	public override void Activate()
	{
		base.Activate();

		WorkshopManager.onQueryItemCompleted += WorkshopManagerOnonQueryItemCompleted;
	}

	public override void Deactivate()
	{
		modInstance = null;

		WorkshopManager.onQueryItemCompleted -= WorkshopManagerOnonQueryItemCompleted;

		onResubscribeChanged = null;

		base.Deactivate();
	}

	void WorkshopManagerOnonQueryItemCompleted(ulong workshopPublishedId)
	{
		// Only results for the id this row queried trigger a refresh.
		if (publishedId != workshopPublishedId)
		{
			return;
		}
		RefreshState();
	}

	public void ClickOpenWorkshopLink()
	{
		// The mod is looked up again at click time. Nothing opens without an entry, and the page
		// address is built from the entry's published file id.
		ModEntry modEntry = ResourceSingleton<ModManager>.Instance.GetMod(modInstance.id, 0, ModManager.MultiplayerMode.None, "");
		if (modEntry != null)
		{
			Steamworks.SteamFriends.ActivateGameOverlayToWebPage("https://steamcommunity.com/sharedfiles/filedetails/?id=" + modEntry.workshopPublishedFileId.ToString());
		}
	}

	public void ClickLocalModInfo()
	{
		// The alert names the recorded mod id as the folder that could not be found.
		WindowManager.instance.OpenWindowOverlay<AlertWindow>(new AlertWindowParams()
		{
			message = "Couldn't find folder: " + modInstance.id
		});
	}
}
