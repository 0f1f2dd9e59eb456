/*
 * When the scene starts, tells the widget manager that the main scene finished loading.
 */
using UnityEngine;

public class MainSceneController : MonoBehaviour 
{
	void Start()
	{
		Singleton<WidgetManager>.Instance.LoadMainSceneComplete();
	}
}
