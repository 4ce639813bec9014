/*
 * Plain data holder for one store item: public fields only, with no methods or checks, so whatever
 * fills it must keep related fields consistent.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One item of the in-app store, as loaded by StoreServerData.
/// </summary>
public class StoreData
{
	public string objectId;
	public storePriceTypes priceType;
	public string moneyType;
	public bool onSale;
	public float salePrice;
	public DateTime saleTime;
	public string saleDesc;
	public int saleItemValue;
	public string packDesc;
	public string packId;
	public string packName;
	public int platform;
	public float price;
	public storePackType type;
	public storePackType storeType;
	public int itemValue;
	public string bundleName;
	/// <summary>
	/// Starts as an empty list, not null, so a new item can be iterated or added to at once.
	/// </summary>
	public List<string> cardIds = new List<string>();
	public bool isFeatured;
	public int commonPowerUps;
	public int elitePowerUps;
	public int locksInCardPack;
	public string facebookProductURL;
	public string extraCardPackId;
	public bool bestValue;
}
