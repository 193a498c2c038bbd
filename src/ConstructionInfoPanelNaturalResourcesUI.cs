/*
 * Fills a panel with up to three tiers of mineable natural resources, one tier for each of
 * resource group ids 0, 1 and 2 read from the building's data. Each tier is shown only if its
 * group has entries. Its image slots get one icon per resource. A rate label, built from the
 * group's first resource, shows a per-unit time passed through ToGameDayRateFromSeconds and is
 * coloured by whether the player has a mining speed bonus. The collector overload takes each
 * tier's quantity from its group's first entry, while the mountain-mine overload uses one stack
 * quantity for all tiers.
 */
using static Game;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class ConstructionInfoPanelNaturalResourcesUI : BaseMonoBehaviour
{
    [Header("Info")]
    public GameObject level1Grp;
    /// <summary>
    /// Icon slots for tier 1: slots past the number of group-0 resources are hidden, and resources
    /// past the number of slots are not shown.
    /// </summary>
    public List<Image> level1IconImgs;
    public TextMeshProUGUI level1QuantityLbl;
    public TextMeshProUGUI level1RateLbl;
    public GameObject level2Grp;
    public List<Image> level2IconImgs;
    public TextMeshProUGUI level2QuantityLbl;
    public TextMeshProUGUI level2RateLbl;
    public GameObject level3Grp;
    public List<Image> level3IconImgs;
    public TextMeshProUGUI level3QuantityLbl;
    public TextMeshProUGUI level3RateLbl;

    [Header("Custom")]
    public Color timeBonusCol;
    public Color timeDefaultCol;

    /// <summary>
    /// Collector variant: besides icons and rates, it writes each tier's quantity label using the
    /// pattern x{0}.
    /// </summary>
    public void Init(BuildingProductionResourceCollectorDataInfo info)
    {
        var mineableInfos = info.GetMineableNaturalResourceInfosByGroupId(0);
        // Starts at 1, but every non-empty group overwrites it with its own first entry's
        // harvestAmount before use, so each tier divides by its own group's amount.
        var quantity = 1;
        // An empty group hides its whole tier and leaves that tier's icons and labels as they were
        // from any earlier call.
        level1Grp.SetActive(mineableInfos.Count > 0);
        if (mineableInfos.Count > 0)
        {
            // Only the first resource's harvestAmount is used for the whole tier, both for the xN
            // label and as the rate divisor.
            quantity = mineableInfos[0].harvestAmount;
            for (int i = 0; i < level1IconImgs.Count; i++)
            {
                if (i < mineableInfos.Count)
                {
                    // The sprite comes from the matching entry's resource type id, so slot order
                    // follows the group's list order.
                    level1IconImgs[i].sprite = IconManager.instance.GetSpriteIcon(mineableInfos[i].naturalResourceTypeId);
                    level1IconImgs[i].gameObject.SetActive(true);
                }
                else
                {
                    level1IconImgs[i].gameObject.SetActive(false);
                }
                // Label work runs once per tier, on the first slot, so a tier with no icon slots
                // never gets its rate or quantity written.
                if (i == 0)
                {
                    if (Player.me.HasMiningSpeedBonus())
                    {
                        level1RateLbl.color = timeBonusCol;
                    }
                    else
                    {
                        level1RateLbl.color = timeDefaultCol;
                    }
                    level1QuantityLbl.text = ReusableData.FormatString("x{0}", quantity);
                    // The per-unit time is processTime divided by the harvest quantity, then by
                    // the speed multiplier. For example, processTime 60, quantity 2 and multiplier
                    // 2 give 15, which ToGameDayRateFromSeconds converts before it is formatted
                    // with one decimal.
                    level1RateLbl.text = (mineableInfos[i].processTime / quantity / Player.me.GetMiningSpeedMultiplier()).ToGameDayRateFromSeconds().ToString("0.0");
                }
            }
        }

        // Tiers 2 and 3 repeat the tier-1 steps; the three blocks differ only in the group id and
        // in the slot list and labels they write.
        mineableInfos = info.GetMineableNaturalResourceInfosByGroupId(1);
        level2Grp.SetActive(mineableInfos.Count > 0);
        if (mineableInfos.Count > 0)
        {
            quantity = mineableInfos[0].harvestAmount;
            for (int i = 0; i < level2IconImgs.Count; i++)
            {
                if (i < mineableInfos.Count)
                {
                    level2IconImgs[i].sprite = IconManager.instance.GetSpriteIcon(mineableInfos[i].naturalResourceTypeId);
                    level2IconImgs[i].gameObject.SetActive(true);
                }
                else
                {
                    level2IconImgs[i].gameObject.SetActive(false);
                }
                if (i == 0)
                {
                    if (Player.me.HasMiningSpeedBonus())
                    {
                        level2RateLbl.color = timeBonusCol;
                    }
                    else
                    {
                        level2RateLbl.color = timeDefaultCol;
                    }
                    level2QuantityLbl.text = ReusableData.FormatString("x{0}", quantity);
                    level2RateLbl.text = (mineableInfos[i].processTime / quantity / Player.me.GetMiningSpeedMultiplier()).ToGameDayRateFromSeconds().ToString("0.0");
                }
            }
        }

        mineableInfos = info.GetMineableNaturalResourceInfosByGroupId(2);
        level3Grp.SetActive(mineableInfos.Count > 0);
        if (mineableInfos.Count > 0)
        {
            quantity = mineableInfos[0].harvestAmount;
            for (int i = 0; i < level3IconImgs.Count; i++)
            {
                if (i < mineableInfos.Count)
                {
                    level3IconImgs[i].sprite = IconManager.instance.GetSpriteIcon(mineableInfos[i].naturalResourceTypeId);
                    level3IconImgs[i].gameObject.SetActive(true);
                }
                else
                {
                    level3IconImgs[i].gameObject.SetActive(false);
                }
                if (i == 0)
                {
                    if (Player.me.HasMiningSpeedBonus())
                    {
                        level3RateLbl.color = timeBonusCol;
                    }
                    else
                    {
                        level3RateLbl.color = timeDefaultCol;
                    }
                    level3QuantityLbl.text = ReusableData.FormatString("x{0}", quantity);
                    level3RateLbl.text = (mineableInfos[i].processTime / quantity / Player.me.GetMiningSpeedMultiplier()).ToGameDayRateFromSeconds().ToString("0.0");
                }
            }
        }

        // The panel is shown even when all three groups are empty, in which case every tier is
        // hidden.
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Mountain-mine variant: it draws the same three tiers, but writes no quantity labels, and all
    /// tiers share one divisor.
    /// </summary>
    public void Init(BuildingProductionMountainMineDataInfo info)
    {
        var mineableInfos = info.GetMineableNaturalResourceInfosByGroupId(0);
        // The quantity of the _UNSPECIFIED_NATURAL_RESOURCE stack is read once here and divides
        // every tier's process time.
        var quantity = info.GetItemStack(ItemID._UNSPECIFIED_NATURAL_RESOURCE).quantity;
        level1Grp.SetActive(mineableInfos.Count > 0);
        if (mineableInfos.Count > 0)
        {
            for (int i = 0; i < level1IconImgs.Count; i++)
            {
                if (i < mineableInfos.Count)
                {
                    level1IconImgs[i].sprite = IconManager.instance.GetSpriteIcon(mineableInfos[i].naturalResourceTypeId);
                    level1IconImgs[i].gameObject.SetActive(true);
                }
                else
                {
                    level1IconImgs[i].gameObject.SetActive(false);
                }
                if (i == 0)
                {
                    if (Player.me.HasMiningSpeedBonus())
                    {
                        level1RateLbl.color = timeBonusCol;
                    }
                    else
                    {
                        level1RateLbl.color = timeDefaultCol;
                    }
                    // For example, processTime 120 with a stack quantity of 4 and multiplier 1
                    // gives 30 before conversion.
                    level1RateLbl.text = (mineableInfos[i].processTime / quantity / Player.me.GetMiningSpeedMultiplier()).ToGameDayRateFromSeconds().ToString("0.0");
                }
            }
        }

        mineableInfos = info.GetMineableNaturalResourceInfosByGroupId(1);
        level2Grp.SetActive(mineableInfos.Count > 0);
        if (mineableInfos.Count > 0)
        {
            for (int i = 0; i < level2IconImgs.Count; i++)
            {
                if (i < mineableInfos.Count)
                {
                    level2IconImgs[i].sprite = IconManager.instance.GetSpriteIcon(mineableInfos[i].naturalResourceTypeId);
                    level2IconImgs[i].gameObject.SetActive(true);
                }
                else
                {
                    level2IconImgs[i].gameObject.SetActive(false);
                }
                if (i == 0)
                {
                    if (Player.me.HasMiningSpeedBonus())
                    {
                        level2RateLbl.color = timeBonusCol;
                    }
                    else
                    {
                        level2RateLbl.color = timeDefaultCol;
                    }
                    level2RateLbl.text = (mineableInfos[i].processTime / quantity / Player.me.GetMiningSpeedMultiplier()).ToGameDayRateFromSeconds().ToString("0.0");
                }
            }
        }

        mineableInfos = info.GetMineableNaturalResourceInfosByGroupId(2);
        level3Grp.SetActive(mineableInfos.Count > 0);
        if (mineableInfos.Count > 0)
        {
            for (int i = 0; i < level3IconImgs.Count; i++)
            {
                if (i < mineableInfos.Count)
                {
                    level3IconImgs[i].sprite = IconManager.instance.GetSpriteIcon(mineableInfos[i].naturalResourceTypeId);
                    level3IconImgs[i].gameObject.SetActive(true);
                }
                else
                {
                    level3IconImgs[i].gameObject.SetActive(false);
                }
                if (i == 0)
                {
                    if (Player.me.HasMiningSpeedBonus())
                    {
                        level3RateLbl.color = timeBonusCol;
                    }
                    else
                    {
                        level3RateLbl.color = timeDefaultCol;
                    }
                    level3RateLbl.text = (mineableInfos[i].processTime / quantity / Player.me.GetMiningSpeedMultiplier()).ToGameDayRateFromSeconds().ToString("0.0");
                }
            }
        }

        gameObject.SetActive(true);
    }
}
