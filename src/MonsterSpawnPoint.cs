/*
 * Component that records the grid row and column of a monster spawn point.
 */
using UnityEngine;

public class MonsterSpawnPoint : MonoBehaviour {

	public int row;
	public int col;

	public void Init (int row, int col) {
		this.row = row;
		this.col = col;
	}
}
