/*
 * Drives the storage tab of a building's info panel. It shows stored, incoming, outgoing,
 * en-route, construction and expedition item stacks with their totals, a capacity bar, and
 * editable lists of item rules and of import and export partner buildings. Init picks the visible
 * sections from the storage data objects the building has, then draws every rule list and the
 * route overlay. Storage events trigger CustomRefresh, which rebuilds all item icons from pooled
 * objects, or the Draw method for the list that changed. Selecting a partner row draws the
 * transport route to or from it, with at most one row selected across the three partner lists.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


/// <summary>
/// The serialized fields are scene references grouped per section. Most sections have a group, a
/// header label, an empty-state group and label, and a grid transform that receives pooled
/// ItemStorageUI icons. Edits leave this class as recorded user commands or opened side panels
/// rather than direct changes to the storage data.
/// </summary>
public class EntityBuildingStorageUI : EntitySubInfoUI
{
    /// <summary>
    /// Shown in Init only when the building is a storage building. CustomRefresh scales the bar's
    /// width from the temporary storage's fill.
    /// </summary>
    [Header("Capacity")]
    public GameObject capacityGrp;

    public TextMeshProUGUI capacityLbl;

    public Image capacityBar;

    [Header("Construction Storage")]

    public GameObject constructionIncomingStorageGrp;

    public GameObject constructionIncomingEmptyGrp;

    public TextMeshProUGUI constructionIncomingStorageLbl;

    public TextMeshProUGUI constructionIncomingEmptyLbl;

    public Transform constructionIncomingItemGridTfm;

    [Header("Incoming Storage")]

    public GameObject incomingStorageGrp;

    public GameObject incomingEmptyGrp;

    public TextMeshProUGUI incomingStorageLbl;

    public TextMeshProUGUI incomingEmptyLbl;

    public Transform incomingItemGridTfm;

    [Header("Outgoing Storage")]

    public GameObject outgoingStorageGrp;

    public GameObject outgoingEmptyGrp;

    public TextMeshProUGUI outgoingStorageLbl;

    public TextMeshProUGUI outgoingEmptyLbl;

    public Transform outgoingItemGridTfm;

    /// <summary>
    /// Mirrors isForceExport of the storage chosen for the outgoing section. A user change arrives
    /// in OnForceExportChanged, which ignores changes made by RefreshForceExportToggle.
    /// </summary>
    public Toggle forceExportTgl;

    [Header("En Route Storage")]

    public GameObject destinedStorageGrp;

    public GameObject destinedEmptyGrp;

    public TextMeshProUGUI destinedStorageLbl;

    public TextMeshProUGUI destinedEmptyLbl;

    /// <summary>
    /// CustomRefresh turns this on when there are en-route items and the building has an import
    /// rule.
    /// </summary>
    public GameObject emptyEnRouteImportRulesGrp;

    public Transform destinedItemGridTfm;

    [Header("Expedition Storage")]

    public GameObject expeditionStorageGrp;

    public GameObject expeditionEmptyGrp;

    public TextMeshProUGUI expeditionStorageLbl;

    public TextMeshProUGUI expeditionEmptyLbl;

    public Transform expeditionItemGridTfm;

    [Header("Rules")]
    public GameObject rulesMessageGrp;
    public TextMeshProUGUI rulesMessageLbl;


    /// <summary>
    /// Init shows this only when the temporary storage's info allows rules.
    /// </summary>
    public GameObject rulesGrp;
    public Transform rowHolder;
    public Button addRuleBtn;
    /// <summary>
    /// Shown in place of the rule rows when the temporary storage has no prepared rules.
    /// </summary>
    public GameObject newRuleGrp;

    [Header("Construction Import Rules")]
    public GameObject constructionImportBuildingsRulesMessageGrp;
    public TextMeshProUGUI constructionImportBuildingsRulesMessageLbl;

    public GameObject constructionImportBuildingsRulesGrp;
    public Transform constructionImportBuildingsRowHolder;
    public Button addConstructionImportBuildingsRuleBtn;

    [Header("Building Export Rules")]
    public GameObject exportBuildingsRulesMessageGrp;
    public TextMeshProUGUI exportBuildingsRulesHeaderLbl;
    public TextMeshProUGUI exportBuildingsRulesMessageLbl;

    public GameObject exportBuildingsRulesGrp;
    public Transform exportBuildingsRowHolder;
    public Button addExportBuildingsRuleBtn;

    [Header("Building Import Rules")]
    public GameObject importBuildingsRulesMessageGrp;
    public TextMeshProUGUI importBuildingsRulesHeaderLbl;
    public TextMeshProUGUI importBuildingsRulesMessageLbl;

    public GameObject importBuildingsRulesGrp;
    public Transform importBuildingsRowHolder;
    public Button addImportBuildingsRuleBtn;

    /// <summary>
    /// Init enables this only for a building with temporary storage in a sandbox game with free
    /// resource creation.
    /// </summary>
    [Header("Sandbox Resource Creation")]
    public GameObject sandboxResourcecreationGrp;
    public TextMeshProUGUI sandboxResourceCreationLbl;

    [Header("Clear Resources")]
    public GameObject clearAllResourcesGrp;

    [Header("Debug")]
    public UnityEngine.UI.Text storedLbl;

    public UnityEngine.UI.Text destinedLbl;

    public UnityEngine.UI.Text debugDueForExportLbl;

    /// <summary>
    /// Every item icon taken from the pool by CustomRefresh across all sections, so that ClearUp
    /// can return them all before the next redraw.
    /// </summary>
    private List<ItemStorageUI> itemStorageIcons = new List<ItemStorageUI>();

    /// <summary>
    /// Rows for the temporary storage's item rules. DrawRules rebuilds them and CustomRefresh
    /// refreshes them at its end.
    /// </summary>
    private List<EntityBuildingStorageRulesRowUI> ruleRows = new List<EntityBuildingStorageRulesRowUI>();
    /// <summary>
    /// Partner rows, one list per section. Each Draw method empties and refills only its own list,
    /// and the matching Clear method returns the rows to the pool.
    /// </summary>
    private List<EntityBuildingImportRulesBuildingRowUI> constructionImportBuildingsRuleRows = new List<EntityBuildingImportRulesBuildingRowUI>();
    private List<EntityBuildingExportRulesBuildingRowUI> exportBuildingsRuleRows = new List<EntityBuildingExportRulesBuildingRowUI>();
    private List<EntityBuildingImportRulesBuildingRowUI> importBuildingsRuleRows = new List<EntityBuildingImportRulesBuildingRowUI>();

    /// <summary>
    /// The building being shown. Init sets it and Close sets it to null, after which
    /// RemoveListeners does nothing.
    /// </summary>
    private Building building;

    private List<ItemID> items = new List<ItemID>();

    /// <summary>
    /// Pixel width of a full capacity bar, computed once in Init from the bar's parent.
    /// </summary>
    private float barWidth;

    /// <summary>
    /// Reused buffer that GetPreparedStorageRules fills in DrawRules, so a redraw does not allocate
    /// a new list.
    /// </summary>
    private List<BuildingStorageRule> tempStorageRules = new List<BuildingStorageRule>();

    /// <summary>
    /// Must run first: it stores the building that every other method reads, then sets up the
    /// sections. Visibility is decided in blocks, and a later block overrides an earlier one, so
    /// the order of the blocks matters. It then fills all rule lists and item grids and draws the
    /// route before opening the panel.
    /// </summary>
    public void Init(Building building)
    {
        this.building = building;

        // Ten pixels are taken off the parent rect's width. For example, a parent 210 wide gives a
        // full bar 200 wide.
        barWidth = (capacityBar.rectTransform.parent as RectTransform).sizeDelta.x - 10;

        capacityGrp.SetActive(building.IsStorageBuilding());

        // Every optional group starts hidden. Each block below turns on what the building's
        // storage data supports, so reopening the panel for another building leaves no stale
        // groups visible.
        rulesGrp.SetActive(false);
        rulesMessageGrp.SetActive(false);
        constructionImportBuildingsRulesGrp.SetActive(false);
        exportBuildingsRulesGrp.SetActive(false);
        importBuildingsRulesGrp.SetActive(false);
        sandboxResourcecreationGrp.SetActive(false);

        if (building.temporaryStorageData is not null)
        {
            // Item rules are offered only when the temporary storage's info allows them. The rules
            // group and its message are toggled together.
            var isRulesAllowed = building.temporaryStorageData.GetInfo().isAllowedRules;
            rulesGrp.SetActive(isRulesAllowed);
            rulesMessageGrp.SetActive(isRulesAllowed);

            // Temporary storage shows both partner lists with storage wording. The outgoing and
            // incoming blocks below replace these labels with production wording if those data
            // objects also exist.
            exportBuildingsRulesGrp.SetActive(true);
            importBuildingsRulesGrp.SetActive(true);

            exportBuildingsRulesHeaderLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageStorageExportWhitelistHeader");
            exportBuildingsRulesMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageStorageExportWhitelistDesc");
            importBuildingsRulesHeaderLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageStorageImportWhitelistHeader");
            importBuildingsRulesMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageStorageImportWhitelistDesc");

            if (Game.instance.isSandbox &&
                Game.instance.isFreeResourceCreation)
            {
                sandboxResourcecreationGrp.SetActive(true);
            }
        }

        // Construction partners can be chosen while the building is being built or upgraded.
        if (building.IsUnderConstruction() || building.IsUpgrading())
        {
            constructionImportBuildingsRulesGrp.SetActive(true);
        }

        if (building.outgoingStorageData is not null)
        {
            exportBuildingsRulesGrp.SetActive(true);
            exportBuildingsRulesHeaderLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageProductionExportWhitelistHeader");
            exportBuildingsRulesMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageProductionExportWhitelistDesc");
        }

        if (building.incomingStorageData is not null)
        {
            importBuildingsRulesGrp.SetActive(true);
            importBuildingsRulesHeaderLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageProductionImportWhitelistHeader");
            importBuildingsRulesMessageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageProductionImportWhitelistDesc");
        }

        // The construction incoming grid needs both a construction state and its storage data.
        // CustomRefresh repeats this test on each redraw, so the grid follows later state changes.
        if (building.IsUnderConstruction() && building.constructionIncomingStorageData is not null)
        {
            constructionIncomingStorageGrp.SetActive(true);
        }
        else
        {
            constructionIncomingStorageGrp.SetActive(false);
        }

        // Deconstruction runs last, so it overrides every choice above. Capacity, rules, incoming,
        // import and expedition sections hide, and the export list stays visible.
        if (building.IsUnderDeconstruction())
        {
            capacityGrp.SetActive(false);
            rulesMessageGrp.SetActive(false);
            rulesGrp.SetActive(false);
            incomingStorageGrp.SetActive(false);
            importBuildingsRulesGrp.SetActive(false);
            exportBuildingsRulesGrp.SetActive(true);
            expeditionStorageGrp.SetActive(false);
        }

        clearAllResourcesGrp.SetActive(building.typeId.IsStorageBuilding());

        // Each Draw method also calls CustomRefresh and RefreshImportExportRoute, so these four
        // calls fill the item grids too. The final route call draws with whatever selection
        // survived the redraws; after Close that is none.
        DrawRules();
        DrawConstructionImportBuildingRules();
        DrawExportBuildingRules();
        DrawImportBuildingRules();
        RefreshImportExportRoute();

        Open();
    }

    /// <summary>
    /// Subscribes the same three item handlers to every storage data the building has, plus the
    /// rule handler for the list that data feeds. Each += here has a matching -= in
    /// RemoveListeners. A new storage source needs both, or its events would keep reaching a panel
    /// whose building has gone.
    /// </summary>
    protected override void AddListeners()
    {
        if (building.constructionIncomingStorageData != null)
        {
            building.constructionIncomingStorageData.onAddItem += StorageData_onAddItem;
            building.constructionIncomingStorageData.onRemoveItem += StorageData_onRemoveItem;
            building.constructionIncomingStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
            // Construction import changes have their own handler, so they redraw the construction
            // list and not the production import list.
            building.constructionIncomingStorageData.onImportBuildingsRulesChanged += BuildingStorageData_onConstructionImportBuildingsRulesChanged;
        }

        if (building.incomingStorageData != null)
        {
            building.incomingStorageData.onAddItem += StorageData_onAddItem;
            building.incomingStorageData.onRemoveItem += StorageData_onRemoveItem;
            building.incomingStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
            building.incomingStorageData.onImportBuildingsRulesChanged += BuildingStorageData_onImportBuildingsRulesChanged;
        }

        if (building.outgoingStorageData != null)
        {
            building.outgoingStorageData.onAddItem += StorageData_onAddItem;
            building.outgoingStorageData.onRemoveItem += StorageData_onRemoveItem;
            building.outgoingStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
            // Changes to the outgoing storage's export partners redraw the export list.
            building.outgoingStorageData.onExportBuildingsRulesChanged += BuildingStorageData_onExportBuildingsRulesChanged;
        }

        if (building.transportOutgoingStorageData != null)
        {
            building.transportOutgoingStorageData.onAddItem += StorageData_onAddItem;
            building.transportOutgoingStorageData.onRemoveItem += StorageData_onRemoveItem;
            building.transportOutgoingStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
        }

        if (building.transportIncomingStorageData != null)
        {
            building.transportIncomingStorageData.onAddItem += StorageData_onAddItem;
            building.transportIncomingStorageData.onRemoveItem += StorageData_onRemoveItem;
            building.transportIncomingStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
        }

        if (building.temporaryStorageData != null)
        {
            building.temporaryStorageData.onAddItem += StorageData_onAddItem;
            building.temporaryStorageData.onRemoveItem += StorageData_onRemoveItem;
            building.temporaryStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
            // Temporary storage feeds three lists: item rules, export partners and import
            // partners.
            building.temporaryStorageData.onRulesChanged += StorageData_onRulesChanged;
            building.temporaryStorageData.onExportBuildingsRulesChanged += BuildingStorageData_onExportBuildingsRulesChanged;
            building.temporaryStorageData.onImportBuildingsRulesChanged += BuildingStorageData_onImportBuildingsRulesChanged;
        }

        // The HQ's special storage is reached through a cast to Headquarters. It feeds the
        // unloading grid in CustomRefresh and the item rule rows.
        if (building.typeId == BuildingType.HQ && (building as Headquarters).specialStorageData is not null)
        {
            (building as Headquarters).specialStorageData.onAddItem += StorageData_onAddItem;
            (building as Headquarters).specialStorageData.onRemoveItem += StorageData_onRemoveItem;
            (building as Headquarters).specialStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
            (building as Headquarters).specialStorageData.onRulesChanged += StorageData_onRulesChanged;
        }

        // A harbour's expedition storage feeds both the expedition grid and the en-route grid.
        if (building.typeId.IsHarbour() &&
            building.harbourExpeditionStorageData is not null)
        {
            building.harbourExpeditionStorageData.onAddItem += StorageData_onAddItem;
            building.harbourExpeditionStorageData.onRemoveItem += StorageData_onRemoveItem;
            building.harbourExpeditionStorageData.onExpectItemChanged += StorageData_onExpectItemChanged;
            building.harbourExpeditionStorageData.onRulesChanged += StorageData_onRulesChanged;
        }
    }

    /// <summary>
    /// Mirror of AddListeners with the same conditions. The outer null test lets it run safely
    /// after Close has cleared the building.
    /// </summary>
    protected override void RemoveListeners()
    {
        if (building is not null)
        {
            if (building.constructionIncomingStorageData != null)
            {
                building.constructionIncomingStorageData.onAddItem -= StorageData_onAddItem;
                building.constructionIncomingStorageData.onRemoveItem -= StorageData_onRemoveItem;
                building.constructionIncomingStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
                building.constructionIncomingStorageData.onImportBuildingsRulesChanged -= BuildingStorageData_onConstructionImportBuildingsRulesChanged;
            }

            if (building.incomingStorageData != null)
            {
                building.incomingStorageData.onAddItem -= StorageData_onAddItem;
                building.incomingStorageData.onRemoveItem -= StorageData_onRemoveItem;
                building.incomingStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
                building.incomingStorageData.onImportBuildingsRulesChanged -= BuildingStorageData_onImportBuildingsRulesChanged;
            }

            if (building.outgoingStorageData != null)
            {
                building.outgoingStorageData.onAddItem -= StorageData_onAddItem;
                building.outgoingStorageData.onRemoveItem -= StorageData_onRemoveItem;
                building.outgoingStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
                building.outgoingStorageData.onExportBuildingsRulesChanged -= BuildingStorageData_onExportBuildingsRulesChanged;
            }

            if (building.transportOutgoingStorageData != null)
            {
                building.transportOutgoingStorageData.onAddItem -= StorageData_onAddItem;
                building.transportOutgoingStorageData.onRemoveItem -= StorageData_onRemoveItem;
                building.transportOutgoingStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
            }

            if (building.transportIncomingStorageData != null)
            {
                building.transportIncomingStorageData.onAddItem -= StorageData_onAddItem;
                building.transportIncomingStorageData.onRemoveItem -= StorageData_onRemoveItem;
                building.transportIncomingStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
            }

            if (building.temporaryStorageData != null)
            {
                building.temporaryStorageData.onAddItem -= StorageData_onAddItem;
                building.temporaryStorageData.onRemoveItem -= StorageData_onRemoveItem;
                building.temporaryStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
                building.temporaryStorageData.onRulesChanged -= StorageData_onRulesChanged;
                building.temporaryStorageData.onExportBuildingsRulesChanged -= BuildingStorageData_onExportBuildingsRulesChanged;
                building.temporaryStorageData.onImportBuildingsRulesChanged -= BuildingStorageData_onImportBuildingsRulesChanged;
            }

            if (building.typeId == BuildingType.HQ && (building as Headquarters).specialStorageData is not null)
            {
                (building as Headquarters).specialStorageData.onAddItem -= StorageData_onAddItem;
                (building as Headquarters).specialStorageData.onRemoveItem -= StorageData_onRemoveItem;
                (building as Headquarters).specialStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
                (building as Headquarters).specialStorageData.onRulesChanged -= StorageData_onRulesChanged;
            }

            if (building.typeId.IsHarbour() &&
                building.harbourExpeditionStorageData is not null)
            {
                building.harbourExpeditionStorageData.onAddItem -= StorageData_onAddItem;
                building.harbourExpeditionStorageData.onRemoveItem -= StorageData_onRemoveItem;
                building.harbourExpeditionStorageData.onExpectItemChanged -= StorageData_onExpectItemChanged;
                building.harbourExpeditionStorageData.onRulesChanged -= StorageData_onRulesChanged;
            }
        }
    }

    /// <summary>
    /// A change in expected items alters the en-route grid. Like the two handlers below, it
    /// rebuilds every grid instead of updating one icon, and it ignores its arguments.
    /// </summary>
    private void StorageData_onExpectItemChanged(EntityStorageData entityStorageData, Item obj, EntityStorageData.ExpectChangeType expectChangeType)
    {
        CustomRefresh();
    }

    private void StorageData_onRemoveItem(EntityStorageData entityStorageData, Item arg1, bool arg2)
    {
        CustomRefresh();
    }

    private void StorageData_onAddItem(EntityStorageData entityStorageData, Item obj)
    {
        CustomRefresh();
    }

    /// <summary>
    /// Rebuilding the rule rows also reruns CustomRefresh through DrawRules.
    /// </summary>
    private void StorageData_onRulesChanged()
    {
        DrawRules();
    }

    /// <summary>
    /// The second building is the partner whose rule changed. Passing it makes that row the
    /// selection, so its route is drawn.
    /// </summary>
    private void BuildingStorageData_onConstructionImportBuildingsRulesChanged(Building obj, Building targetBuilding)
    {
        DrawConstructionImportBuildingRules(targetBuilding);
    }

    private void BuildingStorageData_onExportBuildingsRulesChanged(Building obj, Building targetBuilding)
    {
        DrawExportBuildingRules(targetBuilding);
    }

    private void BuildingStorageData_onImportBuildingsRulesChanged(Building obj, Building targetBuilding)
    {
        DrawImportBuildingRules(targetBuilding);
    }

    /// <summary>
    /// Opens the side panel on the temporary storage data. A rule added there returns to this panel
    /// through onRulesChanged.
    /// </summary>
    private void OnAddRule()
    {
        GameUI.instance.entityInfoPanel2UI.OpenSidePanel(building.temporaryStorageData);
    }

    /// <summary>
    /// Asks the pool manager to reset its EntityBuildingStorageRulesRowUI items, then empties the
    /// local list so no row is refreshed twice.
    /// </summary>
    private void ClearRules()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingStorageRulesRowUI>();
        ruleRows.Clear();
    }

    /// <summary>
    /// Rebuilds one pooled row per prepared temporary-storage rule, then shows either the rows or
    /// the empty-state group. It ends with CustomRefresh, which refreshes each new row.
    /// </summary>
    private void DrawRules()
    {
        ClearRules();

        //instantiate rules if any
        newRuleGrp.SetActive(false);
        // Without temporary storage no rows are made and the empty-state group stays hidden, so
        // rowHolder is shown with nothing in it.
        if (building.temporaryStorageData is not null)
        {
            tempStorageRules.Clear();
            building.temporaryStorageData.GetPreparedStorageRules(ref tempStorageRules);

            foreach (var storageRule in tempStorageRules)
            {
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingStorageRulesRowUI>();
                rowUI.Init(building, storageRule);
                rowUI.Activate(rowHolder);

                ruleRows.Add(rowUI);
            }

            // The empty-state group appears only when the prepared rule list is empty. Example:
            // zero rules gives true here and hides rowHolder on the next line.
            newRuleGrp.SetActive(tempStorageRules.Count == 0);
        }

        rowHolder.gameObject.SetActive(!newRuleGrp.activeSelf);
        // Keeps the add button after the rows in the holder's layout order.
        addRuleBtn.transform.SetAsLastSibling();

        CustomRefresh();
    }

    /// <summary>
    /// The side panel is told to add to the construction incoming storage rather than the
    /// production or temporary one.
    /// </summary>
    private void OnAddBuildingConstructionImportRule()
    {
        GameUI.instance.entityInfoPanel2UI.OpenSelectImportBuildingSidePanel(building, EntityStorageData.StorageType.Construction_Incoming);
    }

    /// <summary>
    /// Returns each row to the pool, walking from the last index down, then empties the list.
    /// </summary>
    private void ClearConstructionImportBuildingRules()
    {
        int count = constructionImportBuildingsRuleRows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(constructionImportBuildingsRuleRows[count]);
        }

        constructionImportBuildingsRuleRows.Clear();

        // The selection points at a row just returned to the pool, so it is dropped.
        // DrawConstructionImportBuildingRules has already saved that row's building.
        currentlySelectedConstructionImportRowUI = null;
    }

    /// <summary>
    /// Selected row in the construction import list, or null. After any Draw or Change method, at
    /// most one of the three selection fields is set.
    /// </summary>
    EntityBuildingImportRulesBuildingRowUI currentlySelectedConstructionImportRowUI;
    /// <summary>
    /// Saves the selected row's building, rebuilds the rows, and reselects the row showing the same
    /// building. Without an argument the selection survives the redraw. With a building from a rule
    /// change event, that building becomes the new selection.
    /// </summary>
    private void DrawConstructionImportBuildingRules(Building newBuilding = null)
    {
        Building currentlySelectedBuilding = null;
        if (currentlySelectedConstructionImportRowUI != null)
        {
            currentlySelectedConstructionImportRowUI.SetSelected(false);
            currentlySelectedBuilding = currentlySelectedConstructionImportRowUI.building;
        }

        // The named partner replaces the old selection and clears selection in the other two
        // lists, so its route is the one drawn. Example: with export partner X selected, adding
        // construction partner Y deselects X and selects the new Y row.
        if (newBuilding is not null)
        {
            if (currentlySelectedImportRowUI != null)
            {
                currentlySelectedImportRowUI.SetSelected(false);
            }

            if (currentlySelectedExportRowUI != null)
            {
                currentlySelectedExportRowUI.SetSelected(false);
            }

            currentlySelectedImportRowUI = null;
            currentlySelectedExportRowUI = null;

            currentlySelectedBuilding = newBuilding;
        }

        ClearConstructionImportBuildingRules();

        BuildingStorageData tempStorageData = null;
        // Only the construction incoming storage feeds this list, and only when its import set
        // exists. Unlike the other two lists, no prepared additions or removals are read.
        if (building.constructionIncomingStorageData is not null &&
            building.constructionIncomingStorageData.importBuildingHash is not null)
        {
            tempStorageData = building.constructionIncomingStorageData;
        }

        if (tempStorageData is not null)
        {
            //existing rules
            foreach (var importBuilding in tempStorageData.importBuildingHash)
            {
                var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingImportRulesBuildingRowUI>();
                // The row gets this panel and the storage type, which OnRemoveBuildingImportRule
                // receives when the row asks for removal.
                rowUI.Init(this, importBuilding, tempStorageData.type);
                rowUI.onClick += SubInfo_onClick_ConstructionImport;
                rowUI.Activate(constructionImportBuildingsRowHolder);

                // Reference comparison: a row is reselected only when it shows the same building
                // object as before the redraw. If the building is no longer a partner, nothing is
                // selected.
                if (currentlySelectedBuilding == importBuilding)
                {
                    rowUI.SetSelected(true);
                    currentlySelectedConstructionImportRowUI = rowUI;
                }

                constructionImportBuildingsRuleRows.Add(rowUI);
            }
        }

        addConstructionImportBuildingsRuleBtn.transform.SetAsLastSibling();

        CustomRefresh();
        // The route is redrawn because the selection may have moved to a new row or disappeared.
        RefreshImportExportRoute();
    }

    private void SubInfo_onClick_ConstructionImport(EntityBuildingImportRulesBuildingRowUI rowUI)
    {
        ChangeSelectedConstructionImportBuilding(rowUI);
    }

    private void OnAddBuildingExportRule()
    {
        // Opens the partner picker. A chosen partner returns through onExportBuildingsRulesChanged
        // and DrawExportBuildingRules.
        GameUI.instance.entityInfoPanel2UI.OpenSelectExportBuildingSidePanel(building);
    }

    /// <summary>
    /// Like ClearRules, this hands the reset of every export row to the pool manager by type, then
    /// drops the selection, which pointed at one of those rows.
    /// </summary>
    private void ClearExportBuildingRules()
    {
        ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingExportRulesBuildingRowUI>();
        exportBuildingsRuleRows.Clear();

        currentlySelectedExportRowUI = null;
    }

    /// <summary>
    /// Selected row in the export list, or null. RefreshImportExportRoute gives it first priority.
    /// </summary>
    EntityBuildingExportRulesBuildingRowUI currentlySelectedExportRowUI;
    /// <summary>
    /// Lists the effective export partners: confirmed partners minus prepared removals, plus
    /// prepared additions that are in neither set. Example: confirmed {A, B}, removals {B} and
    /// additions {B, C} give rows A and C. B is skipped in the first loop for its removal and in
    /// the second for being confirmed. Selection follows the same rules as the construction list.
    /// </summary>
    private void DrawExportBuildingRules(Building newBuilding = null)
    {
        Building currentlySelectedBuilding = null;
        if (currentlySelectedExportRowUI != null)
        {
            currentlySelectedExportRowUI.SetSelected(false);
            currentlySelectedBuilding = currentlySelectedExportRowUI.building;
        }

        if (newBuilding is not null)
        {
            if (currentlySelectedImportRowUI != null)
            {
                currentlySelectedImportRowUI.SetSelected(false);
            }

            if (currentlySelectedConstructionImportRowUI != null)
            {
                currentlySelectedConstructionImportRowUI.SetSelected(false);
            }

            currentlySelectedImportRowUI = null;
            currentlySelectedConstructionImportRowUI = null;

            currentlySelectedBuilding = newBuilding;
        }

        ClearExportBuildingRules();

        BuildingStorageData tempStorageData = null;
        // Temporary storage takes precedence over outgoing storage for this list, matching the
        // storage type chosen in OnAddBuildingImportRule for imports.
        if (building.temporaryStorageData is not null)//building is temporary trade post
        {
            tempStorageData = building.temporaryStorageData;
        }
        else if (building.outgoingStorageData is not null)
        {
            tempStorageData = building.outgoingStorageData;
        }

        if (tempStorageData is not null)
        {
            //existing rules
            if (tempStorageData.exportBuildingHash is not null)
            {
                // A partner listed as confirmed but also marked for removal is hidden, so the list
                // shows the state the pending edits will produce.
                foreach (var exportBuilding in tempStorageData.exportBuildingHash)
                {
                    //ensures it is not in preparedRemovals, even if it is in exports too
                    if (tempStorageData.mpPreparedRemovalExportBuildingHash is null ||
                        tempStorageData.mpPreparedRemovalExportBuildingHash.Contains(exportBuilding) is not true)
                    {
                        var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingExportRulesBuildingRowUI>();
                        // The handler is the export overload of SubInfo_onClick; the row's type
                        // picks between the two overloads.
                        rowUI.onClick += SubInfo_onClick;
                        rowUI.Init(this, exportBuilding);
                        rowUI.Activate(exportBuildingsRowHolder);

                        if (currentlySelectedBuilding == exportBuilding)
                        {
                            rowUI.SetSelected(true);
                            currentlySelectedExportRowUI = rowUI;
                        }

                        exportBuildingsRuleRows.Add(rowUI);
                    }
                }
            }

            //newly prepared rules
            if (tempStorageData.mpPreparedAdditionExportBuildingHash is not null)
            {
                // An addition is shown only if no row was made for it above, so each partner
                // appears at most once.
                foreach (var exportBuilding in tempStorageData.mpPreparedAdditionExportBuildingHash)
                {
                    //ensures it is not in the existing rules and 
                    //does not exist in prepared removals already  (we dont want to add to the removals or that will double up)
                    if ((tempStorageData.exportBuildingHash is null || tempStorageData.exportBuildingHash.Contains(exportBuilding) is not true) &&
                        (tempStorageData.mpPreparedRemovalExportBuildingHash is null || tempStorageData.mpPreparedRemovalExportBuildingHash.Contains(exportBuilding) is not true))
                    {
                        var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingExportRulesBuildingRowUI>();
                        rowUI.onClick += SubInfo_onClick;
                        rowUI.Init(this, exportBuilding);
                        rowUI.Activate(exportBuildingsRowHolder);

                        if (currentlySelectedBuilding == exportBuilding)
                        {
                            rowUI.SetSelected(true);
                            currentlySelectedExportRowUI = rowUI;
                        }

                        exportBuildingsRuleRows.Add(rowUI);
                    }
                }
            }
        }

        // Keeps the add button after the rows in the holder's layout order.
        addExportBuildingsRuleBtn.transform.SetAsLastSibling();

        CustomRefresh();
        RefreshImportExportRoute();
    }

    /// <summary>
    /// The export and import overloads share one name; both route into
    /// ChangeSelectedExportImportBuilding.
    /// </summary>
    private void SubInfo_onClick(EntityBuildingExportRulesBuildingRowUI rowUI)
    {
        ChangeSelectedExportImportBuilding(rowUI);
    }

    private void SubInfo_onClick(EntityBuildingImportRulesBuildingRowUI rowUI)
    {
        ChangeSelectedExportImportBuilding(rowUI);
    }

    /// <summary>
    /// Public so a row can call it. The removal is recorded as a user command for the building's
    /// owner; this method draws nothing itself, and the list changes through the export rules
    /// event.
    /// </summary>
    public void OnRemoveBuildingExportRule(Building targetBuilding)
    {
        Game.instance.RecordUserCommand(new RemoveBuildingExportRuleUserCommand(building, targetBuilding), building.ownerData.owner);
    }

    private void OnAddBuildingImportRule()
    {
        // Temporary storage is named when present, otherwise production. DrawImportBuildingRules
        // reads the same storage in the same order.
        GameUI.instance.entityInfoPanel2UI.OpenSelectImportBuildingSidePanel(building, building.temporaryStorageData is not null ? EntityStorageData.StorageType.Temporary : EntityStorageData.StorageType.Production);
    }

    /// <summary>
    /// Returns each import row to the pool from the last index down, empties the list and drops the
    /// selection that pointed at those rows.
    /// </summary>
    private void ClearImportBuildingRules()
    {
        int count = importBuildingsRuleRows.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(importBuildingsRuleRows[count]);
        }
        importBuildingsRuleRows.Clear();

        currentlySelectedImportRowUI = null;
    }

    /// <summary>
    /// Selected row in the production or temporary import list, or null. RefreshImportExportRoute
    /// checks it after the export selection.
    /// </summary>
    EntityBuildingImportRulesBuildingRowUI currentlySelectedImportRowUI;
    /// <summary>
    /// Mirrors DrawExportBuildingRules for import partners: confirmed partners minus prepared
    /// removals, plus prepared additions that are neither confirmed nor being removed. Selection is
    /// saved, restored or replaced by the event's building in the same way.
    /// </summary>
    private void DrawImportBuildingRules(Building newBuilding = null)
    {
        Building currentlySelectedBuilding = null;
        if (currentlySelectedImportRowUI != null)
        {
            currentlySelectedImportRowUI.SetSelected(false);
            currentlySelectedBuilding = currentlySelectedImportRowUI.building;
        }

        if (newBuilding is not null)
        {
            if (currentlySelectedExportRowUI != null)
            {
                currentlySelectedExportRowUI.SetSelected(false);
            }

            if (currentlySelectedConstructionImportRowUI != null)
            {
                currentlySelectedConstructionImportRowUI.SetSelected(false);
            }

            currentlySelectedExportRowUI = null;
            currentlySelectedConstructionImportRowUI = null;

            currentlySelectedBuilding = newBuilding;
        }

        ClearImportBuildingRules();

        BuildingStorageData tempStorageData = null;
        // Temporary storage takes precedence over incoming storage, so a building with both lists
        // the temporary partners.
        if (building.temporaryStorageData is not null)
        {
            tempStorageData = building.temporaryStorageData;
        }
        else if (building.incomingStorageData is not null)
        {
            tempStorageData = building.incomingStorageData;
        }

        if (tempStorageData is not null)
        {
            //existing rules
            if (tempStorageData.importBuildingHash is not null)
            {
                foreach (var importBuilding in tempStorageData.importBuildingHash)
                {
                    //ensures it is not in preparedRemovals, even if it is in existing too
                    if (tempStorageData.mpPreparedRemovalImportBuildingHash is null ||
                        tempStorageData.mpPreparedRemovalImportBuildingHash.Contains(importBuilding) is not true)
                    {
                        var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingImportRulesBuildingRowUI>();
                        rowUI.onClick += SubInfo_onClick;
                        // The storage type is passed to the row so a removal request names the
                        // right storage.
                        rowUI.Init(this, importBuilding, tempStorageData.type);
                        rowUI.Activate(importBuildingsRowHolder);

                        if (currentlySelectedBuilding == importBuilding)
                        {
                            rowUI.SetSelected(true);
                            currentlySelectedImportRowUI = rowUI;
                        }

                        importBuildingsRuleRows.Add(rowUI);
                    }
                }
            }

            //newly prepared rules
            if (tempStorageData.mpPreparedAdditionImportBuildingHash is not null)
            {
                // Pending additions already confirmed or marked for removal are skipped, so each
                // partner gets at most one row.
                foreach (var importBuilding in tempStorageData.mpPreparedAdditionImportBuildingHash)
                {
                    //ensures it is not in the existing rules and 
                    //does not exist in prepared removals already  (we dont want to add to the removals or that will double up)
                    if ((tempStorageData.importBuildingHash is null || tempStorageData.importBuildingHash.Contains(importBuilding) is not true) &&
                        (tempStorageData.mpPreparedRemovalImportBuildingHash is null || tempStorageData.mpPreparedRemovalImportBuildingHash.Contains(importBuilding) is not true))
                    {
                        var rowUI = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingImportRulesBuildingRowUI>();
                        rowUI.onClick += SubInfo_onClick;
                        rowUI.Init(this, importBuilding, tempStorageData.type);
                        rowUI.Activate(importBuildingsRowHolder);

                        if (currentlySelectedBuilding == importBuilding)
                        {
                            rowUI.SetSelected(true);
                            currentlySelectedImportRowUI = rowUI;
                        }

                        importBuildingsRuleRows.Add(rowUI);
                    }
                }
            }
        }

        addImportBuildingsRuleBtn.transform.SetAsLastSibling();

        CustomRefresh();
        RefreshImportExportRoute();
    }

    /// <summary>
    /// Public so a row can call it. The storage type from the row picks which import set the
    /// recorded command edits.
    /// </summary>
    public void OnRemoveBuildingImportRule(Building targetBuilding, EntityStorageData.StorageType storageType)
    {
        Game.instance.RecordUserCommand(new RemoveBuildingImportRuleUserCommand(building, targetBuilding, storageType), building.ownerData.owner);
    }

    /// <summary>
    /// Id of the overlay currently drawn, or -1 before any has been drawn. It lets the next refresh
    /// and Close remove the old route.
    /// </summary>
    int routeOverlayId = -1;
    /// <summary>
    /// Removes the previous route, then draws at most one new route for the selected partner.
    /// Export takes priority over import, and import over construction import. With no selection
    /// only the removal happens, and routeOverlayId keeps the old value.
    /// </summary>
    void RefreshImportExportRoute()
    {
        GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayId);

        // Passed by reference to the pathfinder; its result is not read here.
        int transitCounter = 0;
        var layerList = ReusableData.GetLayerList();
        var directionsItemList = ReusableData.GetFloorTileLayerDirectionsItemList();

        if (currentlySelectedExportRowUI != null)
        {
            // Export route runs from this building to the partner across all items and is drawn in
            // the so-far style.
            var transportConnections = RoutePathfinder.FindTransportRouteToBuilding(null, null, building, currentlySelectedExportRowUI.building, ref transitCounter, ItemID._ALL_ITEMS, ItemDemandBase.SourceType.None, false);
            layerList.Clear();
            FloorTileLayer.ConvertTransportConnectionsToLayers(transportConnections,
                                                                       currentlySelectedExportRowUI.building,
                                                                       null,
                                                                       layerList);
            directionsItemList.Clear();
            FloorTileLayer.ConvertListToDirections(layerList, directionsItemList);
            routeOverlayId = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(RouteOverlayRender.Type.ITEM_ROUTE_SO_FAR, directionsItemList, 1);
        }
        else if (currentlySelectedImportRowUI != null)
        {
            // Import route runs the other way, from the partner into this building, and is drawn
            // in the to-go style.
            var transportConnections = RoutePathfinder.FindTransportRouteToBuilding(null, null, currentlySelectedImportRowUI.building, building, ref transitCounter, ItemID._ALL_ITEMS, ItemDemandBase.SourceType.None, false);
            layerList.Clear();
            FloorTileLayer.ConvertTransportConnectionsToLayers(transportConnections,
                                                                       building,
                                                                       null,
                                                                       layerList);
            directionsItemList.Clear();
            FloorTileLayer.ConvertListToDirections(layerList, directionsItemList);
            routeOverlayId = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(RouteOverlayRender.Type.ITEM_ROUTE_TO_GO, directionsItemList, 1);
        }
        else if (currentlySelectedConstructionImportRowUI != null)
        {
            // Construction imports reuse the import route direction and style.
            var transportConnections = RoutePathfinder.FindTransportRouteToBuilding(null, null, currentlySelectedConstructionImportRowUI.building, building, ref transitCounter, ItemID._ALL_ITEMS, ItemDemandBase.SourceType.None, false);
            layerList.Clear();
            FloorTileLayer.ConvertTransportConnectionsToLayers(transportConnections,
                                                                       building,
                                                                       null,
                                                                       layerList);
            directionsItemList.Clear();
            FloorTileLayer.ConvertListToDirections(layerList, directionsItemList);
            routeOverlayId = GameRender.instance.floorRender.routeOverlayRenderManager.DrawOverlay(RouteOverlayRender.Type.ITEM_ROUTE_TO_GO, directionsItemList, 1);
        }

        // Both borrowed lists go back to ReusableData on every path, including when nothing was
        // drawn.
        ReusableData.Release(layerList);
        ReusableData.Release(directionsItemList);
    }

    /// <summary>
    /// Returns every pooled item icon from the last index down. CustomRefresh calls it first, so
    /// the grids are always rebuilt from empty.
    /// </summary>
    private void ClearUp()
    {
        int count = itemStorageIcons.Count;
        while (count-- > 0)
        {
            ResourceSingleton<AssetPoolManager>.Instance.ResetItem(itemStorageIcons[count]);
        }
        itemStorageIcons.Clear();
    }

    /// <summary>
    /// The base refresh hook draws nothing here. Redraws run through CustomRefresh, which the
    /// storage events and the Draw methods call.
    /// </summary>
    public override void Refresh()
    {
    }

    /// <summary>
    /// Rebuilds the capacity bar and every item grid from current storage data, then refreshes the
    /// rule rows. All icons are returned to the pool first, and one borrowed list is cleared and
    /// refilled for each section in turn.
    /// </summary>
    private void CustomRefresh()
    {
        if (building.temporaryStorageData != null)
        {
            // Example: 30 stored with capacity 120 shows "30/120", and with a bar width of 200 the
            // bar becomes 0.25 * 200 = 50 wide.
            var storedQuantity = building.temporaryStorageData.GetStoredItemCount();
            capacityLbl.text = storedQuantity + "/" + building.temporaryStorageData.capacity;
            var sizeDelta = capacityBar.rectTransform.sizeDelta;
            sizeDelta.x = ((float)storedQuantity / building.temporaryStorageData.capacity) * barWidth;
            capacityBar.rectTransform.sizeDelta = sizeDelta;
        }

        ClearUp();
        // This local list hides the items field for the rest of the method, and
        // ReusableData.Release gives it back at the end.
        var items = ReusableData.GetItemStackList();

        // Same condition as in Init; the group is toggled here as well so it follows construction
        // state between redraws.
        if (building.IsUnderConstruction() && building.constructionIncomingStorageData is not null)
        {
            constructionIncomingStorageGrp.SetActive(true);

            building.constructionIncomingStorageData.GetStoredItemStacks(items);
            int quantity = 0;
            if (items.Count > 0)
            {
                for (int i = 0, iC = items.Count; i < iC; i++)
                {
                    ItemStack itemStack = items[i];
                    var itemStatUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                    itemStatUI.Init(itemStack, ItemStorageUI.Context.Incoming);
                    itemStatUI.Activate(constructionIncomingItemGridTfm);
                    itemStorageIcons.Add(itemStatUI);

                    // The header shows the sum of stack quantities. Stacks of 5 and 12 give 17.
                    quantity += itemStack.quantity;
                }

                constructionIncomingEmptyGrp.SetActive(false);
            }
            else
            {
                constructionIncomingEmptyGrp.SetActive(true);
                constructionIncomingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageConstructionIncomingEmpty");
            }
            constructionIncomingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageConstructionIncomingHeader").FormatString(quantity);
        }
        else
        {
            constructionIncomingStorageGrp.SetActive(false);
        }

        var incomingStorageIsAllowed = false;

        items.Clear();

        // Incoming production storage is listed only when the building consumes for production,
        // research, boat construction or road and bridge construction.
        if (building.incomingStorageData is not null)
        {
            if (building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Production) ||
                building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Research) ||
                building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Boat_Construction) ||//for shipyards
                building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Road_Bridge_Construction))//for roadworks
            {
                incomingStorageIsAllowed = true;
                building.incomingStorageData.GetStoredItemStacks(items);
            }
        }

        // Fallback sources, in order: transport incoming storage, then the incoming storage of
        // trade or allied trade buildings. The first match fills the list and stops the chain.
        if (!incomingStorageIsAllowed)
        {
            if (building.transportIncomingStorageData is not null)
            {
                incomingStorageIsAllowed = true;
                building.transportIncomingStorageData.GetStoredItemStacks(items);
            }
            else if (building.typeId.IsTradeBuilding())
            {
                incomingStorageIsAllowed = true;
                building.incomingStorageData.GetStoredItemStacks(items);
            }
            else if (building.typeId.IsAlliedTradeBuilding())
            {
                incomingStorageIsAllowed = true;
                building.incomingStorageData.GetStoredItemStacks(items);
            }
        }



        if (incomingStorageIsAllowed)
        {
            incomingStorageGrp.SetActive(true);
            int quantity = 0;
            bool hasItems = items.Count > 0;
            // The empty-state group and the grid are toggled oppositely, so exactly one of them
            // shows.
            incomingEmptyGrp.SetActive(!hasItems);
            incomingItemGridTfm.gameObject.SetActive(hasItems);
            if (hasItems)
            {
                bool showRows = true;
                // Icon context, first match wins: residence, then storage building, then harbour
                // with expedition storage, otherwise production.
                ItemStorageUI.Context context = ItemStorageUI.Context.IncomingProduction;
                if (building.IsResidence())
                {
                    context = ItemStorageUI.Context.IncomingResident;
                }
                else if (building.IsStorageBuilding())
                {
                    context = ItemStorageUI.Context.IncomingStorage;
                }
                else if (building.harbourExpeditionStorageData is not null)
                {
                    context = ItemStorageUI.Context.IncomingExpedition;
                }

                if (showRows)
                {
                    for (int i = 0, iC = items.Count; i < iC; i++)
                    {
                        ItemStack itemStack = items[i];
                        var itemStatUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                        itemStatUI.Init(itemStack, context);
                        itemStatUI.Activate(incomingItemGridTfm);
                        itemStorageIcons.Add(itemStatUI);

                        quantity += itemStack.quantity;
                    }
                }
            }
            else
            {
                // The empty-state text follows building kind: storage, transport, trade, allied
                // trade, expedition, otherwise production.
                if (building.IsStorageBuilding())
                {
                    incomingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageProductionEmpty");
                }
                else if (building.IsTransportBuilding())
                {
                    incomingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageTransportIncomingEmpty");
                }
                else if (building.typeId.IsTradeBuilding())
                {
                    incomingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageForSaleEmpty");
                }
                else if (building.typeId.IsAlliedTradeBuilding())
                {
                    incomingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageForContributionEmpty");
                }
                else if (building.harbourExpeditionStorageData is not null)
                {
                    incomingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageExpeditionEmpty");
                }
                else
                {
                    incomingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageProductionEmpty");
                }
            }

            // The header uses the same order of building kinds as the empty-state text above,
            // formatted with the summed quantity.
            if (building.IsStorageBuilding())
            {
                incomingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageHeader").FormatString(quantity);
            }
            else if (building.IsTransportBuilding())
            {
                incomingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageIncomingHeader").FormatString(quantity);
            }
            else if (building.typeId.IsTradeBuilding())
            {
                incomingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageForSaleHeader").FormatString(quantity);
            }
            else if (building.typeId.IsAlliedTradeBuilding())
            {
                incomingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageForContributionHeader").FormatString(quantity);
            }
            else if (building.harbourExpeditionStorageData is not null)
            {
                incomingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageExpeditionHeader").FormatString(quantity);
            }
            else
            {
                incomingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageProductionHeader").FormatString(quantity);
            }

        }
        else
        {
            incomingStorageGrp.SetActive(false);
        }

        items.Clear();

        // Outgoing storage is preferred here, then temporary, then transport outgoing. The first
        // that exists supplies both the outgoing grid and the force export toggle.
        BuildingStorageData tempStorageData = null;
        if (building.outgoingStorageData is not null)//for industries and residences
        {
            tempStorageData = building.outgoingStorageData;
        }
        else if (building.temporaryStorageData is not null)//for storages
        {
            tempStorageData = building.temporaryStorageData;
        }
        else if (building.transportOutgoingStorageData is not null)//for trucks
        {
            tempStorageData = building.transportOutgoingStorageData;
        }

        if (tempStorageData is not null)
        {
            outgoingStorageGrp.SetActive(true);
            tempStorageData.GetStoredItemStacks(items);

            // The toggle is set before icons are drawn so it matches the storage that this section
            // shows.
            RefreshForceExportToggle(tempStorageData);

            int quantity = 0;
            bool hasItems = items.Count > 0;
            outgoingEmptyGrp.SetActive(!hasItems);
            outgoingItemGridTfm.gameObject.SetActive(hasItems);
            if (hasItems)
            {
                for (int i = 0, iC = items.Count; i < iC; i++)
                {
                    ItemStack itemStack = items[i];
                    var itemStatUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                    itemStatUI.Init(itemStack, ItemStorageUI.Context.Outgoing);
                    itemStatUI.Activate(outgoingItemGridTfm);
                    itemStorageIcons.Add(itemStatUI);

                    quantity += itemStack.quantity;
                }
            }
            else
            {
                // Only transport buildings get their own empty-state text; every other kind shares
                // the generic one.
                if (building.IsTransportBuilding())
                {
                    outgoingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageTransportOutgoingEmpty");
                }
                else
                {
                    outgoingEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageOutgoingEmpty");
                }
            }

            // Header wording by building kind: storage, transport, purchased for trade, withdrawn
            // for allied trade, otherwise outgoing.
            if (building.IsStorageBuilding())
            {
                outgoingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageHeader").FormatString(quantity);
            }
            else if (building.IsTransportBuilding())
            {
                outgoingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageOutgoingHeader").FormatString(quantity);
            }
            else if (building.typeId.IsTradeBuilding())
            {
                outgoingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStoragePurchasedHeader").FormatString(quantity);
            }
            else if (building.typeId.IsAlliedTradeBuilding())
            {
                outgoingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageWithdrawnHeader").FormatString(quantity);
            }
            else
            {
                outgoingStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageOutgoingHeader").FormatString(quantity);
            }
        }
        else
        {
            outgoingStorageGrp.SetActive(false);
        }

        // The en-route group is on except during deconstruction. It is decided before the list is
        // filled, so an empty list still shows the group with its empty state.
        destinedStorageGrp.SetActive(true);
        if (building.IsUnderDeconstruction())
        {
            destinedStorageGrp.SetActive(false);
        }

        items.Clear();

        // For the HQ this group shows the special storage's stored stacks under an unloading
        // header instead of en-route stacks.
        if (building.typeId == BuildingType.HQ)
        {
            (building as Headquarters).specialStorageData.GetStoredItemStacks(items);
            int quantity = 0;
            bool hasItems = items.Count > 0;
            destinedEmptyGrp.SetActive(!hasItems);
            destinedItemGridTfm.gameObject.SetActive(hasItems);
            if (hasItems)
            {
                for (int i = 0, iC = items.Count; i < iC; i++)
                {
                    ItemStack itemStack = items[i];
                    var itemStatUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                    itemStatUI.Init(itemStack, ItemStorageUI.Context.Destined);
                    itemStatUI.Activate(destinedItemGridTfm);
                    itemStorageIcons.Add(itemStatUI);

                    quantity += itemStack.quantity;
                }
            }

            destinedStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageUnloadingHeader").FormatString(quantity);
        }
        else
        {
            // Destined stacks from several storages are appended into one list. Incoming or
            // temporary storage contributes, not both, and construction and expedition storage add
            // to it. Stacks of the same item from different storages stay as separate icons.
            if (building.incomingStorageData is not null)
            {
                building.incomingStorageData.GetDestinedItemStacks(items);
            }
            else if (building.temporaryStorageData is not null)
            {
                building.temporaryStorageData.GetDestinedItemStacks(items);
            }

            if (building.constructionIncomingStorageData is not null)
            {
                building.constructionIncomingStorageData.GetDestinedItemStacks(items);
            }

            if (building.harbourExpeditionStorageData is not null)
            {
                building.harbourExpeditionStorageData.GetDestinedItemStacks(items);
            }

            int quantity = 0;
            bool hasItems = items.Count > 0;
            destinedEmptyGrp.SetActive(!hasItems);
            destinedItemGridTfm.gameObject.SetActive(hasItems);
            // Shown only when the list has items and the building has an import rule.
            emptyEnRouteImportRulesGrp.SetActive(hasItems && building.HasImportRule());
            if (hasItems)
            {
                for (int i = 0, iC = items.Count; i < iC; i++)
                {
                    ItemStack itemStack = items[i];
                    var itemStatUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                    itemStatUI.Init(itemStack, ItemStorageUI.Context.Destined);
                    itemStatUI.Activate(destinedItemGridTfm);
                    itemStorageIcons.Add(itemStatUI);

                    quantity += itemStack.quantity;
                }
            }
            else
            {
                destinedEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageDestinedEmpty");
            }

            destinedStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageDestinedHeader").FormatString(quantity);
        }

        //expedition incomingstorage
        if (building.harbourExpeditionStorageData is not null)
        {
            // Expedition storage of a harbour gets its own grid of stored stacks. The list is
            // cleared first because it still holds the en-route stacks.
            expeditionStorageGrp.SetActive(true);
            items.Clear();
            building.harbourExpeditionStorageData.GetStoredItemStacks(items);
            int quantity = 0;
            bool hasItems = items.Count > 0;
            expeditionEmptyGrp.SetActive(!hasItems);
            expeditionItemGridTfm.gameObject.SetActive(hasItems);
            if (hasItems)
            {
                bool showRows = true;
                ItemStorageUI.Context context = ItemStorageUI.Context.IncomingExpedition;

                if (showRows)
                {
                    for (int i = 0, iC = items.Count; i < iC; i++)
                    {
                        ItemStack itemStack = items[i];
                        var itemStatUI = ResourceSingleton<AssetPoolManager>.Instance.Get<ItemStorageUI>();
                        itemStatUI.Init(itemStack, context);
                        itemStatUI.Activate(expeditionItemGridTfm);
                        itemStorageIcons.Add(itemStatUI);

                        quantity += itemStack.quantity;
                    }
                }
            }
            else
            {
                expeditionEmptyLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageExpeditionEmpty");
            }

            expeditionStorageLbl.text = LocalizationManager.GetTranslation("EntityInfoBuildingStorageExpeditionHeader").FormatString(quantity);
        }
        else
        {
            expeditionStorageGrp.SetActive(false);
        }

        // Runs last so each rule row updates against the storage state drawn above.
        for (int i = 0; i < ruleRows.Count; i++)
            ruleRows[i].Refresh();

        ReusableData.Release(items);
    }

    bool isSettingForceExport = false;
    /// <summary>
    /// The flag is raised around the assignment so that OnForceExportChanged ignores a change made
    /// from code and records no command for it.
    /// </summary>
    private void RefreshForceExportToggle(BuildingStorageData tempStorageData)
    {
        isSettingForceExport = true;
        forceExportTgl.isOn = tempStorageData.isForceExport;
        isSettingForceExport = false;
    }

    /// <summary>
    /// Deselects and clears all three selection fields, so the Change methods below leave exactly
    /// one row selected.
    /// </summary>
    void ResetSelectedExportImportBuilding()
    {
        if (currentlySelectedExportRowUI != null)
        {
            currentlySelectedExportRowUI.SetSelected(false);
        }
        if (currentlySelectedImportRowUI != null)
        {
            currentlySelectedImportRowUI.SetSelected(false);
        }
        if (currentlySelectedConstructionImportRowUI != null)
        {
            currentlySelectedConstructionImportRowUI.SetSelected(false);
        }

        currentlySelectedExportRowUI = null;
        currentlySelectedImportRowUI = null;
        currentlySelectedConstructionImportRowUI = null;
    }

    /// <summary>
    /// Clears every selection, marks the clicked export row, then redraws the route, which now runs
    /// from this building to that partner.
    /// </summary>
    void ChangeSelectedExportImportBuilding(EntityBuildingExportRulesBuildingRowUI newlySelectedRowUI)
    {
        ResetSelectedExportImportBuilding();

        currentlySelectedExportRowUI = newlySelectedRowUI;
        currentlySelectedExportRowUI.SetSelected(true);

        RefreshImportExportRoute();
    }

    /// <summary>
    /// Same as the export overload but for an import row; the route runs from the partner to this
    /// building.
    /// </summary>
    void ChangeSelectedExportImportBuilding(EntityBuildingImportRulesBuildingRowUI newlySelectedRowUI)
    {
        ResetSelectedExportImportBuilding();

        currentlySelectedImportRowUI = newlySelectedRowUI;
        currentlySelectedImportRowUI.SetSelected(true);

        RefreshImportExportRoute();
    }

    /// <summary>
    /// Construction selection is stored separately so the route refresh finds it after the export
    /// and import checks.
    /// </summary>
    void ChangeSelectedConstructionImportBuilding(EntityBuildingImportRulesBuildingRowUI newlySelectedRowUI)
    {
        ResetSelectedExportImportBuilding();

        currentlySelectedConstructionImportRowUI = newlySelectedRowUI;
        currentlySelectedConstructionImportRowUI.SetSelected(true);

        RefreshImportExportRoute();
    }

    private void OnCreateResources()
    {
        // Opens the resource creation panel on the temporary storage. Init offers this button only
        // when that storage exists.
        GameUI.instance.entityInfoPanel2UI.OpenResourceCreationSidePanel(building.temporaryStorageData);
    }

    /// <summary>
    /// Returns pooled icons and all rule rows, removes the route overlay and empties the rule
    /// buffer before base.Close runs. Setting building to null last turns RemoveListeners into a
    /// no-op afterwards.
    /// </summary>
    public override void Close()
    {
        ClearUp();
        ClearRules();
        GameRender.instance.floorRender.routeOverlayRenderManager.ClearById(routeOverlayId);
        ClearConstructionImportBuildingRules();
        ClearImportBuildingRules();
        ClearExportBuildingRules();
        tempStorageRules.Clear();

        base.Close();

        building = null;
    }
    #region Form Details

    #region Active Buttons (Called From UI Buttons)
    /// <summary>
    /// Public entry points for UI buttons. Each forwards to its private handler.
    /// </summary>
    public void ClickAddRule()
    {
        OnAddRule();
    }

    //Construction Import
    public void ClickAddBuildingConstructionImportRule()
    {
        OnAddBuildingConstructionImportRule();
    }

    //Export
    public void ClickAddBuildingExportRule()
    {
        OnAddBuildingExportRule();
    }

    //Import
    public void ClickAddBuildingImportRule()
    {
        OnAddBuildingImportRule();
    }

    public void OnForceExportChanged(bool isOn)
    {
        // Skips changes raised while RefreshForceExportToggle is setting the toggle from storage
        // data.
        if (isSettingForceExport)
            return;

        // The storage type follows the outgoing section's precedence: outgoing storage when
        // present, otherwise temporary. The command is recorded for the local player.
        Game.instance.RecordUserCommand(new ChangeBuildingStorageForceExportUserCommand(building.uid, building.outgoingStorageData is not null ? EntityStorageData.StorageType.Outgoing : EntityStorageData.StorageType.Temporary, isOn), Player.me);
    }

    public void ClickCreateResources()
    {
        OnCreateResources();
    }

    public void ClickClearAllResources()
    {
        // Holding the skip-warning hotkey clears at once. Otherwise a confirmation alert names the
        // building and that hotkey, and clears only from its callback.
        if (Input.GetKey(HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning]))
        {
            DoClearAllResources();
        }
        else
        {
            GameUI.instance.alertPanelUI.Init(LocalizationManager.GetTranslation("ClearAllResourcesConfirm").FormatString(building.GetName(), HotKeys.hotkeyDict[HotKeyID.RemoveSkipWarning].ToName()),
                () =>
                {
                    DoClearAllResources();
                });
        }
    }

    private void DoClearAllResources()
    {
        // The clear is recorded as a user command for the local player by building uid; the item
        // grids update through the storage events.
        Game.instance.RecordUserCommand(new ClearStorageYardsResourcesUserCommand(building.uid), Player.me);
    }

    #endregion
    #endregion
}
