using UnityEngine;

/// <summary> UI for sale of boosts</summary>
public class UIStoreItemBoost : UIStoreItem
{
    /// <summary> Name of Boost to display</summary>
    [SerializeField] ZalnoviaText m_name = null;

    /// <summary> Icon of Boost to display</summary>
    [SerializeField] ZalnoviaImage m_icon = null;

    public override void SetItem(StoreItem item) {
        base.SetItem(item);
        
        CardManager cardManager = Game.CardManager;
        // ItemId is used as the boost card id. The icon is a Resources path taken from the card.
        BoostCard boostCard = cardManager.GetBoostCard(item.ItemId);
        m_name.text = boostCard.LocalisedName;
        m_icon.sprite = Resources.Load<Sprite>(boostCard.Icon);
    }
}
