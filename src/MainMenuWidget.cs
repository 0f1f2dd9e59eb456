/*
 * Main menu that routes buttons to other widget states, shows the settings and gift panels and
 * toggles sound. Each sound toggle writes the setting to UserManager and then applies the matching
 * mute. A gift becomes available one hour after the stored gift start time: a coroutine counts
 * down, then the gift box shakes and the button is enabled. Claiming needs an ad unless the player
 * is no-ad; both paths end in OnWatchAdComplete, which stops the shake, grants the gift and
 * restarts the countdown.
 */
using UnityEngine;
using System.Collections;
using System;
using Soomla.Store;
using DarkTonic.MasterAudio;
using DG.Tweening;

public class MainMenuWidget : BaseWidget
{
	public GameObject settingGo;
	public GameObject giftGo;

	public GameObject sfxOnGo;
	public GameObject sfxOffGo;
	public GameObject bgmOnGo;
	public GameObject bgmOffGo;

	public UILabel giftTimeLabel1;
	public UILabel giftTimeLabel2;
	public UIButton getGiftButton;
	public GameObject giftBoxGo;
	
	private DG.Tweening.Tweener giftTweener;
	
	private UserManager userManager;

	public override void OnInitWidget()
	{
		userManager = Singleton<UserManager>.Instance;
		StartCountDownGiftTime();
	}

	public void RestoreInApp()
	{
		SoomlaStore.RestoreTransactions();
	}

	public void Play()
	{
		MasterAudio.PlaySound ("GateOpen");
		Singleton<WidgetManager>.Instance.ChangeWidgetState(WidgetState.SELECT_STAGE);
	}

	public void CharacterSelect()
	{
		MasterAudio.PlaySound ("GetSword");
		HideSetting();
		HideGift();
		Singleton<WidgetManager>.Instance.ChangeWidgetState(WidgetState.CHARACTER_SELECT);
	}


	public void ShowLeaderboard()
	{
		MasterAudio.PlaySound ("GetSword");
		HideSetting();
		HideGift();
		Singleton<GameCenterManager>.Instance.ShowLeaderboard();
	}

	public void ShowSetting()
	{
		MasterAudio.PlaySound ("GetSword");
		// Opening one panel closes the other, so settings and gift are never open together.
		HideGift();
		settingGo.SetActive(true);
		UpdateSFX();
		UpdateBGM();
	}

	public void HideSetting()
	{
		MasterAudio.PlaySound ("GetSword");
		settingGo.SetActive(false);
	}

	public void ShowGift()
	{
		MasterAudio.PlaySound ("GetSword");
		HideSetting();
		giftGo.SetActive(true);
	}
	
	public void HideGift()
	{
		MasterAudio.PlaySound ("GetSword");
		giftGo.SetActive(false);
	}

	public void ToggleSFX()
	{
		userManager.SetIsSfxOn(!userManager.GetIsSfxOn());
		UpdateSFX();
	}

	public void ToggleBGM()
	{
		userManager.SetIsBgmOn(!userManager.GetIsBgmOn());
		UpdateBGM();
	}

	void UpdateSFX()
	{
		if(userManager.GetIsSfxOn())
		{
			sfxOnGo.SetActive(true);
			sfxOffGo.SetActive(false);
			MasterAudio.UnmuteBus("SFX");
		}
		else
		{
			sfxOnGo.SetActive(false);
			sfxOffGo.SetActive(true);
			MasterAudio.MuteBus("SFX");
		}
	}

	void UpdateBGM()
	{
		if(userManager.GetIsBgmOn())
		{
			bgmOnGo.SetActive(true);
			bgmOffGo.SetActive(false);
			MasterAudio.UnmutePlaylist();
		}
		else
		{
			bgmOnGo.SetActive(false);
			bgmOffGo.SetActive(true);
			MasterAudio.MutePlaylist();
		}
	}




	void StartCountDownGiftTime()
	{
		DateTime giftStartTime =  userManager.GetGiftStartTime();
		DateTime currentTime = DateTime.UtcNow;
		
		TimeSpan spanTime = currentTime.Subtract(giftStartTime);
		// The gift is ready once an hour has passed since the stored start, measured in UTC.
		if(spanTime.TotalHours >= 1)
		{
			UpdateGift();
		}
		else
		{
			// The remaining time is the rest of the hour: 20 minutes elapsed leaves 40.
			double remainHourTime = 1 - spanTime.TotalHours;
			
			TimeSpan remainTime = TimeSpan.FromHours(remainHourTime);
			
			getGiftButton.isEnabled = false;
			StartCoroutine(CountDown(remainTime));
		}
	}
	
	IEnumerator CountDown(TimeSpan remainTimeSpan)
	{
		TimeSpan oneSecTimeSpan = TimeSpan.FromSeconds(1);
		string timeString = string.Format("{0:00}:{1:00}:{2:00}", remainTimeSpan.Hours, remainTimeSpan.Minutes, remainTimeSpan.Seconds);
		
		giftTimeLabel1.text = timeString;
		giftTimeLabel2.text = timeString;
		
		// Runs one tick past zero; UpdateGift overwrites the negative value from the last pass in
		// the same frame.
		while(remainTimeSpan.TotalSeconds >= 0)
		{
			yield return new WaitForSeconds(1);
			remainTimeSpan = remainTimeSpan.Subtract(oneSecTimeSpan);
			
			timeString =  string.Format("{0:00}:{1:00}:{2:00}", remainTimeSpan.Hours, remainTimeSpan.Minutes, remainTimeSpan.Seconds);
			giftTimeLabel1.text = timeString;
			giftTimeLabel2.text = timeString;
		}

		UpdateGift();
	}
	
	void UpdateGift()
	{
		giftTimeLabel1.text = "GET NOW!";
		if(userManager.IsNoAd() == true)
		{
			giftTimeLabel2.text = "Free 25 coins";
		}
		else
		{
			giftTimeLabel2.text = "Watch ad to get free 25 coins";
		}
		getGiftButton.isEnabled = true;
		// The shake loops forever (-1) until OnWatchAdComplete kills it.
		giftTweener = giftBoxGo.transform.DOShakeRotation(1f, new Vector3(0f, 0f, 20f),10).SetLoops(-1, DG.Tweening.LoopType.Yoyo);
	}
	
	public void GetGift()
	{
		// No-ad players claim at once; others claim only after the ad reports completion.
		if(userManager.IsNoAd() == true)
		{
			OnWatchAdComplete();
		}
		else
		{
			Singleton<AdManager>.Instance.ShowVideoAd(gameObject, "OnWatchAdComplete");
		}
	}
	
	void OnWatchAdComplete()
	{
		// giftTweener is set only by UpdateGift, so this expects the gift to have become ready
		// first.
		giftTweener.Kill();
		userManager.GetGift();
		StartCountDownGiftTime();
	}
}
