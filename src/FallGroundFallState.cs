/*
 * Animator state that fetches the FallGround and calls its StartFall on entry.
 */
using UnityEngine;

public class FallGroundFallState : StateMachineBehaviour {

	private FallGround fallGround;
	
	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		fallGround = animator.GetComponent<FallGround>();
		fallGround.StartFall();
	}
}
