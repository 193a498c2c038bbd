/*
 * Pending display values used to open the visual settings window.
 */
using MiroRix.UI;
using UnityEngine;

public class VisualSettingsWindowParams : WindowParams
{
	public Resolution resolution;

	public FullScreenMode fullScreenMode;

	public bool isCursorConstrained;
}
