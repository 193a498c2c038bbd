/*
 * Empty NonGameEffectRender subclass. WatchtowerRender spawns it at the cannon end when it fires.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class CannonFireEffectRender : NonGameEffectRender { }
