/*
 * In-game HUD that mirrors score, weapon count, key and bonus progress from UserManager events.
 * The events are subscribed in OnInitWidget and removed in OnDestroyWidget, and both reset
 * gameplay data. ShowGameResult saves, reports a new best score and starts a five-second countdown
 * that offers a continue; when it ends only exit remains. Ad, free and coin continues all go
 * through Continue, which stops the countdown, counts the continue and revives the player. Pause
 * and Play switch the time scale and audio mutes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;

public class GamePlayWidget : BaseWidget
{
	public UILabel scoreLabel;
	public UILabel bestScoreLabel;
	public UILabel weaponLabel;

	public List<Weapon> listWeapon;
	public GameObject keyGo;

	public GameObject resultGo;
	public UIProgressBar bonusProgressBar;

	public GameObject pauseGo;
	public GameObject playGo;

	private UserManager userManager;

	public UILabel continueTimeLabel;
	public GameObject continueGo;
	public GameObject continueWithAdGo;
	public GameObject exitGo;

	public GameObject continueTimeGo;
	public GameObject watchAdBtGo;
	public GameObject freeBtGo;

	public UILabel useCoinLabel1;
	public UILabel useCoinLabel2;
	
	public GameObject notEnoughCoinGo1;
	public GameObject notEnoughCoinGo2;

	public GameObject playPauseContainer;
	public GameObject pauseLabelGo;

	public GameObject bonusProgressGo;
	public GameObject bonusRoomGo;

	/// <summary>
	/// Seconds left in the continue countdown, which starts at 5.
	/// </summary>
	private int continueTime;
	/// <summary>
	/// Counts continues since this widget was created. While it is zero the result shows
	/// continueWithAdGo, and after that continueGo; each continue also raises the coin price.
	/// </summary>
	private int continueAmount;
	private int wantedCoin;
	/// <summary>
	/// The handle is kept so Continue can stop the countdown.
	/// </summary>
	private Coroutine countSecondsCoroutine;

	private bool isHideTutorial;

	public override void OnInitWidget()
	{
		userManager = Singleton<UserManager>.Instance;
		userManager.OnUpdateScore += OnUpdateScore;
		userManager.OnUpdateWeapon += OnUpdateWeapon;
		userManager.OnUpdateKey += OnUpdateKey;
		userManager.OnUpdateBonusPoint += OnUpdateBonusPoint;
		userManager.ResetGamePlayData();

		scoreLabel.text = userManager.GetScore().ToString("N0");
		bestScoreLabel.text = userManager.GetBestScore().ToString("N0");

		weaponLabel.text = userManager.weaponCurrent.ToString("N0") + " / " + userManager.weaponMax.ToString("N0");

		keyGo.SetActive(false);

		// Calls the handler directly so the bar matches the newly reset point count.
		OnUpdateBonusPoint(userManager.GetBonusPoint());

		continueAmount = 0;
	}

	public void PassTutorial()
	{

		StartCoroutine(WaitToPassTutorial());
	}
	private IEnumerator WaitToPassTutorial()
	{
		yield return new WaitForSeconds(1f);
		Singleton<DungeonManager>.Instance.tutorialGo.SetActive(false);
	}

	public override void OnDestroyWidget()
	{
		userManager.OnUpdateScore -= OnUpdateScore;
		userManager.OnUpdateWeapon -= OnUpdateWeapon;
		userManager.OnUpdateKey -= OnUpdateKey;
		userManager.OnUpdateBonusPoint -= OnUpdateBonusPoint;
		userManager.ResetGamePlayData();
	}

	void UpdateUseCoin()
	{
		// The price grows with dungeons passed and continues used: 4 dungeons and 1 continue cost
		// 3*4 + 1*2 = 14 coins.
		wantedCoin = 3 * Singleton<DungeonManager>.Instance.passDungeonCount + continueAmount * 2;

		useCoinLabel1.text = wantedCoin.ToString("N0");
		useCoinLabel2.text = wantedCoin.ToString("N0");

		// The not-enough markers show only when the price is above the coin total; an equal total
		// is enough.
		if(wantedCoin > userManager.GetCoin())
		{
			notEnoughCoinGo1.SetActive(true);
			notEnoughCoinGo2.SetActive(true);
		}
		else
		{
			notEnoughCoinGo1.SetActive(false);
			notEnoughCoinGo2.SetActive(false);
		}
	}

	IEnumerator CountSeconds()
	{
		UpdateUseCoin();

		if(continueAmount >= 1)
		{
			continueGo.SetActive(true);
		}
		else
		{
			continueWithAdGo.SetActive(true);
			if(userManager.IsNoAd() == true)
			{
				watchAdBtGo.SetActive(false);
				freeBtGo.SetActive(true);
			}
		}
		exitGo.SetActive(false);
		
		continueTimeGo.SetActive(true);



		continueTime = 5;
		continueTimeLabel.text = continueTime.ToString("N0");
		
		// Each second is measured by adding Time.deltaTime, so the countdown stops while
		// Time.timeScale is 0.
		while(continueTime > 0)
		{
			float timer = 0f;
			while(timer < 1f)
			{
				yield return null;
				timer += Time.deltaTime;
			}
			continueTime--;
			continueTimeLabel.text = continueTime.ToString("N0");
		}
		
		// When time runs out both continue panels close and only exit remains.
		continueGo.SetActive(false);
		continueWithAdGo.SetActive(false);

		exitGo.SetActive(true);
		continueTimeGo.SetActive(false);
	}

	void OnUpdateScore(int score)
	{
		scoreLabel.text = score.ToString("N0");
	}

	void OnUpdateWeapon(int current)
	{
		// Icons change only when the list has at least current entries; the first current are on
		// and the rest off. With 5 icons and current 3, icons 0 to 2 are on.
		if(listWeapon.Count >= current)
		{
			for(int i = 0; i < listWeapon.Count; i++)
			{
				Weapon weapon = listWeapon[i];
				if(i < current)
				{
					weapon.SetWeaponOn();
				}
				else
				{
					weapon.SetWeaponOff();
				}
			}
		}

		weaponLabel.text = current.ToString("N0") + " / " + userManager.weaponMax.ToString("N0");
	}

	void OnUpdateKey(bool hasKey)
	{
		if(hasKey)
		{
			keyGo.SetActive(true);
		}
		else
		{
			keyGo.SetActive(false);
		}
	}
	void OnUpdateBonusPoint(int point)
	{
		// Bonus points fill the bar against 120: 60 points gives 0.5, and anything above 120 stays
		// full.
		float ratio = point / 120f;
		if(ratio > 1f)
		{
			ratio = 1f;
		}
		bonusProgressBar.value = ratio;
	}

	public void ShowGameResult()
	{
		HidePlayPauseContainer();

		// The best score is raised and reported only on a strict improvement; data is saved either
		// way.
		if(userManager.GetScore() > userManager.GetBestScore())
		{
			userManager.SetBestScore(userManager.GetScore());
			Singleton<GameCenterManager>.Instance.ReportScore(userManager.GetBestScore());
		}
		userManager.SaveUserData();
		resultGo.SetActive(true);
		countSecondsCoroutine = StartCoroutine(CountSeconds());
	}

	public void HideGameResult()
	{
		ShowPlayPauseContainer();
		resultGo.SetActive(false);
	}

	public void ViewAd()
	{
		MasterAudio.PlaySound ("GetSword");
		Singleton<AdManager>.Instance.ShowVideoAd(gameObject, "OnWatchAdComplete");
	}

	public void FreeContinue()
	{
		Continue();
	}

	void OnWatchAdComplete()
	{
		Continue();
	}

	public void UseCoin()
	{
		MasterAudio.PlaySound ("CollectCoin");
		// Charges the price that UpdateUseCoin set when the result was shown.
		userManager.UseCoin(wantedCoin);
		userManager.SaveUserData();
		Continue();
	}

	public void Exit()
	{
		MasterAudio.PlaySound ("GetSword");
		if(userManager.IsNoAd() == false)
		{
			Singleton<AdManager>.Instance.ShowInterstitialAd();
		}
		Singleton<WidgetManager>.Instance.ChangeWidgetState(WidgetState.BACK_TO_MAIN_MENU);
	}

	void Continue()
	{
		// This result's countdown ends here, so it can't run on into the next result; what its end
		// hid, the first continue's options, is hidden now.
		StopCoroutine(countSecondsCoroutine);
		continueWithAdGo.SetActive(false);
		continueAmount ++;
		// In a bonus dungeon the player moves on to the next dungeon before being revived.
		if(Singleton<DungeonManager>.Instance.isBonusDungeon)
		{
			Singleton<DungeonManager>.Instance.NextDungeon();
		}
		Singleton<DungeonManager>.Instance.playerEntity.ReviveEntity();
		Singleton<WidgetManager>.Instance.HideGameResult();
	}

	public void Pause()
	{
		MasterAudio.PlaySound ("GetSword");
		pauseGo.SetActive(false);
		playGo.SetActive(true);
		pauseLabelGo.SetActive(true);
		MasterAudio.MuteBus("SFX");
		MasterAudio.MutePlaylist();
		// A time scale of 0 freezes gameplay and also stops the continue countdown.
		Time.timeScale = 0f;
	}

	public void Play()
	{
		MasterAudio.PlaySound ("GetSword");
		Time.timeScale = 1f;

		// Only channels the user enabled in settings are unmuted, so a channel turned off stays
		// muted.
		if(userManager.GetIsBgmOn() == true)
		{
			MasterAudio.UnmutePlaylist();
		}
		if(userManager.GetIsSfxOn() == true)
		{
			MasterAudio.UnmuteBus("SFX");
		}

		pauseGo.SetActive(true);
		playGo.SetActive(false);
		pauseLabelGo.SetActive(false);
	}

	public void HidePlayPauseContainer()
	{
		playPauseContainer.SetActive(false);
	}

	public void ShowPlayPauseContainer()
	{
		playPauseContainer.SetActive(true);
	}

	public void HideBonusRoom()
	{
		// The bonus progress and bonus room panels are shown one at a time.
		bonusProgressGo.SetActive(true);
		bonusRoomGo.SetActive(false);
	}

	public void ShowBonusRoom()
	{
		bonusProgressGo.SetActive(false);
		bonusRoomGo.SetActive(true);
	}
}
