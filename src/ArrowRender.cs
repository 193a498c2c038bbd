/*
 * Arrow projectile visual that adds nothing to the inherited ProjectileRender behaviour.
 */
using UnityEngine;

public class ArrowRender : ProjectileRender
{
}
