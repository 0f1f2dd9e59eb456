// Stand-in for Easy Object Pool (object pooling): named pools of prefab copies, reused when returned.
using System.Collections.Generic;
using UnityEngine;

namespace MarchingBytes {
	[System.Serializable]
	public class PoolInfo {
		public string poolName;
		public GameObject prefab;
		public int poolSize;
		public bool fixedSize;
	}

	public class EasyObjectPool : MonoBehaviour {
		public static EasyObjectPool instance;

		public PoolInfo[] poolInfo;

		readonly Dictionary<string, Stack<GameObject>> free = new Dictionary<string, Stack<GameObject>>();
		readonly Dictionary<GameObject, string> owner = new Dictionary<GameObject, string>();

		static EasyObjectPool () {
			Engine.OnReset += () => instance = null;
		}

		void Awake () {
			instance = this;
		}

		/// <summary>
		/// This stub ignores poolSize and fixedSize, prefilling nothing and growing without limit;
		/// Easy Object Pool prefills each pool and gives null when a fixed-size one runs out.
		/// </summary>
		public GameObject GetObjectFromPool (string poolName, Vector3 position, Quaternion rotation) {
			PoolInfo info = poolInfo == null ? null : System.Array.Find(poolInfo, p => p.poolName == poolName);
			if (info == null) {
				Debug.LogWarning("No pool named " + poolName);
				return null;
			}
			GameObject go = null;
			Stack<GameObject> stack;
			if (free.TryGetValue(poolName, out stack))
				while (go == null && stack.Count > 0) go = stack.Pop();
			if (go == null) {
				go = (GameObject)Instantiate(info.prefab, position, rotation);
				go.name = poolName;
				go.transform.parent = transform;
				owner[go] = poolName;
			}
			go.transform.position = position;
			go.transform.rotation = rotation;
			go.SetActive(true);
			return go;
		}

		public void ReturnObjectToPool (GameObject go) {
			string poolName;
			if (go == null || !owner.TryGetValue(go, out poolName)) {
				Debug.LogWarning("Not a pooled object: " + (go == null ? "null" : go.name));
				return;
			}
			Stack<GameObject> stack;
			if (!free.TryGetValue(poolName, out stack)) free[poolName] = stack = new Stack<GameObject>();
			if (stack.Contains(go)) return;
			go.SetActive(false);
			go.transform.parent = transform;
			stack.Push(go);
		}
	}
}
