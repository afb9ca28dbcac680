/*
 * Builds one UILootCard per collectable driver under this transform, skipping test drivers and
 * sorting by series with rarity order kept inside each series. Refresh recreates the card objects
 * only when the driver count changes; otherwise it rewrites the existing cards in place. Each card
 * gets the player's owned amount, level and name, and the two loadout drivers are marked with
 * vehicle 0 or 1.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIDriverList : MonoBehaviour
{
    public UILootCard cardPrefab;

    private List<UILootCard> lootCards = new List<UILootCard>();

    public void Refresh()
    {
        var cardManager = Game.CardManager;
        var loadout = Game.SeriesList.GetPlayerLoadout();
        var drivers = new List<DriverCard>(cardManager.GetUniqueDrivers());
        // Walks backwards so that RemoveAt never shifts an unvisited element into the current
        // index.
        for (int i = drivers.Count - 1; i >= 0; i--)
        {
            if (drivers[i].IsTestDriver) drivers.RemoveAt(i);
        }
        // OrderBy is stable, so the second sort groups the cards by Series and keeps the Rarity
        // order within each series.
        drivers = drivers.OrderBy(card => card.Rarity).OrderBy(card => card.Series).ToList();
        if (lootCards.Count != drivers.Count)
        {
            foreach (var card in lootCards) Destroy(card.gameObject);
            lootCards.Clear();
            for (var i = 0; i < drivers.Count; i++)
            {
                var instance = Instantiate(cardPrefab, Vector3.zero, Quaternion.identity, transform);
                instance.gameObject.name = string.Format("{0} - Driver {1}", gameObject.name, i);
                instance.transform.localPosition = Vector3.zero;
                lootCards.Add(instance);
            }
        }
        for (var i = 0; i < drivers.Count; i++)
        {
            var loot_card = lootCards[i];
            var card = drivers[i];
            string guid = card.GUID;
            int count = cardManager.GetCardRecordAmount(guid);
            int level = cardManager.GetCardRecordLevel(guid);
            var driver_card = cardManager.GetPlayerCard<DriverCard>(guid);
            loot_card.SetDriver(driver_card, count, level, false);
            loot_card.SetCardName(card.FirstLastNames());
            if (guid == loadout.Driver1.GUID)
            {
                loot_card.SetDriverVehicle(0);
            }
            else if (guid == loadout.Driver2.GUID)
            {
                loot_card.SetDriverVehicle(1);
            }
        }
    }
}
