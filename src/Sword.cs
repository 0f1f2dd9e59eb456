/*
 * Item that marks its tile as a sword and goes back to the pool when looted.
 */
using UnityEngine;

public class Sword : Item {

	public override void OnEnableProcess () {
		modTile = new ModTile(ModTile.MODTILE_ITEM_SWORD);
	}

	public override void OnLootProcess ()
	{
		ThePool.DestroyTileObject(gameObject);
	}
}
