/*
 * Shows a military building's hit points, armour, collapse state and the enemy buildings in its
 * range, and draws firing arcs from it to each of those targets. Init stores the building and
 * fills every part once. After that, events from the building's military data and the
 * "meResearchedTech" game event refresh only the parts they affect. Range changes rebuild both the
 * arcs and the per-player rows, which are taken from the shared asset pool. Close returns the rows
 * to the pool, hides the arcs and drops the building reference.
 */
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class EntityBuildingMilitaryUI : EntitySubInfoUI
{
	[Header("Attack Graph")]
	public EntityBuildingMilitarySubPanelAttackUI subPanelAttackUI;
	[Header("Repair Graph")]
	public EntityBuildingMilitarySubPanelRepairUI subPanelRepairUI;
	[Header("Collapsing")]
	public GameObject collapsingGrp;
	[Header("Hit Points")]
	public TextMeshProUGUI titleLbl;
	public Image remainingBar;
	public TextMeshProUGUI remainingLbl;
	[Header("Armour")]
	public TextMeshProUGUI armourStatusLbl;
	[Header("Attack")]
	public Transform enemyPlayerBuildingsListRowHolder;
	
	public Building building { get; private set; }
	private List<EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI> enemyPlayerBuildingsListRows = new List<EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI> ();
	/// <summary>
	/// Set in Init from the parent's width. A parent 300 wide gives 290, which is the full-health
	/// bar length.
	/// </summary>
	private float maxBarWidth = 290f;
	public float subBarWidth = 290f;

	public void Init(Building building)
	{
		// Assigned first because every later call in Init reads this building.
		this.building = building;
		// The bar is sized against its parent rather than a fixed width, leaving 10 units of the
		// parent uncovered at full health.
		maxBarWidth = (remainingBar.rectTransform.parent as RectTransform).sizeDelta.x - 10f;
		subPanelAttackUI.Init (building);
		subPanelRepairUI.Init (building);
		RefreshParabolaTargets ();
		DrawRangeBuildings ();
		RefreshArmour ();
		Open ();
	}
	
	protected override void AddListeners()
	{
		building.militaryData.onHitPointsChanged += MilitaryData_onHitPointsChanged;
		building.militaryData.onFiringStateChanged += MilitaryData_onFiringStateChanged;
		building.militaryData.onBuildingsInRangeChanged += MilitaryData_onBuildingsInRangeChanged;
		building.militaryData.onPriorityBuildingChanged += MilitaryData_onPriorityBuildingChanged;
		building.militaryData.onBurningCancelled += MilitaryData_onBurningCancelled;
		building.militaryData.onBurningRestarted += MilitaryData_onBurningRestarted;
		GameEventAggregator.Listen (this, "meResearchedTech", Owner_onResearchedTech);
	}

	protected override void RemoveListeners()
	{
		if (building != null)
		{
			// Sends the range-indicator event with a value of 0 before unhooking, while the
			// building reference is still valid.
			building.AddEvent(EntityEvent.Type.MilitaryToggleRangeIndicator, 0);
			building.militaryData.onHitPointsChanged -= MilitaryData_onHitPointsChanged;
			building.militaryData.onFiringStateChanged -= MilitaryData_onFiringStateChanged;
			building.militaryData.onBuildingsInRangeChanged -= MilitaryData_onBuildingsInRangeChanged;
			building.militaryData.onPriorityBuildingChanged -= MilitaryData_onPriorityBuildingChanged;
			building.militaryData.onBurningCancelled -= MilitaryData_onBurningCancelled;
			building.militaryData.onBurningRestarted -= MilitaryData_onBurningRestarted;
		}

		GameEventAggregator.StopListening (this, "meResearchedTech");
	}
	
	private void MilitaryData_onHitPointsChanged(bool isDestroyed)
	{
		Refresh();
	}

	private void MilitaryData_onFiringStateChanged(bool isFiring)
	{
		Refresh();
	}

	/// <summary>
	/// Range changes affect the target list, the arcs and the per-player rows, so all three are
	/// rebuilt. A plain Refresh would only update the existing rows.
	/// </summary>
	private void MilitaryData_onBuildingsInRangeChanged()
	{
		subPanelAttackUI.RefreshMilitaryTargets();
		RefreshParabolaTargets ();
		DrawRangeBuildings ();
	}
	
	/// <summary>
	/// The priority target changes which arc is drawn as Target, so the arcs are redrawn as well as
	/// the labels.
	/// </summary>
	private void MilitaryData_onPriorityBuildingChanged()
	{
		Refresh();
		RefreshParabolaTargets ();
	}
	
	private void MilitaryData_onBurningCancelled()
	{
		Refresh();
	}
	
	private void MilitaryData_onBurningRestarted()
	{
		Refresh();
	}

	private void Owner_onResearchedTech()
	{
		RefreshArmour ();
	}

	private void RefreshParabolaTargets ()
	{
		// All arcs are hidden first, so a building that has left range loses its arc before the
		// remaining ones are recreated.
		ClearParabolaTargetMeshes ();
		
		int index = 0;
		foreach (Building targetBuilding in building.militaryData.allBuildingsInRange)
		{
			// Exactly one arc per pass can match the current target and get the Target style.
			// Every other building in range gets the Range style.
			bool isSelectedTarget = building.militaryData.GetCurrentTargetEnemyBuilding () == targetBuilding;
			// The loop counter is passed as the mesh slot, so the Nth building in range always
			// uses slot N. Each arc runs from this building's fire location to the target's fire
			// location.
			GameRender.instance.arcMeshManager.CreateParabolaMesh (isSelectedTarget ? ArcMeshManager.Type.Target : ArcMeshManager.Type.Range, index, building.militaryData.GetTargetFireLocation ().ToWorldVector3 (), targetBuilding.militaryData.GetTargetFireLocation ().ToWorldVector3 ());
			index++;
		}
	}
	
	private void ClearParabolaTargetMeshes ()
	{
		// The arc manager may be absent, for example during Close. In that case there is nothing
		// to hide.
		if (GameRender.instance.arcMeshManager != null)
		{
			GameRender.instance.arcMeshManager.HideAllParabolaMeshes ();
		}
	}
	
	public override void Refresh()
	{
		int currentHitPoints = building.militaryData.GetCurrentHitPoints();
		int totalHitPoints = building.militaryData.GetTotalHitPoints();

		// A burning building shows the collapsing group and hides the attack panel entirely.
		if (building.militaryData.IsBurning())
		{
			collapsingGrp.SetActive (true);
			titleLbl.text = LocalizationManager.GetTranslation("MilitaryUI_Collapsing");
			subPanelAttackUI.gameObject.SetActive (false);
		}
		else
		{
			collapsingGrp.SetActive (false);
			titleLbl.text = LocalizationManager.GetTranslation("MilitaryUI_HitPoints");
			// While the building is not burning, the attack panel is shown only when its capture
			// state is NONE.
			subPanelAttackUI.gameObject.SetActive (building.militaryData.captureState == BuildingMilitaryData.CaptureState.NONE); // Hide the attack UI block if it is occupied...
		}
		// Cast to float so the ratio isn't truncated. For example, 45 of 150 hit points gives 0.3
		// rather than 0.
		float remainingPercent = currentHitPoints / (float)totalHitPoints;
		remainingLbl.text = ReusableData.FormatString("{0}/{1}", currentHitPoints, totalHitPoints);
		Vector2 barSize = remainingBar.rectTransform.sizeDelta;
		// The bar scales linearly with the ratio. With maxBarWidth 290, 0.3 gives a width of 87.
		barSize.x = maxBarWidth * remainingPercent;
		remainingBar.rectTransform.sizeDelta = barSize;
		// Below 0.3 the bar uses the low colour, from 0.3 up to just under 1 the middle colour,
		// and only at full health the full colour. So 30/150 is low, 45/150 is middle and 150/150
		// is full.
		remainingBar.color = remainingPercent < 0.3f ? ResourceSingleton<GameColours>.Instance.LOW_SUPPLY : remainingPercent < 1f ? ResourceSingleton<GameColours>.Instance.NEED_SUPPLY : ResourceSingleton<GameColours>.Instance.FULL_SUPPLY;
		
		subPanelAttackUI.Refresh();
		subPanelRepairUI.Refresh();
		
		int rows = enemyPlayerBuildingsListRows.Count;
		// Walks the rows from last to first, calling Refresh on each existing row without
		// rebuilding it.
		while (rows-- > 0)
		{
			enemyPlayerBuildingsListRows[rows].Refresh();
		}
	}

	private void RefreshArmour ()
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder ("Damage reduction: ");
		// The reduction fraction is turned into a whole percent, so 0.15 becomes 15.
		int baseArmourPercent = Mathf.RoundToInt (building.militaryData.GetBaseArmourDamageReduction () * 100);
		// Only a positive base value gets a plus sign. Zero or a negative rounded value is shown
		// as 0%.
		if (baseArmourPercent > 0)
		{
			sb.AppendFormat (" +{0}%", baseArmourPercent);
		}
		else
		{
			sb.AppendFormat (" 0%");
		}
		int researchArmourPercent = Mathf.RoundToInt (building.ownerData.owner.GetBonusArmourDamageReductionMultiplier () * 100);
		// The research bonus is appended in coloured rich text only when it rounds to more than
		// zero. Otherwise it is left out.
		if (researchArmourPercent > 0)
		{
			sb.AppendFormat (" (<color=#ff75f4>+{0}%</color>)", researchArmourPercent);
		}
		armourStatusLbl.text = sb.ToString ();
	}
	
	private void ClearRows()
	{
		// Rows are given back to the pool before the local list is emptied, so this panel never
		// keeps a reference to a pooled row.
		ResourceSingleton<AssetPoolManager>.Instance.ResetItems<EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI>();
		enemyPlayerBuildingsListRows.Clear();
	}
	
	private void DrawRangeBuildings()
	{
		Debug.Log("DrawRangeBuildings() - building.militaryData.enemyBuildingsInRange:" + building.militaryData.allBuildingsInRange.PrintInlineList());
		ClearRows();
		// Buildings in range are grouped by their owner so that each player gets a single row
		// listing all of their buildings.
		Dictionary<Player, List<Building>> buildingsHash = new Dictionary<Player, List<Building>>();
		int numBuildingsInRange = building.militaryData.allBuildingsInRange.Count;
		HashSet<Player> uniquePlayers = new HashSet<Player>();
		for (int i = 0; i < numBuildingsInRange; i++)
		{
			Building rangeBuilding = building.militaryData.allBuildingsInRange[i];
			List<Building> rangePlayersList;
			if (!buildingsHash.TryGetValue(rangeBuilding.ownerData.owner, out rangePlayersList))
			{
				buildingsHash[rangeBuilding.ownerData.owner] = rangePlayersList = new List<Building>();
			}
			rangePlayersList.Add(rangeBuilding);
			uniquePlayers.Add(rangeBuilding.ownerData.owner);
		}
		List<Player> list = new List<Player>(uniquePlayers);
		// Players are ordered by ascending gameId. Owners with gameId 3, 1 and 3 in range order
		// give two rows, player 1 first and player 3 second.
		list.Sort((p1, p2) => { return p1.gameId.CompareTo(p2.gameId); } );
		// The counter is reused here as the number of distinct players, not the number of
		// buildings.
		numBuildingsInRange = list.Count;
		for (int i = 0; i < numBuildingsInRange; i++)
		{
			EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI row = ResourceSingleton<AssetPoolManager>.Instance.Get<EntityBuildingMilitaryDataEnemyPlayerBuildingsListUI>();
			row.Init(building, buildingsHash[list[i]], list[i]);
			row.Activate(enemyPlayerBuildingsListRowHolder, true);
			enemyPlayerBuildingsListRows.Add(row);
		}
	}
	
	public override void Close()
	{
		// Pooled rows and sub-panels are released before base.Close runs.
		ClearRows();
		subPanelAttackUI.Close();
		subPanelRepairUI.Close();
		ClearParabolaTargetMeshes();
		base.Close();
		// Cleared last. RemoveListeners checks for null, so it still works if it runs after this.
		building = null;
	}
}
