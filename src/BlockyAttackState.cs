/*
 * Animator state that starts the entity's attack on entry, then, once the entity's isAttack flag
 * reads false, switches it a single time to Idle if usePathfinder is set, else to Move.
 */
using UnityEngine;

public class BlockyAttackState : StateMachineBehaviour {

	private Entity entity;
	private bool isChangeState;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		entity = animator.GetComponent<Entity>();
		isChangeState = false;
		entity.StartAttack ();
	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(!isChangeState && !entity.isAttack) {
			isChangeState = true;
			if(entity.usePathfinder) {
				entity.Idle ();
			} else {
				entity.Move ();
			}
		}
	}
}
