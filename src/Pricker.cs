/*
 * Spike trap that draws a random activeStateTime from 1.5 to 3 and unActiveStateTime from 1 to 2
 * on each enable.
 */
using UnityEngine;
using DarkTonic.MasterAudio;

public class Pricker : Trap {

	public override void OnEnableProcess () {
		modTile = new ModTile(ModTile.MODTILE_TRAP_PRICKER);
		waitActiveAnimationTime = 0.2f;
		activeStateTime = Random.Range(1.5f, 3);
		unActiveStateTime = Random.Range(1f, 2);
	}

	/// <summary>
	/// Activation plays a sound at the trap and marks its grid tile as pricker, and deactivation
	/// sets that tile back to ground.
	/// </summary>
	public override void StartActiveProcess ()
	{
		MasterAudio.PlaySound3DAtVector3AndForget("PrickerActive", correctPos);
		dungeonManager.SetModTilesId((int)correctPos.z, (int)correctPos.x, ModTile.MODTILE_TRAP_PRICKER);
	}

	public override void StartUnActiveProcess ()
	{
		dungeonManager.SetModTilesId((int)correctPos.z, (int)correctPos.x, ModTile.MODTILE_GROUND);
	}

}
