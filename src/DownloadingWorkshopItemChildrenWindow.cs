/*
 * Makes sure each child Steam Workshop item listed in the params is subscribed and installed,
 * showing an animated message while it works. After opening, CheckCurrentItemCo waits a second and
 * calls CheckCurrentItem, which takes the next id from the list, subscribes to it or starts its
 * download as needed, and moves on once the item is installed and needs no update. Workshop
 * subscribe and install events for the current id run the check again, and a download failure ends
 * it. DownloadChildrenCo animates the message until the checks complete, then closes or shows the
 * error; the caller's callback gets the result when the window is destroyed.
 */
using TMPro;
using System.Collections;
using System.Collections.Generic;
using MiroRix.UI;
using I2.Loc;
using UnityEngine;

public class DownloadingWorkshopItemChildrenWindowParams : WindowParams
{
	public ulong publishedFileId;
	public List<ulong> childrenFileIds;
	public System.Action<bool> completeFunc;
}

public class DownloadingWorkshopItemChildrenWindow : ProjectRomeWindow
{
	public TextMeshProUGUI messageLbl;
	public GameObject errorGrp;

	private bool wasSuccessful = false;
	private DownloadingWorkshopItemChildrenWindowParams param;
	private bool checksComplete = false;
	private Steamworks.EResult result;
	private bool doesNeedAgreement;
	/// <summary>
	/// Zero means no item is in progress, so CheckCurrentItem takes the next id from the queue.
	/// </summary>
	private ulong currentDownloadFileId;
	private int dotIndex = 0;
	private float dotTimer = 0;

	protected override void Enable()
	{
		base.Enable();
		WorkshopManager.onSubscribeEvent += WorkshopManagerOnonSubscribeEvent;
		WorkshopManager.onInstallEvent += WorkshopManagerOnonInstallEvent;
		WorkshopManager.onDownloadFailedEvent += WorkshopManagerOnonDownloadFailedEvent;
	}

	protected override void Disable()
	{
		base.Disable();
		WorkshopManager.onSubscribeEvent -= WorkshopManagerOnonSubscribeEvent;
		WorkshopManager.onInstallEvent -= WorkshopManagerOnonInstallEvent;
		WorkshopManager.onDownloadFailedEvent -= WorkshopManagerOnonDownloadFailedEvent;
	}

	private void WorkshopManagerOnonInstallEvent(ulong id)
	{
		// Events for other ids are ignored. For the current id the item is checked again rather
		// than assumed done, so its state flags decide whether to move on.
		if(id != currentDownloadFileId)
		{
			return;
		}
		CheckCurrentItem();
	}

	private void WorkshopManagerOnonSubscribeEvent(ulong id)
	{
		if (id != currentDownloadFileId)
		{
			return;
		}
		CheckCurrentItem();
	}

	private void WorkshopManagerOnonDownloadFailedEvent(ulong id)
	{
		// The item being processed will not arrive, so the checks end without success.
		if (id == currentDownloadFileId)
		{
			checksComplete = true;
		}
	}

	/// <summary>
	/// The queue is param.childrenFileIds itself, read from the front with RemoveAt(0), so the list
	/// in the params object empties as items are taken.
	/// </summary>
	private void CheckCurrentItem()
	{
		if (currentDownloadFileId == 0)
		{
			if (param.childrenFileIds.Count == 0)
			{
				checksComplete = true;
				wasSuccessful = true;
				return;
			}
			else
			{
				currentDownloadFileId = param.childrenFileIds[0];
				param.childrenFileIds.RemoveAt(0);
			}
		}
		// A single call advances the item one step. For example, an item that is subscribed but
		// needs an update triggers StartDownload, and the check resumes when onInstallEvent fires
		// for that id.
		bool isSubscribed = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(currentDownloadFileId, Steamworks.EItemState.k_EItemStateSubscribed);
		Debug.LogFormat("CheckCurrentItem[{0}] isSubscribed: {1}", currentDownloadFileId, isSubscribed);
		if (!isSubscribed)
		{
			ResourceSingleton<WorkshopManager>.Instance.SubscribeItem(currentDownloadFileId);
		}
		else
		{
			bool isInstalled = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(currentDownloadFileId, Steamworks.EItemState.k_EItemStateInstalled);
			bool doesNeedUpdate = ResourceSingleton<WorkshopManager>.Instance.CheckItemState(currentDownloadFileId, Steamworks.EItemState.k_EItemStateNeedsUpdate);
			Debug.LogFormat("CheckCurrentItem[{0}] isInstalled: {1}, doesNeedUpdate: {2}", currentDownloadFileId, isInstalled, doesNeedUpdate);
			if (!isInstalled || doesNeedUpdate)
			{
				ResourceSingleton<WorkshopManager>.Instance.StartDownload(currentDownloadFileId);
			}
			else
			{
				// A finished item clears the current id and recurses straight into the next, so
				// children that are already present are all passed in one call.
				currentDownloadFileId = 0;
				CheckCurrentItem();
			}
		}
	}

	private IEnumerator CheckCurrentItemCo()
	{
		yield return new WaitForSeconds(1f);
		CheckCurrentItem();
	}

	private IEnumerator DownloadChildrenCo()
	{
		while (!checksComplete)
		{
			// Unscaled time keeps the dots moving even when the game's time scale is zero.
			dotTimer += Time.unscaledDeltaTime;
			if (dotTimer > 0.4f)
			{
				// dotIndex cycles 0, 1, 2, 3 every 0.4 s, so the message carries zero to three
				// dots and a full cycle takes about 1.6 s.
				dotIndex++;
				if (dotIndex > 3)
					dotIndex = 0;
				dotTimer = 0;
			}
			string message = LocalizationManager.GetTranslation("DownloadingMapDep");
			for (int a = 0; a < dotIndex; a++)
			{
				message += ".";
			}
			messageLbl.text = message;
			yield return null;
		}
		// Only an empty queue sets success; a child that cannot be subscribed or downloaded ends
		// the checks without it and shows the error.
		if (wasSuccessful)
		{
			CloseSelf();
		}
		else
		{
			errorGrp.SetActive(true);
		}
	}

	public override void FinaliseDestroy()
	{
		base.FinaliseDestroy();
		// The callback fires on destroy rather than on completion, so closing through ClickOK
		// before success reports false.
		param.completeFunc?.Invoke(wasSuccessful);
	}

	private void RefreshContent()
	{
		messageLbl.gameObject.SetActive(result == Steamworks.EResult.k_EResultNone);
	}

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		param = parameters as DownloadingWorkshopItemChildrenWindowParams;
		messageLbl.text = LocalizationManager.GetTranslation("DownloadingMapDep");
		errorGrp.SetActive(false);
		// checksComplete must be false before OnOpenComplete starts the loop, or
		// DownloadChildrenCo would end at once.
		checksComplete = false;
		dotIndex = 0;
		dotTimer = 0;
		return base.ProcessOpen(parameters);
	}

	protected override void OnOpenComplete()
	{
		base.OnOpenComplete();
		// The message loop starts at once, while the first item check waits one second inside
		// CheckCurrentItemCo.
		StartCoroutine(DownloadChildrenCo());
		StartCoroutine(CheckCurrentItemCo());
	}

	public void ClickOK()
	{
		CloseSelf();
	}
}
