/*
 * Declares the unit factory render, which adds nothing to BuildingRender.
 */
using UnityEngine;

public class UnitFactoryRender : BuildingRender
{
}
