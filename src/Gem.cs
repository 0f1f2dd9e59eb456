/*
 * Item that marks its tile as a gem and goes back to the pool when looted.
 */
using UnityEngine;

public class Gem : Item {

	public override void OnEnableProcess () {
		modTile = new ModTile(ModTile.MODTILE_ITEM_GEM);
	}

	public override void OnLootProcess ()
	{
		ThePool.DestroyTileObject(gameObject);
	}

}
