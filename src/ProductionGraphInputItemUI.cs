/*
 * Drives one input row of a building's production graph: it shows what the building consumes for
 * one requirement, how fast it consumes it, how much it needs and how much it currently holds.
 * Each public Activate overload binds a building and one requirement kind. The private Activate
 * then fills the rate label and icon, attaches handlers to the building's storage, demand, fuel
 * and mine events, and runs Reset, RefreshInputRequired, RefreshInputCurrent and Refresh in that
 * order. While the row is bound, those handlers re-run the matching refresh. Call Deactivate
 * before binding another building, so the handlers come off the old building and the next Activate
 * attaches them again.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Game;

public class ProductionGraphInputItemUI : BaseMonoBehaviour {

    [Header("Rate")]
    public GameObject rateGrp;
    /// <summary>
    /// Holds a one-decimal per-day rate followed by the translated short per-day suffix, for
    /// example a rate of 1.26 prints as 1.3 plus the suffix. It is tinted with the boost colour
    /// when the building has a proximity boost.
    /// </summary>
    public TextMeshProUGUI rateLbl;

    [Header("Simple")]

    public GameObject simpleGrp;

    [Header("Item")]

    public ItemInDemandIconUI itemIconUI;

    [Header("Supply")]

    public GameObject supplyNormalGrp;
    public GameObject supplyActiveGrp;
    public GameObject supplyBlockedGrp;

    /// <summary>
    /// Multi variants of the same three states, used instead of the single ones when isSingle is
    /// false; the structure branch of RefreshInputCurrent still uses the single normal group.
    /// </summary>
    public GameObject supplyMultiNormalGrp;
    public GameObject supplyMultiActiveGrp;
    public GameObject supplyMultiBlockedGrp;

    /// <summary>
    /// Replaces the required number for inputs shown as unlimited: fish, water sources, and
    /// individual natural resources of a shaft mine.
    /// </summary>
    public GameObject infinityGrp;

    /// <summary>
    /// Current, divider and required amount read together as one figure. Fuel rows show only the
    /// current label, as a percentage. The sub label is null-checked before every use.
    /// </summary>
    public TextMeshProUGUI supplyCurrentLbl;
    public TextMeshProUGUI supplyDivLbl;
    public TextMeshProUGUI supplyRequiredLbl;
    public TextMeshProUGUI supplySubLbl;

    #region Privates

    /// <summary>
    /// The bound building, null while inactive. Activate reads the old value before overwriting it,
    /// to decide whether event handlers still need to be attached.
    /// </summary>
    private Building building;

    /// <summary>
    /// A public Activate call sets at most one of these five, and that one selects the branch in
    /// every refresh method; Deactivate nulls all five.
    /// </summary>
    private BuildingProductionRequirement productionRequirement;
    private BuildingFuelConsumptionRequirement fuelRequirement;
    private BuildingMilitaryAttackRequirement militaryAttackRequirement;
    private BuildingMilitaryRepairRequirement militaryRepairRequirement;
    private RunningCost runningCost;

    /// <summary>
    /// Selects the single or multi variant of the supply groups; Deactivate keeps it and the next
    /// Activate overwrites it.
    /// </summary>
    private bool isSingle;
    #endregion

    /// <summary>
    /// Each public overload passes its one requirement and null for the other four, so the private
    /// overload's if/else chain lands on exactly that kind.
    /// </summary>
    public void Activate(Building building, BuildingProductionRequirement productionRequirement, int index, bool isSingle) {
        Activate(building, productionRequirement, null, null, null, null, index, isSingle);
    }

    public void Activate(Building building, BuildingFuelConsumptionRequirement fuelRequirement, int index, bool isSingle) {
        Activate(building, null, fuelRequirement, null, null, null, index, isSingle);
    }

    public void Activate(Building building, BuildingMilitaryAttackRequirement attackRequirement, int index, bool isSingle) {
        Activate(building, null, null, attackRequirement, null, null, index, isSingle);
    }

    public void Activate(Building building, BuildingMilitaryRepairRequirement repairRequirement, int index, bool isSingle) {
        Activate(building, null, null, null, repairRequirement, null, index, isSingle);
    }

    public void Activate(Building building, RunningCost runningCost, int index, bool isSingle) {
        Activate(building, null, null, null, null, runningCost, index, isSingle);
    }

    /// <summary>
    /// Checks the requirements in a fixed order (production, fuel, attack, repair, running cost),
    /// and only the first non-null one fills the rate row and icon. The rate label and both top
    /// groups are cleared first, so a reused row keeps nothing from its previous binding.
    /// </summary>
    private void Activate(Building building, BuildingProductionRequirement productionRequirement, BuildingFuelConsumptionRequirement fuelRequirement, BuildingMilitaryAttackRequirement militaryAttackRequirement, BuildingMilitaryRepairRequirement militaryRepairRequirement, RunningCost runningCost, int index, bool isSingle) {

        this.productionRequirement = productionRequirement;
        this.fuelRequirement = fuelRequirement;
        this.militaryAttackRequirement = militaryAttackRequirement;
        this.militaryRepairRequirement = militaryRepairRequirement;
        this.runningCost = runningCost;

        this.isSingle = isSingle;

        rateGrp.SetActive(false);

        simpleGrp.SetActive(false);

        //default clear the lbl
        rateLbl.text = "";
        rateLbl.color = Color.white;

        if (productionRequirement != null) {

            rateLbl.color = building.HasProximityBoost() ? ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST : Color.white;

            // The id fields are tested in this order: item type, item category, natural resource,
            // individual natural resource, animal, miscellaneous category. The first one that is
            // not _NONE wins; a requirement with all of them _NONE keeps only the cleared label.
            if (productionRequirement.itemTypeId != ItemID._NONE) {

                rateGrp.SetActive(true);

                // Buildings whose production data is the road/bridge construction depot type use
                // the Road_Bridge_Construction source for both the stat lookup and the icon; all
                // other buildings use Production.
                ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.Production;
                if(building.productionData is BuildingProductionRoadBridgeConstructionDepotData) {
                    sourceType = ItemDemandBase.SourceType.Road_Bridge_Construction;
                }

                var consumptionStat = building.GetItemConsumptionStat(sourceType, productionRequirement.itemTypeId);
                // Without a consumption stat for this item, the rate text stays empty while the
                // rate group is still shown.
                if (consumptionStat != null) {
                    rateLbl.text = consumptionStat.consumptionRate.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
                       
                itemIconUI.Init(building, building.incomingStorageData, sourceType, productionRequirement.itemTypeId);
                supplyRequiredLbl.text = productionRequirement.amount.ToString();
            }
            else if (productionRequirement.itemCategory != Item.Category._NONE) {

                rateGrp.SetActive(true);

                // Category inputs always use the Production source, even in road/bridge depots.
                var consumptionStat = building.GetItemConsumptionStat(ItemDemandBase.SourceType.Production, productionRequirement.itemCategory);
                if (consumptionStat != null) {
                    rateLbl.text = consumptionStat.consumptionRate.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }

                itemIconUI.Init(building, building.incomingStorageData, ItemDemandBase.SourceType.Production, productionRequirement.itemCategory);
            }
            else if (productionRequirement.naturalResourceTypeId != NaturalResourceID._NONE) {

                simpleGrp.SetActive(true);

                itemIconUI.Init(building, productionRequirement.naturalResourceTypeId);
            }
            else if (productionRequirement.individualNaturalResourceTypeId != NaturalResourceID._NONE) {

                simpleGrp.SetActive(true);

                itemIconUI.Init(building, productionRequirement.individualNaturalResourceTypeId);
            }
            else if (productionRequirement.animalTypeId != AnimalID._NONE) {

                simpleGrp.SetActive(true);

                itemIconUI.Init(building, productionRequirement.animalTypeId);
            }
            else if (productionRequirement.miscCatTypeId != MiscellaneousCategory._NONE) {

                simpleGrp.SetActive(true);

                ItemDemandBase.SourceType sourceType = ItemDemandBase.SourceType.Production;

                itemIconUI.Init(building, productionRequirement.miscCatTypeId, sourceType);

                // Only tree inputs depend on the owner's grown tree count, so only they listen for
                // its change event; Deactivate stops listening whatever the category was.
                if (productionRequirement.miscCatTypeId == MiscellaneousCategory.TREES) {
                    GameEventAggregator.Listen(this, "meTreeCountChanged", Me_onTreeCountChanged);
                }

            }

        }
        else if (fuelRequirement != null) {

            rateGrp.SetActive(true);

            if (fuelRequirement.itemTypeId != ItemID._NONE) {
                var consumptionStat = building.GetItemConsumptionStat(fuelRequirement.itemTypeId);
                if (consumptionStat != null) {
                    rateLbl.text = consumptionStat.consumptionRate.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
            }
            else if (fuelRequirement.itemCategory != Item.Category._NONE) {

                var consumptionStat = building.GetItemConsumptionStat(fuelRequirement.itemCategory);
                if (consumptionStat != null) {
                    rateLbl.text = consumptionStat.consumptionRate.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
            }

            if (fuelRequirement.itemTypeId != ItemID._NONE) {
                // Fuel icons use the custom source type from the building's fuel consumption data
                // rather than a fixed source type.
                itemIconUI.Init(building, building.incomingStorageData, building.fuelConsumptionData.customSourceType, fuelRequirement.itemTypeId);
            }
            else if (fuelRequirement.itemCategory != Item.Category._NONE) {
                itemIconUI.Init(building, building.incomingStorageData, building.fuelConsumptionData.customSourceType, fuelRequirement.itemCategory);
            }

            // Runs after the stat lookups above, so for fuel rows the label ends up showing the
            // requirement's configured per-day usage rate.
            rateLbl.text = fuelRequirement.usageRatePerDay.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
        }
        else if (militaryAttackRequirement != null) {

            rateGrp.SetActive(true);

            rateLbl.color = building.HasProximityBoost() ? ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST : Color.white;

            // Only attack inputs with an item type get an icon and a rate; without one, the icon
            // is left untouched and the label stays empty.
            if (militaryAttackRequirement.itemTypeId != ItemID._NONE) {
                itemIconUI.Init(building, building.incomingStorageData, ItemDemandBase.SourceType.Military, militaryAttackRequirement.itemTypeId);
                var ccc = building.GetItemConsumptionStat(ItemDemandBase.SourceType.Military, militaryAttackRequirement.itemTypeId);
                if (ccc != null) {
                    rateLbl.text = ccc.consumptionRate.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
                else {
                    // When no stat is recorded, the rate comes from the military info's reload
                    // time, converted from seconds to a per-game-day rate.
                    rateLbl.text = building.militaryData.GetInfo().reloadTime.ToGameDayRateFromSeconds().ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }

            }
        }
        else if (militaryRepairRequirement != null) {

            rateGrp.SetActive(true);

            rateLbl.color = building.HasProximityBoost() ? ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST : Color.white;

            if (militaryRepairRequirement.itemTypeId != ItemID._NONE) {
                itemIconUI.Init(building, building.incomingStorageData, ItemDemandBase.SourceType.Repair, militaryRepairRequirement.itemTypeId);
                var itemC = building.GetItemConsumptionStat(ItemDemandBase.SourceType.Repair, militaryRepairRequirement.itemTypeId);
                if (itemC != null) {
                    rateLbl.text = itemC.consumptionRate.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
                else {
                    // Same fallback as for attack rows, but derived from the repair process time.
                    rateLbl.text = building.militaryData.GetRepairProcessTime().ToGameDayRateFromSeconds().ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
            }
        }
        else if (runningCost != null) {

            rateGrp.SetActive(true);

            rateLbl.color = building.HasProximityBoost() ? ResourceSingleton<GameColours>.Instance.MONUMENT_BOOST : Color.white;

            if (runningCost.cost.itemTypeId != ItemID._NONE) {
                itemIconUI.Init(building, building.incomingStorageData, ItemDemandBase.SourceType.Research, runningCost.cost.itemTypeId);
                var itemC = building.GetItemConsumptionStat(ItemDemandBase.SourceType.Research, runningCost.cost.itemTypeId);
                if (itemC != null) {
                    rateLbl.text = itemC.consumptionRate.ToString("0.0") + I2.Loc.LocalizationManager.GetTranslation("PerDayShort");
                }
                else {
                    // A running cost with no consumption stat shows a dash instead of a rate.
                    rateLbl.text = "-";
                }
            }
        }

        // this.building still holds the previous binding here. It is null only on first use or
        // after Deactivate, so these handlers are attached once per binding, and a different
        // building must only be bound after Deactivate.
        if (this.building == null && building.incomingStorageData != null) {

            building.incomingStorageData.onAddItem += new System.Action<EntityStorageData, Item>(IncomingStorageData_onAddItem);
            building.incomingStorageData.onRemoveItem += new System.Action<EntityStorageData, Item, bool>(IncomingStorageData_onRemoveItem);
            building.incomingStorageData.onExpectItemChanged += new System.Action<EntityStorageData, Item, EntityStorageData.ExpectChangeType>(IncomingStorageData_onExpectItemChanged);

            building.onItemDemandBaseUrgencyChanged += new System.Action<ItemDemandBase>(Building_onItemDemandBaseUrgencyChanged);

            building.onItemDemandAdded += new System.Action<ItemDemand>(Building_onItemDemandAdded);
            building.onItemDemandRemoved += new System.Action<ItemDemand>(Building_onItemDemandRemoved);

            building.onItemCategoryDemandAdded += new System.Action<ItemCategoryDemand>(Building_onItemCategoryDemandAdded);
            building.onItemCategoryDemandRemoved += new System.Action<ItemCategoryDemand>(Building_onItemCategoryDemandRemoved);

            // Fuel amount changes are tracked only for fuel rows. Deactivate removes this handler
            // whenever fuel data exists; removing a handler that was never added leaves the event
            // unchanged.
            if (productionRequirement == null && fuelRequirement != null) {
                building.fuelConsumptionData.onAmountChanged += new System.Action<BuildingFuelConsumptionData>(FuelConsumptionData_onAmountChanged);
            }

            // Shaft mines report their remaining resource through the natural resource mine on
            // their production data, and its changes re-run RefreshInputRequired. The cast
            // requires every Shaft_Mine to carry mountain-mine production data.
            if (building.typeId == BuildingID.Shaft_Mine) {
                (building.productionData as BuildingProductionMountainMineData).naturalResourceMine.onAmountChanged += NaturalResourceMine_onAmountChanged;
            }

        }

        // The production-side incoming storage feeds the same handlers, so stock arriving in
        // either storage updates the current amount, which RefreshInputCurrent sums over both
        // storages.
        if (building != null && building.productionIncomingStorageData != null) {

            building.productionIncomingStorageData.onAddItem += new System.Action<EntityStorageData, Item>(IncomingStorageData_onAddItem);
            building.productionIncomingStorageData.onRemoveItem += new System.Action<EntityStorageData, Item, bool>(IncomingStorageData_onRemoveItem);
            building.productionIncomingStorageData.onExpectItemChanged += new System.Action<EntityStorageData, Item, EntityStorageData.ExpectChangeType>(IncomingStorageData_onExpectItemChanged);
        }

        // Assigned only after the subscription check above, because that check reads the old
        // value.
        this.building = building;

        // Order matters: Reset hides the supply state groups before RefreshInputCurrent turns the
        // right ones back on.
        Reset();

        RefreshInputRequired();

        RefreshInputCurrent();

        Refresh();
    }

    private void FuelConsumptionData_onAmountChanged(BuildingFuelConsumptionData obj) {
        RefreshInputCurrent();
    }

    private void IncomingStorageData_onExpectItemChanged(EntityStorageData arg1, Item arg2, EntityStorageData.ExpectChangeType expectChangeType) {
        itemIconUI.RefreshEnRoute();
    }

    /// <summary>
    /// Removes everything Activate may have attached and clears the bound state, so the next
    /// Activate subscribes again. Handlers are removed through new delegate instances, which works
    /// because C# delegate removal matches on target and method.
    /// </summary>
    public void Deactivate() {

        itemIconUI.UnInit();

        GameEventAggregator.StopListening(this, "meTreeCountChanged");

        if (building != null) {

            if (building.incomingStorageData != null) {
                building.incomingStorageData.onAddItem -= new System.Action<EntityStorageData, Item>(IncomingStorageData_onAddItem);
                building.incomingStorageData.onRemoveItem -= new System.Action<EntityStorageData, Item, bool>(IncomingStorageData_onRemoveItem);
                building.incomingStorageData.onExpectItemChanged -= new System.Action<EntityStorageData, Item, EntityStorageData.ExpectChangeType>(IncomingStorageData_onExpectItemChanged);

                building.onItemDemandBaseUrgencyChanged -= new System.Action<ItemDemandBase>(Building_onItemDemandBaseUrgencyChanged);

                building.onItemDemandAdded -= new System.Action<ItemDemand>(Building_onItemDemandAdded);
                building.onItemDemandRemoved -= new System.Action<ItemDemand>(Building_onItemDemandRemoved);

                building.onItemCategoryDemandAdded -= new System.Action<ItemCategoryDemand>(Building_onItemCategoryDemandAdded);
                building.onItemCategoryDemandRemoved -= new System.Action<ItemCategoryDemand>(Building_onItemCategoryDemandRemoved);

                if (building.fuelConsumptionData != null) {
                    building.fuelConsumptionData.onAmountChanged -= new System.Action<BuildingFuelConsumptionData>(FuelConsumptionData_onAmountChanged);
                }

                if (building.typeId == BuildingID.Shaft_Mine) {
                    (building.productionData as BuildingProductionMountainMineData).naturalResourceMine.onAmountChanged -= NaturalResourceMine_onAmountChanged;
                }
            }

            if (building.productionIncomingStorageData != null) {
                building.productionIncomingStorageData.onAddItem -= new System.Action<EntityStorageData, Item>(IncomingStorageData_onAddItem);
                building.productionIncomingStorageData.onRemoveItem -= new System.Action<EntityStorageData, Item, bool>(IncomingStorageData_onRemoveItem);
                building.productionIncomingStorageData.onExpectItemChanged -= new System.Action<EntityStorageData, Item, EntityStorageData.ExpectChangeType>(IncomingStorageData_onExpectItemChanged);
            }

            // Cleared only after unsubscribing, because the removal code reads the building's
            // event sources; a null building also lets the next Activate run its subscription
            // step.
            building = null;
        }

        productionRequirement = null;

        fuelRequirement = null;

        militaryAttackRequirement = null;

        militaryRepairRequirement = null;

        runningCost = null;

    }

    private void NaturalResourceMine_onAmountChanged() {
        RefreshInputRequired();
    }

    private void Me_onTreeCountChanged() {
        RefreshInputRequired();
    }

    #region Updaters

    /// <summary>
    /// Called once per Activate. RefreshInputCurrent only sets the groups it decides on, so a group
    /// it turns on stays on until Reset or an explicit SetActive(false).
    /// </summary>
    private void Reset() {
        supplyNormalGrp.SetActive(false);
        supplyActiveGrp.SetActive(false);
        supplyBlockedGrp.SetActive(false);

        supplyMultiNormalGrp.SetActive(false);
        supplyMultiActiveGrp.SetActive(false);
        supplyMultiBlockedGrp.SetActive(false);
    }

    /// <summary>
    /// Any change to the building's item or category demands, or to their urgency, only redraws the
    /// icon's demand display; the amounts in this row are not recomputed.
    /// </summary>
    private void Building_onItemDemandBaseUrgencyChanged(ItemDemandBase obj) {

        itemIconUI.RefreshDemands();
    }

    private void Building_onItemDemandAdded(ItemDemand newItemDemand) {

        itemIconUI.RefreshDemands();
    }

    private void Building_onItemDemandRemoved(ItemDemand doomedItemDemand) {

        itemIconUI.RefreshDemands();
    }

    private void Building_onItemCategoryDemandAdded(ItemCategoryDemand newItemCategoryDemand) {
        itemIconUI.RefreshDemands();
    }

    private void Building_onItemCategoryDemandRemoved(ItemCategoryDemand doomedItemCategoryDemand) {

        itemIconUI.RefreshDemands();
    }

    private void ItemDemand_onAmountChanged(ItemDemandBase obj) {

        itemIconUI.RefreshDemands();
    }

    private void ItemCategoryDemand_onAmountChanged(ItemDemandBase obj) {
        itemIconUI.RefreshDemands();
    }

    /// <summary>
    /// Stored stock changed, so the current-amount label and the icon's en-route display are both
    /// redrawn; this handler serves both incoming storages.
    /// </summary>
    private void IncomingStorageData_onAddItem(EntityStorageData arg1, Item newItem) {

        RefreshInputCurrent();

        itemIconUI.RefreshEnRoute();
    }

    private void IncomingStorageData_onRemoveItem(EntityStorageData arg1, Item arg2, bool arg3) {

        RefreshInputCurrent();

        itemIconUI.RefreshEnRoute();
    }

    #region RequirementMethods

    /// <summary>
    /// Writes the required amount, or shows the infinity marker, for the bound requirement, using
    /// the same kind order as Activate. infinityGrp is hidden first, so only the unlimited cases
    /// turn it on.
    /// </summary>
    public void RefreshInputRequired() {

        infinityGrp.SetActive(false);

        if (productionRequirement != null) {

            if (productionRequirement.itemTypeId != ItemID._NONE || productionRequirement.itemCategory != Item.Category._NONE) {
                supplyRequiredLbl.text = productionRequirement.amount.ToString();
            }
            else if (productionRequirement.naturalResourceTypeId != NaturalResourceID._NONE) {

                // _ANY resolves to the resource that the building's production targets. Both
                // branches read the owner's available count for that resource; for example, an
                // owner with 12 available shows 12.
                if (productionRequirement.naturalResourceTypeId == NaturalResourceID._ANY) {
                    supplyRequiredLbl.text = building.ownerData.owner.availableNaturalResourceCount[building.productionData.targetNaturalResourceTypeId].ToString();
                }
                else {
                    supplyRequiredLbl.text = building.ownerData.owner.availableNaturalResourceCount[productionRequirement.naturalResourceTypeId].ToString();
                }
            }
            else if (productionRequirement.individualNaturalResourceTypeId != NaturalResourceID._NONE) {

                // For other building types the required label keeps whatever it last held.
                if(building.typeId == BuildingID.Shaft_Mine) {
                    infinityGrp.SetActive(true);
                    supplyRequiredLbl.text = "";
                }

            }
            else if (productionRequirement.animalTypeId != AnimalID._NONE) {

                // Animal inputs show the amount of the first structure allowance, so the allowance
                // list must not be empty.
                supplyRequiredLbl.text = building.structuresData.GetInfo().structureAllowances[0].amount.ToString();
            }
            else if (productionRequirement.miscCatTypeId != MiscellaneousCategory._NONE) {

                switch (productionRequirement.miscCatTypeId) {

                    case MiscellaneousCategory.FISH:
                    case MiscellaneousCategory.WATER_SOURCE:

                        infinityGrp.SetActive(true);
                        supplyRequiredLbl.text = "";

                        break;

                    // The owner's grown tree count changes independently of this building, which
                    // is why Activate listens for the tree-count event in this case.
                    case MiscellaneousCategory.TREES:

                        supplyRequiredLbl.text = building.ownerData.owner.availableGrownTreeCount.ToString();

                        break;

                    default:

                        if (building.structuresData != null) {
                            supplyRequiredLbl.text = building.structuresData.GetInfo().structureAllowances[0].amount.ToString();
                        }
                        else {
                            supplyRequiredLbl.text = "";
                        }

                        break;

                }

            }

        }
        else if (fuelRequirement != null) {
            supplyRequiredLbl.text = fuelRequirement.usage.ToString();
        }
        else if (militaryAttackRequirement != null) {
            supplyRequiredLbl.text = militaryAttackRequirement.amount.ToString();
        }
        else if (militaryRepairRequirement != null) {
            supplyRequiredLbl.text = militaryRepairRequirement.amount.ToString();
        }
        else if(runningCost != null) {
            supplyRequiredLbl.text = runningCost.cost.quantity.ToString();
        }
    }

    /// <summary>
    /// Recomputes the current amount and the normal/blocked state. It starts from hidden current
    /// and divider labels and a visible required label; one production pass and then one pass over
    /// the other kinds may turn labels and groups on.
    /// </summary>
    public void RefreshInputCurrent() {

        supplyCurrentLbl.gameObject.SetActive(false);
        supplyDivLbl.gameObject.SetActive(false);
        supplyRequiredLbl.gameObject.SetActive(true);

        if (supplySubLbl != null) {
            supplySubLbl.gameObject.SetActive(false);
        }

        bool hasProductionRequirement = false;

        if (productionRequirement != null) {

            if (productionRequirement.itemTypeId != ItemID._NONE || productionRequirement.itemCategory != Item.Category._NONE) {

                // Staggered production skips the stored-amount display and falls through to the
                // structure handling or the plain normal state below.
                if(building.productionData.GetInfo().zzz_isStaggered == false) {

                    int currentAmount = 0;

                    if (productionRequirement.itemTypeId != ItemID._NONE) {
                        // Stock is summed over both incoming storages. For example, 1 stored in
                        // the incoming storage plus 2 in the production incoming storage against a
                        // required 4 gives a current of 3, which shows the blocked group and hides
                        // the normal one; at 4 or more the two swap.
                        currentAmount = building.incomingStorageData.GetStoredAmountOfItem(productionRequirement.itemTypeId);
                        currentAmount += building.productionIncomingStorageData.GetStoredAmountOfItem(productionRequirement.itemTypeId);

                    }
                    else if (productionRequirement.itemCategory != Item.Category._NONE) {
                        currentAmount = building.incomingStorageData.GetStoredAmountOfItem(productionRequirement.itemCategory);
                        currentAmount += building.productionIncomingStorageData.GetStoredAmountOfItem(productionRequirement.itemCategory);
                    }

                    supplyCurrentLbl.text = currentAmount.ToString();

                    supplyCurrentLbl.gameObject.SetActive(true);
                    supplyDivLbl.gameObject.SetActive(true);

                    (isSingle ? supplyNormalGrp : supplyMultiNormalGrp).gameObject.SetActive(currentAmount >= productionRequirement.amount);

                    (isSingle ? supplyBlockedGrp : supplyMultiBlockedGrp).gameObject.SetActive(currentAmount < productionRequirement.amount);

                    hasProductionRequirement = true;
                }
            }
        }

        // Production rows not handled above show the structure count when the requirement is an
        // animal or the building has structures data; the count is read from structuresData in
        // both cases.
        if (hasProductionRequirement == false && productionRequirement != null && (productionRequirement.animalTypeId != AnimalID._NONE || building.structuresData != null)) {

            supplyCurrentLbl.text = building.structuresData.structures.Count.ToString();

            supplyCurrentLbl.gameObject.SetActive(true);
            supplyDivLbl.gameObject.SetActive(true);

            if (supplySubLbl != null && !building.structuresData.isValid) {

                var structureAllowance = building.structuresData.GetInfo().structureAllowances[0];

                // A minAmount of -1 or below suppresses the hint. Otherwise, while the structures
                // are not valid, the sub label shows the translated minimum text filled with
                // minAmount; a minAmount of 2 fills in 2.
                if (structureAllowance.minAmount > -1) {
                    supplySubLbl.text = I2.Loc.LocalizationManager.GetTranslation("ProductionGraphMin").FormatString(structureAllowance.minAmount.ToString());
                    supplySubLbl.gameObject.SetActive(true);
                }

            }

            supplyNormalGrp.gameObject.SetActive(true);
        }
        else if (hasProductionRequirement == false) {
            if (isSingle) {
                supplyNormalGrp.gameObject.SetActive(true);
            }
            else {
                supplyMultiNormalGrp.gameObject.SetActive(true);
            }
        }

        if (fuelRequirement != null) {

            // A percentage of -999 or below shows a dash and never counts as short. Otherwise the
            // value is floored: 0.456 shows 45% with the blocked group because it is under 1, and
            // 1.0 shows 100% with the normal group.
            var percentage = building.fuelConsumptionData.GetCurrentPercentage();

            bool needImprovisedFuel = percentage < 1f && percentage > -999f;

            (isSingle ? supplyNormalGrp : supplyMultiNormalGrp).gameObject.SetActive(!needImprovisedFuel);

            (isSingle ? supplyBlockedGrp : supplyMultiBlockedGrp).gameObject.SetActive(needImprovisedFuel);

            supplyCurrentLbl.text = percentage > -999f ? Mathf.FloorToInt(percentage * 100).ToString() + "%" : "-";

            // Fuel is shown as a lone percentage, so the required amount and the divider are
            // hidden.
            supplyRequiredLbl.gameObject.SetActive(false);
            supplyCurrentLbl.gameObject.SetActive(true);
            supplyDivLbl.gameObject.SetActive(false);
        }
        else if (militaryAttackRequirement != null) {

            int currAmount = building.incomingStorageData.GetStoredAmountOfItem(militaryAttackRequirement.itemTypeId);

            supplyCurrentLbl.text = currAmount.ToString();

            supplyCurrentLbl.gameObject.SetActive(true);
            supplyDivLbl.gameObject.SetActive(true);

            // A shortfall counts as blocked only while the building is attacking; an idle building
            // with too little stock still shows the normal state.
            bool needMoreAmo = building.militaryData.IsAttacking() && currAmount < militaryAttackRequirement.amount;

            (isSingle ? supplyNormalGrp : supplyMultiNormalGrp).gameObject.SetActive(!needMoreAmo);

            (isSingle ? supplyBlockedGrp : supplyMultiBlockedGrp).gameObject.SetActive(needMoreAmo);
        }
        else if(militaryRepairRequirement != null) {

            int currMtPackAmount = building.incomingStorageData.GetStoredAmountOfItem(militaryRepairRequirement.itemTypeId);

            supplyCurrentLbl.text = currMtPackAmount.ToString();

            supplyCurrentLbl.gameObject.SetActive(true);
            supplyDivLbl.gameObject.SetActive(true);

            // In the same way, a shortfall blocks only while the building needs repair.
            bool needMoreMatPacks = building.militaryData.DoesNeedRepair() && currMtPackAmount < militaryRepairRequirement.amount;

            (isSingle ? supplyNormalGrp : supplyMultiNormalGrp).gameObject.SetActive(!needMoreMatPacks);

            (isSingle ? supplyBlockedGrp : supplyMultiBlockedGrp).gameObject.SetActive(needMoreMatPacks);
        }
        else if (runningCost != null) {

            // Running costs show the current amount against the quantity with no blocked state;
            // the normal group turned on above stays on.
            supplyCurrentLbl.text = runningCost.currentAmount.ToString();

            supplyCurrentLbl.gameObject.SetActive(true);
            supplyDivLbl.gameObject.SetActive(true);

        }

    }

    #endregion

    #endregion

    #region Refreshers

    /// <summary>
    /// Does nothing while unbound. Otherwise it re-runs RefreshInputCurrent when the building has
    /// fuel consumption data (whatever the requirement kind), for repair requirements and for
    /// running costs. A row that meets several conditions is recomputed once per condition, with
    /// the same result each time.
    /// </summary>
    public void Refresh() {

        if (building == null)
            return;

        if (building.fuelConsumptionData != null) {
            RefreshInputCurrent();
        }

        if (militaryRepairRequirement != null) {
            RefreshInputCurrent();
        }

        if(runningCost != null) {
            RefreshInputCurrent();
        }

    }

    #endregion

}
