/*
 * Animator state whose only work is calling the entity's StartMove on entry.
 */
using UnityEngine;

public class BlockyMoveState : StateMachineBehaviour {

	private Entity entity;
	
	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		entity = animator.GetComponent<Entity>();
		entity.StartMove ();
	}
}
