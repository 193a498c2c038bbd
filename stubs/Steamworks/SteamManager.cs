// Stand-in for the Steamworks.NET sample script SteamManager: created on first use, it starts the Steam stand-in
// (SteamAPI.Init) and runs its callbacks every frame.
using Steamworks;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	protected static SteamManager s_instance;
	protected bool m_bInitialized;

	protected static SteamManager Instance
	{
		get
		{
			if (s_instance == null)
			{
				var go = new GameObject("SteamManager");
				DontDestroyOnLoad(go);
				s_instance = go.AddComponent<SteamManager>();
			}
			return s_instance;
		}
	}

	public static bool Initialized => Instance.m_bInitialized;

	protected virtual void Awake()
	{
		if (s_instance != null && s_instance != this)
		{
			Destroy(gameObject);
			return;
		}
		s_instance = this;
		m_bInitialized = SteamAPI.Init();
		if (!m_bInitialized)
			Debug.LogError("[Steamworks.NET] SteamAPI_Init() failed.", this);
	}

	protected virtual void OnDestroy()
	{
		if (s_instance != this)
			return;
		s_instance = null;
		if (m_bInitialized)
			SteamAPI.Shutdown();
	}

	protected virtual void Update()
	{
		if (m_bInitialized)
			SteamAPI.RunCallbacks();
	}
}
