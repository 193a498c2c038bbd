/*
 * Empty AssetPoolItem subclass, so all of its behaviour comes from AssetPoolItem.
 */
using UnityEngine;

public class DebugAIPotentialSheepFarmLocationRender : AssetPoolItem
{

}
