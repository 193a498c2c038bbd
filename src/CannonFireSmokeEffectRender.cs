/*
 * Empty EffectRender subclass. WatchtowerRender spawns it beside the cannon fire effect.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CannonFireSmokeEffectRender : EffectRender { }
