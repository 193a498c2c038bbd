/*
 * Pooled row that stores an item type and shows its icon from IconManager; Init sets both, and
 * Click does nothing.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;


public class EntitySelectItemRowUI : AssetPoolItem {

	// Main Components
	public Image iconImg;
	
	// Vars	
	ItemID itemTypeId;




	#region Super Methods

	public void Init(ItemID itemTypeId) {
		this.itemTypeId = itemTypeId;

		iconImg.sprite = IconManager.instance.GetSpriteIcon( itemTypeId );
	}

	#endregion



	#region Sub Methods

	#endregion



	#region Data Handling

	#endregion


	#region Interaction
	public void Click() {
	}


	#endregion
}
