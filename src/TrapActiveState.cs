/*
 * Animator state that calls the Trap's StartActive on entry, then calls UpdateActive each frame
 * only while its trapState reads ACTIVE.
 */
using UnityEngine;

public class TrapActiveState : StateMachineBehaviour {

	private Trap trap;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		trap = animator.GetComponent<Trap>();
		trap.StartActive();
	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(trap.trapState==TrapState.ACTIVE)
			trap.UpdateActive();
	}
}
