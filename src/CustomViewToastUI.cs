using System.Collections;
using TMPro;
using UnityEngine;

/// <summary>
/// Short message when the player saves a camera view to a number key, or jumps to one not yet set.
/// It hides itself after a few seconds.
/// </summary>
public class CustomViewToastUI : BaseMonoBehaviour
{
    public enum Type
    {
        Saved,
        NotSet,
    }

    public TextMeshProUGUI messageLbl;
    public float showTime = 2f;

    private Coroutine hideCo;

    public void InitGame()
    {
        gameObject.SetActive(false);
    }

    public void Init(Type type, int id)
    {
        messageLbl.text = type == Type.Saved
            ? ReusableData.FormatString("View {0} saved", id)
            : ReusableData.FormatString("View {0} not set", id);

        gameObject.SetActive(true);

        if (hideCo != null)
        {
            StopCoroutine(hideCo);
        }
        hideCo = StartCoroutine(HideCo());
    }

    private IEnumerator HideCo()
    {
        float endTime = Time.realtimeSinceStartup + showTime;
        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }

        hideCo = null;
        gameObject.SetActive(false);
    }
}
