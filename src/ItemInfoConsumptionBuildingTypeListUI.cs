/*
 * Groups the consumption rows for one building type within one demand source type. Init stores
 * this context and draws one pooled row per consumption stat, skipping buildings that Player.me
 * reports as prepared-prioritised. Refresh hides the whole group when no rows remain and refreshes
 * each row. The move buttons pass this type and a neighbour's priority index, set by the parent
 * through SetNextIndex and SetPrevIndex, to the parent's MoveItemType.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class ItemInfoConsumptionBuildingTypeListUI : AssetPoolItem
{
		public GameObject headerGrp;
		public TextMeshProUGUI titleLbl;

		public Button moveUpBtn;
		public Button moveDownBtn;
        
		public Transform rowHolder;
		
		/// <summary>
		/// Building type key for this group; Lexicon uses it for the plural title and the parent
		/// uses it when reordering.
		/// </summary>
		int entityTypeId;
		ItemID itemTypeId;
		Item.Category itemCategory;
		ItemDemandBase.SourceType sourceType;
		ItemInfoConsumptionSourceTypeListUI itemInfoConsumptionSourceTypeListUI;
		List<ItemConsumptionStat> buildingItemConsumptionStats;
		
		int index;
		int max;
		
		/// <summary>
		/// -1 means no neighbour in that direction, and the matching move click does nothing.
		/// </summary>
		int nextIndex = -1;
		int prevIndex = -1;
		
		List<ItemInfoConsumptionBuildingRowUI> buildingRows = new List<ItemInfoConsumptionBuildingRowUI>();
		
		
		public void Init(ItemInfoConsumptionSourceTypeListUI itemInfoConsumptionSourceTypeListUI, int index, ItemID itemTypeId, Item.Category itemCategory, ItemDemandBase.SourceType sourceType, int entityTypeId, List<ItemConsumptionStat> buildingItemConsumptionStats, int max, bool canMove)
		{
				this.itemInfoConsumptionSourceTypeListUI = itemInfoConsumptionSourceTypeListUI;

				this.index = index;
				this.max = max;
				
				moveUpBtn.gameObject.SetActive(canMove);
				moveDownBtn.gameObject.SetActive(canMove);
				
				this.itemTypeId = itemTypeId;
				this.itemCategory = itemCategory;
				this.sourceType = sourceType;
				this.entityTypeId = entityTypeId;
				this.buildingItemConsumptionStats = buildingItemConsumptionStats;

				// Storage groups have no header.
				headerGrp.SetActive(sourceType != ItemDemandBase.SourceType.Storage);

				titleLbl.text = Lexicon.GetPluralName(entityTypeId);
				
				DrawBuildings();
		}

		public override void Activate()
		{
				base.Activate();
		}

		/// <summary>
		/// The indices go back to -1 so a reused pooled group has no neighbours until the parent's
		/// Refresh links it again.
		/// </summary>
		public override void Deactivate()
		{
				ClearRows();
				
				sourceType = ItemDemandBase.SourceType.None;

				entityTypeId = 0;

				nextIndex = -1;
				prevIndex = -1;
				
				buildingItemConsumptionStats = null;

				itemInfoConsumptionSourceTypeListUI = null;
		
				base.Deactivate();
		}

		void Me_onBuildingCreated(Building obj)
		{
				DrawBuildings();
		}

		void Me_onBuildingConstructionCompleted(Building obj)
		{
				DrawBuildings();
		}

		void Me_onBuildingDestroyed(Building obj)
		{
				DrawBuildings();
		}

		void Me_onItemConsumptions_Buildings_Changed()
		{
				DrawBuildings();
		}
		
		void ClearRows()
		{
				// Walks backwards returning rows to the pool, then clears the list.
				int i = buildingRows.Count;
				
				while(i-- > 0)
				{
						AssetPoolManager.Instance.ResetItem(buildingRows[i]);
				}
				
				buildingRows.Clear();
		}

		void DrawBuildings()
		{
				ClearRows();

				ItemInfoConsumptionBuildingRowUI itemInfoConsumptionBuildingRowUI;

				foreach(ItemConsumptionStat itemConsumptionStat in buildingItemConsumptionStats)
				{
						// Prepared-prioritised buildings get no row; if every building is skipped,
						// Refresh hides the group.
						if(!Player.me.IsPreparedPrioritisedBuilding(itemConsumptionStat.building))
						{
								itemInfoConsumptionBuildingRowUI = AssetPoolManager.Instance.Get<ItemInfoConsumptionBuildingRowUI>();
		
								itemInfoConsumptionBuildingRowUI.Init(itemConsumptionStat);
								itemInfoConsumptionBuildingRowUI.Activate(rowHolder);
		
								buildingRows.Add(itemInfoConsumptionBuildingRowUI);
						}
				}

				Refresh();
		}

		public void Refresh()
		{
				gameObject.SetActive(buildingRows.Count > 0);
				
				int i = buildingRows.Count;

				while(i-- > 0)
				{
						buildingRows[i].Refresh();
				}
		}

		public void SetNextIndex(int index)
		{
				nextIndex = index;
		}
		
		public void SetPrevIndex(int index)
		{
				prevIndex = index;
		}

		public void ClickMoveUp()
		{
				// With prevIndex 2, the parent is asked to move this building type to priority
				// position 2.
				if(prevIndex != -1)
				{
						itemInfoConsumptionSourceTypeListUI.MoveItemType(entityTypeId, prevIndex);
				}
		}
		
		public void ClickMoveDown()
		{
				if(nextIndex != -1)
				{
						itemInfoConsumptionSourceTypeListUI.MoveItemType(entityTypeId, nextIndex);
				}
		}
}
