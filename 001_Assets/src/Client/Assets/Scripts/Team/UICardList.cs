using System.Linq;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows a list of all the components of the given type. 
/// </summary>
public class UICardList : MonoBehaviour
{
    /// <summary> Card UI Prefab </summary>
    public UILootCard cardPrefab;

    /// <summary> Type of component to filter cardManage Unique components with </summary>
    public ComponentCard.CarpartType m_componentType;
    
    /// <summary> Total amount of loaded cards </summary>
    public ZalnoviaText m_amount;
    
    /// <summary> Store unique loot UI list to update </summary>
    private List<UILootCard> lootCards = new List<UILootCard>();

    /// <summary>
    /// Widgets are reused by index; the cards are sorted by Series first, so widget i always shows
    /// the i-th card in Series order.
    /// </summary>
    public void Refresh() {
        CardManager cardManager = Game.CardManager;
        ComponentCard[] cards = cardManager.GetUniqueComponents(m_componentType);
        int amount = cards.Length;
        int loaded = 0;

        // order
        cards = cards.OrderBy(card => card.Series).ToArray();

        // Widgets are rebuilt only when the count changes. With the same count, the existing
        // widgets are refilled in place, even if the set of cards differs.
        if (lootCards.Count != cards.Length) {
            // delete old
            foreach (UILootCard lootCard in lootCards) {
                Destroy(lootCard.gameObject);
            }
            lootCards.Clear();

            // add new
            for (int i = 0; i < cards.Length; i++) {
                UILootCard card = Instantiate<UILootCard>(cardPrefab, Vector3.zero, Quaternion.identity, transform);
                card.gameObject.name = $"{gameObject.name} - Card {i}";
                card.transform.localPosition = Vector3.zero;
                lootCards.Add(card);
            }
        }

        // After the rebuild above, lootCards and cards have the same length, so lootCards[i] is
        // always in range.
        for (int i = 0; i < cards.Length; i++) {
            UILootCard uiCard = lootCards[i];
            ComponentCard component = cards[i];
            int amountOwned = cardManager.GetCardRecordAmount(component.GUID);
            int level = cardManager.GetCardRecordLevel(component.GUID);
            ComponentCard card = cardManager.GetPlayerCard<ComponentCard>(component.GUID);

            TeamLoadout loadout = Game.SeriesList.GetPlayerLoadout();
            bool isEquipped = loadout.IsEquipped(component);
            uiCard.SetItem(card, amountOwned, level, false);
            uiCard.SetEquipped(isEquipped);
            uiCard.SetCardName(component.FirstLastNames());

            // loaded counts owned cards and amount counts all unique components of the type, e.g.
            // 3 owned of 10 shows "<b>3</b> / 10".
            if (cardManager.DoesOwnCard(component.GUID)) {
                loaded += 1;
            }
        }
        if (m_amount != null) {
            m_amount.text = string.Format("<b>{0}</b> / {1}", loaded, amount);
        }
    }
}
