/// <summary>
/// How much the AI wants one tech. Each Process adds the tech's weight to its priority, so techs
/// not yet started take turns at the top; a tech that is researched, being researched or not yet
/// researchable has priority 0. Hard AIs weigh military techs double.
/// </summary>
public class AITechResearchWeighting : ISerialisable
{
	public TechID techTypeId;

	public int weight;

	public int priority;

	private Player player;

	public void OnCreation(Player player, ScenarioDifficulty scenarioDifficulty, TechID techTypeId)
	{
		this.player = player;
		this.techTypeId = techTypeId;

		TechInfo techInfo = techTypeId.ToInfo();
		weight = scenarioDifficulty == ScenarioDifficulty.HARD && techInfo.category == TechCategory.MILITARY ? 2 : 1;
		priority = 0;
	}

	public void OnPostDeserialise(Player player)
	{
		this.player = player;
	}

	public void Process(AI2LogicData logicData)
	{
		if (player.HasResearchedTech(techTypeId) || player.IsResearchingTech(techTypeId) || !player.CanResearchTech(techTypeId))
		{
			priority = 0;
			return;
		}

		priority += weight;
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode(techTypeId, buffer, offset);
		offset = DataEncoder.Encode(weight, buffer, offset);
		offset = DataEncoder.Encode(priority, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out techTypeId, buffer, offset);
		offset = DataEncoder.Decode(out weight, buffer, offset);
		offset = DataEncoder.Decode(out priority, buffer, offset);
		return offset;
	}
}
