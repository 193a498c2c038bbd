/*
 * Tracks how much energy a building wants and how much it is given, and turns both into a
 * production factor. The ConsumptionRate scales the core demand, and callers report supply through
 * SetEnergySuppliedFactor. That method classifies the supply, raises events carrying the new and
 * old production factors, and asks the building's production data to refresh its rates. While a
 * user command holds a lock, a local rate overrides the shared one. building is set in OnCreation
 * or OnPostDeserialise and must be set before any rate or supply update.
 */
using System;
using UnityEngine;

public class EntityEnergyConsumptionData : EntityDataComponent
{
	/// <summary>
	/// The integer values 0 to 3 drive the rate factors, giving production factors of 0, 0.5, 1 and
	/// 1.5.
	/// </summary>
	public enum ConsumptionRate
	{
		DISABLED,
		HALF,
		FULL,
		OVERDRIVE
	}

	public enum SupplyState
	{
		NONE,
		FULL_SUPPLY,
		PARTIAL_SUPPLY
	}

	public ConsumptionRate consumptionRate;

	public ConsumptionRate localConsumptionRate;

	private bool isLocalProductionRateLock;

	private UserCommand unlockUserCommand;

	public float energySuppliedFactor;

	public float energySupplied;

	public SupplyState supplyState;

	private Building building;

	public float coreEnergyDemand { get; private set; }

	public event Action<float, float> onEnergySupplyUpdated;

	public event Action<SupplyState, SupplyState> onEnergySupplyStateChanged;

	public event Action<ConsumptionRate> onConsumptionRateUpdated;

	public EntityEnergyConsumptionData()
	{
		typeId = TypeID.Energy_Consumption;
	}

	public EntityEnergyConsumptionDataInfo GetInfo()
	{
		return GetInfo<EntityEnergyConsumptionDataInfo>();
	}

	public void OnCustomCreation(FloorTileLayer mainBaseLayer, FloorIntVector2 rotation, System.Collections.Generic.List<FloorTileLayer> additionalBaseLayers, FloorTileLayer.OccupierType occupierType)
	{
	}

	public override void OnCreation(Entity entity)
	{
		base.OnCreation(entity);
		building = entity as Building;
		coreEnergyDemand = GetInfo().energyDemand;
		// When designMode is non-zero, the building needs no energy and starts fully supplied.
		if (Game.instance.designMode != 0)
		{
			coreEnergyDemand = 0f;
			SetEnergySuppliedFactor(1f);
		}
	}

	public override void OnPostDeserialise(Entity entity)
	{
		base.OnPostDeserialise(entity);
		building = entity as Building;
		// energySupplied is not serialised, so it is rebuilt from the restored rate, core demand
		// and factor.
		energySupplied = GetEnergyDemand() * energySuppliedFactor;
	}

	public override void OnDestroy()
	{
		onEnergySupplyUpdated = null;
		base.OnDestroy();
	}

	public void SetCoreEnergyDemand(float coreEnergyDemand)
	{
		this.coreEnergyDemand = coreEnergyDemand;
	}

	public virtual float GetCoreEnergyDemand()
	{
		return coreEnergyDemand;
	}

	public void LockLocalProductionRate(ConsumptionRate localProductionRate, UserCommand userCommand)
	{
		localConsumptionRate = localProductionRate;
		unlockUserCommand = userCommand;
	}

	/// <summary>
	/// Only the command that set the lock clears it; any other command leaves the local rate in
	/// force.
	/// </summary>
	public void TryUnlockLocalProductionRate(UserCommand userCommand)
	{
		if (userCommand == unlockUserCommand)
		{
			unlockUserCommand = null;
		}
	}

	/// <summary>
	/// Changes the local rate without touching the lock, so the value only shows through
	/// GetLocalProductionRate while a lock is held.
	/// </summary>
	public void UpdateLocalProductionRate(ConsumptionRate productionRate)
	{
		localConsumptionRate = productionRate;
	}

