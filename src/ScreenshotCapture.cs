/*
 * Holding PageDown and pressing End saves two PNGs sharing one random number, one folder up from
 * the working directory. The first includes the UI and the second is taken with the main canvas
 * hidden. The canvas, game UI group and tooltip are then shown again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ScreenshotCapture : BaseMonoBehaviour {

  private bool isCapture;

  void Update() {
    if ((Input.GetKeyDown(KeyCode.End)) && (Input.GetKey(KeyCode.PageDown))) {
      StartCoroutine(TakeScreenshotCo());
    }
  }

  IEnumerator TakeScreenshotCo() {
    int rnd = Random.Range(0, 9999999);
    ScreenCapture.CaptureScreenshot("../screenshot_" + rnd.ToString() + "_ui.png");

    // CaptureScreenshot writes at the end of a frame, so frames pass before the UI is hidden.
    yield return null; yield return null;

    UIManager.instance.mainCanvas.gameObject.SetActive(false);

    yield return null;

    ScreenCapture.CaptureScreenshot("../screenshot_" + rnd.ToString() + ".png");

    yield return null; yield return null;

    UIManager.instance.mainCanvas.gameObject.SetActive(true);
    UIManager.instance.gameUI.mainGrp.gameObject.SetActive(true);
    Tooltip2UI.instance.gameObject.SetActive(true);
  }
}
