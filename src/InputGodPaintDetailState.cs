/*
 * Handles painting floor-tile details while the left mouse button is held. Each frame, Update
 * sends the tile under the cursor to one of two paths: block painting, which picks a detail at
 * random from the weightings of the current terrain, or single painting (Control held), which
 * places the chosen detail type. Holding Shift clears the detail instead. paintingLayer holds the
 * last tile painted, so a held button does not repaint that tile on the following frames.
 * Weightings are kept per TerrainId, and AddWeighting and RemoveWeighting edit the list for
 * currentTerrainId and raise onWeightingsChanged.
 */
using System.Collections.Generic;

public class InputGodPaintDetailState : InputBaseState
{
	public static event System.Action<TerrainId> onTerrainTypeChanged;

	public static event System.Action<TerrainId> onWeightingsChanged;

	/// <summary>
	/// Holds one list per TerrainId, all created by Enter. Until then, every method that indexes
	/// this dictionary by currentTerrainId throws KeyNotFoundException.
	/// </summary>
	public Dictionary<TerrainId, List<ScenarioDetailWeighting>> weightingsDict;

	public TerrainId currentTerrainId;

	public FloorTileLayer.DetailType currentSingleDetailType;

	private FloorTileLayer paintingLayer;

	private Dictionary<FloorTileLayer.DetailTypeGroup, List<ScenarioDetailWeighting>> presetWeightings;

