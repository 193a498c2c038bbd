/*
 * Panel showing the status of the unit assigned to a land route, with a button that selects that
 * unit. Refresh and ClickGo do nothing when the route has no unit.
 */
using UnityEngine;
using UnityEngine.UI;

public class EntityPathUnitUI : EntitySubInfoUI
{
	public Text statusLabel;
	
	//Data
	private LandRoute path;

	//Display ///////////////////////////////////
	public void Init(LandRoute path)
	{
		this.path = path;

		Open();
	}

	/////////////////////////////////////////////
	public override void Refresh()
	{
		if(path.unit == null)
        {
			return;
        }

		statusLabel.text = path.unit.GetStatus();

	}



	public override void Close()
	{
		base.Close();

		path = null;

	}

    ///////////////////////////////////////////
	public void ClickGo()
	{
		if(path.unit == null)
        {
			return;
		}

		GameUI.instance.SelectEntity(path.unit);
	}
}
