/*
 * Animator state that calls StartIdle on entry and UpdateIdle every frame. On the first frame
 * moveDirection is nonzero it calls Rotate, and it does so only once per entry.
 */
using UnityEngine;

public class BlockyIdleState : StateMachineBehaviour {

	private Entity entity;
	private bool isChangeState;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		entity = animator.GetComponent<Entity>();
		isChangeState = false;
		entity.StartIdle ();
	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		entity.UpdateIdle ();

		if(entity.moveDirection != Vector3.zero && !isChangeState) {
			isChangeState = true;
			entity.Rotate ();
		}
	}
}
