/*
 * Exposes one on and one off method for each of the Ring_1, Ring_2 and Ring_3 bool parameters on
 * an Animator, so events or buttons can switch each ring animation on its own.
 */
using UnityEngine;

public class SplashPlate : MonoBehaviour {

	public Animator animator;

	void Start () {
		
	}

	public void Ring_1_On()
	{
		animator.SetBool("Ring_1",true);
	}

	public void Ring_1_Off()
	{
		animator.SetBool("Ring_1",false);
	}

	public void Ring_2_On()
	{
		animator.SetBool("Ring_2",true);
	}

	public void Ring_2_Off()
	{
		animator.SetBool("Ring_2",false);
	}

	public void Ring_3_On()
	{
		animator.SetBool("Ring_3",true);
	}

	public void Ring_3_Off()
	{
		animator.SetBool("Ring_3",false);
	}


}
