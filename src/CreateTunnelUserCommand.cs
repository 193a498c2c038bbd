/*
 * Creates a tunnel along a list of coordinates, once the game's tunnel check passes from the first
 * coordinate. The stored rotation is not used as given: Process probes the check with rotation 0
 * and compares its first step with the step from coords[0] to coords[1]. It keeps 0 on a match and
 * uses 1 otherwise, then runs the real check with that rotation. The type, the coordinates and
 * both heights travel through serialisation.
 */
#define LOGGER_ENABLED_FALSE
#define DEBUGGER_ENABLED_FALSE

using System;
using System.Collections.Generic;

public class CreateTunnelUserCommand : UserCommand
{
    TunnelID tunnelTypeId;
	int rotationIndex;
	List<FloorIntVector2> coords;
    int baseHeight;
    int ceilingHeight;

    public override byte byteTypeId { get { return 144; } set { } }

    public CreateTunnelUserCommand() { }
    public CreateTunnelUserCommand(TunnelID tunnelTypeId, int rotationIndex, List<FloorIntVector2> coords, int baseHeight, int ceilingHeight) {
        this.tunnelTypeId = tunnelTypeId;
        this.rotationIndex = rotationIndex;
        this.coords = coords;
        this.baseHeight = baseHeight;
        this.ceilingHeight = ceilingHeight;
    }
    /// <summary>
    /// Overridden with an empty body, so no preview is made and the base Prepare is not called.
    /// </summary>
    public override void Prepare() {
    }
    public override bool Process()
    {
        var player = Game.instance.playerManager.GetPlayerByGameId(this.playerId);

        // At least two coordinates are needed, because the direction is taken from the first two.
        if(coords.Count < 2) {
            return false;
        }
        var layer = Game.instance.floorData.GetLandLayer(coords[0]);
		if(layer == null) {
			return false;
		}
        // The list comes from a reusable pool and is returned with Release on both the failing and
        // the passing path.
        var validCoords = ReusableData.GetFloorIntVector2List();
		var rotatedVector = coords[1] - coords[0];
        // rotationIndex is not serialised, so the rotation whose run starts along coords is taken.
        Game.instance.IsValidTunnel(player, tunnelTypeId, layer, 0, ref validCoords, out _, out _);
        // Example: coords run from (0,0) to (1,0), and the rotation-0 probe yields (0,0),(1,0);
        // the step (1,0) matches, so rotation 0 is kept. Any mismatch, or a probe with fewer than
        // two coords, gives rotation 1.
        this.rotationIndex = validCoords.Count > 1 && validCoords[1] - validCoords[0] == rotatedVector ? 0 : 1;
        if(!Game.instance.IsValidTunnel(player, tunnelTypeId, layer, this.rotationIndex, ref validCoords, out _, out _)) {
            ReusableData.Release(validCoords);
            return false;
        }
        ReusableData.Release(validCoords);

        // The tunnel is built from the command's own coords rather than the checked list, and
        // Process returns true whatever CreateTunnel yields.
        Game.instance.CreateTunnel(player, this.tunnelTypeId, coords, baseHeight, ceilingHeight);

        return true;
	}

    public override FloorTileLayer GetFocusLayer()
    {
        // An empty list gives no focus layer instead of an index error.
        if(coords.Count == 0) {
            return null;
        }
        var layer = Game.instance.floorData.GetLandLayer(coords[0]);
        return layer;
    }

    public override string ToString()
    {
        return ReusableData.FormatString("{0} - tunnelTypeId: {1}, coords: {2}, baseHeight: {3}, ceilingHeight: {4}", base.ToString(), tunnelTypeId, coords.PrintInlineList(), baseHeight, ceilingHeight);
    }

	/// <summary>
	/// rotationIndex is not serialised; Process takes it again from the direction of coords.
	/// </summary>
	public override int Serialise(byte[] buffer, int offset) {
        offset = DataEncoder.Encode(this.tunnelTypeId, buffer, offset);
        offset = DataEncoder.EncodeList(coords, buffer, offset);
        offset = DataEncoder.Encode(baseHeight, buffer, offset);
        offset = DataEncoder.Encode(ceilingHeight, buffer, offset);
        return base.Serialise(buffer, offset);
	}

	public override int Deserialise(byte[] buffer, int offset) {
        offset = DataEncoder.Decode(out this.tunnelTypeId, buffer, offset);
        offset = DataEncoder.DecodeList(out this.coords, buffer, offset);
        offset = DataEncoder.Decode(out baseHeight, buffer, offset);
        offset = DataEncoder.Decode(out ceilingHeight, buffer, offset);
	    return base.Deserialise(buffer, offset);
	}
}
