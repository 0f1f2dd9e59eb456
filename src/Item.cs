/*
 * Base for pickups on the dungeon grid. While the item is unlooted, UpdateActive reads the tile id
 * at correctPos, with z as row and x as column, and sends LootItem to that entity whenever the id
 * is nonzero. It keeps doing this every frame until OnLoot sets isLooted and runs the subclass
 * hook.
 */
using UnityEngine;

public class Item : MonoBehaviour {

	public Animator stateAnimator;
	public Animator animator;
	public Vector3 correctPos;
	public ModTile modTile;
	public bool isLooted;

	protected DungeonManager dungeonManager;

	/// <summary>
	/// OnEnable runs on every reuse from the pool, so isLooted and the subclass's modTile are reset
	/// each time.
	/// </summary>
	void OnEnable () {
		dungeonManager = Singleton<DungeonManager>.Instance;
		isLooted = false;
		OnEnableProcess();
	}

	public virtual void OnEnableProcess () {}

	public void Init (Vector3 correctPos) {
		this.correctPos = correctPos;
	}

	public void UpdateActive () {
		if(!isLooted) {
			int idOther = dungeonManager.GetIdTiles((int)correctPos.z, (int)correctPos.x);
			if(idOther!=0) {
				dungeonManager.SendMessageToEntityId(idOther, "LootItem", this);
			}
		}
	}

	public void OnLoot () {
		isLooted = true;
		OnLootProcess();
	}

	public virtual void OnLootProcess () {}

}
