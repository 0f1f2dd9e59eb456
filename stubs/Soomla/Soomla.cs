// Stand-in for Soomla Store (in-app billing): always unpaid; purchases end cancelled, restore finds nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store {
	public abstract class PurchaseType {
	}

	public class PurchaseWithMarket : PurchaseType {
		public PurchaseWithMarket (string productId, double price) { }
	}

	public class PurchasableVirtualItem {
		// Every item defined so far, by id (definitions, like the game's static asset fields: kept across resets).
		internal static readonly Dictionary<string, PurchasableVirtualItem> defined = new Dictionary<string, PurchasableVirtualItem>();

		public string ItemId;

		public PurchasableVirtualItem (string name, string description, string itemId, PurchaseType purchaseType) {
			ItemId = itemId;
			defined[itemId] = this;
		}

		internal static PurchasableVirtualItem Find (string itemId) {
			PurchasableVirtualItem item;
			if (defined.TryGetValue(itemId, out item)) return item;
			return new PurchasableVirtualItem(itemId, "", itemId, null);
		}
	}

	public class LifetimeVG : PurchasableVirtualItem {
		public LifetimeVG (string name, string description, string itemId, PurchaseType purchaseType)
			: base(name, description, itemId, purchaseType) { }
	}

	public static class StoreEvents {
#pragma warning disable CS0414 // nothing is ever sold, so OnMarketPurchase is never raised
		public static event Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
#pragma warning restore CS0414
		public static event Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
		public static event Action<bool> OnRestoreTransactionsFinished;

		static StoreEvents () {
			Engine.OnReset += () => { OnMarketPurchase = null; OnMarketPurchaseCancelled = null; OnRestoreTransactionsFinished = null; };
		}

		internal static void MarketPurchaseCancelled (PurchasableVirtualItem item) {
			if (OnMarketPurchaseCancelled != null) OnMarketPurchaseCancelled(item);
		}

		internal static void RestoreTransactionsFinished (bool success) {
			if (OnRestoreTransactionsFinished != null) OnRestoreTransactionsFinished(success);
		}
	}

	public static class StoreInventory {
		static readonly Dictionary<string, int> balances = new Dictionary<string, int>();

		static StoreInventory () {
			Engine.OnReset += () => balances.Clear();
		}

		// Nothing is ever sold: the purchase is cancelled on a later frame.
		public static void BuyItem (string itemId) {
			// An id never defined gets a made-up item here, while Soomla's BuyItem throws for an
			// unknown id.
			PurchasableVirtualItem item = PurchasableVirtualItem.Find(itemId);
			Engine.Schedule(() => StoreEvents.MarketPurchaseCancelled(item));
		}

		public static int GetItemBalance (string itemId) {
			int balance;
			// No balance is ever stored here, so every id reads 0.
			return balances.TryGetValue(itemId, out balance) ? balance : 0;
		}
	}

	public static class SoomlaStore {
		public static void StartIabServiceInBg () { }
		public static void StopIabServiceInBg () { }

		public static void RestoreTransactions () {
			// This always reports success a frame later and restores nothing, while Soomla asks
			// the store for owned items.
			Engine.Schedule(() => StoreEvents.RestoreTransactionsFinished(true));
		}
	}
}
