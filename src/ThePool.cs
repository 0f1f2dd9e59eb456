/*
 * Gives access to EasyObjectPool by pool name. Entities come out at the world origin. The player
 * getter remembers the player it took, the enemy getters add each enemy to a list, and the
 * matching return methods clear or remove those entries. Static tile helpers take a pooled object
 * by name and return any pooled object, which is how looted items go back.
 */
using UnityEngine;
using System.Collections.Generic;
using MarchingBytes;

public class ThePool : Singleton<ThePool> {

	private string playerPoolName = "Player";

	private string enemyPoolName = "Enemy";

	private PlayerEntity blockyPlayer;

	private List<EnemyEntity> listEnemyEntity = new List<EnemyEntity>();

	public Entity CreateEntity (string entityName) {
		GameObject entityGo = EasyObjectPool.instance.GetObjectFromPool(entityName, Vector3.zero, Quaternion.identity);
		// GetComponent returns null when the pooled object has no Entity, and that null is passed
		// back to the caller.
		return entityGo.GetComponent<Entity>();
	}

	public void ReturnEntity (Entity entity) {
		EasyObjectPool.instance.ReturnObjectToPool(entity.gameObject);
	}

	public PlayerEntity CreatePlayerEntityFromPool() {
		GameObject playerGo = EasyObjectPool.instance.GetObjectFromPool(playerPoolName, Vector3.zero, Quaternion.identity);
		PlayerEntity thePlayer = playerGo.GetComponent<PlayerEntity>();
		// The player is remembered only when the object has a PlayerEntity, yet the object is
		// taken from the pool either way.
		if(thePlayer)
			blockyPlayer = thePlayer;
		return thePlayer;
	}

	public void ReturnPlayerEntityToPool(PlayerEntity thePlayer) {
		EasyObjectPool.instance.ReturnObjectToPool(thePlayer.gameObject);
		blockyPlayer = null;
	}

	public EnemyEntity CreateEnemyEntityFromPool() {
		GameObject enemyGo = EasyObjectPool.instance.GetObjectFromPool(enemyPoolName, Vector3.zero, Quaternion.identity);
		EnemyEntity enemy = enemyGo.GetComponent<EnemyEntity>();
		if(enemy)
			listEnemyEntity.Add(enemy);
		return enemy;
	}

	public EnemyEntity CreateEnemyEntityFromPool(int number) {
		// The pool name is the enemy base name with the number appended, so 2 gives "Enemy2".
		GameObject enemyGo = EasyObjectPool.instance.GetObjectFromPool(enemyPoolName+number, Vector3.zero, Quaternion.identity);
		EnemyEntity enemy = enemyGo.GetComponent<EnemyEntity>();
		if(enemy)
			listEnemyEntity.Add(enemy);
		return enemy;
	}

	public void ReturnEnemyEntityToPool(EnemyEntity enemy) {
		EasyObjectPool.instance.ReturnObjectToPool(enemy.gameObject);
		listEnemyEntity.Remove(enemy);
	}

	public static GameObject CreateTileObject (string tileName, int row, int col, Transform parent) {
		GameObject gameObject = EasyObjectPool.instance.GetObjectFromPool (tileName, new Vector3 (col, 0, row), Quaternion.identity);
		gameObject.transform.parent = parent;
		// The position is set again as local after parenting, so the tile sits at (col, 0, row)
		// relative to the parent: row maps to z and column to x.
		gameObject.transform.localPosition = new Vector3(col, 0, row);
		return gameObject;
	}

	public static void DestroyTileObject (GameObject tileObj) {
		EasyObjectPool.instance.ReturnObjectToPool(tileObj);
	}

}

/// <summary>
/// Plain record of a tile id at a grid row and column.
/// </summary>
public class TileData {
	
	public int id;
	public int row;
	public int col;
	
	public TileData (int id, int row, int col) {
		this.id = id;
		this.row = row;
		this.col = col;
	}
}
