// Stand-in for Unity's Instantiate: copies a hierarchy with Unity's serialization rules and remaps internal references.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloner
	{
		static int sCloning;

		public static bool Cloning { get { return sCloning > 0; } }

		public static Object Clone(Object original, Transform parent, Vector3? position = null, Quaternion? rotation = null)
		{
			if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;

			var map = new Dictionary<Object, Object>();
			GameObject copy;
			sCloning++;
			try
			{
				copy = CopyHierarchy(srcRoot, map);
				copy.name = srcRoot.name + "(Clone)";
				foreach (var pair in map.ToList())
					if (pair.Key is Component src) CopyFields(src, (Component)pair.Value, map);
				if (parent != null)
				{
					copy.mTransform.mParent = parent;
					parent.mChildren.Add(copy.mTransform);
				}
				if (position.HasValue) copy.mTransform.position = position.Value;
				if (rotation.HasValue) copy.mTransform.rotation = rotation.Value;
			}
			finally { sCloning--; }

			if (copy.activeInHierarchy && !copy.isPrefabAsset && !Engine.Loading)
				foreach (MonoBehaviour mb in copy.GetComponentsInChildren<MonoBehaviour>(true))
					if (mb.gameObject.activeInHierarchy) Engine.Wake(mb);
			return map[original];
		}

		static GameObject CopyHierarchy(GameObject src, Dictionary<Object, Object> map)
		{
			var go = new GameObject(src.mName, src.mTransform is RectTransform);
			go.mActive = src.mActive;
			go.mLayer = src.mLayer;
			go.mTag = src.mTag;
			map[src] = go;
			map[src.mTransform] = go.mTransform;
			foreach (Component c in src.mComponents)
			{
				if (c is Transform || !Object.Alive(c)) continue;
				var nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.mGameObject = go;
				nc.mName = go.mName;
				go.mComponents.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.mTransform.mChildren)
			{
				GameObject cc = CopyHierarchy(child.gameObject, map);
				cc.mTransform.mParent = go.mTransform;
				go.mTransform.mChildren.Add(cc.mTransform);
			}
			return go;
		}

		static void CopyFields(Component src, Component dst, Dictionary<Object, Object> map)
		{
			if (src is Behaviour b) ((Behaviour)dst).mEnabled = b.mEnabled;
			for (Type t = src.GetType(); t != null && t != typeof(Object); t = t.BaseType)
			{
				if (IsEngineType(t)) CopyEngineFields(src, dst, t, map);
				else
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (IsSerialized(f)) f.SetValue(dst, CopyValue(f.GetValue(src), f.FieldType, map));
			}
		}

		static bool IsEngineType(Type t) { return t.Assembly == typeof(Object).Assembly; }

		/// <summary>As Unity's serializer does for a new component: null strings, lists, arrays and [Serializable] classes get empty values.</summary>
		internal static void InitSerialized(object target, int depth = 0)
		{
			if (depth > 7) return;
			for (Type t = target.GetType(); t != null && !IsEngineType(t) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!IsSerialized(f) || f.GetValue(target) != null || typeof(Object).IsAssignableFrom(f.FieldType)) continue;
					Type ft = f.FieldType;
					object v = ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0)
						: ft.IsClass && ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(ft, true) : null;
					if (v == null) continue;
					if (!ft.IsArray && ft != typeof(string) && !(v is IList)) InitSerialized(v, depth + 1);
					f.SetValue(target, v);
				}
		}

		/// <summary>The engine's own components keep all their state (all but the bookkeeping marked NonSerialized).</summary>
		static void CopyEngineFields(object src, object dst, Type t, Dictionary<Object, Object> map)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsNotSerialized || f.IsInitOnly) continue;
				object v = f.GetValue(src);
				if (v is Object o) v = Remap(o, map);
				else if (v is ICloneableState cs) v = cs.CloneState(map);
				else if (v is IList list && !(v is Array)) v = CopyValue(list, f.FieldType, map);
				f.SetValue(dst, v);
			}
		}

		static bool IsSerialized(FieldInfo f)
		{
			if (f.IsStatic || f.IsInitOnly || f.IsLiteral || f.IsNotSerialized) return false;
			if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) return false;
			return IsSerializableType(f.FieldType);
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
			if (t.IsGenericType) return false;
			return t.IsSerializable || IsEngineType(t) || (t.IsValueType && t.GetCustomAttribute<SerializableAttribute>() != null);
		}

		static Object Remap(Object o, Dictionary<Object, Object> map)
		{
			if (ReferenceEquals(o, null)) return null;
			return map.TryGetValue(o, out Object m) ? m : o;
		}

		internal static object CopyValue(object v, Type declared, Dictionary<Object, Object> map)
		{
			if (v == null) return null;
			Type t = v.GetType();
			if (v is Object o) return Remap(o, map);
			if (t.IsPrimitive || t.IsEnum || v is string) return v;
			if (v is ICloneableState cs) return cs.CloneState(map);
			if (v is Array arr)
			{
				Array na = Array.CreateInstance(t.GetElementType(), arr.Length);
				for (int i = 0; i < arr.Length; i++) na.SetValue(CopyValue(arr.GetValue(i), t.GetElementType(), map), i);
				return na;
			}
			if (v is IList list && t.IsGenericType)
			{
				var nl = (IList)Activator.CreateInstance(t);
				foreach (object e in list) nl.Add(CopyValue(e, t.GetGenericArguments()[0], map));
				return nl;
			}
			if (t.IsValueType && IsEngineType(t)) return v;
			if (!IsSerializableType(t)) return null;
			object copy = Activator.CreateInstance(t, true);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (IsEngineType(bt) ? (f.IsNotSerialized || f.IsInitOnly) : !IsSerialized(f)) continue;
					f.SetValue(copy, CopyValue(f.GetValue(v), f.FieldType, map));
				}
			return copy;
		}
	}

	/// <summary>Engine state that copies itself on Instantiate (events with their listeners, curves).</summary>
	internal interface ICloneableState
	{
		object CloneState(Dictionary<Object, Object> map);
	}
}
