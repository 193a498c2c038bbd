/*
 * Road bridge visual that adds nothing to the inherited EntityRender behaviour.
 */
using UnityEngine;

public class RoadBridgeRender : EntityRender
{
}
