/*
 * On entering its state, writes a random integer to an animator parameter so the state's
 * transitions can branch on it.
 */
using UnityEngine;

public class RandomTransitionSelector : StateMachineBehaviour
{
	public string parameter;
	public int minIndex;
	public int maxIndex;

	private const string DEFAULT_PARAMETER = "TransitionIndex";

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		base.OnStateEnter(animator, stateInfo, layerIndex);

		// Integer Random.Range excludes its upper bound, hence the +1. E.g. min 0 and max 2 yield
		// 0, 1 or 2.
		int index = Random.Range(minIndex, maxIndex+1);

		if(string.IsNullOrEmpty(parameter))
		{
			parameter = DEFAULT_PARAMETER;
		}

		animator.SetInteger(parameter, index);
	}
}
