/*
 * Shows one character model under containerGo on the home screen.
 */
using UnityEngine;

public class HomeBlocky : Singleton<HomeBlocky> {

	public GameObject containerGo;
	public GameObject blockyGo;
	private BlockyObject blockyObject;

	public void CreateBlocky (BlockyObject blockyObj) {
		// The model is rebuilt only on first use or when the requested blockyId differs from the
		// one shown, and the old model is destroyed first.
		if(blockyObject==null || (blockyObject!=null && blockyObject.blockyData.blockyId!=blockyObj.blockyData.blockyId)) {

			blockyObject = blockyObj; 

			if(blockyGo!=null)
				Destroy(blockyGo);

			// Loads the prefab by name from Resources/Blockys, then resets its local transform so
			// it sits at the container's origin.
			string blockyLoadName = "Blockys/"+blockyObj.blockyData.blockyName;
			blockyGo = Instantiate(Resources.Load(blockyLoadName, typeof(GameObject))) as GameObject;
			blockyGo.transform.parent = containerGo.transform;
			blockyGo.transform.localScale = Vector3.one;
			blockyGo.transform.localEulerAngles = Vector3.zero;
			blockyGo.transform.localPosition = Vector3.zero;
		}
	}

}
