/*
 * Passes calls, such as animation events, on to the Arrows and Circle bool parameters of an
 * Animator. When the hide animation ends, it deactivates the parent GameObject.
 */
using UnityEngine;

public class HideParent : MonoBehaviour {

	public Animator animator;

	void Start () {
		
	}

	public void ArrowsEnable()
	{
		animator.SetBool("Arrows",true);
	}

	public void ArrowsDisable()
	{
		animator.SetBool("Arrows",false);
	}

	public void CircleEnable()
	{
		animator.SetBool("Circle",true);
	}

	public void CircleDesable()
	{
		animator.SetBool("Circle",false);
	}

	public void OnHideAnimationFinished () {
		transform.parent.gameObject.SetActive(false);
	}



}
