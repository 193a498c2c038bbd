/*
 * Cannonball projectile visual that adds nothing to the inherited ProjectileRender behaviour.
 */
using UnityEngine;

public class CannonballRender : ProjectileRender
{
}
