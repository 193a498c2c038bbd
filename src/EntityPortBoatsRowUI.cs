/*
 * Pooled row showing one transport boat as seen from a given port: its icon, name, progress,
 * docked or sailing state and a status line. Init sets the fixed name and icon, and Refresh
 * recomputes the rest on each call, highlighting the boat when it is docked at or heading to this
 * port. Hover handlers drive the shared tooltip, which the row deactivates when it goes back to
 * the pool or is disabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityPortBoatsRowUI : AssetPoolItem
{
	public Button mainBtn;
	public Image mainIconImg;
	public TextMeshProUGUI nameLabel;
	public TextMeshProUGUI statusLbl;

	public Image progressImg;
	public Image dockedImg;
	public Image sailingImg;

	//Data
	private Building port;
	private TransportBoat boat;


	//Setup /////////////////////////////////////
	public void Init(Building port, TransportBoat boat)
	{
		this.port = port;
		this.boat = boat;

		//Aesthetics
		nameLabel.text = boat.GetName();
		mainIconImg.sprite = IconManager.instance.GetSpriteIcon(boat.typeId);
	}

	public override void Deactivate()
	{
		port = null;
		boat = null;

		GameUI.instance.uiTooltip2UI.Deactivate(this);
		base.Deactivate();
	}

	private void OnDisable()
	{
		// Also deactivated on disable, so a row hidden while hovered does not leave its tooltip
		// showing.
		GameUI.instance.uiTooltip2UI.Deactivate(this);
	}

	////////////////////////////////////////////////
	public void Refresh()
	{
		dockedImg.gameObject.SetActive(false);
		sailingImg.gameObject.SetActive(false);

		if(boat.IsDocked())
		{
			dockedImg.gameObject.SetActive(true);
			// The current-port colour is used only when the boat is docked at this port; otherwise
			// the icon and progress bar are white.
			dockedImg.color = progressImg.color = (boat.dockedPort == port ? ResourceSingleton<GameColours>.Instance.UI_PORT_BOAT_CURRENT : Color.white);
		}
		else
		{
			sailingImg.gameObject.SetActive(true);
			sailingImg.color = progressImg.color = (boat.targetPort == port ? ResourceSingleton<GameColours>.Instance.UI_PORT_BOAT_CURRENT : Color.white);
		}

		progressImg.fillAmount = boat.GetProgress();

		if(boat.IsDocked())
		{
			if(boat.dockedPort == port)
			{
				int sameRouteCount = 0;
				int destinedCount = 0;

				//Count same route
				Building dockedPort = boat.dockedPort;

				// Pooled list from ReusableData, filled with the boat's stored items and released
				// after counting.
				System.Collections.Generic.List<Item> items = ReusableData.GetItemList();
				boat.storageData.GetAllStoredItems(items);

				int i = items.Count;
				// Counts stored items whose next transport connection ends at the docked port,
				// e.g. 5 stored items with 3 ending here give a first value of 3.
				while(i-->0)
				{
					if(items[i].nextTransportConnection.GetEndBuilding() == dockedPort)
					{
						sameRouteCount++;
					}
				}
				destinedCount = boat.storageData.GetDestinedItemCount();
				ReusableData.Release(items);

				statusLbl.gameObject.SetActive(true);
				statusLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("VehicleStatusDocked"), sameRouteCount, destinedCount);
			}
			else
			{
				statusLbl.gameObject.SetActive(false);
			}
		}
		else
		{
			if(boat.targetPort == port)
			{
				statusLbl.gameObject.SetActive(true);

				// A queue position of -1 means the boat is not in this port's queue, so it is
				// shown as heading rather than queueing.
				if(boat.targetPort.portData.GetQueuePosition(boat) == -1)
				{
					statusLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("VehicleStatusHeading"), boat.targetPort.GetName());
				}
				else
				{
					statusLbl.text = ReusableData.FormatString(I2.Loc.LocalizationManager.GetTranslation("VehicleStatusQueueing"), boat.targetPort.GetName());
				}
			}
			else
			{
				statusLbl.gameObject.SetActive(false);
			}
		}
	}

	//Mouse /////////////////////////////////////
	public void Click()
	{
		CameraManager.instance.CentreOnFloorPosition(boat);
	}

	public void OnMouseEnterIcon()
	{
		// The message stays empty when no boat is set, or when the boat is sailing without a
		// target port.
		string message = "";
		if(boat != null)
		{
			if(boat.IsDocked())
			{
				message = "Loading & Unloading";
			}
			else if(boat.targetPort != null)
			{
				if(boat.targetPort == port)
				{
					message = "Heading here";
				}
				else
				{
					message = ReusableData.FormatString("Heading to {0}", boat.targetPort.GetName());
				}
			}
		}

		GameUI.instance.uiTooltip2UI.Activate(this, UITooltip2UI.Mode.MESSAGE, message);
	}

	public void OnMouseExitIcon()
	{
		GameUI.instance.uiTooltip2UI.Deactivate(this);
	}
}
