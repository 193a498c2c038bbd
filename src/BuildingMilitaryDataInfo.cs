/*
 * Holds a building's combat data: ownership power and range, hit points, attack, firing timing and
 * locations, repair and burning. It encodes this data to a byte buffer, and Deserialise reads the
 * same sequence but checks the bundle version from Game.instance for each field added later. For
 * older bundles it reads single item IDs into the zzz fields where newer ones store requirement
 * objects. The write order differs from the declaration order, so both methods must be changed
 * together.
 */
using System.Collections.Generic;
using UnityEngine.Serialization;

public class BuildingMilitaryDataInfo : EntityDataComponentInfo {
    public int ownershipPower;
    public int ownershipRange;
    public int hitPoints;
    [Newtonsoft.Json.JsonIgnore]
    public ItemID zzz_attackItemTypeId = ItemID._NONE;
    public bool canBeAttacked = true;
    public bool canAttack = true;
    public int attackRange;
    /// <summary>
    /// From 239 on, this object holds the attack item in place of zzz_attackItemTypeId; below 239
    /// Deserialise does not touch it.
    /// </summary>
    public BuildingMilitaryAttackRequirement attackItemRequirement;
    public float preparingFireTime;
    public float fireTime;
    public float fireInterval;
    public int fireAmount;
    public float reloadTime;
    /// <summary>
    /// FormerlySerializedAs lets Unity load values saved under the old name armourDamageReduction.
    /// </summary>
    [FormerlySerializedAs("armourDamageReduction")]
    public float armourDamageReductionMultiplier;
    public List< Requirement> attackRequirements = new List< Requirement>();
    /// <summary>
    /// These defaults of 300 and 5 remain for bundles below 432 and 433 respectively, which do not
    /// contain the values.
    /// </summary>
    public float burnTime = 300;
    public float burnRestartTime = 5;
    public bool canRepair = true;
    public int hitPointsPerRepair;
    public List<BuildingMilitaryRepairRequirement> repairItemRequirements = new List<BuildingMilitaryRepairRequirement>();
    [Newtonsoft.Json.JsonIgnore]
    public List<ItemID> zzz_repairItemTypeIds = new List<ItemID>();
    public float repairTime;
    public List<BuildingMilitaryFireLocationOffset> fireLocations = new List<BuildingMilitaryFireLocationOffset>();
    public List<BuildingMilitaryFireLocationOffset> targetLocations = new List<BuildingMilitaryFireLocationOffset>();

    public BuildingMilitaryDataInfo() {
        typeId = EntityDataComponent.TypeID.Building_Military;
    }
    /// <summary>
    /// Attack requirements are written right after the attack item requirement, and fire and target
    /// locations come before the repair fields; Deserialise expects exactly this sequence.
    /// </summary>
    public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(ownershipPower, buffer, offset);
        offset = DataEncoder.Encode(ownershipRange, buffer, offset);
        offset = DataEncoder.Encode(hitPoints, buffer, offset);
        offset = DataEncoder.Encode(canBeAttacked, buffer, offset);
        offset = DataEncoder.Encode(canAttack, buffer, offset);
        offset = DataEncoder.Encode(attackRange, buffer, offset);
        offset = DataEncoder.EncodeObj(attackItemRequirement, buffer, offset);
        offset = DataEncoder.EncodeList(attackRequirements, buffer, offset);
        offset = DataEncoder.Encode(preparingFireTime, buffer, offset);
        offset = DataEncoder.Encode(fireTime, buffer, offset);
        offset = DataEncoder.Encode(fireInterval, buffer, offset);
        offset = DataEncoder.Encode(fireAmount, buffer, offset);
        offset = DataEncoder.Encode(reloadTime, buffer, offset);
        offset = DataEncoder.EncodeList(fireLocations, buffer, offset);
        offset = DataEncoder.EncodeList(targetLocations, buffer, offset);
        offset = DataEncoder.Encode(canRepair, buffer, offset);
        offset = DataEncoder.Encode(hitPointsPerRepair, buffer, offset);
        offset = DataEncoder.EncodeList(repairItemRequirements, buffer, offset);
        offset = DataEncoder.Encode(repairTime, buffer, offset);
        offset = DataEncoder.Encode(burnTime, buffer, offset);
        offset = DataEncoder.Encode(burnRestartTime, buffer, offset);
        return base.Serialise(buffer, offset);
    }
    public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out ownershipPower, buffer, offset);
        offset = DataEncoder.Decode(out ownershipRange, buffer, offset);
        offset = DataEncoder.Decode(out hitPoints, buffer, offset);
        // Below 270, canBeAttacked keeps its initial value of true.
        if( Game.instance.currentBundleVersion >= 270 ) {
            offset = DataEncoder.Decode(out canBeAttacked, buffer, offset);
        }
        offset = DataEncoder.Decode(out canAttack, buffer, offset);
        offset = DataEncoder.Decode(out attackRange, buffer, offset);
        // The < 239 and ≥ 239 checks are exclusive, so exactly one of the two attack-item forms is
        // read.
        if( Game.instance.currentBundleVersion < 239 ) {
            offset = DataEncoder.Decode(out zzz_attackItemTypeId, buffer, offset);
        }
        if( Game.instance.currentBundleVersion >= 239 ) {
            offset = DataEncoder.DecodeObj(out attackItemRequirement, buffer, offset);
        }
        if( Game.instance.currentBundleVersion >= 248 ) {
            // Below 248, attackRequirements stays the empty list from its initialiser.
            offset = DataEncoder.DecodeList(out attackRequirements, buffer, offset);
        }
        if( Game.instance.currentBundleVersion >= 298 ) {
            offset = DataEncoder.Decode(out preparingFireTime, buffer, offset);
        }
        offset = DataEncoder.Decode(out fireTime, buffer, offset);
        offset = DataEncoder.Decode(out fireInterval, buffer, offset);
        offset = DataEncoder.Decode(out fireAmount, buffer, offset);
        offset = DataEncoder.Decode(out reloadTime, buffer, offset);
        offset = DataEncoder.DecodeList(out fireLocations, buffer, offset);
        offset = DataEncoder.DecodeList(out targetLocations, buffer, offset);
        // canRepair also starts at true and keeps that value for bundles below 239.
        if (Game.instance.currentBundleVersion >= 239) {
            offset = DataEncoder.Decode(out canRepair, buffer, offset);
        }
        offset = DataEncoder.Decode(out hitPointsPerRepair, buffer, offset);
        // Uses the same split at 239 as the attack item: a plain item ID list for older bundles,
        // and requirement objects with amounts for newer ones.
        if( Game.instance.currentBundleVersion < 239 ) {
            offset = DataEncoder.Decode(out zzz_repairItemTypeIds, buffer, offset);
        }
        if( Game.instance.currentBundleVersion >= 239 ) {
            offset = DataEncoder.DecodeList(out repairItemRequirements, buffer, offset);
        }
        offset = DataEncoder.Decode(out repairTime, buffer, offset);
        if( Game.instance.currentBundleVersion >= 432 ) {
            offset = DataEncoder.Decode(out burnTime, buffer, offset);
        }
        // A bundle at exactly 432 reads burnTime but keeps the default burnRestartTime of 5.
        if( Game.instance.currentBundleVersion >= 433 ) {
            offset = DataEncoder.Decode(out burnRestartTime, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
