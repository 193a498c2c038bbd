/*
 * Plays several particle systems as one pooled effect and returns the effect to the pool once none
 * of them is alive. Activate registers each system with GameRender when that instance exists, and
 * Deactivate stops and deregisters each one. AutoPlayAndDestroy starts playback and then runs a
 * coroutine that checks the systems once per frame. When every system has finished, the coroutine
 * asks AssetPoolManager to reset the item.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pooled effect made of several particle systems that play together; it goes back to the pool
/// once all of them are done.
/// </summary>
public class EffectMultiRender : AssetPoolItem
{
	public List<ParticleSystem> particleSystems = new List<ParticleSystem>();

	private Coroutine autoDestroyCo;

	public override void Activate()
	{
		base.Activate();

		if (GameRender.instance != null)
		{
			for (int i = 0; i < particleSystems.Count; i++)
			{
				GameRender.instance.RegisterParticleEffect(particleSystems[i]);
			}
		}
	}

	public override void Deactivate()
	{
		if (autoDestroyCo != null)
		{
			StopCoroutine(autoDestroyCo);
			autoDestroyCo = null;
		}

		for (int i = 0; i < particleSystems.Count; i++)
		{
			particleSystems[i].Stop();
			if (GameRender.instance != null)
			{
				GameRender.instance.DeregisterParticleEffect(particleSystems[i]);
			}
		}

		base.Deactivate();
	}

	public void AutoPlayAndDestroy()
	{
		for (int i = 0; i < particleSystems.Count; i++)
		{
			particleSystems[i].Play();
		}

		// A second call restarts the wait. Without this stop, two coroutines would each reset the
		// same item.
		if (autoDestroyCo != null)
		{
			StopCoroutine(autoDestroyCo);
		}

		// A coroutine cannot start on an inactive object, so an inactive item is reset at once
		// instead of waiting.
		if (!gameObject.activeInHierarchy)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this);
			return;
		}

		autoDestroyCo = StartCoroutine(WaitAndResetCo());
	}

	private IEnumerator WaitAndResetCo()
	{
		// The first liveness check happens one frame after Play was called.
		yield return null;

		bool isAlive = true;
		while (isAlive)
		{
			isAlive = false;
			for (int i = 0; i < particleSystems.Count; i++)
			{
				if (particleSystems[i].IsAlive(true))
				{
					isAlive = true;
					break;
				}
			}

			if (isAlive) yield return null;
		}

		// The field is cleared before the reset, so Deactivate finds no coroutine to stop if the
		// reset reaches it.
		autoDestroyCo = null;
		ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this);
	}
}
