/*
 * Holds a team's identity, member players, a shared item store and the bounds of fog-of-war tiles
 * registered for it, and saves and loads them as one record. Members add and remove stacks in
 * availableItemDict, and withdrawals take from it, capped at what is stored; changes raise
 * onItemsChanged with a copy of the stacks involved, or with null from TryWithdrawItem. Loading
 * records players only as game IDs, so OnPostDeserialise must run after Deserialise, once the
 * player manager can resolve those IDs, to fill players.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

public class Team : ISerialisable
{
	/// <summary>
	/// Handlers may receive null, which TryWithdrawItem passes instead of a stack list.
	/// </summary>
	public event Action<List<ItemStack>> onItemsChanged;

	public void Init(int id)
	{
		this.id = id;
		// The colour is taken directly from the team id, so the id must be a valid PlayerColourId
		// value.
		this.colourId = (PlayerColourId)id;
		// Looks up a localised name under a key built from the id, such as TeamName_2.
		this.name = LocalizationManager.GetTranslation(ReusableData.FormatString("TeamName_{0}", id), true, 0, true, false, null, null);
	}

	public void OnPostDeserialise()
	{
		// Without stored IDs from Deserialise there is nothing to resolve and players is left
		// unchanged.
		if (this.ppPlayerGameIds == null)
		{
			return;
		}
		foreach (byte playerGameId in this.ppPlayerGameIds)
		{
			// Appends to players rather than replacing it, so this should run once per load.
			this.players.Add(Game.instance.playerManager.GetPlayerByGameId(playerGameId));
		}
	}

	public void AddSharedResources(Player player, List<ItemStack> itemStacks)
	{
		foreach (ItemStack itemStack in itemStacks)
		{
			int storedAmount = 0;
			// An existing entry is only increased; entries drained to 0 stay in the dictionary, so
			// they also take this path.
			if (this.availableItemDict.TryGetValue(itemStack.itemTypeId, out storedAmount))
			{
				this.availableItemDict[itemStack.itemTypeId] = storedAmount + itemStack.quantity;
			}
			else
			{
				// Every member of the contributing player's team is told the first time an item
				// type ever enters storage.
				if (player.team != null)
				{
					foreach (Player otherPlayer in player.team.players)
					{
						otherPlayer.CreateTeamStorageContributionNotification(player, itemStack.itemTypeId);
					}
				}
				this.availableItemDict[itemStack.itemTypeId] = itemStack.quantity;
			}
		}
		Action<List<ItemStack>> action = this.onItemsChanged;
		if (action == null)
		{
			return;
		}
		// Listeners get a new list, so changes they make do not reach the caller's list.
		action(new List<ItemStack>(itemStacks));
	}

	public void RemoveSharedResources(Player player, List<ItemStack> itemStacks)
	{
		foreach (ItemStack itemStack in itemStacks)
		{
			int storedAmount = 0;
			if (this.availableItemDict.TryGetValue(itemStack.itemTypeId, out storedAmount))
			{
				// Clamped at 0, so removing 5 from 3 stored leaves 0; item types not in storage
				// are ignored.
				this.availableItemDict[itemStack.itemTypeId] = Mathf.Max(0, storedAmount - itemStack.quantity);
			}
		}
		Action<List<ItemStack>> action = this.onItemsChanged;
		if (action == null)
		{
			return;
		}
		action(new List<ItemStack>(itemStacks));
	}

	public void GetStoredItemStacks(ref List<ItemStack> itemStacks)
	{
		// Appends one stack per entry, including entries at 0, without clearing the caller's list
		// first.
		using (Dictionary<ItemID, int>.Enumerator enumerator = this.availableItemDict.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				KeyValuePair<ItemID, int> keyValuePair = enumerator.Current;
				itemStacks.Add(new ItemStack
				{
					itemTypeId = keyValuePair.Key,
					quantity = keyValuePair.Value
				});
			}
		}
	}

	/// <summary>
	/// Each order takes at most what is stored: asking for 10 with 4 in storage takes 4 and leaves
	/// 0. Only one-off orders have their remaining amount reduced. Returns false, without raising
	/// the change event, when no ordered item type was stored.
	/// </summary>
	public bool TryWithdrawItems(Player player, List<BuildingAlliedTradeTerminalWithdrawalOrder> withdrawalOrders, ref List<ItemStack> withdrawnItems)
	{
		// The caller's list is cleared so it holds only this call's withdrawals.
		withdrawnItems.Clear();
		foreach (BuildingAlliedTradeTerminalWithdrawalOrder buildingAlliedTradeTerminalWithdrawalOrder in withdrawalOrders)
		{
			int storedAmount = 0;
			// An entry drained to 0 still matches and adds a zero-quantity stack, which counts
			// toward a true result.
			if (this.availableItemDict.TryGetValue(buildingAlliedTradeTerminalWithdrawalOrder.itemTypeId, out storedAmount))
			{
				int takeAmount = Mathf.Min(buildingAlliedTradeTerminalWithdrawalOrder.GetAmount(), storedAmount);
				Debug.LogFormat("currentAmount: {0}, takeAmount: {1}", new object[]
				{
					storedAmount,
					takeAmount
				});
				this.availableItemDict[buildingAlliedTradeTerminalWithdrawalOrder.itemTypeId] = storedAmount - takeAmount;
				if (buildingAlliedTradeTerminalWithdrawalOrder.type == BuildingAlliedTradeTerminalWithdrawalOrder.Type.ONE_OFF)
				{
					// A one-off order keeps its remaining amount across calls, so repeated
					// withdrawals count down toward it.
					buildingAlliedTradeTerminalWithdrawalOrder.currentAmount -= takeAmount;
				}
				withdrawnItems.Add(new ItemStack
				{
					itemTypeId = buildingAlliedTradeTerminalWithdrawalOrder.itemTypeId,
					quantity = takeAmount
				});
			}
		}
		if (withdrawnItems.Count == 0)
		{
			return false;
		}
		Action<List<ItemStack>> action = this.onItemsChanged;
		if (action != null)
		{
			action(new List<ItemStack>(withdrawnItems));
		}
		return true;
	}

	public bool TryWithdrawItem(ItemID itemTypeId, out int amount)
	{
		// Takes the whole stored amount of the item, leaving its entry at 0; an unknown item
		// returns false with amount 0.
		amount = 0;
		int storedAmount;
		if (!this.availableItemDict.TryGetValue(itemTypeId, out storedAmount))
		{
			return false;
		}
		amount = storedAmount;
		int takeAmount = Mathf.Min(amount, storedAmount);
		this.availableItemDict[itemTypeId] = storedAmount - takeAmount;
		Action<List<ItemStack>> action = this.onItemsChanged;
		if (action != null)
		{
			// Listeners are given null here instead of a stack list.
			action(null);
		}
		return true;
	}

	public void OnRegisterNewFogOfWar(FloorTile tile)
	{
		// Grows the stored bounds to include the tile: with a minimum x of 5 and maximum of 10, a
		// tile at x = 3 sets the minimum to 3.
		if (tile.coord.x < this.minFogOfWarX)
		{
			this.minFogOfWarX = tile.coord.x;
		}
		else if (tile.coord.x > this.maxFogOfWarX)
		{
			this.maxFogOfWarX = tile.coord.x;
		}
		if (tile.coord.y < this.minFogOfWarY)
		{
			this.minFogOfWarY = tile.coord.y;
			return;
		}
		if (tile.coord.y > this.maxFogOfWarY)
		{
			this.maxFogOfWarY = tile.coord.y;
		}
	}

	public override string ToString()
	{
		return ReusableData.FormatString("Team[{0}]", this.id);
	}

	public int Serialise(byte[] buffer, int offset)
	{
		// The write order here must match the read order in Deserialise.
		offset = DataEncoder.Encode(this.id, buffer, offset);
		offset = DataEncoder.Encode(this.name, buffer, offset);
		offset = DataEncoder.Encode(this.colourId, buffer, offset);
		// Players are written through EncodePlayers and read back only as game IDs into
		// ppPlayerGameIds.
		offset = DataEncoder.EncodePlayers(this.players, buffer, offset);
		offset = DataEncoder.Encode(this.gameplayState, buffer, offset);
		offset = DataEncoder.Encode(this.availableItemDict, buffer, offset);
		offset = DataEncoder.Encode(this.minFogOfWarX, buffer, offset);
		offset = DataEncoder.Encode(this.maxFogOfWarX, buffer, offset);
		offset = DataEncoder.Encode(this.minFogOfWarY, buffer, offset);
		return DataEncoder.Encode(this.maxFogOfWarY, buffer, offset);
	}

	public int Deserialise(byte[] buffer, int offset)
	{
		offset = DataEncoder.Decode(out this.id, buffer, offset);
		offset = DataEncoder.Decode(out this.name, buffer, offset);
		offset = DataEncoder.Decode(out this.colourId, buffer, offset);
		offset = DataEncoder.DecodePlayers(out this.ppPlayerGameIds, buffer, offset);
		offset = DataEncoder.Decode(out this.gameplayState, buffer, offset);
		offset = DataEncoder.Decode(out this.availableItemDict, buffer, offset);
		// Fog-of-war bounds are read only when the current bundle version is at least 1373;
		// otherwise they keep their existing values.
		if (Game.instance.currentBundleVersion >= 1373)
		{
			offset = DataEncoder.Decode(out this.minFogOfWarX, buffer, offset);
			offset = DataEncoder.Decode(out this.maxFogOfWarX, buffer, offset);
			offset = DataEncoder.Decode(out this.minFogOfWarY, buffer, offset);
			offset = DataEncoder.Decode(out this.maxFogOfWarY, buffer, offset);
		}
		return offset;
	}

	public int id;

	public string name = "";

	public PlayerColourId colourId;

	public List<Player> players = new List<Player>();

	/// <summary>
	/// Game IDs read by Deserialise, held until OnPostDeserialise turns them into Player
	/// references.
	/// </summary>
	private byte[] ppPlayerGameIds;

	public Team.GameplayState gameplayState;

	/// <summary>
	/// Shared stock per item type, keyed through ItemIDComparer.instance; quantities never go below
	/// 0.
	/// </summary>
	public Dictionary<ItemID, int> availableItemDict = new Dictionary<ItemID, int>(ItemIDComparer.instance);

	public int minFogOfWarX;

	public int maxFogOfWarX;

	public int minFogOfWarY;

	public int maxFogOfWarY;

	public enum GameplayState
	{
		Active,
		Defeated
	}
}
