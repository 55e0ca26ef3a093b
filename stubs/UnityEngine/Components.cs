// Stand-in for Unity's built-in components and assets: Renderer and Material (properties kept,
// nothing drawn), textures, audio (playing is reported to the host), a plain Rigidbody/Collider
// physics, Camera with one simple perspective projection, legacy Animation with timed events.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, object> mProps = new Dictionary<string, object>();
		public Material() { }
		public Material(Material source) { name = source.name; mProps = new Dictionary<string, object>(source.mProps); }
		public Texture mainTexture { get { return GetProp("_MainTex") as Texture; } set { mProps["_MainTex"] = value; } }
		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		object GetProp(string n) { object v; return mProps.TryGetValue(n, out v) ? v : null; }
		public void SetFloat(string n, float v) { mProps[n] = v; }
		public float GetFloat(string n) { object v = GetProp(n); return v is float ? (float)v : 0f; }
		public void SetColor(string n, Color c) { mProps[n] = c; }
		public Color GetColor(string n) { object v = GetProp(n); return v is Color ? (Color)v : Color.white; }
		public bool HasProperty(string n) { return mProps.ContainsKey(n); }
	}

	public class Renderer : Component
	{
		Material mMaterial;
		public bool enabled { get; set; } = true;
		public Material material { get { return mMaterial ?? (mMaterial = new Material { name = name }); } set { mMaterial = value; } }
		/// <summary>
		/// Both properties share one object here, while in Unity reading material clones
		/// sharedMaterial on first access, so later changes to it stay on this renderer only.
		/// </summary>
		public Material sharedMaterial { get { return material; } set { material = value; } }
	}

	public class MeshFilter : Component { }

	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		byte[] mImage = new byte[0];
		public Texture2D(int width, int height) { this.width = width; this.height = height; }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height) { }
		/// <summary>Keeps the encoded image; false for no data.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			// The bytes are kept still encoded and width and height stay as constructed, while
			// Unity decodes PNG or JPG data and resizes the texture to the image;
			// GetRawTextureData therefore returns these encoded bytes, not pixels.
			mImage = (byte[])data.Clone();
			return true;
		}
		public byte[] GetRawTextureData() { return mImage; }
		public void Apply() { }
	}

	public class AudioClip : Object
	{
		public float length { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public bool isPlaying { get; private set; }
		/// <summary>
		/// isPlaying stays true until Stop or Pause, while Unity clears it once the clip has
		/// finished.
		/// </summary>
		public void Play() { isPlaying = clip != null; if (isPlaying) Host.Device("audio " + clip.name); }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
	}

	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public class Rigidbody : Component
	{
		internal HashSet<Collider> mTouching = new HashSet<Collider>();
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public Vector3 velocity { get; set; }
		public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
		{
			if (isKinematic) return;
			// The velocity changes at once and is scaled by Time.deltaTime, while Unity applies
			// forces at the next physics step using the fixed time step.
			switch (mode) {
			case ForceMode.Impulse: velocity += force / mass; break;
			case ForceMode.VelocityChange: velocity += force; break;
			case ForceMode.Acceleration: velocity += force * Time.deltaTime; break;
			default: velocity += force * Time.deltaTime / mass; break;
			}
		}
	}

	/// <summary>A box: center and size in local space, its bounds scaled and moved with the transform.</summary>
	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public Bounds bounds
		{
			// The box follows position and scale but ignores rotation, so rays and contacts test
			// an axis-aligned box, unlike Unity's BoxCollider, which turns with the object.
			get { Vector3 s = transform.lossyScale; return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x * size.x), Math.Abs(s.y * size.y), Math.Abs(s.z * size.z))); }
		}
	}
	public class BoxCollider : Collider { }

	public class Collision
	{
		public Collider collider { get; internal set; }
		public GameObject gameObject { get { return collider.gameObject; } }
		public Rigidbody rigidbody { get; internal set; }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	/// <summary>Bodies move by their velocity (gravity and drag applied); a body meeting a collider stops and both get OnCollisionEnter.</summary>
	public static class Physics
	{
		static List<Collider> Colliders()
		{
			List<Collider> all = new List<Collider>();
			foreach (Component c in Engine.LiveComponents())
				if (c is Collider && ((Collider)c).enabled && c.gameObject.activeInHierarchy) all.Add((Collider)c);
			return all;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
		{
			hitInfo = new RaycastHit();
			bool hit = false;
			float best = maxDistance;
			foreach (Collider c in Colliders()) {
				float d;
				if (c.bounds.IntersectRay(ray, out d) && d <= best) {
					best = d;
					hit = true;
					hitInfo = new RaycastHit { collider = c, distance = d, point = ray.GetPoint(d) };
				}
			}
			return hit;
		}

		internal static void Step(float dt)
		{
			List<Collider> colliders = null;
			foreach (Component c in Engine.LiveComponents()) {
				Rigidbody rb = c as Rigidbody;
				if (rb == null || !rb.gameObject.activeInHierarchy) continue;
				if (rb.isKinematic) { rb.velocity = Vector3.zero; continue; }
				Vector3 v = rb.velocity;
				if (rb.useGravity) v += new Vector3(0, -9.81f, 0) * dt;
				v = v * Math.Max(0f, 1f - rb.drag * dt);
				rb.velocity = v;
				if (v == Vector3.zero) continue;
				rb.transform.position += v * dt;
				Collider own = rb.GetComponent<Collider>();
				if (own == null) continue;
				colliders = colliders ?? Colliders();
				foreach (Collider other in colliders) {
					if (other == own || other.transform.IsChildOf(rb.transform)) continue;
					bool touching = own.bounds.Intersects(other.bounds);
					// A body that meets a collider simply stops where it is, with no bounce,
					// friction or push-out, while Unity resolves the contact and keeps the
					// remaining motion.
					if (touching && rb.mTouching.Add(other)) {
						rb.velocity = Vector3.zero;
						rb.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = other }, SendMessageOptions.DontRequireReceiver);
						other.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = own, rigidbody = rb }, SendMessageOptions.DontRequireReceiver);
					}
					else if (!touching) rb.mTouching.Remove(other);
				}
			}
		}
	}

	[Flags]
	public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>A perspective camera looking along its forward axis; the viewport is the whole screen.</summary>
	public class Camera : Behaviour
	{
		public float fieldOfView { get; set; } = 60f;
		public float depth { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public float aspect { get { return (float)Screen.width / Screen.height; } }
		float TanHalf { get { return (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		public static Camera main
		{
			get
			{
				foreach (Component c in Engine.LiveComponents())
					if (c is Camera && ((Camera)c).enabled && c.gameObject.activeInHierarchy && c.CompareTag("MainCamera")) return (Camera)c;
				return null;
			}
		}

		public Ray ScreenPointToRay(Vector3 p)
		{
			Vector3 v = ViewportToWorldPoint(new Vector3(p.x / Screen.width, p.y / Screen.height, 1f));
			return new Ray(transform.position, v - transform.position);
		}
		public Vector3 ViewportToWorldPoint(Vector3 v)
		{
			Vector3 local = new Vector3((v.x * 2 - 1) * TanHalf * aspect * v.z, (v.y * 2 - 1) * TanHalf * v.z, v.z);
			return transform.position + transform.rotation * local;
		}
		public Vector3 WorldToScreenPoint(Vector3 w)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (w - transform.position);
			return new Vector3((l.x / (l.z * TanHalf * aspect) + 1) * 0.5f * Screen.width, (l.y / (l.z * TanHalf) + 1) * 0.5f * Screen.height, l.z);
		}
	}

	public class AnimationEvent
	{
		public float time { get; set; }
		public string functionName { get; set; }
	}

	public class AnimationClip : Object
	{
		internal List<AnimationEvent> mEvents = new List<AnimationEvent>();
		public float length { get; set; }
		public bool legacy { get; set; } = true;
		public void AddEvent(AnimationEvent evt) { mEvents.Add(evt); }
		/// <summary>
		/// This stub poses nothing, while Unity's SampleAnimation sets the object to the clip's
		/// pose at that time.
		/// </summary>
		public void SampleAnimation(GameObject go, float time) { }
	}

	public class AnimationState
	{
		public AnimationClip clip { get; internal set; }
		public string name { get; internal set; }
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public bool enabled { get; set; }
		public float length { get { return clip.length; } }
	}

	/// <summary>Plays clips in game time by each state's speed and sends each event's function to the object when its time passes.</summary>
	public class Animation : Behaviour
	{
		Dictionary<string, AnimationState> mStates = new Dictionary<string, AnimationState>();
		public AnimationState this[string name] { get { AnimationState s; return mStates.TryGetValue(name, out s) ? s : null; } }
		public void AddClip(AnimationClip clip, string newName) { mStates[newName] = new AnimationState { clip = clip, name = newName }; }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }
		public bool isPlaying { get { foreach (AnimationState s in mStates.Values) if (s.enabled) return true; return false; } }
		public bool IsPlaying(string name) { AnimationState s = this[name]; return s != null && s.enabled; }
		public bool Play(string name)
		{
			AnimationState s = this[name];
			if (s == null) return false;
			foreach (AnimationState o in mStates.Values) if (o != s) { o.enabled = false; o.time = 0; }
			s.enabled = true;
			return true;
		}
		public void Stop(string name) { AnimationState s = this[name]; if (s != null) { s.enabled = false; s.time = 0; } }
		public void Stop() { foreach (AnimationState s in mStates.Values) { s.enabled = false; s.time = 0; } }
		public void Rewind(string name) { AnimationState s = this[name]; if (s != null) s.time = 0; }

		void Update()
		{
			foreach (AnimationState s in new List<AnimationState>(mStates.Values)) {
				if (!s.enabled || s.speed == 0) continue;
				float before = s.time;
				s.time = Math.Min(s.time + Time.deltaTime * s.speed, s.clip.length);
				foreach (AnimationEvent e in s.clip.mEvents)
					if ((e.time > before || (before == 0 && e.time == 0)) && e.time <= s.time && s.enabled)
						gameObject.SendMessage(e.functionName);
				if (s.time >= s.clip.length) { s.enabled = false; s.time = 0; }
			}
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawRay(Vector3 from, Vector3 direction) { }
	}
}
