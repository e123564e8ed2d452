using UnityEngine;
using System;
using UnityEngine.UI;

public class StatsWindow : MonoBehaviour
{
	public Text txtTapsCount;
	public Text txtTotalPlayTime;
	public Text txtUpgradesCount;
	public Text txtPassedLevels;
	public Text txtIdleTime;

	void Start()
	{
		UpdateValues();
	}

	void OnEnable()
	{
		OptionsWindow.ignoreBackButton = true;
		MITUI.LockPopups();
		UpdateValues();
	}
	
	void OnDisable()
	{
		OptionsWindow.ignoreBackButton = false;
		MITUI.UnlockPopups();
	}
	
	void UpdateValues()
	{
		// Calculate gameplay stats
		txtTapsCount.text = PlayerPrefs.GetInt("com.cyronor.tapodyssey.TapsCount", 0).ToString();
		
		long total_ticks = Int64.Parse(PlayerPrefs.GetString("com.cyronor.tapodyssey.TotalActiveTime", "0"));
		long session_ticks = MITGameController.instance.GetSessionTicks();
		total_ticks += session_ticks;
		
		txtTotalPlayTime.text = TimeToString(Mathf.RoundToInt((float)(total_ticks / 10000000.0)));
		
		try
		{
			txtUpgradesCount.text = CalculateUpgradesCount().ToString();
		}
		catch (System.Exception)
		{
			txtUpgradesCount.text = "-";
		}
		
		txtPassedLevels.text = (MITGameController.instance.curstage.num - 1).ToString();
		
		txtIdleTime.text = TimeToString(Mathf.RoundToInt(PlayerPrefs.GetFloat("com.cyronor.tapodyssey.TotalIdleTime", 0)));
	}
	
	public void OnHideAnimationFinished()
	{
		gameObject.SetActive(false);
	}
	
	string TimeToString(int passed_seconds)
	{
		int hours = passed_seconds / 3600;
		int minutes = (passed_seconds % 3600) / 60;
		int seconds = passed_seconds % 60;
		return string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
	}
	
	public static int CalculateUpgradesCount()
	{
		int count = 0;
		foreach (var booster_panel in MITUIBoosterPanelList.instance.boosters)
		{
			if (booster_panel.booster.gun != null && booster_panel.booster.gun.installed)
				count += booster_panel.booster.unitLevel;
		}
		return count;
	}
	
	public void OnTxtTapsCountClick()
	{
		CheatsPanel.CheckSequenceStep(CheatsPanel.SEQUENCE_TXT_STATS_CLICK);
	}

	public void CloseWindow()
	{
		gameObject.SetActive(false);
	}
	
	void Update()
	{
#if UNITY_ANDROID
		if (Input.GetKeyDown(KeyCode.Escape))
        {
			CloseWindow();
        }
#endif
    }
}
