/*
 * Tracks a building's military state and drives it through three timed cycles: repair, attack, and
 * capture with burning. Idle utility units call OnIdleUtilityUnit, which reserves stored items and
 * sends the unit to fetch them. The assigned soldier or repairer calls OnIdleWorkerUnit, which
 * checks that a full batch has arrived and sends the unit to work. On arrival,
 * OnAttackUnitReachWork or OnRepairUnitReachWork consumes the items and starts timed processing,
 * and OnCompleteWorkerProcessing advances the state machine. RecalculateBuildingsInRange scans
 * nearby tiles for hostile military buildings, picks a target and subscribes to their destruction
 * and capture events. TakeHit can capture the building, after which it burns down unless repaired;
 * Serialise saves references as uids, which OnPostDeserialise resolves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BuildingMilitaryData : EntityDataComponent, IBuildingEntityDataComponent, ISerialisable
{
    /// <summary>
    /// Repair cycle: TryPrepareRepair moves IDLE to PREPARING, SendRepairUnitToWork sets PREPARED,
    /// OnRepairUnitReachWork sets PROCESSING, and OnCompleteRepair returns to IDLE.
    /// TrySupplyRepairItem can also drop PREPARING back to IDLE when no batch can be completed.
    /// </summary>
    public enum RepairState
    {
        UNDER_CONSTRUCTION = 0,
        IDLE = 1,
        PREPARING = 2, // Actively reaching for items check before switching to prepared
        PREPARED = 3,
        PROCESSING = 4,
    }

    /// <summary>
    /// Attack cycle: TryPrepareAttack sets PREPARING, SendAttackUnitToWork sets PREPARED, and
    /// OnAttackUnitReachWork sets LOADING. OnCompleteAttackLoading then sets PREPARING_FIRE,
    /// TryStartAttackFiring sets FIRING, and OnCompleteAttackFiring returns to IDLE once every shot
    /// of the volley is out.
    /// </summary>
    public enum AttackState
    {
        UNDER_CONSTRUCTION = 0,
        IDLE = 1,
        PREPARING = 2, // Actively reaching for items check before switching to prepared
        PREPARED = 3,
        LOADING = 4,
        LOADED = 5,
        FIRING = 6, // Entire multi fire duration will be considered as firing
        PREPARING_FIRE = 7
    }
    
    /// <summary>
    /// NONE is the normal held state. OnCaptured sets UNDER_REPAIR, OnCaptureFullyRepaired moves on
    /// to SOLDIER_EN_ROUTE, and OnSoldierOccupy returns to NONE. RecalculateBuildingsInRange
    /// ignores any building whose state is not NONE, so a building part-way through capture cannot
    /// be targeted.
    /// </summary>
    public enum CaptureState
    {
        NONE = 0,
        UNDER_REPAIR = 1,
        SOLDIER_EN_ROUTE = 2, // Soldier is reaching for building to validate and recapture
    }

    public BuildingMilitaryData.RepairState repairState;
    public BuildingMilitaryData.AttackState attackState;
    public BuildingMilitaryData.CaptureState captureState;
    public event Action<bool> onAttackEnabledChanged; 
    
    /// <summary>
    /// Restored from its uid after loading. While it is set, CheckAttackItemDemands counts one item
    /// fewer toward the stock target.
    /// </summary>
    public Item zzz_loadedAttackItem { get; private set; }

    public int currentHitPoints;

    /// <summary>
    /// Holds the per-player attack flags as decoded, keyed by player game id. OnPostDeserialise
    /// copies them into shouldAttackPlayerDict, but only for players that currently exist.
    /// </summary>
    private Dictionary<byte, bool> ppShouldAttackPlayerIdDict;
    /// <summary>
    /// Per-player attack switch. A player with no entry counts as not attacked in
    /// IsAttackingPlayer.
    /// </summary>
    private Dictionary<Player, bool> shouldAttackPlayerDict = new Dictionary<Player, bool>();
    public Building priorityBuildingToAttack;
    public Building currentFireTargetBuilding { get; private set; }
    
    /// <summary>
    /// The pp-prefixed uid fields hold references decoded by Deserialise until OnPostDeserialise
    /// resolves them. A value of -1 means there was no reference.
    /// </summary>
    private int ppLoadedAttackItemUId = -1;
    
    private int ppPriorityBuildingUId = -1;
    /// <summary>
    /// The projectile matching the current age's ammo item. GetCurrentDamage() uses it for
    /// displayed damage, while actual shots use currentFiringProjectileTypeId, which is taken from
    /// the items consumed during loading.
    /// </summary>
    private ProjectileID levelProjectileTypeId = ProjectileID._NONE;
    private ProjectileID currentFiringProjectileTypeId = ProjectileID._NONE;
    private int ppCurrentFireTargetBuildingUId;
    private FloorTileLayerRef ppTargetBuildingLayerRef;

    /// <summary>
    /// Land layer at the first target location, rotated with the building. It serves as this
    /// building's position in every range and distance check between military buildings.
    /// </summary>
    public FloorTileLayer coreLayer { get; private set; }

    public Building currentClosestEnemyBuilding;
    private int ppCurrentClosestEnemyBuildingUId = -1;
    /// <summary>
    /// Hostile military buildings within attack range, sorted nearest first. Each entry has this
    /// object's destroyed, captured and destruction-started handlers attached, so the list must
    /// only be changed together with those subscriptions.
    /// </summary>
    public List<Building> allBuildingsInRange = new List<Building>();
    private int[] ppOtherBuildingsInRangeUIds = new int[0];
    /// <summary>
    /// Buildings whose projectiles have hit this one; TakeHit adds to it.
    /// </summary>
    private HashSet<Building> attackBuildingsHash = new HashSet<Building>();
    private HashSet<int> ppAttackBuildingUIdsHash = new HashSet<int>();
    /// <summary>
    /// Scratch set used during one scan so that a building covering several tiles is evaluated only
    /// once.
    /// </summary>
    private HashSet<Building> checkedBuildingHash = new HashSet<Building>();
    /// <summary>
    /// Territory growth ramp from 0 to 1, advanced by OnOwnershipInitGrowth.
    /// </summary>
    public float ownershipGrowthFactor = 1.0f;
    
    private bool hasEnemyBuildingsInRange = false;
    private bool isAttackEnabled = true;
    private ItemID lastRepairItemTypeId = ItemID._NONE;
    public bool hasSoldierOccupied = false;
    public bool isTerritoryOccupationComplete = false;
    public Unit soldierUnit;
    private int ppSoldierUnitUId = -1;
    public Unit repairUnit;
    private int ppRepairUnitUId = -1;
    /// <summary>
    /// Bounded by AddInteractionLog to the most recent 40 entries.
    /// </summary>
    public Queue<BuildingMilitaryInteractionLogEntry> interactionLogs = new Queue<BuildingMilitaryInteractionLogEntry>();
    /// <summary>
    /// Shots left in the current volley. TryStartAttackFiring sets it from fireAmount and
    /// TryFireProjectile decrements it.
    /// </summary>
    private int numProjectilesToFire = 0;

    private bool hasShownAttackedNotification = false;
    private bool isRepairEnabled = true;

    /// <summary>
    /// Burn window in game ticks; -1 for both means not burning. While a window is set,
    /// GetCurrentHitPoints interpolates health down to zero across it.
    /// </summary>
    private int burnStartTick = -1;
    private int burnCompletionTick = -1;
    /// <summary>
    /// Hit points the repair now in progress will add when it completes. GetCurrentHitPoints adds a
    /// share of it proportional to the repairer's progress.
    /// </summary>
    private int currentRepairHitPoints;

    public event Action<bool> onRepairEnabledChanged; 
    public event Action onBuildingsInRangeChanged;
    public event Action onPriorityBuildingChanged;
    public event Action<bool> onHitPointsChanged;
    public event Action<bool> onFiringStateChanged;
    public event Action<bool> onLoadingStateChanged;
    public event Action<bool> onRepairStateChanged;
    public event Action onInteractionLogsChanged;
    public event Action onBurningCancelled;
    public event Action onBurningRestarted;

    public Building building { get; private set; }
    
    public BuildingMilitaryData()
    {
        this.typeId = TypeID.Building_Military;
    }
    
    /// <summary>
    /// Looked up on every call from the building's current age, so results change as soon as the
    /// age changes. Callers should not cache it across an upgrade.
    /// </summary>
    public BuildingMilitaryDataInfo GetInfo()
    {
        return building.GetInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(this.building.age, TypeID.Building_Military);
    }
    
    public BuildingMilitaryDataInfo GetUpgradeInfo()
    {
        Age nextAge = this.building.age.ToNextAge();
        return building.GetInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(nextAge, TypeID.Building_Military);
    }

    public BuildingMilitaryDataInfo GetPreviousAgeInfo()
    {
        Age previousAge = this.building.age.ToPreviousAge();
        return building.GetInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(previousAge, TypeID.Building_Military);
    }

    /// <summary>
    /// Initialises a newly placed building: full hit points, its projectile type if it can attack,
    /// its core layer, and the first periodic validation. It also tells each other player's AI
    /// about the placement.
    /// </summary>
    public override void OnCreation(Entity entity)
    {
        base.OnCreation(entity);
        this.building = entity as Building;

        this.currentHitPoints = GetInfo().hitPoints;
        if (GetInfo().canAttack)
        {
            levelProjectileTypeId = Game.instance.codex.GetProjectileByItemTypeId(GetInfo().attackItemRequirement.itemTypeId);
        }
        
        // The target location offset is rotated by the building's rotation and added to the base
        // coordinate. For example, offset (1,0) under a quarter turn lands beside the base on the
        // other axis.
        this.coreLayer = Game.instance.floorData.GetLandLayer(building.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(GetInfo().targetLocations[0].coord, building.occupierData.rotation));
        // Starts the recurring validation; ValidateState re-arms the same timestamp each time it
        // runs.
        this.building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_VALIDATE_MILITARY_STATE, 60f);

        List<Player> playerList = Game.instance.playerManager.GetOtherPlayers(this.building.ownerData.owner);
        for (int i = 0; i < playerList.Count; i++)
        {
            Player otherPlayer = playerList[i];
            if (otherPlayer.ai2 != null)
            {
                otherPlayer.ai2.OnEnemyWatchtowerPlace(this.building);
            }
        }
    }

    /// <summary>
    /// Rebuilds runtime references after a load. Saved uids are turned back into entities, and uids
    /// whose entity no longer exists leave the field null. Event subscriptions are not saved, so
    /// they are re-attached here.
    /// </summary>
    public override void OnPostDeserialise(Entity entity)
    {
        base.OnPostDeserialise(entity);

        this.building = entity as Building;

        // Capture only applies to attacking military buildings, so any other building is forced
        // back to NONE.
        if (!building.IsAttackingMilitaryBuilding())
        {
            this.captureState = CaptureState.NONE;
        }

        List<Player> otherPlayers = Game.instance.playerManager.GetOtherPlayers(this.building.ownerData.owner);
        for (int i = 0; i < otherPlayers.Count; i++)
        {
            if (this.ppShouldAttackPlayerIdDict.TryGetValue(otherPlayers[i].gameId, out bool shouldAttack))
            {
                this.shouldAttackPlayerDict[otherPlayers[i]] = shouldAttack;
            }
        }

        if (ppLoadedAttackItemUId > -1)
        {
            zzz_loadedAttackItem = Game.instance.GetEntityByUId<Item>(ppLoadedAttackItemUId);
        }
        
        if (ppCurrentClosestEnemyBuildingUId > -1)
        {
            currentClosestEnemyBuilding = Game.instance.GetEntityByUId<Building>(ppCurrentClosestEnemyBuildingUId);
        }

        if (ppCurrentFireTargetBuildingUId > -1)
        {
            currentFireTargetBuilding = Game.instance.GetEntityByUId<Building>(ppCurrentFireTargetBuildingUId);
        }
        
        if (ppPriorityBuildingUId > -1)
        {
            priorityBuildingToAttack = Game.instance.GetEntityByUId<Building>(ppPriorityBuildingUId);
        }

        if (ppSoldierUnitUId > -1)
        {
            soldierUnit = Game.instance.GetEntityByUId<Unit>(ppSoldierUnitUId);
        }

        if (ppRepairUnitUId > -1)
        {
            repairUnit = Game.instance.GetEntityByUId<Unit>(ppRepairUnitUId);
        }

        // Re-subscribing is needed so that a neighbour being destroyed or captured still triggers
        // RecalculateBuildingsInRange after a load.
        for (int i = 0; i < ppOtherBuildingsInRangeUIds.Length; i++)
        {
            int buildingUId = ppOtherBuildingsInRangeUIds[i];
            Building buildingInRange = Game.instance.GetEntityByUId<Building>(buildingUId);
            if (buildingInRange != null)
            {
                allBuildingsInRange.Add(buildingInRange);
                buildingInRange.onDestroyed += BuildingMilitaryData_onDestroyed;
                buildingInRange.onCaptured += BuildingMilitaryData_onCaptured;
                buildingInRange.onDestructionStarted += BuildingMilitaryData_onDestructionStarted;
            }
        }

        foreach (int uId in this.ppAttackBuildingUIdsHash)
        {
            Building attackBuilding = Game.instance.GetEntityByUId<Building>(uId);
            if (attackBuilding != null)
            {
                this.attackBuildingsHash.Add(attackBuilding);
            }
        }

        // Recomputed from the current age and capture state, which replaces the value Deserialise
        // read.
        currentRepairHitPoints = GetHitPointRepairAmount();
        this.coreLayer = Game.instance.floorData.GetLandLayer(building.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(GetInfo().targetLocations[0].coord, building.occupierData.rotation));
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        OnLose();        
    }

    /// <summary>
    /// Detaches from every building in range, in reverse order, and drops this building's attack
    /// and repair consumption stats.
    /// </summary>
    public override void OnLose()
    {
        base.OnLose();

        int count = this.allBuildingsInRange.Count;
        while (count-- > 0)
        {
            this.allBuildingsInRange[count].onDestroyed -= BuildingMilitaryData_onDestroyed;
            this.allBuildingsInRange[count].onCaptured -= BuildingMilitaryData_onCaptured;
            this.allBuildingsInRange[count].onDestructionStarted -= BuildingMilitaryData_onDestructionStarted;
        }
        
        this.allBuildingsInRange.Clear();

        this.RemoveAttackItemConsumptionRates();
        this.RemoveRepairItemConsumptionRates();
    }

    /// <summary>
    /// Non-attacking military buildings claim their territory as soon as construction ends.
    /// Attacking ones wait for a soldier, see OnSoldierOccupy. Both cycles then become IDLE so idle
    /// checks can start them.
    /// </summary>
    public void OnConstructionComplete()
    {
        if (!building.IsAttackingMilitaryBuilding())
        {
            this.isTerritoryOccupationComplete = true;
            this.building.ProcessLandOwnership(this.isTerritoryOccupationComplete);
        }

        this.attackState = AttackState.IDLE;
        this.repairState = RepairState.IDLE;
    }

    public void OnDestructionStart()
    {
    }

    public void OnDestructionComplete()
    {
    }

    /// <summary>
    /// Applies a new age: hit points reset to the new maximum and any attack in progress is
    /// cancelled. When the ammo or repair item types changed, outstanding demands, stored items and
    /// items already heading here for the old types are cleared so only the new requirements are
    /// supplied.
    /// </summary>
    public void OnCompleteUpgrade()
    {
        this.currentHitPoints = GetInfo().hitPoints;

        if (GetInfo().canAttack)
        {
            levelProjectileTypeId = Game.instance.codex.GetProjectileByItemTypeId(GetInfo().attackItemRequirement.itemTypeId);
        }

        CancelAttacking();
        
        ItemID attackItemTypeId = GetPreviousAgeInfo().attackItemRequirement.itemTypeId;
        ItemID newAttackItemTypeId = GetInfo().attackItemRequirement.itemTypeId;
        // Stored items of the old ammo type are destroyed. Items still on the way have their
        // destination cleared instead, so they are not delivered here.
        if (attackItemTypeId != newAttackItemTypeId)
        {
            RemoveAttackItemConsumptionRates();
            
            building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Military, building);

            // ReusableData.tempItems is a shared scratch list and must be cleared before each
            // fill. The loop walks from the end so entries can be handled while the list stays
            // stable.
            ReusableData.tempItems.Clear();
            this.building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
            int count = ReusableData.tempItems.Count;
            while (count-- > 0)
            {
                if (ReusableData.tempItems[count].typeId == attackItemTypeId)
                {
                    Game.instance.DestroyItem(this.building.ownerData.owner, ReusableData.tempItems[count]);
                }
            }

            ReusableData.tempItems.Clear();
            this.building.incomingStorageData.GetAllDestinedItems(ReusableData.tempItems);
            count = ReusableData.tempItems.Count;
            while (count-- > 0)
            {
                if (ReusableData.tempItems[count].typeId == attackItemTypeId)
                {
                    ReusableData.tempItems[count].ClearDestinationBuilding();
                }
            }
        }

        // Removes every new requirement type from the old list, leaving only types the new age
        // dropped. For example, old {A, B} and new {B, C} leave {A}.
        List<ItemID> oldRepairItemTypeIds = new List<ItemID>();
        foreach (BuildingMilitaryRepairRequirement repairItemRequirement in GetPreviousAgeInfo().repairItemRequirements)
        {
            oldRepairItemTypeIds.Add(repairItemRequirement.itemTypeId);
        }

        foreach (BuildingMilitaryRepairRequirement newRepairItemRequirement in GetInfo().repairItemRequirements)
        {
            if (oldRepairItemTypeIds.Contains(newRepairItemRequirement.itemTypeId))
            {
                oldRepairItemTypeIds.Remove(newRepairItemRequirement.itemTypeId);
            }
        }

        foreach (ItemID oldRepairItemTypeId in oldRepairItemTypeIds)
        {
            // Each dropped repair type gets the same treatment as the ammo above: repair
            // consumption stats and demands for it are removed, stored items are destroyed, and
            // incoming ones are redirected.
            RemoveRepairItemConsumptionRates();
            
            building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Repair, building, oldRepairItemTypeId);

            ReusableData.tempItems.Clear();
            this.building.incomingStorageData.GetAllStoredItems(ReusableData.tempItems);
            int count = ReusableData.tempItems.Count;
            while (count-- > 0)
            {
                if (ReusableData.tempItems[count].typeId == oldRepairItemTypeId)
                {
                    Game.instance.DestroyItem(this.building.ownerData.owner, ReusableData.tempItems[count]);
                }
            }

            ReusableData.tempItems.Clear();
            this.building.incomingStorageData.GetAllDestinedItems(ReusableData.tempItems);
            count = ReusableData.tempItems.Count;
            while (count-- > 0)
            {
                if (ReusableData.tempItems[count].typeId == oldRepairItemTypeId)
                {
                    ReusableData.tempItems[count].ClearDestinationBuilding();
                }
            }
        }

        this.captureState = CaptureState.NONE;

        // Land ownership is reprocessed because the new age can change the territory covered.
        this.building.ProcessLandOwnership(this.isTerritoryOccupationComplete);

        // RECALC to fix inconsistency
        this.RecalculateBuildingsInRange();

        this.building.AddEvent(EntityEvent.Type.MilitaryUpdateHitPoints);
    }

    /// <summary>
    /// Adds one Repair stat per repair requirement, using GetRepairRate as the rate. It does
    /// nothing if a Repair entry already exists, so repeated hits do not stack duplicate stats.
    /// </summary>
    private void AddRepairItemConsumptionRates()
    {
        if (!building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Repair) || building.itemConsumptionStatsDict.Count == 0)
        {
            foreach (BuildingMilitaryRepairRequirement repairRequirement in GetInfo().repairItemRequirements)
            {
                building.OnAddConsumptionStat(new ItemConsumptionStat
                {
                    sourceType = ItemDemandBase.SourceType.Repair,
                    itemTypeId = repairRequirement.itemTypeId,
                    building = building,
                    consumptionRate = GetRepairRate(),
                    amountRequired = repairRequirement.amount,
                });
            }
        }
    }

    private void RemoveRepairItemConsumptionRates()
    {
        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Repair);
    }

    /// <summary>
    /// Adds a single Military stat for the ammo requirement, using GetAttackConsumptionRate, and
    /// only when the building can attack and has no Military entry yet.
    /// </summary>
    private void AddAttackItemConsumptionRates()
    {
        if (!building.itemConsumptionStatsDict.ContainsKey(ItemDemandBase.SourceType.Military) || building.itemConsumptionStatsDict.Count == 0)
        {
            if (GetInfo().canAttack)
            {
                BuildingMilitaryAttackRequirement attackRequirement = GetInfo().attackItemRequirement;
                building.OnAddConsumptionStat(new ItemConsumptionStat
                {
                    sourceType = ItemDemandBase.SourceType.Military,
                    itemTypeId = attackRequirement.itemTypeId,
                    building = building,
                    consumptionRate = GetAttackConsumptionRate(),
                    amountRequired = attackRequirement.amount
                });
            }
        }
    }

    private void RemoveAttackItemConsumptionRates()
    {
        building.OnRemoveConsumptionStats(ItemDemandBase.SourceType.Military);
    }

    /// <summary>
    /// Records the soldier or repairer assigned to this building. Any other unit type is ignored.
    /// </summary>
    public void AssignUnit(Unit unit)
    {
        switch (unit.typeId)
        {
            case UnitID.SOLDIER:
                this.soldierUnit = unit;
                this.soldierUnit.AddEvent(EntityEvent.Type.UnitSoldierArriveAtWork);
                break;
            case UnitID.MILITARY_REPAIRER:
                this.repairUnit = unit;
                break;
        }
    }

    /// <summary>
    /// Offers an idle utility unit a job, with repair taking priority over attack. A cycle in IDLE
    /// is prepared first and, if that reaches PREPARING, the same call tries to hand out a fetch.
    /// Returns true only when the unit was given an item to fetch.
    /// </summary>
    public bool OnIdleUtilityUnit(Unit unit)
    {
        if (!GetInfo().canRepair)
        {
            return false;
        }
        
        if (this.repairState == RepairState.IDLE)
        {
            this.TryPrepareRepair(unit);
        }

        if (this.repairState == RepairState.PREPARING)
        {
            if (TrySupplyRepairItem(unit))
            {
                return true;
            }
        }

        if (this.attackState == AttackState.IDLE)
        {
            this.TryPrepareAttack(unit);
        }

        if (this.attackState == AttackState.PREPARING)
        {
            if (this.TrySupplyAttackItem(unit))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Runs on the recurring validation timestamp. It re-arms itself 60 later and asks the repairer
    /// to re-check its processing.
    /// </summary>
    public void ValidateState()
    {
        this.building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_VALIDATE_MILITARY_STATE, 60f);
        if (this.repairUnit != null)
        {
            this.repairUnit.ValidateWorkerProcessing();
        }
    }

    /// <summary>
    /// The soldier's first idle check after assignment is treated as occupation. Later checks send
    /// the soldier or repairer to work only once their full batch is waiting in production or
    /// repair storage.
    /// </summary>
    public bool OnIdleWorkerUnit(Unit unit)
    {
        if (unit == soldierUnit && !hasSoldierOccupied)
        {
            OnSoldierOccupy(unit);
            return true;
        }

        if (unit == soldierUnit)
        {
            if (attackState == AttackState.PREPARING)
            {
                if (TryAttackUnitHeadToProduction(unit))
                {
                    SendAttackUnitToWork(unit);
                    return true;
                }
            }
        }
        else if (unit == repairUnit)
        {
            if (repairState == RepairState.PREPARING)
            {
                if (TryRepairUnitHeadToProduction(unit))
                {
                    SendRepairUnitToWork(unit);
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Routes the end of a timed step by unit and state. For the soldier, LOADING leads to
    /// preparing fire, PREPARING_FIRE leads to firing, and FIRING fires the next shot or finishes.
    /// Any other attack state just returns the soldier to idle. For the repairer, the repair is
    /// applied every time.
    /// </summary>
    public void OnCompleteWorkerProcessing(Unit unit)
    {
        if (unit == soldierUnit)
        {
            if (this.attackState == AttackState.LOADING)
            {
                OnCompleteAttackLoading(unit);
            }
            else if (this.attackState == AttackState.PREPARING_FIRE)
            {
                OnCompleteAttackPreparingFire(unit);
            }
            else if (this.attackState == AttackState.FIRING)
            {
                OnCompleteAttackFiring(unit);
            }
            else
            {
                unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
            }
        }
        else if (unit == repairUnit)
        {
            OnCompleteRepair();
            unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
        }
    }

    /// <summary>
    /// Marks the building as occupied and enables attacks on every player currently at war with the
    /// owner. If this completes a recapture, ownership is restored at once; otherwise territory
    /// growth starts. Finally, other players' military buildings whose core is within 35 of this
    /// one rescan, since this building may now be a target for them.
    /// </summary>
    private void OnSoldierOccupy(Unit unit)
    {
        this.hasSoldierOccupied = true;
        
        List<Player> playerList = Game.instance.playerManager.GetOtherPlayers(this.building.ownerData.owner);
        for (int i = 0; i < playerList.Count; i++)
        {
            Player otherPlayer = playerList[i];
            if (building.ownerData.owner.GetRelationship(otherPlayer).status == PlayerRelationship.Status.WAR)
            {
                this.shouldAttackPlayerDict[otherPlayer] = true;
            }
        }
        
        this.RecalculateBuildingsInRange();

        if (!building.wasUpgraded)
        {
            if (this.captureState == CaptureState.SOLDIER_EN_ROUTE)
            {
                this.captureState = CaptureState.NONE;
                this.building.ProcessLandOwnership(this.isTerritoryOccupationComplete);
                unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
            }
            else
            {
                this.building.ownerData.owner.CreateMilitaryBuildingOccupiedNotification(this.building);

                // The soldier processes for 10 while the growth factor starts from zero.
                // OnOwnershipInitGrowth makes its first step immediately.
                unit.StartWorkerProcessing(10f, Unit.SubState.SOLDIER_GAINING_TERRITORY);
                this.ownershipGrowthFactor = 0f;
                this.OnOwnershipInitGrowth();        
            }
        }

        // recalculate buildings in range of nearby buildings to handle conflicts
        // don't necessarily need a delay on this. it's not destroyable after construction, unlike other buildings
        FloorIntVector2 coreCoord = this.coreLayer.coord;
        for (int i = 0; i < playerList.Count; i++)
        {
            Player otherPlayer = playerList[i];
            int count = otherPlayer.militaryBuildingDatas.Count;
            while (count-- > 0)
            {
                if (FloorIntVector2.Distance(otherPlayer.militaryBuildingDatas[count].coreLayer.coord, coreCoord) < 35f)
                {
                    otherPlayer.militaryBuildingDatas[count].RecalculateBuildingsInRange();
                }
            }
        }
    }

    /// <summary>
    /// Each call raises the growth factor by 0.1 and reprocesses land ownership. Until the factor
    /// reaches 1 the call reschedules itself 0.3 later, so from 0 about ten calls complete
    /// occupation. On completion the soldier is freed and victory conditions are rechecked.
    /// </summary>
    public void OnOwnershipInitGrowth()
    {
        this.isTerritoryOccupationComplete = false;
        this.ownershipGrowthFactor += 0.1f;
        if (this.ownershipGrowthFactor >= 1f)
        {
            this.ownershipGrowthFactor = 1f;
            this.isTerritoryOccupationComplete = true;
            this.soldierUnit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
        }

        this.building.ProcessLandOwnership(this.isTerritoryOccupationComplete);

        if (this.isTerritoryOccupationComplete)
        {
            this.building.ownerData.owner.OnMilitaryLandGainComplete(this.building);
            
            Game.instance.victoryData.RecheckVictoryConditions(building.ownerData.owner, ScenarioVictoryID.Hold_Entity_In_Territory);
            Game.instance.victoryData.RecheckVictoryConditions(building.ownerData.owner, ScenarioVictoryID.Recover_Crashed_Colony_Ship);
        }

        if (!this.isTerritoryOccupationComplete)
        {
            this.building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_MILITARY_OWNERSHIP_INIT_GROWTH, 0.3f);
        }
    }
    
    public float GetBaseArmourDamageReduction()
    {
        return this.GetInfo().armourDamageReductionMultiplier;
    }

    /// <summary>
    /// The per-age reduction is multiplied by the owner's bonus. For example, 0.8 times 0.9 gives
    /// 0.72, so damage is scaled by 0.72.
    /// </summary>
    public float GetTotalArmourDamageReductionMultiplier()
    {
        return this.GetBaseArmourDamageReduction() * this.building.ownerData.owner.GetBonusArmourDamageReductionMultiplier();
    }

    /// <summary>
    /// Applies a projectile hit. Damage is scaled by armour and rounded, so 50 damage at a 0.72
    /// multiplier becomes 36. Only the hit flagged isFirst lowers hit points, writes the logs on
    /// both buildings and can cause capture; other hits only produce visual events.
    /// </summary>
    public void TakeHit(Projectile sourceProjectile, bool isFirst, int damageAmount)
    {
        damageAmount = Mathf.RoundToInt(damageAmount * GetTotalArmourDamageReductionMultiplier());
        
        if (sourceProjectile != null)
        {
            building.AddBuildingMilitaryTakeHitEvent(sourceProjectile.directLocomotorData.pos3, isFirst);
        }
        
        // A soldier standing idle plays a short 3-long hit reaction. A busy soldier keeps its
        // current work and only receives the hit event.
        if (isFirst && soldierUnit != null)
        {
            if (soldierUnit.state == Unit.State.IDLE)
            {
                soldierUnit.StartWorkerProcessing(3f, Unit.SubState.SOLDIER_HIT);
            }

            soldierUnit.AddBuildingMilitaryTakeHitEvent(FloorVector3.ZERO, true);
        }

        if (!isFirst)
        {
            return;
        }

        currentHitPoints -= damageAmount;

        if (sourceProjectile != null)
        {
            // log
            BuildingMilitaryInteractionLogEntry buildingAttackLogEntry = new BuildingMilitaryInteractionLogEntry();
            buildingAttackLogEntry.OnCreation(BuildingMilitaryInteractionLogEntry.Type.ATTACK, sourceProjectile.typeId, this.building, Game.instance.gameTick, damageAmount);

            sourceProjectile.sourceBuilding.militaryData.AddInteractionLog(buildingAttackLogEntry);

            BuildingMilitaryInteractionLogEntry buildingAttackedLogEntry = new BuildingMilitaryInteractionLogEntry();
            buildingAttackedLogEntry.OnCreation(BuildingMilitaryInteractionLogEntry.Type.ATTACKED, sourceProjectile.typeId, sourceProjectile.sourceBuilding, Game.instance.gameTick, damageAmount);

            this.AddInteractionLog(buildingAttackedLogEntry);

            if (!this.attackBuildingsHash.Contains(sourceProjectile.sourceBuilding))
            {
                this.attackBuildingsHash.Add(sourceProjectile.sourceBuilding);
            }
        }

        // Uses GetCurrentHitPoints, so repair progress and burning both count toward whether the
        // building falls.
        bool isCaptured = GetCurrentHitPoints() <= 0f;
        if (isCaptured && building.state != Building.State.UNDER_DESTRUCTION_1)
        {
            sourceProjectile.sourceBuilding.ownerData.owner.OnEnemyBuildingCaptured(building);

            building.AddEvent(EntityEvent.Type.MilitaryWatchtowerCaptured);
            return;
        }

        // Add repair item consumption rate to simulate how in times of attack they will also feed resources for repair
        AddRepairItemConsumptionRates();
        CheckRepairItemDemands();

        // The attacked notification is shown once, and only to the local owner, but the flag is
        // set for every owner so it does not repeat.
        if (!hasShownAttackedNotification)
        {
            if (building.ownerData.owner.IsMe())
            {
                building.ownerData.owner.CreateWatchtowerAttackedNotification(building, sourceProjectile.sourceBuilding.ownerData.owner);
            }

            this.hasShownAttackedNotification = true;
        }

        if (this.onHitPointsChanged != null)
        {
            this.onHitPointsChanged(isCaptured);
        }
        
        this.building.AddEvent(EntityEvent.Type.MilitaryUpdateHitPoints);
        this.building.AddEvent(EntityEvent.Type.MilitaryTakeDamage, damageAmount);

        if (!isCaptured)
        {
            building.ForceUtilityIdleCheck();
        }
    }

    /// <summary>
    /// Turns a captured attacking building into a collapsing one at half its maximum hit points,
    /// using integer division, so 75 becomes 37. It clears occupants, targets and neighbours,
    /// starts repair supply, lays a path from the entrance to the base, and starts the burn timer.
    /// </summary>
    public void OnCaptured()
    {
        if (!building.IsAttackingMilitaryBuilding())
        {
            return;
        }

        // Copy half of max health
        this.currentHitPoints = this.GetTotalHitPoints() / 2;
        
        this.captureState = CaptureState.UNDER_REPAIR;
        this.hasSoldierOccupied = false;
        this.soldierUnit = null;
        this.repairUnit = null;

        this.allBuildingsInRange.Clear();

        this.priorityBuildingToAttack = null;
        this.currentClosestEnemyBuilding = null;
        this.SetRepairEnabled(true);
        this.SetRepairState(RepairState.IDLE);
        this.SetAttackState(AttackState.IDLE);

        FloorTileLayer entranceLayer = this.building.occupierData.GetMainEntranceLayer();
        if (entranceLayer != null)
        {
            List<FloorTileLayer> layerCoords = new List<FloorTileLayer>
            {
                entranceLayer,
                this.building.occupierData.mainBaseLayer
            };
            Game.instance.CreatePath(LandRouteID.DIRT_PATH, layerCoords, building.ownerData.owner, TerritoryOwnershipRequirementType.PlayerOwned);
        }

        this.AddRepairItemConsumptionRates();
        this.CheckRepairItemDemands();

        // Trigger collapse
        if (this.building.IsAttackingMilitaryBuilding())
        {
           burnStartTick = Game.instance.gameTick; 
           burnCompletionTick = building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_CAPTURE_BURN_COMPLETE, GetInfo().burnTime);
        }
    }

    /// <summary>
    /// Runs once repairs reach full health after capture. The building moves to SOLDIER_EN_ROUTE
    /// and gets a fresh attack cycle and neighbour scan, waiting for a soldier to complete the
    /// recapture in OnSoldierOccupy.
    /// </summary>
    private void OnCaptureFullyRepaired()
    {
        UnityEngine.Debug.Log($"BuildingMilitaryData[{this.building.uid}].OnCaptureFullyRepaired, captureState:{this.captureState}");
        if (this.captureState == CaptureState.UNDER_REPAIR)
        {
            this.captureState = CaptureState.SOLDIER_EN_ROUTE;
            
            this.building.OnRepairedFromCapture();

            this.SetAttackState(AttackState.IDLE);

            this.RecalculateBuildingsInRange();
        }
    }

    public bool IsBurning()
    {
        return burnCompletionTick > 0;
    }

    /// <summary>
    /// Opens a new burn window starting at the current tick. The remaining health drains from the
    /// current stored hit points over burnTime.
    /// </summary>
    public void RestartBurn()
    {
        burnStartTick = Game.instance.gameTick;
        burnCompletionTick = building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_CAPTURE_BURN_COMPLETE, GetInfo().burnTime);

        if (building.ownerData.owner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshCollapsingBuildingAlert();
        }
        
        this.onBurningRestarted?.Invoke();
    }

    /// <summary>
    /// Stops burning and cancels any pending burn restart.
    /// </summary>
    private void CancelBurning()
    {
        building.timestampData.RemoveNextTimestamp(TimestampAction.BUILDING_CAPTURE_RESTART_BURN);
        if (burnStartTick > 0)
        {
            // Fixes the burned-down value into the stored hit points before the ticks are cleared.
            // Without this, GetCurrentHitPoints would jump back to the pre-burn value.
            this.currentHitPoints = this.GetCurrentHitPoints();
            
            building.timestampData.RemoveNextTimestamp(TimestampAction.BUILDING_CAPTURE_BURN_COMPLETE);
            burnStartTick = -1;
            burnCompletionTick = -1;
            
            if (building.ownerData.owner.IsMe())
            {
                GameUI.instance.notificationsPanelUI.RefreshCollapsingBuildingAlert();
            }
            
            this.onBurningCancelled?.Invoke();
        }
    }

    /// <summary>
    /// The owner is read before building.OnBurnComplete runs, so the alert refresh is based on the
    /// owner as it was before that call.
    /// </summary>
    public void OnBurnComplete()
    {
        Player actualOwner = building.ownerData.owner;
        building.OnBurnComplete();
        
        burnStartTick = -1;
        burnCompletionTick = -1;
        
        if (actualOwner.IsMe())
        {
            GameUI.instance.notificationsPanelUI.RefreshCollapsingBuildingAlert();
        }
    }

    /// <summary>
    /// While burning, health falls linearly from the stored value. For example, 100 hit points with
    /// a window from tick 1000 to 1200, read at tick 1050, gives progress 0.75 and 75 hit points.
    /// Otherwise the result is the stored value plus the finished share of the repair in progress,
    /// capped at the maximum: 60 plus floor(0.5 × 25) gives 72.
    /// </summary>
    public int GetCurrentHitPoints()
    {
        if (burnCompletionTick > 0)
        {
            float progress = 1f - ((Game.instance.gameTick - burnStartTick) / (float) (burnCompletionTick - burnStartTick));
            return Mathf.FloorToInt(this.currentHitPoints * progress );
        }

        return Mathf.Min(this.currentHitPoints + Mathf.FloorToInt(this.GetRepairProgress() * this.currentRepairHitPoints), this.GetTotalHitPoints());
    }

    public int GetTotalHitPoints()
    {
        return GetInfo().hitPoints;
    }
    
    public float GetHitPointsFactor()
    {
        return this.GetCurrentHitPoints() / (float)GetInfo().hitPoints;
    }

    /// <summary>
    /// True whenever health is below maximum, counting any repair progress.
    /// </summary>
    public bool IsOnAlert()
    {
        return this.GetHitPointsFactor() < 1f;
    }

    private void SetAttackState(AttackState newAttackState)
    {
        this.attackState = newAttackState;
    }
    
    /// <summary>
    /// Enabling rescans neighbours and restocks ammo. Disabling withdraws all military item and
    /// category demands and resets the attack cycle. Either way an idle check is forced and
    /// listeners are told; setting the current value again does nothing.
    /// </summary>
    public void SetAttackEnabled(bool isOn)
    {
        if (isAttackEnabled == isOn)
        {
            return;
        }

        isAttackEnabled = isOn;
        if (isAttackEnabled)
        {
            RecalculateBuildingsInRange();
            CheckAttackItemDemands();
        }
        else
        {
            building.ownerData.owner.RemoveItemDemands(ItemDemandBase.SourceType.Military, building);
            building.ownerData.owner.RemoveItemCategoryDemands(ItemDemandBase.SourceType.Military, building);
            this.SetAttackState(AttackState.IDLE);
        }

        building.ForceUtilityIdleCheck();
        
        if (onAttackEnabledChanged != null)
        {
            onAttackEnabledChanged(isAttackEnabled);
        }
    }

    public bool IsAttackEnabled()
    {
        return isAttackEnabled;
    }
    
    /// <summary>
    /// Turning a player on requests ammo. Turning one off removes every MILITARY-category demand
    /// this building has, without regard to which player the attacks were aimed at. Consumption
    /// stats are then updated.
    /// </summary>
    public void ToggleAttacking(Player player, bool isOn)
    {
        if (this.shouldAttackPlayerDict.ContainsKey(player) && this.shouldAttackPlayerDict[player] == isOn)
        {
            return;
        }

        this.shouldAttackPlayerDict[player] = isOn;
        if (isOn)
        {
            this.CheckAttackItemDemands();
        }
        else
        {
            int count = building.itemDemands.Count;
            while (count-- > 0)
            {
                ItemDemand itemDemand = building.itemDemands[count];
                if (itemDemand.itemTypeId.ToInfo().category == Item.Category.MILITARY)
                {
                    building.ownerData.owner.RemoveItemDemand(itemDemand);
                }
            }
        }
        this.OnAttackStatusUpdated();
    }

    /// <summary>
    /// Needs attacks enabled, a closest enemy and the ability to attack. The full ammo amount must
    /// be found among stored items not yet assigned; on success those items are allocated to
    /// production storage, which TrySupplyAttackItem then looks for. When the requirement type is
    /// _NONE, the cycle reaches PREPARING with nothing allocated.
    /// </summary>
    private bool TryPrepareAttack(Unit unit)
    {
        if(!IsAttackEnabled() || currentClosestEnemyBuilding == null || !GetInfo().canAttack)
        {
            return false;
        }

        // check ammo requirement
        List<Item> availableItems = ReusableData.tempItems;
        availableItems.Clear();

        int amountNeeded = 0;
        BuildingMilitaryDataInfo info = GetInfo();

        if (info.attackItemRequirement.itemTypeId != ItemID._NONE)
        {
            amountNeeded = info.attackItemRequirement.amount;
            if (!building.incomingStorageData.TryFindUnassignedStoredItems(info.attackItemRequirement.itemTypeId, ref amountNeeded, availableItems))
            {
                return false;
            }
        }
        
        this.SetAttackState(AttackState.PREPARING);

        int itemCount = availableItems.Count;
        while (itemCount-- > 0)
        {
            building.productionIncomingStorageData.AllocateItem(availableItems[itemCount], true);
        }

        return true;
    }

    /// <summary>
    /// True when production storage already holds the full ammo amount, or when no ammo type is
    /// required.
    /// </summary>
    public bool TryAttackUnitHeadToProduction(Unit unit)
    {
        // check ammo requirement
        List<Item> availableItems = ReusableData.tempItems;
        availableItems.Clear();

        int amountNeeded = 0;
        BuildingMilitaryDataInfo info = GetInfo();

        if (info.attackItemRequirement.itemTypeId != ItemID._NONE)
        {
            amountNeeded = info.attackItemRequirement.amount;
            if (!this.building.productionIncomingStorageData.TryFindStoredItems(info.attackItemRequirement.itemTypeId, ref amountNeeded, availableItems))
            {
                return false;
            }
        }

        return true;
    }

    private void SendAttackUnitToWork(Unit unit)
    {
        SetAttackState(AttackState.PREPARED);
        unit.HeadToWork();
    }

    private void OnCompleteAttackLoading(Unit unit)
    {
        SetAttackState(AttackState.PREPARING_FIRE);
        unit.StartWorkerProcessing(GetAttackProcessTime(AttackState.PREPARING_FIRE), Unit.SubState.SOLDIER_PREPARING_FIRE);
    }

    /// <summary>
    /// When firing cannot start because no valid target exists, the cycle is reset and the soldier
    /// freed rather than left waiting.
    /// </summary>
    private void OnCompleteAttackPreparingFire(Unit unit)
    {
        if (!TryStartAttackFiring(unit))
        {
            // A target can no longer be found at this moment
            SetAttackState(AttackState.IDLE);
            unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
        }
    }

    /// <summary>
    /// Each timed attack step takes its duration from the age info; any other state takes zero.
    /// </summary>
    private float GetAttackProcessTime(AttackState attackState)
    {
        if (attackState == AttackState.FIRING)
        {
            return this.GetInfo().fireTime;
        }

        if (attackState == AttackState.PREPARING_FIRE)
        {
            return this.GetInfo().preparingFireTime;
        }

        if (attackState == AttackState.LOADING)
        {
            return this.GetInfo().reloadTime;
        }

        return 0f;
    }
    
    /// <summary>
    /// Consumes everything in production storage. Because the loop walks backwards, the first item
    /// listed sets the projectile type. Loading then starts, and ammo is requested again since
    /// stock just fell.
    /// </summary>
    public bool OnAttackUnitReachWork(Unit unit)
    {
        ReusableData.tempItems.Clear();
        if (this.building.productionIncomingStorageData != null)
        {
            this.building.productionIncomingStorageData.GetAllStoredItems(ReusableData.tempItems);
            int itemCount = ReusableData.tempItems.Count;
            while (itemCount-- > 0)
            {
                this.currentFiringProjectileTypeId = Game.instance.codex.GetProjectileByItemTypeId(ReusableData.tempItems[itemCount].typeId);
                building.ConsumeItem(ReusableData.tempItems[itemCount]);
            }
        }
        
        float processTime = GetAttackProcessTime(AttackState.LOADING);
        unit.StartWorkerProcessing(processTime, Unit.SubState.SOLDIER_LOADING);
        SetAttackState(AttackState.LOADING);

        if (onLoadingStateChanged != null)
        {
            onLoadingStateChanged(true);
        }

        CheckAttackItemDemands();
        return true;
    }

    /// <summary>
    /// If the chosen target has already finished destruction, the neighbours are rescanned once to
    /// pick another. The volley size comes from fireAmount, and the first shot is fired here.
    /// </summary>
    public bool TryStartAttackFiring(Unit unit)
    {
        Building enemyBuilding = GetCurrentTargetEnemyBuilding();

        if (enemyBuilding != null && enemyBuilding.state == Building.State.DESTRUCTION_COMPLETE)
        {
            RecalculateBuildingsInRange();
            enemyBuilding = GetCurrentTargetEnemyBuilding();
        }

        if (enemyBuilding != null)
        {
            this.currentFireTargetBuilding = enemyBuilding;
            this.numProjectilesToFire = GetInfo().fireAmount;
            if (TryFireProjectile(unit, true))
            {
                SetAttackState(AttackState.FIRING);
                return true;
            }
        }

        return false;
    }

    public ItemID GetAttackItemTypeId()
    {
        return this.GetInfo().attackItemRequirement.itemTypeId;
    }
    
    public float GetAttackProgress()
    {
        // Progress is reported only for LOADING and FIRING, the two steps shown as attack
        // activity.
        if (this.attackState != AttackState.LOADING && this.attackState != AttackState.FIRING)
        {
            return 0f;
        }
        if (this.soldierUnit != null)
        {
            return this.soldierUnit.GetProgress();
        }
        
        return 0f;
    }

    /// <summary>
    /// A building chosen by the player as priority target overrides the automatically found closest
    /// enemy.
    /// </summary>
    public Building GetCurrentTargetEnemyBuilding()
    {
        // Use priority object if set
        if (priorityBuildingToAttack != null)
        {
            return priorityBuildingToAttack;
        }

        return currentClosestEnemyBuilding;
    }

    /// <summary>
    /// Rebuilds the list of hostile buildings in range. Old subscriptions are detached first so
    /// nothing is subscribed twice. Every tile in a (2r+1) square around the base is checked, which
    /// is 441 tiles for r = 10. A neighbour is kept when it belongs to another non-teammate owner,
    /// is built, is a fully owned attackable military building, is not destroyed, and its core is
    /// closer than r.
    /// </summary>
    public void RecalculateBuildingsInRange()
    {
        if (!building.IsAttackingMilitaryBuilding())
        {
            return;
        }

        int buildingCount = this.allBuildingsInRange.Count;
        while (buildingCount-- > 0)
        {
            this.allBuildingsInRange[buildingCount].onDestroyed -= BuildingMilitaryData_onDestroyed;
            this.allBuildingsInRange[buildingCount].onCaptured -= BuildingMilitaryData_onCaptured;
            this.allBuildingsInRange[buildingCount].onDestructionStarted -= BuildingMilitaryData_onDestructionStarted;
        }
        
        this.allBuildingsInRange.Clear();

        hasEnemyBuildingsInRange = false;
        // A building with no owner keeps an empty list and leaves the current target unchanged.
        if(building.ownerData.owner.gameId == Player.NO_ONE)
        {
            return;
        }
        
        Building closestEnemyBuilding = null;
        float closestEnemyBuildingDistance = 99999f;
        int distanceRange = GetInfo().attackRange;

        checkedBuildingHash.Clear();
        for (int x = -distanceRange; x <= distanceRange; x++)
        {
            for (int y = -distanceRange; y <= distanceRange; y++)
            {
                FloorTile tile = Game.instance.floorData.GetFloorTile(
                    building.occupierData.mainBaseLayer.coord.x + x,
                    building.occupierData.mainBaseLayer.coord.y + y);

                if (tile != null && tile.GetLandLayer().HasOccupier<Building>(out Building secondBuilding))
                {

                    if (checkedBuildingHash.Contains(secondBuilding))
                    {
                        continue;
                    }

                    checkedBuildingHash.Add(secondBuilding);
                    
                    if (secondBuilding.ownerData.owner != building.ownerData.owner && secondBuilding.ownerData.owner != Player.noone)
                    {
                        // Exclude teammates
                        if (secondBuilding.ownerData.owner.team != null && secondBuilding.ownerData.owner.team.id == building.ownerData.owner.team.id)
                        {
                            continue;
                        }

                        // Is fully constructed
                        if (secondBuilding.IsUnderConstruction())
                        {
                            continue;
                        }

                        // Is a military building that is fully owned
                        if (secondBuilding.militaryData == null || secondBuilding.militaryData.captureState != CaptureState.NONE)
                        {
                            continue;
                        }

                        // Is not invulnerable
                        if (!secondBuilding.militaryData.GetInfo().canBeAttacked)
                        {
                            continue;
                        }

                        if (secondBuilding.state == Building.State.DESTRUCTION_COMPLETE)
                        {
                            continue;
                        }
                        
                        float distance = FloorIntVector2.Distance(secondBuilding.militaryData.coreLayer.coord, coreLayer.coord);
                        // Only buildings whose owner is at war set hasEnemyBuildingsInRange. The
                        // closest pick, however, considers every listed building regardless of
                        // relationship.
                        if (distance < distanceRange)
                        {
                            allBuildingsInRange.Add(secondBuilding);
                            if (building.ownerData.owner.GetRelationship(secondBuilding.ownerData.owner).status ==
                                PlayerRelationship.Status.WAR)
                            {
                                this.hasEnemyBuildingsInRange = true;
                            }

                            if (distance < closestEnemyBuildingDistance)
                            {
                                closestEnemyBuilding = secondBuilding;
                                closestEnemyBuildingDistance = distance;
                            }
                        }
                    }
                }
            }
        }

        // The target-change event fires only when the closest building actually changed to a
        // non-null one.
        if (this.GetInfo().canAttack)
        {
            // Determine whether the current target is stale or not
            if (currentClosestEnemyBuilding != closestEnemyBuilding)
            {
                currentClosestEnemyBuilding = closestEnemyBuilding;
                // Set target position
                if (currentClosestEnemyBuilding != null)
                {
                    this.OnUpdateTargetBuilding();
                }
            }
        }

        buildingCount = this.allBuildingsInRange.Count;
        while (buildingCount-- > 0)
        {
            this.allBuildingsInRange[buildingCount].onDestroyed += BuildingMilitaryData_onDestroyed;
            this.allBuildingsInRange[buildingCount].onCaptured += BuildingMilitaryData_onCaptured;
            this.allBuildingsInRange[buildingCount].onDestructionStarted += BuildingMilitaryData_onDestructionStarted;
        }
        
        // Sorted nearest first by base coordinates using VeryCheapDistance. This can order
        // buildings a little differently from the core-layer distance used to pick the closest.
        this.allBuildingsInRange.Sort((b1, b2) =>
        {
            return FloorIntVector2.VeryCheapDistance(this.building.occupierData.mainBaseLayer.coord, b1.occupierData.mainBaseLayer.coord)
                .CompareTo(FloorIntVector2.VeryCheapDistance(this.building.occupierData.mainBaseLayer.coord, b2.occupierData.mainBaseLayer.coord));
        });

        if (building.ownerData.owner.ai != null)
        {
            building.ownerData.owner.ai.OnMilitaryBuildingEnemiesWithRangeChanged(this);
        }

        if (this.onBuildingsInRangeChanged != null)
        {
            this.onBuildingsInRangeChanged();
        }
        
        this.CheckAttackItemDemands();

        this.OnAttackStatusUpdated();

        building.ForceUtilityIdleCheck();
    }

    /// <summary>
    /// Consumption stats exist only while something is in range and attacks are enabled.
    /// </summary>
    private void OnAttackStatusUpdated()
    {
        if (allBuildingsInRange.Count > 0 && IsAttackEnabled())
        {
            AddAttackItemConsumptionRates();
        }
        else
        {
            RemoveAttackItemConsumptionRates();
        }
    }

    /// <summary>
    /// Handles only a change to war. A player with no attack flag yet gets one, while an existing
    /// choice is kept. Ammo is requested once, after the first building of that player is found in
    /// range. Other relationship changes are not handled here.
    /// </summary>
    public void OnRelationshipChanged(PlayerRelationship playerRelationship)
    {
        if (playerRelationship.status == PlayerRelationship.Status.WAR)
        {
            if (!this.shouldAttackPlayerDict.ContainsKey(playerRelationship.otherPlayer))
            {
                this.shouldAttackPlayerDict[playerRelationship.otherPlayer] = true;
            }

            // Need to check if there are actually enemies around
            int buildingCount = this.allBuildingsInRange.Count;
            while (buildingCount-- > 0)
            {
                if (this.allBuildingsInRange[buildingCount].ownerData.owner == playerRelationship.otherPlayer)
                {
                    hasEnemyBuildingsInRange = true;
                    building.ForceIdleCheck();
                    this.CheckAttackItemDemands();
                    return;
                }
            }
        }
    }

    /// <summary>
    /// All three neighbour events drop the priority target if it was that building and then rescan.
    /// </summary>
    private void BuildingMilitaryData_onDestroyed(Entity obj)
    {
        if (obj == priorityBuildingToAttack)
        {
            RemovePriorityBuilding();
        }
        RecalculateBuildingsInRange();
    }
    
    private void BuildingMilitaryData_onCaptured(Entity obj)
    {
        if (obj == priorityBuildingToAttack)
        {
            RemovePriorityBuilding();
        }
        RecalculateBuildingsInRange();
    }
    
    private void BuildingMilitaryData_onDestructionStarted(Entity obj)
    {
        if (obj == priorityBuildingToAttack)
        {
            RemovePriorityBuilding();
        }
        RecalculateBuildingsInRange();
    }

    public bool IsAttackingPlayer(Player player)
    {
        if (!this.shouldAttackPlayerDict.ContainsKey(player))
        {
            return false;
        }
        return this.shouldAttackPlayerDict[player];
    }
    
    /// <summary>
    /// True while a fire target is set. TryFireProjectile clears it when the target becomes
    /// invalid.
    /// </summary>
    public bool IsAttacking()
    {
        return this.currentFireTargetBuilding != null;
    }
    
    public int GetCurrentDamage()
    {
        return GetCurrentDamage(this.levelProjectileTypeId);
    }

    /// <summary>
    /// Starts from the projectile's base damage and applies the owner's arrow or cannonball
    /// multiplier; other projectiles keep their base. For example, 10 damage with a 1.2 multiplier
    /// rounds to 12.
    /// </summary>
    public int GetCurrentDamage(ProjectileID projectileTypeId)
    {
        if (projectileTypeId == ProjectileID._NONE)
        {
            return 0;
        }

        ProjectileInfo projectileInfo = projectileTypeId.ToInfo();

        float multiplier = projectileInfo.damage;
        switch (projectileTypeId)
        {
            case ProjectileID.ARROW:
                multiplier *= building.ownerData.owner.GetArrowDamageMultiplier();
                break;
            case ProjectileID.CANNONBALL:
                multiplier *= building.ownerData.owner.GetCannonballDamageMultiplier();
                break;
        }
        
        return Mathf.RoundToInt(multiplier);
    }

    /// <summary>
    /// Fires one shot. A missing, destroyed, deconstructing or unowned target clears the fire
    /// target and fails. The projectile starts at the soldier's ground position, raised to the fire
    /// location height, and aims at the target's fire location with random jitter. Each shot starts
    /// its own FIRING processing and counts down the volley.
    /// </summary>
    public bool TryFireProjectile(Unit unit, bool isFirst=false)
    {
        if(currentFireTargetBuilding == null || currentFireTargetBuilding.isDestroyed || currentFireTargetBuilding.IsUnderDeconstruction() || currentFireTargetBuilding.ownerData.owner == Player.noone)
        {
            currentFireTargetBuilding = null;
            return false;
        }

        Projectile projectile = Game.instance.CreateProjectile(currentFiringProjectileTypeId, this.building, isFirst, GetCurrentDamage(currentFiringProjectileTypeId));

        BuildingMilitaryFireLocationOffset fireloc = GetInfo().fireLocations[0];
        FloorIntVector2 coord = building.occupierData.mainBaseLayer.coord;
        coord = coord + fireloc.coord;
        FloorVector3 pos = soldierUnit.locomotorData.pos2.ToWorldFloorVector3FromLocoPos();
        pos.y = building.occupierData.mainBaseLayer.avgUpperHeight + fireloc.height;
        projectile.directLocomotorData.SetInstantPos3(coord, pos);

        FloorVector3 targetPos = this.currentFireTargetBuilding.militaryData.GetTargetFireLocation();
        // Vertical jitter is the random value over 10, roughly ±3. Horizontal jitter is the random
        // value over 100, roughly ±0.2.
        targetPos.y += this.building.ownerData.owner.GetRandomRange(-30, 30, 1) / 10f;
        targetPos.x += this.building.ownerData.owner.GetRandomRange(-20, 20, 2) / 100f;
        targetPos.z += this.building.ownerData.owner.GetRandomRange(-20, 20, 3) / 100f;
        
        projectile.targetBuilding = this.currentFireTargetBuilding;
        projectile.directLocomotorData.SetTargetPos3(targetPos);

        unit.StartWorkerProcessing(GetAttackProcessTime(AttackState.FIRING), Unit.SubState.SOLDIER_FIRING);

        building.AddEvent(EntityEvent.Type.MilitaryFireProjectile, (int)projectile.typeId);
        this.numProjectilesToFire -= 1;

        return true;
    }

    /// <summary>
    /// The offset is mirrored for flipped buildings, then rotated and added to the base coordinate.
    /// The height comes from the base layer plus the offset height.
    /// </summary>
    public FloorVector3 GetTargetFireLocation()
    {
        BuildingMilitaryFireLocationOffset targetLocationOffset = GetInfo().targetLocations[0];
        FloorIntVector2 coord = targetLocationOffset.coord;
        if (building.isFlipped)
        {
            coord.Flip();
        }
            
        FloorVector3 pos = (building.occupierData.mainBaseLayer.coord + FloorIntVector2.Rotate(coord, building.occupierData.rotation)).ToWorldFloorVector3FromCoord();
        pos.y = building.occupierData.mainBaseLayer.avgUpperHeight + targetLocationOffset.height;
        return pos;
    }

    /// <summary>
    /// With fireAmount 3, the start fires one shot leaving 2, and the next two completions fire the
    /// rest. The completion after that, with 0 left, ends the cycle.
    /// </summary>
    public void OnCompleteAttackFiring(Unit unit)
    {
        if (this.numProjectilesToFire > 0 && TryFireProjectile(unit))
        {
            return;
        }
        
        // Finished firing all, transit back to idle
        SetAttackState(AttackState.IDLE);
        unit.ReturnToIdle(Unit.State.WORKER_FROM_PROCESSING);
        building.ForceUtilityIdleCheck();
    }

    /// <summary>
    /// Stops the attack cycle and frees whatever unit building.GetWorkerUnit returns.
    /// </summary>
    public void CancelAttacking()
    {
        SetAttackState(AttackState.IDLE);
        Unit unit = building.GetWorkerUnit();
        if (unit != null)
        {
            unit.ReturnToIdle(Unit.State.RETURNING_TO_IDLE);
        }
    }

    /// <summary>
    /// Sends the target's fire location to the building and the soldier so they can face the new
    /// target.
    /// </summary>
    private void OnUpdateTargetBuilding()
    {
        Building targetBuilding = this.GetCurrentTargetEnemyBuilding();
        if (targetBuilding != null)
        {
            FloorVector3 targetPos = targetBuilding.militaryData.GetTargetFireLocation();
            building.AddBuildingMilitaryChangeTargetEvent(targetPos);
            if (this.soldierUnit != null)
            {
                this.soldierUnit.AddBuildingMilitaryChangeTargetEvent(targetPos);
            }
        }
    }

    /// <summary>
    /// Clears any old priority target first, which raises its own change event, then sets the new
    /// one. It always returns true.
    /// </summary>
    public bool SetPriorityBuilding(Building newPriorityBuildingToAttack)
    {
        RemovePriorityBuilding();

        this.priorityBuildingToAttack = newPriorityBuildingToAttack;
        if (this.GetInfo().canAttack)
        {
            this.OnUpdateTargetBuilding();
        }

        if (this.onPriorityBuildingChanged != null)
        {
            this.onPriorityBuildingChanged();
        }
        return true;
    }

    /// <summary>
    /// Returns whether a priority target was set before the call. Targeting falls back to the
    /// closest enemy.
    /// </summary>
    public bool RemovePriorityBuilding()
    {
        bool hadPreviousPriorityBuilding = this.priorityBuildingToAttack != null;
        this.priorityBuildingToAttack = null;

        this.OnUpdateTargetBuilding();

        if (this.onPriorityBuildingChanged != null)
        {
            this.onPriorityBuildingChanged();
        }

        return hadPreviousPriorityBuilding;
    }

    /// <summary>
    /// Keeps ammo stocked to a target of 4, counting stored items, open demands and minus one for a
    /// loaded item. For example, 1 stored and 1 demanded gives 2, so 2 more are requested. Nothing
    /// is requested without an enemy at war in range.
    /// </summary>
    public void CheckAttackItemDemands()
    {
        if (!GetInfo().canAttack)
        {
            return;
        }
        
        if (!this.hasEnemyBuildingsInRange)
        {
            return;
        }

        BuildingMilitaryAttackRequirement attackItemRequirement = this.GetInfo().attackItemRequirement;
        if (attackItemRequirement == null)
        {
            return;
        }

        int currentAmountOfItem = this.building.incomingStorageData.GetAmountOfItem(attackItemRequirement.itemTypeId);
        int currentDemandedCount = this.building.GetItemDemandCountForItem(attackItemRequirement.itemTypeId, ItemDemandBase.SourceType.Military);
        int currentAmount = currentAmountOfItem + currentDemandedCount;
        
        if (this.zzz_loadedAttackItem != null)
        {
            currentAmount--;
        }

        // putting 4 as staple amount
        // amount decreases based on whether there is a stockpile, and increased whenever attack is finished and actual amount has decreased
        int stapleAmount = 4;
        int remainingAmount = stapleAmount - currentAmount;
        
        if (remainingAmount > 0)
        {
            this.building.ownerData.owner.DemandItem(this.building, attackItemRequirement.itemTypeId, remainingAmount, ItemDemandBase.SourceType.Military);
        }
    }

    public float GetAttackConsumptionRate()
    {
        return GetInfo().reloadTime.ToGameDayRateFromSeconds();
    }

    /// <summary>
    /// The attack rate counts as boosted with a proximity boost, or for attacking buildings at
    /// level 2 or 3 when the owner has the matching tier-2 or tier-3 arrow or cannonball tech.
    /// </summary>
    public bool IsAttackRateBoosted()
    {
        if (building.HasProximityBoost())
        {
            return true;
        }

        if (building.IsAttackingMilitaryBuilding())
        {
            if (building.age == Age.LEVEL_2)
            {
                return building.ownerData.owner.HasResearchedTech(TechID.ARROWS_3) ||
                       building.ownerData.owner.HasResearchedTech(TechID.ARROWS_2);
            }
            if (building.age == Age.LEVEL_3)
            {
                return building.ownerData.owner.HasResearchedTech(TechID.CANNONBALL_DAMAGE_3) ||
                       building.ownerData.owner.HasResearchedTech(TechID.CANNONBALL_DAMAGE_2);
            }
        }

        return false;
    }
    
    /// <summary>
    /// Damage per game day: the reload time shortened by the boost factor is turned into a rate,
    /// then multiplied by damage per shot.
    /// </summary>
    public float GetHitPointAttackRate()
    {
        return (GetInfo().reloadTime / building.GetBoostFactor()).ToGameDayRateFromSeconds() * GetCurrentDamage();
    }

    /// <summary>
    /// Gives the unit the first unassigned item whose next stop is production storage, meaning an
    /// item allocated by TryPrepareAttack. The pooled list must be released on every exit.
    /// </summary>
    private bool TrySupplyAttackItem(Unit unit)
    {
        List<Item> availableItems = ReusableData.GetItemList();
        building.incomingStorageData.GetUnassignedItems(availableItems);
        int itemCount = availableItems.Count;
        while (itemCount-- > 0)
        {
            Item item = availableItems[itemCount];
            if (item.nextStorageLocation != null)
            {
                if (item.nextStorageLocation.storageBlock.entityStorage == building.productionIncomingStorageData)
                {
                    unit.FetchItem(item);
                    ReusableData.Release(availableItems);
                    return true;
                }
            }
        }

        ReusableData.Release(availableItems);
        return false;
    }

    /// <summary>
    /// Same as TrySupplyAttackItem, but it looks for items headed to repair storage, or to
    /// construction storage for buildings without one.
    /// </summary>
    private bool TrySupplyRepairItem(Unit unit)
    {
        List<Item> availableItems = ReusableData.GetItemList();
        building.incomingStorageData.GetUnassignedItems(availableItems);
        int itemCount = availableItems.Count;
        while (itemCount-- > 0)
        {
            Item item = availableItems[itemCount];
            if (item.nextStorageLocation != null)
            {
                if (building.repairStorageData != null && item.nextStorageLocation.storageBlock.entityStorage == building.repairStorageData)
                {
                    unit.FetchItem(item);
                    ReusableData.Release(availableItems);
                    return true;
                }
                else if (building.constructionStorageData != null && item.nextStorageLocation.storageBlock.entityStorage == building.constructionStorageData)
                {
                    unit.FetchItem(item);
                    ReusableData.Release(availableItems);
                    return true;
                }
            }
        }

        // When there is nothing left to fetch and no full batch is waiting in storage, the state
        // drops back to IDLE so the next idle check can prepare a fresh batch.
        if (this.repairState == RepairState.PREPARING && !TryRepairUnitHeadToProduction(unit))
        {
            this.SetRepairState(RepairState.IDLE);
        }

        ReusableData.Release(availableItems);
        return false;
    }

    public void SetRepairEnabled(bool isOn)
    {
        if (this.isRepairEnabled == isOn)
        {
            return;
        }

        this.isRepairEnabled = isOn;

        if (this.onRepairEnabledChanged != null)
        {
            this.onRepairEnabledChanged(this.isRepairEnabled);
        }
    }

    public bool IsRepairEnabled()
    {
        return isRepairEnabled;
    }
    
    private void SetRepairState(RepairState newRepairState)
    {
        this.repairState = newRepairState;
    }

    /// <summary>
    /// Per-repair amount scaled by the owner's multiplier and floored. Under capture repair it is
    /// scaled again: 20 × 1.5 gives 30, and then × 0.5 gives 15.
    /// </summary>
    public int GetHitPointRepairAmount()
    {
        int finalAmount = Mathf.FloorToInt(GetInfo().hitPointsPerRepair * building.ownerData.owner.GetRepairHitPointMultiplier());

        if (captureState == CaptureState.UNDER_REPAIR)
        {
            finalAmount = Mathf.FloorToInt(finalAmount *
                                           Game.instance.codex.globalInfo.collapsingMilitaryBuildingRepairMultiplier);
        }
        return finalAmount;
    }

    public float GetRepairRate()
    {
        return GetRepairProcessTime().ToGameDayRateFromSeconds();
    }
    
    public float GetHitPointRepairRate()
    {
        return GetRepairProcessTime().ToGameDayRateFromSeconds() * GetHitPointRepairAmount();
    }

    /// <summary>
    /// The boost factor shortens the repair, so a factor of 2 halves it.
    /// </summary>
    public float GetRepairProcessTime()
    {
        return GetInfo().repairTime / building.GetBoostFactor();
    }

    /// <summary>
    /// All or nothing: every repair requirement must be found in full among unassigned stored
    /// items, or nothing is allocated and the state stays IDLE. On success the items go to repair
    /// storage, falling back to construction storage.
    /// </summary>
    private bool TryPrepareRepair(Unit unit)
    {
        if (!this.DoesNeedRepair())
        {
            return false;
        }

        if (!IsRepairEnabled())
        {
            return false;
        }

        List<Item> availableItems = ReusableData.tempItems;
        availableItems.Clear();

        int amountNeeded = 0;
        BuildingMilitaryDataInfo info = GetInfo();

        int numRepairItemReqs = info.repairItemRequirements.Count;
        while (numRepairItemReqs-- > 0)
        {
            BuildingMilitaryRepairRequirement repairItemRequirement = info.repairItemRequirements[numRepairItemReqs];
            if (repairItemRequirement.itemTypeId != ItemID._NONE)
            {
                amountNeeded = repairItemRequirement.amount;
                if (!building.incomingStorageData.TryFindUnassignedStoredItems(repairItemRequirement.itemTypeId, ref amountNeeded, availableItems))
                {
                    return false;
                }
            }
        }

        SetRepairState(RepairState.PREPARING);

        int itemCount = availableItems.Count;
        while (itemCount-- > 0)
        {
            if (building.repairStorageData != null)
            {
                building.repairStorageData.AllocateItem(availableItems[itemCount], true);
            }
            else
            {
                building.constructionStorageData.AllocateItem(availableItems[itemCount], true);
            }
        }

        return true;
    }

    /// <summary>
    /// True when repair or construction storage already holds the full amount of every repair
    /// requirement.
    /// </summary>
    public bool TryRepairUnitHeadToProduction(Unit unit)
    {
        List<Item> availableItems = ReusableData.tempItems;
        availableItems.Clear();

        int amountNeeded = 0;
        BuildingMilitaryDataInfo info = GetInfo();

        int numRepairItemReqs = info.repairItemRequirements.Count;
        while (numRepairItemReqs-- > 0)
        {
            BuildingMilitaryRepairRequirement repairItemRequirement = info.repairItemRequirements[numRepairItemReqs];
            if (repairItemRequirement.itemTypeId != ItemID._NONE)
            {
                amountNeeded = repairItemRequirement.amount;
                if (building.repairStorageData != null)
                {
                    if (!building.repairStorageData.TryFindStoredItems(repairItemRequirement.itemTypeId, ref amountNeeded, availableItems))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!building.constructionStorageData.TryFindStoredItems(repairItemRequirement.itemTypeId, ref amountNeeded, availableItems))
                    {
                        return false;
                    }
                }
            }
        }

        return true;
    }

    private void SendRepairUnitToWork(Unit unit)
    {
        unit.HeadToWork();
        SetRepairState(RepairState.PREPARED);
    }

    /// <summary>
    /// Consumes the whole repair batch and starts the timed repair. When less damage remains than
    /// one repair restores, the time and amount shrink proportionally: 100 maximum, 90 current and
    /// 25 per repair gives 10 points in 0.4 of the time. Burning is cancelled after that need is
    /// measured, so it uses the burned-down health that CancelBurning fixes in place.
    /// </summary>
    public bool OnRepairUnitReachWork(Unit unit)
    {
        if (building.repairStorageData != null)
        {
            List<Item> availableItems = ReusableData.GetItemList();
            building.repairStorageData.GetAllStoredItems(availableItems);
            int itemCount = availableItems.Count;
            while (itemCount-- > 0)
            {
                building.ConsumeItem(availableItems[itemCount]);
            }
            
            ReusableData.Release(availableItems);
        }
        else if (building.constructionStorageData != null)
        {
            List<Item> availableItems = ReusableData.GetItemList();
            building.constructionStorageData.GetAllStoredItems(availableItems);
            int itemCount = availableItems.Count;
            while (itemCount-- > 0)
            {
                building.ConsumeItem(availableItems[itemCount]);
            }
            
            ReusableData.Release(availableItems);
        }

        float processTime = this.GetRepairProcessTime();

        int neededHitPoints = GetTotalHitPoints() - GetCurrentHitPoints();
        currentRepairHitPoints = GetHitPointRepairAmount();
        Debug.LogFormat("needed: {0}, repairPoints: {1}, processTime: {2}", neededHitPoints, currentRepairHitPoints, processTime);
        if (neededHitPoints < currentRepairHitPoints)
        {
            processTime *= neededHitPoints / (float) currentRepairHitPoints;
            currentRepairHitPoints = neededHitPoints;
            Debug.LogFormat("ADJ processTime: {0}", processTime);
        }

        unit.StartWorkerProcessing(processTime, Unit.SubState._NONE);
        
        CancelBurning();
        
        SetRepairState(RepairState.PROCESSING);

        if (this.onRepairStateChanged != null)
        {
            this.onRepairStateChanged(true);
        }

        CheckRepairItemDemands();

        return true;
    }

    private void CheckRepairItemDemands()
    {
        // Counts how many repair cycles the missing health needs, rounded up and capped at 4. For
        // example, 60 missing at 15 per repair gives 4, and 70 missing also gives 4. For each item
        // type, that figure minus what is incoming, stored and already demanded is requested.
        int amountFactor = Mathf.CeilToInt((GetTotalHitPoints() - (currentHitPoints + currentRepairHitPoints)) / (float) GetHitPointRepairAmount());
        if (amountFactor > 4)
        {
            amountFactor = 4;
        }
        
        foreach (BuildingMilitaryRepairRequirement repairItemRequirement in GetInfo().repairItemRequirements)
        {
            int amountAlreadyStored = 0;
            if (building.repairStorageData != null)
            {
                amountAlreadyStored = building.repairStorageData.GetTotalAmountOfItem(repairItemRequirement.itemTypeId);
            }
            else
            {
                amountAlreadyStored = building.constructionStorageData.GetTotalAmountOfItem(repairItemRequirement.itemTypeId);
            }
            int amountStored = building.incomingStorageData.GetTotalAmountOfItem(repairItemRequirement.itemTypeId) + amountAlreadyStored + building.GetItemDemandCountForItem(repairItemRequirement.itemTypeId, ItemDemandBase.SourceType.Repair);
            int amountNeeded = amountFactor - amountStored;
            if (amountNeeded > 0)
            {
                building.ownerData.owner.DemandItem(building, repairItemRequirement.itemTypeId, amountNeeded, ItemDemandBase.SourceType.Repair);
            }
        }     
    }

    /// <summary>
    /// Adds the repaired hit points, clamped to the maximum. A captured building that reaches full
    /// health moves on to SOLDIER_EN_ROUTE first, so only a still-collapsing building schedules the
    /// burn to restart after burnRestartTime.
    /// </summary>
    public void OnCompleteRepair()
    {
        currentHitPoints += currentRepairHitPoints;
        
        this.currentRepairHitPoints = 0;

        if (this.currentHitPoints >= GetTotalHitPoints())
        {
            currentHitPoints = GetTotalHitPoints();
            if (building.isCaptured)
            {
                OnCaptureFullyRepaired();
            }
        }
        SetRepairState(RepairState.IDLE);
        if (captureState == CaptureState.UNDER_REPAIR)
        {
            building.timestampData.MarkNextTimestamp(TimestampAction.BUILDING_CAPTURE_RESTART_BURN, GetInfo().burnRestartTime);
        }

        building.ForceUtilityIdleCheck();
        
        building.AddEvent(EntityEvent.Type.MilitaryUpdateHitPoints);

        if (this.onHitPointsChanged != null)
        {
            this.onHitPointsChanged(false);
        }
        if (this.onRepairStateChanged != null)
        {
            this.onRepairStateChanged(false);
        }
    }

    public ItemID GetRepairItemTypeId()
    {
        return lastRepairItemTypeId;
    }
    
    public float GetRepairProgress()
    {
        if (this.repairState != RepairState.PROCESSING)
        {
            return 0f;
        }
        if (this.repairUnit != null)
        {
            return this.repairUnit.GetProgress();
        }
        
        return 0f;
    }

    /// <summary>
    /// Compares stored hit points only, so a repair in progress still counts as needed until it
    /// completes.
    /// </summary>
    public bool DoesNeedRepair()
    {
        return this.currentHitPoints < GetInfo().hitPoints;
    }

    /// <summary>
    /// Any non-IDLE state counts as repairing, including PREPARING while items are still being
    /// fetched.
    /// </summary>
    public bool IsRepairing()
    {
        return this.repairState != RepairState.IDLE;
    }

    public bool IsRepairRateBoosted()
    {
        return building.HasProximityBoost() || building.ownerData.owner.GetRepairHitPointMultiplier() > 1f;
    }

    /// <summary>
    /// Keeps the newest 40 entries; adding a 41st drops the oldest.
    /// </summary>
    public void AddInteractionLog(BuildingMilitaryInteractionLogEntry logEntry)
    {
        this.interactionLogs.Enqueue(logEntry);
        if (this.interactionLogs.Count > 40)
        {
            this.interactionLogs.Dequeue();
        }
        
        if (this.onInteractionLogsChanged != null)
        {
            this.onInteractionLogsChanged();
        }
    }

    /// <summary>
    /// Writes every field in a fixed order that Deserialise must read back identically. Entity
    /// references are written as uids, or -1 when empty.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(this.repairState, buffer, offset);
        offset = DataEncoder.Encode(this.attackState, buffer, offset);
        offset = DataEncoder.Encode(this.captureState, buffer, offset);
        
        offset = DataEncoder.Encode(this.currentHitPoints, buffer, offset);
        
        offset = DataEncoder.EncodePlayerDict(this.shouldAttackPlayerDict, buffer, offset);
        
        offset = DataEncoder.Encode(this.zzz_loadedAttackItem != null ? this.zzz_loadedAttackItem.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.currentClosestEnemyBuilding != null ? this.currentClosestEnemyBuilding.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.priorityBuildingToAttack != null ? this.priorityBuildingToAttack.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.currentFireTargetBuilding != null ? this.currentFireTargetBuilding.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.soldierUnit != null ? this.soldierUnit.uid : -1, buffer, offset);
        offset = DataEncoder.Encode(this.repairUnit != null ? this.repairUnit.uid : -1, buffer, offset);

        offset = DataEncoder.Encode(this.interactionLogs, buffer, offset);
        
        offset = DataEncoder.Encode(this.hasSoldierOccupied, buffer, offset);
        offset = DataEncoder.Encode(this.isTerritoryOccupationComplete, buffer, offset);
        
        offset = DataEncoder.EncodeEntities(this.allBuildingsInRange, buffer, offset);
        offset = DataEncoder.EncodeEntities(this.attackBuildingsHash, buffer, offset);

        offset = DataEncoder.Encode(this.levelProjectileTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.currentFiringProjectileTypeId, buffer, offset);
        offset = DataEncoder.Encode(this.lastRepairItemTypeId, buffer, offset);
        
        offset = DataEncoder.Encode(this.ownershipGrowthFactor, buffer, offset);
        offset = DataEncoder.Encode(this.isAttackEnabled, buffer, offset);
        offset = DataEncoder.Encode(this.isRepairEnabled, buffer, offset);
        offset = DataEncoder.Encode(this.hasShownAttackedNotification, buffer, offset);
        offset = DataEncoder.Encode(this.hasEnemyBuildingsInRange, buffer, offset);

        offset = DataEncoder.Encode(this.burnStartTick, buffer, offset);
        offset = DataEncoder.Encode(this.burnCompletionTick, buffer, offset);
        
        offset = DataEncoder.Encode(this.currentRepairHitPoints, buffer, offset);
        
        return base.Serialise(buffer, offset);
    }
    
    /// <summary>
    /// Reads fields in the same order as Serialise. Fields gated by bundle version are skipped for
    /// older data and keep their initial values, such as isAttackEnabled staying true. Decoded uids
    /// are resolved later in OnPostDeserialise.
    /// </summary>
    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out this.repairState, buffer, offset);
        offset = DataEncoder.Decode(out this.attackState, buffer, offset);
        if (Game.instance.currentBundleVersion >= 295)
        {
            offset = DataEncoder.Decode(out this.captureState, buffer, offset);
        }
        
        offset = DataEncoder.Decode(out this.currentHitPoints, buffer, offset);

        offset = DataEncoder.DecodePlayerDict(out this.ppShouldAttackPlayerIdDict, buffer, offset);
        
        offset = DataEncoder.Decode(out this.ppLoadedAttackItemUId, buffer, offset);
        if (Game.instance.currentBundleVersion >= 244)
        {
            offset = DataEncoder.Decode(out this.ppCurrentClosestEnemyBuildingUId, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.ppPriorityBuildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.ppCurrentFireTargetBuildingUId, buffer, offset);
        offset = DataEncoder.Decode(out this.ppSoldierUnitUId, buffer, offset);
        offset = DataEncoder.Decode(out this.ppRepairUnitUId, buffer, offset);
        
        offset = DataEncoder.Decode(out this.interactionLogs, buffer, offset);

        offset = DataEncoder.Decode(out this.hasSoldierOccupied, buffer, offset);
        if (Game.instance.currentBundleVersion >= 750)
        {
            offset = DataEncoder.Decode(out this.isTerritoryOccupationComplete, buffer, offset);
        }

        offset = DataEncoder.DecodeEntities(out this.ppOtherBuildingsInRangeUIds, buffer, offset);
        offset = DataEncoder.DecodeEntities(out this.ppAttackBuildingUIdsHash, buffer, offset);

        if (Game.instance.currentBundleVersion >= 318)
        {
            offset = DataEncoder.Decode(out this.levelProjectileTypeId, buffer, offset);
        }
        offset = DataEncoder.Decode(out this.currentFiringProjectileTypeId, buffer, offset);
        offset = DataEncoder.Decode(out this.lastRepairItemTypeId, buffer, offset);
        if (Game.instance.currentBundleVersion >= 135)
        {
            offset = DataEncoder.Decode(out this.ownershipGrowthFactor, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 241)
        {
            offset = DataEncoder.Decode(out this.isAttackEnabled, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 239)
        {
            offset = DataEncoder.Decode(out this.isRepairEnabled, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 301)
        {
            offset = DataEncoder.Decode(out this.hasShownAttackedNotification, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 357)
        {
            offset = DataEncoder.Decode(out this.hasEnemyBuildingsInRange, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 434)
        {
            offset = DataEncoder.Decode(out this.burnStartTick, buffer, offset);
        }
        if (Game.instance.currentBundleVersion >= 432)
        {
            offset = DataEncoder.Decode(out this.burnCompletionTick, buffer, offset);
        }
        // This field is present in two separate version ranges, so bundles between those ranges
        // skip it and keep zero.
        if (Game.instance.currentBundleVersion >= 1340 || (Game.instance.currentBundleVersion >= 1244 && Game.instance.currentBundleVersion <= 1300))
        {
            offset = DataEncoder.Decode(out this.currentRepairHitPoints, buffer, offset);
        }
        
        return base.Deserialise(buffer, offset);
    }
}
