/*
 * Base for UI widgets: Init runs the OnInitWidget hook, and Destroy runs OnDestroyWidget and then
 * removes the GameObject.
 */
using UnityEngine;

public class BaseWidget : MonoBehaviour 
{
	public void Init()
	{
		OnInitWidget();
	}
	public virtual void OnInitWidget()
	{

	}

	public void Destroy()
	{
		OnDestroyWidget();
		Destroy(gameObject);
	}
	public virtual void OnDestroyWidget()
	{

	}
}
