/*
 * Asset listing map set names as strings, with a serializable entry pairing an int map name and an
 * untyped object.
 */
using UnityEngine;
using System.Collections.Generic;

public class DungeonMapSet : ScriptableObject {

	public List<string> listMapSet = new List<string>();
}

[System.Serializable]
public class DungeonMapSetData {
	public int mapName;
	public System.Object mapTextFile;
}
