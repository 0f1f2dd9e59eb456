// Stand-in for Soomla Store (in-app billing): always unpaid; purchases end cancelled, restore finds nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store {
	public abstract class PurchaseType {
	}

	public class PurchaseWithMarket : PurchaseType {
		public string ProductId;
		public double Price;

		public PurchaseWithMarket (string productId, double price) {
			ProductId = productId;
			Price = price;
		}
	}

	public class PurchasableVirtualItem {
		// Every item defined so far, by id (definitions, like the game's static asset fields: kept across resets).
		internal static readonly Dictionary<string, PurchasableVirtualItem> defined = new Dictionary<string, PurchasableVirtualItem>();

		public string ItemId;
		public string Name;
		public string Description;
		public PurchaseType PurchaseType;

		public PurchasableVirtualItem (string name, string description, string itemId, PurchaseType purchaseType) {
			Name = name;
			Description = description;
			ItemId = itemId;
			PurchaseType = purchaseType;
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
			PurchasableVirtualItem item = PurchasableVirtualItem.Find(itemId);
			StoreLater.Run(() => StoreEvents.MarketPurchaseCancelled(item));
		}

		public static int GetItemBalance (string itemId) {
			int balance;
			return balances.TryGetValue(itemId, out balance) ? balance : 0;
		}

		// For tests only: the store never gives anything by itself.
		public static void GiveItem (string itemId, int amount) {
			balances[itemId] = GetItemBalance(itemId) + amount;
		}
	}

	public static class SoomlaStore {
		public static void StartIabServiceInBg () { }
		public static void StopIabServiceInBg () { }

		public static void RestoreTransactions () {
			StoreLater.Run(() => StoreEvents.RestoreTransactionsFinished(true));
		}
	}

	// Runs queued store callbacks in its Update on a frame after they were queued.
	internal class StoreLater : MonoBehaviour {
		static StoreLater runner;
		static readonly List<KeyValuePair<int, Action>> queue = new List<KeyValuePair<int, Action>>();

		static StoreLater () {
			Engine.OnReset += () => { queue.Clear(); runner = null; };
		}

		internal static void Run (Action action) {
			if (runner == null) {
				GameObject go = new GameObject("StoreLater");
				DontDestroyOnLoad(go);
				runner = go.AddComponent<StoreLater>();
			}
			queue.Add(new KeyValuePair<int, Action>(Time.frameCount, action));
		}

		void Update () {
			List<KeyValuePair<int, Action>> due = queue.FindAll(e => e.Key < Time.frameCount);
			queue.RemoveAll(e => e.Key < Time.frameCount);
			foreach (KeyValuePair<int, Action> e in due) e.Value();
		}
	}
}
