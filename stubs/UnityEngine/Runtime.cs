// Stand-in for Unity's runtime services: Debug, Input (touches, back key, gyroscope set by the
// host), Screen, SystemInfo, Handheld, Application, PlayerPrefs (kept in a file), Resources,
// WWW (real HTTP and file reads), asset bundles (plain-text lists of asset names), the Android
// JNI classes (calls handed to the host) and SceneManager (builders registered by the host).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public enum LogType { Error, Assert, Warning, Log, Exception }

	public static class Debug
	{
		public static void Log(object message) { Host.Log(LogType.Log, Convert.ToString(message)); }
		public static void LogWarning(object message) { Host.Log(LogType.Warning, Convert.ToString(message)); }
		public static void LogError(object message) { Host.Log(LogType.Error, Convert.ToString(message)); }
		public static void LogException(Exception e) { Host.Log(LogType.Exception, e.ToString()); }
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public enum KeyCode { None = 0, Backspace = 8, Return = 13, Escape = 27, Space = 32, Menu = 319 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public class Gyroscope
	{
		public Quaternion attitude { get; set; } = Quaternion.identity;
		public bool enabled { get; set; }
		public float updateInterval { get; set; }
	}

	public static class Input
	{
		static Queue<Touch[]> sQueue = new Queue<Touch[]>();
		static Touch[] sTouches = new Touch[0];
		static KeyCode sQueuedKey, sKey;
		static Gyroscope sGyro = new Gyroscope();

		public static int touchCount { get { return sTouches.Length; } }
		public static Touch[] touches { get { return (Touch[])sTouches.Clone(); } }
		public static Touch GetTouch(int index) { return sTouches[index]; }
		public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && sKey == key; }
		public static Gyroscope gyro { get { return sGyro; } }
		public static bool compensateSensors { get; set; }

		internal static bool Pending { get { return sQueue.Count > 0; } }
		internal static void QueueTap(Vector2 p)
		{
			sQueue.Enqueue(new[] { new Touch { position = p, phase = TouchPhase.Began, tapCount = 1 } });
			sQueue.Enqueue(new[] { new Touch { position = p, phase = TouchPhase.Ended, tapCount = 1 } });
		}
		internal static void QueueSwipe(Vector2 from, Vector2 to, int frames)
		{
			Vector2 last = from;
			sQueue.Enqueue(new[] { new Touch { position = from, phase = TouchPhase.Began } });
			for (int i = 1; i <= frames; i++) {
				Vector2 p = from + (to - from) * ((float)i / frames);
				sQueue.Enqueue(new[] { new Touch { position = p, deltaPosition = p - last, phase = TouchPhase.Moved } });
				last = p;
			}
			sQueue.Enqueue(new[] { new Touch { position = to, phase = TouchPhase.Ended } });
		}
		internal static void QueueKey(KeyCode key) { sQueuedKey = key; }
		internal static void BeginFrame()
		{
			sTouches = sQueue.Count > 0 ? sQueue.Dequeue() : new Touch[0];
			sKey = sQueuedKey;
			sQueuedKey = KeyCode.None;
		}
		internal static void EndFrame() { sKey = KeyCode.None; }
		internal static void Clear() { sQueue.Clear(); sTouches = new Touch[0]; sKey = sQueuedKey = KeyCode.None; }
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, AutoRotation = 5 }

	public static class Screen
	{
		static ScreenOrientation sOrientation = ScreenOrientation.Portrait;
		/// <summary>
		/// Width and height can be set in this stub, whereas Unity's Screen.width and Screen.height
		/// are read-only.
		/// </summary>
		public static int width { get; set; } = 1080;
		public static int height { get; set; } = 1920;
		public static float dpi { get; set; } = 420;
		public static ScreenOrientation orientation
		{
			get { return sOrientation; }
			set
			{
				// A device turned to landscape reports its longer side as the width, and the other way round.
				bool landscape = value == ScreenOrientation.LandscapeLeft || value == ScreenOrientation.LandscapeRight;
				if (landscape != (width > height)) { int w = width; width = height; height = w; }
				sOrientation = value;
				Host.Device("orientation " + value);
			}
		}
	}

	public static class SystemInfo
	{
		public static bool supportsGyroscope { get; set; } = true;
	}

	public static class Handheld
	{
		public static void Vibrate() { Host.Device("vibrate"); }
	}

	public enum SystemLanguage { Afrikaans, Arabic, Chinese, Danish, Dutch, English, French, German, Italian, Japanese, Korean, Portuguese, Russian, Spanish, Swedish, Unknown }
	public enum RuntimePlatform { Android = 11, IPhonePlayer = 8, LinuxPlayer = 13 }

	public static class Application
	{
		static string sData;
		public static string persistentDataPath
		{
			get { return sData ?? (sData = Path.Combine(Path.GetTempPath(), "unity-standin-data")); }
			set { sData = value; }
		}
		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }
		public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;
		/// <summary>
		/// These are fixed values: the platform always reads as Android and isEditor as false,
		/// where Unity reports the platform actually running.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isEditor { get { return false; } }
	}

	/// <summary>Kept as "key=value" lines in a file under persistentDataPath, read on each call.</summary>
	public static class PlayerPrefs
	{
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }
		static Dictionary<string, string> Read()
		{
			Dictionary<string, string> d = new Dictionary<string, string>();
			if (File.Exists(FilePath))
				foreach (string line in File.ReadAllLines(FilePath)) {
					int i = line.IndexOf('=');
					if (i > 0) d[line.Substring(0, i)] = line.Substring(i + 1);
				}
			return d;
		}
		static void Write(Dictionary<string, string> d)
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, string> kv in d) lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}
		public static bool HasKey(string key) { return Read().ContainsKey(key); }
		public static string GetString(string key, string defaultValue = "") { string v; return Read().TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Dictionary<string, string> d = Read(); d[key] = value; Write(d); }
		public static void DeleteKey(string key) { Dictionary<string, string> d = Read(); if (d.Remove(key)) Write(d); }
		/// <summary>
		/// This does nothing, since SetString and DeleteKey already write the file on each call; in
		/// Unity, Save is what writes changed prefs to disk.
		/// </summary>
		public static void Save() { }
	}

	public class TextAsset : Object
	{
		byte[] mBytes;
		public TextAsset(string text) { mBytes = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { mBytes = bytes; }
		public byte[] bytes { get { return mBytes; } }
		public string text { get { return Encoding.UTF8.GetString(mBytes); } }
	}

	/// <summary>Reads Resources/&lt;path&gt;.* beside the program as a TextAsset; null when absent.</summary>
	public static class Resources
	{
		public static Object Load(string path)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path.Replace('\\', '/'));
			string dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			foreach (string f in Directory.GetFiles(dir))
				if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full))
					return new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileName(full) };
			return null;
		}
		/// <summary>
		/// Load only ever yields a TextAsset or null, so asking for a type that a TextAsset is not
		/// gives null, whereas Unity loads an asset of the asked type.
		/// </summary>
		public static T Load<T>(string path) where T : Object { return Load(path) as T; }
	}

	/// <summary>A download that finishes on another thread: http(s) by GET, file:// by reading the file.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient sClient = new HttpClient();
		// Downloads run on pool threads, as Unity runs them on threads of its own; enough of them
		// are kept ready that blocking reads do not wait for the pool to grow.
		static WWW() { System.Threading.ThreadPool.SetMinThreads(32, 32); }
		volatile bool mDone;
		byte[] mBytes = new byte[0];
		string mError;
		bool mIsBundle;

		public WWW(string url)
		{
			this.url = url;
			Task.Run(async () => {
				try {
					if (url.StartsWith("file://")) {
						string path = url.Substring("file://".Length);
						while (path.StartsWith("//")) path = path.Substring(1);
						mBytes = File.ReadAllBytes(path);
					} else {
						using (HttpResponseMessage r = await sClient.GetAsync(url)) {
							if (!r.IsSuccessStatusCode) mError = (int)r.StatusCode + " " + r.ReasonPhrase;
							else mBytes = await r.Content.ReadAsByteArrayAsync();
						}
					}
				}
				catch (Exception e) { mError = e.GetBaseException().Message; }
				mDone = true;
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return mDone; } }
		public string error { get { return mDone ? mError : null; } }
		public byte[] bytes { get { return mDone ? mBytes : new byte[0]; } }
		public string text { get { return Encoding.UTF8.GetString(bytes); } }
		public void LoadImageIntoTexture(Texture2D tex) { if (tex != null) tex.LoadImage(bytes); }
		public AssetBundle assetBundle
		{
			// Only a WWW made by LoadFromCacheOrDownload yields a bundle; one made with the plain
			// constructor gives null here, unlike Unity.
			get { return mIsBundle && mDone && mError == null ? new AssetBundle(text) { name = Path.GetFileName(url) } : null; }
		}
		/// <summary>
		/// The version is ignored and nothing is cached, so each call downloads again, unlike
		/// Unity, which reuses a cached bundle of that version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url) { mIsBundle = true };
		}
		public void Dispose() { }
	}

	/// <summary>A bundle file is plain text, one asset name a line; a listed asset loads as a blank placeholder of the asked type.</summary>
	public class AssetBundle : Object
	{
		HashSet<string> mNames = new HashSet<string>();
		internal AssetBundle(string listing)
		{
			foreach (string line in listing.Split('\n')) if (line.Trim().Length > 0) mNames.Add(line.Trim());
		}
		public bool Contains(string name) { return mNames.Contains(name); }
		public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }
		public Object LoadAsset(string name, Type type)
		{
			if (mDestroyed || !mNames.Contains(name)) return null;
			if (type == typeof(GameObject) || type == typeof(Object)) {
				GameObject go = new GameObject(name, true);
				go.AddComponent<Renderer>();
				return go;
			}
			Object asset = type == typeof(Texture2D) ? new Texture2D(2, 2) : (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}
		/// <summary>
		/// The argument is ignored: only the bundle itself stops loading assets, whereas Unity,
		/// given true, also destroys the objects already loaded from it.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects) { mDestroyed = true; }
	}

	public class AndroidJavaException : Exception
	{
		public AndroidJavaException(string message) : base(message) { }
	}

	/// <summary>Every Call on an object standing for the native activity reaches Host.OnNativeCall.</summary>
	public class AndroidJavaObject : IDisposable
	{
		internal AndroidJavaObject() { }
		public void Call(string methodName, params object[] args) { Host.NativeCall(methodName, args); }
		public T Call<T>(string methodName, params object[] args)
		{
			object r = Host.NativeCall(methodName, args);
			return r is T ? (T)r : default(T);
		}
		public void Dispose() { }
	}

	/// <summary>Only the player activity class (its simple name UnityPlayerActivity) exists; others throw.</summary>
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
		{
			if (!className.EndsWith(".UnityPlayerActivity")) throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}
		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (methodName == "getActivity" && typeof(T) == typeof(AndroidJavaObject)) return (T)(object)new AndroidJavaObject();
			throw new AndroidJavaException("java.lang.NoSuchMethodError: " + methodName);
		}
	}
}

namespace UnityEngine.SceneManagement
{
	public struct Scene
	{
		public string name { get; internal set; }
		/// <summary>The scene's root objects; those kept by DontDestroyOnLoad are not in it.</summary>
		public GameObject[] GetRootGameObjects()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in Engine.LiveObjects()) if (go.transform.parent == null && !go.mKeep) roots.Add(go);
			return roots.ToArray();
		}
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName) { Engine.LoadScene(sceneName); }
		public static Scene GetActiveScene() { return new Scene { name = Engine.sActiveScene }; }
	}
}
