/*
 * Drives one shared tooltip panel that follows the mouse pointer and shows a title and body chosen
 * by a content mode. Every Activate overload clears old content with Reset, adds the caller to
 * triggers, stores the mode and its id, writes the title through Redraw, then calls
 * ActivateInternal. While the panel is hidden, ActivateInternal starts two coroutines on
 * CoreManager: ShowCo fills the body after hintDelay, skipping the wait if the panel closed less
 * than two seconds earlier, and UpdateCo repositions the panel every frame. The shouldActivate
 * flag lets UpdatePos or RefreshSubLabel turn the panel on once, and Deactivate hides it when the
 * triggers set is empty. InitGame must run before any Activate, since positioning reads the cached
 * camera.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UITooltip2UI : BaseMonoBehaviour
{
	public enum Mode
	{
		ITEM,
		ITEM_SHORT,
		ITEM_CATEGORY,
		MISC_CATEGORY,
		ENERGY,
		MESSAGE,
		HIT_POINTS,
		TERRITORY,
		ARMOUR,
		DAMAGE,
		RELOAD,
		REPAIR,
		WEAPON_RANGE,
		CONSTRUCTION_TIME,
		JOURNEY_TIME,
		ENERGY_BAR_CONSTRUCTION,
		CHANGE_GAME_SPEED_UP,
		CHANGE_GAME_SPEED_DOWN,
		ENERGY_BAR_CURRENT,
		ENERGY_BAR_OPTIMAL,
		NATURAL_RESOURCE,
		ANIMAL,
		TECH_RESEARCH,
		CLEARANCE_MODE,
		LOCKED_PLAYER_COLOUR,
		BOT_PRINTER
	}

	public enum State
	{
		DEFAULT,
		BUILD,
		INVALID_BUILD,
		DESTROY
	}

	[System.Flags]
	public enum SubContext
	{
		_NONE = 1,
		GENERAL = 2,
		IN_DEMAND = 4,
		EN_ROUTE = 8
	}

	/// <summary>
	/// Time.time when a visible panel was last hidden; ShowCo skips hintDelay when two seconds or
	/// less have passed since. Example: closed at 10.0 and reopened at 11.5 gives 1.5, so the body
	/// appears at once.
	/// </summary>
	private float lastCloseTime = -1f;

	/// <summary>
	/// Behaviours currently asking for the tooltip; being a set, a trigger that calls Activate
	/// twice still needs only one Deactivate, and the panel stays open until every member has left.
	/// </summary>
	public HashSet<MonoBehaviour> triggers = new HashSet<MonoBehaviour>();

	/// <summary>
	/// Background colours that Redraw picks from the current state: default, build, invalid build
	/// and destroy.
	/// </summary>
	public UnityEngine.Color defaultColour;

	public UnityEngine.Color buildColour;

	public UnityEngine.Color invalidColour;

	public UnityEngine.Color destroyColour;

	public Image backgroundImg;

	public RawImage iconImg;

	public GameObject content;

	public RectTransform mainRect;

	public TMP_Text mainLabel;

	public TMP_Text subLabel;

	public RectTransform targetHolder;

	/// <summary>
	/// Seconds ShowCo waits before writing the body text, and for MESSAGE mode before the panel
	/// appears at all.
	/// </summary>
	public float hintDelay;

	/// <summary>
	/// Content ids for the current mode; Reset returns each to its _NONE value before every
	/// Activate, so no id from a previous tooltip carries into the next.
	/// </summary>
	private ItemID itemTypeId = ItemID._NONE;

	private EntityInfo currentEntityInfo;

	private Item.Category itemCategory = Item.Category._NONE;

	private Game.MiscellaneousCategory miscCategory = Game.MiscellaneousCategory._NONE;

	private NaturalResourceID naturalResourceId = NaturalResourceID._NONE;

	private AnimalID animalId = AnimalID._NONE;

	private TechID techTypeId = TechID._NONE;

	private State state = State.DEFAULT;

	/// <summary>
	/// Selects which title and body Redraw and RefreshSubLabel build; it stays ENERGY until an
	/// Activate overload sets it.
	/// </summary>
	public Mode mode = Mode.ENERGY;

	/// <summary>
	/// Handles to coroutines that run on CoreManager rather than on this object, so hiding the
	/// panel does not stop them; ActivateInternal, Deactivate and UnInitGame stop them explicitly.
	/// </summary>
	private Coroutine showCo;

	private Coroutine updateCo;

	private string mainMessage = "";

	private string subMessage = "";

	private SubContext subContextFlags = SubContext._NONE;

	private bool isNewThing;

	/// <summary>
	/// Set when a show starts while hidden; whichever of UpdatePos or RefreshSubLabel activates the
	/// panel first clears it, so the panel is turned on once per show.
	/// </summary>
	private bool shouldActivate;

	/// <summary>
	/// Camera cached by InitGame and cleared by UnInitGame; UpdatePos converts the mouse position
	/// through it.
	/// </summary>
	private Camera cam;

	/// <summary>
	/// Clears the title message and every content id; mode and subMessage are left as they are, so
	/// overloads that take no sub message keep the previous one.
	/// </summary>
	private void Reset()
	{
		mainMessage = "";
		itemTypeId = ItemID._NONE;
		itemCategory = Item.Category._NONE;
		miscCategory = Game.MiscellaneousCategory._NONE;
		naturalResourceId = NaturalResourceID._NONE;
		animalId = AnimalID._NONE;
		techTypeId = TechID._NONE;
		currentEntityInfo = null;
	}

	/// <summary>
	/// Caches the camera and starts with the panel hidden; this must happen before any Activate
	/// because UpdatePos reads cam.
	/// </summary>
	public void InitGame()
	{
		cam = CameraManager.instance.cam;
		base.gameObject.SetActive(value: false);
	}

	/// <summary>
	/// Clears content and triggers and stops both coroutines; they run on CoreManager, so ending or
	/// hiding this object would not stop them.
	/// </summary>
	public void UnInitGame()
	{
		Debug.Log("UITooltip2UI.UnInitGame()");
		Reset();
		triggers.Clear();
		if (showCo != null)
		{
			CoreManager.instance.StopCoroutine(showCo);
		}
		showCo = null;
		if (updateCo != null)
		{
			CoreManager.instance.StopCoroutine(updateCo);
		}
		updateCo = null;
		cam = null;
	}

	/// <summary>
	/// Shows free text: message becomes the title and subMessage the body. In MESSAGE mode the
	/// panel stays hidden until ShowCo writes the body.
	/// </summary>
	public void Activate(MonoBehaviour trigger, string message, string subMessage = "")
	{
		Reset();
		triggers.Add(trigger);
		mode = Mode.MESSAGE;
		mainMessage = message;
		this.subMessage = subMessage;
		Redraw();
		ActivateInternal();
	}

	public void Activate(MonoBehaviour trigger, ItemID itemTypeId, string subMessage = "")
	{
		Reset();
		triggers.Add(trigger);
		mode = Mode.ITEM;
		this.itemTypeId = itemTypeId;
		this.subMessage = subMessage;
		Redraw();
		ActivateInternal();
	}

	/// <summary>
	/// Lets the caller pick the item mode, for example ITEM_SHORT, whose body is just subMessage
	/// instead of an item description.
	/// </summary>
	public void Activate(MonoBehaviour trigger, Mode mode, ItemID itemTypeId, string subMessage = "")
	{
		Reset();
		triggers.Add(trigger);
		this.mode = mode;
		this.itemTypeId = itemTypeId;
		this.subMessage = subMessage;
		Redraw();
		ActivateInternal();
	}

	public void Activate(MonoBehaviour trigger, Item.Category itemCategory, string subMessage = "")
	{
		Reset();
		triggers.Add(trigger);
		mode = Mode.ITEM_CATEGORY;
		this.itemCategory = itemCategory;
		this.subMessage = subMessage;
		Redraw();
		ActivateInternal();
	}

	public void Activate(MonoBehaviour trigger, TechID techTypeId, string subMessage = "")
	{
		Reset();
		triggers.Add(trigger);
		mode = Mode.TECH_RESEARCH;
		this.techTypeId = techTypeId;
		this.subMessage = subMessage;
		Redraw();
		ActivateInternal();
	}

	public void Activate(MonoBehaviour trigger, Game.MiscellaneousCategory miscCategory)
	{
		Reset();
		triggers.Add(trigger);
		mode = Mode.MISC_CATEGORY;
		this.miscCategory = miscCategory;
		Redraw();
		ActivateInternal();
	}

	public void Activate(MonoBehaviour trigger, NaturalResourceID naturalResourceId)
	{
		Reset();
		triggers.Add(trigger);
		mode = Mode.NATURAL_RESOURCE;
		this.naturalResourceId = naturalResourceId;
		Redraw();
		ActivateInternal();
	}

	public void Activate(MonoBehaviour trigger, AnimalID animalId)
	{
		Reset();
		triggers.Add(trigger);
		mode = Mode.ANIMAL;
		this.animalId = animalId;
		Redraw();
		ActivateInternal();
	}

	/// <summary>
	/// Used for the fixed help modes, whose title and body come from the Lexicon entries for that
	/// mode.
	/// </summary>
	public void Activate(MonoBehaviour trigger, Mode mode, string subMessage = "")
	{
		Reset();
		triggers.Add(trigger);
		this.mode = mode;
		this.subMessage = subMessage;
		Redraw();
		ActivateInternal();
	}

	/// <summary>
	/// When hidden, marks a pending show and restarts both coroutines so an older delayed show
	/// cannot fire. When already visible, for example when the pointer moves straight to another
	/// trigger, the body is refilled at once because Redraw has just emptied it.
	/// </summary>
	private void ActivateInternal()
	{
		if (!base.gameObject.activeSelf)
		{
			shouldActivate = true;
			if (showCo != null)
			{
				CoreManager.instance.StopCoroutine(showCo);
			}
			showCo = CoreManager.instance.StartCoroutine(ShowCo());
			if (updateCo != null)
			{
				CoreManager.instance.StopCoroutine(updateCo);
			}
			updateCo = CoreManager.instance.StartCoroutine(UpdateCo());
		}
		else
		{
			RefreshSubLabel();
		}
	}

	/// <summary>
	/// Removes the caller and returns while other triggers remain; only the last removal hides the
	/// panel and stops both coroutines.
	/// </summary>
	public void Deactivate(MonoBehaviour trigger)
	{
		triggers.Remove(trigger);
		if (triggers.Count > 0)
		{
			return;
		}
		shouldActivate = false;
		// lastCloseTime is updated only if the panel was really visible, so a show cancelled
		// during its delay does not let the next show skip its delay.
		if (base.gameObject.activeSelf)
		{
			lastCloseTime = Time.time;
		}
		base.gameObject.SetActive(value: false);
		if (showCo != null)
		{
			CoreManager.instance.StopCoroutine(showCo);
		}
		showCo = null;
		if (updateCo != null)
		{
			CoreManager.instance.StopCoroutine(updateCo);
		}
		updateCo = null;
	}

	/// <summary>
	/// Starting a coroutine runs it synchronously up to its first yield, so with no delay the body
	/// is filled inside ActivateInternal itself.
	/// </summary>
	private IEnumerator ShowCo()
	{
		Show();
		if (Time.time - lastCloseTime > 2f)
		{
			yield return new WaitForSeconds(hintDelay);
		}
		RefreshSubLabel();
	}

	/// <summary>
	/// Replaces the body of the open tooltip; if a show is still pending, the shouldActivate check
	/// in RefreshSubLabel makes the panel appear before hintDelay has passed.
	/// </summary>
	public void Refresh(string subMessage)
	{
		this.subMessage = subMessage;
		RefreshSubLabel();
	}

	/// <summary>
	/// Writes the body for the current mode, then repositions and, on a pending show, turns the
	/// panel on. Modes with no case here, such as NATURAL_RESOURCE, ANIMAL and TECH_RESEARCH, keep
	/// the empty body Redraw left.
	/// </summary>
	private void RefreshSubLabel()
	{
		switch (mode)
		{
		case Mode.ITEM:
			// A non-empty subMessage comes first, followed by a blank line: subMessage "Low stock"
			// yields "Low stock", two newlines, then the item description; an empty one yields the
			// description alone.
			subLabel.text = ((subMessage.Length > 0) ? (subMessage + "\n\n") : "") + Lexicon.GetDescription(EntityInfo.Type.RESOURCE, (byte)itemTypeId).ParseGameText();
			break;
		case Mode.ITEM_SHORT:
			subLabel.text = subMessage;
			break;
		case Mode.ITEM_CATEGORY:
			subLabel.text = ((subMessage.Length > 0) ? (subMessage + "\n\n") : "") + Lexicon.GetDescription(itemCategory).ParseGameText();
			break;
		case Mode.MISC_CATEGORY:
			subLabel.text = Lexicon.GetDescription(miscCategory).ParseGameText();
			break;
		case Mode.ENERGY:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.ENERGY).ParseGameText();
			break;
		case Mode.HIT_POINTS:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.HIT_POINTS).ParseGameText();
			break;
		case Mode.TERRITORY:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.TERRITORY).ParseGameText();
			break;
		case Mode.ARMOUR:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.ARMOUR).ParseGameText();
			break;
		case Mode.DAMAGE:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.DAMAGE).ParseGameText();
			break;
		case Mode.RELOAD:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.RELOAD).ParseGameText();
			break;
		case Mode.WEAPON_RANGE:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.WEAPON_RANGE).ParseGameText();
			break;
		case Mode.CONSTRUCTION_TIME:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.CONSTRUCTION_TIME).ParseGameText();
			break;
		case Mode.JOURNEY_TIME:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.JOURNEY_TIME).ParseGameText();
			break;
		case Mode.CHANGE_GAME_SPEED_UP:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.CHANGE_GAME_SPEED_UP).ParseGameText();
			break;
		case Mode.CHANGE_GAME_SPEED_DOWN:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.CHANGE_GAME_SPEED_DOWN).ParseGameText();
			break;
		case Mode.ENERGY_BAR_CONSTRUCTION:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.ENERGY_BAR_CONSTRUCTION).ParseGameText();
			break;
		case Mode.ENERGY_BAR_CURRENT:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.ENERGY_BAR_CURRENT).ParseGameText();
			break;
		case Mode.ENERGY_BAR_OPTIMAL:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.ENERGY_BAR_OPTIMAL).ParseGameText();
			break;
		case Mode.LOCKED_PLAYER_COLOUR:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.PlayerColour_Locked).ParseGameText();
			break;
		case Mode.BOT_PRINTER:
			subLabel.text = Lexicon.GetTooltip(Lexicon.HelpType.BotPrinter).ParseGameText();
			break;
		case Mode.MESSAGE:
			subLabel.text = subMessage;
			break;
		}
		// Places the panel at the pointer before the activation below turns it on.
		UpdatePos();
		if (shouldActivate)
		{
			base.gameObject.SetActive(value: true);
			shouldActivate = false;
		}
	}

	private void Show()
	{
	}

	/// <summary>
	/// Runs until Deactivate, UnInitGame or a restart in ActivateInternal stops it, keeping the
	/// panel on the pointer each frame.
	/// </summary>
	private IEnumerator UpdateCo()
	{
		while (true)
		{
			UpdatePos();
			yield return null;
		}
	}

	/// <summary>
	/// Maps the pointer to viewport coordinates from 0 to 1, scales them by targetHolder's size,
	/// then shifts the panel so it stays inside with a 15-unit margin.
	/// </summary>
	private void UpdatePos()
	{
		float width = targetHolder.rect.width;
		float height = targetHolder.rect.height;
		UnityEngine.Vector2 vector = cam.ScreenToViewportPoint(Input.mousePosition);
		UnityEngine.Vector2 anchoredPosition = new UnityEngine.Vector2(vector.x * width, vector.y * height);
		// Right edge: with width 1920, pointer x 1800 and panel width 300, the sum 2115 exceeds
		// 1920 by 195, so x becomes 1605 and the panel ends 15 units short of the edge.
		if (anchoredPosition.x + backgroundImg.rectTransform.rect.width + 15f > width)
		{
			anchoredPosition.x -= anchoredPosition.x + backgroundImg.rectTransform.rect.width + 15f - width;
		}
		// Bottom edge: with panel height 100 and pointer y 40, 40 minus 115 is -75, so y rises to
		// 115, the panel height plus the margin.
		if (anchoredPosition.y - (backgroundImg.rectTransform.rect.height + 15f) < 0f)
		{
			anchoredPosition.y -= anchoredPosition.y - (backgroundImg.rectTransform.rect.height + 15f);
		}
		mainRect.anchoredPosition = anchoredPosition;
		// Non-MESSAGE tooltips appear on the first frame with their title, and the body follows
		// after the delay; MESSAGE tooltips wait for RefreshSubLabel in ShowCo.
		if (shouldActivate && mode != Mode.MESSAGE)
		{
			base.gameObject.SetActive(value: true);
			shouldActivate = false;
		}
	}

	/// <summary>
	/// Makes the body visible and empty and hides the icon, then colours the background by state
	/// and writes the title for the mode; RefreshSubLabel writes the body later.
	/// </summary>
	private void Redraw()
	{
		subLabel.gameObject.SetActive(value: true);
		iconImg.gameObject.SetActive(value: false);
		subLabel.text = "";
		switch (state)
		{
		case State.DEFAULT:
			backgroundImg.color = defaultColour;
			switch (mode)
			{
			case Mode.ITEM:
			case Mode.ITEM_SHORT:
				mainLabel.text = itemTypeId.ToName().ToItemName();
				break;
			case Mode.ITEM_CATEGORY:
				mainLabel.text = Lexicon.GetName(itemCategory).ToItemCategoryName();
				break;
			case Mode.MISC_CATEGORY:
				mainLabel.text = Lexicon.GetName(miscCategory).ToMiscCategory();
				break;
			case Mode.ENERGY:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.ENERGY);
				break;
			case Mode.HIT_POINTS:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.HIT_POINTS);
				break;
			case Mode.TERRITORY:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.TERRITORY);
				break;
			case Mode.ARMOUR:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.ARMOUR);
				break;
			case Mode.DAMAGE:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.DAMAGE);
				break;
			case Mode.RELOAD:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.RELOAD);
				break;
			case Mode.WEAPON_RANGE:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.WEAPON_RANGE);
				break;
			case Mode.CONSTRUCTION_TIME:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.CONSTRUCTION_TIME);
				break;
			case Mode.JOURNEY_TIME:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.JOURNEY_TIME);
				break;
			case Mode.CHANGE_GAME_SPEED_UP:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.CHANGE_GAME_SPEED_UP);
				break;
			case Mode.CHANGE_GAME_SPEED_DOWN:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.CHANGE_GAME_SPEED_DOWN);
				break;
			case Mode.ENERGY_BAR_CONSTRUCTION:
				// The <x> marker is replaced with a live Player.me value formatted with no
				// decimals, so 12.6 shows as 13.
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.ENERGY_BAR_CONSTRUCTION).ParseGameText().Replace("<x>", Player.me.energyPotentialIncConstruction.ToString("0"));
				break;
			case Mode.ENERGY_BAR_CURRENT:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.ENERGY_BAR_CURRENT).ParseGameText().Replace("<x>", Player.me.energyGenerated.ToString("0"));
				break;
			case Mode.ENERGY_BAR_OPTIMAL:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.ENERGY_BAR_OPTIMAL).ParseGameText().Replace("<x>", Player.me.energyPotential.ToString("0"));
				break;
			case Mode.NATURAL_RESOURCE:
				mainLabel.text = Lexicon.GetName(naturalResourceId).ToNaturalResource();
				break;
			case Mode.ANIMAL:
				mainLabel.text = Lexicon.GetName(animalId).ToAnimal();
				break;
			case Mode.TECH_RESEARCH:
				mainLabel.text = Lexicon.GetName(techTypeId).ToTechResearch();
				break;
			case Mode.CLEARANCE_MODE:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.CLEARANCE_MODE);
				break;
			case Mode.LOCKED_PLAYER_COLOUR:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.PlayerColour_Locked);
				break;
			case Mode.BOT_PRINTER:
				mainLabel.text = Lexicon.GetName(Lexicon.HelpType.BotPrinter);
				break;
			case Mode.MESSAGE:
				mainLabel.text = mainMessage;
				break;
			}
			break;
		case State.BUILD:
			backgroundImg.color = buildColour;
			mainLabel.text = ReusableData.FormatString("Build {0}", currentEntityInfo.GetName());
			subLabel.text = subMessage;
			break;
		case State.INVALID_BUILD:
			backgroundImg.color = invalidColour;
			mainLabel.text = ReusableData.FormatString("Can't Build {0} here", currentEntityInfo.GetName());
			subLabel.text = subMessage;
			break;
		case State.DESTROY:
			backgroundImg.color = destroyColour;
			subLabel.text = subMessage;
			break;
		}
	}
}
