/// <summary>
/// The action ids used with Game.MarkNextPlayerTimestamp for player-wide timers.
/// </summary>
public static class PlayerTimestampLookup
{
	public static class Type
	{
		public const int AI_PRIORITY_HIGH = 5;

		public const int AI_PRIORITY_UI = 6;

		public const int AI_PRIORITY_LOW = 7;
	}
}
