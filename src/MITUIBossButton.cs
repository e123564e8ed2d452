/*
 * Boss button for the top panel. It shows boss HP and a timer through the base class's progress
 * slots 0 and 1. After BeginCooldown, presses are ignored for ten seconds while a progress image
 * fills and a localized countdown updates. Update counts down with Time.deltaTime; at zero it
 * hides the cooldown view and dispatches the controller's cooldown event. ResetCooldown ends the
 * cooldown without dispatching that event.
 */
using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

public class MITUIBossButton : MITUIButton
{
	public Text 	timerText;
	public Text 	bossHPText;
	public GameObject cooldownObject;
	public Image cooldownProgress;
	public Text cooldownText;

	/// <summary>
	/// Time of cooldown in seconds
	/// </summary>
	private const float COOLDOWN_TIME = 10.0f;
	/// <summary>
	/// Positive only during a cooldown; OnButtonPressed ignores presses while it is above zero.
	/// </summary>
	private float mCooldownTimeLeft;

	public bool isWaitingCooldown{ get{ return mCooldownTimeLeft > 0.0f; } }

	public void SetHPprogress( float val )
	{
		SetProgress( 0, val );
	}

	public void SetHPText( string val )
	{
		bossHPText.text = val;
	}

	public void SetTimerProgress( float val )
	{
		SetProgress( 1, val );
	}
	
	public void SetTimerText( string val )
	{
		timerText.text = val;
	}
	
	/// <summary>
	/// true shows the timer and main background. false shows the additional background instead and
	/// re-enables the button.
	/// </summary>
	public void Activate( bool val )
	{
		timerText.gameObject.SetActive( val );
		additionalBackGround.gameObject.SetActive( !val );
		mainBackGround.gameObject.SetActive( val );

		if( !val )
			if( button != null )
				button.interactable = true;
	}


	public void OnButtonPressed()
	{
		if( mCooldownTimeLeft > 0.0f )
			return;
		
		MITGameController.instance.BossButtonReaction();
	}
	
	public void BeginCooldown()
	{
		mCooldownTimeLeft = COOLDOWN_TIME;
		
		if( cooldownObject != null )
			cooldownObject.SetActive( true );
		
		if( cooldownProgress != null )
			cooldownProgress.fillAmount = 0.0f;
		
		if( cooldownText != null )
			cooldownText.text = LocaleManager.GetString("TOP_PANEL_BTN_LEAVE_BOSS_COOLDOWN_TIME").Replace("%value%", mCooldownTimeLeft.ToString("F2"));
	}
	
	public void ResetCooldown()
	{
		mCooldownTimeLeft = 0.0f;
		
		if( cooldownObject != null )
			cooldownObject.SetActive( false );
	}
	
	private void Update()
	{
		if (mCooldownTimeLeft <= 0.0f)
			return;

        mCooldownTimeLeft -= Time.deltaTime;
		
		if( mCooldownTimeLeft > 0.0f )
		{
			if( cooldownProgress != null )
				cooldownProgress.fillAmount = (COOLDOWN_TIME - mCooldownTimeLeft) / COOLDOWN_TIME;
			
			if( cooldownText != null )
				cooldownText.text = LocaleManager.GetString("TOP_PANEL_BTN_LEAVE_BOSS_COOLDOWN_TIME").Replace("%value%", mCooldownTimeLeft.ToString("F2"));
		}
		else
		{
			if( cooldownObject != null )
				cooldownObject.SetActive( false );
			
			if( cooldownProgress != null )
				cooldownProgress.fillAmount = 1.0f;
			
			// Fires once per cooldown, only on natural expiry, because the next Update returns
			// early once the time is at or below zero.
			MITGameController.instance.DispatchBossButtonCooldownEvent();
		}
	}
    
}
