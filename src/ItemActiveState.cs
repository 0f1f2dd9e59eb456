/*
 * Animator state that caches the Item on entry and runs its UpdateActive on every frame spent in
 * this state.
 */
using UnityEngine;

public class ItemActiveState : StateMachineBehaviour {

	private Item item;
	
	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		item = animator.GetComponent<Item>();
	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		item.UpdateActive();
	}

}
