/*
 * Animator state that fetches the Entity and calls StartRotate once on entering.
 */
using UnityEngine;

public class BlockyRotateState : StateMachineBehaviour {

	private Entity entity;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		entity = animator.GetComponent<Entity>();
		entity.StartRotate ();
	}
}
