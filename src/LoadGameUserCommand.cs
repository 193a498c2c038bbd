/// <summary>
/// Marks in the command history the point where a saved game was loaded. It changes nothing in
/// the game; Game keeps it out of the since-load and autosave histories, and a replay logs it.
/// </summary>
public class LoadGameUserCommand : UserCommand
{
    public override byte byteTypeId { get { return (byte)UserCommand.Type.Load_Game; } set { } }

    public string saveName = string.Empty;

    public LoadGameUserCommand() { }

    public LoadGameUserCommand(string saveName)
    {
        this.saveName = saveName ?? string.Empty;
    }

    public override bool Process()
    {
        return true;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - saveName: {1}", base.ToString(), saveName);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Encode(saveName, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.Decode(out saveName, buffer, offset);
        return base.Deserialise(buffer, offset);
    }
}
