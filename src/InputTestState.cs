/*
 * Input mode that routes a left mouse press to DrawStone and overrides the per-frame Update.
 */
using UnityEngine;

public class InputTestState : InputBaseState {
    public InputTestState(InputManager.InputMode inputMode, bool isDebug) : base(inputMode, isDebug) {
    }

    public override void OnLeftMouseDown() {
        DrawStone();
    }

	public override void Update() {
	}

	private void DrawStone()
	{
	}

    /// <summary>
    /// Asks the parent tile to remove the hovered layer, passing the layer below. Does nothing when
    /// no layer is below.
    /// </summary>
    private void RemoveTileLayerBelow() {
        if (currentFloorTileLayer.layerBelow != null) {
            currentFloorTileLayer.parentTile.RemoveLayer(currentFloorTileLayer, currentFloorTileLayer.layerBelow);
        }
    }
}
