/*
 * Shows or hides the assigned object each time ToggleCheats is called.
 */
using UnityEngine;

public class CheatButton : MonoBehaviour {

    public GameObject obj;

	public void ToggleCheats () {
        obj.SetActive(!obj.activeSelf);
	}


}
