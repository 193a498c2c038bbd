/*
 * Writes a debug summary of a flag into one label: its owner buildings, then its storage state.
 * Refresh reads the first storage block only, so the flag needs at least one block. Init binds the
 * flag and opens the panel, and Close unbinds it after the base close.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Text;

public class EntityDebugFlagUI : EntitySubInfoUI
{
	public TextMeshProUGUI pathsLbl;

	Flag flag;

	public void Init(Flag flag)
	{
		this.flag = flag;
		Open();
	}

	public override void Close()
	{
		base.Close();

		flag = null;
	}

	public override void Refresh()
	{
		StringBuilder sb = new StringBuilder();

		// Owner buildings come first, followed by two line breaks that set them apart from the
		// storage lines.
		sb.Append(flag.ownerBuildings.PrintInlineList());
		sb.AppendLine();
		sb.AppendLine();

		sb.AppendFormat("stored: {0}", flag.storageData.storageBlocks[0].storedItemUIdDict.PrintInlineList());
		sb.AppendLine();
		sb.AppendFormat("destined: {0}", flag.storageData.storageBlocks[0].destinedItemUIdDict.PrintInlineList());
		sb.AppendLine();
		sb.AppendFormat("occupiedSlots: {0}", flag.storageData.storageBlocks[0].occupiedSlots.PrintInlineList());
		sb.AppendLine();
		sb.AppendFormat("nextAvailable: {0}", flag.storageData.nextAvailableStorageBlock);
		sb.AppendLine();
		sb.AppendFormat("nextAvailableSlotId: {0}", flag.storageData.storageBlocks[0].nextAvailableSlotId);
		sb.AppendLine();
		// Totals for the whole storage data, beside the first-block details above.
		sb.AppendFormat("stored:{0}, destined:{1}", flag.storageData.storedItemCount, flag.storageData.GetDestinedItemCount());
		sb.AppendLine();
		sb.AppendLine();

		pathsLbl.text = sb.ToString();
	}
}
