/*
 * Holds the hit effect that PlayerEntity spawns on targets struck with this weapon.
 */
using UnityEngine;

public class WeaponEntity : MonoBehaviour
{
	public ParticleSystem hitParticle;
}
