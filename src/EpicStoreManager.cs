using System.Collections;
using UnityEngine;

/// <summary>
/// Epic Games Store platform: finds out whether the player owns the add-on and opens its checkout.
/// No Epic store session runs in this build, so the add-on is reported as not owned.
/// </summary>
public class EpicStoreManager : ResourceSingleton<EpicStoreManager>
{
	public bool hasDLC { get; private set; }

	public IEnumerator InitCo()
	{
		hasDLC = false;
		Debug.Log("EpicStoreManager.InitCo() - no Epic store session, DLC not owned");
		yield break;
	}

	public void OpenDLCCheckout()
	{
		Debug.Log("EpicStoreManager.OpenDLCCheckout() - no Epic store session, checkout not shown");
	}
}
