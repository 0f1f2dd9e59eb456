/*
 * When the scene starts, tells the widget manager that the home scene finished loading.
 */
using UnityEngine;

public class HomeSceneController : MonoBehaviour 
{
	void Start()
	{
		Singleton<WidgetManager>.Instance.LoadHomeSceneComplete();
	}
}
