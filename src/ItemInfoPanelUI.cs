/*
 * Shows information on one goods type or category, with one section sub-panel visible at a time.
 * Init stores the item and category, sets the title and initialises the sub-panels. Open then
 * activates the panel and opens the remembered section, which syncs its toggle and opens and
 * refreshes that sub-panel. While the panel is active, Update refreshes the open sub-panel every
 * half second of unscaled time. Close shuts the sub-panel and any open help, hides the panel and
 * raises onClose only if it was visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Panel for one goods type or goods category, opened from the global storage panel. A toggle per
/// section shows one sub-panel at a time; a timer refreshes the open section.
/// </summary>
public class ItemInfoPanelUI : BaseMonoBehaviour
{
    /// <summary>
    /// Each section maps to a toggle, a sub-panel and a help type through the switches below, and
    /// any unlisted value falls back to the overview.
    /// </summary>
    public enum Section
    {
        OVERVIEW,
        PRODUCTION,
        CONSUMPTION,
        STORAGE,
        FLAG_RULES,
    }

    public TextMeshProUGUI titleLbl;
    public Button closeBtn;

    [Header("Sections")]
    public Toggle overviewTgl;
    public Toggle productionTgl;
    public Toggle consumptionTgl;
    public Toggle storageTgl;
    public Toggle flagRulesTgl;

    public ItemInfoDetailsUI detailsUI;
    public ItemInfoSubPanelUI productionUI;
    public ItemInfoConsumptionUI consumptionUI;
    public ItemInfoStorageUI storageUI;
    public ItemInfoFlagRulesUI flagRulesUI;

    [Header("Help")]
    public Transform helpHolderTfm;

    /// <summary>
    /// Raised by Close only when the panel was active before closing, so closing an already hidden
    /// panel notifies no one.
    /// </summary>
    public event System.Action onClose;

    public ItemID itemTypeId { get; private set; }
    public Item.Category itemCategory { get; private set; }
    public Section currentSection { get; private set; }

    /// <summary>
    /// The sub-panel that gets the timed refreshes. It is null when no section is open, and
    /// CloseSubPanel clears it before another section opens.
    /// </summary>
    private ItemInfoSubPanelUI currentSubPanel;
    /// <summary>
    /// Set while OpenSection turns a toggle on in code, so that toggle's own callback does not
    /// reopen the section.
    /// </summary>
    private bool isSettingToggles;
    /// <summary>
    /// Lets Close shut the help through ToggleHelp, and tells ToggleHelp whether to open or close.
    /// </summary>
    private bool isHelpOpen;
    /// <summary>
    /// Seconds of unscaled time since the last refresh. Open resets it, so the first timed refresh
    /// comes a full delay after the section's initial refresh.
    /// </summary>
    private float refreshTimer;

    private const float REFRESH_DELAY = 0.5f;

    public void InitGame()
    {
        closeBtn.interactable = true;
    }

    public void UnInitGame()
    {
        if (gameObject.activeSelf)
        {
            Close();
        }
    }

    /// <summary>
    /// presetSection is only stored here; the section is actually shown on the next Open.
    /// </summary>
    public void Init(ItemID itemTypeId, Item.Category itemCategory, Section presetSection = Section.OVERVIEW)
    {
        // A panel still open on another item closes its section first.
        CloseSubPanel();

        this.itemTypeId = itemTypeId;
        this.itemCategory = itemCategory;
        currentSection = presetSection;

        // The type id takes precedence over the category for the title. When both are _NONE, the
        // title keeps its previous text.
        if (itemTypeId != ItemID._NONE)
        {
            titleLbl.text = itemTypeId.ToName();
        }
        else if (itemCategory != Item.Category._NONE)
        {
            titleLbl.text = itemCategory.ToName();
        }

        detailsUI.Init(itemTypeId, itemCategory);
        consumptionUI.Init(itemTypeId, itemCategory);
        storageUI.Init(itemTypeId, itemCategory);
        flagRulesUI.Init(itemTypeId, itemCategory);
    }

    public void Open()
    {
        gameObject.SetActive(true);
        refreshTimer = 0f;
        OpenSection(currentSection);
    }

    public void Close()
    {
        CloseSubPanel();

        if (isHelpOpen)
        {
            ToggleHelp();
        }

        // Read before deactivating, because afterwards activeSelf is always false.
        bool wasOpen = gameObject.activeSelf;
        gameObject.SetActive(false);

        if (wasOpen && onClose != null)
        {
            onClose();
        }
    }

    /// <summary>
    /// The tutorial keeps the panel open while it points at it.
    /// </summary>
    public void SetCloseDisabled(bool isDisabled)
    {
        closeBtn.interactable = !isDisabled;
    }

    public void PromptClickOverview()
    {
        Animator animator = overviewTgl.GetComponent<Animator>();
        if (animator != null)
        {
            animator.SetTrigger("Prompt");
        }
    }

    /// <summary>
    /// Runs only while the GameObject is active, so refreshes stop when the panel is hidden, and
    /// unscaled time keeps them going when game time is paused or slowed. With 0.2 s frames the
    /// timer reaches 0.6 on the third frame, refreshes once and drops the extra 0.1.
    /// </summary>
    private void Update()
    {
        refreshTimer += Time.unscaledDeltaTime;
        if (refreshTimer >= REFRESH_DELAY)
        {
            refreshTimer = 0f;
            if (currentSubPanel != null)
            {
                currentSubPanel.Refresh();
            }
        }
    }

    /// <summary>
    /// OVERVIEW and any unlisted value map to detailsUI.
    /// </summary>
    private ItemInfoSubPanelUI GetSubPanel(Section section)
    {
        switch (section)
        {
            case Section.PRODUCTION:
                return productionUI;
            case Section.CONSUMPTION:
                return consumptionUI;
            case Section.STORAGE:
                return storageUI;
            case Section.FLAG_RULES:
                return flagRulesUI;
            default:
                return detailsUI;
        }
    }

    private Toggle GetSectionToggle(Section section)
    {
        switch (section)
        {
            case Section.PRODUCTION:
                return productionTgl;
            case Section.CONSUMPTION:
                return consumptionTgl;
            case Section.STORAGE:
                return storageTgl;
            case Section.FLAG_RULES:
                return flagRulesTgl;
            default:
                return overviewTgl;
        }
    }

    private void OpenSection(Section section)
    {
        CloseSubPanel();

        currentSection = section;

        isSettingToggles = true;
        // Turning this toggle on fires its callback, which ClickSection ignores while the flag is
        // set.
        GetSectionToggle(section).isOn = true;
        isSettingToggles = false;

        currentSubPanel = GetSubPanel(section);
        if (currentSubPanel != null)
        {
            currentSubPanel.Open();
            // Refreshed at once so that content appears without waiting for the timer.
            currentSubPanel.Refresh();
        }
    }

    private void CloseSubPanel()
    {
        if (currentSubPanel != null)
        {
            currentSubPanel.Close();
            currentSubPanel = null;
        }
    }

    private void ClickSection(Section section, bool isOn)
    {
        // Ignores off events, toggle changes made by OpenSection, and callbacks while the panel is
        // inactive.
        if (isOn && !isSettingToggles && gameObject.activeSelf)
        {
            OpenSection(section);
        }
    }

    public void ClickOverview(bool isOn)
    {
        ClickSection(Section.OVERVIEW, isOn);
    }

    public void ClickProduction(bool isOn)
    {
        ClickSection(Section.PRODUCTION, isOn);
    }

    public void ClickConsumption(bool isOn)
    {
        ClickSection(Section.CONSUMPTION, isOn);
    }

    public void ClickStorage(bool isOn)
    {
        ClickSection(Section.STORAGE, isOn);
    }

    public void ClickFlagRules(bool isOn)
    {
        ClickSection(Section.FLAG_RULES, isOn);
    }

    /// <summary>
    /// Respects the lock that SetCloseDisabled places on the button.
    /// </summary>
    public void ClickClose()
    {
        if (closeBtn.interactable)
        {
            Close();
        }
    }

    /// <summary>
    /// The help content matches the section open at the moment help is opened; switching sections
    /// later does not change it.
    /// </summary>
    public void ToggleHelp()
    {
        isHelpOpen = !isHelpOpen;
        if (isHelpOpen)
        {
            GameUI.instance.OpenTopLeftHelpPanel(helpHolderTfm, GetHelpType(currentSection));
        }
        else
        {
            GameUI.instance.CloseTopLeftHelpPanel();
        }
    }

    private static Lexicon.HelpType GetHelpType(Section section)
    {
        switch (section)
        {
            case Section.PRODUCTION:
                return Lexicon.HelpType.ItemInforoduction;
            case Section.CONSUMPTION:
                return Lexicon.HelpType.ItemInfoConsumption;
            case Section.STORAGE:
                return Lexicon.HelpType.ItemInfoStorage;
            case Section.FLAG_RULES:
                return Lexicon.HelpType.ItemInfoRoadPostRules;
            default:
                return Lexicon.HelpType.ItemmInfoOverview;
        }
    }
}
