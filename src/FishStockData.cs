/// <summary>
/// Per-tile fish stock component that tracks a water content type, a current amount and a stored
/// initial amount. AddAmount raises amount with a cap of 1, Replenish raises it with a cap of
/// initialAmount, and Deplete lowers it with a floor of 0. All three fields are written to and read
/// from a byte buffer in the same order.
/// </summary>
public class FishStockData : FloorTileLayerDataComponent
{
	public WaterContentID waterContentTypeID;

	public float amount;

	public float initialAmount;

	public FishStockData()
	{
		this.typeId = FloorTileLayerDataComponent.TypeID.FISH_STOCK;
	}

	public void SetType(WaterContentID waterContentTypeID)
	{
		this.waterContentTypeID = waterContentTypeID;
	}

	/// <summary>
	/// Captures the current amount as the ceiling for Replenish. Until it is called, initialAmount
	/// is 0, so any Replenish clamps a positive amount to 0.
	/// </summary>
	public void FinaliseInitialAmount()
	{
		this.initialAmount = this.amount;
	}

	/// <summary>
	/// Caps only the top. For example, 0.8 plus 0.5 gives 1, while a negative inc is not floored.
	/// </summary>
	public void AddAmount(float inc)
	{
		this.amount += inc;
		if (this.amount > 1f)
		{
			this.amount = 1f;
		}
	}

	/// <summary>
	/// For example, with initialAmount 0.6, an amount of 0.5 plus 0.3 is clamped to 0.6.
	/// </summary>
	public void Replenish(float inc)
	{
		this.amount += inc;
		if (this.amount > this.initialAmount)
		{
			this.amount = this.initialAmount;
		}
	}

	/// <summary>
	/// For example, 0.2 minus 0.5 is clamped to 0.
	/// </summary>
	public void Deplete(float dec)
	{
		this.amount -= dec;
		if (this.amount < 0f)
		{
			this.amount = 0f;
		}
	}

	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(this.waterContentTypeID, buffer, offset);
		offset = DataEncoder.Encode(this.amount, buffer, offset);
		offset = DataEncoder.Encode(this.initialAmount, buffer, offset);
		return offset;
	}

	public override int Deserialise(byte[] buffer, int offset)
	{
		// The type is read only when the current bundle version is at least 129. Otherwise
		// waterContentTypeID keeps its present value, and amount is read from this offset.
		if (Game.instance.currentBundleVersion >= 129)
		{
			offset = DataEncoder.Decode(out this.waterContentTypeID, buffer, offset);
		}
		offset = DataEncoder.Decode(out this.amount, buffer, offset);
		offset = DataEncoder.Decode(out this.initialAmount, buffer, offset);
		return offset;
	}
}
