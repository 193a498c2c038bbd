/*
 * Victory condition met when the trade terminal has received at least the listed quantity of every
 * item, counted per player or summed across a team. The final entity is the player's newest
 * Space_Port. The description lists each quantity and item name. The item list is read back only
 * from bundle version 1652 on.
 */
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class ScenarioVictoryFulfilSupplyTaskInfo : ScenarioVictoryConditionInfo
{
    public List<ItemStack> itemStacks = new List<ItemStack>();

    public ScenarioVictoryFulfilSupplyTaskInfo()
    {
        typeId = ScenarioVictoryID.Fulfil_Supply_Task;
    }

    public override ScenarioVictoryConditionInfo Clone()
    {
        // A new list is filled with each stack's Clone() result instead of sharing this list.
        var cloneItemHordes = new List<ItemStack>();
        foreach(ItemStack item in itemStacks)
        {
            cloneItemHordes.Add(item.Clone());
        }

        var clone = new ScenarioVictoryFulfilSupplyTaskInfo()
        {
            itemStacks = cloneItemHordes,
            timeLimitTicks = timeLimitTicks
        };
        return clone;
    }

    public override bool HasMet(Player player)
    {
        // The flag records a shortfall and the loop stops at the first one; the method returns its
        // negation, so an empty itemStacks list yields true.
        bool hasMet = false;
        foreach (ItemStack item in itemStacks)
        {
            int count;
            // A missing entry leaves count at 0, so an item never supplied fails unless its
            // quantity is 0 or less.
            player.tradeTerminalItemSuppliedDict.TryGetValue(item.itemTypeId, out count);
            if (count < item.quantity)
            {
                hasMet = true;
                break;
            }
        }
        return !hasMet;
    }

    public override bool HasMet(Team team)
    {
        bool hasMet = false;
        foreach (ItemStack itemHorde in itemStacks)
        {
            // Supplies are summed per item across team members; e.g. 4 and 7 against a quantity of
            // 10 give 11, which passes.
            int count = 0;
            foreach (Player player in team.players)
            {
                int playerCount;
                player.tradeTerminalItemSuppliedDict.TryGetValue(itemHorde.itemTypeId, out playerCount);
                count += playerCount;
            }
            if (count < itemHorde.quantity)
            {
                hasMet = true;
                break;
            }
        }
        return !hasMet;
    }

    public override Entity GetFinalEntity(Player player)
    {
        List<Building> spacePorts;
        // Returns the last Space_Port in the player's list, or null when there is none.
        if(player.buildingsDict.TryGetValue(BuildingID.Space_Port, out spacePorts))
        {
            if (spacePorts != null && spacePorts.Count > 0)
            {
                return spacePorts[spacePorts.Count - 1];
            }
        }
        return null;
    }

    public override string GetDescription(bool useEnglishOverride = false, Dictionary<string, string> fallbackCustomEntityNameDict = null)
    {
        var sb = new StringBuilder();
        foreach (ItemStack item in itemStacks)
        {
            // Entries are joined with ", " into text such as "5 X, 3 Y", and the whole text fills
            // slot {0} of the template.
            if (sb.Length > 0)
            {
                sb.Append(", ");
            }

            string itemString = Regex.Replace(item.itemTypeId.ToName(), @"!(\w+Name)", (Match match) =>
            {
                if (fallbackCustomEntityNameDict != null)
                {
                    string nameOut;
                    if (fallbackCustomEntityNameDict.TryGetValue(match.Groups[1].Value, out nameOut))
                    {
                        return nameOut;
                    }
                }
                return match.Value;
            });
            sb.AppendFormat("{0} {1}", item.quantity, itemString);
        }
        return ReusableData.FormatString(Lexicon.GetDescription(typeId, useEnglishOverride), sb);
    }

    public override int Serialise(byte[] buffer, int offset)
    {
        offset = DataEncoder.EncodeList<ItemStack>(itemStacks, buffer, offset);
        return base.Serialise(buffer, offset);
    }

    public override int Deserialise(byte[] buffer, int offset)
    {
        // Older data has no item list, so itemStacks keeps its empty initial list; Serialise
        // always writes it.
        if(currentDeserialiseBundleVersion >= 1652)
        {
            offset = DataEncoder.DecodeList<ItemStack>(out itemStacks, buffer, offset);
        }
        return base.Deserialise(buffer, offset);
    }
}
