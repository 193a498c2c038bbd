/*
 * Serializable pairing of a player colour id with its colour.
 */
using UnityEngine;

[System.Serializable]
public class PlayerColourRef {
	public PlayerColourId playerPlayerColourId;
	public Color color;
}
