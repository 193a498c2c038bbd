/// <summary>
/// Byte ids of the create commands; the numbers are those of UserCommand.Type, which SerialiseFactory
/// uses to rebuild a command from a save or replay.
/// </summary>
public enum UserCommandType
{
	CREATE_BUILDING = 0,
	CREATE_ROAD = 2,
	CREATE_PATH = 82,
	CREATE_RESOURCE = 119,
	CREATE_FLAG = 125,
	CREATE_ROADBRIDGE = 130,
}
