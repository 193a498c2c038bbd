/*
 * Shows one demand source type's part of an item's or item category's consumption, as
 * building-type groups in the player's priority order. Init stores the item or category and the
 * source type. DrawBuildings then takes the ordered building types from Player.me and creates a
 * pooled group for each type that has stats. Refresh links neighbouring groups through their
 * priority indices, and MoveItemType records the reorder and redraws. Activate listens for
 * "meItemConsumptionBuildingsChanged" to redraw; Deactivate stops listening.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using TMPro;


public class ItemInfoConsumptionSourceTypeListUI : AssetPoolItem
{
		public Transform rowHolder;

		public GameObject buildingConstructionPrioritiesGrp;
		
		public TextMeshProUGUI titleLbl;

		public Button moveUpBtn;
		public Button moveDownBtn;
        
		int prioritisedBuildingUId;

		ItemInfoConsumptionUI itemInfoConsumptionUI;

		ItemID itemTypeId;
		Item.Category itemCategory;
		ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.None;
		List<Building> buildings = new List<Building>();
		
		int index;
		int max;
		
		int nextIndex = -1;
		int prevIndex = -1;
		
		List<ItemInfoConsumptionBuildingTypeListUI> buildingTypeGroupedRows = new List<ItemInfoConsumptionBuildingTypeListUI>();
		/// <summary>
		/// Runs parallel to buildingTypeGroupedRows: for each group, its position j in the ordered
		/// list. The two differ once types without stats are skipped.
		/// </summary>
		List<int> buildingTypeGroupedRowPriorityIndices = new List<int>();

		List<int> orderedItemDemandSourceTypeBuildingTypes = new List<int>();
		
		HashSet<ItemDemandBase.SourceType> permanentDemandSourceTypes = new HashSet<ItemDemandBase.SourceType>
		{
				ItemDemandBase.SourceType.Production,
		};
		
		public void Init(ItemInfoConsumptionUI itemInfoConsumptionUI, int index, ItemID itemTypeId, Item.Category itemCategory, ItemDemandBase.SourceType sourceType, int max, bool canMove)
		{
				this.itemInfoConsumptionUI = itemInfoConsumptionUI;

				this.index = index;
				this.max = max;
            
				moveUpBtn.gameObject.SetActive(canMove);
				moveDownBtn.gameObject.SetActive(canMove);

				this.itemTypeId = itemTypeId;
				this.itemCategory = itemCategory;
				this.sourceType = sourceType;

				titleLbl.text = Lexicon.GetName(sourceType);
				
				DrawBuildings();
		}

		public override void Activate()
		{
				// Any change to the player's item-consumption buildings redraws this section from
				// scratch.
				GameEventAggregator.Listen(this, "meItemConsumptionBuildingsChanged", new Action(Me_onItemConsumptions_Buildings_Changed));
				
				base.Activate();
		}

		public override void Deactivate()
		{
				ClearRows();
				
				sourceType = ItemDemandBase.SourceType.None;

				nextIndex = -1;
				prevIndex = -1;
				
				itemInfoConsumptionUI = null;
				buildings.Clear();

                GameEventAggregator.StopListening(this, "meItemConsumptionBuildingsChanged");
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
				int i = buildingTypeGroupedRows.Count;
				
				while(i-- > 0)
				{
						AssetPoolManager.Instance.ResetItem(buildingTypeGroupedRows[i]);
				}
				
				buildingTypeGroupedRows.Clear();
				// Cleared together with the rows so the two lists stay parallel.
				buildingTypeGroupedRowPriorityIndices.Clear();
		}

		void DrawBuildings()
		{
				ClearRows();

				buildings.Clear();

				// A specific item takes precedence; the category is used only when no item is set.
				if(itemTypeId != ItemID._NONE)
				{
						orderedItemDemandSourceTypeBuildingTypes = Player.me.GetOrderedItemConsumptionSourceTypeBuildingTypePrioritiesList(itemTypeId, sourceType);
				}
				else if(itemCategory != Item.Category._NONE)
				{
						orderedItemDemandSourceTypeBuildingTypes = Player.me.GetOrderedItemCategoryConsumptionSourceTypeBuildingTypePrioritiesList(itemCategory, sourceType);
				}
					
				// A null ordered list gives zero groups.
				int countB = orderedItemDemandSourceTypeBuildingTypes?.Count ?? 0;
				
				for(int j = 0; j < countB; j++)
				{
	
						if(itemTypeId != ItemID._NONE)
						{
								if(Player.me.itemConsumptionStatsDict.ContainsKey(itemTypeId) && Player.me.itemConsumptionStatsDict[itemTypeId].ContainsKey(sourceType))
								{
										int buildingType = orderedItemDemandSourceTypeBuildingTypes[j];

										if(Player.me.itemConsumptionStatsDict[itemTypeId][sourceType].TryGetValue(buildingType, out List<ItemConsumptionStat> itemConsumptionStats))
										{
												ItemInfoConsumptionBuildingTypeListUI itemInfoConsumptionBuildingTypeListUI = AssetPoolManager.Instance.Get<ItemInfoConsumptionBuildingTypeListUI>();
												// j is the priority position and countB the total.
												// Moving is allowed when there is more than one
												// building type and the source is not Construction.
												itemInfoConsumptionBuildingTypeListUI.Init(this, j, itemTypeId, itemCategory, sourceType, buildingType, itemConsumptionStats, countB, countB > 1 && sourceType != ItemDemandBase.SourceType.Construction);
												itemInfoConsumptionBuildingTypeListUI.Activate(rowHolder);
												buildingTypeGroupedRowPriorityIndices.Add(j);
												
												buildingTypeGroupedRows.Add(itemInfoConsumptionBuildingTypeListUI);
										}
								}
						}
						else if(itemCategory != Item.Category._NONE)
						{
								if(Player.me.itemCategoryConsumptionStatsDict.ContainsKey(itemCategory) && Player.me.itemCategoryConsumptionStatsDict[itemCategory].ContainsKey(sourceType))
								{
										int buildingType = orderedItemDemandSourceTypeBuildingTypes[j];

										if(Player.me.itemCategoryConsumptionStatsDict[itemCategory][sourceType].TryGetValue(buildingType, out List<ItemConsumptionStat> itemConsumptionStats))
										{
												ItemInfoConsumptionBuildingTypeListUI itemInfoConsumptionBuildingTypeListUI = AssetPoolManager.Instance.Get<ItemInfoConsumptionBuildingTypeListUI>();
												itemInfoConsumptionBuildingTypeListUI.Init(this, j, itemTypeId, itemCategory, sourceType, buildingType, itemConsumptionStats, countB, countB > 1 && sourceType != ItemDemandBase.SourceType.Construction);
												itemInfoConsumptionBuildingTypeListUI.Activate(rowHolder);
												buildingTypeGroupedRowPriorityIndices.Add(j);
												
												buildingTypeGroupedRows.Add(itemInfoConsumptionBuildingTypeListUI);
										}
								}
						}
				}
			   
			   
				// The construction-priorities group appears only for Construction with more than
				// one building type.
				buildingConstructionPrioritiesGrp.SetActive(sourceType == ItemDemandBase.SourceType.Construction && countB > 1);
				
				Refresh();
		}

		public void Refresh()
		{
				gameObject.SetActive(buildingTypeGroupedRows.Count > 0);
				
				int i = buildingTypeGroupedRows.Count;

				// Walking backwards, lastIndex holds the group after i. For priority indices 0, 2
				// and 3: group 0 gets next 2; group 1 gets prev 0 and next 3; group 2 gets prev 2.
				// The ends stay at -1.
				int lastIndex = -1;

				while(i-- > 0)
				{
						buildingTypeGroupedRows[i].Refresh();
						
						if(lastIndex != -1)
						{
								buildingTypeGroupedRows[i].SetNextIndex(buildingTypeGroupedRowPriorityIndices[lastIndex]);
								buildingTypeGroupedRows[lastIndex].SetPrevIndex(buildingTypeGroupedRowPriorityIndices[i]);
						}

						lastIndex = i;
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
		
		/// <summary>
		/// The command uses the item when one is set, otherwise the category. The section redraws
		/// at once, after recording.
		/// </summary>
		public void MoveItemType(int entityTypeId, int newIndex)
		{
				if(itemTypeId != ItemID._NONE)
				{
						Game.instance.RecordUserCommand
						(
								new ChangeItemDemandSourceTypeBuildingTypePriorityUserCommand(itemTypeId, sourceType, entityTypeId, newIndex), 
								Player.me
						);
				}
				else if(itemCategory != Item.Category._NONE)
				{
						Game.instance.RecordUserCommand
						(
								new ChangeItemCategoryDemandSourceTypeBuildingTypePriorityUserCommand(itemCategory, sourceType, entityTypeId, newIndex), 
								Player.me
						);
				}
				
				DrawBuildings();
		}
		
		public void ClickMoveUp()
		{
				// Moving a whole source type is delegated to the owning consumption panel, using
				// the neighbour index given through SetPrevIndex or SetNextIndex.
				if(prevIndex != -1)
				{
						itemInfoConsumptionUI.MoveItemType(sourceType, prevIndex);
				}
		}
		
		public void ClickMoveDown()
		{
				if(nextIndex != -1)
				{
						itemInfoConsumptionUI.MoveItemType(sourceType, nextIndex);
				}
		}
}
