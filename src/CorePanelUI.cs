using System.Collections;
using UnityEngine;

/// <summary>
/// Base of the in-game side panels. Activate shows the panel and, with a refresh delay, calls
/// CustomRefresh at that interval (real time) while it is open; Close hides it and raises onClose.
/// </summary>
public class CorePanelUI : BaseMonoBehaviour
{
	public event System.Action onClose;

	protected bool isOpen;
	protected bool isHelpOpen;

	private Coroutine refreshCo;

	public virtual void InitGame()
	{
	}

	public virtual void UnInitGame()
	{
		if (isOpen)
		{
			Close();
		}
	}

	/// <summary>
	/// A customRefreshDelay of zero or less means no timed refresh.
	/// </summary>
	public virtual void Activate(float customRefreshDelay = -1f)
	{
		isOpen = true;
		gameObject.SetActive(true);

		StopRefresh();
		if (customRefreshDelay > 0f)
		{
			refreshCo = StartCoroutine(RefreshCo(customRefreshDelay));
		}
	}

	public virtual void Close()
	{
		StopRefresh();

		if (isHelpOpen)
		{
			isHelpOpen = false;
			CloseHelp();
		}

		bool wasOpen = isOpen;
		isOpen = false;
		gameObject.SetActive(false);

		if (wasOpen && onClose != null)
		{
			onClose();
		}
	}

	protected virtual void CustomRefresh()
	{
	}

	/// <summary>
	/// Target of the panel's help button.
	/// </summary>
	public void ToggleHelp()
	{
		isHelpOpen = !isHelpOpen;
		if (isHelpOpen)
		{
			OpenHelp();
		}
		else
		{
			CloseHelp();
		}
	}

	protected virtual void OpenHelp()
	{
	}

	protected virtual void CloseHelp()
	{
	}

	private void StopRefresh()
	{
		if (refreshCo != null)
		{
			StopCoroutine(refreshCo);
			refreshCo = null;
		}
	}

	private IEnumerator RefreshCo(float delay)
	{
		while (isOpen)
		{
			float endTime = Time.realtimeSinceStartup + delay;
			while (Time.realtimeSinceStartup < endTime)
			{
				yield return null;
			}

			CustomRefresh();
		}
	}
}
