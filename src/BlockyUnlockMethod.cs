using UnityEngine;

public class BlockyUnlockMethod : MonoBehaviour {

}

/// <summary>
/// How a character is unlocked; stored by number in the BlockyObject assets.
/// </summary>
public enum UnlockMethod {
	WATCH_AD,
	USE_COIN,
	KEEP_ITEM,
	KILL_MONSTER,
	LIKE_FB,
	BUY
}