	/// <summary>
	/// Listeners hear the new rate before production rates are recomputed; the result is always
	/// true.
	/// </summary>
	public bool UpdateConsumptionRate(ConsumptionRate consumptionRate)
	{
		this.consumptionRate = consumptionRate;
		if (this.onConsumptionRateUpdated != null)
		{
			this.onConsumptionRateUpdated(this.consumptionRate);
		}
		if (building.productionData != null)
		{
			building.productionData.UpdateProductionRates();
		}
		return true;
	}

	public ConsumptionRate GetLocalProductionRate()
	{
		if (unlockUserCommand != null)
		{
			return localConsumptionRate;
		}
		return consumptionRate;
	}

	public float GetActiveEnergyDemand()
	{
		if (building.state != Building.State.ACTIVE)
		{
			return 0f;
		}
		return GetEnergyDemand();
	}

	public float GetEnergyDemand()
	{
		return GetEnergyProductionRateFactor() * GetCoreEnergyDemand();
	}

	public float GetProductionRateFactor()
	{
		// Production scales with the rate's integer value, e.g. HALF (1) gives 0.5 and OVERDRIVE
		// (3) gives 1.5.
		return (int)consumptionRate / 2f;
	}

	public float GetEnergyProductionRateFactor()
	{
		return GetEnergyProductionRateFactor(consumptionRate);
	}

	public float GetEnergyProductionRateFactor(ConsumptionRate rate)
	{
		// Overdrive costs twice the core demand for 1.5 times production; every other rate costs
		// what it produces.
		if (rate == ConsumptionRate.OVERDRIVE)
		{
			return 2f;
		}
		return (int)rate / 2f;
	}

	public void SetEnergySuppliedFactor(float factor)
	{
		// The old production factor and supply state are captured before the update so listeners
		// get both.
		float calculatedProductionFactor = GetCalculatedProductionFactor();
		SupplyState supplyState = this.supplyState;
		energySuppliedFactor = factor;
		energySupplied = GetEnergyDemand() * energySuppliedFactor;
		// Approximately absorbs float noise, so 0.99999 counts as full supply, while 0.5 is
		// partial.
		if (Mathf.Approximately(factor, 1f))
		{
			this.supplyState = SupplyState.FULL_SUPPLY;
		}
		else if (Mathf.Approximately(factor, 0f))
		{
			this.supplyState = SupplyState.NONE;
		}
		else
		{
			this.supplyState = SupplyState.PARTIAL_SUPPLY;
		}
		if (this.onEnergySupplyUpdated != null)
		{
			this.onEnergySupplyUpdated(GetCalculatedProductionFactor(), calculatedProductionFactor);
		}
		if (supplyState != this.supplyState && this.onEnergySupplyStateChanged != null)
		{
			this.onEnergySupplyStateChanged(supplyState, this.supplyState);
		}
		// Rates are refreshed unless supply was full both before and after, because only then is
		// the supply part of the production factor unchanged.
		if ((this.supplyState != SupplyState.FULL_SUPPLY || supplyState != SupplyState.FULL_SUPPLY) && building.productionData != null)
		{
			building.productionData.UpdateProductionRates();
		}
	}

	public float GetCalculatedProductionFactor()
	{
		// Zero or negative supply means no production; otherwise FULL at half supply gives 1 × 0.5
		// = 0.5.
		if (energySuppliedFactor <= 0f)
		{
			return 0f;
		}
		return GetProductionRateFactor() * energySuppliedFactor;
	}

	public override string ToString()
	{
		return base.ToString() + "__EnergyDemandData";
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		// The field order here must match Deserialise.
		offset = DataEncoder.Encode(consumptionRate, buffer, offset);
		offset = DataEncoder.Encode(energySuppliedFactor, buffer, offset);
		offset = DataEncoder.Encode(supplyState, buffer, offset);
		offset = DataEncoder.Encode(coreEnergyDemand, buffer, offset);
		return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out consumptionRate, buffer, offset);
		offset = DataEncoder.Decode(out energySuppliedFactor, buffer, offset);
		// Bundles older than 85 hold no supply state, so the field keeps its current value.
		if (Game.instance.currentBundleVersion >= 85)
		{
			offset = DataEncoder.Decode(out supplyState, buffer, offset);
		}
		offset = DataEncoder.Decode(out float result, buffer, offset);
		coreEnergyDemand = result;
		return base.Deserialise(buffer, offset);
	}
}
