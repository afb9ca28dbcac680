/// <summary>
/// Holds one stage reward read from server config, with checks that classify its numeric type code.
/// </summary>
public struct WTEPromotionAd
{    
    public int Type;
    public int Amount;
    public string ItemGUID;
    public string CustomIcon;

    public bool IsCrate { get { return Type == 6; } }
    public bool IsSoftCurrency { get { return Type == 0; } }
    public bool IsPremiumCurrency { get { return Type == 1; } }
}
