using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Spawns a floor's objects into its slot, once the objects of the floor that held the slot
/// before have gone back to the pool.
/// </summary>
public class DungeonBuilder : MonoBehaviour {

	public event System.Action OnBuildCompleted;

	private DungeonGenerator generator;

	public void BuildDungeon (DungeonData data) {
		if (generator == null)
			generator = GetComponent<DungeonGenerator> ();
		if (generator == null)
			generator = Singleton<DungeonGenerator>.Instance;

		ClearDungeon (data);

		// Several floors are generated in one frame, so the build runs to its end at once.
		IEnumerator e = generator.BuildGameObject ();
		while (e.MoveNext ()) {
		}

		StartCoroutine (RaiseBuildCompleted ());
	}

	/// <summary>
	/// Pooled tiles, traps and items go back to the pool; the mesh-combiner containers that held
	/// the tiles are destroyed.
	/// </summary>
	private void ClearDungeon (DungeonData data) {
		if (data.listMeshCombineGo == null)
			data.listMeshCombineGo = new List<GameObject> ();
		Transform root = data.dungeonContainer.transform;
		List<GameObject> listDestroy = new List<GameObject> ();
		foreach (GameObject container in data.listMeshCombineGo) {
			if (container == null)
				continue;
			ReturnChildrenToPool (container.transform);
			listDestroy.Add (container);
			// A container built alone sits inside a combiner copy that is not pooled either.
			Transform parent = container.transform.parent;
			if (parent != null && parent != root)
				listDestroy.Add (parent.gameObject);
		}
		data.listMeshCombineGo.Clear ();

		foreach (GameObject go in listDestroy)
			go.transform.parent = null;
		ReturnChildrenToPool (root);
		foreach (GameObject go in listDestroy)
			Destroy (go);
	}

	private void ReturnChildrenToPool (Transform parent) {
		List<GameObject> children = new List<GameObject> ();
		foreach (Transform child in parent)
			children.Add (child.gameObject);
		foreach (GameObject child in children)
			ThePool.DestroyTileObject (child);
	}

	private IEnumerator RaiseBuildCompleted () {
		yield return null;
		if (OnBuildCompleted != null)
			OnBuildCompleted ();
	}
}
