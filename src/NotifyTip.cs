/*
 * Drives the Arrows and Circle bool parameters of a tip's Animator. When the hide animation ends,
 * it deactivates this object and, if one is set, a second object.
 */
using UnityEngine;

public class NotifyTip : MonoBehaviour {

	public Animator animator;
	public GameObject additionalObjectToHide;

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

	/// <summary>
	/// Deactivates itself first, then the optional extra object; leaving additionalObjectToHide
	/// null hides only this tip.
	/// </summary>
	public void OnHideAnimationFinished () {
		gameObject.SetActive(false);
		if (additionalObjectToHide != null)
        {
            additionalObjectToHide.SetActive(false);
        }        
    }



}
