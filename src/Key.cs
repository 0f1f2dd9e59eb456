/*
 * Item that marks its tile as a key and goes back to the pool when looted.
 */
using UnityEngine;

public class Key : Item {

	public override void OnEnableProcess () {
		modTile = new ModTile(ModTile.MODTILE_ITEM_KEY);
	}

	public override void OnLootProcess ()
	{
		ThePool.DestroyTileObject(gameObject);
	}

}
