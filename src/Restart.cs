/*
 * Restarts through the Restart scene: RestartGame stores the flag statically and loads that scene,
 * and on Start a set flag resets the notify panel and wipes saved state with ResetAll.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System;
using System.Linq;



public class Restart : MonoBehaviour
{
	private static bool mPerformReset = false;

    void Start()
    {
        if (mPerformReset)
        {
            ResetSavedState();
        }
    }

	public static void RestartGame(bool reset = false)
    {
		mPerformReset = reset;
        SceneManager.LoadScene("Restart", LoadSceneMode.Single);
    }

    private void ResetSavedState()
    {
		MITGameController.PanelToggleNotifyObject.ResetState ();
		PlayerPrefsParams.ResetAll();
    }

}
