/*
 * Holds the player's counters and settings in memory, loads them from PlayerPrefs in Awake, and
 * writes the whole set back through SaveUserData whenever a persisted value changes. Most setters
 * do nothing when the value is unchanged; otherwise they store it, save it if it persists, and
 * then raise their OnUpdate event with the new value. Score, weapon count and key are never saved,
 * and ResetGamePlayData clears them. listBlocky must be filled before Awake, because the unlocked
 * ids and the current choice are checked against it there; if it is empty, nothing is unlocked by
 * default and the current id becomes null.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Soomla.Store;
using DarkTonic.MasterAudio;

/// <summary>
/// The player's data. Coins, best score, bonus points, kills, the pending high score, the chosen
/// and unlocked characters, the audio settings and the gift clock persist through PlayerPrefs;
/// score, weapons and key last one run.
/// </summary>
public class UserManager : Singleton<UserManager> {

	private const string KEY_COIN = "Coin";
	private const string KEY_BEST_SCORE = "BestScore";
	private const string KEY_BONUS_POINT = "BonusPoint";
	private const string KEY_KILL_MONSTER = "KillMonster";
	private const string KEY_HIGH_SCORE_KEEPER = "HighScoreKeeper";
	private const string KEY_CURRENT_BLOCKY_ID = "CurrentBlockyId";
	private const string KEY_UNLOCKED_BLOCKY_IDS = "UnlockedBlockyIds";
	private const string KEY_SFX_ON = "IsSfxOn";
	private const string KEY_BGM_ON = "IsBgmOn";
	private const string KEY_GIFT_START_TIME = "GiftStartTime";

	public const int GIFT_COIN = 25;

	public List<BlockyObject> listBlocky = new List<BlockyObject> ();
	public int weaponCurrent;
	public int weaponMax = 3;

	public event Action<int> OnUpdateCoin;
	public event Action<int> OnUpdateBestScore;
	public event Action<int> OnUpdateScore;
	public event Action<int> OnUpdateWeapon;
	public event Action<int> OnUpdateBonusPoint;
	public event Action<bool> OnUpdateKey;

	private int coin;
	private int bestScore;
	private int bonusPoint;
	private int killMonster;
	private long highScoreKeeper;
	private string currentBlockyId;
	private List<string> listUnlockedBlockyId = new List<string> ();
	private bool isSfxOn;
	private bool isBgmOn;
	private DateTime giftStartTime;

	private int score;
	private bool hasKey;

	void Awake () {
		DontDestroyOnLoad (gameObject);
		LoadUserData ();
	}

	void Start () {
		ApplyAudio ();
	}

	#region Save Load
	private void LoadUserData () {
		coin = PlayerPrefs.GetInt (KEY_COIN, 0);
		bestScore = PlayerPrefs.GetInt (KEY_BEST_SCORE, 0);
		bonusPoint = PlayerPrefs.GetInt (KEY_BONUS_POINT, 0);
		killMonster = PlayerPrefs.GetInt (KEY_KILL_MONSTER, 0);
		// The high score is stored as a string because PlayerPrefs has no long setter. If the
		// stored text is not a number, TryParse leaves it at 0.
		long.TryParse (PlayerPrefs.GetString (KEY_HIGH_SCORE_KEEPER, "0"), out highScoreKeeper);
		isSfxOn = PlayerPrefs.GetInt (KEY_SFX_ON, 1) == 1;
		isBgmOn = PlayerPrefs.GetInt (KEY_BGM_ON, 1) == 1;

		// A new player's gift is ready at once.
		long ticks;
		long.TryParse (PlayerPrefs.GetString (KEY_GIFT_START_TIME, "0"), out ticks);
		// The ticks are clamped so the DateTime constructor cannot throw. A negative stored value
		// gives MinValue, and one above MaxValue.Ticks gives MaxValue.
		giftStartTime = new DateTime (Math.Max (0L, Math.Min (ticks, DateTime.MaxValue.Ticks)), DateTimeKind.Utc);

		listUnlockedBlockyId = new List<string> ();
		// Splitting an empty string yields one empty id, which the length check skips, and
		// duplicates are dropped. For example, "a,,b,a" loads as [a, b].
		foreach (string id in PlayerPrefs.GetString (KEY_UNLOCKED_BLOCKY_IDS, "").Split (',')) {
			if (id.Length > 0 && !listUnlockedBlockyId.Contains (id))
				listUnlockedBlockyId.Add (id);
		}
		// The first character is free; a saved choice that is unknown or still locked falls back to it.
		BlockyObject first = GetBlockyObject (null);
		string firstId = first != null ? first.blockyData.blockyId : null;
		if (firstId != null && !listUnlockedBlockyId.Contains (firstId))
			listUnlockedBlockyId.Insert (0, firstId);
		currentBlockyId = PlayerPrefs.GetString (KEY_CURRENT_BLOCKY_ID, "");
		if (GetBlockyObject (currentBlockyId) == null || !HasUnlockBlockyId (currentBlockyId))
			currentBlockyId = firstId;
	}

	public void SaveUserData () {
		PlayerPrefs.SetInt (KEY_COIN, coin);
		PlayerPrefs.SetInt (KEY_BEST_SCORE, bestScore);
		PlayerPrefs.SetInt (KEY_BONUS_POINT, bonusPoint);
		PlayerPrefs.SetInt (KEY_KILL_MONSTER, killMonster);
		PlayerPrefs.SetString (KEY_HIGH_SCORE_KEEPER, highScoreKeeper.ToString ());
		// currentBlockyId is null when listBlocky has no character, and PlayerPrefs is given ""
		// instead.
		PlayerPrefs.SetString (KEY_CURRENT_BLOCKY_ID, currentBlockyId ?? "");
		// The ids are comma-joined, which the Split in LoadUserData reverses.
		PlayerPrefs.SetString (KEY_UNLOCKED_BLOCKY_IDS, string.Join (",", listUnlockedBlockyId.ToArray ()));
		PlayerPrefs.SetInt (KEY_SFX_ON, isSfxOn ? 1 : 0);
		PlayerPrefs.SetInt (KEY_BGM_ON, isBgmOn ? 1 : 0);
		PlayerPrefs.SetString (KEY_GIFT_START_TIME, giftStartTime.Ticks.ToString ());
		PlayerPrefs.Save ();
	}

	private void ApplyAudio () {
		if (isSfxOn)
			MasterAudio.UnmuteBus ("SFX");
		else
			MasterAudio.MuteBus ("SFX");
		if (isBgmOn)
			MasterAudio.UnmutePlaylist ();
		else
			MasterAudio.MutePlaylist ();
	}
	#endregion

	#region Coin
	public int GetCoin () {
		return coin;
	}

	public void AddCoin (int amount) {
		SetCoin (coin + amount);
	}

	/// <summary>
	/// Spends amount coins; false, and nothing spent, when there are not enough.
	/// </summary>
	public bool UseCoin (int amount) {
		// For example, with 10 coins, UseCoin(15) returns false and keeps 10, while UseCoin(10)
		// leaves 0, saves, and raises OnUpdateCoin.
		if (amount > coin)
			return false;
		SetCoin (coin - amount);
		return true;
	}

	private void SetCoin (int value) {
		// The early return means AddCoin(0) neither saves nor raises OnUpdateCoin.
		if (coin == value)
			return;
		coin = value;
		SaveUserData ();
		if (OnUpdateCoin != null)
			OnUpdateCoin (coin);
	}
	#endregion

	#region Score
	public int GetScore () {
		return score;
	}

	public void AddScore (int amount) {
		SetScore (score + amount);
	}

	private void SetScore (int value) {
		if (score == value)
			return;
		// Score is kept for the current run only, so SaveUserData is not called here.
		score = value;
		if (OnUpdateScore != null)
			OnUpdateScore (score);
	}

	public int GetBestScore () {
		return bestScore;
	}

	/// <summary>
	/// Any value is stored, lower or higher; this method does not compare it with the current best.
	/// </summary>
	public void SetBestScore (int value) {
		if (bestScore == value)
			return;
		bestScore = value;
		SaveUserData ();
		if (OnUpdateBestScore != null)
			OnUpdateBestScore (bestScore);
	}

	/// <summary>
	/// A best score whose upload failed, 0 for none.
	/// </summary>
	public long GetHighScoreKeeper () {
		return highScoreKeeper;
	}

	public void SetHighScoreKeeper (long value) {
		// This saves even when the value is unchanged, and raises no event.
		highScoreKeeper = value;
		SaveUserData ();
	}
	#endregion

	#region Bonus Point
	public int GetBonusPoint () {
		return bonusPoint;
	}

	public void AddBonusPoint (int amount) {
		SetBonusPoint (bonusPoint + amount);
	}

	public void ResetBonusPoint () {
		SetBonusPoint (0);
	}

	private void SetBonusPoint (int value) {
		if (bonusPoint == value)
			return;
		bonusPoint = value;
		SaveUserData ();
		if (OnUpdateBonusPoint != null)
			OnUpdateBonusPoint (bonusPoint);
	}
	#endregion

	#region Weapon Key Monster
	public void AddWeapon (int amount) {
		// The count is capped at weaponMax. For example, with 2 weapons, AddWeapon(5) gives 3.
		// UseWeapon at 0 stays at 0 and raises no event.
		SetWeapon (Mathf.Min (weaponCurrent + amount, weaponMax));
	}

	public void UseWeapon () {
		SetWeapon (Mathf.Max (weaponCurrent - 1, 0));
	}

	public bool IsEmptyWeapon () {
		return weaponCurrent <= 0;
	}

	private void SetWeapon (int value) {
		if (weaponCurrent == value)
			return;
		weaponCurrent = value;
		if (OnUpdateWeapon != null)
			OnUpdateWeapon (weaponCurrent);
	}

	public void SetKey (bool value) {
		if (hasKey == value)
			return;
		hasKey = value;
		if (OnUpdateKey != null)
			OnUpdateKey (hasKey);
	}

	public void KillMonster (int amount) {
		// This saves on every call and raises no event.
		killMonster += amount;
		SaveUserData ();
	}

	public int GetKillMonster () {
		return killMonster;
	}

	/// <summary>
	/// A new run: no score, weapons or key.
	/// </summary>
	public void ResetGamePlayData () {
		// Each setter raises its event only if the value actually changes.
		SetScore (0);
		SetWeapon (0);
		SetKey (false);
	}
	#endregion

	#region Blocky
	public string GetCurrentBlockyId () {
		return currentBlockyId;
	}

	/// <summary>
	/// Ignores an id that names no character.
	/// </summary>
	public void SetCurrentBlockyId (string id) {
		// Only existence is checked, not whether the character is unlocked;
		// IsUnlockedCurrentBlockyId tells that.
		if (id == null || GetBlockyObject (id) == null)
			return;
		currentBlockyId = id;
		SaveUserData ();
	}

	public BlockyObject GetCurrentBlockyObject () {
		BlockyObject obj = GetBlockyObject (currentBlockyId);
		// If the current id names no character, the first one is used; with no characters at all,
		// the result is null.
		return obj != null ? obj : GetBlockyObject (null);
	}

	/// <summary>
	/// The character with that id; a null id gives the first one.
	/// </summary>
	private BlockyObject GetBlockyObject (string id) {
		if (listBlocky == null)
			return null;
		foreach (BlockyObject obj in listBlocky) {
			// Null entries are skipped, so a null id returns the first non-null character.
			if (obj != null && (id == null || obj.blockyData.blockyId == id))
				return obj;
		}
		return null;
	}

	public bool HasUnlockBlockyId (string id) {
		return id != null && listUnlockedBlockyId.Contains (id);
	}

	public bool IsUnlockedCurrentBlockyId () {
		return HasUnlockBlockyId (currentBlockyId);
	}

	public void UnlockBlocky (BlockyObject obj) {
		string id = obj.blockyData.blockyId;
		if (HasUnlockBlockyId (id))
			return;
		listUnlockedBlockyId.Add (id);
		SaveUserData ();
	}
	#endregion

	#region Setting
	public bool GetIsSfxOn () {
		return isSfxOn;
	}

	public void SetIsSfxOn (bool value) {
		// This only stores and saves the setting; MasterAudio is touched only by ApplyAudio in
		// Start.
		isSfxOn = value;
		SaveUserData ();
	}

	public bool GetIsBgmOn () {
		return isBgmOn;
	}

	public void SetIsBgmOn (bool value) {
		isBgmOn = value;
		SaveUserData ();
	}
	#endregion

	#region Gift
	public DateTime GetGiftStartTime () {
		return giftStartTime;
	}

	public void GetGift () {
		// The time is stamped in UTC. This method does not check whether the gift is due; callers
		// compare against GetGiftStartTime. AddCoin has already saved, and this saves again with
		// the new time.
		giftStartTime = DateTime.UtcNow;
		AddCoin (GIFT_COIN);
		SaveUserData ();
	}

	public bool IsNoAd () {
		// The player counts as having no ads while the store holds any balance of the no-ads
		// lifetime item.
		return StoreInventory.GetItemBalance (WonderDungeonIAPAsset.NO_ADS_LTVG.ItemId) > 0;
	}
	#endregion
}
