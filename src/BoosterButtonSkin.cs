/*
 * Applies or reverts a typed skin by forwarding the call to each of its items in order.
 */
using UnityEngine;

public class BoosterButtonSkin : MonoBehaviour {

	public BoosterButtonSkinType type;
	
	public BoosterButtonSkinItem[] items;
	
	#region Public methods
	
	public void Apply()
	{
		foreach (var item in items)
			item.Apply();
	}
	
	public void Revert()
	{
		foreach (var item in items)
			item.Revert();
	}
	
	#endregion
}
