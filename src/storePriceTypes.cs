/// <summary>
/// Currency of a store item; the values are the server's priceType numbers.
/// </summary>
public enum storePriceTypes
{
	gold = 0,
	silver = 1,
	realMoney = 2
};
