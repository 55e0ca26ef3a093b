/*
 * Gives a MonoBehaviour one shared instance. Instance finds the live T, or makes a GameObject named
 * after the type holding one and keeps it across scene loads. Once the app is quitting it answers
 * null, so objects destroyed late do not create a new instance.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : MonoBehaviour
{
	private static T mInstance;
	private static bool mApplicationIsQuitting = false;

	public static T Instance
	{
		get
		{
			if (mApplicationIsQuitting) {
				return null;
			}

			if (mInstance == null) {
				mInstance = (T)FindObjectOfType(typeof(T));
				if (mInstance == null) {
					// Named before the component is added, so its Awake already sees the name.
					GameObject singleton = new GameObject(typeof(T).Name);
					mInstance = singleton.AddComponent<T>();
					DontDestroyOnLoad(singleton);
				}
			}
			return mInstance;
		}
	}

	protected virtual void OnApplicationQuit()
	{
		mApplicationIsQuitting = true;
	}
}
