/*
 * Base for list items; Setup fills an item from its index into the shared data list.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public abstract class PooledScrollRectElement<T> : MonoBehaviour
{
	public abstract void Setup(int placement, List<T> allData);
}
