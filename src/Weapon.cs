/*
 * Shows onGo when the weapon is on and offGo when it is off.
 */
using UnityEngine;

public class Weapon : MonoBehaviour
{
	public GameObject onGo;
	public GameObject offGo;

	public void SetWeaponOn()
	{
		onGo.SetActive(true);
		offGo.SetActive(false);
	}

	public void SetWeaponOff()
	{
		onGo.SetActive(false);
		offGo.SetActive(true);
	}
}
