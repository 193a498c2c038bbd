/*
 * Empty EffectRender subclass. WatchtowerRender plays one at each hit position.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DamageHitRender : EffectRender
{
}
