/*
 * Shows one player's progress toward a build-N-buildings goal. Refresh looks up the player's
 * buildings of the goal's type, counts finished ones of the required age and adds construction
 * progress for ones still being built. It shows a count and a capped bar. In team mode the row
 * shows only the raw count and never its own completion mark, leaving that to the team row.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameScenarioVictoryConstructBuildingsRowEntryRowUI : AssetPoolItem
{
	public TextMeshProUGUI titleLbl;
	public Image backgroundBarImg;
	public Image activePlayerImg, inactivePlayerImg, activeAIImg;
	public TextMeshProUGUI progressLbl;
	public SlicedFilledImage progressBarImg;
	public float progressImgOpacity;
	public GameObject completeGrp;
	public Image successImg;

	ScenarioVictoryConstructBuildingsInfo victoryConstructBuildingsInfo;
	Player player;
	/// <summary>
	/// Set by the caller: the team row passes true and the standalone block passes false.
	/// </summary>
	bool isTeamMode;
	
	public void Init(ScenarioVictoryConstructBuildingsInfo victoryConstructBuildingsInfo, Player player, bool isTeamMode)
	{
		this.victoryConstructBuildingsInfo = victoryConstructBuildingsInfo;
		this.player = player;
		this.isTeamMode = isTeamMode;
		
		this.titleLbl.text = player.name;

		var color = player.colourId.ToColour1();
		this.progressBarImg.color = color * this.progressImgOpacity;
		this.activePlayerImg.color = color;
		this.inactivePlayerImg.color = color;
		this.activeAIImg.color = color;
		this.successImg.color = color;

		var isAI = player.ai2 != null;
		this.activePlayerImg.gameObject.SetActive(!isAI);
		this.inactivePlayerImg.gameObject.SetActive(false);
		this.activeAIImg.gameObject.SetActive(isAI);

		base.gameObject.SetActive(true);

		this.Refresh();
	}

	public override void Activate()
	{
		base.Activate();
		
		this.Refresh();
	}

	public override void Deactivate()
	{
		base.Deactivate();
		this.victoryConstructBuildingsInfo = null;
		this.player = null;
	}

	public void Refresh()
	{
		var amount = 0;
		var progress = 0f;
		// A player with no buildings of this type keeps both amount and progress at 0.
		if (player.buildingsDict.TryGetValue(this.victoryConstructBuildingsInfo.buildingTypeId, out var buildings))
		{
			foreach (var building in buildings)
			{
				// Buildings under construction add their construction progress to the bar but not
				// to the count.
				if (building.IsUnderConstruction())
				{
					progress += building.constructionData.GetProgress();
				}
				else if (!building.IsUnderDeconstruction() && !building.isDestroyed)
				{
					// A goal age of _NONE is treated as LEVEL_1. Finished buildings of any other
					// age are ignored, and so are ones being deconstructed or destroyed.
					var ageToCheck = this.victoryConstructBuildingsInfo.buildingAge;
					if (ageToCheck == Age._NONE)
					{
						ageToCheck = Age.LEVEL_1;
					}
					
					if (building.age == ageToCheck)
					{
						amount++;
						progress++;
					}
				}
			}
		}

		// Completion counts only finished buildings; construction progress does not count toward
		// it.
		var complete = amount >= this.victoryConstructBuildingsInfo.amount;
		if (this.isTeamMode)
		{
			this.completeGrp.SetActive(false);
			this.progressLbl.text = amount.ToString();
		}
		else
		{
			this.completeGrp.SetActive(complete);
			this.progressLbl.text = ReusableData.FormatString("{0}/{1}", amount, this.victoryConstructBuildingsInfo.amount);
		}

		// With a target of 4, two finished buildings of the right age and none in progress give
		// amount 2, label "2/4" and fill 0.5. Anything past the target is capped at 1.
		var progressPercent = Mathf.Min(progress / victoryConstructBuildingsInfo.amount, 1f);
		this.progressBarImg.fillAmount = progressPercent;
	}
}
