/*
 * Scores one candidate coordinate for military expansion. OnCreation stores the player, the
 * coordinate and its distance to the headquarters. Process, called with the military job, drops
 * targets that no longer touch the player's territory or sit too close to a military building. It
 * re-surveys at most once every 5000 ticks, counting non-owned tiles within watchtower range plus
 * five, and then CalculatePriority turns those counts into weighting. RegisterFailedBuildAttempt
 * decides whether the next Process keeps the target. The player reference is not serialised and
 * must be restored through OnPostDeserialise.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class AI2MilitaryExpansionTarget : ObjectCacheItem, ISerialisable
{
    public enum ProcessResult
    {
        PROCESSED,
        DEFERRED,
        SHOULD_REMOVE,
    }
    public FloorIntVector2 coord;
	/// <summary>
	/// Set to 9999999 when the player has no headquarters. That puts the target in the lowest
	/// enemy-tile multiplier band.
	/// </summary>
	private float distanceToHQ;
	public int weighting;
	public int openLandTilesAmount;
	public int enemyLandTilesAmount;
    public int enemyBuildingAmount;
	public bool hasEnemyHeadquarters;
	public int fishingTilesAmount;
	public int treeAmount;
    public Dictionary <NaturalResourceID, int> naturalResourcesAmountDict = new Dictionary <NaturalResourceID, int>(NaturalResourceIDComparer.instance);
    /// <summary>
    /// -1 means the target was never processed, or was reset or forced to recheck. In that case the
    /// 5000-tick deferral is skipped.
    /// </summary>
    public int lastProcessedTick = -1;
    public int lastAttemptedBuildTick = -1;
    public bool shouldReattemptBuild = true;
	private Player player;
    /// <summary>
    /// Building uids already counted during the current survey, so a building seen on several tiles
    /// adds to enemyBuildingAmount only once.
    /// </summary>
    private HashSet <int> checkedEnemyBuildingUIdHash = new HashSet <int>();
    /// <summary>
    /// Used by VerifyTerritory, scaled by 3.
    /// </summary>
    private static List <FloorIntVector2> verifyTerritoryDirs = new List<FloorIntVector2>
    {
        FloorIntVector2.NORTH_WEST,
        FloorIntVector2.NORTH_EAST,
        FloorIntVector2.SOUTH_WEST,
        FloorIntVector2.SOUTH_EAST,
    };
	public void OnCreation(Player player, FloorIntVector2 coord)
	{
		this.player = player;
		this.coord = coord;
        if (player.headquarters != null)
        {
            distanceToHQ = FloorIntVector2.Distance(coord, player.headquarters.occupierData.mainBaseLayer.coord);
        }
        else
        {
            distanceToHQ = 9999999;
        }
	}
    public void OnPostDeserialise(Player player)
	{
		this.player = player;
	}
	/// <summary>
	/// The two lists are read in parallel by index. A retry is allowed only if some Tile_Occupied
	/// or Entrance_Occupied entry names a Tree or NaturalResource entity. Any other failure, or an
	/// empty list, sets shouldReattemptBuild to false, so the next Process returns SHOULD_REMOVE.
	/// </summary>
	public void RegisterFailedBuildAttempt(List <ValidityResultType> validityResultTypes, List <int> validityResultEntityUIds)
	{
        var tmpShouldReattemptBuild = false;
        for (int i = 0, iLen = validityResultTypes.Count; i < iLen; i++)
        {
            var validityResultType = validityResultTypes[i];
            if (validityResultType == ValidityResultType.Tile_Occupied || validityResultType == ValidityResultType.Entrance_Occupied)
            {
                var entity = Game.instance.GetEntityByUId<Entity>(validityResultEntityUIds[i]);
                if (entity is Tree || entity is NaturalResource)
                {
                    tmpShouldReattemptBuild = true;
                    break;
                }
            }
        }
        this.lastAttemptedBuildTick = Game.instance.gameTick;
        this.shouldReattemptBuild = tmpShouldReattemptBuild;
	}
	public AI2MilitaryExpansionTarget.ProcessResult Process(AI2CheckMilitaryJob job)
    {
        if (!this.shouldReattemptBuild)
        {
            return AI2MilitaryExpansionTarget.ProcessResult.SHOULD_REMOVE;
        }

        if (!VerifyTerritory())
        {
            return AI2MilitaryExpansionTarget.ProcessResult.SHOULD_REMOVE;
        }

        // Example: a target processed at tick 10000 returns DEFERRED for every call before tick
        // 15000.
        if (lastProcessedTick > -1 && Game.instance.gameTick - lastProcessedTick < 5000)
        {
            return AI2MilitaryExpansionTarget.ProcessResult.DEFERRED;
        }
		// Reset comes after the deferral check, because it clears lastProcessedTick to -1. A
		// DEFERRED or early SHOULD_REMOVE result keeps the counts of the last survey.
		Reset();

        // A target lies too close if it is within half of each non-harbour, non-colony-ship
        // military building's ownership range times the codex factor. Example: range 10 and factor
        // 1.6 give a radius of 8.
        float buildingMinDistanceFactor = Game.instance.codex.genericBuildingInfo.aiMilitaryBuildingMinimumDistanceFactor;
        int cnt = this.player.militaryBuildingDatas.Count;
        while (cnt-- > 0)
        {
            var militaryBuilding = this.player.militaryBuildingDatas[cnt].building;
            if (!militaryBuilding.IsHarbour() && militaryBuilding.typeId != BuildingID.Colony_Ship)
            {
                var testRadius = militaryBuilding.militaryData.GetInfo().ownershipRange * buildingMinDistanceFactor * 0.5f;
                if (FloorIntVector2.CheapDistanceCheck(militaryBuilding.militaryData.coreLayer.coord, coord, testRadius))
                {
                    return AI2MilitaryExpansionTarget.ProcessResult.SHOULD_REMOVE;
                }
            }
        }
        
        var startLayer = Game.instance.floorData.GetFloorTile(coord);
        // Stays at 99999 if no dry, non-owned tile is found, which leads to SHOULD_REMOVE below.
        float minDistFromLand = 99999;
    
        var watchtowerInfo = BuildingID.Watchtower.ToInfo().GetAgeCompInfo<BuildingMilitaryDataInfo>(Age.LEVEL_1, EntityDataComponent.TypeID.Building_Military);
        // Example: an ownership range of 8.4 rounds to 8, giving a radius of 13. That scans a 27
        // by 27 square, cut down to a circle by CheapDistanceCheck.
        int militaryBldgRadius = Mathf.RoundToInt(watchtowerInfo.ownershipRange) + 5;
        int militaryBldgPower = watchtowerInfo.ownershipPower;
        // With zero ownership power nothing is surveyed, minDistFromLand stays at 99999, and the
        // target is removed.
        if (militaryBldgPower > 0)
        {
            for (int i = -militaryBldgRadius; i <= militaryBldgRadius; i++)
            {
                for (int j = -militaryBldgRadius; j <= militaryBldgRadius; j++)
                {
                    var coord = startLayer.coord + new FloorIntVector2(i, j);
                    var tile = Game.instance.floorData.GetFloorTile(coord);
                    if (tile != null)
                    {
                        if (FloorIntVector2.CheapDistanceCheck(startLayer.coord, coord, militaryBldgRadius))
                        {
                            // Only tiles not owned by this player are counted; owned tiles add
                            // nothing.
                            if (tile.owner == null || tile.owner != player)
                            {				
                                FloorTileLayer layer = tile.GetLandLayer();
                                if (!layer.IsBelowWater())
                                {
                                    float dist = FloorIntVector2.VeryCheapDistance(startLayer.coord, coord);
                                    if (dist < minDistFromLand)
                                    {
                                        minDistFromLand = dist;
                                    }
                                }
                                {
                                    MountainNaturalResourceMine mountainNaturalResourceMine;
                                    NaturalResource naturalResource;
                                    Tree tree;
                                    // Each mine whose base tile is not ours adds 999 to its
                                    // resource type. That total is capped at 10 in
                                    // CalculatePriority.
                                    if (layer.HasOccupier<MountainNaturalResourceMine>(out mountainNaturalResourceMine))
                                    {
                                        if (mountainNaturalResourceMine.occupierData.mainBaseLayer.parentTile.owner != this.player)
                                        {
                                            int val;
                                            naturalResourcesAmountDict.TryGetValue(mountainNaturalResourceMine.naturalResourceTypeId, out val);
                                            naturalResourcesAmountDict[mountainNaturalResourceMine.naturalResourceTypeId] = val + 999;
                                        }
                                    }
                                    else if (layer.HasOccupier<NaturalResource>(out naturalResource))
                                    {
                                            int val;
                                            naturalResourcesAmountDict.TryGetValue(naturalResource.typeId, out val);
                                            naturalResourcesAmountDict[naturalResource.typeId] = val + naturalResource.amount;
                                    }
                                    else if (layer.HasOccupier<Tree>(out tree))
                                    {
                                        treeAmount++;
                                    }
                                }
                                // A tile counts as open land when it is dry and its maxSlope is
                                // below 8.
                                if (!layer.IsBelowWater() && layer.maxSlope < 8)
                                {
                                    openLandTilesAmount++;
                                }

                                // From here on, layer is the tile's top water layer, and the
                                // enemy-building check below also runs on it.
                                layer = tile.GetTopWaterLayer();
                                if (layer.HasEnvironmentOccupier(EntityInfo.Type.WATER_CONTENT))
                                {
                                    fishingTilesAmount++;
                                }

                                if (tile.owner != null && tile.owner != this.player)
                                {
                                    enemyLandTilesAmount++;

                                    Building building;
                                    if (layer.HasOccupier(out building))
                                    {
                                        bool added = checkedEnemyBuildingUIdHash.Add(building.uid);
										if (added)
										{
											// A Colony_Ship on an enemy tile sets
											// hasEnemyHeadquarters, which adds 50000 in
											// CalculatePriority.
											if (building.typeId == BuildingID.Colony_Ship)
											{
												hasEnemyHeadquarters = true;
											}
											enemyBuildingAmount++;
										}
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // Removes the target when the nearest dry, non-owned tile is more than 7 units away by
        // VeryCheapDistance.
        if (minDistFromLand > 7)
        {
            return AI2MilitaryExpansionTarget.ProcessResult.SHOULD_REMOVE;
        }

		CalculatePriority(job, player);

		// Set only on the PROCESSED path, which starts the next 5000-tick deferral window.
		lastProcessedTick = Game.instance.gameTick;
        return AI2MilitaryExpansionTarget.ProcessResult.PROCESSED;
    }
    public void ForceRecheck()
	{
        lastProcessedTick = -1;
	}
	/// <summary>
	/// Returns true if any of the four diagonal points three steps from coord is owned by the
	/// player. For example, for NORTH_EAST it checks coord + NORTH_EAST * 3.
	/// </summary>
	private bool VerifyTerritory()
	{
        int dist = 3;
        foreach (var dir in verifyTerritoryDirs)
        {
            var layer = Game.instance.floorData.GetFloorTile(coord + (dir * dist));
            if (layer != null)
            {
                if (layer.owner == player)
                {
                    return true;
                }
            }
        }
        return false;
	}
    /// <summary>
    /// Clears only the survey results and lastProcessedTick. weighting, distanceToHQ,
    /// lastAttemptedBuildTick and shouldReattemptBuild are left as they are.
    /// </summary>
    private void Reset()
	{
		openLandTilesAmount = 0;
		enemyLandTilesAmount = 0;
        enemyBuildingAmount = 0;
		hasEnemyHeadquarters = false;
		fishingTilesAmount = 0;
		treeAmount = 0;
        naturalResourcesAmountDict.Clear();
		checkedEnemyBuildingUIdHash.Clear();
		lastProcessedTick = -1;
	}
    /// <summary>
    /// Also restores shouldReattemptBuild and drops the player, so a reused instance starts from a
    /// fresh state.
    /// </summary>
    public override void Release()
    {
		Reset();
        shouldReattemptBuild = true;
        player = null;
        base.Release();
    }
	/// <summary>
	/// Rebuilds weighting from zero. It adds enemy tiles times a distance multiplier (20 under 30,
	/// 10 under 60, otherwise 3), one per enemy building, 50000 for an enemy headquarters, terms
	/// for trees, fishing and resources, and open land divided by farmMinMultiplier. Example: at
	/// distance 40, 12 enemy tiles add 120.
	/// </summary>
	public void CalculatePriority(AI2CheckMilitaryJob militaryJob, Player player)
	{
        weighting = 0;

        var mult = 3;
        if (distanceToHQ < 30)
        {
            mult = 20;
        }
        else if (distanceToHQ < 60)
        {
            mult = 10;
        }
		weighting += enemyLandTilesAmount * mult;
        weighting += enemyBuildingAmount;
        if (hasEnemyHeadquarters)
        {
            weighting += 50000;
        }

		// Example: 20 trees with 15 available add 5 * 5 = 25 here, plus 20 * 2 = 40 on the next
		// line.
		weighting += Mathf.FloorToInt(Mathf.Max(0f, this.treeAmount - player.availableTreeCount)) * 5;
        // and this lets the ai know it needs to go after trees
        weighting += treeAmount * 2;

		weighting += fishingTilesAmount * 10;

		foreach (var kvp in naturalResourcesAmountDict)
		{
			int availableNatResCount = player.availableNaturalResourceCount[kvp.Key];
			int itemQuantity = player.itemQuantityDict[Game.instance.codex.GetItemByNaturalResourceId(kvp.Key)];
			// Need falls as the player's available and stocked amounts rise. Example: 30 available
			// and 20 stocked with an importance factor of 2 gives 100. A mine's 999 is capped to
			// 10, which adds 1000. Negative products add nothing.
			var prioMult = 100 - availableNatResCount - itemQuantity;
			{
				prioMult *= militaryJob.naturalResourceImportanceFactorDict[kvp.Key];
				var val = kvp.Value;
				if (val > 10)
				{
					val = 10;
				}
				weighting += Mathf.Max(0, val * prioMult);
			}
		}

        const float defaultFarmMinMultiplier = 30f;
        float farmMinMultiplier = defaultFarmMinMultiplier;
        // With fewer than 30 fertile layers the divisor becomes max(1, count) / 2, which makes
        // open land worth more. Example: 10 fertile layers give a divisor of 5, so 60 open tiles
        // add 12. With 0 fertile layers the divisor is 0.5, doubling the open-land count.
        if (player.availableFertileLayersCount < 30)
        {
            farmMinMultiplier = Mathf.Max(1, player.availableFertileLayersCount) / 2f;
        }
		weighting += Mathf.CeilToInt(openLandTilesAmount / farmMinMultiplier);
	}
    /// <summary>
    /// Recomputes each resource's contribution the way CalculatePriority does, for ToString. It
    /// fetches the CheckMilitary job from player.ai2 for every entry.
    /// </summary>
    string GetNatResStr()
    {
		var builder = new StringBuilder();
		foreach (var kvp in this.naturalResourcesAmountDict)
		{
			int availableNatResCount = player.availableNaturalResourceCount[kvp.Key];
			var prioMult = 100 - availableNatResCount - player.itemQuantityDict[Game.instance.codex.GetItemByNaturalResourceId(kvp.Key)];
			var militaryJob = player.ai2.GetJob<AI2CheckMilitaryJob>(AI2Job.Type.CheckMilitary);
			prioMult *= militaryJob.naturalResourceImportanceFactorDict[kvp.Key];
			var val = kvp.Value;
			if (val > 10)
			{
				val = 10;
			}
			int dist = Mathf.Max(0, val * prioMult);
			builder.AppendFormat("{0}:{1}, ", kvp.Key, dist);
		}
        return builder.ToString();
    }
	public override string ToString()
	{
		return ReusableData.FormatString("AITerritoryExpansionWeighting{0}[{7}], P:{1}, openLand:{2}, enemy:{3}, fishingTiles:{4}, trees:{5}, nat res:{6}, lastProcessedTick:{7}", coord, weighting, openLandTilesAmount, enemyLandTilesAmount, fishingTilesAmount, treeAmount, GetNatResStr(), lastProcessedTick);
	}
    /// <summary>
    /// Field order must match Deserialise exactly. treeAmount and the uid hash are not written.
    /// </summary>
    public int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(coord, buffer, offset);
        offset = DataEncoder.Encode(distanceToHQ, buffer, offset);
        offset = DataEncoder.Encode(weighting, buffer, offset);
        offset = DataEncoder.Encode(openLandTilesAmount, buffer, offset);
        offset = DataEncoder.Encode(enemyLandTilesAmount, buffer, offset);
        offset = DataEncoder.Encode(enemyBuildingAmount, buffer, offset);
        offset = DataEncoder.Encode(hasEnemyHeadquarters, buffer, offset);
        offset = DataEncoder.Encode(fishingTilesAmount, buffer, offset);
        offset = DataEncoder.Encode(naturalResourcesAmountDict, buffer, offset);
        offset = DataEncoder.Encode(lastAttemptedBuildTick, buffer, offset);
        offset = DataEncoder.Encode(lastProcessedTick, buffer, offset);
        offset = DataEncoder.Encode(shouldReattemptBuild, buffer, offset);
        return offset;
    }
    /// <summary>
    /// Fields behind a bundle-version gate are not read when the version is lower, and keep their
    /// current values.
    /// </summary>
    public int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out coord, buffer, offset);
        if (Game.instance.currentBundleVersion >= 832)
        {
            offset = DataEncoder.Decode(out distanceToHQ, buffer, offset);
        }
        offset = DataEncoder.Decode(out weighting, buffer, offset);
        offset = DataEncoder.Decode(out openLandTilesAmount, buffer, offset);
        offset = DataEncoder.Decode(out enemyLandTilesAmount, buffer, offset);
        if (Game.instance.currentBundleVersion >= 301)
        {
            offset = DataEncoder.Decode(out enemyBuildingAmount, buffer, offset);
            offset = DataEncoder.Decode(out hasEnemyHeadquarters, buffer, offset);
        }
        offset = DataEncoder.Decode(out fishingTilesAmount, buffer, offset);
        offset = DataEncoder.Decode(out naturalResourcesAmountDict, buffer, offset);
        if (Game.instance.currentBundleVersion >= 260)
        {
            offset = DataEncoder.Decode(out lastAttemptedBuildTick, buffer, offset);
            offset = DataEncoder.Decode(out lastProcessedTick, buffer, offset);
            offset = DataEncoder.Decode(out shouldReattemptBuild, buffer, offset);
        }
        return offset;
    }
}
