/*
 * Runs a trap on one timer, stateTime. Each Start method zeroes it, and each Update method adds
 * the frame time until that state's duration passes and ChangeState flips the state. ChangeState
 * only records trapState and fires the matching stateAnimator trigger; nothing in this class calls
 * the Start or Update methods. The three protected durations are never assigned here, so they stay
 * 0 unless a subclass sets them.
 */
using UnityEngine;

/// <summary>
/// A trap that switches between UNACTIVE and ACTIVE on timers. While active, once its animation
/// has had waitActiveAnimationTime, it traps whatever entity stands on its cell every frame.
/// </summary>
public class Trap : MonoBehaviour
{
	public Animator stateAnimator;
	public Animator animator;
	public Vector3 correctPos;
	public ModTile modTile;
	public TrapState trapState;

	protected DungeonManager dungeonManager;
	protected float waitActiveAnimationTime;
	protected float activeStateTime;
	protected float unActiveStateTime;
	protected float stateTime;

	private void OnEnable ()
	{
		dungeonManager = Singleton<DungeonManager>.Instance;
		OnEnableProcess ();
	}

	public virtual void OnEnableProcess ()
	{
	}

	public void Init (Vector3 correctPos)
	{
		this.correctPos = correctPos;
		stateTime = 0f;
		ChangeState (TrapState.UNACTIVE);
	}

	#region UnActive
	public void StartUnActive ()
	{
		stateTime = 0f;
		animator.SetBool ("IsActive", false);
		StartUnActiveProcess ();
	}

	public virtual void StartUnActiveProcess ()
	{
	}

	public void UpdateUnActive ()
	{
		stateTime += Time.deltaTime;
		if (stateTime >= unActiveStateTime)
			ChangeState (TrapState.ACTIVE);
	}
	#endregion

	#region Active
	public void StartActive ()
	{
		stateTime = 0f;
		animator.SetBool ("IsActive", true);
		StartActiveProcess ();
	}

	public virtual void StartActiveProcess ()
	{
	}

	public void UpdateActive ()
	{
		stateTime += Time.deltaTime;
		if (stateTime >= waitActiveAnimationTime) {
			// The tile grid is indexed row from z and column from x, with truncating casts. For
			// example, correctPos (3.9, 0, 2.0) reads row 2, column 3. An id of 0 means the cell
			// is empty.
			int entityId = dungeonManager.GetIdTiles ((int)correctPos.z, (int)correctPos.x);
			if (entityId != 0)
				dungeonManager.SendMessageToEntityId (entityId, "Trapping", this);
			UpdateActiveProcess ();
		}
		// This is tested apart from the trapping above, so on the frame the active time runs out,
		// the entity is still trapped first. If activeStateTime is below waitActiveAnimationTime,
		// nothing is ever trapped.
		if (stateTime >= activeStateTime)
			ChangeState (TrapState.UNACTIVE);
	}

	public virtual void UpdateActiveProcess ()
	{
	}
	#endregion

	private void ChangeState (TrapState aState)
	{
		trapState = aState;
		stateAnimator.SetTrigger (aState == TrapState.ACTIVE ? "Active" : "UnActive");
	}
}

public enum TrapState
{
	ACTIVE,
	UNACTIVE
}
