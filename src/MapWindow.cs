/*
 * Full-screen map that shows the player's aircraft at the Y position of the current stage. Show
 * instantiates the prefab. OnEnable hides the touch pad and UI panels, locks popups, turns off the
 * world and location cameras and nearly stops time; OnDisable reverses all of that and destroys
 * the window. Start waits for the layout to settle, then shows the matching body and places and
 * scrolls to the aircraft. CalculateYForLevel maps a level linearly between two marker transforms
 * and is shared with the social controller.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class MapWindow : MonoBehaviour
{
	public int minItemLevel = 1;
	public int maxItemLevel = 255;
	public int level = 10;
	
	public Camera contentCamera;
	public Transform aircraft;
	public System.Collections.Generic.List<GameObject> bodies;
	public Transform minItem;
	public Transform maxItem;
	public VerticalLayoutGroup layout;
	public Transform content;
	
	private ETCTouchPad mETCTouchPad;
	private float mTimeScale;
	private Location[] mLocations;
	
	private bool mUpdatingAircraftPosition;
	/// <summary>
	/// Set once Start has rebuilt the layout; the social controller waits on it before placing
	/// friend markers with CalculateYForLevel.
	/// </summary>
	internal bool mLayoutInitialized;
	
	public static void Show()
	{
		Object.Instantiate(Resources.Load("Prefabs/MapWindow"));
	}

	IEnumerator Start()
	{
		contentCamera.enabled = false;
		aircraft.gameObject.SetActive(false);
		
		// Waits a frame, forces a layout rebuild, then waits another, so the min and max markers
		// have their final positions before any Y is computed from them.
		yield return null;
		LayoutRebuilder.ForceRebuildLayoutImmediate(layout.rectTransform());
		yield return null;

		mLayoutInitialized = true;

		level = PlayerPrefs.GetInt("com.cyronor.tapodyssey.StageIndex", 1);
		for (int i = 0; i < bodies.Count; i++)
		{
			// Activates only the body whose index equals the player's current body level and hides
			// all the others.
			bodies[i].SetActive(i == MITPlayer.instance.curBodyLevel);
		}
		
		UpdateAircraftPosition(true);
	}
	
	void OnEnable()
	{
		if (mETCTouchPad == null)
		{
			mETCTouchPad = FindObjectOfType<ETCTouchPad>();
		}
		
		if (mETCTouchPad != null)
		{
			mETCTouchPad.gameObject.SetActive(false);
		}

		MITUI.instance.HideAndDisableUpgradePanel();
		MITUI.instance.HideTopPanel();
		
		MITUI.LockPopups();

		MITPlayer.instance.worldCamera.enabled = false;
		
		if (MITUI.instance.windowMoneyAd.gameObject.activeSelf)
			MITUI.instance.windowMoneyAd.gameObject.SetActive(false);
		
        if (mLocations == null)
		{
			mLocations = FindObjectsOfType<Location>();
		}
		
		if (mLocations != null)
		{
			for (int i = 0; i < mLocations.Length; i++)
			{
				Location location = mLocations[i];
				if (location != null && location.camera != null)
				{
					location.camera.enabled = false;
				}
			}
		}
        
        // The previous time scale is saved first and restored in OnDisable; time is slowed to a
        // near-zero value, not to zero.
        mTimeScale = Time.timeScale;
        Time.timeScale = 0.0001f;
	}
	
	void OnDisable()
	{
		if (mETCTouchPad != null)
		{
			mETCTouchPad.gameObject.SetActive(true);
			mETCTouchPad.visible = false;
		}
		
		MITUI.instance.RestoreUpgradePanel();
		MITUI.instance.ShowTopPanel();
		
		MITUI.UnlockPopups();

		MITPlayer.instance.worldCamera.enabled = true;
		
		if (mLocations != null)
		{
			for (int i = 0; i < mLocations.Length; i++)
			{
				Location location = mLocations[i];
				if (location != null && location.camera != null)
				{
					location.camera.enabled = true;
				}
			}
		}
		
		Time.timeScale = mTimeScale;
		
		// Disabling the window destroys it, so each Show creates a fresh instance.
		Destroy(gameObject);
	}

	[ContextMenu("UpdateAircraftPosition")]
	public void UpdateAircraftPosition()
	{
		UpdateAircraftPosition(false);
	}
	
	[ContextMenu("UpdateAircraftPositionAnsScroll")]
	public void UpdateAircraftPositionAnsScroll()
	{
		UpdateAircraftPosition(true);
	}
	
	public void UpdateAircraftPosition(bool scroll)
	{
		if (mUpdatingAircraftPosition)
			return;
			
		mUpdatingAircraftPosition = true;
		
		Vector3 position = aircraft.position;
		position.y = CalculateYForLevel(level);
		
		if (scroll)
		{
			// Above level 30 the content is first reset to local y 0 and then shifted down by the
			// world Y gap between the aircraft's target and level 30; at 30 or below it is only
			// reset to local y 0.
			if (level > 30)
			{
				Vector3 loc = content.localPosition;
				loc.y = 0f;
				content.localPosition = loc;
				
				loc = content.position;
				loc.y -= position.y - CalculateYForLevel(30);
				content.position = loc;
			}
			else 
			{
				Vector3 loc = content.localPosition;
				loc.y = 0f;
				content.localPosition = loc;
			}
		}
			
		aircraft.position = position;
		aircraft.gameObject.SetActive(true);
		
		contentCamera.enabled = true;
		
		mUpdatingAircraftPosition = false;
	}

	public float CalculateYForLevel(int level)
	{
		// Linear interpolation between the min and max markers; e.g. with the defaults 1 and 255,
		// level 128 gives the midpoint, since (128 - 1) / (255 - 1) = 0.5. Levels outside that
		// range extrapolate past the markers.
		return minItem.position.y + (maxItem.position.y - minItem.position.y) * (level - minItemLevel) / (maxItemLevel - minItemLevel);
	}
}
