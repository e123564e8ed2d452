// Stand-in for Unity's built-in components: Camera, Animator, renderers, particles, audio, colliders and Physics.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>An orthographic camera looking down +z; screen is Screen.width x Screen.height pixels.</summary>
	public class Camera : Behaviour
	{
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;

		/// <summary>The enabled camera tagged MainCamera.</summary>
		public static Camera main
		{
			get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.CompareTag("MainCamera")); }
		}

		float HalfWidth { get { return orthographicSize * Screen.width / Screen.height; } }

		public Vector3 WorldToScreenPoint(Vector3 world)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (world - transform.position);
			return new Vector3((local.x / HalfWidth + 1f) * 0.5f * Screen.width, (local.y / orthographicSize + 1f) * 0.5f * Screen.height, local.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 world)
		{
			Vector3 s = WorldToScreenPoint(world);
			return new Vector3(s.x / Screen.width, s.y / Screen.height, s.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 screen)
		{
			var local = new Vector3((screen.x / Screen.width * 2f - 1f) * HalfWidth, (screen.y / Screen.height * 2f - 1f) * orthographicSize, screen.z);
			return transform.position + transform.rotation * local;
		}

		public Ray ScreenPointToRay(Vector3 screen)
		{
			Vector3 origin = ScreenToWorldPoint(new Vector3(screen.x, screen.y, nearClipPlane));
			return new Ray(origin, transform.rotation * Vector3.forward);
		}
	}

	public struct AnimatorStateInfo { }

	public abstract class StateMachineBehaviour : ScriptableObject
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}

	public class ScriptableObject : Object
	{
	}

	/// <summary>
	/// Keeps its parameters. A state or parameter may be given a clip (a length and the names of its animation events);
	/// when that state is played, or that parameter set or triggered, the events are sent to the GameObject after the length.
	/// Playing a state, or setting or triggering its parameter, ends a clip still pending, clip or not, as leaving a state
	/// does; entering the default state on activation (seen a frame late) ends none.
	/// The default clip ("" ) plays each time the Animator becomes active.
	/// </summary>
	public class Animator : Behaviour
	{
		internal class Clip { public float length; public string[] events; }

		internal Dictionary<string, Clip> mClips = new Dictionary<string, Clip>();
		internal Dictionary<string, object> mParameters = new Dictionary<string, object>();
		[NonSerialized] bool mWasActive;
		[NonSerialized] readonly List<(float due, string name)> mPending = new List<(float, string)>();

		static readonly List<WeakReference<Animator>> sAll = new List<WeakReference<Animator>>();

		public Animator() { sAll.Add(new WeakReference<Animator>(this)); }

		/// <summary>Gives a state or parameter (or "" for the default state) a clip of this length with these events.</summary>
		public void SetClip(string stateOrParameter, float length, params string[] events)
		{
			mClips[stateOrParameter] = new Clip { length = length, events = events };
		}

		void Enter(string state)
		{
			if (state.Length > 0) mPending.Clear();
			if (!mClips.TryGetValue(state, out Clip clip)) return;
			mPending.Clear();
			foreach (string e in clip.events) mPending.Add((Time.time + clip.length, e));
		}

		public void Play(string stateName) { Enter(stateName); }

		static readonly Dictionary<int, string> sHashes = new Dictionary<int, string>();

		/// <summary>A stable id for a parameter or state name; the int overloads take it.</summary>
		public static int StringToHash(string name)
		{
			int hash = name.Aggregate(17, (h, c) => unchecked(h * 31 + c));
			sHashes[hash] = name;
			return hash;
		}

		static string Name(int id) { return sHashes.TryGetValue(id, out string n) ? n : id.ToString(); }

		public void SetTrigger(int id) { SetTrigger(Name(id)); }
		public void ResetTrigger(int id) { ResetTrigger(Name(id)); }
		public void SetTrigger(string name) { mParameters[name] = true; Enter(name); }
		public void ResetTrigger(string name) { mParameters[name] = false; }
		public void SetBool(string name, bool value) { mParameters[name] = value; if (value) Enter(name); }
		public void SetInteger(string name, int value) { mParameters[name] = value; Enter(name); }

		internal static void Tick()
		{
			foreach (var w in sAll.ToList())
			{
				if (!w.TryGetTarget(out Animator a) || a.mDestroyed) { sAll.Remove(w); continue; }
				if (a.mGameObject == null || a.mGameObject.isPrefabAsset) continue;
				bool active = a.isActiveAndEnabled;
				if (active && !a.mWasActive) a.Enter("");
				if (!active) a.mPending.Clear();
				a.mWasActive = active;
				if (!active) continue;
				foreach (var p in a.mPending.ToList())
				{
					if (Time.time + 1e-5f < p.due) continue;
					a.mPending.Remove(p);
					a.gameObject.SendMessage(p.name, SendMessageOptions.DontRequireReceiver);
					if (!Object.Alive(a) || !a.isActiveAndEnabled) break;
				}
				a.mWasActive = a.isActiveAndEnabled;
			}
		}
	}

	public class Renderer : Component
	{
		internal Material mMaterial;
		internal Material mSharedMaterial;
		public int sortingOrder;
		public string sortingLayerName = "Default";
		public Material material { get { if (mMaterial == null) mMaterial = mSharedMaterial != null ? new Material(mSharedMaterial) : new Material(); return mMaterial; } set { mMaterial = value; } }
		public Material sharedMaterial { get { return mMaterial ?? mSharedMaterial; } set { mSharedMaterial = value; mMaterial = null; } }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite;
	}

	public class LineRenderer : Renderer
	{
		internal readonly List<Vector3> mPositions = new List<Vector3>();
		public void SetPosition(int index, Vector3 position) { while (mPositions.Count <= index) mPositions.Add(Vector3.zero); mPositions[index] = position; }
	}

	public class TrailRenderer : Renderer
	{
		public void Clear() { }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh = new Mesh();
	}

	public class TextMesh : Component
	{
		public string text = "";
	}

	/// <summary>Keeps its play state and settings; emits nothing.</summary>
	public class ParticleSystem : Component
	{
		[NonSerialized] bool mPlaying;
		public MainModule main { get { return new MainModule(this); } }
		public ShapeModule shape { get { return new ShapeModule(this); } }
		internal float mStartSize = 1f, mStartLifetime = 1f, mShapeRadius = 1f;
		public void Play(bool withChildren) { SetPlaying(true, withChildren); }
		public void Stop(bool withChildren) { SetPlaying(false, withChildren); }

		void SetPlaying(bool on, bool withChildren)
		{
			mPlaying = on;
			if (withChildren) foreach (var p in GetComponentsInChildren<ParticleSystem>()) p.mPlaying = on;
		}

		public struct MinMaxCurve
		{
			public float constant;
			public static implicit operator MinMaxCurve(float value) { return new MinMaxCurve { constant = value }; }
		}

		public struct MainModule
		{
			readonly ParticleSystem mSystem;
			internal MainModule(ParticleSystem s) { mSystem = s; }
			public MinMaxCurve startLifetime { get { return mSystem.mStartLifetime; } set { mSystem.mStartLifetime = value.constant; } }
			public MinMaxCurve startSize { get { return mSystem.mStartSize; } set { mSystem.mStartSize = value.constant; } }
		}

		public struct ShapeModule
		{
			readonly ParticleSystem mSystem;
			internal ShapeModule(ParticleSystem s) { mSystem = s; }
			public float radius { get { return mSystem.mShapeRadius; } set { mSystem.mShapeRadius = value; } }
		}
	}

	/// <summary>Knows its clip and whether it is playing; a non-looping clip stops after its length.</summary>
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public bool playOnAwake = true;
		public float volume = 1f;
		[NonSerialized] bool mPlaying;
		[NonSerialized] float mStartedAt;
		[NonSerialized] internal readonly List<(AudioClip clip, float until)> mOneShots = new List<(AudioClip, float)>();

		float ClipLength(AudioClip c) { return c != null ? c.length : 0f; }

		public bool isPlaying
		{
			get
			{
				if (!mPlaying) return false;
				if (!loop && Time.realtimeSinceStartup - mStartedAt >= ClipLength(clip) && !AudioListener.pause) mPlaying = false;
				return mPlaying;
			}
		}

		public void Play() { mPlaying = true; mStartedAt = Time.realtimeSinceStartup; }
		public void Stop() { mPlaying = false; }
		public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1f); }
		public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) mOneShots.Add((c, Time.realtimeSinceStartup + c.length)); }

		/// <summary>The clips heard now: the playing clip and the one-shots still sounding.</summary>
		public IEnumerable<AudioClip> Sounding()
		{
			mOneShots.RemoveAll(o => o.until <= Time.realtimeSinceStartup);
			if (isPlaying && clip != null) yield return clip;
			foreach (var o in mOneShots) yield return o.clip;
		}
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public struct LayerMask
	{
		public int value;
		public static implicit operator int(LayerMask m) { return m.value; }
		public static implicit operator LayerMask(int v) { return new LayerMask { value = v }; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; internal set; }
		public Collider collider { get; internal set; }
	}

	public class Collider : Component
	{
		public bool enabled = true;
		internal virtual bool Intersect(Ray ray, out float distance) { distance = 0f; return false; }
	}

	/// <summary>An axis-aligned box around the transform (size scaled by lossyScale).</summary>
	public class BoxCollider : Collider
	{
		public Vector3 center = Vector3.zero;
		public Vector3 size = Vector3.one;

		internal override bool Intersect(Ray ray, out float distance)
		{
			Vector3 c = transform.TransformPoint(center), half = Vector3.Scale(size, transform.lossyScale) * 0.5f;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			distance = 0f;
			for (int i = 0; i < 3; i++)
			{
				float o = ray.origin[i], d = ray.direction[i], lo = c[i] - Math.Abs(half[i]), hi = c[i] + Math.Abs(half[i]);
				if (Math.Abs(d) < 1e-8f) { if (o < lo || o > hi) return false; continue; }
				float t1 = (lo - o) / d, t2 = (hi - o) / d;
				tmin = Math.Max(tmin, Math.Min(t1, t2));
				tmax = Math.Min(tmax, Math.Max(t1, t2));
			}
			if (tmax < Math.Max(tmin, 0f)) return false;
			distance = Math.Max(tmin, 0f);
			return true;
		}
	}

	public static class Physics
	{
		/// <summary>The nearest enabled collider on an active object in the mask that the ray meets within maxDistance.</summary>
		public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
		{
			hit = default(RaycastHit);
			float best = float.PositiveInfinity;
			bool found = false;
			foreach (Collider c in Object.FindObjectsOfType<Collider>())
			{
				if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
				if (c.Intersect(ray, out float d) && d <= best && d <= maxDistance)
				{
					best = d; found = true;
					hit = new RaycastHit { point = ray.GetPoint(d), collider = c };
				}
			}
			return found;
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawWireSphere(Vector3 center, float radius) { }
		public static void DrawSphere(Vector3 center, float radius) { }
	}
}
