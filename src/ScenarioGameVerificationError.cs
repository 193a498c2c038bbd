/// <summary>
/// Describes one problem found while checking a scenario: its kind, whether it blocks or only
/// warns, and an optional entity and player it concerns. GetName takes the text for the kind from
/// the Lexicon. It replaces &lt;ent&gt; with the entity's name and &lt;p&gt; with the player's name
/// when those are set. GoToLocation centres the camera on the entity if present, otherwise on the
/// main base coordinate of the player's start marker, and does nothing when neither exists.
/// </summary>
public class ScenarioGameVerificationError
{
	public enum Level
	{
		BLOCKER = 0,
		WARNING = 1
	}

	public enum Type
	{
		No_Playable_Players = 0,
		Unset_Starting_Player_Position = 1,
		Invalid_Starting_Player_Position = 2,
		No_Title = 3,
		No_Thumbnail = 4,
		Domination_No_Enemies = 5,
		Cash_Goal_No_Market = 6,
		Unreachable_Mountain_Mines = 7,
		Local_Mod_Activated = 8,
		No_Victory_Conditions = 9,
		Victory_Point_Goal_No_Runestones = 10,
		Recover_Crashed_Colony_Ship_Goal_No_Crashed_Colony_Ships = 11,
		Not_Enough_Playable_Players_For_Multiplayer = 12
	}

	public ScenarioGameVerificationError.Type type;
	public ScenarioGameVerificationError.Level level;
	public Entity entity;
	public ScenarioPlayer scenarioPlayer;

	public string GetName()
	{
		string result = Lexicon.GetName(type);
		if (entity != null)
		{
			result = result.Replace("<ent>", entity.GetName());
		}
		if (scenarioPlayer != null)
		{
			result = result.Replace("<p>", scenarioPlayer.name);
		}
		return result;
	}

	public void GoToLocation()
	{
		if (entity != null)
		{
			CameraManager.instance.CentreOnFloorPosition(entity, 0.35f);
			return;
		}
		if (scenarioPlayer != null && scenarioPlayer.GetStartMarker() != null)
		{
			CameraManager.instance.CentreOnFloorPosition(scenarioPlayer.GetStartMarker().occupierData.mainBaseLayer.coord);
		}
	}

	public override string ToString()
	{
		return ReusableData.FormatString<ScenarioGameVerificationError.Type>("ScenarioGameVerificationError[{0}]", type);
	}

	public ScenarioGameVerificationError() { }
}
