using UnityEngine;

/// <summary>
/// The live instance of T: the cached one unless destroyed, else the one in the loaded scenes,
/// else a new GameObject carrying a new T.
/// </summary>
public class Singleton<T> : MonoBehaviour where T : MonoBehaviour {

	private static T instance;

	public static T Instance {
		get {
			if (instance == null) {
				instance = FindObjectOfType<T> ();
				if (instance == null) {
					GameObject go = new GameObject (typeof(T).Name);
					instance = go.AddComponent<T> ();
				}
			}
			return instance;
		}
	}
}
