/*
 * Builds a small icon for one demanded thing: an item, an item category, a natural resource, an
 * animal or a miscellaneous category. Each Init overload calls Reset first, so only the identifier
 * it sets is non-_NONE. It then sets the sprite on both images and calls RefreshDemands and
 * RefreshEnRoute. Those two methods read the stored building and storage data and show or hide the
 * demands and en-route groups. UnInit drops the references and zeroes both counts, so a reused
 * icon starts clean.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Game;

public class ItemInDemandIconUI : BaseMonoBehaviour
{
	public Image iconImg;
	public Image iconImg2;

	[Header("Demands")]
	public GameObject demandsGrp;

	[Header("En Routes")]
	public GameObject enRoutesGrp;
	public TextMeshProUGUI enRoutesLbl;

	/// <summary>
	/// Kept so RefreshDemands and RefreshEnRoute can be called again later without arguments.
	/// </summary>
	private Building building;
	private BuildingStorageData storageData;
	private ItemDemandBase.SourceType sourceType;

	/// <summary>
	/// Set by RefreshDemands and read by other code. Any value above 0 makes the demands group
	/// visible.
	/// </summary>
	public int urgentDemandCount { get; private set; }
	public int enRouteCount { get; private set; }

	public ItemID itemTypeId { get; private set; }
	public Item.Category itemCategory { get; private set; }
	public NaturalResourceID naturalResourceId { get; private set; }
	public AnimalID animalId { get; private set; }
	public MiscellaneousCategory miscCategoryId { get; private set; }
	
	public void Init(Building building, BuildingStorageData storageData, ItemDemandBase.SourceType sourceType, Item.Category itemCategory)
	{
		// Clears every identifier so that an id left from an earlier Init does not win the
		// id-before-category check in the refresh methods.
		Reset();

		this.building = building;
		this.storageData = storageData;
		this.sourceType = sourceType;

		this.itemCategory = itemCategory;
		if (iconImg != null) { iconImg.sprite = IconManager.instance.GetSpriteIcon(itemCategory); }
		if (iconImg2 != null) { iconImg2.sprite = IconManager.instance.GetSpriteIcon(itemCategory); }
		RefreshDemands();
		RefreshEnRoute();
	}
	public void Init(Building building, BuildingStorageData storageData, ItemDemandBase.SourceType sourceType, ItemID itemTypeId)
	{
		Reset();

		this.building = building;
		this.storageData = storageData;
		this.sourceType = sourceType;

		this.itemTypeId = itemTypeId;
		if (iconImg != null) { iconImg.sprite = IconManager.instance.GetSpriteIcon(itemTypeId); }
		if (iconImg2 != null) { iconImg2.sprite = IconManager.instance.GetSpriteIcon(itemTypeId); }
		RefreshDemands();
		RefreshEnRoute();
	}
	/// <summary>
	/// This overload and the animal one assign neither storageData nor sourceType, so those fields
	/// keep whatever an earlier Init stored.
	/// </summary>
	public void Init(Building building, NaturalResourceID naturalResourceId)
	{
		Reset();

		this.building = building;

		this.naturalResourceId = naturalResourceId;
		if (iconImg != null) { iconImg.sprite = IconManager.instance.GetSpriteIcon(naturalResourceId); }
		if (iconImg2 != null) { iconImg2.sprite = IconManager.instance.GetSpriteIcon(naturalResourceId); }
		RefreshDemands();
		RefreshEnRoute();
	}
	public void Init(Building building, AnimalID animalId)
	{
		Reset();

		this.building = building;

		this.animalId = animalId;
		if (iconImg != null) { iconImg.sprite = IconManager.instance.GetSpriteIcon(animalId); }
		if (iconImg2 != null) { iconImg2.sprite = IconManager.instance.GetSpriteIcon(animalId); }
		RefreshDemands();
		RefreshEnRoute();
	}
	public void Init(Building building, MiscellaneousCategory miscCategoryId, ItemDemandBase.SourceType sourceType)
	{
		Reset();

		this.building = building;
		this.miscCategoryId = miscCategoryId;
		this.sourceType = sourceType;

		if (iconImg != null) { iconImg.sprite = IconManager.instance.GetSpriteIcon(miscCategoryId); }
		if (iconImg2 != null) { iconImg2.sprite = IconManager.instance.GetSpriteIcon(miscCategoryId); }
		RefreshDemands();
		RefreshEnRoute();
	}
	

	private void Reset()
	{
		itemTypeId = ItemID._NONE;
		itemCategory = Item.Category._NONE;
		naturalResourceId = NaturalResourceID._NONE;
		animalId = AnimalID._NONE;
		miscCategoryId = MiscellaneousCategory._NONE;
	}

	public void UnInit()
	{
		building = null;
		storageData = null;

		urgentDemandCount = 0;
		enRouteCount = 0;

		Reset();
	}

	/// <summary>
	/// The item id is checked before the category. If neither is set, urgentDemandCount keeps its
	/// current value, and it is 0 only after UnInit.
	/// </summary>
	public void RefreshDemands()
	{
		if (itemTypeId != ItemID._NONE)
		{
			// A null building gives 0 through the null-conditional call and the ?? operator, which
			// hides the group.
			urgentDemandCount = building?.GetUrgentDemandCount(sourceType, itemTypeId) ?? 0;
		}
		else if (itemCategory != Item.Category._NONE)
		{
			urgentDemandCount = building?.GetUrgentDemandCount(sourceType, itemCategory) ?? 0;
		}

		if (urgentDemandCount > 0)
		{
			demandsGrp.SetActive(true);
		}
		else
		{
			demandsGrp.SetActive(false);
		}
	}
	public void RefreshEnRoute()
	{
		// Same selection as RefreshDemands, but the count comes from storageData, and a null
		// storageData gives 0.
		if (itemTypeId != ItemID._NONE)
		{
			enRouteCount = storageData?.GetDestinedAmountOfItem(itemTypeId) ?? 0;
		}
		else if (itemCategory != Item.Category._NONE)
		{
			enRouteCount = storageData?.GetDestinedAmountOfItem(itemCategory) ?? 0;
		}

		if (enRouteCount > 0)
		{
			enRoutesGrp.SetActive(true);
			// The label is written only when the group is shown. While hidden, it keeps its last
			// text.
			enRoutesLbl.text = enRouteCount.ToString();
		}
		else
		{
			enRoutesGrp.SetActive(false);
		}
	}

	public void Prompt()
	{
		// GetComponent runs on every call, so an Animator must be on the same GameObject with
		// "Prompt" and "Normal" triggers.
		GetComponent<Animator>().SetTrigger("Prompt");
	}
	public void Unprompt()
	{
		GetComponent<Animator>().SetTrigger("Normal");
	}
}
