/*
 * When the scene starts, tells the widget manager that the pre-main scene finished loading.
 */
using UnityEngine;

public class PreMainSceneController : MonoBehaviour 
{
	void Start()
	{
		Singleton<WidgetManager>.Instance.LoadPreMainSceneComplete();
	}
}
