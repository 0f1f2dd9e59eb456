using UnityEngine;

/// <summary>
/// Sits on a character model beside its Animator and receives the attack clip's events.
/// </summary>
public class Blocky : MonoBehaviour {

	public GameObject weaponGo;
	public ParticleSystem moveParticle;

	public void AttackHit () {
		Entity entity = GetComponentInParent<Entity> ();
		if (entity == null)
			return;
		entity.OnAttack ();
		entity.OnAttackFX (entity.targetId);
		Singleton<DungeonManager>.Instance.SendMessageToEntityId (entity.targetId, "TakeDamage", entity.targetPos);
	}

	public void AttackEnd () {
		Entity entity = GetComponentInParent<Entity> ();
		if (entity != null)
			entity.isAttack = false;
	}
}
