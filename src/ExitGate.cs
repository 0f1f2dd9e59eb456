/*
 * Plays the gate's open or close animation and sound, and does nothing when the gate is already in
 * the requested state.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class ExitGate : MonoBehaviour
{
	public Animator animator;
	public bool isOpen;

	public void Open ()
	{
		if (!isOpen) {
			MasterAudio.PlaySound3DAtTransformAndForget ("GateOpen", transform);
			isOpen = true;
			animator.SetBool ("IsActive", true);
		}
	}

	public void Close ()
	{
		if (isOpen) {
			MasterAudio.PlaySound3DAtTransformAndForget ("GateClose", transform);
			isOpen = false;
			animator.SetBool ("IsActive", false);
		}
	}
}
