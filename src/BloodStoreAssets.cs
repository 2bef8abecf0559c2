using UnityEngine;
using System.Collections.Generic;
using com.soomla.unity;

public class BloodStoreAssets : IStoreAssets
{
	/// <summary>
	/// The same string serves as the item id, the market product id and the category entry, so
	/// changing it here changes all three.
	/// </summary>
	public const string MAPPACK1_ITEM_ID = "com.selnodex.bloodhonor.mappack1";
	public const string MAPPACK2_ITEM_ID = "com.selnodex.bloodhonor.mappack2";

    /// <summary>
    /// Non-consumable: bought once and kept; 0.99 is only the fallback price below, not what the
    /// store charges.
    /// </summary>
    public static NonConsumableItem MAPPACK1_ITEM = new NonConsumableItem(
		"Map pack 1" // name
		, "Contains World Domination, Pacific Theater and Eastern Front. It removes ads." // description
		, MAPPACK1_ITEM_ID // item id
		, new PurchaseWithMarket( // the way this item is purchased
			new MarketItem(
			// MarketItem takes 3 parameters
			// 1. The product Id.
			MAPPACK1_ITEM_ID
			// 2. Consumable (MarketItem.Consumable.CONSUMABLE / MarketItem.Consumable.NONCONSUMABLE / MarketItem.Consumable.SUBSCRIPTION) 
			, MarketItem.Consumable.NONCONSUMABLE
			// 3. The price as it will appear in the real store. This is "fallback data". We save this data only
			// for when we can't get the real price from the market.
			, 0.99))
		);
	
	public static NonConsumableItem MAPPACK2_ITEM = new NonConsumableItem(
		"Map pack 2" // name
		, "Contains European Theater, Home Front and Operation Overlord. It removes ads." // description
		, MAPPACK2_ITEM_ID // item id
		, new PurchaseWithMarket( // the way this item is purchased
			new MarketItem(
			// MarketItem takes 3 parameters
			// 1. The product Id.
			MAPPACK2_ITEM_ID
			// 2. Consumable (MarketItem.Consumable.CONSUMABLE / MarketItem.Consumable.NONCONSUMABLE / MarketItem.Consumable.SUBSCRIPTION) 
			, MarketItem.Consumable.NONCONSUMABLE 
			// 3. The price as it will appear in the real store. This is "fallback data". We save this data only
			// for when we can't get the real price from the market.
			, 0.99))
		);
	
        // Categories

	public static VirtualCategory GENERAL_CATEGORY = new VirtualCategory(
		"General", new List<string>( new string[] { 
			MAPPACK1_ITEM_ID ,
			MAPPACK2_ITEM_ID 
		} )
	);
	
	/// <summary>
	/// The store library reads this version through IStoreAssets.
	/// </summary>
	public int GetVersion() { return 16; }

    /** IStoreAssets implemetation **/

    public VirtualCurrency[] GetCurrencies()
    {
        // Only the two map packs are sold; empty arrays rather than null report no currencies,
        // goods or currency packs.
        return new VirtualCurrency[]{};
    }

    public VirtualGood[] GetGoods()
    {
     	return new VirtualGood[] {};
    }

    public VirtualCurrencyPack[] GetCurrencyPacks()
    {
        return new VirtualCurrencyPack[] {};
    }

    public VirtualCategory[] GetCategories() 
    { 
        // GENERAL_CATEGORY is the only category and lists both pack ids.
        return new VirtualCategory[]{ GENERAL_CATEGORY } ;
    }

	public NonConsumableItem[] GetNonConsumableItems()
	{
		// Each pack appears once here and once in GENERAL_CATEGORY.
		return new NonConsumableItem[] {
			MAPPACK1_ITEM,
			MAPPACK2_ITEM,
		};
	}
}
