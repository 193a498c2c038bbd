/*
 * A window the host sees while waiting for a resync. Each frame it polls the network manager and
 * closes itself once the resync is complete; its labels and progress fields aren't set here.
 */
using System.Collections;
using System.Collections.Generic;
using MiroRix.Network;
using MiroRix.UI;
using TMPro;
using UnityEngine;
using BestHTTP;
using UnityEngine.UI;

public class MultiplayerHostWaitingForResyncWindow : ProjectRomeWindow
{
	public TextMeshProUGUI progressMessageLbl;
	public SlicedFilledImage progressImg;
	public GameObject   errorGrp;
	public TextMeshProUGUI errorLbl;

	protected override IEnumerator ProcessOpen(WindowParams parameters)
	{
		yield return base.ProcessOpen(parameters);
	}

	protected override void Update()
	{
		if (GameNetworkManager.instance.isResyncComplete)
		{
			CloseSelf();
		}
	}
}
