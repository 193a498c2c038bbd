// Stand-in for UnityEngine.EventSystems.EventSystem (engine not rebuilt): keeps the current event system and the
// selected object. Nothing is drawn, so a raycast into the UI finds nothing.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
	public class EventSystem : UIBehaviour
	{
		static readonly List<EventSystem> systems = new List<EventSystem>();

		public static EventSystem current
		{
			get { return systems.Count > 0 ? systems[0] : null; }
		}

		GameObject selected;
		bool selecting;

		public GameObject currentSelectedGameObject
		{
			get { return selected; }
		}

		public bool alreadySelecting
		{
			get { return selecting; }
		}

		public void SetSelectedGameObject(GameObject selected)
		{
			if (selecting)
			{
				Debug.LogError("Attempting to select " + selected + "while already selecting an object.");
				return;
			}
			selecting = true;
			this.selected = selected;
			selecting = false;
		}

		public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
		{
			raycastResults.Clear();
		}

		protected override void OnEnable()
		{
			base.OnEnable();
			systems.Add(this);
		}

		protected override void OnDisable()
		{
			systems.Remove(this);
			base.OnDisable();
		}
	}
}
