/*
 * Animator state that calls StartDead on entry and records the time, then calls DestroyEntity
 * once, after more than deadTime (3) seconds have passed. isChangeState stops the repeat calls
 * that later frames of OnStateUpdate would otherwise make.
 */
using UnityEngine;

public class BlockyDeadState : StateMachineBehaviour {
	
	private Entity entity;
	private float lastDeadTime = -1;
	private float deadTime = 3;
	private bool isChangeState;

	public override void OnStateEnter (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		entity = animator.GetComponent<Entity>();
		isChangeState = false;
		lastDeadTime = Time.time;
		entity.StartDead ();

	}

	public override void OnStateUpdate (Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if(Time.time > lastDeadTime  + deadTime && !isChangeState) {
			isChangeState = true;
			entity.DestroyEntity();
		}

	}
}
