// Stand-in for UnityEngine.UI and UnityEngine.Events: graphics keep their values, selectables invoke their events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listeners added on a prefab stand for its persistent ones: Instantiate copies them onto the copy's objects.</summary>
	public abstract class UnityEventBase : ICloneableState
	{
		internal List<Delegate> mListeners = new List<Delegate>();

		public void RemoveAllListeners() { mListeners.Clear(); }

		protected void Add(Delegate d) { if (d != null) mListeners.Add(d); }

		protected void Remove(Delegate d) { int i = mListeners.FindLastIndex(x => x.Equals(d)); if (i >= 0) mListeners.RemoveAt(i); }

		protected void Call(params object[] args)
		{
			foreach (Delegate d in mListeners.ToList())
			{
				if (d.Target is Object o && !Object.Alive(o)) continue;
				try { d.DynamicInvoke(args); }
				catch (TargetInvocationException e) { Debug.LogException(e.InnerException); return; }
			}
		}

		object ICloneableState.CloneState(Dictionary<Object, Object> map)
		{
			var copy = (UnityEventBase)MemberwiseClone();
			copy.mListeners = mListeners.Select(d =>
				d.Target is Object o && map.TryGetValue(o, out Object m) ? Delegate.CreateDelegate(d.GetType(), m, d.Method) : d).ToList();
			return copy;
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		public void AddListener(UnityAction call) { Add(call); }
		public void Invoke() { Call(); }
	}

	[Serializable]
	public class UnityEvent<T0> : UnityEventBase
	{
		public void AddListener(UnityAction<T0> call) { Add(call); }
		public void RemoveListener(UnityAction<T0> call) { Remove(call); }
		public void Invoke(T0 arg0) { Call(arg0); }
	}
}

namespace UnityEngine
{
	public sealed class Canvas : Behaviour { }

	public sealed class CanvasGroup : Component
	{
		public float alpha = 1f;
	}

	public sealed class CanvasRenderer : Component
	{
		public float alpha = 1f;
		public void SetAlpha(float a) { alpha = a; }
	}
}

namespace UnityEngine.UI
{
	public abstract class Graphic : UIBehaviour
	{
		public Color color = Color.white;
		public bool raycastTarget = true;

		public CanvasRenderer canvasRenderer { get { return GetComponent<CanvasRenderer>() ?? gameObject.AddComponent<CanvasRenderer>(); } }

		/// <summary>
		/// Sets the alpha at once and ignores duration and ignoreTimeScale; Unity's Graphic fades
		/// the CanvasRenderer's alpha over the duration.
		/// </summary>
		public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale) { canvasRenderer.SetAlpha(alpha); }
	}

	public abstract class MaskableGraphic : Graphic { }

	public class UIBehaviour : MonoBehaviour { }

	/// <summary>Keeps its text; the console player's screen command prints it.</summary>
	public class Text : MaskableGraphic
	{
		[SerializeField] protected string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Image : MaskableGraphic
	{
		public Sprite sprite;
		public float fillAmount = 1f;
	}

	[Serializable]
	public struct ColorBlock
	{
		public Color normalColor, highlightedColor, pressedColor;

		public static ColorBlock defaultColorBlock
		{
			get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.gray }; }
		}
	}

	public class Selectable : UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		public Graphic targetGraphic;
		public ColorBlock colors = ColorBlock.defaultColorBlock;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

		public virtual bool IsInteractable() { return m_Interactable && enabled; }
	}

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick = new ButtonClickedEvent();

		/// <summary>A click as the player's finger makes it: only an interactable, active button reacts.</summary>
		public void Press()
		{
			if (IsInteractable() && isActiveAndEnabled) onClick.Invoke();
		}
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		[SerializeField] bool m_IsOn;
		public ToggleEvent onValueChanged = new ToggleEvent();
		public ToggleGroup group;

		public bool isOn
		{
			get { return m_IsOn; }
			set
			{
				if (m_IsOn == value) return;
				m_IsOn = value;
				if (group != null && value) foreach (Toggle t in group.mToggles.Where(t => t != this).ToList()) t.isOn = false;
				onValueChanged.Invoke(value);
			}
		}

		void OnEnable() { if (group != null && !group.mToggles.Contains(this)) group.mToggles.Add(this); }

		/// <summary>A click as the player's finger makes it.</summary>
		public void Press()
		{
			if (!IsInteractable() || !isActiveAndEnabled) return;
			if (isOn && group != null && !group.allowSwitchOff) return;
			isOn = !isOn;
		}
	}

	public class ToggleGroup : UIBehaviour
	{
		internal readonly List<Toggle> mToggles = new List<Toggle>();
		public bool allowSwitchOff;
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }

		[SerializeField] float m_Value;
		public float minValue;
		public float maxValue = 1f;
		public bool wholeNumbers;
		public SliderEvent onValueChanged = new SliderEvent();

		public float value
		{
			get { return m_Value; }
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
				if (wholeNumbers) v = Mathf.Round(v);
				if (v == m_Value) return;
				m_Value = v;
				onValueChanged.Invoke(v);
			}
		}

		/// <summary>A drag of the handle as the player's finger makes it: only an interactable, active slider moves.</summary>
		public void Slide(float v)
		{
			if (IsInteractable() && isActiveAndEnabled) value = v;
		}
	}

	public class ScrollRect : UIBehaviour
	{
		[Serializable] public class ScrollRectEvent : UnityEvent<Vector2> { }

		public RectTransform content;
		public ScrollRectEvent onValueChanged = new ScrollRectEvent();
		[SerializeField] Vector2 m_Normalized = new Vector2(0f, 1f);

		/// <summary>
		/// Reports every set at once, even of an unchanged value, and moves no content; Unity's
		/// ScrollRect positions the content and reports changes from its own update.
		/// </summary>
		public Vector2 normalizedPosition { get { return m_Normalized; } set { m_Normalized = value; onValueChanged.Invoke(value); } }
		public float verticalNormalizedPosition { get { return m_Normalized.y; } set { normalizedPosition = new Vector2(m_Normalized.x, value); } }
	}

	public abstract class LayoutGroup : UIBehaviour
	{
	}

	public class VerticalLayoutGroup : LayoutGroup { }

	public static class LayoutRebuilder
	{
		/// <summary>
		/// Does nothing here; Unity's LayoutRebuilder recalculates the layout of layoutRoot and its
		/// children at once.
		/// </summary>
		public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
	}
}
