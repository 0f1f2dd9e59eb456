/*
 * A floor tile that collapses after an entity steps on it. While unactive it messages whichever
 * entity stands on it; once active it counts five seconds, then falls, turning the tile empty and
 * sending Fall to any occupant. State changes fire triggers on stateAnimator, and Init must run
 * first to set the position and timer.
 */
using UnityEngine;

public class FallGround : MonoBehaviour
{
	public Animator stateAnimator;
	public Animator animator;
	public Vector3 correctPos;
	public ModTile modTile;
	public FallGroundState state;

	protected float activeStateTime;
	protected float stateTime;
	protected DungeonManager dungeonManager;

	private void OnEnable ()
	{
		dungeonManager = Singleton<DungeonManager>.Instance;
	}

	public void Init (Vector3 correctPos)
	{
		stateTime = 0f;
		activeStateTime = 5f;
		this.correctPos = correctPos;
		state = FallGroundState.UNACTIVE;
	}

	public void StartUnActive ()
	{
	}

	public void UpdateUnActive ()
	{
		if (state == FallGroundState.UNACTIVE) {
			int entityId = dungeonManager.GetIdTiles ((int)correctPos.z, (int)correctPos.x);
			// Of EnemyEntity and PlayerEntity, only the player overrides the hook this reaches,
			// and it starts the countdown.
			if (entityId != 0)
				dungeonManager.SendMessageToEntityId (entityId, "StepOnFallGround", this);
		}
	}

	public void ActiveFallGround ()
	{
		ChangeState (FallGroundState.ACTIVE);
	}

	public void StartActive ()
	{
		animator.SetBool ("IsActive", true);
	}

	public void UpdateActive ()
	{
		stateTime += Time.deltaTime;

		// stateTime is reset only in Init, so the five seconds count from the first active update.
		if (stateTime >= activeStateTime && state == FallGroundState.ACTIVE)
			ChangeState (FallGroundState.FALL);
	}

	public void StartFall ()
	{
		animator.SetBool ("IsFall", true);
		dungeonManager.SetTileId ((int)correctPos.z, (int)correctPos.x, Tile.TILE_EMPTY);
		// An entity that later steps here records this empty mod type in MoveProcess and falls
		// through OnMoved.
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, ModTile.MODTILE_EMPTY);

		int entityId = dungeonManager.GetIdTiles ((int)correctPos.z, (int)correctPos.x);
						
		if (entityId != 0)
			dungeonManager.SendMessageToEntityId (entityId, "Fall", null);
	}

	private void ChangeState (FallGroundState aState)
	{
		state = aState;
		stateAnimator.SetTrigger (GetStringTriggerFromState (state));
	}

	private string GetStringTriggerFromState (FallGroundState aState)
	{
		string stateTrigger = string.Empty;

		switch (aState) {
		case FallGroundState.UNACTIVE:
			stateTrigger = "UnActive";
			break;
		case FallGroundState.ACTIVE:
			stateTrigger = "Active";
			break;
		case FallGroundState.FALL:
			stateTrigger = "Fall";
			break;
		}

		return stateTrigger;
	}
}
