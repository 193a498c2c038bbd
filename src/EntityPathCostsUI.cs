/*
 * Panel for a land route that stores the route on Init and drops it on Close; Refresh does
 * nothing.
 */
using UnityEngine;

using UnityEngine.UI;

public class EntityPathCostsUI : EntitySubInfoUI
{
	public Text cost1Lbl;
	public Text cost2Lbl;
	
	//Data
	private LandRoute road;

	//Display
	public void Init(LandRoute path)
	{
		road = path;
		
		Open();
	}

	//Callbacks
	public override void Refresh()
	{

	}

	public override void Close()
	{
		base.Close();

		road = null;
	}

}
