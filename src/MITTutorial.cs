/*
 * Runs a step-by-step in-game tutorial: MITTutorial holds an ordered list of TutorialStep entries,
 * shows each one as a Common, Swipe or Tap hint panel, and switches on or off the objects and
 * components that step lists. A step that cannot show yet is kept in waitingSteps and subscribes
 * to game-controller events (money, stage, boss, booster panel); their handlers call ShowHint
 * again with first set to false. HideHint marks the current step completed and chains to the steps
 * named by nexthintIndex and nextadditionalIndex, and it turns the tutorial off when no chain and
 * no waiting step is left. Progress is written to PlayerPrefs after each change, and Activate
 * reads it back through LoadTutorialState before choosing a step. EnemyParamsDict is a
 * serializable pair of parallel key and value lists, and WeaponUseButtonRelation pairs a button
 * with a weapon id.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

/// <summary>
/// Keys and values are parallel lists matched by index, so every operation must change both lists
/// at the same position; lookups are linear scans.
/// </summary>
[System.Serializable]
public class EnemyParamsDict
{
    public List<string> keys = new List<string>();
    public List<MITEnemyParams> values = new List<MITEnemyParams>();

    /// <summary>
    /// Each list is appended only if the item is not already in it; an error is logged when the two
    /// counts no longer match.
    /// </summary>
    public void Add(string _key, MITEnemyParams param)
    {
        if (!keys.Contains(_key))
            keys.Add(_key);
        if (!values.Contains(param))
            values.Add(param);

        if (values.Count != keys.Count)
            Debug.LogError("Add() values.Count != keys.Count, " + values.Count + " / " + keys.Count);
    }

    /// <summary>
    /// The loop stops at the first match, and keys.Remove also removes the first match, so both
    /// lists lose index i.
    /// </summary>
    public void RemoveByKey(string _key)
    {
        for (int i = 0; i < keys.Count; i++)
        {
            if (keys[i] == _key)
            {
                keys.Remove(_key);
                values.RemoveAt(i);
                return;
            }
        }
    }

    public bool ContainsKey(string _key)
    {
        return keys.Contains(_key);
    }

    public void Clear()
    {
        keys.Clear();
        values.Clear();
    }

    /// <summary>
    /// Read-only lookup by key that returns null when the key is absent.
    /// </summary>
    public MITEnemyParams this[string _key]
    {
        get
        {
            for (int i = 0; i < keys.Count; i++)
            {
                if (keys[i] == _key)
                    return values[i];
            }
            return null;
        }
    }
}

/// <summary>
/// Scene singleton set in Awake; the static ShowTapToGoOn and the TutorialStep event handlers reach
/// the tutorial through instance.
/// </summary>
public class MITTutorial : MonoBehaviour {

	public static MITTutorial instance;

	public List<TutorialStep> steps = new List<TutorialStep>();
	/// <summary>
	/// Steps held back until a condition is met; HideHint only deactivates the tutorial when this
	/// list is empty, and OnBoosterPanelChange retries its entries.
	/// </summary>
	public List<TutorialStep> waitingSteps = new List<TutorialStep>();

	public GameObject tapToGoOn;
	public GameObject tapToGoOnText;
	public GameObject tutorDeactivateButton;
	
	public MITUITutorWindow hintPanel;
	public MITUITutorWindow swipeHintPanel;
	public MITUITutorWindow tapHintPanel;

	/// <summary>
	/// The hint on screen, set by ShowHint only once a step is really displayed, and cleared by
	/// HideHint unless a chained step replaced it.
	/// </summary>
	public TutorialStep curStep;

	public GameObject blocker;

	public ExtendedToggle toggleWeaponsTab;

	[HideInInspector]
	public bool tutorIsActive;
	[HideInInspector]
	public bool messegeIsActive;
	[HideInInspector]
	public bool moveLock;
	
	/// <summary>
	/// Counts hints displayed, because it grows once per display and is not a position in steps;
	/// CheckForDone compares it with steps.Count.
	/// </summary>
	private int curStepIndex = 0;


	void Awake () {
		instance = this;
		if (blocker != null)
			blocker.SetActive(false);
	}

	/// <summary>
	/// The events live on MITGameController as statics, so handlers still attached would keep
	/// firing on this object and its steps after it is destroyed.
	/// </summary>
	void OnDestroy() {
		UnSubscribe();
		foreach (TutorialStep step in steps)
			step.UnSubscribe();
	}

	/// <summary>
	/// Runs only while inactive and when the game controller's tutorial flag is set; it sets
	/// tutorIsActive first, so a saved inactive flag makes LoadTutorialState's Deactivate call run
	/// fully.
	/// </summary>
	public void Activate() {
		if (!tutorIsActive && MITGameController.instance.tutorial) {
			tutorIsActive = true;
			LoadTutorialState();
			
			// Resumes the saved current step or else the first uncompleted one; only independent
			// or booster-panel-bound steps are shown right away, and the others wait for their own
			// trigger.
			TutorialStep tmp_tutorial_step = curStep != null ? curStep : GetNextStep();
			if (tmp_tutorial_step.independent || tmp_tutorial_step.waitForBoosterPanel || tmp_tutorial_step.waitForBoosterPanelClosed) {
				ShowHint(tmp_tutorial_step);
			}

			// The loop puts the objects of every unfinished step not yet shown back in their state
			// before the tutorial: objects it will turn off are on, and objects it will turn on are off.
			Subscribe();
			int i = 0;
			for (i = 0; i < steps.Count; i++) {
				TutorialStep step = steps[i];
				if (!step.completed && !step.shown) {
					for (int j = 0; j < step.deactivateObjects.Count; j++)
						if( step.deactivateObjects[j] != null )
							step.deactivateObjects[j].SetActive(true);
					
					for (int j = 0; j < step.activateObjects.Count; j++)
						if (step.activateObjects[j] != null)
							step.activateObjects[j].SetActive(false);

					for (int j = 0; j < step.deactivateComponents.Count; j++)
						if (step.deactivateComponents[j] != null)
							step.deactivateComponents[j].enabled = true;
					
					for (int j = 0; j < step.activateComponents.Count; j++)
						if (step.activateComponents[j] != null)
							step.activateComponents[j].enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// The text is shown only for Common hints; with val true it reads instance.curStep, so a
	/// current step must exist.
	/// </summary>
	public static void ShowTapToGoOn(bool val) {
		if (instance.tapToGoOn != null) {
			instance.tapToGoOn.SetActive(val);
			if (val) {
				instance.tapToGoOnText.SetActive( instance.curStep.type == TutorialStep.HintType.Common);
			}
		}
	}

	/// <summary>
	/// Does the reverse of Activate's reset loop: every unfinished step gets its final layout, so
	/// the game continues as if the tutorial had been played. Storing TutorialActive as 0 makes
	/// later loads call Deactivate again.
	/// </summary>
	public void Deactivate(bool hide = true) {
		if (tutorIsActive) {
			tutorIsActive = false;
			PlayerPrefs.SetInt ("com.cyronor.tapodyssey.TutorialActive", 0);
			PlayerPrefs.SetInt ("com.cyronor.tapodyssey.IdleModeEnabled", 1);
			MITGameController.instance.enemySpawner.EnableMoneyMobGeneration();
			
			messegeIsActive = false;
			// A Common hint still up gives back its slow motion and move lock, as HideHint does.
			if (moveLock) {
				Time.timeScale = 1f;
				moveLock = false;
			}
			int i = 0;
			for (i = 0; i < steps.Count; i ++ ) {
				TutorialStep step = steps[i];
				if (!step.completed) {
					for (int j = 0; j < step.deactivateObjects.Count; j++)
						if (step.deactivateObjects[j] != null)
							step.deactivateObjects[j].SetActive(false);
					
					for (int j = 0; j < step.activateObjects.Count; j++)
						if (step.activateObjects[j] != null)
							step.activateObjects[j].SetActive(true);
					
					for (int j = 0; j < step.deactivateComponents.Count; j++)
						if (step.deactivateComponents[j] != null)
							step.deactivateComponents[j].enabled = false;
					
					for (int j = 0; j < step.activateComponents.Count; j++)
						if (step.activateComponents[j] != null)
							step.activateComponents[j].enabled = true;

					if (step.hintPanel != null)
						step.hintPanel.gameObject.SetActive(false);

				}
			}
			// tutorIsActive is already false here, so HideHint's own Deactivate(false) call
			// returns at once instead of recursing.
			if(!hide) 
				HideHint(false);
			hintPanel.gameObject.SetActive(false);
			swipeHintPanel.gameObject.SetActive(false);
			MITGameController.LockUpgradePanel(false);
			UnSubscribe();
			
			MITGameController.instance.enemySpawner.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// With first true, it runs the one-time setup (delay, waiting registration, trigger
	/// subscriptions); with first false, it is a re-show from a trigger. A step that has already
	/// been shown is ignored.
	/// </summary>
	public void ShowHint(TutorialStep step, bool first = true, bool reset_delay = true) {
		if (tutorIsActive) {
			if (step.shown)
				return;
			// A trigger that fires before any first call still goes through the setup path.
			if (!step.firstShowCalled)
				first = true;

			if (first) {
				step.firstShowCalled = true;
				// HintDelay counts the delay down and calls back with first true; by then delay is
				// at or below 0, so this branch is skipped and the step carries on.
				if (step.delay > 0f) {
					StartCoroutine(HintDelay(step, true, true));
					return;
				} else if(step.waitForBoosterPanel && !MITGameController.instance.upgradePanelIsActive ||
				          step.waitForBoosterPanelClosed && MITGameController.instance.upgradePanelIsActive) {
					step.isWaiting = true;
					if(!waitingSteps.Contains(step))
						waitingSteps.Add(step);
				}
				else {
					step.isWaiting = step.checkForUpgradeAccess || step.waitForBossBattleFailed || step.waitForBossButtonCooldown || step.waitForStage > 0;
					if(step.isWaiting && !waitingSteps.Contains(step))
						waitingSteps.Add(step);
				}
				step.Subscribe();
			} else {
				// On a re-show, a step that had a delay waits again for its recorded length (for
				// example 2 seconds), then HintDelay calls back with reset_delay false so the step
				// goes on to display.
				if (reset_delay && step.defaultDelay > 0f) {
					step.delay = step.defaultDelay;
					StartCoroutine(HintDelay(step, first, false));
					return;
				} else if (step.checkForUpgradeAccess && MITGameController.instance.upgradePanelIsActive) {
					step.UnSubscribe();
					waitingSteps.Remove(step);
					if (!step.completed)
						Statistics.TrackEvent("Tutorial completed", "string id", step.hintText);
					step.completed = true;
					if (step.nexthintIndex > 0)
						ShowHint(steps[step.nexthintIndex]);
					SaveTutorialState();
					return;
				}
			}
			
			// Only a step ready to display may open the upgrade panel or start the spawner.
			if (!step.isWaiting) {
				if (step.showUpgradePanel) {
					MITGameController.instance.ShowUpgradePanel(true);
				}

				if (step.activateEnemySpawner) {
					MITGameController.instance.enemySpawner.gameObject.SetActive(true);
				}
			}

			// Index into MITUI's booster scroll rects; 0 scrolls the list to the bottom and 1
			// scrolls it to the top.
			if (step.toBottomUpgradeList > -1) {
				if(MITUI.instance.boosterScrollRects[step.toBottomUpgradeList] != null)
					MITUI.instance.boosterScrollRects[step.toBottomUpgradeList].verticalNormalizedPosition = 0f;
			} else if (step.toUpUpgradeList > -1) {
				if(MITUI.instance.boosterScrollRects[step.toUpUpgradeList] != null)
					MITUI.instance.boosterScrollRects[step.toUpUpgradeList].verticalNormalizedPosition = 1f;
			}

			// Panel content is set even when the step is then held back, so it is ready when the
			// step is shown.
			switch (step.type) {
			case TutorialStep.HintType.Common:
				if (step.hintPanel != null) {
					step.hintPanel.SetParams(step);
				} else {
					hintPanel.SetParams(step);
				}
				break;
			case TutorialStep.HintType.Swipe:
			{
				swipeHintPanel.SetParams(step);
			}
				break;
			case TutorialStep.HintType.Tap:
			{
				tapHintPanel.SetParams(step);
				}
				break;
			}

			// Example: waitForStage 3 while stage 2 is being played keeps the step waiting; it
			// returns before curStep is set, so a held step never becomes current.
			if (step.isWaiting || (step.waitForStage > 0 && step.waitForStage != MITGameController.CurrentStage.num) ) {
				if(!waitingSteps.Contains(step))
					waitingSteps.Add(step);
				
				if (step.type == TutorialStep.HintType.Tap || step.type == TutorialStep.HintType.Swipe)
					tapHintPanel.Show(false);
				return;
			}

			curStep = step;
			if (step.lifeTime > 0f)
				StartCoroutine(LifeTimeRoutine(step.lifeTime, step));

			// A Common hint slows time to a tenth and sets moveLock; HideHint and Deactivate
			// restore the scale to 1.
			switch (step.type) {
			case TutorialStep.HintType.Common:
				tapHintPanel.Show(false);
				swipeHintPanel.Show(false);
				if (step.hintPanel != null) {
					step.hintPanel.Show(true);
				} else {
					hintPanel.Show(true);
				}
				Time.timeScale = 0.1f;
				moveLock = true;
				step.shown = true;
				break;
			case TutorialStep.HintType.Swipe:
			{
				swipeHintPanel.Show(true);
				step.shown = true;
				}
				break;
			case TutorialStep.HintType.Tap:
			{
				tapHintPanel.Show(true);
				step.shown = true;
				}
				break;
			}

			// These are the changes Activate undoes and Deactivate applies for unfinished steps.
			for (int i = 0; i < step.deactivateObjects.Count; i++)
				if (step.deactivateObjects[i] != null)
					step.deactivateObjects[i].SetActive(false);
			
			for (int i = 0; i < step.activateObjects.Count; i++)
				if (step.activateObjects[i] != null)
					step.activateObjects[i].SetActive(true);
			
			for (int i = 0; i < step.deactivateComponents.Count; i++)
				if (step.deactivateComponents[i] != null)
					step.deactivateComponents[i].enabled = false;
			
			for (int i = 0; i < step.activateComponents.Count; i++)
				if (step.activateComponents[i] != null)
					step.activateComponents[i].enabled = true;

			if (step.activateBostersTab > -1) {
				MITUI.ChangeBoosterTab(step.activateBostersTab);
			}

			if (step.enableIdleMode) {
				PlayerPrefs.SetInt ("com.cyronor.tapodyssey.IdleModeEnabled", 1);
				MITGameController.instance.enemySpawner.EnableMoneyMobGeneration();
				Debug.LogError( "IDLE MODE ACTIVATED");
			}

			tutorDeactivateButton.SetActive(true);
			MITGameController.LockUpgradePanel(step.lockBoosterPanel);
			messegeIsActive = true;
			curStepIndex++;
			
			Statistics.TrackEvent("Tutorial shown", "string id", step.hintText);
			// Saved after each display so a restart resumes from this hint.
			SaveTutorialState();
		}
	}

	/// <summary>
	/// The step is marked completed and dropped from waiting even when the condition below fails
	/// and its panel stays up.
	/// </summary>
	public void HideHint(bool forcibly = false) {
		if (blocker != null)
			blocker.SetActive(false);

		if (curStep == null)
			return;

		if (!curStep.completed)
			Statistics.TrackEvent("Tutorial completed", "string id", curStep.hintText);
		curStep.completed = true;
		waitingSteps.Remove(curStep);

		for(int i = 0; i < curStep.deactivateObjectsOnHide.Count; i++) {
			if(curStep.deactivateObjectsOnHide[i] != null)
				curStep.deactivateObjectsOnHide[i].SetActive(false);
		}

		if (curStep.hideUpgradePanelOnDone) {
			Debug.Log( "+++ [Tutorial] curStep.hideUpgradePanelOnDone" );
			StartCoroutine(HideUpgradePanelOnDone());
		}

		// Kept because curStep becomes the next step or null inside the branch below, and the
		// branch's end and the final check still need the step that was hidden.
		var curStep_prev = curStep;

		// Panels close only when forced, or when a message is up and the step is neither waiting
		// nor still in its delay.
		if (forcibly || ((messegeIsActive || MITUITutorWindow.shown) && (!curStep.isWaiting && curStep.delay <= 0f)) ) {
		
			switch (curStep.type) {
			case TutorialStep.HintType.Common:
				if (curStep.hintPanel != null) {
					curStep.hintPanel.Show(false);
				} else {
					hintPanel.Show(false);
				}
				Time.timeScale = 1f;
				moveLock = false;
				break;
			case TutorialStep.HintType.Swipe:
				swipeHintPanel.Show(false);
				break;
			case TutorialStep.HintType.Tap:
				tapHintPanel.Show(false);
				break;
			}

			messegeIsActive = false;
			tutorDeactivateButton.SetActive(false);
			ShowTapToGoOn(false);

			// Only indices above 0 chain, so step 0 can never be a successor; ShowHint here may
			// replace curStep.
			if (curStep.nexthintIndex > 0) {
				if (curStep.checkForUpgradeAccess && toggleWeaponsTab != null) {
					toggleWeaponsTab.isOn = true;
				}
				ShowHint(steps[curStep.nexthintIndex]);
			}

			if (curStep_prev.nextadditionalIndex > 0) {//additional hint path
				ShowHint(steps[curStep_prev.nextadditionalIndex]);
			}

			curStep_prev.UnSubscribe();
			// Cleared only if the chained step did not become current, for example because it is
			// delayed or waiting.
			if (curStep == curStep_prev)
				curStep = null;
			SaveTutorialState();
		}

		// Evaluated even when the branch above was skipped; this ends the tutorial when the
		// finished step has no successor, nothing is waiting and no game state is being loaded.
		if (curStep_prev.nexthintIndex <= 0 && waitingSteps.Count == 0 && !MITGameController.instance.LoadingGameState)
			Deactivate(false);
	}

	/// <summary>
	/// Waits 0.1 scaled seconds, then frame by frame until the upgrade panel stops moving, before
	/// closing it.
	/// </summary>
	IEnumerator HideUpgradePanelOnDone() {
		Debug.Log( "+++ [Tutorial] HideUpgradePanelOnDone" );
		yield return new WaitForSeconds(0.1f);
		while (MITGameController.instance.upgradePanelIsMoving) {
			yield return new WaitForEndOfFrame();
		}

		Debug.Log( "+++ [Tutorial] HideUpgradePanelOnDone - call hide panel.... upgradePanelIsActive=" + MITGameController.instance.upgradePanelIsActive);

		MITGameController.instance.ShowUpgradePanel(false);
	}

	/// <summary>
	/// Dividing by timeScale turns game time back into real time; at scale 0.1 a 0.0016 s delta
	/// counts as 0.016 s, so a 5 s lifetime lasts about 5 real seconds under a Common hint.
	/// </summary>
	IEnumerator LifeTimeRoutine(float t, TutorialStep step) {
	
		while(t > 0f) {
			if(Time.timeScale > 0f)
				t -= Time.deltaTime/Time.timeScale;
			else t -= Time.deltaTime;
		
			yield return new WaitForEndOfFrame();
		}
		// A hint dismissed before its lifetime ran out (by its tap, swipe or the panel) leaves the hint
		// now up to its own end.
		if (curStep == step)
			HideHint(false);
	}

	/// <summary>
	/// Stops the tutorial once the display count reaches the number of steps; unlike Deactivate, it
	/// leaves the step objects and the saved flags unchanged.
	/// </summary>
	public void CheckForDone() {
		if (curStepIndex >= steps.Count) {
			tutorIsActive = false;
			UnSubscribe();
		}
	}

	/// <summary>
	/// The starting delay is copied into defaultDelay before the countdown so a later re-show can
	/// restart it. The blocker covers the screen for Common hints while the countdown runs.
	/// </summary>
	IEnumerator HintDelay(TutorialStep step, bool first = true, bool reset_delay_after_finished = true) {
		step.defaultDelay = step.delay;
		while (step.delay > 0f) {
			if (blocker != null && step.type == TutorialStep.HintType.Common)
				blocker.SetActive(true);
			if(Time.timeScale > 0f)
				step.delay -= Time.deltaTime/Time.timeScale;
			else step.delay -= Time.deltaTime;

			yield return null;
		}

		if (blocker != null)
			blocker.SetActive(false);

		ShowHint(step, first, reset_delay_after_finished);
	}

	/// <summary>
	/// Falls back to steps[0] when every step is completed, so steps must not be empty.
	/// </summary>
	TutorialStep GetNextStep() {
		for (int i = 0; i < steps.Count; i++) {
			if (!steps[i].completed)
				return steps[i];
		}
		return steps[0];
	}

	/// <summary>
	/// Fired by the game controller when the booster panel opens or closes.
	/// </summary>
	void OnBoosterPanelChange(bool val) {
		for (int i = 0; i < waitingSteps.Count; i++) {
			TutorialStep step = waitingSteps[i];
			// A step with no panel or stage condition is finished by any panel change while it is
			// the hint up; the others are retried as re-shows.
			if (!step.waitForBoosterPanel && !step.waitForBoosterPanelClosed && step.waitForStage < 0) {
				if (step == curStep && step.shown)
					HideHint(false);
			} else {
				// isWaiting is cleared so the re-show path below can reach the display code.
				step.isWaiting = false;
				ShowHint(step, false);
			}
		}	
	}

	/// <summary>
	/// Any upgrade finishes the current hint, except while a saved game state is loading.
	/// </summary>
	void OnUpgrade(MITBoosterUnit gunsGroup) {
		if (!MITGameController.instance.LoadingGameState)
			HideHint(false);
	}

	/// <summary>
	/// Subscribe is called from Activate, which is guarded by tutorIsActive; this keeps the
	/// handlers from being added twice. Removing a handler that is not attached does nothing.
	/// </summary>
	void Subscribe() {
		MITGameController.OnBoosterPanelEvent += OnBoosterPanelChange;
		MITGameController.UprgadeEvent += OnUpgrade;
	}

	void UnSubscribe() {
		MITGameController.OnBoosterPanelEvent -= OnBoosterPanelChange;
		MITGameController.UprgadeEvent -= OnUpgrade;
	}

	/// <summary>
	/// Step indices are joined with ';', so completed steps 0, 1 and 4 are stored as "0;1;4"; an
	/// empty string means none. The current step id is written only when curStep is set, so the
	/// earlier value is otherwise kept.
	/// </summary>
	void SaveTutorialState() {
		PlayerPrefs.SetInt ("com.cyronor.tapodyssey.TutorialActive", tutorIsActive ? 1 : 0);
		PlayerPrefs.SetInt ("com.cyronor.tapodyssey.TutorialCurrentStepIndex", curStepIndex);
		if (curStep != null)
			PlayerPrefs.SetInt ("com.cyronor.tapodyssey.TutorialCurrentStepId", steps.IndexOf(curStep));
		
		string compl_str = "";
		for (int i = 0; i < steps.Count; i++) {
			if (steps [i].completed) {
				if (compl_str.Length > 0)
					compl_str += ";";
				compl_str += i.ToString();
			}
		}
		PlayerPrefs.SetString ("com.cyronor.tapodyssey.TutorialCompleted", compl_str);
		
		string waiting_str = "";
		foreach (TutorialStep step in waitingSteps) {
			if (waiting_str.Length > 0)
				waiting_str += ";";
			waiting_str += steps.IndexOf(step).ToString();
		}
		PlayerPrefs.SetString ("com.cyronor.tapodyssey.TutorialWaitingSteps", waiting_str);
	}
	
	public void LoadTutorialState() {
		// Defaults to 1, so a first run with no saved data counts as active.
		if (PlayerPrefs.GetInt ("com.cyronor.tapodyssey.TutorialActive", 1) == 1) {
			string compl_str;
			if (PlayerPrefs.HasKey ("com.cyronor.tapodyssey.TutorialCompleted")) {
				compl_str = PlayerPrefs.GetString ("com.cyronor.tapodyssey.TutorialCompleted");
				if (!string.IsNullOrEmpty (compl_str)) {
					string[] ids = compl_str.Split (';');
					try {
						foreach (string s in ids) {
							// On a bad entry the key is deleted, but steps already marked before
							// that entry stay completed.
							steps [int.Parse (s)].completed = true;
						}
					} catch {
						PlayerPrefs.DeleteKey ("com.cyronor.tapodyssey.TutorialCompleted");
					}
					// A completed first step means the spawner was already turned on in play.
					if (steps [0].completed)
						MITGameController.instance.enemySpawner.gameObject.SetActive (true);
				}
			}
			string waiting_str;
			if (PlayerPrefs.HasKey ("com.cyronor.tapodyssey.TutorialWaitingSteps")) {
				waiting_str = PlayerPrefs.GetString ("com.cyronor.tapodyssey.TutorialWaitingSteps");
				if (!string.IsNullOrEmpty (waiting_str)) {
					string[] ids = waiting_str.Split (';');
					try {
						foreach (string s in ids) {
							TutorialStep step = steps [int.Parse (s)];
							if (!step.completed) {
								if (!waitingSteps.Contains (step))
									waitingSteps.Add (step);
								// Restored waiting steps are marked as already started and
								// resubscribed, so their trigger goes through the re-show path.
								step.isWaiting = true;
								step.Subscribe ();
								step.firstShowCalled = true;
							}
						}
					} catch {
						PlayerPrefs.DeleteKey ("com.cyronor.tapodyssey.TutorialWaitingSteps");
					}
				}
			}
			curStepIndex = PlayerPrefs.GetInt ("com.cyronor.tapodyssey.TutorialCurrentStepIndex", 0);
			if (PlayerPrefs.HasKey ("com.cyronor.tapodyssey.TutorialCurrentStepId")) {
				TutorialStep step = steps [PlayerPrefs.GetInt ("com.cyronor.tapodyssey.TutorialCurrentStepId")];
				// The saved current step is restored only if unfinished; its delay is zeroed so it
				// does not wait a second time.
				curStep = step.completed ? null : step;
				step.delay = 0f;
			} else {
				curStep = null;
			}
			// Unfinished independent steps always start out waiting and subscribed to their
			// triggers.
			foreach (TutorialStep step in steps) {
				if (step.independent && !step.completed && !waitingSteps.Contains(step)) {
					waitingSteps.Add(step);
					step.isWaiting = true;
					step.Subscribe();
					step.firstShowCalled = true;
				}
			}
		} else {
			Deactivate ();
		}
	}
}



/// <summary>
/// Step settings from the inspector, plus per-run state (completed, isWaiting, shown,
/// firstShowCalled, delay); each step attaches its own trigger handlers to the game controller's
/// events.
/// </summary>
[System.Serializable]
public class TutorialStep {
	public enum HintType {Common, Tap, Swipe, Panel}
	public string hintText;
	public List<GameObject> activateObjects = new List<GameObject>();
	public List<GameObject> deactivateObjects = new List<GameObject>();
	public List<GameObject> deactivateObjectsOnHide = new List<GameObject>();
	public List<MonoBehaviour> deactivateComponents = new List<MonoBehaviour>();
	public List<MonoBehaviour> activateComponents = new List<MonoBehaviour>();
	public Transform targetPoint;
	public bool activateEnemySpawner;
	/// <summary>
	/// Indices into MITTutorial.steps; a value of 0 or below means no successor.
	/// </summary>
	public int nexthintIndex = -1;
	public int nextadditionalIndex = -1;
	public int toBottomUpgradeList = -1;
	public int toUpUpgradeList = -1;
	/// <summary>
	/// Seconds in real time before the hint hides itself; 0 means no limit.
	/// </summary>
	public float lifeTime;
	internal float defaultDelay;
	/// <summary>
	/// Counted down to 0 by HintDelay, while defaultDelay keeps the starting value.
	/// </summary>
	public float delay;
	public bool tapToGoOn;
	public bool showUpgradePanel;
	public bool hideUpgradePanelOnDone;
	public bool lockBoosterPanel;

	[Space]
	public bool waitForBoosterPanel;
	public bool waitForBoosterPanelClosed;

	public bool waitForBossBattleFailed;
	public bool waitForBossButtonCooldown;
	public HintType type;
	public int waitForStage = -1;//-1 - any stage

	[Header("Money condition")]
	public bool checkForUpgradeAccess;
	public MITUITutorWindow hintPanel;
	public bool completed = false;
	public bool isWaiting = false;
	public bool enableIdleMode = false;
	public bool independent = false;

	public int activateBostersTab = -1;

	internal bool shown;
	internal bool firstShowCalled;

	public int upgradeAccessID = -1;
	public int enhancementAccessID = -1;

	/// <summary>
	/// Weapon just before the target in sort order, looked up once and cached.
	/// </summary>
	MITBoosterUnit mPrevWeapon;
	/// <summary>
	/// A step for weapon id 0 or 1 shows as soon as the upgrade is affordable; higher ids also need
	/// the previous weapon installed. Example: id 5 with sortIndex 3 needs the weapon with
	/// sortIndex 2. Enhancement steps need enough sphere currency.
	/// </summary>
	void OnMoneyChange() {
		if ( upgradeAccessID > -1 && MITGameController.HaveMoney (MITPlayer.GetUpgradePrice (upgradeAccessID))) {
			if (upgradeAccessID > 1) {
				if (mPrevWeapon == null) {
					int sortIndex = 0;
					foreach (MITBoosterUnit unit in MITPlayer.instance.weapons) {
						if (unit.gun.id == upgradeAccessID) {
							sortIndex = unit.sortIndex;
							break;
						}
					}
					if (sortIndex > 1) {
						int prevSortIndex = sortIndex - 1;
						foreach (MITBoosterUnit unit in MITPlayer.instance.weapons) {
							if (unit.sortIndex == prevSortIndex) {
								mPrevWeapon = unit;
								break;
							}
						}
					}
				}

				if (mPrevWeapon != null && mPrevWeapon.gun.installed) {
					isWaiting = false;
					MITTutorial.instance.ShowHint(this, false);
				}
			} else {
				isWaiting = false;
				MITTutorial.instance.ShowHint(this, false);
			}
		}

		if (enhancementAccessID > -1) {
			Enhancement ehance;
			MITGameController.instance.mShopEnhancements.TryGetValue(enhancementAccessID, out ehance);
			if (ehance != null && MITGameController.HaveMoneySphere(ehance.price_sphere)) {
				isWaiting = false;
				MITTutorial.instance.ShowHint(this, false);
			}
		}
	}

	void OnStageChange(MITBattleStage stage) {
		if (waitForStage == stage.num) {
			isWaiting = false;
			MITTutorial.instance.ShowHint(this, false);
		}
	}

	/// <summary>
	/// When the step also waits for the boss button cooldown, it stays hidden until that cooldown
	/// ends.
	/// </summary>
	void OnBossBattleFailed() {
		if (waitForBossButtonCooldown && MITUI.instance.bossButton.isWaitingCooldown)
			return;
		isWaiting = false;
		MITTutorial.instance.ShowHint(this, false);
	}

	/// <summary>
	/// Forced display with reset_delay false so no delay restarts; the step is marked completed
	/// right after.
	/// </summary>
	void OnBossButtonCooldown() {
		isWaiting = false;
		firstShowCalled = true;
		MITTutorial.instance.ShowHint(this, false, false);
		completed = true;
	}

	/// <summary>
	/// Bound only for steps that wait for the booster panel to close.
	/// </summary>
	void OnBoosterPanelEvent(bool active) {
		if (waitForBoosterPanelClosed && !active) {
			isWaiting = false;
			MITTutorial.instance.ShowHint(this, false);
		}
	}

	/// <summary>
	/// Attaches only the triggers the step's flags ask for; UnSubscribe removes all of them because
	/// removing an unattached handler does nothing.
	/// </summary>
	public void Subscribe() {
		if (checkForUpgradeAccess) {
			MITGameController.MoneyChangeEvent += OnMoneyChange;
		}

		if (waitForStage > 0)
			MITGameController.ChangeStageEvent += OnStageChange;

		if (waitForBossBattleFailed)
			MITGameController.BossBattleFailedEvent += OnBossBattleFailed;

		if (waitForBossButtonCooldown)
			MITGameController.BossButtonCooldownEvent += OnBossButtonCooldown;

		if (waitForBoosterPanelClosed)
			MITGameController.OnBoosterPanelEvent += OnBoosterPanelEvent;
	}
	
	public void UnSubscribe() {
		MITGameController.MoneyChangeEvent -= OnMoneyChange;
		MITGameController.ChangeStageEvent -= OnStageChange;
		MITGameController.BossBattleFailedEvent -= OnBossBattleFailed;
		MITGameController.BossButtonCooldownEvent -= OnBossButtonCooldown;
		MITGameController.OnBoosterPanelEvent -= OnBoosterPanelEvent;
	}
}


/// <summary>
/// Serializable pairing of a UI button with a weapon id, edited in the inspector.
/// </summary>
[System.Serializable]
public class WeaponUseButtonRelation {
	public MITUIButton button;
	public int weapon_id;
}
