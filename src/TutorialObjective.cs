/// <summary>
/// Objectives of the first tutorial's task list, in the order they unlock. Stored as one byte in
/// saves, so existing values must keep their numbers.
/// </summary>
public class TutorialObjective
{
	public enum Type
	{
		BUILD_HEADQUARTERS,
		BUILD_PATH,
		BUILD_RESIDENCE,
		BUILD_WELL,
		BUILD_LUMBERJACK,
		BUILD_SAWMILL,
		BUILD_FOOD_SOURCE,
		BUILD_WATCHTOWER,
		HAVE_FUN_1,
		HAVE_FUN_2,
		HAVE_FUN_3,
		_NONE = 255,
	}
}
