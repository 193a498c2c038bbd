/*
 * Compares TopLeftPanelType values directly and hashes them by their underlying integer. One
 * shared static instance serves any dictionary or set that needs it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.Events;

public class TopLeftPanelTypeComparer : IEqualityComparer<GameUI.TopLeftPanelType>
{
    public static TopLeftPanelTypeComparer instance = new TopLeftPanelTypeComparer();

    public bool Equals(GameUI.TopLeftPanelType x, GameUI.TopLeftPanelType y)
    {
        return x == y;
    }

    public int GetHashCode(GameUI.TopLeftPanelType x)
    {
        return (int)x;
    }
}
