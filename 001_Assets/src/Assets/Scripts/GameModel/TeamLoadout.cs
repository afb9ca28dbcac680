using System.Collections.Generic;
using Newtonsoft.Json;
using QuaroLia;
using UnityEngine;

/// <summary>
/// A team's drivers and car parts. The player's loadout is saved to and loaded from the prefs; the default loadout
/// saves itself there on the first run.
/// </summary>
[CreateAssetMenu(menuName = "F1/Team Loadout")]
public class TeamLoadout : ScriptableObject
{
    private const string k_saveKey = "TeamLoadout";

    [SerializeField]
    private TeamLoadoutData m_data = new TeamLoadoutData();

    public TeamLoadoutData Data { get { return m_data; } }

    public DriverCard Driver1
    {
        get { return GetCard<DriverCard>(m_data.m_driver1Component); }
        set { m_data.m_driver1Component = ToIdentifier(value); }
    }

    public DriverCard Driver2
    {
        get { return GetCard<DriverCard>(m_data.m_driver2Component); }
        set { m_data.m_driver2Component = ToIdentifier(value); }
    }

    /// <summary> The equipped parts as rows of the car part libraries. </summary>
    public CarLoadout Car
    {
        get
        {
            return new CarLoadout
            {
                m_frontWing = GetComponentData(m_data.m_frontWingComponent),
                m_rearWing = GetComponentData(m_data.m_rearWingComponent),
                m_suspension = GetComponentData(m_data.m_suspensionComponent),
                m_brakes = GetComponentData(m_data.m_brakesComponent),
                m_engine = GetComponentData(m_data.m_engineComponent),
                m_gearbox = GetComponentData(m_data.m_gearboxComponent),
            };
        }
    }

    public float PitStopTime { get { return Car.PitStopTime(); } }

    public ComponentCard GetEquippedItem(ComponentCard.CarpartType type)
    {
        return GetCard<ComponentCard>(GetSlot(type));
    }

    public void SetEquippedComponent(Card card)
    {
        ComponentCard component = card as ComponentCard;
        if (component == null)
        {
            return;
        }

        CardIdentifier slot = GetSlot(component.ComponentType);
        if (slot != null)
        {
            slot.Guid = component.GUID;
            slot.Level = component.Level;
        }
    }

    public bool IsEquipped(Card card)
    {
        if (card == null)
        {
            return false;
        }

        ComponentCard component = card as ComponentCard;
        if (component != null)
        {
            CardIdentifier slot = GetSlot(component.ComponentType);
            return slot != null && slot.Guid == card.GUID;
        }

        return m_data.m_driver1Component.Guid == card.GUID || m_data.m_driver2Component.Guid == card.GUID;
    }

    public int GetPowerLevel()
    {
        return Game.CardManager.GetLoadout(m_data).GetPowerLevel();
    }

    /// <summary> The guids of the cards, as the matchmaking request sends them. </summary>
    public Dictionary<string, object> ToGUIDDictionary()
    {
        return new Dictionary<string, object>
        {
            { "driver1", m_data.m_driver1Component.Guid },
            { "driver2", m_data.m_driver2Component.Guid },
            { "frontWing", m_data.m_frontWingComponent.Guid },
            { "rearWing", m_data.m_rearWingComponent.Guid },
            { "suspension", m_data.m_suspensionComponent.Guid },
            { "brakes", m_data.m_brakesComponent.Guid },
            { "engine", m_data.m_engineComponent.Guid },
            { "gearbox", m_data.m_gearboxComponent.Guid },
        };
    }

    public void Save()
    {
        PlayerPrefs.SetString(k_saveKey, JsonConvert.SerializeObject(m_data));
        PlayerPrefs.Save();
    }

    public void Load()
    {
        string saved = PlayerPrefs.GetString(k_saveKey, string.Empty);
        if (!string.IsNullOrEmpty(saved))
        {
            m_data = JsonConvert.DeserializeObject<TeamLoadoutData>(saved);
        }
    }

    private CardIdentifier GetSlot(ComponentCard.CarpartType type)
    {
        switch (type)
        {
            case ComponentCard.CarpartType.FrontWing: return m_data.m_frontWingComponent;
            case ComponentCard.CarpartType.RearWing: return m_data.m_rearWingComponent;
            case ComponentCard.CarpartType.Suspension: return m_data.m_suspensionComponent;
            case ComponentCard.CarpartType.Brakes: return m_data.m_brakesComponent;
            case ComponentCard.CarpartType.Engine: return m_data.m_engineComponent;
            case ComponentCard.CarpartType.Gearbox: return m_data.m_gearboxComponent;
            default: return null;
        }
    }

    private static T GetCard<T>(CardIdentifier identifier) where T : Card
    {
        if (identifier == null || string.IsNullOrEmpty(identifier.Guid))
        {
            return null;
        }
        return Game.CardManager.GetCard<T>(identifier);
    }

    private static CarComponent GetComponentData(CardIdentifier identifier)
    {
        if (identifier == null || string.IsNullOrEmpty(identifier.Guid))
        {
            return null;
        }
        List<CarComponent> levels = Game.CardManager.GetAllComponents().FindAll(component => component.Guid == identifier.Guid);
        return levels.Find(component => component.Level == identifier.Level) ?? (levels.Count > 0 ? levels[0] : null);
    }

    private static CardIdentifier ToIdentifier(Card card)
    {
        return card == null ? new CardIdentifier() : new CardIdentifier { Guid = card.GUID, Level = card.Level };
    }
}
