/*
 * Records how long one unit of frame work took and which kind of work it was, for listing in
 * FrameRecord output.
 */
using System.Text;
using UnityEngine;

public class FrameRecordData
{
	public enum Type
	{
		PLAYER_ACTION,
		ITEM_DEMAND,
		ITEM_CATEGORY_DEMAND,
		ENTITY_ACTION,
		USER_COMMAND
	}

	public Type type;

	public TimestampAction action;

	public ItemDemand itemDemand;

	public UserCommand userCommand;

	public Player.Action playerAction;

	public float startTime;

	public float totalTime;

	/// <summary>
	/// startTime must already hold a Time.realtimeSinceStartup reading, since the difference is
	/// taken against that clock.
	/// </summary>
	public void Complete()
	{
		totalTime = Time.realtimeSinceStartup - startTime;
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.AppendFormat("T:{0}", totalTime.ToString("0.0000"));
		// Only the field matching type is printed; ITEM_CATEGORY_DEMAND has no case, so it shows
		// just the time.
		switch (type)
		{
		case Type.USER_COMMAND:
			stringBuilder.Append(" - userCommand:" + userCommand);
			break;
		case Type.PLAYER_ACTION:
			stringBuilder.Append(" - player action:" + playerAction);
			break;
		case Type.ENTITY_ACTION:
			stringBuilder.Append(" - entity action:" + action);
			break;
		case Type.ITEM_DEMAND:
			stringBuilder.Append(" - item demand:" + itemDemand);
			break;
		}
		return stringBuilder.ToString();
	}
}
