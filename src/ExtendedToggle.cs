/*
 * Keeps two optional GameObjects in step with the on/off value of the Toggle on the same object,
 * and reports each user change to a PanelToggleNotify along with CurrentType. Awake caches the
 * Toggle and applies its starting value.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ExtendedToggle : MonoBehaviour {

	private Toggle mToggle;
	public GameObject stateOn;
	public GameObject stateOff;
	[HideInInspector]
	public PanelToggleNotify PanelToggleNotify;
	[HideInInspector]
	public BottomButtonType CurrentType;

	public bool isOn {
		get{ return mToggle.isOn; }
		set {
			// The listener is removed while isOn is written, so a set from code does not call
			// UpdateState and notify the panel. Re-adding it afterwards keeps exactly one
			// registration, and Awake's first set is what attaches it.
			mToggle.onValueChanged.RemoveListener(UpdateState);
			mToggle.isOn = value;
			mToggle.onValueChanged.AddListener(UpdateState);
			if(stateOn!=null)
			{
				stateOn.SetActive(value);
			}
			if(stateOff!=null)
			{
				stateOff.SetActive(!value);
			}
		}
	}

	void Awake()
	{
		mToggle = GetComponent<Toggle>();
		isOn = mToggle.isOn;
	}



	public void UpdateState(bool value)
	{
		isOn = value;
		if(PanelToggleNotify != null)
		{
			PanelToggleNotify.UpdateIsOnStatus(CurrentType);
		}
	

	}

}
