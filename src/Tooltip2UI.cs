using TMPro;
using UnityEngine;

/// <summary>
/// The tooltip that follows the cursor while the player builds, removes or inspects things in the
/// world: the target's name, and a line saying what a click will do (or why it can't).
/// </summary>
public class Tooltip2UI : BaseMonoBehaviour
{
	public enum State
	{
		DEFAULT,
		BUILD,
		INVALID_BUILD,
		BUILD_ROAD_BRIDGE,
		INVALID_BUILD_ROAD_BRIDGE,
		STRUCTURE,
		INVALID_STRUCTURE,
		REMOVE_STRUCTURE,
		START_PATH,
		INVALID_START_PATH,
		COMPLETE_PATH,
		START_ROAD,
		INVALID_START_ROAD,
		COMPLETE_ROAD,
		INVALID_END_ROAD,
		VALID_WAYPOINT,
		INVALID_CAN_SET_WAYPOINT,
		PLACE_FLAG,
		INVALID_FLAG,
		INCORRECT_FILTERED_LAYER,
		REMOVE,
		CANT_REMOVE,
		DECONSTRUCT,
		CANT_DECONSTRUCT,
	}

	public static Tooltip2UI instance;

	public GameObject content;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI messageLbl;
	public Vector3 cursorOffset = new Vector3(16f, -16f, 0f);

	public State state { get; private set; } = State.DEFAULT;
	public bool isActive { get; private set; }


	void Awake()
	{
		instance = this;
		SetVisible(false);
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	/// <summary>
	/// Shows the tooltip for target (an entity, an info or a tile layer). isShowTitle false leaves
	/// the name out.
	/// </summary>
	public void Activate(object target, State state, string message = "", bool isShowTitle = true)
	{
		Show(target, state, isShowTitle ? GetTitle(target) : "", message);
	}

	public void Activate(BuildingInfo buildingInfo, Age age, State state, string message = "")
	{
		string title = buildingInfo != null ? Lexicon.GetName(buildingInfo) : "";
		if (age != Age._NONE)
		{
			title = title + " (" + age.ToName() + ")";
		}

		Show(buildingInfo, state, title, message);
	}

	public void Deactivate()
	{
		state = State.DEFAULT;
		SetVisible(false);
	}

	/// <summary>
	/// Keeps the tooltip next to the cursor while it shows.
	/// </summary>
	public void CustomUpdate()
	{
		if (!isActive) return;

		transform.position = Input.mousePosition + cursorOffset;
	}

	public void UnInitGame()
	{
		Deactivate();
	}

	private void Show(object target, State state, string title, string message)
	{
		this.state = state;

		if (titleLbl != null)
		{
			titleLbl.text = title;
			titleLbl.gameObject.SetActive(!string.IsNullOrEmpty(title));
		}

		if (messageLbl != null)
		{
			messageLbl.text = message;
			messageLbl.gameObject.SetActive(!string.IsNullOrEmpty(message));
		}

		SetVisible(!string.IsNullOrEmpty(title) || !string.IsNullOrEmpty(message));
		CustomUpdate();
	}

	private static string GetTitle(object target)
	{
		if (target is Entity entity) return Lexicon.GetName(entity);
		if (target is EntityInfo entityInfo) return Lexicon.GetName(entityInfo);
		return "";
	}

	private void SetVisible(bool isVisible)
	{
		isActive = isVisible;
		if (content != null)
		{
			content.SetActive(isVisible);
		}
	}
}
