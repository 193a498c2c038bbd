/*
 * Defines a printing technology type with a process reduction factor used in descriptions and save
 * data. Deserialise reads the factor only for bundle version 248 and later.
 */
using UnityEngine;

public class PrintingTechInfo : TechInfo
{
	#region Fields

	public float processReductionFactor;
	
	#endregion
	
	#region Methods

	protected override string PopulateDescription(string description)
	{
		// Each "<amount>" shows the factor as a rounded percentage, so 0.3 shows as 30.
		return base.PopulateDescription(description).Replace("<amount>", Mathf.RoundToInt(processReductionFactor * 100.0f).ToString());
	}

	[RuntimeInitializeOnLoadMethod]
	static void OnInit()
	{

	}
	
	public override int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(processReductionFactor, buffer, offset);

		return base.Serialise(buffer, offset);
	}
	
	public override int Deserialise(byte[] buffer, int offset)
	{
        // Older data skips this read, so the base reads from the unchanged offset.
        if (Game.instance.currentBundleVersion >= 248)
        {
            offset = DataEncoder.Decode(out processReductionFactor, buffer, offset);
        }

		return base.Deserialise(buffer, offset);
	}
	
	#endregion
}
