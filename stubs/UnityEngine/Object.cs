// Stand-in for the Unity engine's object model: Object (fake null), GameObject, Component, Behaviour, MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		static int sNextId = 1;
		[NonSerialized] internal int mId = sNextId++;
		[NonSerialized] internal bool mDestroyed;
		[NonSerialized] internal bool mDestroyQueued;
		[NonSerialized] internal string mName = "";

		public virtual string name { get { return mName; } set { mName = value; } }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public override int GetHashCode() { return mId; }

		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && !Alive(this)); }

		internal static bool Alive(Object o) { return !ReferenceEquals(o, null) && !o.mDestroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aAlive = Alive(a), bAlive = Alive(b);
			if (!aAlive || !bAlive) return aAlive == bAlive;
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static implicit operator bool(Object o) { return Alive(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }

		public static void Destroy(Object obj, float t)
		{
			if (!Alive(obj)) return;
			if (t > 0f) Engine.After(t, () => Destroy(obj));
			else Engine.QueueDestroy(obj);
		}

		/// <summary>
		/// Marks the root of the given object's hierarchy as kept, even when the target is not
		/// itself a root; Unity keeps only root objects or components on them, and warns and does
		/// nothing for others.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.mKeepOnLoad = true;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null); }

		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent); }

		public static Object Instantiate(Object original) { return Cloner.Clone(original, null); }

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Clone(original, null, position, rotation); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType(typeof(T)).Cast<T>().ToArray(); }

		public static Object FindObjectOfType(Type type) { return FindObjectsOfType(type).FirstOrDefault(); }

		public static Object[] FindObjectsOfType(Type type)
		{
			var found = new List<Object>();
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.mComponents)
					if (type.IsInstanceOfType(c)) found.Add(c);
			}
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> mComponents = new List<Component>();
		[NonSerialized] internal bool mActive = true;
		[NonSerialized] internal bool mKeepOnLoad;
		[NonSerialized] internal bool mIsAsset;
		[NonSerialized] internal Transform mTransform;
		[NonSerialized] internal int mLayer;
		[NonSerialized] internal string mTag = "Untagged";

		public GameObject(string name) : this(name, false) { }

		public GameObject(string name, params Type[] components) : this(name, Array.IndexOf(components, typeof(RectTransform)) >= 0)
		{
			foreach (Type t in components) AddComponent(t);
		}

		internal GameObject(string name, bool rect)
		{
			mName = name;
			mTransform = rect ? new RectTransform() : new Transform();
			mTransform.mGameObject = this;
			mTransform.mName = name;
			mComponents.Add(mTransform);
			Engine.Register(this);
		}

		public override string name { get { return mName; } set { mName = value; foreach (Component c in mComponents) c.mName = value; } }

		public Transform transform { get { return mTransform; } }

		public GameObject gameObject { get { return this; } }

		/// <summary>
		/// Any int is stored here; Unity accepts only layers 0 to 31 and reports an error for other
		/// values.
		/// </summary>
		public int layer { get { return mLayer; } set { mLayer = value; } }

		public string tag { get { return mTag; } set { mTag = value; } }

		/// <summary>
		/// A tag that is not defined just gives false in this stub, while Unity reports an error
		/// for an undefined tag.
		/// </summary>
		public bool CompareTag(string t) { return mTag == t; }

		public bool activeSelf { get { return mActive; } }

		public bool activeInHierarchy
		{
			get { return mActive && (mTransform.mParent == null || mTransform.mParent.gameObject.activeInHierarchy); }
		}

		/// <summary>True when this object belongs to a registered prefab (it gets no messages).</summary>
		internal bool isPrefabAsset { get { return transform.root.gameObject.mIsAsset; } }

		public void SetActive(bool value)
		{
			if (mActive == value) return;
			bool was = activeInHierarchy;
			mActive = value;
			bool now = activeInHierarchy;
			if (was != now) Engine.ActivationChanged(this, now);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (typeof(Transform).IsAssignableFrom(type)) return mTransform;
			var c = (Component)Activator.CreateInstance(type, true);
			Cloner.InitSerialized(c);
			c.mGameObject = this;
			c.mName = mName;
			mComponents.Add(c);
			foreach (var req in type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>())
				foreach (Type r in new[] { req.m_Type0, req.m_Type1 })
					if (r != null && GetComponent(r) == null) AddComponent(r);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in mComponents) if (type.IsInstanceOfType(c) && Alive(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() { return mComponents.Where(c => c is T && Alive(c)).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(this, includeInactive, list);
			return list.ToArray();
		}

		/// <summary>The object itself is always searched; below it, inactive children only when asked.</summary>
		static void Collect<T>(GameObject go, bool includeInactive, List<T> list, bool root = true)
		{
			if (!includeInactive && !root && !go.activeSelf) return;
			foreach (Component c in go.mComponents) if (c is T t && Alive(c)) list.Add(t);
			foreach (Transform child in go.mTransform.mChildren.ToList()) Collect(child.gameObject, includeInactive, list, false);
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = mTransform; t != null; t = t.mParent)
			{
				if (!t.gameObject.activeInHierarchy) continue;
				T c = t.gameObject.GetComponent<T>();
				if (c != null) return c;
			}
			return default(T);
		}

		public void SendMessage(string methodName, SendMessageOptions options)
		{
			bool received = false;
			foreach (Component c in mComponents.ToList())
				if (c is MonoBehaviour mb && Alive(mb)) received |= Messages.Send(mb, methodName);
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public static GameObject Find(string name)
		{
			foreach (GameObject go in Engine.SceneObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (name.Contains("/") ? go.PathEndsWith(name) : go.mName == name) return go;
			}
			return null;
		}

		bool PathEndsWith(string path)
		{
			string[] parts = path.TrimStart('/').Split('/');
			Transform t = mTransform;
			for (int i = parts.Length - 1; i >= 0; i--, t = t.mParent)
				if (t == null || t.gameObject.mName != parts[i]) return false;
			return !path.StartsWith("/") || t == null;
		}
	}

	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public class Component : Object
	{
		[NonSerialized] internal GameObject mGameObject;

		public override string name { get { return mGameObject != null ? mGameObject.name : mName; } set { if (mGameObject != null) mGameObject.name = value; } }

		public GameObject gameObject { get { return mGameObject; } }

		public Transform transform { get { return mGameObject.mTransform; } }

		public T GetComponent<T>() { return mGameObject.GetComponent<T>(); }

		public T[] GetComponents<T>() { return mGameObject.GetComponents<T>(); }

		public T GetComponentInChildren<T>() { return mGameObject.GetComponentInChildren<T>(); }

		public T[] GetComponentsInChildren<T>() { return mGameObject.GetComponentsInChildren<T>(); }

		public T GetComponentInParent<T>() { return mGameObject.GetComponentInParent<T>(); }
	}

	public class Behaviour : Component
	{
		[NonSerialized] internal bool mEnabled = true;

		public bool enabled
		{
			get { return mEnabled; }
			set
			{
				if (mEnabled == value) return;
				mEnabled = value;
				if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
			}
		}

		public bool isActiveAndEnabled { get { return mEnabled && mGameObject != null && mGameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool mAwoken;
		[NonSerialized] internal bool mStarted;
		[NonSerialized] internal bool mStartQueued;
		[NonSerialized] internal bool mOnEnabled;

		public Coroutine StartCoroutine(IEnumerator routine) { return Coroutines.Start(this, routine); }

		public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, routine, null); }

		public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, null, routine); }

		public void StopAllCoroutines() { Coroutines.StopAll(this); }

		public void Invoke(string methodName, float time) { Engine.Invoke(this, methodName, time, -1f); }

	}
}
