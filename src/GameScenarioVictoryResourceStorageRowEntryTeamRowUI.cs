/*
 * Shows one team's entry under a resource-storage victory condition. Init stores the condition and
 * team, titles the row with the team name, and tints the icon, progress bar and background from
 * the team colour, then refreshes. Refresh and Deactivate return any pooled player rows to the
 * pool. Deactivate also drops the stored condition and team, so a reused instance keeps nothing
 * from its last use.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class GameScenarioVictoryResourceStorageRowEntryTeamRowUI : AssetPoolItem
{
	public Image backgroundImg;
	public Image teamIconImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI progressLbl;
	public GameObject progressGrp;
	public SlicedFilledImage progressBar;
	float maxWidth;
	public GameObject completeGrp;
	public Transform playerHolderTfm;

	ScenarioVictoryResourceStorageInfo victoryResourceStorageInfo;
	Team team;

	List<GameScenarioVictoryResourceStorageRowEntryRowUI> playerEntryRowUIs = new List<GameScenarioVictoryResourceStorageRowEntryRowUI>();

    public void Init(ScenarioVictoryResourceStorageInfo victoryResourceStorageInfo, Team team)
    {
		this.victoryResourceStorageInfo = victoryResourceStorageInfo;
		this.team = team;

		this.titleLbl.text = team.name;
		var colour = team.colourId.ToColour1();
		teamIconImg.color = colour;
		// Multiplying by 0.4 darkens the colour: a component of 1.0 becomes 0.4. Alpha is scaled
		// too.
		backgroundImg.color = colour * 0.4f;
		progressBar.color = colour;

		Refresh();
    }

	public override void Activate()
	{
		base.Activate();

		Refresh();
	}

	public override void Deactivate()
	{
		base.Deactivate();

		victoryResourceStorageInfo = null;
		team = null;

		ClearPlayerRows();
	}

	private void ClearPlayerRows()
	{
		int i = playerEntryRowUIs.Count;
		while (i-- > 0)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem<GameScenarioVictoryResourceStorageRowEntryRowUI>(playerEntryRowUIs[i]);
		}
		playerEntryRowUIs.Clear();
	}

	public void Refresh()
	{
		ClearPlayerRows();
	}
}
