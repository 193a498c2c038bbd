// Stand-in for UnityEngine.EventSystems' event data (engine not rebuilt): what a pointer event carries.
namespace UnityEngine.EventSystems
{
	public class BaseEventData
	{
		protected readonly EventSystem eventSystem;

		public BaseEventData(EventSystem eventSystem)
		{
			this.eventSystem = eventSystem;
		}
	}

	public class PointerEventData : BaseEventData
	{
		public enum InputButton
		{
			Left,
			Right,
			Middle
		}

		public InputButton button;
		public Vector2 position;
		public Vector2 delta;

		public PointerEventData(EventSystem eventSystem) : base(eventSystem)
		{
		}
	}

	public struct RaycastResult
	{
		public GameObject gameObject;
	}
}
