/*
 * Lets callers or animation events set the ScaleMove, ChangeLevNum and Climb parameters of an
 * Animator, and raises isReady when the ready event fires.
 */
using UnityEngine;

public class Lev_Transition : MonoBehaviour {

	public Animator animator;
	public bool isReady;

	public void ScaleMove()
	{
		animator.SetBool("ScaleMove", true);
	}

	public void ScaleStop()
	{
		animator.SetBool("ScaleMove", false);
	}

	public void ChangeLevNum()
	{
		animator.SetBool("ChangeLevNum", true);
	}

	public void ChangeLevBase()
	{
		animator.SetBool("ChangeLevNum", false);
	}

	public void ClimbOn()
	{
		animator.SetBool("Climb", true);
	}

	public void ClimbOff()
	{
		animator.SetBool("Climb", false);
	}

	/// <summary>
	/// isReady is only ever set to true in this class and is never cleared here.
	/// </summary>
	public void SetReadyAnimationEvent()
	{
		isReady = true;
	}

}
