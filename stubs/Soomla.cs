// Stand-in for the Soomla store plug-in (com.soomla.unity): a billing service that answers "not paid / not owned".
using System;
using System.Collections.Generic;

namespace com.soomla.unity
{
	public interface IStoreAssets { }

	public class VirtualCurrency { }
	public class VirtualGood { }
	public class VirtualCurrencyPack { }

	public class VirtualCategory
	{
		public VirtualCategory(string name, List<string> goodItemIds) { }
	}

	public class MarketItem
	{
		public enum Consumable { NONCONSUMABLE }
		public Consumable consumable;
		public double Price;

		public MarketItem(string productId, Consumable consumable, double price)
		{
			this.consumable = consumable;
			Price = price;
		}
	}

	public class PurchaseType { }

	public class PurchaseWithMarket : PurchaseType
	{
		public MarketItem MarketItem;
		public PurchaseWithMarket(MarketItem marketItem) { MarketItem = marketItem; }
	}

	public class PurchasableVirtualItem
	{
		public string Name;
		public string ItemId;
		public PurchaseType PurchaseType;
	}

	public class NonConsumableItem : PurchasableVirtualItem
	{
		public NonConsumableItem(string name, string description, string itemId, PurchaseType purchaseType)
		{
			Name = name;
			ItemId = itemId;
			PurchaseType = purchaseType;
		}
	}

	public static class Events
	{
		public static Action<PurchasableVirtualItem> OnItemPurchased;
	}

	public static class StoreController
	{
		/// <summary>
		/// Initialize does nothing in this stub, so the given store assets are never read; Soomla's
		/// StoreController sets up the store from them.
		/// </summary>
		public static void Initialize(IStoreAssets storeAssets) { }
		public static void StartIabServiceInBg() { }
		public static void StopIabServiceInBg() { }
	}

	public static class StoreInventory
	{
		static readonly HashSet<string> owned = new HashSet<string>();

		public static bool NonConsumableItemExists(string itemId) { return owned.Contains(itemId); }
		public static int GetItemBalance(string itemId) { return owned.Contains(itemId) ? 1 : 0; }
		// No billing here: a purchase never completes.
		public static void BuyItem(string itemId) { }
		public static void RemoveNonConsumableItem(string itemId) { owned.Remove(itemId); }

		// Tests only (never called by src/ or host/): marks an item bought as a completed purchase would.
		public static void GiveForTest(PurchasableVirtualItem item)
		{
			owned.Add(item.ItemId);
			if (Events.OnItemPurchased != null) Events.OnItemPurchased(item);
		}
	}
}
