using UnityEngine;

/// <summary>
/// The map generation steps, in their run order: Generate, then GenerateEntities, then
/// PostGenerate.
/// </summary>
public interface TerrainGen
{
	/// <summary>
	/// Builds the floor data from the settings and the game mode.
	/// </summary>
	void Generate(FloorData floorData, MapGenerationSettings settings, Game.Mode gameMode);

	/// <summary>
	/// Places entities on the floor data that Generate has built.
	/// </summary>
	void GenerateEntities(FloorData floorData, MapGenerationSettings settings);

	/// <summary>
	/// The terrain gen has completed, but does not include all the post-processing steps
	/// (e.g. decals). Use this if there is a vital state you need to apply which is not
	/// serialised in the LocalFile.
	/// </summary>
	/// <param name="game">The Game whose terrain we have just generated.</param>
	void PostGenerate(Game game);
}
