/*
 * Carries the resolution, full-screen mode and cursor-constraint choice for a resolution window.
 */
using MiroRix.UI;
using UnityEngine;

public class ResolutionVerifyWindowParams : WindowParams
{
	public Resolution newResolution;
	public FullScreenMode fullScreenMode;
	public bool isCursorConstrained;
}
