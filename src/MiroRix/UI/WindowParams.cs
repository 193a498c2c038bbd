namespace MiroRix.UI
{
	/// <summary>
	/// What a window is opened with; closeFunc runs once the window has closed.
	/// </summary>
	public class WindowParams
	{
		public System.Action closeFunc;
	}
}
