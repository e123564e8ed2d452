using UnityEngine;
using UnityEngine.UI;
using CyroNor.Utils;

/// <summary>
/// Tutorial hint widget. SetParams shows a step's localized hint; for Panel hints, BGRect follows
/// the step's target point every frame. For tap-to-go-on steps, it counts a delay before asking
/// MITTutorial to show the continue prompt. Show toggles visibility and the static shown flag,
/// which OnDisable also clears.
/// </summary>
public class MITUITutorWindow : MITUIWidjet
{
	public Text 		hintText;
	public RectTransform BGRect;
	public Animator		an;

	public  static bool		shown { get; private set; }
	
	public MITClampedValue	tapToGoOnDelay = new MITClampedValue(2f);

	TutorialStep	step = new TutorialStep();


	public void SetParams( TutorialStep step )
	{
		hintText.text = LocaleManager.GetString( step.hintText );

		// Keeps the step object itself, not a copy of its fields, so TapToGoOnWait's flag change
		// is made on that same object.
		this.step = step;
		
		if( step.type != TutorialStep.HintType.Panel )
			return;
		
		if( step.targetPoint != null )
			BGRect.position = step.targetPoint.position;
	}

	protected override void Update()
	{
		// Update does nothing while the tutorial has no current step.
		if( MITTutorial.instance.curStep == null )
			return;
		
		BGControl();
		TapToGoOnWait();
	}

	void TapToGoOnWait()
	{
		if(!step.tapToGoOn)
			return;
		
		// Dividing by timeScale turns scaled time back into real time, so a slowed game does not
		// stretch the delay.
		tapToGoOnDelay.current -= Time.deltaTime / Time.timeScale;
		if( tapToGoOnDelay.current <= 0.0f )
		{
			MITTutorial.ShowTapToGoOn(true);
			// Clearing the flag on the step makes the prompt request happen only once per step.
			step.tapToGoOn = false;
		}
	}
	
	void BGControl()
	{
		if(step.type != TutorialStep.HintType.Panel)
			return;

		if( step.targetPoint != null )
			BGRect.position = step.targetPoint.position;
	}


	public void Show(bool val)
	{
		shown = val;
		if(val )
		{
			// Restarts the tap-to-go-on delay each time the window is shown.
			tapToGoOnDelay.Refresh();
			
			gameObject.SetActive(true);
		}
		else
		{
			if( !gameObject.activeSelf )
				return;
			
			// With an animator, the object stays active so the close animation can play; without
			// one, it is deactivated at once.
			gameObject.SetActive( an != null );
		}

		if( an != null )
		{
			an.SetBool("play", val);
			if( !val )
				an.Play("main_panel_close");
		}

		if( BGRect != null )	BGRect.gameObject.SetActive( val );
	}
	
	void OnDisable()
	{
		shown = false;
	}

}
