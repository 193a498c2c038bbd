/*
 * Describes which natural resources a resource-collector building can mine, along with its radius
 * and remove amount, and writes all of it to a byte buffer. The mineable list is the only source
 * of truth, and the two dictionaries are lookup caches built from it on demand, one by resource id
 * and one by group id. CanMineNaturalResourceTypeId goes through the id cache.
 * GetBuildingAgeForNaturalResourceTypeId uses that check on every surface miner building in the
 * codex to find the earliest age at which the resource can be mined. The order of fields in
 * Serialise must match the order Deserialise reads them in.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;

public class BuildingProductionResourceCollectorDataInfo : BuildingProductionDataInfo
{
	public int radius;
	public int removeAmount;
	
    /// <summary>
    /// Per-resource entries that are serialised, and the source from which both lookup dictionaries
    /// are filled.
    /// </summary>
    public List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo> mineableNaturalResourceInfos =
        new List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>();

    /// <summary>
    /// Cache keyed by resource id, compared through NaturalResourceIDComparer; it is filled by
    /// GetMineableNaturalResourceInfo only while it is empty.
    /// </summary>
    private Dictionary<NaturalResourceID, BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>
        mineableNaturalResourceInfoDict;
    
    /// <summary>
    /// One cached list per group id, each built the first time that group is requested.
    /// </summary>
    private Dictionary<int, List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>>
        mineableNaturalResourceInfosGroupIdDict;

    /// <summary>
    /// Ages in the order GetBuildingAgeForNaturalResourceTypeId tries them, so the earliest
    /// matching age wins.
    /// </summary>
    private List<Age> checkAges = new List<Age> { Age.LEVEL_1, Age.LEVEL_2, Age.LEVEL_3, Age.LEVEL_4, Age.LEVEL_5 };
    
    public BuildingProductionResourceCollectorDataInfo()
    {
	    mineableNaturalResourceInfos =
		    new List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>();
	    mineableNaturalResourceInfoDict =
		    new Dictionary<NaturalResourceID, BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>(NaturalResourceIDComparer.instance);
	    mineableNaturalResourceInfosGroupIdDict =
		    new Dictionary<int, List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>>();
	    checkAges = new List<Age>{ Age.LEVEL_1, Age.LEVEL_2, Age.LEVEL_3, Age.LEVEL_4, Age.LEVEL_5 };
	    // Sets the component type id that identifies this component kind.
	    typeId = EntityDataComponent.TypeID.Building_Production_Resource_Collector;
    }

    /// <summary>
    /// Clears the caller's set before refilling it, so no ids from earlier use remain; duplicate
    /// ids in the list collapse to one entry, and an empty list leaves the set empty.
    /// </summary>
    public void GetMineableNaturalResourceHash(ref HashSet<NaturalResourceID> resultHash)
    {
	    resultHash.Clear();
	    
	    foreach (var info in mineableNaturalResourceInfos)
	    {
		    resultHash.Add(info.naturalResourceTypeId);
	    }
    }

    /// <summary>
    /// On the first call for a group, the whole list is scanned and the matches are stored; later
    /// calls return that same list instance. For example, entries with groups 1, 2, 2 give two
    /// entries for group 2. An unknown group caches and returns an empty list, never null.
    /// </summary>
    public List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo> GetMineableNaturalResourceInfosByGroupId(
	    int groupId)
    {
	    if (!mineableNaturalResourceInfosGroupIdDict.ContainsKey(groupId))
	    {
		    mineableNaturalResourceInfosGroupIdDict[groupId] =
			    new List<BuildingProductionResourceCollectorDataMineableNaturalResourceInfo>();
		    foreach (var info in mineableNaturalResourceInfos)
		    {
			    if (info.groupId == groupId)
			    {
				    mineableNaturalResourceInfosGroupIdDict[groupId].Add(info);
			    }
		    }
	    }

	    return mineableNaturalResourceInfosGroupIdDict[groupId];
    }

    public BuildingProductionResourceCollectorDataMineableNaturalResourceInfo GetMineableNaturalResourceInfo(
	    NaturalResourceID naturalResourceTypeId)
    {
	    BuildingProductionResourceCollectorDataMineableNaturalResourceInfo info = null;
	    
	    // The cache is filled from the list only while it is empty; if two entries share an id,
	    // the later one overwrites the earlier one.
	    if (mineableNaturalResourceInfoDict.Count == 0)
	    {
		    foreach (var _info in mineableNaturalResourceInfos)
		    {
			    mineableNaturalResourceInfoDict[_info.naturalResourceTypeId] = _info;
		    }
	    }

	    // Returns null for a resource id that is not in the list.
	    if (!mineableNaturalResourceInfoDict.TryGetValue(naturalResourceTypeId, out info))
	    {
		    return null;
	    }

	    return info;
    }

    /// <summary>
    /// Ignores this instance's own list: for LEVEL_1 through LEVEL_5 in turn, it checks whether any
    /// codex surface miner has this component at that age and can mine the id. A building that
    /// lacks the component at that age counts as false. If no age matches, it returns _NONE.
    /// </summary>
    public Age GetBuildingAgeForNaturalResourceTypeId(NaturalResourceID naturalResourceTypeId)
	{
		foreach (var age in checkAges)
		{
			if (Game.instance.codex.surfaceMinerBuildings.Exists(_id => _id.ToInfo().GetAgeCompInfo<BuildingProductionResourceCollectorDataInfo>(age)?.CanMineNaturalResourceTypeId(naturalResourceTypeId) == true))
			{
				return age;
			}
		}

		return Age._NONE;
	}

	public bool CanMineNaturalResourceTypeId(NaturalResourceID naturalResourceTypeId)
	{
		return GetMineableNaturalResourceInfo(naturalResourceTypeId) != null;
	}
	
	public override int Serialise(byte[] buffer, int offset)
	{
		// The layout is radius, removeAmount, the list, then the base data; Deserialise reads them
		// in this same order.
		offset = DataEncoder.Encode(radius, buffer, offset);
		offset = DataEncoder.Encode(removeAmount, buffer, offset);
		offset = DataEncoder.EncodeList(mineableNaturalResourceInfos, buffer, offset);

		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out radius, buffer, offset);
		offset = DataEncoder.Decode(out removeAmount, buffer, offset);
		
		// Bundles older than 248 store no list, so the list read is skipped and the base data is
		// read from the current offset.
		if (Game.instance.currentBundleVersion >= 248)
		{
			offset = DataEncoder.DecodeList(out mineableNaturalResourceInfos, buffer, offset);
		}
		return base.Deserialise(buffer, offset);
	}
}

/// <summary>
/// One mineable resource entry: the resource id, the process time, the group it belongs to and the
/// amount harvested.
/// </summary>
public class BuildingProductionResourceCollectorDataMineableNaturalResourceInfo : ISerialisable
{
	public NaturalResourceID naturalResourceTypeId;
	public float processTime;
	public int groupId;

	/// <summary>
	/// Lets Unity load values saved under the old field name into harvestAmount.
	/// </summary>
	[FormerlySerializedAs("additionalHarvestAmount")]
	public int harvestAmount;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Encode(processTime, buffer, offset);
		offset = DataEncoder.Encode(groupId, buffer, offset);
		offset = DataEncoder.Encode(harvestAmount, buffer, offset);

		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out naturalResourceTypeId, buffer, offset);
		offset = DataEncoder.Decode(out processTime, buffer, offset);
		offset = DataEncoder.Decode(out groupId, buffer, offset);

		// Bundles older than 1391 have no harvestAmount, so it stays 0.
		if (Game.instance.currentBundleVersion >= 1391)
		{
			offset = DataEncoder.Decode(out harvestAmount, buffer, offset);
		}

		return offset;
	}
}
