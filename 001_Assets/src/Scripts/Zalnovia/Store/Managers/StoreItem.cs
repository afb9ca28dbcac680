using System;
using System.Collections.Generic;

/// <summary> The kind of item a store entry sells, as the backend numbers it. </summary>
public enum EStoreItemServerEnum
{
    SoftCurrency = 0,
    HardCurrency = 1,
    Boost = 2,
    Driver = 3,
    CarPart = 4,
    Crate = 5,
}

/// <summary>
/// A store entry from the backend's store content: what it sells, how many, and its price in soft or hard currency
/// (or real money, through the platform store, when it names an IAP product).
/// </summary>
public class StoreItem
{
    public const string k_softCurrency = "SoftCurrency";
    public const string k_hardCurrency = "HardCurrency";

    public string FormattedPrice;

    public StoreItem(Dictionary<string, object> data)
    {
        Deserialise(data);
    }

    public string Id { get; private set; }
    public string ItemId { get; private set; }
    public EStoreItemServerEnum Type { get; private set; }
    public string IAPId { get; private set; }
    public string CurrencyType { get; private set; }
    public int Price { get; private set; }
    public float RealMoneyPrice { get; set; }
    public string DisplayName { get; private set; }
    public string DisplayIcon { get; private set; }
    public int Amount { get; private set; }
    public int MaxAmount { get; private set; }
    public int NumberPurchased { get; private set; }
    public float CurrencyPercentageDiscount { get; private set; }
    public Rarity CardRarity { get; private set; }
    public string Tag { get; private set; }

    public bool IsIAP { get { return !string.IsNullOrEmpty(IAPId); } }
    public bool IsCrate { get { return Type == EStoreItemServerEnum.Crate; } }
    public bool IsPriceHardCurrency { get { return CurrencyType == k_hardCurrency; } }

    /// <summary> What one unit of the entry costs: real money for an IAP, currency otherwise. </summary>
    public float PricePerUnit
    {
        get
        {
            float price = IsIAP ? RealMoneyPrice : Price;
            return Amount > 0 ? price / Amount : price;
        }
    }

    public void Deserialise(Dictionary<string, object> data)
    {
        ResponseHelper entry = new ResponseHelper(data);

        Id = entry.GetString("id", string.Empty);
        ItemId = entry.GetString("itemId", string.Empty);
        Type = ParseEnum(entry, "type", EStoreItemServerEnum.SoftCurrency);
        IAPId = entry.GetString("iapId", string.Empty);
        CurrencyType = entry.GetString("currencyType", k_softCurrency);
        Price = entry.GetInt("price", 0);
        DisplayName = entry.GetString("displayName", string.Empty);
        DisplayIcon = entry.GetString("displayIcon", string.Empty);
        Amount = entry.GetInt("amount", 1);
        MaxAmount = entry.GetInt("maxAmount", int.MaxValue);
        NumberPurchased = entry.GetInt("numberPurchased", 0);
        CurrencyPercentageDiscount = entry.GetFloat("currencyPercentageDiscount", 0f);
        CardRarity = ParseEnum(entry, "cardRarity", Rarity.Common);
        Tag = entry.GetString("tag", string.Empty);

        if (!IsIAP)
        {
            FormattedPrice = Price.ToString("N0");
        }
    }

    private static T ParseEnum<T>(ResponseHelper entry, string key, T def) where T : struct
    {
        if (!entry.ContainsKey(key))
        {
            return def;
        }

        T value;
        if (Enum.TryParse(entry.GetString(key, string.Empty), true, out value))
        {
            return value;
        }
        return def;
    }
}
