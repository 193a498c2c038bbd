using UnityEngine;

/// <summary>
/// Singleton behaviour whose object comes from a prefab in Resources named after the type. The
/// first access to Instance loads and instantiates it once and keeps it across scene loads.
/// </summary>
public abstract class ResourceSingleton<T> : MonoBehaviour where T : ResourceSingleton<T>
{
	private static T instance;
	private static bool isLoading;

	public static T Instance
	{
		get
		{
			if (instance == null)
			{
				// An Awake that reaches Instance while the object is being made gets that object.
				if (isLoading) return FindObjectOfType<T>();

				string resourceName = typeof(T).Name;
				isLoading = true;
				try
				{
					T prefab = Resources.Load<T>(resourceName);
					if (prefab != null)
					{
						instance = Instantiate(prefab);
					}
					else
					{
						// No asset for this type: a bare object with the component stands in.
						instance = new GameObject(resourceName).AddComponent<T>();
					}
				}
				finally
				{
					isLoading = false;
				}

				instance.name = resourceName;
				DontDestroyOnLoad(instance.gameObject);
			}

			return instance;
		}
	}

	protected virtual void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}
}
