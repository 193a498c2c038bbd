/*
 * Road bridge segment kinds: Default at zero, plus _None at 255.
 */
using System.ComponentModel;

public enum RoadBridgeSegmentID
{
	[Description("Default Road Bridge Segment")]
	Default,
	_None = 255
}
