using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// One floor slot: its tiles (rows, then columns), where it starts and the objects built for it.
/// </summary>
[System.Serializable]
public class DungeonData {

	public DungeonType dungeonType;
	public Tile[,] tiles;
	public ModTile[,] modTiles;
	public int[,] idTiles;
	public int startRow;
	public XY enter;
	public XY exit;
	public XY bottomPoint;
	public ExitGate exitGate;
	public GameObject dungeonContainer;
	public List<GameObject> listMeshCombineGo = new List<GameObject> ();

	public void ResetTiles (int height, int width) {
		tiles = new Tile[height, width];
		for (int row = 0; row < height; row++) {
			for (int col = 0; col < width; col++) {
				tiles [row, col] = new Tile (Tile.TILE_EMPTY);
			}
		}
	}
}

/// <summary>
/// A floor's kind: it picks the enemy pool Enemy0 to Enemy2 and the ambient particle.
/// </summary>
public enum DungeonType {
	TYPE_0,
	TYPE_1,
	TYPE_2
}
