using UnityEngine;
using DarkTonic.MasterAudio;

public class FireGrid : Trap
{
	public override void OnEnableProcess ()
	{
		modTile = new ModTile (3);
		waitActiveAnimationTime = 0.8f;
		activeStateTime = Random.Range (4f, 6f);
		unActiveStateTime = Random.Range (2f, 3f);
	}

	public override void StartActiveProcess ()
	{
		MasterAudio.PlaySound3DAtVector3AndForget ("GridFire", correctPos);
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, 3);
	}

	public override void StartUnActiveProcess ()
	{
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, 1);
	}

	public override void UpdateActiveProcess ()
	{
		dungeonManager.SetModTilesId ((int)correctPos.z, (int)correctPos.x, 3);
	}
}
