/*
 * Base class for singletons placed in a scene. The first instance to wake is stored per closed
 * type T and sets Exists, and a second one throws in Awake. Instance never creates an object:
 * before Awake has run, it logs an error and returns null. OnDestroy and DestroyInstance clear the
 * stored instance so a new one can register.
 */
using UnityEngine;

public class SingletonMonoBehaviour<T> : MonoBehaviour
	where T : SingletonMonoBehaviour<T>
{
	public static bool Exists { get; private set; }

	private static SingletonMonoBehaviour<T> _uniqueInstance;

	protected virtual void Awake()
	{
		if (_uniqueInstance == null)
		{
			_uniqueInstance = this;
			Exists = true;
		}
		else if (_uniqueInstance != this)
		{
			Debug.LogError("Cannot have two instances of a SingletonMonoBehaviour : " + typeof(T).ToString() + ".");
			throw new System.InvalidOperationException("Cannot have two instances of a SingletonMonoBehaviour : " + typeof(T).ToString() + ".");
		}
		Debug.Log(typeof(T) + " instantiated.");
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
				Debug.LogError("ERROR: Singleton [" + typeof(T) + "] accessed before construction." +
				               "  Note that this can happen if you use OnEnable as that runs at construction of your other object, possibly before this object.");
			}
			return _uniqueInstance as T;
		}
	}

	/// <summary>
	/// Destroy this instance.
	/// </summary>
	public static void DestroyInstance()
	{
		if (_uniqueInstance != null)
		{
			Debug.Log("DestroyInstance() " + typeof(T));
			// Destroy only takes effect at the end of the frame, so Exists is cleared here rather
			// than waiting for OnDestroy.
			Destroy (_uniqueInstance.gameObject);
			_uniqueInstance = null;
			Exists = false;
		}
	}

	public static void DontDestroyOnLoad()
	{
		if (_uniqueInstance != null)
		{
			Debug.Log("DonDestroyOnLoad() " + typeof(T));
			DontDestroyOnLoad(_uniqueInstance.gameObject);
		}
	}

	public static void DestroyInstanceSafely()
	{
		if (Exists)
		{
			// The type name is read before destroying, because Instance is null afterwards.
			string typeName = Instance.GetType().Name;

			DestroyInstance();

			Debug.Log(typeName + " destroyed " + (Exists ? " but exists" : " confirmed"));
		}
	}
}
