using System.Collections;
using UnityEngine;

namespace MiroRix.UI
{
	/// <summary>
	/// A menu window. WindowManager opens it (ProcessOpen, then ShowWindow and Enable; the
	/// subclass's show animation ends in OnOpenComplete) and closes it (Disable, ProcessClose,
	/// then the close function and FinaliseDestroy).
	/// </summary>
	public class Window : MonoBehaviour
	{
		public bool isEnabled { get; private set; }

		internal bool isOverlay;
		internal bool isClosing;

		private System.Action closeFunc;

		protected virtual void Awake()
		{
		}

		internal IEnumerator OpenCo(WindowParams parameters)
		{
			closeFunc = parameters != null ? parameters.closeFunc : null;

			yield return StartCoroutine(ProcessOpen(parameters));

			if (isClosing) yield break;

			ShowWindow();
			Enable();
		}

		protected virtual IEnumerator ProcessOpen(WindowParams parameters)
		{
			yield break;
		}

		public virtual void ShowWindow()
		{
			gameObject.SetActive(true);
		}

		protected virtual void OnOpenComplete()
		{
		}

		protected virtual void Enable()
		{
			isEnabled = true;
		}

		protected virtual void Disable()
		{
			isEnabled = false;
		}

		public void SetCloseFunc(System.Action closeFunc)
		{
			this.closeFunc = closeFunc;
		}

		public void CloseSelf()
		{
			WindowManager.instance.CloseWindow(this);
		}

		internal void DisableNow()
		{
			if (isEnabled)
			{
				Disable();
			}
		}

		internal IEnumerator CloseCo()
		{
			DisableNow();

			yield return StartCoroutine(ProcessClose());
		}

		protected virtual IEnumerator ProcessClose()
		{
			yield break;
		}

		/// <summary>
		/// Takes the close function, so it runs only once.
		/// </summary>
		internal System.Action TakeCloseFunc()
		{
			System.Action func = closeFunc;
			closeFunc = null;
			return func;
		}

		/// <summary>
		/// Last call before the window's object is destroyed: release what it took from pools.
		/// </summary>
		public virtual void FinaliseDestroy()
		{
		}
	}
}
