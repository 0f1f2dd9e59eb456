// The main menu: start, settings, gift, characters, leaderboard, message widget, restore purchases.
using System;
using System.IO;
using System.Linq;
using DarkTonic.MasterAudio;
using Soomla.Store;
using UnityEngine;
using Xunit;

public class MenuTests : GameTest
{
	/// <summary>
	/// This is the expected list order; at start only index 0, Knight, shows no lock.
	/// </summary>
	static readonly string[] Names = { "Knight", "Wizard", "Ninja", "Viking", "Pirate", "Robot", "Ghost" };

	/// <summary>
	/// Sets no settle time so the press returns before any further frame, which lets tests see
	/// state that the next frame changes. The finally block restores 0.5 even if Press throws.
	/// </summary>
	string PressNow(string method)
	{
		host.settleSeconds = 0f;
		try { return host.Press(method); }
		finally { host.settleSeconds = 0.5f; }
	}

	static string Capture(Action action)
	{
		TextWriter old = Console.Out;
		StringWriter writer = new StringWriter();
		Console.SetOut(writer);
		try { action(); }
		finally { Console.SetOut(old); }
		return writer.ToString();
	}

	/// <summary>
	/// Steps at most 30 frames for each second given (450 for 15 s), then asserts the condition.
	/// </summary>
	void WaitFor(Func<bool> done, float seconds)
	{
		for(int i = 0; i < seconds * 30 && !done(); i++)
			Engine.Step();
		Assert.True(done());
	}

	/// <summary>
	/// Returns null when no character has the id.
	/// </summary>
	BlockyObject Character(string id)
	{
		return User.listBlocky.Find(b => b.blockyData.blockyId == id);
	}

	/// <summary>
	/// Strips the "(Clone)" suffix that Unity gives instantiated objects.
	/// </summary>
	string HomeModel()
	{
		return HomeBlocky.Instance.blockyGo.name.Replace("(Clone)", "");
	}

	CharacterWidget OpenCharacters()
	{
		Assert.Null(host.Press("CharacterSelect"));
		host.Wait(2f);
		return host.Widget<CharacterWidget>();
	}

	static bool UnlockOn(CharacterWidget widget)
	{
		return widget.unlockButtonGo.activeSelf && widget.unlockButtonGo.GetComponent<UIButton>().isEnabled;
	}

	/// <summary>
	/// Centres another item first (2 when n is 1, otherwise 1), so n is centred afresh and its
	/// unlock panel is redrawn from the current coins and kills.
	/// </summary>
	void Centre(int n)
	{
		Assert.True(host.Select(n == 1 ? 2 : 1));
		Assert.True(host.Select(n));
	}

	[Fact]
	public void StartOpensMainMenuOverTopBarWithCurrentModelAtHome()
	{
		User.AddCoin(12);
		User.SetBestScore(34);
		User.UnlockBlocky(Character("wizard"));
		User.SetCurrentBlockyId("wizard");
		// Restart reads back the values just saved.
		Restart();
		Assert.Equal(new[] { "UserWidget", "MainMenuWidget" }, host.OpenWidgets().Select(w => w.GetType().Name));
		UserWidget top = host.Widget<UserWidget>();
		Assert.Equal("12", top.coinLabel.text);
		Assert.True(top.bestScoreGo.activeSelf);
		Assert.Equal("34", top.scoreLabel.text);
		Assert.Equal("Wizard", HomeModel());
		Assert.Same(HomeBlocky.Instance.containerGo.transform, HomeBlocky.Instance.blockyGo.transform.parent);
	}

