/*
 * Base class for actors that walk a tile grid, run as a motion state machine (idle, rotate, move,
 * attack, dead, fall). Each state change fires a trigger on stateAnimator, and the StartX and
 * UpdateX methods carry out each state's work. RotateProcess turns toward moveDirection and snaps
 * back onto correctPos. MoveProcess then checks the next tile and attacks, idles or walks there.
 * Occupancy lives in DungeonManager's per-tile mod type and id grids: an entity claims its tile on
 * Init and on each step, and releases it on moving off, death or fall.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class Entity : MonoBehaviour
{
	/// <summary>
	/// Shared by all entities; ids begin at 1 so that 0 in the id grid can mean an empty tile.
	/// </summary>
	protected static int autoIncrementId = 1;
	public int entityId;
	public int targetId;
	public int entityModTileType;
	public int targetModTileType;
	public int movedModTileType;
	public Vector3 beginMoveDirection = Vector3.zero;
	public Vector3 targetPos;
	public bool isAttack;
	public bool isDead;
	public bool isRevive;
	public bool hasWeapon;
	public bool hasKey;
	public Animator stateAnimator;
	public Animator animator;
	/// <summary>
	/// The grid tile the entity logically holds, always with whole-number coordinates; moveTf is
	/// the visual position that moves toward it.
	/// </summary>
	public Vector3 correctPos;
	public Vector3 moveDirection;
	public Vector3 lastMoveDirection;
	public Transform moveTf;
	public Transform rotateTf;
	public GameObject weaponGo;
	public MotionState motionState;
	protected DungeonManager dungeonManager;
	protected float moveSpeed = 3.5f;
	protected float rotateSpeed = 12f;

	public bool usePathfinder = true;
	public bool hasNextPath;
	public bool isStartFindPath;
	public ParticleSystem deadParticle;
	public ParticleSystem birthParticle;
	public ParticleSystem hitParticle;

	private void OnEnable ()
	{
		dungeonManager = Singleton<DungeonManager>.Instance;
		// A fresh id on every enable, so a reused object never keeps its earlier id.
		entityId = autoIncrementId++;
		dungeonManager.RegisterEntity (this);
		isDead = false;
		isRevive = false;
		isAttack = false;
		motionState = MotionState.IDLE;

		OnEnableProcess ();
	}

	public virtual void OnEnableProcess ()
	{
	}

	/// <summary>
	/// Takes the row first and then the column; correctPos stores them as (x, 0, z), and the tile
	/// is marked with this entity's type and id.
	/// </summary>
	public void Init (int z, int x)
	{
		correctPos = new Vector3 (x, 0, z);
		Instantiate (birthParticle, new Vector3 (correctPos.x, correctPos.y + 1f, correctPos.z), Quaternion.identity);
		dungeonManager.SetModTilesId (z, x, entityModTileType);
		dungeonManager.SetIdTiles (z, x, entityId);
		moveTf.transform.position = new Vector3 (x, 0, z);
		moveDirection = Vector3.zero;

		OnInitProcess ();
	}

	public virtual void OnInitProcess ()
	{
	}

	#region Idle Process
	public void Idle ()
	{
		if (isDead)
			return;
		
		ChangeMotionState (MotionState.IDLE);
	}

	public void StartIdle ()
	{
		moveDirection = Vector3.zero;
		animator.SetBool ("IsIdle", true);
		animator.SetBool ("IsWalk", false);

		OnStartIdleProcess ();
	}

	public virtual void OnStartIdleProcess ()
	{
	}

	public void UpdateIdle ()
	{
		OnUpdateIdleProcess ();
	}

	public virtual void OnUpdateIdleProcess ()
	{
	}
	#endregion

	#region Rotate Process
	public void Rotate ()
	{
		if (isDead)
			return;
		
		ChangeMotionState (MotionState.ROTATE);
	}

	public void StartRotate ()
	{
		// Snapshot of the direction this rotation serves; StartMove compares it with moveDirection
		// to notice new input.
		lastMoveDirection = moveDirection;
		StartCoroutine (RotateProcess (lastMoveDirection));
	}

	private IEnumerator RotateProcess (Vector3 direction)
	{
		bool isRotateComplete = false;
		bool isInCorrectPos = false;

		// Check Complete
		if (rotateTf.forward == direction || direction == Vector3.zero)
			isRotateComplete = true;
		// A zero direction counts as both turned and placed, so the loop is skipped and control
		// goes straight to the next-action check.
		if (moveTf.position == correctPos || direction == Vector3.zero)
			isInCorrectPos = true;

		if (!usePathfinder) {
			animator.SetBool ("IsIdle", false);
			animator.SetBool ("IsWalk", true);
		}

		// Process
		while ((!isRotateComplete || !isInCorrectPos) && (direction == moveDirection || direction != Vector3.zero)) {
			
			// Rotate
			if (!IsEqualVector3 (rotateTf.forward, direction)) {
				// Turns at most rotateSpeed radians per second, 12 by default, scaled by frame
				// time.
				Vector3 newDir = Vector3.RotateTowards (rotateTf.forward, direction, rotateSpeed * Time.deltaTime, 0.0f);
				rotateTf.rotation = Quaternion.LookRotation (newDir);
			} else
				isRotateComplete = true;

			// Correct Position
			if (!IsEqualVector3 (moveTf.position, correctPos)) {
				moveTf.position = Vector3.MoveTowards (moveTf.position, correctPos, moveSpeed * Time.deltaTime);
			} else
				isInCorrectPos = true;

			yield return null;
		}

		// Next Action
		if (isRotateComplete && isInCorrectPos && direction == moveDirection) {
			// Turning has finished and the same direction is still wanted, so the code looks one
			// tile ahead.
			Vector3 moveGoal = correctPos + direction;
			if (!dungeonManager.IsPassable ((int)moveGoal.z, (int)moveGoal.x, hasKey)) {
				// An attack needs a nonzero id on the tile and a mod type equal to
				// targetModTileType; without a weapon the entity idles instead.
				if (dungeonManager.GetIdTiles ((int)moveGoal.z, (int)moveGoal.x) != 0
				    && dungeonManager.GetModTilesId ((int)moveGoal.z, (int)moveGoal.x) == targetModTileType) {
					if (hasWeapon) {
						targetId = dungeonManager.GetIdTiles ((int)moveGoal.z, (int)moveGoal.x);
						targetPos = moveGoal;
						Attack ();
					} else
						Idle ();
				} else {
					Idle ();
				}
			} else {
				if (usePathfinder) {
					animator.SetBool ("IsIdle", false);
					animator.SetBool ("IsWalk", true);
				}
				Move ();
			}
		} else {
			// moveDirection changed during the turn, so rotation restarts toward the new
			// direction.
			Rotate ();
		}
	}
	#endregion

	#region Move Process
	public void Move ()
	{
		if (isDead)
			return;
		
		ChangeMotionState (MotionState.MOVE);
	}

	public void StartMove ()
	{
		// A direction that changed since the last rotation must be faced first, so movement is
		// routed back through Rotate.
		if (lastMoveDirection == moveDirection)
			StartCoroutine (MoveCoUpdate ());
		else
			Rotate ();
	}

	private IEnumerator MoveCoUpdate ()
	{
		// Steps tile by tile until the state leaves MOVE or the entity dies; each MoveProcess may
		// itself switch the state.
		while (motionState == MotionState.MOVE && !isDead)
			yield return StartCoroutine (MoveProcess (lastMoveDirection));

		// Clear Id and Mod Tile When Dead
		if (isDead) {
			// MoveProcess claims the goal tile before walking, so a death mid-step can leave marks
			// on both the start and goal tiles; each mark is cleared only if it still belongs to
			// this entity.
			if (dungeonManager.GetModTilesId ((int)correctPos.z, (int)correctPos.x) == entityModTileType)
				dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, dungeonManager.GetOriginalModTileId ((int)correctPos.z, (int)correctPos.x));
			if (dungeonManager.GetIdTiles ((int)correctPos.z, (int)correctPos.x) == entityId)
				dungeonManager.SetIdTiles ((int)correctPos.z, (int)correctPos.x, 0);

			Vector3 moveGoal = correctPos + lastMoveDirection;
			if (dungeonManager.GetModTilesId ((int)moveGoal.z, (int)moveGoal.x) == entityModTileType)
				dungeonManager.SetModTilesId ((int)moveGoal.z, (int)moveGoal.x, dungeonManager.GetOriginalModTileId ((int)moveGoal.z, (int)moveGoal.x));
			if (dungeonManager.GetIdTiles ((int)moveGoal.z, (int)moveGoal.x) == entityId)
				dungeonManager.SetIdTiles ((int)moveGoal.z, (int)moveGoal.x, 0);
		}
	}

	private IEnumerator MoveProcess (Vector3 direction)
	{
		Vector3 moveGoal = correctPos + direction;
		bool isMoveComplete = false;
	
		// if can't stand
		if (!dungeonManager.IsPassable ((int)moveGoal.z, (int)moveGoal.x, hasKey)) {
			if (dungeonManager.GetIdTiles ((int)moveGoal.z, (int)moveGoal.x) != 0
			    && dungeonManager.GetModTilesId ((int)moveGoal.z, (int)moveGoal.x) == targetModTileType) {
				if (hasWeapon) {
					targetId = dungeonManager.GetIdTiles ((int)moveGoal.z, (int)moveGoal.x);
					targetPos = moveGoal;
					Attack ();
				} else
					Idle ();
			} else {
				Idle ();
			}
			yield break;
		}

		// if can stand
		animator.SetBool ("IsIdle", false);
		animator.SetBool ("IsWalk", true);
		MasterAudio.PlaySound3DAtVector3AndForget ("FootStep", correctPos);

		Moving ();

		// Update TileId and ModTile
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, dungeonManager.GetOriginalModTileId ((int)correctPos.z, (int)correctPos.x));
		dungeonManager.SetIdTiles ((int)correctPos.z, (int)correctPos.x, 0);
		// Read before it is overwritten, so OnMoved later learns what lay underneath, such as a
		// fire grid or an empty tile.
		movedModTileType = dungeonManager.GetModTilesId ((int)moveGoal.z, (int)moveGoal.x);
		dungeonManager.SetModTilesId ((int)moveGoal.z, (int)moveGoal.x, entityModTileType);
		dungeonManager.SetIdTiles ((int)moveGoal.z, (int)moveGoal.x, entityId);

		// Process
		while (motionState == MotionState.MOVE && !isMoveComplete && (direction == moveDirection || direction != Vector3.zero)) {
			if (!IsEqualVector3 (moveTf.position, moveGoal))
				moveTf.position = Vector3.MoveTowards (moveTf.position, moveGoal, moveSpeed * Time.deltaTime);
			else
				isMoveComplete = true;
			
			yield return null;
		}

		// Acts only if nothing such as Dead, Fall or Attack replaced the MOVE state during the
		// walk.
		if (motionState == MotionState.MOVE) {
			// Next Action
			if (isMoveComplete) {
				Moved (movedModTileType);
				MoveTo (moveGoal);
			}
			// An unfinished walk or a new input direction hands control to Rotate; an unchanged
			// direction lets MoveCoUpdate start the next step.
			if (!isMoveComplete || direction != moveDirection) {
				Rotate ();
			}
		}

		// Works out the grid tile again from where moveTf actually stopped, since the walk may end
		// early.
		UpdateCorrectPosition ();

		// Get Next Path
		if (usePathfinder) {
			// Blocks until the subclass sets hasNextPath, which for an enemy can mean waiting on a
			// queued route request.
			hasNextPath = false;
			SetNextPath (moveGoal);
			while (!hasNextPath)
				yield return null;
			
			if (direction != moveDirection)
				Rotate ();
		}
	}

	public virtual void SetNextPath (Vector3 currentPathPos)
	{
	}
	#endregion

	#region Attack Process
	public void Attack ()
	{
		if (isDead)
			return;
		
		ChangeMotionState (MotionState.ATTACK);
	}

	public void StartAttack ()
	{
		isAttack = true;
		animator.SetBool ("IsIdle", true);
		animator.SetBool ("IsWalk", false);

		// Start Animation
		animator.SetTrigger ("Attack");
	}

	public void OnAttack ()
	{
		OnAttackProcess ();
	}

	public virtual void OnAttackProcess ()
	{
	}

	public void OnAttackFX (int targetId)
	{
		OnAttackProcessFX (targetId);
	}

	public virtual void OnAttackProcessFX (int targetId)
	{
	}
	#endregion

	#region Dead Process
	public void Dead (bool isRevive = false)
	{
		// Stored before the early return, so a second Dead call still updates the revive choice of
		// an entity that is already dying.
		this.isRevive = isRevive;
		if (isDead) return;
		isDead = true;
		lastMoveDirection = Vector3.zero;
		moveDirection = Vector3.zero;
		// Clear Id and Mod Tile
		if (dungeonManager.GetModTilesId ((int)correctPos.z, (int)correctPos.x) == entityModTileType)
			dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, dungeonManager.GetOriginalModTileId ((int)correctPos.z, (int)correctPos.x));
		if (dungeonManager.GetIdTiles ((int)correctPos.z, (int)correctPos.x) == entityId)
			dungeonManager.SetIdTiles ((int)correctPos.z, (int)correctPos.x, 0);
		ChangeMotionState (MotionState.DEAD);
	}

	public void StartDead ()
	{
		animator.SetBool ("IsDead", true);
	}

	public virtual void DestroyEntity ()
	{
	}

	public virtual void ReviveEntity ()
	{
	}
	#endregion

	#region Fall Process
	public void Fall ()
	{
		// A fall also marks the entity dead, so later Idle, Rotate, Move and Attack calls return
		// early; unlike Dead, it keeps the directions and leaves isRevive unchanged.
		if (isDead) return;
		isDead = true;
		// Clear Id and Mod Tile
		if (dungeonManager.GetModTilesId ((int)correctPos.z, (int)correctPos.x) == entityModTileType)
			dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, dungeonManager.GetOriginalModTileId ((int)correctPos.z, (int)correctPos.x));
		if (dungeonManager.GetIdTiles ((int)correctPos.z, (int)correctPos.x) == entityId)
			dungeonManager.SetIdTiles ((int)correctPos.z, (int)correctPos.x, 0);
		ChangeMotionState (MotionState.FALL);
	}

	public void StartFall ()
	{
		StartCoroutine (WaitToPlayFallSound ());
		animator.SetBool ("IsFall", true);
	}

	IEnumerator WaitToPlayFallSound ()
	{
		// The fall sound plays 0.2 seconds after the fall animation starts.
		yield return new WaitForSeconds (0.2f);
		MasterAudio.PlaySound3DAtVector3AndForget ("Fall", correctPos);
	}
	#endregion

	private void ChangeMotionState (MotionState aMotionState)
	{
		motionState = aMotionState;
		// This trigger is what advances stateAnimator, so every state change must go through this
		// method.
		stateAnimator.SetTrigger (GetStringTriggerFromMotionState (motionState));
	}

	private string GetStringTriggerFromMotionState (MotionState aMotionState)
	{
		string nameTrigger = string.Empty;

		switch (aMotionState) {
		case MotionState.IDLE:
			nameTrigger = "Idle";
			break;
		case MotionState.ROTATE:
			nameTrigger = "Rotate";
			break;
		case MotionState.MOVE:
			nameTrigger = "Move";
			break;
		case MotionState.ATTACK:
			nameTrigger = "Attack";
			break;
		case MotionState.DEAD:
			nameTrigger = "Dead";
			break;
		case MotionState.FALL:
			nameTrigger = "Fall";
			break;
		}

		return nameTrigger;
	}

	private bool IsEqualVector3 (Vector3 a, Vector3 b)
	{
		// Treats vectors less than 0.01 units apart (squared distance under 0.0001) as equal, to
		// absorb float error.
		return Vector3.SqrMagnitude (a - b) < 0.0001f;
	}

	private void UpdateCorrectPosition ()
	{
		correctPos = new Vector3 (RoundToIntWithTargetValue (moveTf.transform.position.x, 0.35f),
                                  RoundToIntWithTargetValue (moveTf.transform.position.y, 0.35f),
                                  RoundToIntWithTargetValue (moveTf.transform.position.z, 0.35f));
	}

	/// <summary>
	/// Rounds to the nearest integer with a bias toward the direction of travel. Moving positively,
	/// 2.4 rounds to 2 but is raised to 3 because 0.4 is at least 0.35. Moving negatively, 2.6
	/// rounds to 3 but drops to 2. The sign comes from the sum of lastMoveDirection's components,
	/// so a zero sum counts as negative.
	/// </summary>
	private int RoundToIntWithTargetValue (float value, float targetValue)
	{
		int returnValue = Mathf.RoundToInt (value);
		float moveValue = lastMoveDirection.x + lastMoveDirection.y + lastMoveDirection.z;

		if (moveValue > 0) {
			if (value - returnValue >= targetValue)
				returnValue = Mathf.CeilToInt (value);
		} else {
			if (returnValue - value >= targetValue)
				returnValue = Mathf.FloorToInt (value);
		}
		
		return returnValue;
	}

	#region Event Process (Call By Dungeon Manager)
	/// <summary>
	/// Each private wrapper forwards to its public virtual hook; the wrapper names match message
	/// strings that FallGround passes to SendMessageToEntityId, such as StepOnFallGround and Fall.
	/// </summary>
	private void Moving ()
	{
		OnMoving ();
	}

	public virtual void OnMoving ()
	{
	}

	private void Moved (int movedModTileId)
	{
		OnMoved (movedModTileId);
	}

	public virtual void OnMoved (int movedModTileId)
	{
	}

	private void MoveTo (Vector3 moveTo)
	{
		OnMoveTo (moveTo);
	}

	public virtual void OnMoveTo (Vector3 moveTo)
	{
	}

	private void TakeDamage (Vector3 damagePos)
	{
		OnTakeDamage (damagePos);
	}

	public virtual void OnTakeDamage (Vector3 damagePos)
	{
	}

	private void LootItem (Item item)
	{
		OnLootItem (item);
	}

	public virtual void OnLootItem (Item item)
	{
	}

	private void Trapping (Trap trap)
	{
		OnTrapped (trap);
	}

	public virtual void OnTrapped (Trap trap)
	{
	}

	private void StepOnFallGround (FallGround fallGround)
	{
		OnStepOnFallGround (fallGround);
	}

	public virtual void OnStepOnFallGround (FallGround fallGround)
	{
	}
	#endregion
}
