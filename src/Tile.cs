/*
 * Wraps one integer id in a serializable class, with named constants for the id values 0 through
 * 16.
 */
using UnityEngine;

[System.Serializable]
public class Tile {
	public const int TILE_EMPTY =0;
	public const int TILE_ROOM =1;
	public const int TILE_WALL =2;
	public const int TILE_CORRIDOR =3;
	public const int TILE_ENTER =4;
	public const int TILE_EXIT =5;
	public const int TILE_PRICKER =6;
	public const int TILE_FIREGRID =7;
	public const int TILE_PILLAR =8;
	public const int TILE_COIN =9;
	public const int TILE_SWORD =10;
	public const int TILE_KEY =11;
	public const int TILE_GEM =12;
	public const int TILE_FALL_GROUND =13;
	public const int TILE_FIRE_PILLAR =14;
	public const int TILE_WOOD_FLOOR =15;
	public const int TILE_COIN_ON_FALLGROUND =16;

	public int id;
	/// <summary>
	/// Leaves id at its default of 0, which equals TILE_EMPTY.
	/// </summary>
	public Tile(){}
	/// <summary>
	/// Stores _id as given, with no check that it matches one of the constants.
	/// </summary>
	public Tile(int _id){
		id = _id;
	}
}
