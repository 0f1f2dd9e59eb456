/*
 * Serializable record of one character: its id and names, how it unlocks, and the target id and
 * amount for that unlock.
 */
using UnityEngine;

[System.Serializable]
public class BlockyData {
	
	public string blockyId;
	public string blockyName;
	public string blockyDisplayName;
	public UnlockMethod unlockMethod;
	public string unlockTargetId;
	public int unlockTargetAmount;
}
