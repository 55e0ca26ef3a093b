// Stand-in for Unity's object model: Object, GameObject, Component, Transform, Behaviour and
// MonoBehaviour, with a transform tree, active state, components, Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSave = 52, HideAndDontSave = 61 }
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Object
	{
		internal bool mDestroyed;
		string mName = string.Empty;

		public virtual string name { get { return mName; } set { mName = value; } }
		public HideFlags hideFlags { get; set; }

		static bool IsNull(Object o) { return (object)o == null || o.mDestroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public override bool Equals(object o) { return ReferenceEquals(this, o); }
		public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
		public override string ToString() { return name + " (" + GetType().Name + ")"; }

		public static Object Instantiate(Object original) { return Engine.Clone(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object copy = Engine.Clone(original);
			Transform t = copy is GameObject ? ((GameObject)copy).transform : (copy is Component ? ((Component)copy).transform : null);
			if (t != null) { t.position = position; t.rotation = rotation; }
			return copy;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Clone(original); }

		public static void Destroy(Object o) { Engine.Destroy(o); }
		/// <summary>
		/// The delay t is ignored here, so the object goes at once, whereas Unity destroys it only
		/// after t seconds have passed.
		/// </summary>
		public static void Destroy(Object o, float t) { Engine.Destroy(o); }
		public static void DestroyImmediate(Object o) { Engine.Destroy(o); }
		public static void DontDestroyOnLoad(Object o)
		{
			GameObject go = o is Component ? ((Component)o).gameObject : o as GameObject;
			// The whole root of any object is marked to be kept here, whereas Unity applies
			// DontDestroyOnLoad only to root objects or components on them, and warns for a child.
			if (go != null) go.transform.root.gameObject.mKeep = true;
		}

		public static Object FindObjectOfType(Type type)
		{
			foreach (Component c in Engine.LiveComponents())
				if (type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) return c;
			return null;
		}
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> all = new List<T>();
			foreach (Component c in Engine.LiveComponents())
				if (c is T && c.gameObject.activeInHierarchy) all.Add((T)(object)c);
			return all.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal List<Component> mComponents = new List<Component>();
		internal bool mActiveSelf = true;
		internal bool mKeep;
		internal bool mIsAsset;
		Transform mTransform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		internal GameObject(string name, bool asset)
		{
			this.name = name;
			mIsAsset = asset;
			mTransform = new Transform();
			mTransform.gameObject = this;
			mComponents.Add(mTransform);
			if (!asset) Engine.Register(this);
		}

		public Transform transform { get { return mTransform; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string can be set as a tag in this stub, whereas Unity throws when the tag is not
		/// defined in the project's tag list; CompareTag here likewise just compares strings.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return mActiveSelf; } }
		public bool activeInHierarchy
		{
			get { return !mIsAsset && !mDestroyed && mActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}
		public bool CompareTag(string t) { return tag == t; }

		public void SetActive(bool value)
		{
			if (mActiveSelf == value) return;
			bool was = activeInHierarchy;
			mActiveSelf = value;
			if (was != activeInHierarchy) Engine.ActiveChanged(this, !was);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents)
				if (!c.mDestroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>()
		{
			List<T> r = new List<T>();
			foreach (Component c in mComponents) if (!c.mDestroyed && c is T) r.Add((T)(object)c);
			return r.ToArray();
		}
		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}
		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			List<T> r = new List<T>();
			Collect(this, includeInactive, r);
			return r.ToArray();
		}
		static void Collect<T>(GameObject go, bool includeInactive, List<T> r)
		{
			if (!includeInactive && !go.mIsAsset && !go.activeInHierarchy) return;
			r.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.mChildren.ToArray()) Collect(child.gameObject, includeInactive, r);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(req.m_Type0) == null) AddComponent(req.m_Type0);
			Component c = (Component)Activator.CreateInstance(type, true);
			c.gameObject = this;
			mComponents.Add(c);
			if (!mIsAsset) Engine.ComponentAdded(c);
			return c;
		}

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			if (!activeInHierarchy) return;
			bool received = false;
			foreach (Component c in mComponents.ToArray())
				if (c is MonoBehaviour && !c.mDestroyed)
					received |= Engine.Message(c, methodName, value);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		/// <summary>
		/// Only the plain name is compared, with no handling of slash-separated paths, which
		/// Unity's GameObject.Find treats as a path through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.LiveObjects())
				if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}

	public class Component : Object
	{
		internal bool mAwoken;
		public GameObject gameObject { get; internal set; }
		public Transform transform { get { return gameObject.transform; } }
		public override string name { get { return gameObject.name; } set { gameObject.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentInChildren<T>(includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { gameObject.SendMessage(methodName, value, options); }
		public bool CompareTag(string t) { return gameObject.tag == t; }
	}

	public class Behaviour : Component
	{
		bool mEnabled = true;
		internal bool mEnableCalled;
		internal bool mStarted;
		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (gameObject == null || gameObject.mIsAsset) return;
				if (value) Engine.Enable(this); else Engine.Disable(this);
			}
		}
		public bool isActiveAndEnabled { get { return mEnabled && gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutine(this, routine, null); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutine(this, null, routine); }
		public void StopAllCoroutines() { Engine.StopCoroutine(this, null, null); }
		public void Invoke(string methodName, float time) { Engine.AddInvoke(this, methodName, time, -1); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { Engine.AddInvoke(this, methodName, time, repeatRate); }
		public void CancelInvoke() { Engine.CancelInvoke(this, null); }
		public void CancelInvoke(string methodName) { Engine.CancelInvoke(this, methodName); }
		public bool IsInvoking(string methodName) { return Engine.IsInvoking(this, methodName); }
		public static void print(object message) { Debug.Log(message); }
	}

	public class Transform : Component, IEnumerable
	{
		internal List<Transform> mChildren = new List<Transform>();
		Transform mParent;
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent { get { return mParent; } set { SetParent(value, true); } }
		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			if (mParent != null) mParent.mChildren.Remove(this);
			bool was = gameObject.activeInHierarchy;
			mParent = p;
			if (p != null) p.mChildren.Add(this);
			if (worldPositionStays) {
				position = pos; rotation = rot;
				Vector3 ps = p != null ? p.lossyScale : Vector3.one;
				localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
			}
			if (was != gameObject.activeInHierarchy) Engine.ActiveChanged(gameObject, !was);
		}
		static float Div(float a, float b) { return Math.Abs(b) < 1e-9f ? a : a / b; }

		public Transform root { get { Transform t = this; while (t.mParent != null) t = t.mParent; return t; } }
		public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.mParent) if (t == p) return true; return false; }
		public int childCount { get { return mChildren.Count; } }
		public Transform GetChild(int index) { return mChildren[index]; }
		/// <summary>
		/// Only direct children are matched, by exact name; Unity's Transform.Find also follows a
		/// slash-separated path down to deeper descendants.
		/// </summary>
		public Transform Find(string n)
		{
			foreach (Transform c in mChildren) if (c.name == n) return c;
			return null;
		}
		public IEnumerator GetEnumerator() { return mChildren.ToArray().GetEnumerator(); }

		public Vector3 lossyScale { get { return mParent == null ? localScale : Vector3.Scale(mParent.lossyScale, localScale); } }
		public Quaternion rotation
		{
			get { return mParent == null ? localRotation : mParent.rotation * localRotation; }
			set { localRotation = mParent == null ? value : Quaternion.Inverse(mParent.rotation) * value; }
		}
		public Vector3 position
		{
			get { return mParent == null ? localPosition : mParent.TransformPoint(localPosition); }
			set { localPosition = mParent == null ? value : mParent.InverseTransformPoint(value); }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 localEulerAngles { get { return localRotation.eulerAngles; } set { localRotation = Quaternion.Euler(value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } }
		public Vector3 up { get { return rotation * Vector3.up; } }
		public Vector3 right { get { return rotation * Vector3.right; } }

		public Vector3 TransformPoint(Vector3 p) { return position + rotation * Vector3.Scale(lossyScale, p); }
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 l = Quaternion.Inverse(rotation) * (p - position), s = lossyScale;
			return new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
		}
		public Vector3 TransformDirection(Vector3 d) { return rotation * d; }
		public void LookAt(Vector3 worldPosition, Vector3 worldUp) { rotation = Quaternion.LookRotation(worldPosition - position, worldUp); }
		public void LookAt(Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }
		public void Rotate(float x, float y, float z) { localRotation = localRotation * Quaternion.Euler(x, y, z); }
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}
	[AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
	[AttributeUsage(AttributeTargets.All)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
}
