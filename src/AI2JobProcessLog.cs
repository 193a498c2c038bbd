using System.Collections.Generic;

/// <summary>
/// The record of one AI job run: which job, on which tick, the job priorities at the time, the
/// messages the job logged (only while shouldLog is set) and the time it took.
/// </summary>
public class AI2JobProcessLog : ISerialisable
{
	public AI2Job.Type jobType;

	public int tick;

	public int cpuMilliseconds;

	public bool shouldLog;

	public List<AI2JobProcessLogJobPriority> jobPriorities = new List<AI2JobProcessLogJobPriority>();

	public List<string> messages = new List<string>();

	public void AddMessage(string message)
	{
		if (shouldLog)
		{
			messages.Add(message);
		}
	}

	public int Serialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Encode((int)jobType, buffer, offset);
		offset = DataEncoder.Encode(tick, buffer, offset);
		offset = DataEncoder.Encode(cpuMilliseconds, buffer, offset);
		offset = DataEncoder.EncodeList(jobPriorities, buffer, offset);
		offset = DataEncoder.Encode(messages, buffer, offset);
		return offset;
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		int type;
		offset = DataEncoder.Decode(out type, buffer, offset);
		jobType = (AI2Job.Type)type;
		offset = DataEncoder.Decode(out tick, buffer, offset);
		offset = DataEncoder.Decode(out cpuMilliseconds, buffer, offset);
		offset = DataEncoder.DecodeList(out jobPriorities, buffer, offset);
		offset = DataEncoder.Decode(out messages, buffer, offset);
		return offset;
	}
}
