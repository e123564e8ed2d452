// Stand-in for the Unity player loop: scenes, frames, lifecycle messages, Invoke, timers and destruction.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>Finds and sends the messages Unity sends by name (private ones too, most-derived first).</summary>
	internal static class Messages
	{
		static readonly Dictionary<(Type, string), MethodInfo> sCache = new Dictionary<(Type, string), MethodInfo>();

		public static MethodInfo Find(Type type, string name)
		{
			if (sCache.TryGetValue((type, name), out MethodInfo m)) return m;
			m = null;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && m == null; t = t.BaseType)
				m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.Where(x => x.Name == name && x.GetParameters().Length <= 1).OrderBy(x => x.GetParameters().Length).FirstOrDefault();
			sCache[(type, name)] = m;
			return m;
		}

		/// <summary>Sends a message; exceptions are logged as Unity does. Returns whether a receiver existed.</summary>
		public static bool Send(MonoBehaviour mb, string name, object arg = null)
		{
			MethodInfo m = Find(mb.GetType(), name);
			if (m == null) return false;
			object result = Call(mb, m, arg);
			// Any message whose method returns an IEnumerator is started as a coroutine on the
			// behaviour; Unity does this only for certain messages, such as Start.
			if (result is System.Collections.IEnumerator e) mb.StartCoroutine(e);
			return true;
		}

		public static object Call(MonoBehaviour mb, MethodInfo m, object arg)
		{
			try
			{
				var ps = m.GetParameters();
				return m.Invoke(mb, ps.Length == 0 ? null : new[] { arg ?? (ps[0].HasDefaultValue ? ps[0].DefaultValue : null) });
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, mb);
			}
			return null;
		}
	}

	/// <summary>The player loop and the scene's objects.</summary>
	public static class Engine
	{
		/// <summary>
		/// Each frame is a fixed 1/30 s, unlike Unity, whose frame time varies. At a timeScale of 1
		/// with FixedStep 0.02, FixedUpdate runs once or twice a frame: the first frame adds about
		/// 0.0333 and runs one step, leaving 0.0133; the next brings that to 0.0467 and runs two
		/// steps.
		/// </summary>
		public const float FrameTime = 1f / 30f;
		/// <summary>
		/// A constant here; in Unity the fixed step is Time.fixedDeltaTime, which can be changed.
		/// </summary>
		const float FixedStep = 0.02f;

		static readonly List<GameObject> sObjects = new List<GameObject>();
		static readonly List<Object> sDestroyQueue = new List<Object>();
		static readonly List<MonoBehaviour> sStartQueue = new List<MonoBehaviour>();
		static readonly List<Timer> sTimers = new List<Timer>();
		static readonly Dictionary<string, Action> sScenes = new Dictionary<string, Action>();
		static string sPendingScene;
		static int sLoading;
		static float sFixedAccumulator;

		class Timer { public float due; public float repeat = -1f; public Action action; public MonoBehaviour owner; public string method; public bool realtime; }

		public static string ActiveSceneName { get; private set; } = "";

		/// <summary>Registers a scene builder under the name that SceneManager.LoadScene uses.</summary>
		public static void RegisterScene(string name, Action build) { sScenes[name] = build; }

		/// <summary>Builds a scene now: objects created by the builder get Awake/OnEnable after it returns, as on a Unity scene load.</summary>
		public static void LoadSceneNow(string name)
		{
			if (!sScenes.TryGetValue(name, out Action build)) throw new ArgumentException("Scene '" + name + "' is not registered");
			foreach (GameObject go in sObjects.ToList())
				if (go.mTransform.mParent == null && !go.mKeepOnLoad && !go.mIsAsset) DestroyNow(go);
			FlushDestroyQueue();
			ActiveSceneName = name;
			int before = sObjects.Count;
			sLoading++;
			try { build(); }
			finally { sLoading--; }
			foreach (GameObject go in sObjects.Skip(before).ToList())
				if (!go.isPrefabAsset && go.activeInHierarchy)
					foreach (Component c in go.mComponents.ToList()) Wake(c as MonoBehaviour);
		}

		internal static void RequestScene(string name)
		{
			if (!sScenes.ContainsKey(name)) { Debug.LogError("Scene '" + name + "' couldn't be loaded"); return; }
			sPendingScene = name;
		}

		/// <summary>Destroys every object (as a scene unload does) and forgets timers and scenes, for a fresh start (tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in sObjects.ToList())
				if (!go.mDestroyed && go.mTransform.mParent == null) DestroyNow(go);
			sObjects.Clear(); sDestroyQueue.Clear(); sStartQueue.Clear(); sTimers.Clear(); sScenes.Clear();
			Coroutines.Clear();
			Resources.Clear();
			sPendingScene = null; sFixedAccumulator = 0f; ActiveSceneName = "";
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Reload();
		}

		internal static IEnumerable<GameObject> SceneObjects() { return sObjects.Where(o => !o.mIsAsset && !o.mDestroyed && !o.isPrefabAsset).ToList(); }

		internal static void Register(GameObject go) { sObjects.Add(go); }

		internal static bool Loading { get { return sLoading > 0; } }

		internal static void ComponentAdded(Component c)
		{
			if (sLoading > 0 || c.gameObject.isPrefabAsset || Cloner.Cloning) return;
			if (c.gameObject.activeInHierarchy) Wake(c as MonoBehaviour);
		}

		/// <summary>Awake (once), then OnEnable when enabled, then Start queued.</summary>
		internal static void Wake(MonoBehaviour mb)
		{
			if (mb == null || !Object.Alive(mb) || mb.gameObject.isPrefabAsset) return;
			if (!mb.mAwoken)
			{
				mb.mAwoken = true;
				Messages.Send(mb, "Awake");
				if (!Object.Alive(mb) || !mb.gameObject.activeInHierarchy) return;
			}
			if (mb.enabled && !mb.mOnEnabled)
			{
				mb.mOnEnabled = true;
				Messages.Send(mb, "OnEnable");
				if (!mb.mStarted && !mb.mStartQueued) { mb.mStartQueued = true; sStartQueue.Add(mb); }
			}
		}

		internal static void Disable(MonoBehaviour mb)
		{
			if (mb == null || !mb.mOnEnabled) return;
			mb.mOnEnabled = false;
			Coroutines.StopAll(mb);
			Messages.Send(mb, "OnDisable");
		}

		internal static void EnabledChanged(MonoBehaviour mb)
		{
			if (!mb.mAwoken && !mb.gameObject.activeInHierarchy) return;
			if (sLoading > 0 || mb.gameObject.isPrefabAsset) return;
			if (mb.enabled) { if (mb.gameObject.activeInHierarchy) Wake(mb); }
			else if (mb.mOnEnabled) { mb.mOnEnabled = false; Messages.Send(mb, "OnDisable"); }
		}

		internal static void ActivationChanged(GameObject go, bool active)
		{
			if (sLoading > 0 || go.isPrefabAsset || Cloner.Cloning) return;
			var all = go.GetComponentsInChildren<MonoBehaviour>(true);
			foreach (MonoBehaviour mb in all)
			{
				if (!Object.Alive(mb)) continue;
				bool on = mb.gameObject.activeInHierarchy;
				if (active && on) Wake(mb);
				else if (!active && !on && mb.mOnEnabled) Disable(mb);
			}
		}

		internal static void QueueDestroy(Object obj)
		{
			if (obj.mDestroyQueued) return;
			obj.mDestroyQueued = true;
			sDestroyQueue.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.mDestroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.mTransform.mChildren.ToList()) DestroyNow(child.gameObject);
				bool wasActive = go.activeInHierarchy && !go.isPrefabAsset;
				foreach (Component c in go.mComponents.ToList())
					if (c is MonoBehaviour mb && wasActive) Disable(mb);
				foreach (Component c in go.mComponents.ToList())
				{
					if (c is MonoBehaviour mb && mb.mAwoken) Messages.Send(mb, "OnDestroy");
					c.mDestroyed = true;
					Coroutines.StopAll(c as MonoBehaviour);
				}
				if (go.mTransform.mParent != null) go.mTransform.mParent.mChildren.Remove(go.mTransform);
				go.mDestroyed = true;
				sObjects.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb)
				{
					if (mb.gameObject.activeInHierarchy) Disable(mb);
					if (mb.mAwoken) Messages.Send(mb, "OnDestroy");
					Coroutines.StopAll(mb);
				}
				c.mDestroyed = true;
				c.gameObject.mComponents.Remove(c);
			}
			else obj.mDestroyed = true;
		}

		static void FlushDestroyQueue()
		{
			while (sDestroyQueue.Count > 0)
			{
				var list = sDestroyQueue.ToList();
				sDestroyQueue.Clear();
				foreach (Object o in list) DestroyNow(o);
			}
		}

		internal static void After(float seconds, Action action, bool realtime = false)
		{
			sTimers.Add(new Timer { due = (realtime ? Time.realtimeSinceStartup : Time.time) + seconds, action = action, realtime = realtime });
		}

		/// <summary>Runs an action on the next frame, in real time (a zero timeScale does not hold it); an exception is logged.</summary>
		internal static void NextFrame(Action action)
		{
			After(FrameTime / 2f, () => { try { action(); } catch (Exception e) { Debug.LogException(e); } }, true);
		}

		internal static void Invoke(MonoBehaviour mb, string method, float time, float repeat)
		{
			sTimers.Add(new Timer { due = Time.time + time, repeat = repeat, owner = mb, method = method });
		}

		static void RunTimers()
		{
			foreach (Timer t in sTimers.ToList())
			{
				if ((t.realtime ? Time.realtimeSinceStartup : Time.time) + 1e-5f < t.due) continue;
				if ((object)t.owner != null)
				{
					if (!Object.Alive(t.owner)) { sTimers.Remove(t); continue; }
					if (t.repeat > 0f) t.due += t.repeat; else sTimers.Remove(t);
					if (t.owner.isActiveAndEnabled || t.repeat <= 0f) Messages.Send(t.owner, t.method);
				}
				else
				{
					sTimers.Remove(t);
					t.action();
				}
			}
		}

		static IEnumerable<MonoBehaviour> Live()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in sObjects.ToList())
			{
				if (go.mDestroyed || go.mIsAsset || !go.activeInHierarchy || go.isPrefabAsset) continue;
				foreach (Component c in go.mComponents)
					if (c is MonoBehaviour mb && mb.mEnabled && mb.mOnEnabled && !mb.mDestroyed) list.Add(mb);
			}
			return list;
		}

		static void Broadcast(string message, bool startedOnly = true)
		{
			foreach (MonoBehaviour mb in Live())
				if ((!startedOnly || mb.mStarted) && Object.Alive(mb) && mb.isActiveAndEnabled) Messages.Send(mb, message);
		}

		/// <summary>Sends a message with an argument to every active behaviour (OnApplicationFocus and the like).</summary>
		public static void SendToAll(string message, object arg)
		{
			foreach (MonoBehaviour mb in Live()) if (Object.Alive(mb)) Messages.Send(mb, message, arg);
		}

		static void RunStarts()
		{
			while (sStartQueue.Count > 0)
			{
				var list = sStartQueue.ToList();
				sStartQueue.Clear();
				foreach (MonoBehaviour mb in list)
				{
					mb.mStartQueued = false;
					if (mb.mStarted || !Object.Alive(mb)) continue;
					if (!mb.isActiveAndEnabled) continue;
					mb.mStarted = true;
					Messages.Send(mb, "Start");
				}
			}
		}

		/// <summary>Runs one frame of game time.</summary>
		public static void Frame()
		{
			Time.BeginFrame(FrameTime);
			Input.BeginFrame();
			sFixedAccumulator += FrameTime * Time.timeScale;
			while (sFixedAccumulator >= FixedStep)
			{
				sFixedAccumulator -= FixedStep;
				RunStarts();
				Time.BeginFixed(FixedStep);
				Broadcast("FixedUpdate");
				Coroutines.Step(Coroutines.Phase.FixedUpdate);
				Time.EndFixed();
			}
			RunStarts();
			Broadcast("Update");
			RunStarts();
			Coroutines.Step(Coroutines.Phase.Update);
			RunTimers();
			Animator.Tick();
			Broadcast("LateUpdate");
			Coroutines.Step(Coroutines.Phase.EndOfFrame);
			FlushDestroyQueue();
			if (sPendingScene != null)
			{
				string scene = sPendingScene;
				sPendingScene = null;
				LoadSceneNow(scene);
			}
		}

		/// <summary>Runs frames for the given seconds of game time.</summary>
		public static void Run(float seconds)
		{
			int frames = Mathf.Max(1, Mathf.RoundToInt(seconds / FrameTime));
			for (int i = 0; i < frames; i++) Frame();
		}

		/// <summary>
		/// Sends only OnApplicationQuit and then calls PlayerPrefs.Save; no object is disabled or
		/// destroyed, so OnDisable and OnDestroy do not follow, as they do when a Unity player
		/// quits.
		/// </summary>
		public static void Quit()
		{
			SendToAll("OnApplicationQuit", null);
			PlayerPrefs.Save();
		}
	}
}
