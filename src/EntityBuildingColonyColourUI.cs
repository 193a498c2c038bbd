using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The headquarters' colony colour section: one swatch per colour, the owner's own colour marked,
/// and colours held by other colonies (outside the owner's team) not selectable. Picking a swatch
/// sends a colour change for the local player.
/// </summary>
public class EntityBuildingColonyColourUI : EntitySubInfoUI
{
	[Header("Colours")]
	public List<Button> colourBtns = new List<Button>();
	public List<Image> colourImgs = new List<Image>();
	public List<GameObject> selectedGrps = new List<GameObject>();

	private Building building;

	public void Init(Building building)
	{
		RemoveListeners();
		this.building = building;

		Draw();
		Open();
	}

	protected override void AddListeners()
	{
		if (building != null)
		{
			building.ownerData.owner.onColourChanged += Owner_onColourChanged;
		}
	}

	protected override void RemoveListeners()
	{
		if (building != null)
		{
			building.ownerData.owner.onColourChanged -= Owner_onColourChanged;
		}
	}

	private void Owner_onColourChanged(PlayerColourId playerColourId)
	{
		Draw();
	}

	/// <summary>
	/// Swatch i stands for the colour with value i.
	/// </summary>
	private void Draw()
	{
		Player owner = building.ownerData.owner;
		bool isMine = owner == Player.me;

		for (int i = 0; i < colourBtns.Count; i++)
		{
			PlayerColourId colourId = (PlayerColourId)i;

			if (i < colourImgs.Count)
			{
				colourImgs[i].color = colourId.ToColour1();
			}
			if (i < selectedGrps.Count)
			{
				selectedGrps[i].SetActive(owner.colourId == colourId);
			}
			colourBtns[i].interactable = isMine && owner.colourId != colourId && !IsColourTaken(owner, colourId);
		}
	}

	private static bool IsColourTaken(Player owner, PlayerColourId colourId)
	{
		foreach (Player player in Game.instance.playerManager.players)
		{
			if (player == owner || (owner.team != null && player.team == owner.team))
			{
				continue;
			}
			if (player.colourId == colourId)
			{
				return true;
			}
		}
		return false;
	}

	public override void Refresh()
	{
		Draw();
	}

	public override void Close()
	{
		base.Close();
		building = null;
	}

	public void ClickColour(int index)
	{
		if (building == null || building.ownerData.owner != Player.me)
		{
			return;
		}

		PlayerColourId colourId = (PlayerColourId)index;
		if (IsColourTaken(Player.me, colourId))
		{
			return;
		}

		Game.instance.RecordUserCommand(new ChangeColonyColourUserCommand(colourId), Player.me);
	}
}
