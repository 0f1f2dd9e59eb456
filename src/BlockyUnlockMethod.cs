using UnityEngine;

public class BlockyUnlockMethod : MonoBehaviour {

}
