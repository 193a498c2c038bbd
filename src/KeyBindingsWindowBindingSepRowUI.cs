/**
 * 
 *  ProjectRomePublic
 *  KeyBindingsWindowBindingSepRowUI.cs
 *  
 */

using UnityEngine;
using I2.Loc;

/**
 * KeyBindingsWindowBindingSepRowUI.cs
 */
public class KeyBindingsWindowBindingSepRowUI : AssetPoolItem
{

} // class KeyBindingsWindowBindingSepRowUI
