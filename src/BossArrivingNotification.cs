/*
 * On each enable, sets the warning text from the locale, choosing the super-boss key when the
 * current stage has isSuperBoss set.
 */
using UnityEngine;
using CyroNor.Utils;

public class BossArrivingNotification : MonoBehaviour
{
	public UnityEngine.UI.Text textfield;

	void OnEnable()
	{
		if(textfield != null)
		{
			textfield.text = LocaleManager.GetString(MITGameController.CurrentStage.isSuperBoss ? "SUPER_BOSS_ARRIVING" : "BOSS_ARRIVING");
		}
	}
}
