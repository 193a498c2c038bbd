using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MiroRix.UI
{
	/// <summary>
	/// Opens and closes the menu windows. OpenWindow replaces whatever is open; OpenWindowOverlay
	/// opens on top of it. Each window is built from its prefab (or, without one, as a bare object
	/// with the window component) under the window holder.
	/// </summary>
	public class WindowManager : MonoBehaviour
	{
		public enum State
		{
			/// <summary>No window open: the game has the input.</summary>
			NORMAL,
			/// <summary>At least one window open.</summary>
			WINDOW,
		}

		public static WindowManager instance;

		public List<Window> windowPrefabs = new List<Window>();
		public Transform windowHolderTfm;

		public State state { get; private set; } = State.NORMAL;

		public event Action OnAllWindowsClosed;

		private const string RESOURCES_FOLDER = "Windows/";

		private List<Window> windows = new List<Window>();
		private Dictionary<Type, Window> prefabDict;

		public int currentWindowCount
		{
			get { return windows.Count; }
		}

		protected virtual void Awake()
		{
			instance = this;
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}

		public Window GetCurrentWindow()
		{
			return windows.Count > 0 ? windows[windows.Count - 1] : null;
		}

		/// <summary>
		/// Closes every open window (their close functions do not run) and opens T.
		/// </summary>
		public void OpenWindow<T>(WindowParams parameters = null) where T : Window
		{
			for (int i = windows.Count; i-- > 0;)
			{
				CloseWindow(windows[i], false);
			}

			Open<T>(parameters, false);
		}

		/// <summary>
		/// Opens T on top of the open windows.
		/// </summary>
		public void OpenWindowOverlay<T>(WindowParams parameters = null) where T : Window
		{
			Open<T>(parameters, true);
		}

		private void Open<T>(WindowParams parameters, bool isOverlay) where T : Window
		{
			T window = CreateWindow<T>();
			window.isOverlay = isOverlay;
			window.isClosing = false;
			window.gameObject.SetActive(true);

			windows.Add(window);
			OnWindowCountChanged();

			StartCoroutine(window.OpenCo(parameters));
		}

		private T CreateWindow<T>() where T : Window
		{
			Transform holder = windowHolderTfm != null ? windowHolderTfm : transform;

			T prefab = GetPrefab<T>();
			T window;
			if (prefab != null)
			{
				window = Instantiate(prefab, holder);
			}
			else
			{
				GameObject windowObject = new GameObject(typeof(T).Name);
				windowObject.transform.SetParent(holder, false);
				window = windowObject.AddComponent<T>();
			}

			window.name = typeof(T).Name;
			return window;
		}

		private T GetPrefab<T>() where T : Window
		{
			if (prefabDict == null)
			{
				prefabDict = new Dictionary<Type, Window>();
				foreach (Window prefab in windowPrefabs)
				{
					if (prefab != null)
					{
						prefabDict[prefab.GetType()] = prefab;
					}
				}
			}

			if (!prefabDict.TryGetValue(typeof(T), out Window found))
			{
				found = Resources.Load<T>(RESOURCES_FOLDER + typeof(T).Name);
				prefabDict[typeof(T)] = found;
			}

			return found as T;
		}

		/// <summary>
		/// Runs the window's close, then its close function (when it closed itself) and destroys it.
		/// </summary>
		internal void CloseWindow(Window window, bool runCloseFunc = true)
		{
			if (window == null || window.isClosing) return;

			window.isClosing = true;
			windows.Remove(window);
			OnWindowCountChanged();

			StartCoroutine(CloseWindowCo(window, runCloseFunc));
		}

		private IEnumerator CloseWindowCo(Window window, bool runCloseFunc)
		{
			if (window.gameObject.activeInHierarchy)
			{
				yield return StartCoroutine(window.CloseCo());
			}
			else
			{
				window.DisableNow();
			}

			Action closeFunc = window.TakeCloseFunc();

			window.FinaliseDestroy();
			Destroy(window.gameObject);

			if (runCloseFunc && closeFunc != null)
			{
				closeFunc();
			}
		}

		protected virtual void OnWindowCountChanged()
		{
			state = windows.Count == 0 ? State.NORMAL : State.WINDOW;

			if (windows.Count == 0 && OnAllWindowsClosed != null)
			{
				OnAllWindowsClosed();
			}
		}
	}
}
