/*
 * Animator state hook: entering a state creates the widget for the Animator's WidgetState integer,
 * and leaving closes that widget unless the value is negative.
 */
using UnityEngine;

public class WidgetBehaviour : StateMachineBehaviour 
{
	private WidgetManager widgetManager;
	private int widgetState;

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		widgetManager  = Singleton<WidgetManager>.Instance;
		widgetState = animator.GetInteger("WidgetState");

		widgetManager.CreateWidget(widgetState);

	}

	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		if(widgetState >= 0)
		{
			widgetManager.CloseWidget(widgetState);
		}
	}
}
