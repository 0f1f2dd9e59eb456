/*
 * Keeps at most one instance of each widget type, built under this persistent object from a
 * Resources prefab and destroyed on close. The scene-load callbacks and the state-driven
 * CreateWidget and CloseWidget(int) together open widgets, start scene loads and close the loading
 * widget. The game-play calls forward to the game-play widget and do nothing while it is not open.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// Opens and closes the widgets. Its Animator's state carries WidgetBehaviour: entering the state
/// opens the widgets of the WidgetState integer, leaving it closes them.
/// </summary>
public class WidgetManager : Singleton<WidgetManager>
{
	private Animator animator;

	private LoadingWidget loadingWidget;
	private LoadingWidget inSceneLoadingWidget;
	private UserWidget userWidget;
	private MainMenuWidget mainMenuWidget;
	private CharacterWidget characterWidget;
	private GamePlayWidget gamePlayWidget;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		animator = GetComponent<Animator>();
		// -1 matches no WidgetState value, so no state opens any widget before the first
		// ChangeWidgetState.
		animator.SetInteger("WidgetState", -1);
	}

	public void ChangeWidgetState(WidgetState state)
	{
		animator.SetInteger("WidgetState", (int)state);
		animator.Play("Widget");
	}

	#region Scene
	public void LoadPreMainSceneComplete()
	{
		// The loading widget is opened before the load starts so it covers it, and
		// LoadHomeSceneComplete closes it.
		OpenWidget(ref loadingWidget);
		SceneManager.LoadScene("Home");
	}

	public void LoadHomeSceneComplete()
	{
		OpenWidget(ref userWidget);
		// This needs the HomeBlocky and UserManager instances to exist in the loaded Home scene.
		Singleton<HomeBlocky>.Instance.CreateBlocky(Singleton<UserManager>.Instance.GetCurrentBlockyObject());
		CloseLoadingWidget();
	}

	public void LoadMainSceneComplete()
	{
		OpenWidget(ref gamePlayWidget);
		DungeonManager dungeonManager = Singleton<DungeonManager>.Instance;
		dungeonManager.Init();
		// Init runs before GenerateDungeon. The loading widget stays open here until
		// CloseWidget(int) or one of the loading-close calls removes it.
		dungeonManager.GenerateDungeon();
	}
	#endregion

	#region State
	public void CreateWidget(int state)
	{
		switch((WidgetState)state)
		{
		case WidgetState.MAIN_MENU:
			OpenWidget(ref mainMenuWidget);
			if(userWidget != null)
				userWidget.ShowBestScore();
			break;
		case WidgetState.CHARACTER_SELECT:
			// Character select also opens the loading widget, and CloseWidget(int) closes it
			// together with the character widget.
			OpenWidget(ref loadingWidget);
			OpenWidget(ref characterWidget);
			if(userWidget != null)
				userWidget.HideBestScore();
			break;
		case WidgetState.SELECT_STAGE:
			OpenWidget(ref loadingWidget);
			// The user widget is destroyed on the way to Main, and LoadHomeSceneComplete opens a
			// new one on return.
			CloseWidget(ref userWidget);
			SceneManager.LoadScene("Main");
			break;
		case WidgetState.BACK_TO_MAIN_MENU:
			OpenWidget(ref loadingWidget);
			CloseWidget(ref gamePlayWidget);
			SceneManager.LoadScene("Home");
			break;
		}
	}

	public void CloseWidget(int state)
	{
		switch((WidgetState)state)
		{
		case WidgetState.MAIN_MENU:
			CloseWidget(ref mainMenuWidget);
			break;
		case WidgetState.CHARACTER_SELECT:
			CloseWidget(ref characterWidget);
			CloseWidget(ref loadingWidget);
			break;
		case WidgetState.SELECT_STAGE:
		case WidgetState.BACK_TO_MAIN_MENU:
			// If the loading widget is already closed, this is a no-op that only nulls the field.
			CloseWidget(ref loadingWidget);
			break;
		}
	}
	#endregion

	#region Game Play
	public void PassTutorial()
	{
		if(gamePlayWidget != null)
			gamePlayWidget.PassTutorial();
	}

	public void ShowGameResult()
	{
		if(gamePlayWidget != null)
			gamePlayWidget.ShowGameResult();
	}

	public void HideGameResult()
	{
		if(gamePlayWidget != null)
			gamePlayWidget.HideGameResult();
	}

	public void ShowBonusRoom()
	{
		if(gamePlayWidget != null)
			gamePlayWidget.ShowBonusRoom();
	}

	public void HideBonusRoom()
	{
		if(gamePlayWidget != null)
			gamePlayWidget.HideBonusRoom();
	}
	#endregion

	#region Loading
	public void CloseLoadingWidget()
	{
		CloseWidget(ref loadingWidget);
	}

	public void CloseLoadingWidgetWithDelay(float seconds)
	{
		// The widget open at call time is captured, so the check after the wait can tell whether
		// it has since been replaced.
		StartCoroutine(CloseLoadingWidgetLater(loadingWidget, seconds));
	}

	private IEnumerator CloseLoadingWidgetLater(LoadingWidget widget, float seconds)
	{
		yield return new WaitForSeconds(seconds);
		// Only the loading widget that was open when asked; a newer one stays.
		if(widget != null && widget == loadingWidget)
			CloseLoadingWidget();
	}

	public void CreateInSceneLoadingWidget()
	{
		OpenWidget(ref inSceneLoadingWidget);
	}

	public void CloseInSceneLoadingWidget()
	{
		CloseWidget(ref inSceneLoadingWidget);
	}
	#endregion

	/// <summary>
	/// Opens the widget from Resources Widgets/ClassName under this object, unless it is open.
	/// </summary>
	private void OpenWidget<T>(ref T widget) where T : BaseWidget
	{
		// An already open widget is kept, and Init is not run again.
		if(widget != null)
			return;
		// The prefab name must equal the type name. For example, LoadingWidget loads
		// Widgets/LoadingWidget, which is also used for the in-scene loading widget.
		GameObject prefab = Resources.Load("Widgets/" + typeof(T).Name, typeof(GameObject)) as GameObject;
		widget = NGUITools.AddChild(gameObject, prefab).GetComponent<T>();
		widget.Init();
	}

	private void CloseWidget<T>(ref T widget) where T : BaseWidget
	{
		if(widget != null)
			widget.Destroy();
		// The field is cleared even when it was already null, so the next OpenWidget builds a new
		// widget.
		widget = null;
	}
}

/// <summary>
/// These values are the integers 0 to 3 in declared order, which ChangeWidgetState sends and
/// CreateWidget and CloseWidget(int) cast back. Reordering them changes which widgets each integer
/// opens.
/// </summary>
public enum WidgetState
{
	MAIN_MENU,
	SELECT_STAGE,
	CHARACTER_SELECT,
	BACK_TO_MAIN_MENU
}
