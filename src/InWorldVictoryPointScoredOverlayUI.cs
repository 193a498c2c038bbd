/*
 * Shows a rising in-world overlay above an entity, tinted with the player's first colour, and can
 * hold back its activation by a delay. Init must run before Activate so that the delay is set.
 * Deactivate stops any pending delay before deactivating.
 */
using System.Collections;

using UnityEngine;
using UnityEngine.UI;

using TMPro;
using System.Collections.Generic;

public class InWorldVictoryPointScoredOverlayUI : InWorldRisingOverlayBaseUI
{
		public Image ringImg;
		
		float delay;
		/// <summary>
		/// The delay runs on CoreManager's coroutine host rather than on this object, so Deactivate
		/// has to stop it explicitly.
		/// </summary>
		Coroutine activateCo;
		
		public void Init(Player player, EntityRender targetRender, float delay)
		{
				ringImg.color = player.colourId.ToColour1();

				Vector3 position = targetRender.GetInWorldOverlayPosition();
				position.y += 0.5f;
				
				SetPosition(position);
				SetDurationTicks(240);
				
                this.delay = delay;
		}

		public override void Activate()
		{
				if(delay > 0f)				
						activateCo = CoreManager.instance.StartCoroutine(DelayCo(delay));
				else
						base.Activate();
		}

		public override void Deactivate()
		{
				if(activateCo != null)
				{
						CoreManager.instance.StopCoroutine(activateCo);
				}
				activateCo = null;

				base.Deactivate();
		}

		IEnumerator DelayCo(float delay)
		{
				yield return new WaitForSeconds(delay);
				
				base.Activate();
		}
}