	void AssertAudio(bool sfx, bool bgm)
	{
		MainMenuWidget menu = host.Widget<MainMenuWidget>();
		// Exactly one of each on/off pair must be active, matching the SFX bus and playlist mute.
		Assert.Equal(new[] { sfx, !sfx, bgm, !bgm },
			new[] { menu.sfxOnGo.activeSelf, menu.sfxOffGo.activeSelf, menu.bgmOnGo.activeSelf, menu.bgmOffGo.activeSelf });
		Assert.Equal(!sfx, MasterAudio.GrabBusByName("SFX").isMuted);
		Assert.Equal(!bgm, MasterAudio.PlaylistsMuted);
	}

	[Fact]
	public void SettingsToggleMuteAudioAndLastAfterRestart()
	{
		Assert.Null(host.Press("ShowSetting"));
		AssertAudio(true, true);
		Assert.Null(host.Press("ToggleSFX"));
		AssertAudio(false, true);
		Assert.Null(host.Press("ToggleBGM"));
		AssertAudio(false, false);
		Restart();
		Assert.True(MasterAudio.GrabBusByName("SFX").isMuted);
		Assert.True(MasterAudio.PlaylistsMuted);
		Assert.Null(host.Press("ShowSetting"));
		AssertAudio(false, false);
		Assert.Null(host.Press("ToggleSFX"));
		Assert.Null(host.Press("ToggleBGM"));
		AssertAudio(true, true);
	}

	[Fact]
	public void GiftByAdGivesCoinsAndCountsDownAnHour()
	{
		MainMenuWidget menu = host.Widget<MainMenuWidget>();
		Assert.Equal("GET NOW!", menu.giftTimeLabel1.text);
		Assert.Equal("Watch ad to get free 25 coins", menu.giftTimeLabel2.text);
		Assert.Null(host.Press("ShowGift"));
		// The ad reward lands one frame later: coins stay 0 until Engine.Step, then become 25.
		Assert.Contains("[ad]", Capture(() => Assert.Null(PressNow("GetGift"))));
		Assert.Equal(0, User.GetCoin());
		Engine.Step();
		Assert.Equal(25, User.GetCoin());
		Assert.Equal("25", host.Widget<UserWidget>().coinLabel.text);
		string first = menu.giftTimeLabel1.text;
		// The timer shows one hour less the one or two seconds that have already run.
		Assert.Matches("^00:59:5[89]$", first);
		Assert.Equal(first, menu.giftTimeLabel2.text);
		Assert.Equal("nothing happened: GetGift is off", host.Press("GetGift"));
		host.Wait(1.5f);
		// 1.5 s later the label is exactly one second lower, for example 00:59:59 to 00:59:58.
		Assert.Equal((TimeSpan.Parse(first) - TimeSpan.FromSeconds(1)).ToString(@"hh\:mm\:ss"), menu.giftTimeLabel2.text);
		// The countdown and the disabled button both survive a restart.
		Restart();
		menu = host.Widget<MainMenuWidget>();
		Assert.StartsWith("00:59:", menu.giftTimeLabel1.text);
		Assert.False(menu.getGiftButton.isEnabled);
		Assert.Equal(25, User.GetCoin());
	}

	[Fact]
	public void GiftWithNoAdsIsFreeWithoutAnAd()
	{
		OwnNoAds();
		// The menu is reopened after the no-ads balance is written, and the labels read next come
		// from that menu.
		Assert.Null(host.Press("CharacterSelect"));
		Assert.Null(host.Press("Back"));
		MainMenuWidget menu = host.Widget<MainMenuWidget>();
		Assert.Equal("GET NOW!", menu.giftTimeLabel1.text);
		Assert.Equal("Free 25 coins", menu.giftTimeLabel2.text);
		Assert.Null(host.Press("ShowGift"));
		Assert.DoesNotContain("[ad]", Capture(() => Assert.Null(PressNow("GetGift"))));
		Assert.Equal(25, User.GetCoin());
		Assert.False(menu.getGiftButton.isEnabled);
	}

