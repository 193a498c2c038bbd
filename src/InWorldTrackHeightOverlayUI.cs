/*
 * Floating height label with two set-ups. Init(Track) places it once at the track's base-layer
 * ground location and shows the track's start height. Init(FloorTileLayer) uses the layer's first
 * upper height, which RefreshLayer can read again later.
 */
using TMPro;
using UnityEngine;

public class InWorldTrackHeightOverlayUI : InWorldOverlayUI
{
	public TextMeshProUGUI heightLbl;

	private Track track;

	private FloorTileLayer layer;

	public void Init(Track track)
	{
		this.track = track;
		SetPosition(GameRender.instance.floorRender.GetGroundLocation(track.occupierData.mainBaseLayer));
		heightLbl.text = track.startHeight.ToString();
	}

	public void Init(FloorTileLayer layer)
	{
		this.layer = layer;
		RefreshLayer();
	}

	/// <summary>
	/// Needs the layer form of Init; after Init(Track), the layer field is null.
	/// </summary>
	public void RefreshLayer()
	{
		SetPosition(GameRender.instance.floorRender.GetGroundLocation(layer, layer.renderUpperHeightData[0]));
		heightLbl.text = layer.renderUpperHeightData[0].ToString();
	}

	public override void Activate()
	{
		GameUI.instance.AddActiveInWorldOverlay(this);
		base.Activate();
	}

	public override void Deactivate()
	{
		GameUI.instance.RemoveActiveInWorldOverlay(this);
		track = null;
		layer = null;
		base.Deactivate();
	}
}
