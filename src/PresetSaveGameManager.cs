/*
 * Holds a list of save-game text assets in a resource singleton.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = System.Object;

public class PresetSaveGameManager: ResourceSingleton<PresetSaveGameManager> {
	public List<TextAsset> saveGamePaths;
}
