/*
 * Animator state that calls StartActive on entry, then calls UpdateActive each frame, but only
 * while the FallGround's state field reads ACTIVE.
 */
using UnityEngine;

public class FallGroundActiveState : StateMachineBehaviour {

	private FallGround fallGround;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		fallGround = animator.GetComponent<FallGround>();
		fallGround.StartActive();
	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(fallGround.state==FallGroundState.ACTIVE)
			fallGround.UpdateActive();
	}
}
