/*
 * Shows one building's consumption of an item: its icon and name, a readout that depends on the
 * demand source type, a rate chart, and the building's overlay icons. Init binds a consumption
 * stat and its building, and must run before Activate, because Activate subscribes to that
 * building's events. Those events either rebuild the icon list or refresh the name and icon.
 * Deactivate unsubscribes the same handlers, returns the pooled icons and drops both references.
 * Refresh is public so the owning list can update the readout after Init.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;

using TMPro;

public class ItemInfoConsumptionBuildingRowUI : AssetPoolItem
{
		public Image iconImg;
		public TextMeshProUGUI titleLbl;
		public TextMeshProUGUI scoreLbl;

		public GameObject circleGrp;

		public TextMeshProUGUI rateAmountCurrentLbl;
		public TextMeshProUGUI rateAmountAtLbl;

		public GameObject amountOfAmountGrp;
		public TextMeshProUGUI amountCurrentLbl;
		public TextMeshProUGUI amountTotalLbl;

		public GameObject consumptionRateGrp;
		public Image consumptionFill1Img;
		public Image consumptionFill2Img;
		public TextMeshProUGUI consumptionRateLbl;

		public Button prioritisationBtn;
		public Image prioritisationButtonOnImg;
		public Image prioritisationButtonOffImg;

		public Transform iconHolderTfm;

		[FormerlySerializedAs("buildingItemConsumptionStat")]
		public ItemConsumptionStat itemConsumptionStat;
		Building building;

		/// <summary>
		/// Pooled overlay icons owned by this row; ClearIcons returns them to AssetPoolManager
		/// before the list is emptied.
		/// </summary>
		List<InWorldEntityOverlayBaseUI> icons = new List<InWorldEntityOverlayBaseUI>();
		


		public void Init(ItemConsumptionStat itemConsumptionStat)
		{
				this.itemConsumptionStat = itemConsumptionStat;
				// Set before RefreshMain and the button setup, since both read the building.
				building = itemConsumptionStat.building;

				RefreshMain();

 				   // The prioritise button shows only when a scenario is loaded and the building
 				   // has a real type.
 				   prioritisationBtn.gameObject.SetActive(Game.instance.scenarioData.scenarioId != ScenarioID._NO_SCENARIO && building.typeId != BuildingID.None);
				// The on and off images mirror the building's flag as it is when Init runs.
				prioritisationButtonOnImg.gameObject.SetActive(building.isPrioritised);
				prioritisationButtonOffImg.gameObject.SetActive(!building.isPrioritised);
				   
				Refresh();

				RefreshIcons();
		}

		public override void Activate()
		{
				// Each handler added here is removed in Deactivate; the pair must stay in step or
				// the building keeps calling a pooled row.
				building.onItemDemandAdded += Building_onItemDemandAdded;
				building.onItemCategoryDemandAdded += Building_onItemCategoryDemandAdded;
				building.onItemDemandRemoved += Building_onItemDemandRemoved;
				building.onItemCategoryDemandRemoved += Building_onItemCategoryDemandRemoved;
				building.onItemDemandBaseUrgencyChanged += Building_onItemDemandBaseUrgencyChanged;
                building.onUpgraded += BuildingOnonUpgraded;
                building.onNameChanged += BuildingOnonNameChanged;
            base.Activate();
		}

		public override void Deactivate()
		{
				building.onItemDemandAdded -= Building_onItemDemandAdded;
				building.onItemCategoryDemandAdded -= Building_onItemCategoryDemandAdded;
				building.onItemDemandRemoved -= Building_onItemDemandRemoved;
				building.onItemCategoryDemandRemoved -= Building_onItemCategoryDemandRemoved;
				building.onItemDemandBaseUrgencyChanged -= Building_onItemDemandBaseUrgencyChanged;
                building.onUpgraded -= BuildingOnonUpgraded;
                building.onNameChanged -= BuildingOnonNameChanged;

				// Icons are returned to the pool before building is nulled, while the row still
				// knows its building.
				ClearIcons();

				itemConsumptionStat = null;
				building = null;
		
				base.Deactivate();
		}

        void BuildingOnonNameChanged(Entity obj)
        {
			RefreshMain();
		}

        void BuildingOnonUpgraded(Building obj)
        {
			RefreshMain();
		}

		void RefreshMain()
		{
				iconImg.sprite = IconManager.instance.GetSpriteIcon(building);
				titleLbl.text = building.GetName();
		}
		
		/// <summary>
		/// Each call first resets label and group visibility to defaults, so a row reused for
		/// another source type keeps nothing from earlier. The switch then shows the readout for
		/// that source type and sets requiresChart, which picks between the score label and the
		/// rate chart.
		/// </summary>
		public void Refresh()
		{
				bool requiresChart = false;

				float consumptionRate = itemConsumptionStat.consumptionRate;
				
				rateAmountCurrentLbl.gameObject.SetActive(false);
				rateAmountAtLbl.gameObject.SetActive(false);
				
				consumptionRateLbl.gameObject.SetActive(true);
				circleGrp.SetActive(true);
				amountOfAmountGrp.SetActive(false);
				
				switch(itemConsumptionStat.sourceType)
				{
						case ItemDemandBase.SourceType.Construction:
						case ItemDemandBase.SourceType.Upgrade:
							   
								// Shows the amount delivered over the cost; a running cost of 3
								// delivered out of 10 reads "3/10".
								rateAmountCurrentLbl.text = building.constructionData.GetRunningCost(itemConsumptionStat.itemTypeId).currentAmount.ToString() + "/" + building.constructionData.GetRunningCost(itemConsumptionStat.itemTypeId).cost.quantity.ToString();
								rateAmountCurrentLbl.gameObject.SetActive(true);
								rateAmountAtLbl.gameObject.SetActive(true);
								requiresChart = true;
								break;
						case ItemDemandBase.SourceType.Production:

								requiresChart = true;
								break;
						case ItemDemandBase.SourceType.Research:
							   
								requiresChart = true;
								break;
						case ItemDemandBase.SourceType.Boat_Construction:
								// Only the first dock's running cost is read; when the item has
								// none, the amount labels stay hidden.
								RunningCost costBoat = building.boatyardDocksData.docks[0].GetRunningCost(itemConsumptionStat.itemTypeId);
							   
								if(costBoat is not null)
								{
										rateAmountCurrentLbl.text = costBoat.currentAmount.ToString() + "/" + costBoat.cost.quantity.ToString();
										rateAmountCurrentLbl.gameObject.SetActive(true);
										rateAmountAtLbl.gameObject.SetActive(true);
								}

								requiresChart = true;
								break;
						case ItemDemandBase.SourceType.Trade:

								requiresChart = true;
								break;
						case ItemDemandBase.SourceType.Military:
							   
								rateAmountAtLbl.gameObject.SetActive(false);
								requiresChart = true;
								break;
						case ItemDemandBase.SourceType.Repair:
							   
								rateAmountAtLbl.gameObject.SetActive(false);
								requiresChart = true;
								break;
						// Storage shows the amount held over the capacity for the item and leaves
						// requiresChart false, so the chart group is hidden.
						case ItemDemandBase.SourceType.Storage:
						{
								amountOfAmountGrp.SetActive(true);
								
								amountCurrentLbl.text = building.temporaryStorageData.GetAmountOfItem(itemConsumptionStat.itemTypeId).ToString();
								amountTotalLbl.text = building.temporaryStorageData.GetCapacityForItem(itemConsumptionStat.itemTypeId).ToString();

								rateAmountAtLbl.gameObject.SetActive(false);
								break;
						}
						case ItemDemandBase.SourceType.Expedition:
						{
								// Both expedition data objects must be present, and the item must
								// have a running cost, before the amount-of-amount group is shown;
								// no chart in either case.
								if(building.harbourExpeditionStorageData is not null && building.portExpeditionData is not null)
								{
										RunningCost costExpedition = building.portExpeditionData.GetRunningCost(itemConsumptionStat.itemTypeId);
						   
										if(costExpedition is not null)
										{
												amountOfAmountGrp.SetActive(true);

												amountCurrentLbl.text = building.harbourExpeditionStorageData.GetAmountOfItem(itemConsumptionStat.itemTypeId).ToString();
												amountTotalLbl.text = costExpedition.cost.quantity.ToString();
										}
								}
								   
								break;
						}
						case ItemDemandBase.SourceType.Road_Bridge_Construction:
							   
								RunningCost costRoadBridgeConstruction = (building.productionData as BuildingProductionRoadBridgeConstructionDepotData).GetRunningCost(itemConsumptionStat.itemTypeId);
							   
								if(costRoadBridgeConstruction is not null)
								{
										rateAmountCurrentLbl.text = costRoadBridgeConstruction.currentAmount.ToString() + "/" + costRoadBridgeConstruction.cost.quantity.ToString();
										rateAmountCurrentLbl.gameObject.SetActive(true);
										rateAmountAtLbl.gameObject.SetActive(true);
								}

								requiresChart = true;
							   
								break;
						// Unlisted source types blank the score label and show no chart.
						default:
						   
								scoreLbl.text = "";
						   
								break;
				}

				// The score label and the chart group are exclusive: exactly one is shown.
				scoreLbl.gameObject.SetActive(!requiresChart);
				consumptionRateGrp.SetActive(requiresChart);

				if(requiresChart)
				{
						bool paused = !itemConsumptionStat.isActive;

						// One decimal place, so a rate of 3 reads "3.0" and 0.46 reads "0.5".
						consumptionRateLbl.text = consumptionRate.ToString("0.0");
						
						// The fills are all or nothing: empty when the stat is inactive, full
						// otherwise; they do not scale with the rate.
						consumptionFill1Img.fillAmount = consumptionFill2Img.fillAmount = paused ? 0f : 1f;
				}
		}

		/// <summary>
		/// Every demand change, whether added, removed or a change of urgency, rebuilds the whole
		/// icon list rather than patching it.
		/// </summary>
		void Building_onItemDemandAdded(ItemDemand obj)
		{
				RefreshIcons();
		}

		void Building_onItemCategoryDemandAdded(ItemCategoryDemand obj)
		{
				RefreshIcons();
		}

		void Building_onItemDemandRemoved(ItemDemand obj)
		{
				RefreshIcons();
		}

		void Building_onItemCategoryDemandRemoved(ItemCategoryDemand obj)
		{
				RefreshIcons();
		}

		void Building_onItemDemandBaseUrgencyChanged(ItemDemandBase obj)
		{
				RefreshIcons();
		}

		void ClearIcons()
		{
				// Walks backwards, returning each icon to the pool, then empties the list in one
				// step.
				int i = icons.Count;
				
				while(i-- > 0)
				{
						AssetPoolManager.Instance.ResetItem(icons[i]);
				}
				
				icons.Clear();
		}

		void RefreshIcons()
		{
				ClearIcons();

				// Fills icons with the building's overlays; the list was cleared just before, so
				// it holds only these.
				InWorldEntityOverlayHolderUI.GetOverlays(icons, building, InWorldEntityOverlayHolderUI.RefreshTypes._ALL);
				
				// Sorts by descending priority, so priorities 1, 5 and 3 become 5, 3 and 1; later
				// sibling order under the holder follows this.
				icons.Sort((InWorldEntityOverlayBaseUI o1, InWorldEntityOverlayBaseUI o2) =>
				{
						return o2.priority.CompareTo(o1.priority);
				});

				int i = 0, count = icons.Count;
		
				while(i < count)
				{
						// UI mode is set before activation so that each icon is laid out under
						// iconHolderTfm rather than in the world.
						icons[i].SetMode(InWorldEntityOverlayBaseUI.Mode.UI);
						icons[i].Activate(iconHolderTfm);
					
						i++;
				}
		}
		
		public void ClickGoTo()
		{
				// Centres the camera on the ground location of the building's main base layer,
				// then opens its info panel with the section chosen automatically.
				CameraManager.instance.CentreOnFloorPosition(GameRender.instance.floorRender.GetGroundLocation(building.occupierData.mainBaseLayer));			
				
				GameUI.instance.SelectEntity(building, EntityInfo2PanelUI.Section._AUTO);
		}

		public void ClickPrioritise()
		{
				// The toggle goes through a recorded user command for the building's owner,
				// carrying the flipped flag, rather than changing the building directly.
				Game.instance.RecordUserCommand(new ChangeBuildingPrioritisationUserCommand(building.uid, !building.isPrioritised), building.ownerData.owner);
		}
}
