/*
 * Two-state switch that shows every stateOn object and hides every stateOff object, or the
 * reverse.
 */
using UnityEngine;

public class ToggleButton : MonoBehaviour {

    /// <summary>
    /// Changing mOn in the Inspector does not update the objects; only the isOn setter does.
    /// </summary>
    [SerializeField]
	private bool mOn;
	public GameObject[] stateOn;
	public GameObject[] stateOff;
	public bool isOn {
		get{ return mOn; }
		set {			
			mOn = value;
			if(stateOn!=null)
			{
				for(int i=0; i<stateOn.Length; i++)
				{
					stateOn[i].SetActive(value);
				}				
			}
			if(stateOff!=null)
			{
				for(int i=0; i<stateOff.Length; i++)
				{
					stateOff[i].SetActive(!value);
				}
			}
		}
	}
}
