/*
 * Is one pooled row in the expedition port picker, showing a port and whether the given boat can
 * take its expedition. Refresh sets the status text and enables the select button only when the
 * port is ready for that boat; Click hands the row back to its panel.
 */
using I2.Loc;
using TMPro;
using UnityEngine.UI;

public class EntityInfoSelectExpeditionPortSidePanelRowUI : AssetPoolItem
{
	public Image iconImg;

	public TextMeshProUGUI mainLbl;

	public TextMeshProUGUI subLbl;

	public Button selectBtn;

	public TransportBoat sourceBoat
	{
		get;
		private set;
	}

	public Building targetPort
	{
		get;
		private set;
	}

	private EntityInfoSelectExpeditionPortSidePanelUI sidePanelUI;

	private bool isToggled;

	public void Init(EntityInfoSelectExpeditionPortSidePanelUI sidePanelUI, TransportBoat sourceBoat, Building targetPort)
	{
		this.sidePanelUI = sidePanelUI;
		this.sourceBoat = sourceBoat;
		this.targetPort = targetPort;
		mainLbl.text = targetPort.GetName();
		Refresh();
	}

	/// <summary>
	/// Clears references and the toggle state so a pooled row carries nothing into its next Init.
	/// </summary>
	public override void Deactivate()
	{
		isToggled = false;
		sidePanelUI = null;
		sourceBoat = null;
		targetPort = null;
		base.Deactivate();
	}

	public void Refresh()
	{
		// The button starts disabled and is enabled only in the ready branch.
		selectBtn.interactable = false;
		if (targetPort.portExpeditionData != null && targetPort.portExpeditionData.isCollectingProvisions)
		{
			if (!targetPort.portExpeditionData.AreProvisionsReady())
			{
				// Shows the provision collection as a whole percent: a complete factor of 0.425
				// shows 42.
				subLbl.text = ReusableData.FormatString(LocalizationManager.GetTranslation("ExpeditionHarbour_ExpeditionCollectionProgress"), UnityEngine.Mathf.FloorToInt(RunningCost.GetCompleteFactor(targetPort.portExpeditionData.colonyProvisionRunningCosts) * 100f));
			}
			else if (targetPort.portExpeditionData.targetBoat != null)
			{
				subLbl.text = LocalizationManager.GetTranslation("ExpeditionHarbour_ExpeditionAlreadyAssigned");
			}
			else if (!sourceBoat.GetInfo().validExpeditionBuildingHash.Contains(targetPort.portExpeditionData.expeditionId.ToInfo().targetBuildingId))
			{
				if (sourceBoat.typeId == BoatID.Clipper)
				{
					subLbl.text = LocalizationManager.GetTranslation("ExpeditionHarbour_ExpeditionInvalidClipper");
				}
				else if (sourceBoat.typeId == BoatID.Lugger)
				{
					subLbl.text = LocalizationManager.GetTranslation("ExpeditionHarbour_ExpeditionInvalidLugger");
				}
				else
				{
					subLbl.text = LocalizationManager.GetTranslation("ExpeditionHarbour_ExpeditionInvalid");
				}
			}
			else
			{
				subLbl.text = LocalizationManager.GetTranslation("ExpeditionHarbour_ExpeditionReady");
				selectBtn.interactable = true;
			}
		}
		else if (targetPort.IsUnderConstruction())
		{
			subLbl.text = LocalizationManager.GetTranslation("Under construction");
		}
		else
		{
			subLbl.text = LocalizationManager.GetTranslation("ExpeditionHarbour_NoExpedition");
		}
	}

	public void Click()
	{
		sidePanelUI.OnRowClicked(this);
	}
}
