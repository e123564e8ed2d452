/*
 * Reward popup with a sixty-second countdown. SetReward shows an amount with a gold or sphere
 * icon; the MoneyMobReward overload also stores the reward. Show starts the timer and activates
 * the window. Update then counts down each frame and refreshes the "(N)" text until expiry calls
 * Hide. Hide stops the countdown, clears the timer text, plays the close animation and tells MITUI
 * the ad was rejected.
 */
using UnityEngine;
using UnityEngine.UI;

using CyroNor.Utils;


public class MoneyMobWindow : MonoBehaviour
{
	private const float SHOW_TIMEOUT = 60.0f;

	public Text 		textReward;
	public GameObject   iconMoney;
	public GameObject   iconSphere;
	public Animator animator;
	public GameObject animatorObject;

	public Text		    textTimer;



	public MoneyMobReward reward{ get; private set; }

	/// <summary>
	/// The string overload only updates the display and leaves the stored reward unchanged.
	/// </summary>
	public void SetReward( string value, bool sphere )
	{
		if( textReward != null )
			textReward.text = value;

		if( iconMoney != null )
			iconMoney.SetActive(!sphere);

		
		if( iconSphere != null )
			iconSphere.SetActive(sphere);
	}

	
	public void SetReward( MoneyMobReward reward )
	{
		this.reward = reward;
		if( textReward != null )
			textReward.text = reward.value.ToRoundedString();
		
		if( iconMoney != null )
			iconMoney.SetActive(!reward.sphere);
		
		if( iconSphere != null )
			iconSphere.SetActive(reward.sphere);
	}

	public void UpdateTimerText()
	{
			// The "##" format drops leading zeros: 59.6 prints as 60, and any value under 0.5
			// prints as empty parentheses.
			textTimer.text = "("+ mTimeout.ToString("##") + ")";
	}

	float	mTimeout;
	/// <summary>
	/// True from Show until Hide; Update counts down only while it is set.
	/// </summary>
	bool	mShown;

	void Update()
	{
		if( !mShown )
			return;

		mTimeout -= Time.deltaTime;
		if( mTimeout > 0 )
		{
			UpdateTimerText();
			return;
		}
		Hide();
	}


	public void Hide()
	{
		mShown = false;

		textTimer.text = "";

		if( animator != null )
			animator.Play("main_panel_close");

		// Rejection is reported on every Hide call, whether it comes from the timeout or from
		// elsewhere.
		MITUI.instance.RejectAd();
	}

	public void Show()
	{
		mShown = true;
		mTimeout = SHOW_TIMEOUT;

		UpdateTimerText();
		gameObject.SetActive(true);
		
		animatorObject.gameObject.SetActive(true);
	}
}
