/*
 * Adds nothing to BuildingRender; the cow farm uses the base rendering unchanged.
 */
using UnityEngine;

public class CowFarmRender : BuildingRender
{

}
