/*
 * Shows one Steam Workshop scenario as a toggle row in a pooled browser list. Init stores the UGC
 * details, the row index and the scenario metadata, then Refresh fills the title, creator, player
 * counts, DLC and multiplayer badges, subscription mark and star rating. If Steam does not yet
 * have the creator's name, a placeholder shows; while active, the row listens for persona-name
 * changes and fills the name in when it arrives. Set and Select raise onSelect with the index and
 * the details.
 */
using DarkTonic.MasterAudio;
using I2.Loc;
using Steamworks;
using System;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class ScenarioBrowserRowUI : AssetPoolItem
{
	public Toggle toggle;
	public Image iconImg;
	public TextMeshProUGUI titleLbl;
	public TextMeshProUGUI creatorLbl;
	public GameObject dlc1NeededGrp;
	public GameObject singlePlayerGrp;
	public GameObject multiPlayerGrp;
	public TextMeshProUGUI playerCountLbl;
	public GameObject designedForMultiplayerGrp;
	public GameObject playButtonGameObject;
	public GameObject subscribedGameObject;

	[Header("audio")]
	[SoundGroup]
	public string saveGameButtonSFX;
	[SoundGroup]
	public string deleteGameButtonSFX;
	ScenarioGameMetadata scenarioGameMetadata;

	/// <summary>
	/// Carries the index given to Init and the row's Workshop details.
	/// </summary>
	public event Action<int, SteamUGCDetails_t> onSelect;

	public SteamUGCDetails_t scenarioDetails { get; private set; }

	/// <summary>
	/// Refresh indexes 0 to 4 in both star arrays, so each needs at least five entries.
	/// </summary>
	[FormerlySerializedAs("ratingFills")]
	public Image[] ratingFillFulls;
	public Image[] ratingFillHalfs;
	public TextMeshProUGUI rateCountLbl;


	float lastClick;

	int index;

	public void Init(int index, SteamUGCDetails_t scenarioDetails, ScenarioGameMetadata scenarioGameMetadata)
	{
		this.scenarioDetails = scenarioDetails;
		this.index = index;
		this.scenarioGameMetadata = scenarioGameMetadata;

		Refresh();
	}

	/// <summary>
	/// Needs Init first, because Deactivate sets scenarioGameMetadata to null.
	/// </summary>
	public void Refresh()
	{
		titleLbl.text = scenarioDetails.m_rgchTitle;
		RefreshCreatorName();

		dlc1NeededGrp.SetActive(scenarioGameMetadata.needsDLC1);

		// Starts with the multiplayer icon; only a team-less player count of exactly 1 swaps it
		// for the single-player icon.
		singlePlayerGrp.SetActive(false);
		multiPlayerGrp.SetActive(true);
		if (scenarioGameMetadata.teams.Count > 0)
		{
		
			// With a single team, the solo text is filled with that team's player count.
			if (scenarioGameMetadata.teams.Count == 1)
            {
				playerCountLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescSolo"), scenarioGameMetadata.teams[0].players.Count);
			}
			else
            {
				// With several teams, counts are joined by the translated versus word, e.g. teams
				// of 2, 2 and 1 give "2P <vs> 2P <vs> 1P".
				StringBuilder teamsStrBuilder = new StringBuilder();
				for (int i = 0; i < scenarioGameMetadata.teams.Count; i++)
                {
					if (teamsStrBuilder.Length > 0)
					{
						teamsStrBuilder.AppendFormat(" {0} ", LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDescVs"));
					}
					teamsStrBuilder.AppendFormat("{0}P", scenarioGameMetadata.teams[i].players.Count.ToString());
				}
				playerCountLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_TeamPlayerDesc"), teamsStrBuilder.ToString());
			}
        }
		else
        {
            // Without team data, the row falls back to the flat playerCount.
            if (scenarioGameMetadata.playerCount == 1)
            {
				playerCountLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Player_Single"), 1);
				singlePlayerGrp.SetActive(true);
				multiPlayerGrp.SetActive(false);
			}
            else
            {
				playerCountLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("Multiplayer_PlayerDesc"), scenarioGameMetadata.playerCount.ToString());
			}
		}

		designedForMultiplayerGrp.SetActive(scenarioGameMetadata.isDesignedForMultiplayer);

		playButtonGameObject.SetActive(false);
		
		subscribedGameObject.SetActive(ResourceSingleton<WorkshopManager>.Instance.CheckItemState(scenarioDetails.m_nPublishedFileId.m_PublishedFileId, EItemState.k_EItemStateSubscribed));

		var voteScore = WorkshopManager.GetVoteRating(scenarioDetails);
		// Star i, from 0 to 4, is full when score minus i is above 0.5, half when it is above 0
		// and at most 0.5, and empty otherwise. For example, 3.3 gives three full stars, star 3
		// (ratio 0.3) half and star 4 empty; exactly 3.5 makes star 3 half, not full.
		for (var i = 0; i < 5; ++i)
		{
			//update star sprite
			ratingFillFulls[i].gameObject.SetActive(false);
			ratingFillHalfs[i].gameObject.SetActive(false);
			var spriteRatio = voteScore - i;
			if (spriteRatio > 0.5f)
			{
				ratingFillFulls[i].gameObject.SetActive(true);
			}
			else if (spriteRatio > 0f)
			{
				ratingFillHalfs[i].gameObject.SetActive(true);
			}
		}

		// Total votes are up plus down; the count label hides when it is zero.
		var voteCount = scenarioDetails.m_unVotesUp + scenarioDetails.m_unVotesDown;
		if (voteCount > 0)
		{
			rateCountLbl.gameObject.SetActive(true);
			rateCountLbl.text = ReusableData.FormatString("({0})", voteCount);
		}
		else
		{
			rateCountLbl.gameObject.SetActive(false);
		}
	}

	void RefreshCreatorName()
	{
		// Steam returns false when the persona data is already cached, so the name can be read
		// now; otherwise "..." shows until the name-change callback arrives.
		var steamFriends = SteamFriends.RequestUserInformation(new CSteamID(scenarioDetails.m_ulSteamIDOwner), true);
		if (!steamFriends)
		{
			creatorLbl.text = SteamFriends.GetFriendPersonaName(new CSteamID(scenarioDetails.m_ulSteamIDOwner));
		}
		else
		{
			creatorLbl.text = "...";
		}
	}

	public override void Activate()
	{
		base.Activate();
		// Subscribed on Activate and removed on Deactivate, so pooled rows that are not in use
		// ignore name changes.
		WorkshopManager.onPersonaNameChange += WorkshopManager_onPersonaNameChange;
	}

	public override void Deactivate()
	{
		onSelect = null;
		WorkshopManager.onPersonaNameChange -= WorkshopManager_onPersonaNameChange;

		scenarioGameMetadata = null;

		// Reset so a reused row does not start out selected.
		toggle.isOn = false;

		base.Deactivate();
	}

	void WorkshopManager_onPersonaNameChange(ulong steamId)
	{
		// Only a name change for this scenario's owner refreshes the label.
		if (steamId == scenarioDetails.m_ulSteamIDOwner)
		{
			RefreshCreatorName();
		}
	}

	/// <summary>
	/// Activating locks the toggle and raises onSelect; deactivating unlocks it and turns it off
	/// without raising anything.
	/// </summary>
	public void Set(bool active)
	{
		if (!active)
		{
			toggle.interactable = true;
			toggle.isOn = false;
		}
		else
		{
			toggle.interactable = false;
			Select();
		}
	}

	public void Select()
	{
		if (onSelect != null)
		{
			onSelect(index, scenarioDetails);
		}
	}
}
