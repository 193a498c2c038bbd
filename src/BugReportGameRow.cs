using System;
using UnityEngine;
using UnityEngine.UI;

public class BugReportGameRow : BaseMonoBehaviour
{
	public Text userLbl;
	public Text messageLbl;
	public Text timestampLbl;
	
	public BugReport bugReport {get; private set;}
	
	public event Action<BugReport> onReplay;
	public event Action<BugReport> onLoad;
	
	/// <summary>
	/// Time of the last DoClick, in Time.time seconds; starts at 0, so a click in the first 0.3
	/// seconds after startup counts as a double click.
	/// </summary>
	private float lastClick = 0f; // to store the time of the last click
	
	public void Init(BugReport bugReport)
	{
		this.bugReport = bugReport;

		userLbl.text = bugReport.user + " (" + bugReport.version + ")";
		messageLbl.text = bugReport.message;
		timestampLbl.text = bugReport.date;

		gameObject.SetActive(true);
	}
	
	private void DoClick()
	{
		// check if the time between the current click and the last click is less than 0.3 seconds
		if (Time.time - lastClick < 0.3f)
		{
			if (onLoad != null)
			{
				onLoad(bugReport);
			}
		}
		else
		{
			if (onReplay != null)
			{
				onReplay(bugReport);
			}
		}

		// update the last click time
		lastClick = Time.time;
	}
		

	public void ClickReplay()
	{
		if (onReplay != null)
		{
			onReplay(bugReport);
		}
	}
		
	public void ClickLoad()
	{
		if (onLoad != null)
		{
			onLoad(bugReport);
		}
	}
}
