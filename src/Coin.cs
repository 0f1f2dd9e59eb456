using UnityEngine;

public class Coin : Item {

	public override void OnEnableProcess () {
		modTile = new ModTile(ModTile.MODTILE_ITEM_COIN);
	}

	public override void OnLootProcess ()
	{
		ThePool.DestroyTileObject(gameObject);
	}

}
