/*
 * Camera follow. Init snaps the camera to the player plus a fixed offset and needs playerEntity
 * set, while Update skips when it is null.
 */
using UnityEngine;

public class GameCamera : Singleton<GameCamera> {

	public Camera gameCamera;
	public Vector3 cameraPosFromPlayer;

	public float smoothCamera;

	public Entity playerEntity;

	private Vector3 cameraPos;

	public void Init () {
		gameCamera.transform.position = playerEntity.transform.position + cameraPosFromPlayer;
	}
	
	void Update () {
		if(playerEntity != null) {
			cameraPos = playerEntity.transform.position + cameraPosFromPlayer;
			// The lerp factor is smoothCamera times frame time, so 5 at 60 fps closes about 8% of
			// the remaining gap each frame.
			gameCamera.transform.position = Vector3.Lerp(gameCamera.transform.position, cameraPos, smoothCamera*Time.deltaTime);
		}
	}

}
