/*
 * Defines integer tile codes, zero and up for map blocks and negative for the player, enemy and
 * arrow, and wraps one code in an object that holds it in id.
 */
using UnityEngine;

public class ModTile
{
	// normal block numbers
	public const int MODTILE_EMPTY = 0;
	public const int MODTILE_GROUND = 1;
	public const int MODTILE_TRAP_PRICKER = 2;
	public const int MODTILE_TRAP_FIREGRID = 3;
	public const int MODTILE_ENTER = 4;
	public const int MODTILE_EXIT = 5;
	public const int MODTILE_ITEM_COIN = 6;
	public const int MODTILE_ITEM_SWORD = 7;
	public const int MODTILE_WALL = 8;
	public const int MODTILE_PILLAR = 9;
	public const int MODTILE_ITEM_KEY = 10;
	public const int MODTILE_ITEM_GEM = 11;

	// mod Tile identifier
	public const int MODTILE_PLAYER = -1;
	public const int MODTILE_ENEMY = -2;
	public const int MODTILE_ARROW = -3;

	public int id;

	public ModTile(int _id)
	{
		// Any integer is stored as given; nothing checks it against the constants above.
		id = _id;
	}
}
