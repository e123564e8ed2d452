// Stand-in for Unity's assets and Resources: prefabs registered by the start, text files under Assets/Resources, blank art.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> sAssets = new Dictionary<string, Object>(StringComparer.Ordinal);

		static string Root { get { return Path.Combine(AppContext.BaseDirectory, "Assets", "Resources"); } }

		static string Norm(string path) { return path.Replace('\\', '/').Trim('/'); }

		internal static void Clear() { sAssets.Clear(); }

		/// <summary>Registers a prefab (it becomes an asset: no messages, not seen by Find*) or another asset under its Resources path.</summary>
		public static void Register(string path, Object asset)
		{
			if (asset is GameObject go) go.mIsAsset = true;
			if (asset.mName == "") asset.mName = Path.GetFileName(Norm(path));
			sAssets[Norm(path)] = asset;
		}

		/// <summary>A new prefab root under its Resources path; objects parented to it are part of the prefab.</summary>
		public static GameObject NewPrefab(string path, bool rect = false)
		{
			var go = new GameObject(Path.GetFileName(Norm(path)), rect);
			Register(path, go);
			return go;
		}

		public static bool IsRegistered(string path) { return sAssets.ContainsKey(Norm(path)); }

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type)
		{
			path = Norm(path);
			if (sAssets.TryGetValue(path, out Object asset)) return Match(asset, type);
			if (type == typeof(TextAsset) || type == typeof(Object))
			{
				string file = Path.Combine(Root, path + ".txt");
				if (File.Exists(file)) return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
			}
			return null;
		}

		static Object Match(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		public static T[] LoadAll<T>(string path) where T : Object { return LoadAll(path, typeof(T)).Cast<T>().ToArray(); }

		/// <summary>Every asset of the type in the folder and its subfolders.</summary>
		public static Object[] LoadAll(string path, Type type)
		{
			string folder = Norm(path);
			var found = new List<Object>();
			foreach (var pair in sAssets.OrderBy(p => p.Key, StringComparer.Ordinal))
			{
				if (folder.Length > 0 && pair.Key != folder && !pair.Key.StartsWith(folder + "/")) continue;
				Object o = Match(pair.Value, type);
				if (o != null) found.Add(o);
			}
			string dir = Path.Combine(Root, folder);
			if ((type == typeof(TextAsset) || type == typeof(Object)) && Directory.Exists(dir))
				foreach (string file in Directory.GetFiles(dir, "*.txt", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
					found.Add(new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(file) });
			return found.ToArray();
		}

	}

	public class TextAsset : Object
	{
		readonly string mText;
		public TextAsset(string text) { mText = text; }
		public string text { get { return mText; } }
	}

	public class Texture : Object
	{
		internal int mWidth = 4, mHeight = 4;
		public int width { get { return mWidth; } set { mWidth = value; } }
		public int height { get { return mHeight; } set { mHeight = value; } }
	}

	/// <summary>A blank texture: keeps its size and the bytes it was given.</summary>
	public class Texture2D : Texture
	{
		internal byte[] mData = new byte[0];

		public Texture2D(int width, int height) { mWidth = width; mHeight = height; }

		public bool LoadImage(byte[] data) { mData = data ?? new byte[0]; return data != null && data.Length > 0; }
		public byte[] EncodeToPNG() { return mData.Length > 0 ? mData : new byte[] { 0x89, 0x50, 0x4E, 0x47 }; }
		public byte[] EncodeToJPG() { return mData.Length > 0 ? mData : new byte[] { 0xFF, 0xD8, 0xFF }; }
		public byte[] EncodeToJPG(int quality) { return EncodeToJPG(); }
	}

	/// <summary>A blank sprite over a texture.</summary>
	public class Sprite : Object
	{
		internal Texture2D mTexture;
		internal Rect mRect;

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { mTexture = texture, mRect = rect, name = texture != null ? texture.name : "" };
		}

		/// <summary>A blank placeholder sprite for the start.</summary>
		public static Sprite Blank(string name) { return new Sprite { mTexture = new Texture2D(4, 4), mRect = new Rect(0, 0, 4, 4), name = name }; }
	}

	/// <summary>Keeps its texture, colour and offsets.</summary>
	public class Material : Object
	{
		readonly Dictionary<string, Vector2> mOffsets = new Dictionary<string, Vector2>();
		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }

		public Material() { }
		public Material(Material source) { mainTexture = source.mainTexture; color = source.color; foreach (var p in source.mOffsets) mOffsets[p.Key] = p.Value; }

		public void SetTextureOffset(string propertyName, Vector2 offset) { mOffsets[propertyName] = offset; }
		public Vector2 GetTextureOffset(string propertyName) { return mOffsets.TryGetValue(propertyName, out Vector2 v) ? v : Vector2.zero; }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Color[] colors { get; set; } = new Color[0];
	}

	/// <summary>A blank clip: a name and a length.</summary>
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;

		public static AudioClip Blank(string name, float length = 1f) { return new AudioClip { name = name, length = length }; }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value;
		public Keyframe(float time, float value) { this.time = time; this.value = value; }
	}

	/// <summary>Piecewise linear curve through its keys.</summary>
	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve() { }

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

		public static AnimationCurve Linear(float t0, float v0, float t1, float v1) { return new AnimationCurve(new Keyframe(t0, v0), new Keyframe(t1, v1)); }

		public float Evaluate(float time)
		{
			if (keys == null || keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
				if (time <= keys[i].time)
				{
					float span = keys[i].time - keys[i - 1].time;
					return Mathf.LerpUnclamped(keys[i - 1].value, keys[i].value, span > 0f ? (time - keys[i - 1].time) / span : 1f);
				}
			return keys[keys.Length - 1].value;
		}
	}
}
