/*
 * Declares the small engine yard render, which adds nothing to BuildingRender.
 */
using UnityEngine;

public class SmallEngineYardRender : BuildingRender
{
}
