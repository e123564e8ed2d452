/*
 * Performs a prestige restart through an intermediate scene. Reset stores the flag in a static
 * field and loads PrestigeScene; on Start with the flag set, the component clears saved run
 * progress, events and static config state, destroys the game controller and loads Game.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System;
using System.Linq;

public class PrestigeReset : MonoBehaviour
{
	private static bool mPerformRestart = false;

	public void CleanStaticFieldsInController()
	{
		MITGameController.PlayUpgradeAvailableAnimationEvent = null;
		MITGameController.PanelToggleNotifyObject = null;
		MITGameController.PlayUpgradePanelAnimationEvent = null;
		GameConfigReader.Ready = false;
		GameConfigReader.mConfig = null;
	}

	public static void Reset(bool restart)
	{
		mPerformRestart = restart;
		SceneManager.LoadScene("PrestigeScene", LoadSceneMode.Single);
	}

	void Start()
	{
		if (mPerformRestart)
		{
			PlayerPrefsParams.PrestigeRestartReset();
			MITGameController.ClearAllEvents();
			NotificationQueueItem.CleanQueueList();
			CleanStaticFieldsInController ();
			Destroy(MITGameController.instance.gameObject);
			SceneManager.LoadScene("Game");
		}
	}
}
