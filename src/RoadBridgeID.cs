/*
 * Road bridge materials, Wood, Iron and Steel as 0 to 2 with display names, and _None at 255.
 */
using System.ComponentModel;

public enum RoadBridgeID
{
	[Description("Wood")]
	Wood,
	[Description("Iron")]
	Iron,
	[Description("Steel")]
	Steel,
	_None = 255
}
