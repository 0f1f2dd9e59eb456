/*
 * Animator state that calls StartUnActive on entry, then calls UpdateUnActive each frame, but only
 * while the FallGround's state field reads UNACTIVE.
 */
using UnityEngine;

public class FallGroundUnActiveState : StateMachineBehaviour {

	private FallGround fallGround;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		fallGround = animator.GetComponent<FallGround>();
		fallGround.StartUnActive();
	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(fallGround.state==FallGroundState.UNACTIVE)
			fallGround.UpdateUnActive();
	}
}
