using Soomla.Store;

/// <summary>
/// The store's goods. Buying the no-ads item also unlocks the character sold for it.
/// </summary>
public class WonderDungeonIAPAsset {

	public const string NO_ADS_PRODUCT_ID = "no_ads";

	public static LifetimeVG NO_ADS_LTVG = new LifetimeVG (
		"No Ads",
		"Removes the ads and unlocks a character",
		"no_ads_item",
		new PurchaseWithMarket (NO_ADS_PRODUCT_ID, 0.99));
}
