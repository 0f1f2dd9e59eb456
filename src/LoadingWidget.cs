/*
 * Widget with no behaviour beyond BaseWidget's init and destroy hooks.
 */
using UnityEngine;

public class LoadingWidget : BaseWidget 
{

}
