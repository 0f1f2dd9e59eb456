/*
 * Character-select screen that builds one scrollable item per blocky. Whenever a different item
 * ends up centered, it previews that blocky, makes it current and shows how it unlocks. The first
 * onCenter callback selects the saved current blocky and closes the loading widget. Unlock acts on
 * the shown blocky's unlock method: coin and kill-count unlocks finish at once, while ad and store
 * unlocks finish in OnWatchAdComplete and OnMarketPurchase. Back restores the blocky that was
 * current before the player browsed onto locked ones.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using Soomla.Store;
public class CharacterWidget : BaseWidget
{
	public UILabel nameLabel;
	public UICenterOnChild centerOnChild;
	public UIGrid grid;
	public UIScrollView scrollView;
	public GameObject prefabCharacterItem;

	public GameObject unlockUseCoinGo;
	public GameObject unlockWatchAdGo;
	public GameObject unlockKeepItemGo;
	public GameObject unlockKillMonsterGo;
	public GameObject unlockLikeFBGo;
	public GameObject unlockBuyGo;

	public UILabel unlockCoinLabel;
	public UILabel unlockItemLabel;
	public UILabel unlockMonsterLabel;
	public UILabel unlockBuyLabel;

	public GameObject unlockButtonGo;
	public GameObject unlockedGo;

	private UserManager userManager;

	/// <summary>
	/// Holds one item per entry of userManager.listBlocky, in the same order; items are found by
	/// matching blockyId.
	/// </summary>
	private List<CharacterItem> listCharacterItem = new List<CharacterItem>();
	/// <summary>
	/// Holds the last object reported by onCenter; OnCenterFinished reads its CharacterItem, so a
	/// center must have happened first.
	/// </summary>
	private GameObject selectCharacterItemGo;
	/// <summary>
	/// Becomes true on the first onCenter, so the jump to the saved current blocky happens once per
	/// widget.
	/// </summary>
	private bool isScrollToDefault = false;
	/// <summary>
	/// Holds the id that was current and unlocked before the selection moved onto a locked blocky;
	/// Back restores it.
	/// </summary>
	private string lastCurrentBlockyId;

	/// <summary>
	/// Holds the blocky shown by ShowDetail; Unlock, UpdateUnlockBlocky and the ad and purchase
	/// callbacks all act on it.
	/// </summary>
	private BlockyObject currentBlockyObj;

	public override void OnInitWidget()
	{
		userManager = Singleton<UserManager>.Instance;
		foreach(BlockyObject blockyObject in userManager.listBlocky)
		{
			// NGUITools.AddChild parents each prefab under the grid; repositionNow then lays out
			// all items together.
			GameObject obj = NGUITools.AddChild(grid.gameObject, prefabCharacterItem);
			CharacterItem characterItem = obj.GetComponent<CharacterItem>();
			characterItem.Init(blockyObject);
			listCharacterItem.Add(characterItem);
		}
		grid.repositionNow = true;

		centerOnChild.onCenter += OnCenterCallback;
		centerOnChild.onFinished += OnCenterFinished;


		// The store events and billing service started here are undone in OnDestroyWidget, so the
		// two lists must stay paired.
		StoreEvents.OnMarketPurchase += OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled += OnMarketPurchaseCancelled;
		SoomlaStore.StartIabServiceInBg();
	}

	public override void OnDestroyWidget()
	{
		centerOnChild.onCenter -= OnCenterCallback;
		centerOnChild.onFinished -= OnCenterFinished;

		StoreEvents.OnMarketPurchase -= OnMarketPurchase;
		StoreEvents.OnMarketPurchaseCancelled -= OnMarketPurchaseCancelled;
		SoomlaStore.StopIabServiceInBg();
	}

	private void OnCenterCallback(GameObject centeredObject)
	{
		selectCharacterItemGo = centeredObject;

		if(isScrollToDefault == false)
		{
			isScrollToDefault = true;
			// Finds the item of the saved current blocky and sends it OnClick, as a tap would,
			// before showing its details.
			CharacterItem characterItem = listCharacterItem.Find(x => x.blockyObject.blockyData.blockyId == userManager.GetCurrentBlockyId());
			characterItem.SendMessage("OnClick");
			ShowDetail(characterItem.blockyObject);

			Singleton<WidgetManager>.Instance.CloseLoadingWidgetWithDelay(1.5f);
		}
	}
	private void OnCenterFinished()
	{
		CharacterItem characterItem = selectCharacterItemGo.GetComponent<CharacterItem>();
		// Nothing happens when the centered blocky is already current, so recentering on the same
		// item changes nothing.
		if(userManager.GetCurrentBlockyId() != characterItem.blockyObject.blockyData.blockyId)
		{
			MasterAudio.PlaySound ("GateClose");
			ShowDetail(characterItem.blockyObject);
			Singleton<HomeBlocky>.Instance.CreateBlocky(characterItem.blockyObject);
			// Saves the previous id only when moving from an unlocked current blocky to a locked
			// one. Moving between locked blockies keeps the earlier id. This must run before
			// SetCurrentBlockyId overwrites the current id.
			if(userManager.HasUnlockBlockyId(characterItem.blockyObject.blockyData.blockyId) == false && userManager.IsUnlockedCurrentBlockyId() == true)
			{
				lastCurrentBlockyId = userManager.GetCurrentBlockyId();
			}
			userManager.SetCurrentBlockyId(characterItem.blockyObject.blockyData.blockyId);
		}
	}

	public void Back()
	{
		MasterAudio.PlaySound ("GetSword");
		// While browsing, a locked blocky may be current; it is swapped back and the home model is
		// rebuilt before the menu opens.
		if(userManager.IsUnlockedCurrentBlockyId() == false)
		{
			userManager.SetCurrentBlockyId(lastCurrentBlockyId);
			Singleton<HomeBlocky>.Instance.CreateBlocky(userManager.GetCurrentBlockyObject());
		}
		Singleton<WidgetManager>.Instance.ChangeWidgetState(WidgetState.MAIN_MENU);
	}

	void HideAllUnlockMethodGos()
	{
		unlockWatchAdGo.SetActive(false);
		unlockUseCoinGo.SetActive(false);
		unlockKeepItemGo.SetActive(false);
		unlockKillMonsterGo.SetActive(false);
		unlockLikeFBGo.SetActive(false);
		unlockBuyGo.SetActive(false);
	}
	/// <summary>
	/// Hides every unlock panel, shows only the one for this blocky's method and fills its label,
	/// then shows either the unlock button or the unlocked marker.
	/// </summary>
	void ShowDetail(BlockyObject blockObj)
	{
		HideAllUnlockMethodGos();

		currentBlockyObj = blockObj;

		nameLabel.text = blockObj.blockyData.blockyDisplayName;
		UnlockMethod unlockMethod = blockObj.blockyData.unlockMethod;
		int unlockAmount = blockObj.blockyData.unlockTargetAmount;


		if(unlockMethod == UnlockMethod.WATCH_AD)
		{
			unlockWatchAdGo.SetActive(true);
		}
		else if(unlockMethod == UnlockMethod.USE_COIN)
		{
			unlockUseCoinGo.SetActive(true);
			unlockCoinLabel.text = unlockAmount.ToString("N0");
		}
		else if(unlockMethod == UnlockMethod.KEEP_ITEM)
		{
			unlockKeepItemGo.SetActive(true);
		}
		else if(unlockMethod == UnlockMethod.KILL_MONSTER)
		{
			unlockKillMonsterGo.SetActive(true);
			int currentMonsterKilled = userManager.GetKillMonster();
			// Progress is capped at the target: 150 kills against a target of 100 shows 100 / 100.
			if(currentMonsterKilled > unlockAmount)
			{
				currentMonsterKilled = unlockAmount;
			}
			string monsterKilledString = currentMonsterKilled.ToString("N0") + " / " + unlockAmount.ToString("N0");
			unlockMonsterLabel.text = monsterKilledString;
		}
		else if(unlockMethod == UnlockMethod.LIKE_FB)
		{
			unlockLikeFBGo.SetActive(true);
		}
		else if(unlockMethod == UnlockMethod.BUY)
		{
			unlockBuyGo.SetActive(true);
		}

		if(userManager.HasUnlockBlockyId(blockObj.blockyData.blockyId) == true)
		{
			unlockButtonGo.SetActive(false);
			unlockedGo.SetActive(true);
		}
		else
		{
			unlockButtonGo.SetActive(true);
			unlockedGo.SetActive(false);
		}

		CheckCanUnlock(blockObj);
	}

	/// <summary>
	/// Refreshes the button and marker after an unlock, and passes the updated blocky to its list
	/// item.
	/// </summary>
	void UpdateUnlockBlocky()
	{
		if(userManager.HasUnlockBlockyId(currentBlockyObj.blockyData.blockyId) == true)
		{
			unlockButtonGo.SetActive(false);
			unlockedGo.SetActive(true);
		}
		else
		{
			unlockButtonGo.SetActive(true);
			unlockedGo.SetActive(false);
		}

		CharacterItem characterItem = listCharacterItem.Find(x => x.blockyObject.blockyData.blockyId == currentBlockyObj.blockyData.blockyId);
		characterItem.UpdateBlockyObject(currentBlockyObj);
	}

	/// <summary>
	/// Enables the unlock button when the method can go ahead now. Coin and kill-count methods need
	/// the player's total to reach unlockTargetAmount (200 coins against 150 passes). Ad, like and
	/// buy methods always pass, and any other method leaves the button disabled.
	/// </summary>
	void CheckCanUnlock(BlockyObject blockObj)
	{
		bool canUnlock = false;
		UnlockMethod unlockMethod = blockObj.blockyData.unlockMethod;
		if(unlockMethod == UnlockMethod.WATCH_AD)
		{
			canUnlock = true;
		}
		else if(unlockMethod == UnlockMethod.USE_COIN)
		{
			if(userManager.GetCoin() >= blockObj.blockyData.unlockTargetAmount)
			{
				canUnlock = true;
			}
		}
		else if(unlockMethod == UnlockMethod.KEEP_ITEM)
		{

		}
		else if(unlockMethod == UnlockMethod.KILL_MONSTER)
		{
			if(userManager.GetKillMonster() >= blockObj.blockyData.unlockTargetAmount)
			{
				canUnlock = true;
			}
		}
		else if(unlockMethod == UnlockMethod.LIKE_FB)
		{
			canUnlock = true;
		}
		else if(unlockMethod == UnlockMethod.BUY)
		{
			canUnlock = true;
		}
		
		if(canUnlock == false)
		{
			unlockButtonGo.GetComponent<UIButton>().isEnabled = false;
		}
		else
		{
			unlockButtonGo.GetComponent<UIButton>().isEnabled = true;
		}
	}

	/// <summary>
	/// Coin and kill-count unlocks recheck the amount here instead of relying on the button state;
	/// coins are spent before the unlock is recorded.
	/// </summary>
	public void Unlock()
	{
		MasterAudio.PlaySound ("CollectCoin");
		UnlockMethod unlockMethod = currentBlockyObj.blockyData.unlockMethod;
		int unlockAmount = currentBlockyObj.blockyData.unlockTargetAmount;

		if(unlockMethod == UnlockMethod.WATCH_AD)
		{
			// OnWatchAdComplete is passed by name as a string, so it has to keep that name.
			Singleton<AdManager>.Instance.ShowVideoAd(gameObject, "OnWatchAdComplete");
		}
		else if(unlockMethod == UnlockMethod.USE_COIN)
		{
			if(userManager.GetCoin() >= unlockAmount)
			{
				userManager.UseCoin(unlockAmount);
				UnlockCurrentBlocky();
			}
		}
		else if(unlockMethod == UnlockMethod.KEEP_ITEM)
		{
		}
		else if(unlockMethod == UnlockMethod.KILL_MONSTER)
		{
			if(userManager.GetKillMonster() >= unlockAmount)
			{
				UnlockCurrentBlocky();
			}
		}
		else if(unlockMethod == UnlockMethod.LIKE_FB)
		{
			// Opens a web page and unlocks at once, with no callback.
			Application.OpenURL("https://www.facebook.com/examplegamepage");
			UnlockCurrentBlocky();
		}
		else if(unlockMethod == UnlockMethod.BUY)
		{
			// Starts a store purchase and shows a loading widget, which OnMarketPurchase or
			// OnMarketPurchaseCancelled closes.
			StoreInventory.BuyItem(WonderDungeonIAPAsset.NO_ADS_LTVG.ItemId);
			Singleton<WidgetManager>.Instance.CreateInSceneLoadingWidget();
		}
	}

	void OnWatchAdComplete()
	{
		// Rechecks the method because the shown blocky may change while the ad plays.
		if(currentBlockyObj.blockyData.unlockMethod == UnlockMethod.WATCH_AD)
		{
			UnlockCurrentBlocky();
		}
	}

	/// <summary>
	/// Every unlock goes through here: record it, refresh the screen, then save.
	/// </summary>
	void UnlockCurrentBlocky()
	{
		userManager.UnlockBlocky(currentBlockyObj);
		UpdateUnlockBlocky();
		userManager.SaveUserData();
	}

	public void OnMarketPurchase (PurchasableVirtualItem pvi, string payload, Dictionary<string,string> extra)
	{
		// Only this item, bought while a BUY blocky is shown, unlocks; the loading widget closes
		// on every purchase event.
		if(pvi.ItemId == WonderDungeonIAPAsset.NO_ADS_LTVG.ItemId 
		   && currentBlockyObj.blockyData.unlockMethod == UnlockMethod.BUY)
		{
			UnlockCurrentBlocky();
		}
		Singleton<WidgetManager>.Instance.CloseInSceneLoadingWidget();
	}
	
	public void OnMarketPurchaseCancelled (PurchasableVirtualItem pvi)
	{
		Singleton<WidgetManager>.Instance.CloseInSceneLoadingWidget();
	}
}
