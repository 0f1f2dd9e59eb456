/*
 * Top bar showing coins and best score. UserManager events keep it current; they are added on init
 * and removed on destroy.
 */
using UnityEngine;

public class UserWidget : BaseWidget 
{
	public GameObject bestScoreGo;

	public UILabel scoreLabel;
	public UILabel coinLabel;
	private UserManager userManager;

	public override void OnInitWidget()
	{
		userManager = Singleton<UserManager>.Instance;
		userManager.OnUpdateCoin += OnUpdateCoin;
		userManager.OnUpdateBestScore += OnUpdateBestScore;

		coinLabel.text = userManager.GetCoin().ToString("N0");
		scoreLabel.text = userManager.GetBestScore().ToString("N0");

		// Creating this widget is what moves the UI into the main menu state.
		Singleton<WidgetManager>.Instance.ChangeWidgetState(WidgetState.MAIN_MENU);
	}

	public override void OnDestroyWidget()
	{
		userManager.OnUpdateCoin -= OnUpdateCoin;
		userManager.OnUpdateBestScore -= OnUpdateBestScore;
	}

	void OnUpdateCoin(int coin)
	{
		coinLabel.text = coin.ToString("N0");
	}
	void OnUpdateBestScore(int score)
	{
		scoreLabel.text = score.ToString("N0");
	}

	/// <summary>
	/// Hides or shows the best-score block; the caller decides when.
	/// </summary>
	public void HideBestScore()
	{
		bestScoreGo.SetActive(false);
	}

	public void ShowBestScore()
	{
		bestScoreGo.SetActive(true);
	}
}
