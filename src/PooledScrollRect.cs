/*
 * Shows a long data list with at most poolSize element objects. Reinit creates elements up to the
 * smaller of poolSize and the data count. Each scroll turns the vertical position into the first
 * data index and hands the elements consecutive items.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Scroll list that keeps only poolSize elements and hands each the data item at its placement as
/// the list scrolls.
/// </summary>
public abstract class PooledScrollRect<TData, TElement> : MonoBehaviour where TElement : PooledScrollRectElement<TData>
{
	public ScrollRect scrollRect;
	public TElement elementPrefab;
	public int poolSize = 8;

	protected List<TData> _scrollListData = new List<TData>();

	private readonly List<TElement> mElements = new List<TElement>();

	void OnEnable()
	{
		scrollRect.onValueChanged.AddListener(OnScroll);
		Reinit();
	}

	void OnDisable()
	{
		scrollRect.onValueChanged.RemoveListener(OnScroll);
	}

	public void Reinit()
	{
		while (mElements.Count < Mathf.Min(poolSize, _scrollListData.Count))
		{
			mElements.Add(Instantiate(elementPrefab, scrollRect.content));
		}
		OnScroll(scrollRect.normalizedPosition);
	}

	private void OnScroll(Vector2 position)
	{
		int hidden = Mathf.Max(0, _scrollListData.Count - mElements.Count);
		// The top (y = 1) gives 0 and the bottom gives the last window. For example, with 20 items
		// and 8 elements hidden is 12, and y = 0.5 gives first = 6, so items 6 to 13 are shown.
		int first = Mathf.Clamp(Mathf.RoundToInt((1f - position.y) * hidden), 0, hidden);
		for (int i = 0; i < mElements.Count; i++)
		{
			bool used = first + i < _scrollListData.Count;
			mElements[i].gameObject.SetActive(used);
			if (used)
			{
				mElements[i].Setup(first + i, _scrollListData);
			}
		}
	}
}
