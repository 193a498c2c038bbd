/*
 * EntityRender subtype whose overrides only call the base methods.
 */
using UnityEngine;

public class TunnelRender : EntityRender
{
	public override void OnCreation (Entity entity)
	{
		base.OnCreation (entity);
	}

	public override void Reset ()
	{
		base.Reset ();
	}
}