	public InputGodPaintDetailState(InputManager.InputMode inputMode, bool isDebug)
		: base(inputMode, isDebug)
	{
		weightingsDict = new Dictionary<TerrainId, List<ScenarioDetailWeighting>>();
		presetWeightings = new Dictionary<FloorTileLayer.DetailTypeGroup, List<ScenarioDetailWeighting>>
		{
			{
				FloorTileLayer.DetailTypeGroup.GrassFlowers,
				new List<ScenarioDetailWeighting>
				{
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType._Empty,
						weight = 20
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.GrassFlowers1,
						weight = 20
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.GrassFlowers2,
						weight = 20
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.GrassFlowers3,
						weight = 20
					}
				}
			},
			{
				FloorTileLayer.DetailTypeGroup.MeadowFlowers,
				new List<ScenarioDetailWeighting>
				{
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType._Empty,
						weight = 10
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.MeadowFlowers1,
						weight = 20
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.MeadowFlowers2,
						weight = 20
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.MeadowFlowers3,
						weight = 20
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.MeadowFlowers4,
						weight = 20
					},
					new ScenarioDetailWeighting
					{
						detailType = FloorTileLayer.DetailType.MeadowFlowers5,
						weight = 20
					}
				}
			}
		};
	}

	public override void Enter()
	{
		base.Enter();
		// The lists are filled only on the first Enter, so weightings kept earlier survive leaving
		// and re-entering this state.
		if (weightingsDict.Count != 0)
		{
			return;
		}
		foreach (TerrainId value in EnumUtil.GetValues<TerrainId>())
		{
			weightingsDict[value] = new List<ScenarioDetailWeighting>();
		}
	}

	public override void Exit()
	{
		// Clearing the remembered tile lets the next entry into this state paint the same tile
		// again.
		paintingLayer = null;
	}

	public override void OnLeftMouseDown()
	{
	}

	public override void OnLeftMouseUp()
	{
		// Releasing the button forgets the last tile, so a new press can paint the same tile
		// again.
		paintingLayer = null;
	}

	public override void Update()
	{
		// GetMouseButton is true on every frame the button is held, so dragging keeps painting.
		// Nothing is painted while the cursor is over blocking UI.
		if (!InputManager.instance.isOverBlockingUI && UnityEngine.Input.GetMouseButton(0))
		{
			if (IsControlPressed())
			{
				DoSingleDetailPaint(IsShiftPressed());
			}
			else
			{
				DoBlockPaint(IsShiftPressed());
			}
		}
	}

	public void ChangeTerrainType(TerrainId newTerrainId)
	{
		currentTerrainId = newTerrainId;
		if (InputGodPaintDetailState.onTerrainTypeChanged != null)
		{
			InputGodPaintDetailState.onTerrainTypeChanged(currentTerrainId);
		}
	}

	public void AddWeighting(FloorTileLayer.DetailType detailType, int weighting)
	{
		// Entries with the same type are not merged, so adding a type twice sums its chances in
		// GetWeightedDetailType.
		weightingsDict[currentTerrainId].Add(new ScenarioDetailWeighting
		{
			detailType = detailType,
			weight = weighting
		});
		if (InputGodPaintDetailState.onWeightingsChanged != null)
		{
			InputGodPaintDetailState.onWeightingsChanged(currentTerrainId);
		}
	}

	public void RemoveWeighting(FloorTileLayer.DetailType detailType)
	{
		// The loop walks backwards so RemoveAt does not shift entries it has not checked yet. It
		// removes every entry of that type, and the event fires even when nothing matched.
		int index = weightingsDict[currentTerrainId].Count;
		while (index-- > 0)
		{
			if (weightingsDict[currentTerrainId][index].detailType == detailType)
			{
				weightingsDict[currentTerrainId].RemoveAt(index);
			}
		}
		if (InputGodPaintDetailState.onWeightingsChanged != null)
		{
			InputGodPaintDetailState.onWeightingsChanged(currentTerrainId);
		}
	}

	public List<ScenarioDetailWeighting> GetCurrentWeightings()
	{
		return weightingsDict[currentTerrainId];
	}

	public void ChangeSingleDetailType(FloorTileLayer.DetailType detailType)
	{
		currentSingleDetailType = detailType;
	}

	private void DoBlockPaint(bool isRemoving)
	{
		// This skips the frame when there is no tile under the cursor or the tile was just
		// painted.
		if (!(currentFloorTileLayer == null) && !(currentFloorTileLayer == paintingLayer))
		{
			if (isRemoving)
			{
				currentFloorTileLayer.ClearDetail();
			}
			else
			{
				currentFloorTileLayer.SetDetail(GetWeightedDetailType(), -1);
			}
			paintingLayer = currentFloorTileLayer;
		}
	}

	private FloorTileLayer.DetailType GetWeightedDetailType()
	{
		int totalWeight = 0;
		foreach (ScenarioDetailWeighting weighting in weightingsDict[currentTerrainId])
		{
			totalWeight += weighting.weight;
		}
		// Range(0, totalWeight) excludes totalWeight, so the roll is 0..totalWeight-1. With weights 20,20,20,20 the total
		// is 80, and a roll of 45 passes the first two entries (45→25→5) and picks the third.
		int roll = UnityEngine.Random.Range(0, totalWeight);
		foreach (ScenarioDetailWeighting weighting in weightingsDict[currentTerrainId])
		{
			if (roll < weighting.weight)
			{
				return weighting.detailType;
			}
			roll -= weighting.weight;
		}
		// This is reached when the list is empty or every weight is zero. In both cases the roll
		// is 0, and no check of 0 < weight passes.
		return FloorTileLayer.DetailType._Empty;
	}

	private void DoSingleDetailPaint(bool isRemoving)
	{
		if (!(currentFloorTileLayer == null) && !(currentFloorTileLayer == paintingLayer))
		{
			if (isRemoving)
			{
				currentFloorTileLayer.ClearDetail();
			}
			else
			{
				// The rotation steps through 0..3: 1 becomes 2, and 3 wraps back to 0.
				int nextRotation = currentFloorTileLayer.floorDecorationRotation + 1;
				if (nextRotation > 3)
				{
					nextRotation = 0;
				}
				// The next rotation is applied only while R is held; otherwise -1 is passed.
				currentFloorTileLayer.SetDetail(currentSingleDetailType, (!UnityEngine.Input.GetKey(UnityEngine.KeyCode.R)) ? (-1) : nextRotation);
			}
			paintingLayer = currentFloorTileLayer;
		}
	}
}
