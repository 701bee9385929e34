/*
 * Base class for singletons made on first use. Instance builds a GameObject carrying T, calls the
 * Initialize hook, keeps the object across scene loads and sets Exists. It returns null once the
 * application is quitting or when not in play mode, so nothing is spawned during shutdown or in
 * the editor. A placed instance that wakes first is stored and sets Exists, so Instance returns
 * it; a second placed instance throws in Awake, and OnDestroy clears the stored instance and Exists.
 */
using UnityEngine;

public class SingletonSpawningMonoBehaviour<T> : MonoBehaviour
	where T : SingletonSpawningMonoBehaviour<T>
{
	/// <summary>
	/// Static per closed type T, so each singleton type tracks quitting on its own; only that
	/// type's OnApplicationQuit sets it.
	/// </summary>
	protected static bool _applicationQuitting;

	private static SingletonSpawningMonoBehaviour<T> _uniqueInstance = null;

	public static bool Exists { get; private set; }

	protected virtual void Awake()
	{
		if (_uniqueInstance == null)
		{
			_uniqueInstance = this;
			Exists = true;
		}
		else if (_uniqueInstance != this)
		{
			Debug.LogError("Cannot have two instances of a SingletonSpawningMonoBehaviour : " + typeof(T).ToString() + ".");
			throw new System.InvalidOperationException("Cannot have two instances of a SingletonSpawningMonoBehaviour : " + typeof(T).ToString() + ".");
		}
		Debug.Log(typeof(T) + " instantiated.");
	}

	protected virtual void OnApplicationQuit()
	{
		_applicationQuitting = true;
	}

	protected virtual void OnDestroy()
	{
		if (_uniqueInstance == this)
		{
			Debug.Log(typeof(T) + " destroyed.");
			Exists = false;
			_uniqueInstance = null;
		}
	}

	public static T Instance
	{
		get
		{
			if (!Exists)
			{
				if (_applicationQuitting)
					return null;
				if (!Application.isPlaying)
					return null;
				// Adding T through the GameObject constructor runs Awake before GetComponent
				// returns, so the Awake check records this object as the first instance.
				GameObject singletonObj = new GameObject("Singleton " + typeof(T).ToString(), typeof(T));
				_uniqueInstance = singletonObj.GetComponent<T>();
				_uniqueInstance.Initialize();
				DontDestroyOnLoad(singletonObj);
				Exists = true;
			}

			return _uniqueInstance as T;
		}
	}

	public static T Get()
	{
		return Instance;
	}

	protected virtual void Initialize()
	{
	}

	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public static void DestroyInstance()
	{
		if (_uniqueInstance != null)
		{
			Debug.Log("DestroyInstance() " + typeof(T));
			DestroyImmediate(_uniqueInstance.gameObject);
		}
	}

	public static void DestroyInstanceSafely()
	{
		if (Exists)
		{
			string typeName = Instance.GetType().Name;

			DestroyInstance();

			Debug.Log(typeName + " destroyed " + (Exists ? " but exists" : " confirmed"));
		}
	}
}