	[Fact]
	public void CharactersListCentreUnlockByCoinsAndBackToLastUnlocked()
	{
		// 40 coins pay for Wizard's 30, leaving 10.
		User.AddCoin(40);
		CharacterWidget widget = OpenCharacters();
		CharacterItem[] items = widget.GetComponentsInChildren<CharacterItem>();
		Assert.Equal(Names, items.Select(i => i.nameLabel.text));
		Assert.Equal(Names.Select((n, i) => i > 0), items.Select(i => i.lockGo.activeSelf));
		Assert.Equal("Knight", widget.nameLabel.text);
		Assert.True(widget.unlockedGo.activeSelf);
		Assert.True(host.Select(2));
		Assert.Equal("Wizard", widget.nameLabel.text);
		// Centring a character shows it at home even while it is locked.
		Assert.Equal("Wizard", HomeModel());
		Assert.Null(host.Press("Unlock"));
		Assert.Equal(10, User.GetCoin());
		Assert.Equal("10", host.Widget<UserWidget>().coinLabel.text);
		Assert.False(items[1].lockGo.activeSelf);
		Assert.True(widget.unlockedGo.activeSelf);
		Assert.True(host.Select(1));
		Assert.Equal("knight", User.GetCurrentBlockyId());
		Assert.Equal("Knight", HomeModel());
		Assert.True(host.Select(2));
		Assert.True(host.Select(3));
		Assert.Equal("Ninja", HomeModel());
		// Back keeps the last unlocked character that was centred, wizard, not the locked Ninja
		// shown last.
		Assert.Null(host.Press("Back"));
		Assert.NotNull(host.Widget<MainMenuWidget>());
		Assert.Equal("wizard", User.GetCurrentBlockyId());
		Assert.Equal("Wizard", HomeModel());
		Restart();
		Assert.Equal("Wizard", HomeModel());
		Assert.Equal(10, User.GetCoin());
	}

	[Fact]
	public void UnlockRulesForEachMethod()
	{
		// 29 coins are one short of Wizard's 30, and 4 kills are one short of Viking's 5.
		User.AddCoin(29);
		User.KillMonster(4);
		CharacterWidget widget = OpenCharacters();
		CharacterItem[] items = widget.GetComponentsInChildren<CharacterItem>();

		Centre(2);
		Assert.True(widget.unlockUseCoinGo.activeSelf);
		Assert.Equal("30", widget.unlockCoinLabel.text);
		Assert.Equal("nothing happened: Unlock is off", host.Press("Unlock"));
		User.AddCoin(1);
		Centre(2);
		Assert.True(UnlockOn(widget));
		Assert.Null(host.Press("Unlock"));
		Assert.Equal(0, User.GetCoin());
		Assert.True(User.HasUnlockBlockyId("wizard"));

		Centre(4);
		Assert.True(widget.unlockKillMonsterGo.activeSelf);
		Assert.Equal("4 / 5", widget.unlockMonsterLabel.text);
		Assert.False(UnlockOn(widget));
		User.KillMonster(2);
		Centre(4);
		// Six kills still read 5 / 5, because the count shown stops at the requirement.
		Assert.Equal("5 / 5", widget.unlockMonsterLabel.text);
		Assert.Null(host.Press("Unlock"));
		Assert.True(User.HasUnlockBlockyId("viking"));

		Centre(3);
		Assert.True(widget.unlockWatchAdGo.activeSelf);
		// The watch-ad unlock completes one frame after the press.
		Assert.Null(PressNow("Unlock"));
		Assert.False(User.HasUnlockBlockyId("ninja"));
		Engine.Step();
		Assert.True(User.HasUnlockBlockyId("ninja"));
		Assert.False(items[2].lockGo.activeSelf);

		Centre(5);
		Assert.True(widget.unlockLikeFBGo.activeSelf);
		Assert.Contains("[url]", Capture(() => Assert.Null(PressNow("Unlock"))));
		Assert.True(User.HasUnlockBlockyId("pirate"));

		Centre(6);
		Assert.True(widget.unlockBuyGo.activeSelf);
		// Buying shows the loading widget, which closes within 0.2 s with no purchase made: Robot
		// stays locked and no-ads stays off.
		Assert.Null(PressNow("Unlock"));
		Assert.NotNull(host.Widget<LoadingWidget>());
		host.Wait(0.2f);
		Assert.Null(host.Widget<LoadingWidget>());
		Assert.False(User.HasUnlockBlockyId("robot"));
		Assert.True(items[5].lockGo.activeSelf);
		Assert.False(User.IsNoAd());

		Centre(7);
		Assert.True(widget.unlockKeepItemGo.activeSelf);
		Assert.False(UnlockOn(widget));
		// The keep-item unlock stays off, so the press returns a message and Ghost stays locked.
		Assert.NotNull(host.Press("Unlock"));
		Assert.False(User.HasUnlockBlockyId("ghost"));
	}

