/*
 * Moves the booster tab's scroll content back to its local origin each time MITGameController
 * reports that the booster panel opened; the subscription lasts from Start until OnDestroy.
 */
using UnityEngine;

public class MITUIResetBoosterTabPosition : MonoBehaviour 
{
	public Transform 		scrollrect_content;

	void Start () 
	{
		MITGameController.OnBoosterPanelEvent += OnBoosterPanelChange;
	}

	void OnDestroy()
	{
		MITGameController.OnBoosterPanelEvent -= OnBoosterPanelChange;
	}

	void OnBoosterPanelChange( bool active )
	{
		if( active )
		{
			UpdateState();
		}
	}

	void UpdateState()
	{
		if( scrollrect_content != null )
			scrollrect_content.localPosition = Vector3.zero;
	}
}
