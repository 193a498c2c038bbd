/// <summary>
/// One AI job's priorities at the moment another job was chosen, kept in the process log.
/// </summary>
public class AI2JobProcessLogJobPriority : ISerialisable
{
	public AI2Job.Type jobType;

	public int totalPriority;

	public int currentPriority;

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((int)jobType, buffer, offset);
		offset = DataEncoder.Encode(totalPriority, buffer, offset);
		offset = DataEncoder.Encode(currentPriority, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		int type;
		offset = DataEncoder.Decode(out type, buffer, offset);
		jobType = (AI2Job.Type)type;
		offset = DataEncoder.Decode(out totalPriority, buffer, offset);
		offset = DataEncoder.Decode(out currentPriority, buffer, offset);
		return offset;
	}
}
