using System.Collections;
using UnityEngine;

/// <summary>
/// Pooled particle effect. While active its particle system follows the game speed through
/// GameRender; AutoPlayAndDestroy plays it once and gives it back to the pool when it is done.
/// </summary>
public class EffectRender : AssetPoolItem
{
	public ParticleSystem mainParticleSystem;

	private Coroutine autoDestroyCo;

	public override void Activate()
	{
		base.Activate();

		if (mainParticleSystem != null && IsGameSpeedEffect() && GameRender.instance != null)
		{
			GameRender.instance.RegisterParticleEffect(mainParticleSystem);
		}
	}

	public override void Deactivate()
	{
		if (autoDestroyCo != null)
		{
			StopCoroutine(autoDestroyCo);
			autoDestroyCo = null;
		}

		if (mainParticleSystem != null)
		{
			mainParticleSystem.Stop();
			if (GameRender.instance != null)
			{
				GameRender.instance.DeregisterParticleEffect(mainParticleSystem);
			}
		}

		base.Deactivate();
	}

	/// <summary>
	/// Plays the effect once and returns it to the pool when its particles are gone.
	/// </summary>
	public void AutoPlayAndDestroy()
	{
		if (mainParticleSystem != null)
		{
			mainParticleSystem.Play();
		}

		WaitAndReset();
	}

	/// <summary>
	/// Plays the effect until it is deactivated.
	/// </summary>
	public void AutoPlay()
	{
		if (mainParticleSystem != null)
		{
			mainParticleSystem.Play();
		}
	}

	/// <summary>
	/// As AutoPlay, but first advanced 10 seconds so the effect looks as if it has been running for
	/// a while.
	/// </summary>
	public void AutoPlaySimulate()
	{
		if (mainParticleSystem != null)
		{
			mainParticleSystem.Simulate(10f);
			mainParticleSystem.Play();
		}
	}

	/// <summary>
	/// Stops emitting but lets the particles already out finish where they are before the effect
	/// goes back to the pool (a trail ends at its impact point).
	/// </summary>
	public void OnComplete()
	{
		transform.SetParent(GameRender.instance != null ? GameRender.instance.effectsHolder : null, true);

		if (mainParticleSystem != null)
		{
			mainParticleSystem.Stop();
		}

		WaitAndReset();
	}

	protected virtual bool IsGameSpeedEffect()
	{
		return true;
	}

	private void WaitAndReset()
	{
		if (autoDestroyCo != null)
		{
			StopCoroutine(autoDestroyCo);
		}

		if (!gameObject.activeInHierarchy)
		{
			ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this);
			return;
		}

		autoDestroyCo = StartCoroutine(WaitAndResetCo());
	}

	private IEnumerator WaitAndResetCo()
	{
		yield return null;

		while (mainParticleSystem != null && mainParticleSystem.IsAlive(true))
		{
			yield return null;
		}

		autoDestroyCo = null;
		ResourceSingleton<AssetPoolManager>.Instance.ResetItem(this);
	}
}