	void Die()
	{
		// Swipes along a path that kills the player, then waits up to 15 s for the exit button.
		host.Swipe("up");
		host.Wait(2f);
		host.Swipe("right");
		WaitFor(() => host.Widget<GamePlayWidget>().exitGo.activeSelf, 15f);
	}

	[Fact]
	public void NewBestScoreAtGameOverIsSavedAndReported()
	{
		User.SetBestScore(3);
		Play();
		User.AddScore(7);
		Die();
		Assert.Equal(7, User.GetBestScore());
		Assert.Null(host.Press("Exit"));
		WaitFor(() => host.Widget<MainMenuWidget>() != null && host.Widget<LoadingWidget>() == null, 5f);
		Assert.Equal("7", host.Widget<UserWidget>().scoreLabel.text);
		// Carriage returns are removed so the check holds with either line ending.
		Assert.Contains("[leaderboard] best_score: 7\n", Capture(() => Assert.Null(host.Press("ShowLeaderboard"))).Replace("\r", ""));
		Restart();
		Assert.Equal(7, User.GetBestScore());
		// No score is left waiting to be sent.
		Assert.Equal(0, User.GetHighScoreKeeper());
	}

	[Fact]
	public void FailedScoreReportIsKeptAndSentAfterNextSignIn()
	{
		// With no active social platform the report is not sent and 42 is kept; the sign-in after
		// restart sends it and clears the keeper.
		Social.Active = null;
		Singleton<GameCenterManager>.Instance.ReportScore(42);
		Assert.Equal(42, User.GetHighScoreKeeper());
		Restart();
		Assert.Equal(0, User.GetHighScoreKeeper());
		Assert.Contains("[leaderboard] best_score: 42\n", Capture(() => Assert.Null(host.Press("ShowLeaderboard"))).Replace("\r", ""));
	}

	[Fact]
	public void MessageWidgetShowsItsMessageWhenOpened()
	{
		GameObject manager = Singleton<WidgetManager>.Instance.gameObject;
		GameObject prefab = Resources.Load("Widgets/MessageWidget", typeof(GameObject)) as GameObject;
		// Built from the prefab under the widget manager; the message is set before Init, which
		// shows it.
		MessageWidget widget = NGUITools.AddChild(manager, prefab).GetComponent<MessageWidget>();
		widget.SetMessage("No connection");
		widget.Init();
		Assert.Same(widget, host.Widget<MessageWidget>());
		Assert.Equal("No connection", widget.messageLabel.text);
	}

	[Fact]
	public void RestorePurchasesAsksTheStoreAndRestoresNothing()
	{
		bool? finished = null;
		StoreEvents.OnRestoreTransactionsFinished += ok => finished = ok;
		// The store answers only after the press returns: finished is null at once and becomes
		// true within 0.1 s.
		Assert.Null(PressNow("RestoreInApp"));
		Assert.Null(finished);
		host.Wait(0.1f);
		Assert.True(finished);
		Assert.False(User.IsNoAd());
	}
}
