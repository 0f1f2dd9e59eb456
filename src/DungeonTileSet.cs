/*
 * Asset whose list maps integer tile ids to the prefab used for each tile.
 */
using UnityEngine;
using System.Collections.Generic;

public class DungeonTileSet : ScriptableObject {

	public List<DungeonTileSetData> listTileSet = new List<DungeonTileSetData>();

}

[System.Serializable]
public class DungeonTileSetData {
	public int tileId;
	public GameObject tilePrefab;
}
