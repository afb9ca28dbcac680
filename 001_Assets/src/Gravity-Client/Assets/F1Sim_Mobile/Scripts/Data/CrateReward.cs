using System.Collections.Generic;

/// <summary>
/// One prize inside a crate: an amount of a currency, or copies of a card.
/// </summary>
public class CrateReward
{
    public enum Type
    {
        SoftCurrency = 0,
        HardCurrency = 1,
        CarPart = 2,
        Driver = 3,
        Boost = 4,
    }

    public CrateReward(Type rewardType, string itemGuid, int amount)
    {
        RewardType = rewardType;
        ItemGuid = itemGuid;
        Amount = amount;
    }

    public Type RewardType { get; private set; }
    public string ItemGuid { get; private set; }
    public int Amount { get; private set; }

    /// <summary>
    /// Reads a reward as the backend sends it: { "type", "itemGuid", "amount" }.
    /// </summary>
    public static CrateReward FromServer(IDictionary<string, object> data)
    {
        ResponseHelper reward = new ResponseHelper(data);
        return new CrateReward((Type)reward.GetInt("type", 0), reward.GetString("itemGuid", string.Empty), reward.GetInt("amount", 0));
    }
}
