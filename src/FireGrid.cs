/*
 * A fire trap that burns for 4 to 6 seconds, then rests for 2 to 3 seconds, both picked at random.
 * It marks its tile as fire grid while burning and as ground while resting.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class FireGrid : Trap
{
	public override void OnEnableProcess ()
	{
		modTile = new ModTile (ModTile.MODTILE_TRAP_FIREGRID);
		waitActiveAnimationTime = 0.8f;
		activeStateTime = Random.Range (4f, 6f);
		unActiveStateTime = Random.Range (2f, 3f);
	}

	public override void StartActiveProcess ()
	{
		MasterAudio.PlaySound3DAtVector3AndForget ("GridFire", correctPos);
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, ModTile.MODTILE_TRAP_FIREGRID);
	}

	public override void StartUnActiveProcess ()
	{
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, ModTile.MODTILE_GROUND);
	}

	public override void UpdateActiveProcess ()
	{
		// Re-marked on every active update, so the tile becomes lethal again after an entity
		// standing on it has overwritten the mark.
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, ModTile.MODTILE_TRAP_FIREGRID);
	}
}
