/*
 * Fades out the loading screen and exposes itself through a static instance that
 * CustomSceneManager polls while loading.
 */
using UnityEngine;
using System.Collections;

public class LoadingManager : BaseMonoBehaviour {

	public static LoadingManager instance;

	public CanvasGroup loadingCanvasGrp;
	
	void Start () { 
		instance = this;
	}

	void OnDestroy() {
		instance = null;
	}

	public IEnumerator CompleteCo() {
		float fadeOutTime = 0.5f;

		// iTween calls OnUpdateFade by name, so that method's name must match the onupdate string;
		// alpha goes from 1 to 0.
		iTween.ValueTo( this.gameObject, iTween.Hash( "time", fadeOutTime, "from", 1f, "to", 0f, "onupdate", "OnUpdateFade" ));
		
		// Waits the same 0.5 seconds as the tween, so callers resume once the fade ends.
		yield return new WaitForSeconds(fadeOutTime);
	}

	void OnUpdateFade(float val) {
		loadingCanvasGrp.alpha = val;
	}
}
