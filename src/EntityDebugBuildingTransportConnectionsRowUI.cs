/*
 * A pooled debug row that shows one transport connection's text and marks it as outgoing or
 * incoming by showing exactly one of two groups.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EntityDebugBuildingTransportConnectionsRowUI : AssetPoolItem
{
	public enum Type
	{
		Outgoing,
		Incoming
	}
	public GameObject outgoingGrp;
	public GameObject incomingGrp;
	public TextMeshProUGUI mainLbl;

	public void Init(TransportConnection transportConnection, Type type)
	{
		mainLbl.text = transportConnection.ToString();
		outgoingGrp.SetActive(type == Type.Outgoing);
		incomingGrp.SetActive(type == Type.Incoming);
		gameObject.SetActive(true);
	}
}
