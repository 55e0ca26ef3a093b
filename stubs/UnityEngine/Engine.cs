// Stand-in for the Unity player loop: object registry, Awake/OnEnable/Start/Update/LateUpdate
// messages found by name, coroutines, Invoke, Instantiate copies, Destroy and scene building.
// Host is the part the embedding program (the example, the tests) drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float mSeconds;
		public WaitForSeconds(float seconds) { mSeconds = seconds; }
	}
	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour mOwner;
		internal IEnumerator mRoot;
		internal Stack<IEnumerator> mStack = new Stack<IEnumerator>();
		internal object mWait;
		internal float mResumeAt;
		internal bool mDone;
	}

	public static class Time
	{
		public static float time { get; internal set; }
		/// <summary>
		/// Unlike Unity, where deltaTime is the measured length of the last frame, this is a fixed
		/// step of one thirtieth of a second that changes only through Host.TimeStep, and Time.time
		/// grows by exactly this much on each frame.
		/// </summary>
		public static float deltaTime { get; internal set; } = 1f / 30f;
		public static int frameCount { get; internal set; }
		public static float realtimeSinceStartup { get { return (float)Engine.sClock.Elapsed.TotalSeconds; } }
	}

	internal static class Engine
	{
		internal static readonly System.Diagnostics.Stopwatch sClock = System.Diagnostics.Stopwatch.StartNew();
		static List<GameObject> sObjects = new List<GameObject>();
		static List<Behaviour> sBehaviours = new List<Behaviour>();
		static List<Component> sPending = new List<Component>();
		static List<Coroutine> sCoroutines = new List<Coroutine>();
		static List<InvokeEntry> sInvokes = new List<InvokeEntry>();
		static Dictionary<string, MethodInfo> sMethods = new Dictionary<string, MethodInfo>();
		internal static Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
		internal static string sActiveScene = string.Empty;
		internal static bool sBuilding;

		class InvokeEntry { public MonoBehaviour owner; public string method; public float at; public float repeat; }

		internal static void Register(GameObject go) { sObjects.Add(go); }
		internal static IEnumerable<GameObject> LiveObjects()
		{
			foreach (GameObject go in sObjects.ToArray()) if (!go.mDestroyed) yield return go;
		}
		internal static IEnumerable<Component> LiveComponents()
		{
			foreach (GameObject go in LiveObjects())
				foreach (Component c in go.mComponents.ToArray()) if (!c.mDestroyed) yield return c;
		}

		// ---- messages
		static MethodInfo FindMethod(Type type, string name, int args)
		{
			string key = type.FullName + ":" + name + ":" + args;
			MethodInfo found;
			if (sMethods.TryGetValue(key, out found)) return found;
			for (Type t = type; t != null && t != typeof(object) && found == null; t = t.BaseType) {
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == args && !m.ContainsGenericParameters) { found = m; break; }
			}
			sMethods[key] = found;
			return found;
		}

		internal static bool Message(Component target, string name, object arg = null)
		{
			MethodInfo m = FindMethod(target.GetType(), name, 0);
			object[] args = null;
			if (m == null) { m = FindMethod(target.GetType(), name, 1); args = new object[] { arg }; }
			if (m == null) return false;
			try {
				object result = m.Invoke(target, args);
				if (result is IEnumerator && target is MonoBehaviour) StartCoroutine((MonoBehaviour)target, (IEnumerator)result);
			}
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return true;
		}

		// ---- life cycle
		internal static void ComponentAdded(Component c)
		{
			if (c is Behaviour) sBehaviours.Add((Behaviour)c);
			if (!c.gameObject.activeInHierarchy) return;
			if (sBuilding) sPending.Add(c); else Activate(c);
		}

		static void Activate(Component c)
		{
			if (!c.mAwoken) {
				c.mAwoken = true;
				Message(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && !b.mDestroyed && b.enabled && !b.mEnableCalled && b.gameObject.activeInHierarchy) {
				b.mEnableCalled = true;
				Message(b, "OnEnable");
			}
		}

		internal static void Enable(Behaviour b)
		{
			if (b.mAwoken && b.gameObject.activeInHierarchy && !b.mEnableCalled) {
				b.mEnableCalled = true;
				Message(b, "OnEnable");
			}
		}

		internal static void Disable(Behaviour b)
		{
			if (b.mEnableCalled) {
				b.mEnableCalled = false;
				Message(b, "OnDisable");
			}
		}

		internal static void ActiveChanged(GameObject go, bool nowActive)
		{
			if (go.activeInHierarchy != nowActive) return;
			foreach (Component c in go.mComponents.ToArray()) {
				if (c.mDestroyed) continue;
				if (!nowActive) { if (c is Behaviour) Disable((Behaviour)c); }
				else if (sBuilding) { if (!sPending.Contains(c)) sPending.Add(c); }
				else Activate(c);
			}
			foreach (Transform child in go.transform.mChildren.ToArray())
				if (child.gameObject.mActiveSelf) ActiveChanged(child.gameObject, nowActive);
		}

		/// <summary>
		/// Destruction happens within this call: children, components, OnDisable and OnDestroy are
		/// all handled at once. Unity's Object.Destroy waits until after the current Update loop,
		/// so a destroyed object here is gone even for code later in the same frame.
		/// </summary>
		internal static void Destroy(Object o)
		{
			if ((object)o == null || o.mDestroyed) return;
			GameObject go = o as GameObject;
			if (go != null) {
				foreach (Transform child in go.transform.mChildren.ToArray()) Destroy(child.gameObject);
				for (int i = go.mComponents.Count - 1; i >= 1; i--) Destroy(go.mComponents[i]);
				if (go.transform.parent != null) go.transform.parent.mChildren.Remove(go.transform);
				go.transform.mDestroyed = true;
				go.mDestroyed = true;
				sObjects.Remove(go);
				return;
			}
			Component c = o as Component;
			if (c is Transform) { Destroy(c.gameObject); return; }
			if (c != null) {
				if (c is Behaviour) Disable((Behaviour)c);
				if (c.mAwoken) Message(c, "OnDestroy");
				c.gameObject.mComponents.Remove(c);
				sBehaviours.Remove(c as Behaviour);
			}
			o.mDestroyed = true;
		}

		// ---- copies
		internal static Object Clone(Object original)
		{
			GameObject srcGo = original is Component ? ((Component)original).gameObject : original as GameObject;
			if (srcGo == null) {
				// Anything other than a GameObject or component is copied with MemberwiseClone, so
				// its reference fields still point at the original's lists and objects. Unity's
				// Instantiate copies serialized fields into the new object instead.
				Object copy = (Object)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(original, null);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			List<KeyValuePair<Component, Component>> added = new List<KeyValuePair<Component, Component>>();
			bool building = sBuilding;
			sBuilding = true;
			GameObject root = CopyTree(srcGo, null, map, added);
			root.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<Component, Component> p in added) CopyFields(p.Key, p.Value, map);
			foreach (KeyValuePair<Component, Component> p in added) ComponentAdded(p.Value);
			sBuilding = building;
			if (!building) FlushPending();
			return original is Component ? (Object)map[original] : root;
		}

		static GameObject CopyTree(GameObject src, Transform parent, Dictionary<object, object> map, List<KeyValuePair<Component, Component>> added)
		{
			GameObject go = new GameObject(src.name);
			go.mActiveSelf = src.mActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			map[src] = go;
			map[src.transform] = go.transform;
			if (parent != null) go.transform.SetParent(parent, false);
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.mComponents) {
				if (c is Transform || c.mDestroyed) continue;
				Component n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.gameObject = go;
				go.mComponents.Add(n);
				map[c] = n;
				added.Add(new KeyValuePair<Component, Component>(c, n));
			}
			foreach (Transform child in src.transform.mChildren) CopyTree(child.gameObject, go.transform, map, added);
			return go;
		}

		/// <summary>
		/// Unity's Instantiate serializes, so the clone gets its own copies of list and array
		/// fields and keeps references to shared assets. Here, a value not in the map is copied by
		/// reference, so lists and arrays stay shared with the original, while each Material field
		/// gets a new Material rather than the same asset.
		/// </summary>
		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			if (src is Behaviour) ((Behaviour)dst).enabled = ((Behaviour)src).enabled;
			for (Type t = src.GetType(); t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType) {
				bool stub = t.Assembly == typeof(Engine).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (!stub && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (typeof(Delegate).IsAssignableFrom(f.FieldType) || f.IsInitOnly) continue;
					object v = f.GetValue(src);
					object mapped;
					if (v != null && map.TryGetValue(v, out mapped)) v = mapped;
					else if (v is Material) v = new Material((Material)v);
					f.SetValue(dst, v);
				}
			}
		}

		internal static void Build(Action builder)
		{
			bool building = sBuilding;
			sBuilding = true;
			try { builder(); }
			finally { sBuilding = building; }
			if (!building) FlushPending();
		}

		static void FlushPending()
		{
			while (sPending.Count > 0) {
				Component c = sPending[0];
				sPending.RemoveAt(0);
				if (!c.mDestroyed && c.gameObject.activeInHierarchy) Activate(c);
			}
		}

		/// <summary>
		/// Here the old scene is destroyed and the builder runs before this call returns, while
		/// Unity's SceneManager.LoadScene finishes loading the new scene only on the next frame.
		/// </summary>
		internal static void LoadScene(string name)
		{
			Action builder;
			if (!sScenes.TryGetValue(name, out builder)) {
				Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings");
				return;
			}
			foreach (GameObject go in LiveObjects())
				if (go.transform.parent == null && !go.mKeep) Destroy(go);
			sActiveScene = name;
			Build(builder);
		}

		// ---- coroutines and invokes
		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			if (routine == null) return null;
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { mOwner = owner, mRoot = routine };
			co.mStack.Push(routine);
			sCoroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutine(MonoBehaviour owner, Coroutine co, IEnumerator routine)
		{
			foreach (Coroutine c in sCoroutines)
				if (c.mOwner == owner && (co == null || c == co) && (routine == null || c.mRoot == routine)) c.mDone = true;
		}

		static void Advance(Coroutine co)
		{
			while (!co.mDone && co.mStack.Count > 0) {
				IEnumerator top = co.mStack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (Exception e) { Debug.LogException(e); co.mDone = true; return; }
				if (co.mDone) return;
				if (!more) { co.mStack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator) { co.mStack.Push((IEnumerator)y); continue; }
				co.mWait = y;
				if (y is WaitForSeconds) co.mResumeAt = Time.time + ((WaitForSeconds)y).mSeconds;
				return;
			}
			co.mDone = true;
		}

		static bool Ready(Coroutine co)
		{
			object w = co.mWait;
			if (w is WaitForSeconds) return Time.time >= co.mResumeAt;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is Coroutine) return ((Coroutine)w).mDone;
			return true;
		}

		static void StepCoroutines()
		{
			foreach (Coroutine co in sCoroutines.ToArray()) {
				if (!co.mDone && (!co.mOwner || !co.mOwner.gameObject.activeInHierarchy)) co.mDone = true;
				if (!co.mDone && Ready(co)) Advance(co);
			}
			sCoroutines.RemoveAll(c => c.mDone);
		}

		internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
		{
			sInvokes.Add(new InvokeEntry { owner = owner, method = method, at = Time.time + time, repeat = repeat });
		}
		internal static void CancelInvoke(MonoBehaviour owner, string method)
		{
			sInvokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
		}
		internal static bool IsInvoking(MonoBehaviour owner, string method)
		{
			return sInvokes.Exists(i => i.owner == owner && i.method == method);
		}

		static void StepInvokes()
		{
			foreach (InvokeEntry i in sInvokes.ToArray()) {
				if (!sInvokes.Contains(i) || Time.time < i.at) continue;
				if (!i.owner) { sInvokes.Remove(i); continue; }
				if (i.repeat > 0) i.at += i.repeat; else sInvokes.Remove(i);
				if (!Message(i.owner, i.method)) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
		}

		// ---- the frame
		static bool Runs(Behaviour b) { return !b.mDestroyed && b.enabled && b.mAwoken && b.gameObject.activeInHierarchy; }

		internal static void Frame()
		{
			Time.frameCount++;
			Time.time += Time.deltaTime;
			Input.BeginFrame();
			sBehaviours.RemoveAll(b => b.mDestroyed);
			Behaviour[] all = sBehaviours.ToArray();
			foreach (Behaviour b in all)
				if (Runs(b) && !b.mStarted) { b.mStarted = true; Message(b, "Start"); }
			// Unlike Unity, which runs physics and FixedUpdate at a fixed timestep zero or more
			// times per frame, this steps physics once per frame by the frame's delta and never
			// sends FixedUpdate.
			Physics.Step(Time.deltaTime);
			foreach (Behaviour b in all) if (Runs(b) && b.mStarted) Message(b, "Update");
			StepCoroutines();
			StepInvokes();
			foreach (Behaviour b in all) if (Runs(b) && b.mStarted) Message(b, "LateUpdate");
			Input.EndFrame();
		}

		internal static void Reset()
		{
			foreach (GameObject go in LiveObjects()) if (go.transform.parent == null) Destroy(go);
			sCoroutines.Clear();
			sInvokes.Clear();
			sPending.Clear();
			sActiveScene = string.Empty;
			Time.time = 0;
			Time.frameCount = 0;
			Input.Clear();
		}

		internal static void Quit()
		{
			foreach (Behaviour b in sBehaviours.ToArray()) if (!b.mDestroyed) Message(b, "OnApplicationQuit");
		}
	}

	/// <summary>
	/// What the embedding program does in place of Unity and the native app: runs frames, registers
	/// scene builders, feeds input, and hears logs, native activity calls and device effects.
	/// </summary>
	public static class Host
	{
		public static Action<LogType, string> OnLog;
		public static Func<string, object[], object> OnNativeCall;
		public static Action<string> OnDevice;
		public static int ErrorCount;

		public static float TimeStep { get { return Time.deltaTime; } set { Time.deltaTime = value; } }
		public static void RegisterScene(string name, Action builder) { Engine.sScenes[name] = builder; }
		public static bool HasScene(string name) { return Engine.sScenes.ContainsKey(name); }
		/// <summary>Builds objects as part of the current scene: their Awake and OnEnable wait until the builder returns.</summary>
		public static void Build(Action builder) { Engine.Build(builder); }
		/// <summary>A GameObject that lives outside the scene, as a prefab asset does.</summary>
		public static GameObject Prefab(string name) { return new GameObject(name, true); }

		public static void Frame() { Engine.Frame(); }
		/// <summary>Runs frames for the given game time; in real time, each frame also waits its time step.</summary>
		public static void Run(float seconds, bool realtime = false)
		{
			int frames = Math.Max(1, (int)Math.Round(seconds / Time.deltaTime));
			for (int i = 0; i < frames; i++) {
				long start = Engine.sClock.ElapsedMilliseconds;
				Engine.Frame();
				int rest = (int)(Time.deltaTime * 1000) - (int)(Engine.sClock.ElapsedMilliseconds - start);
				if (realtime && rest > 0) Thread.Sleep(rest);
			}
		}
		/// <summary>Runs frames until the condition holds, or both the game time and three real seconds run out; gives I/O a moment each frame.</summary>
		public static bool RunUntil(Func<bool> condition, float maxSeconds = 10f)
		{
			float end = Time.time + maxSeconds;
			long realEnd = Engine.sClock.ElapsedMilliseconds + 3000;
			while (!condition()) {
				if (Time.time >= end && Engine.sClock.ElapsedMilliseconds >= realEnd) return false;
				Engine.Frame();
				Thread.Sleep(1);
			}
			return true;
		}

		public static void Tap(float x, float y) { Input.QueueTap(new Vector2(x, y)); }
		public static void Swipe(float x1, float y1, float x2, float y2, int frames = 10) { Input.QueueSwipe(new Vector2(x1, y1), new Vector2(x2, y2), frames); }
		public static void PressBack() { Input.QueueKey(KeyCode.Escape); }
		public static bool TouchesPending { get { return Input.Pending; } }

		/// <summary>Destroys every object, kept ones too, and clears time, input and scheduled work.</summary>
		public static void Reset() { Engine.Reset(); }
		/// <summary>Sends OnApplicationQuit to every behaviour, as Unity does when the app closes.</summary>
		public static void Quit() { Engine.Quit(); }

		internal static void Log(LogType type, string message)
		{
			if (type == LogType.Error || type == LogType.Exception) ErrorCount++;
			if (OnLog != null) OnLog(type, message);
		}
		internal static void Device(string what) { if (OnDevice != null) OnDevice(what); }
		internal static object NativeCall(string method, object[] args) { return OnNativeCall != null ? OnNativeCall(method, args) : null; }
	}
}
