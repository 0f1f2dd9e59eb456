/*
 * Animator state that calls the Trap's StartUnActive on entry, then calls UpdateUnActive each
 * frame only while its trapState reads UNACTIVE.
 */
using UnityEngine;

public class TrapUnActiveState : StateMachineBehaviour {

	private Trap trap;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		trap = animator.GetComponent<Trap>();
		trap.StartUnActive();
	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(trap.trapState==TrapState.UNACTIVE)
			trap.UpdateUnActive();
	}
}
