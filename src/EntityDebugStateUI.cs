/*
 * Builds a text dump of a Building's storage state on each Refresh. For each of four optional
 * storage datas that is present, it prints the stored, destined and occupied entries, then writes
 * the whole text to one label. Only the first storage block of each storage data is read directly.
 * Init stores the building and activates the object; Close clears it.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text;
using TMPro;

public class EntityDebugStateUI : EntitySubInfoUI {

    public TextMeshProUGUI stateLbl;

	Building building;



	public void Init(Building building) {

		this.building = building;

		this.gameObject.SetActive (true);
	}

	public override void Close() {
		base.Close ();
		this.building = null;
	}

	public override void Refresh() {

		StringBuilder stb = new StringBuilder();

		// Each section is skipped when the building lacks that kind of storage, so a building with
		// none of them shows an empty label.
		if (this.building.incomingStorageData != null) {
			stb.AppendFormat ("Inc stored: {0}", ArrayExtensions.PrintInlineList(this.building.incomingStorageData.storageBlocks[0].storedItemUIdDict));
			stb.AppendLine ();
			stb.AppendFormat ("Inc destined: {0}", ArrayExtensions.PrintInlineList(this.building.incomingStorageData.storageBlocks[0].destinedItemUIdDict));
			stb.AppendLine ();
			stb.AppendFormat ("Inc occupied: {0}", ArrayExtensions.PrintInlineList(this.building.incomingStorageData.storageBlocks[0].occupiedSlots));
			stb.AppendLine ();
		}
        
		// Printed with the same "Inc" prefixes as the section above, so when both storages exist
		// their lines appear one after another with identical labels.
		if (this.building.constructionIncomingStorageData != null) {
			stb.AppendFormat ("Inc stored: {0}", ArrayExtensions.PrintInlineList(this.building.constructionIncomingStorageData.storageBlocks[0].storedItemUIdDict));
			stb.AppendLine ();
			stb.AppendFormat ("Inc destined: {0}", ArrayExtensions.PrintInlineList(this.building.constructionIncomingStorageData.storageBlocks[0].destinedItemUIdDict));
			stb.AppendLine ();
			stb.AppendFormat ("Inc occupied: {0}", ArrayExtensions.PrintInlineList(this.building.constructionIncomingStorageData.storageBlocks[0].occupiedSlots));
			stb.AppendLine ();
		}
        
		if (this.building.transportOutgoingStorageData != null) {
			stb.AppendFormat ("TrOut stored: {0}", ArrayExtensions.PrintInlineList(this.building.transportOutgoingStorageData.storageBlocks[0].storedItemUIdDict));
			stb.AppendLine ();
			stb.AppendFormat ("TrOut destined IDS: {0}", ArrayExtensions.PrintInlineList(this.building.transportOutgoingStorageData.storageBlocks[0].destinedItemUIdDict));
			stb.AppendLine ();
			// Pooled list borrowed from ReusableData. Its contents are formatted before Release,
			// and every Get in this method is paired with a Release.
			List<Item> destTack = ReusableData.GetItemList ();
			this.building.transportOutgoingStorageData.GetAllDestinedItems(destTack);
			// The IDS line above prints block 0's uid dictionary, while this line prints the items
			// that GetAllDestinedItems collects across the whole storage data.
			stb.AppendFormat ("TrOut destined: {0}", ArrayExtensions.PrintInlineUIdList(destTack));
			ReusableData.Release (destTack);
			stb.AppendLine ();
			stb.AppendFormat ("TrOut occupied: {0}", ArrayExtensions.PrintInlineList(this.building.transportOutgoingStorageData.storageBlocks[0].occupiedSlots));
			stb.AppendLine ();
		}
        
		if (this.building.transportIncomingStorageData != null) {
			// The stored and destined lines here both come from collector calls, each with its own
			// borrowed list; only the occupied line reads block 0 directly.
			List<Item> stoTack = ReusableData.GetItemList ();
			this.building.transportIncomingStorageData.GetAllStoredItems(stoTack);
			stb.AppendFormat ("TrInc stored: {0}", ArrayExtensions.PrintInlineUIdList(stoTack));
			ReusableData.Release (stoTack);
			stb.AppendLine ();
			List<Item> destTack = ReusableData.GetItemList ();
			this.building.transportIncomingStorageData.GetAllDestinedItems(destTack);
			stb.AppendFormat ("TrInc destined: {0}", ArrayExtensions.PrintInlineUIdList(destTack));
			ReusableData.Release (destTack);
			stb.AppendLine ();
			stb.AppendFormat ("TrInc occupied: {0}", ArrayExtensions.PrintInlineList(this.building.transportIncomingStorageData.storageBlocks[0].occupiedSlots));
			stb.AppendLine ();
		}

		this.stateLbl.text = stb.ToString ();
	}
		
}
