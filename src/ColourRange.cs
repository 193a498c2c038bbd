/*
 * Serializable pair of colour endpoints tagged with a ColourRangeID.
 */
using UnityEngine;

[System.Serializable]
public class ColourRange
{
    public ColourRangeID id;
    public Color minCol;
    public Color maxCol;
}
