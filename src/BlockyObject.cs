/*
 * Asset that wraps one BlockyData record, as HomeBlocky.CreateBlocky takes it.
 */
using UnityEngine;

public class BlockyObject : ScriptableObject {
	
	public BlockyData blockyData;
}
