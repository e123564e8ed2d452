/*
 * Holds the one list of booster rows and decides which rows are visible, ordered by each booster's
 * sortIndex. Rows add themselves through their Subscribe, so Awake must publish the static
 * instance before any row initializes. When the booster panel opens, or an upgrade happens while
 * it is open, UpdateBoostersState re-sorts the list, toggles each row's visibility and updates two
 * achievement tasks.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

using System;
using System.Collections.Generic;

public class MITUIBoosterPanelList : MonoBehaviour 
{
	public List<MITUIBoosterPanel> boosters = new List<MITUIBoosterPanel>();

	static MITUIBoosterPanelList mInstance;

    public Transform scrollrect_content;


    ScrollRect mScrollRect;


	public static MITUIBoosterPanelList instance
	{
		get
		{
			return mInstance;
		}
	}


	void Awake()
	{
		// A second instance logs an error but still replaces the first as the static instance.
		if( mInstance != null )
			Debug.LogError("MITUIBoosterPanelList duplicate instance", this);

		mInstance = this;
	}

    void Start()
    {
        mScrollRect = GetComponent<ScrollRect>();


        MITGameController.OnBoosterPanelEvent += OnBoosterPanelChange;
        MITGameController.UprgadeEvent += OnUpgrade;
    }

    void OnDestroy()
    {
        MITGameController.OnBoosterPanelEvent -= OnBoosterPanelChange;
        MITGameController.UprgadeEvent -= OnUpgrade;
    }

	void OnBoosterPanelChange( bool active )
	{
		if( active )
		{
            // Passes the tutorial-shown flag as reset_position, so the scroll position is reset
            // only while the tutorial window is shown.
            UpdateBoostersState(MITUITutorWindow.shown);
		}
	}

	void OnUpgrade( MITBoosterUnit unit )
	{
		if( MITGameController.instance != null 
		&& 	MITGameController.instance.upgradePanelIsActive )
		    UpdateBoostersState(false);
	}

	/// <summary>
	/// Rows with an installed gun or of Primary type are always shown. Any other row is shown only
	/// when it comes directly after (sortIndex + 1) a Primary or installed row, so just the next
	/// buyable item appears. minLevel tracks the lowest installed gun level; any hidden-candidate
	/// row forces it to 0, which skips the UpgradeAllWeapons update. Example: installed levels 12
	/// and 7, with every other row Primary or installed, set the task to 7.
	/// </summary>
	public void UpdateBoostersState(bool reset_position = false)
	{
	    boosters.Sort( BoostersCompare );
        // 1000 is the starting minimum; any lower installed gun level replaces it.
        int minLevel = 1000;
        bool isAllSuperWeaponsInstalled = true;
	    MITUIBoosterPanel prev = null;
		foreach( MITUIBoosterPanel b in boosters )
		{
			if( b.booster.gun != null && b.booster.gun.installed )
			{
                b.gameObject.SetActive(true);
                if (b.booster.gun.Level < minLevel)
                {
                    minLevel = b.booster.gun.Level;
                }
            }
			else
			if(  b.booster.type == MITUpgradeType.Primary )
			{
                b.gameObject.SetActive(true);

			}else
			{
                b.gameObject.SetActive(prev != null && (prev.booster.type == MITUpgradeType.Primary || (prev.booster.gun != null && prev.booster.gun.installed)) && b.booster.sortIndex == prev.booster.sortIndex+1);
                minLevel = 0;
            }

		    prev = b;


            // Rows that are neither Primary nor Secondary count as super weapons. Any such row
            // without an installed gun clears the flag.
            if (isAllSuperWeaponsInstalled && b.booster.type != MITUpgradeType.Primary && b.booster.type != MITUpgradeType.Secondary)
            {
                if (b.booster.gun == null || !b.booster.gun.installed )
                {
                    isAllSuperWeaponsInstalled = false;
                }
            }
        }

        if (isAllSuperWeaponsInstalled)
        {
            AchievementsController.AddTaskValue(AchievementTaskType.BuyAllSuperWeapons, 1d, true);
        }

	    if (minLevel > 0)
	    {
	        AchievementsController.SetTaskValue(AchievementTaskType.UpgradeAllWeapons, minLevel, true);
	    }

		// In some cases (TutorialUI) we causing situation when scrollrect shows not bottom or mid part of scroll view, but some another and asumes that this object has size equal 0.
		// Scheduled resets will helps UI system to focus to correct place
		if(reset_position)
		{
			// The 0.1 s delay through Invoke gives the layout time to settle before ScrollToBottom
			// runs.
			Invoke("ScrollToBottom", 0.1f);
		}
    }

	int BoostersCompare( MITUIBoosterPanel a, MITUIBoosterPanel b )
	{
		// Gives an ascending order by sortIndex, which UpdateBoostersState relies on for its
		// previous-row check.
		return a.booster.sortIndex - b.booster.sortIndex;
	}

	void ScrollToBottom()
	{
		if( mScrollRect != null )
			mScrollRect.verticalNormalizedPosition = 0.0f;
	}

}
