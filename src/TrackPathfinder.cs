/*
 * Finds a train route over track pieces with an A*-style search, from a start track to the first
 * track adjacent to any platform of the target station. Every call shares the same static
 * frontier, maps and lists and clears them on entry, so one search's state is discarded when the
 * next begins. A found route is appended to the caller's list in start-to-end order; if none is
 * found the list is left unchanged.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Priority_Queue;

public class TrackPathfinder
{
	private static FastPriorityQueue<Track> frontier = new FastPriorityQueue<Track>(1000);
	private static List<Track> neighbours = new List<Track>();

	private static Dictionary<Track, Track> cameFrom = new Dictionary<Track, Track>();
	private static Dictionary<Track, int> costSoFar = new Dictionary<Track, int>();
	
	private static List<TrainPlatformLayer> trainPlatforms = new List<TrainPlatformLayer>();
	
	public static void Clear()
	{
		frontier.Clear();
		neighbours.Clear();
		cameFrom.Clear();
		costSoFar.Clear();
		trainPlatforms.Clear();
	}
	
	/// <summary>
	/// Step cost is 100 plus the track's own neighbour cost. The queue priority adds the distance
	/// from the neighbour to the station's main tile, which pulls the search toward the station.
	/// </summary>
	public static void CalculateFloorTileLayerTrackRoute(List<Track> solution, Track aStartTrack, BuildingTrainStationData targetTrainStationData, int numHoppers)
	{
		frontier.Clear();
		frontier.Enqueue(aStartTrack, 0.0f);
		
		cameFrom.Clear();
		costSoFar.Clear();
		neighbours.Clear();
		trainPlatforms.Clear();
		
		targetTrainStationData.GetPlatforms(trainPlatforms);
		
		Track endTrack = null;
		
		Building targetBuilding = targetTrainStationData.entity as Building;
		FloorTileLayer endTileLayer = targetBuilding.occupierData.mainBaseLayer;
		
		// The start maps to itself, and this self-link is what stops the backtrack below.
		cameFrom[aStartTrack] = aStartTrack;
		costSoFar[aStartTrack] = 0;
		
		while (frontier.Count > 0)
		{
			Track current = frontier.Dequeue();

			// End Track
			if (current.platformNeighbourData != null)
			{
				// Any single matching platform is enough to mark this track as the end.
				for (int i = trainPlatforms.Count - 1; i >= 0; i--)
				{
					if (current.platformNeighbourData.platforms.Contains(trainPlatforms[i]))
					{
						endTrack = current;
						break;
					}
				}
			}
			
			if (endTrack != null)
			{
				Track route = endTrack;
				
				solution.Add(route);
				
				// Walks cameFrom from the end back to the start, adding predecessors and stopping
				// at the self-linked start or after 1000 steps. Reverse then puts the list in
				// travel order.
				for (int safety = 0; cameFrom[route] != route && safety < 1000; route = cameFrom[route], safety++)
				{
					solution.Add(cameFrom[route]);
				}
				
				solution.Reverse();
				
				return;
			}
			
			neighbours.Clear();
			current.GetValidTrackNeighbours(neighbours);
			
			int count = neighbours.Count;
			for (int i = 0; i < count; i++)
			{
				Track next = neighbours[i];
				
				// The start is never re-entered, so its self-link, which ends the backtrack,
				// cannot be overwritten.
				if (next == aStartTrack)
					continue;
				
				int additionalCost = 100 + current.GetCostToNeighbour(next);
					
				int newCost = costSoFar[current] + additionalCost;
				
				// A track is added or reprioritised only when first reached or reached more
				// cheaply, and its predecessor is updated at the same time.
				if (!costSoFar.ContainsKey(next) || newCost < costSoFar[next])
				{
					costSoFar[next] = newCost;
					
					int h = newCost +
						FloorTileLayer.Distance(next.occupierData.mainBaseLayer, endTileLayer);
							
					if (!frontier.Contains(next))
						frontier.Enqueue(next, h);
					else
						frontier.UpdatePriority(next, h);
					cameFrom[next] = current;
				}
			}
		}
	}
}
