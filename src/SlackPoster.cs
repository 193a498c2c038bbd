using System;
using UnityEngine;

/// <summary>
/// Posts development messages to the team's chat channel. The outside service is not contacted:
/// a message is only written to the log, with the user info the game supplied.
/// </summary>
public class SlackPoster
{
	private static SlackPoster instance;

	public static SlackPoster Instance
	{
		get
		{
			if (instance == null)
			{
				instance = new SlackPoster();
			}
			return instance;
		}
	}

	private Func<string> getUserInfo;

	public void SetGetUserInfo(Func<string> getUserInfo)
	{
		this.getUserInfo = getUserInfo;
	}

	public void Post(string message)
	{
		Debug.LogFormat("#SLACK# (not sent) {0}: {1}", getUserInfo != null ? getUserInfo() : string.Empty, message);
	}
}
