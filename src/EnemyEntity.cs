/*
 * Drives a pathfinding enemy that asks the shared Pathfinder for a route to the player whenever it
 * starts idling or reaches a tile. It then feeds the direction to the next waypoint into Entity's
 * rotate and move coroutines. Paths use dungeon-local rows, so each position is shifted by the
 * current dungeon's start row before it is compared. isStartFindPath marks a pending request, and
 * hasNextPath releases Entity.MoveProcess, which waits on it after each step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class EnemyEntity : Entity
{
	private int currentDungeonStartRow;
	public List<Vector3> listPath = new List<Vector3> ();
	private int bottomZ;

	public override void OnEnableProcess ()
	{
		// Picked at random between 3 and 5.5 on each enable, so enemies walk at different speeds.
		moveSpeed = Random.Range (3f, 5.5f);
		moveDirection = Vector3.zero;
		entityModTileType = ModTile.MODTILE_ENEMY;
		targetModTileType = ModTile.MODTILE_PLAYER;
		hasWeapon = true;
		listPath = new List<Vector3> ();
		isStartFindPath = false;
		hasNextPath = false;
	}

	public override void OnInitProcess ()
	{
		currentDungeonStartRow = dungeonManager.GetCurrentDungeonStartRow ();
		bottomZ = (int)dungeonManager.GetCurrentDungeonBottomPoint ().y;
	}

	public override void OnStartIdleProcess ()
	{
		listPath.Clear ();
		FindPathToPlayer ();
	}

	public override void OnUpdateIdleProcess ()
	{
		// Retries only after a finished request left no route: an empty result sets hasNextPath,
		// while a pending request keeps isStartFindPath true.
		if (listPath.Count == 0 && hasNextPath && !isStartFindPath)
			FindPathToPlayer ();
	}

	public override void OnMoved (int movedModTileId)
	{
		if (movedModTileId == ModTile.MODTILE_TRAP_FIREGRID)
			Dead (true);
		else if (movedModTileId == ModTile.MODTILE_EMPTY)
			Fall ();
	}

	public override void OnTakeDamage (Vector3 damagePos)
	{
		MasterAudio.PlaySound3DAtVector3AndForget ("SwordHit", correctPos);
		// The revive flag makes DestroyEntity spawn a replacement enemy through ReviveEntity.
		Dead (true);
		Singleton<UserManager>.Instance.KillMonster (1);
	}

	public override void OnTrapped (Trap trap)
	{
		if (trap.modTile.id == ModTile.MODTILE_TRAP_PRICKER || trap.modTile.id == ModTile.MODTILE_TRAP_FIREGRID)
			Dead (true);
	}

	public override void DestroyEntity ()
	{
		Instantiate (deadParticle, new Vector3 (correctPos.x, correctPos.y + 1f, correctPos.z), Quaternion.identity);
		dungeonManager.DestroyEnemyEntity (this);

		if (isRevive)
			ReviveEntity ();
	}

	public override void ReviveEntity ()
	{
		dungeonManager.CreateEnemyEntity ();
	}

	private void FindPathToPlayer ()
	{
		isStartFindPath = true;
		Vector3 startPos = new Vector3 (correctPos.x, correctPos.y, correctPos.z - currentDungeonStartRow);
		Vector3 toPos = new Vector3 (dungeonManager.playerEntity.correctPos.x, dungeonManager.playerEntity.correctPos.y, dungeonManager.playerEntity.correctPos.z - currentDungeonStartRow);
		// If the player's local row lies outside bottomZ to mapHeight, the player's start point
		// becomes the target instead.
		if (toPos.z <= bottomZ || toPos.z >= dungeonManager.mapHeight)
			toPos = dungeonManager.GetPlayerEntityStartPoint ();
		FindPath (startPos, toPos);
		StartCoroutine (WaitForPathFinder ());
	}

	private IEnumerator WaitForPathFinder ()
	{
		while (isStartFindPath)
			yield return null;
		
		if (listPath.Count > 0)
			SetFirstPath ();
	}

	private void SetFirstPath ()
	{
		Vector3 curPos = new Vector3 (correctPos.x, correctPos.y, correctPos.z - currentDungeonStartRow);
		Vector3 goal = (listPath [0] - curPos).normalized;
		moveDirection = goal;
		hasNextPath = true;
	}

	public override void SetNextPath (Vector3 currentPathPos)
	{
		if (listPath.Count > 0) {
			Vector3 pos = new Vector3 (currentPathPos.x, currentPathPos.y, currentPathPos.z - currentDungeonStartRow);
			// Drops the waypoint just reached; with path [(2,0,3),(2,0,4)] and arrival at local
			// (2,0,3), the next direction becomes (0,0,1).
			if (listPath [0] == pos)
				listPath.RemoveAt (0);
		}

		if (listPath.Count > 0) {
			Vector3 pos = new Vector3 (currentPathPos.x, currentPathPos.y, currentPathPos.z - currentDungeonStartRow);
			Vector3 goal = (listPath [0] - pos).normalized;
			moveDirection = goal;
			hasNextPath = true;
		}

		// Once the path is used up, a new request is made, and hasNextPath stays false until the
		// result arrives, so the mover keeps waiting.
		if (listPath.Count == 0)
			FindPathToPlayer ();
	}

	public void FindPath (Vector3 startPos, Vector3 toPos)
	{
		Pathfinder.Instance.InsertInQueue (startPos, toPos, SetPathList);
	}

	private void SetPathList (List<Vector3> path)
	{
		if (path == null)
			path = new List<Vector3> ();
		
		listPath.Clear ();
		listPath = path;

		// An empty route still sets hasNextPath, with a zero direction, so the waiting move
		// coroutine and the idle retry are released.
		if (path.Count == 0) {
			moveDirection = Vector3.zero;
			hasNextPath = true;
		}

		isStartFindPath = false;
	}
}
