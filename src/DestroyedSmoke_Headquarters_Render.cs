/*
 * Empty EffectRender subclass, so all of its behaviour comes from EffectRender.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class DestroyedSmoke_Headquarters_Render : EffectRender
{
}
