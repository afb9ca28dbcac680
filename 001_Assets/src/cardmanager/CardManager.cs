using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

/// <summary>
/// Configurable number of cards for the game.
/// </summary>
public class CardManager : MonoBehaviour
{
	/// <summary>
	/// A record level of 0 marks a card that is known but not yet unlocked; UnlockItem raises it to
	/// 1.
	/// </summary>
	private const int k_defaultCardLevel = 0;
	/// <summary>
	/// Card levels start at 1. Many lookups also use this constant as "first level" for drivers and
	/// components, not only for boosts.
	/// </summary>
	private const int k_defaultBoostLevel = 1;

	#region Variables

	#region Serialized

	[Header("Components")]

	[SerializeField] 
	private CarComponentList m_frontWingLibrary;
	[SerializeField] 
	private CarComponentList m_rearWingLibrary;
	[SerializeField]
	private CarComponentList m_suspensionLibrary;
	[SerializeField] 
	private CarComponentList m_brakeLibrary;
	[SerializeField] 
	private CarComponentList m_engineLibrary;
	[SerializeField] 
	private CarComponentList m_gearboxLibrary;

	[Header("Drivers")]

	[SerializeField]
	private Drivers m_driverLibrary;

	[Header("Boosts")]

	[SerializeField]
	private Boosts m_boostlibrary;

	[SerializeField]
	private BoostTierEffects m_overtake;
	[SerializeField]
	private BoostTierEffects m_block;
	[SerializeField]
	private BoostTierEffects m_grip;
	[SerializeField]
	private BoostTierEffects m_speed;
	[SerializeField]
	private BoostTierEffects m_corners;
	[SerializeField]
	private BoostTierEffects m_wetness;
	[SerializeField]
	private BoostTierEffects m_tyreUse;
	[SerializeField]
	private BoostTierEffects m_fuelUse;
	#endregion

	#region Private

	private List<Card> m_cards = new List<Card>();

	private List<ComponentCard> m_components = new List<ComponentCard>();
	private List<ComponentCard> m_commonComponents = new List<ComponentCard>();
	private List<ComponentCard> m_rareComponents = new List<ComponentCard>();
	private List<ComponentCard> m_epicComponents = new List<ComponentCard>();

	private List<DriverCard> m_drivers = new List<DriverCard>();
	private List<DriverCard> m_commonDrivers = new List<DriverCard>();
	private List<DriverCard> m_rareDrivers = new List<DriverCard>();
	private List<DriverCard> m_epicDrivers = new List<DriverCard>();

	private List<BoostCard> m_boosts = new List<BoostCard>();

	private List<CarComponent> m_frontwingData = new List<CarComponent>();
	private List<CarComponent> m_rearWingData = new List<CarComponent>();
	private List<CarComponent> m_suspensionData = new List<CarComponent>();
	private List<CarComponent> m_brakeData = new List<CarComponent>();
	private List<CarComponent> m_engineData = new List<CarComponent>();
	private List<CarComponent> m_gearboxData = new List<CarComponent>();
	private List<DriversData> m_driverData = new List<DriversData>();
	private List<BoostsData> m_boostData = new List<BoostsData>();
	
	private bool m_isInitialRecordLoad = true;
	private Dictionary<string, CardRecord> m_cardRecords = new Dictionary<string, CardRecord>();
	#endregion
	#endregion Variables

	private ICardManagerNetworkInterface m_networkInterface;

	//CONST
	private const string k_deckKey = "deck";
	private const string k_carpartsKey = "carparts";
	private const string k_driversKey = "drivers";
	private const string k_boostsKey = "boosts";
	private const string k_guidKey = "cardId";
	private const string k_levelKey = "level";
	private const string k_amountKey = "amount";


	void Awake()
	{
		Awake_Server();
	}

	#region SetupCards
	//PUBLIC
	public void Initialise()
	{
		// Data is loaded before the user step.
		Initialise_Data();
		Initialise_User();
	}

	/// <summary>
	/// Setups the card.
	/// </summary>
	/// <param name="guid">Guid.</param>
	/// <param name="name">Name.</param>
	/// <param name="tagName">Tag name for nationaslity.</param>
	/// <param name="type">Type.</param>
	/// <param name="level">Level.</param>
	/// <param name="cardsToUpgrade">Cards to upgrade.</param>
	/// <param name="rarity">Rarity.</param>
	/// <param name="coinsToUpgrade">Coins to upgrade.</param>
	/// <param name="series">Series tag.</param>
	private void SetupCard(string guid, string name, string tagName, Card.Type type, int level, int cardsToUpgrade, Rarity rarity, int coinsToUpgrade, int series)
	{
		// Cards with an empty guid are logged and skipped. Every card in m_cards therefore has a
		// non-empty GUID.
		if (string.IsNullOrEmpty(guid))
		{
			Debug.LogError("[CardManager] - card guid is null or empty!");
			return;
		}

		SetupCard(new Card(guid, name, tagName, type, level, cardsToUpgrade, rarity, coinsToUpgrade, series));
	}

	private void SetupCard(Card card)
	{
		if (card == null)
		{
			Debug.LogError("[CardManager] - Card is null!");
			return;
		}

		string guid = card.GUID;

		if (string.IsNullOrEmpty(guid))
		{
			Debug.LogError("[CardManager] - card guid is null or empty!");
			return;
		}
		// Duplicate guids are not rejected; GetCard returns whichever matching card was added
		// first.
		m_cards.Add(card);
	}

	/// <summary>
	/// Setups all current cards.
	/// </summary>
	public void SetupCards()
	{
		// The sources are read before ClearCards. ClearCards empties only the card collections,
		// never these data lists.
		List<CarComponent> components = GetAllComponents();
		List<DriversData> drivers = GetAllDrivers();
		List<BoostsData> boosts = GetAllBoosts();

		//Re-create the card collection.
		ClearCards();

		for (int i = 0; i < components.Count; i++)
		{
			CarComponent data = components[i];

			string guid = data.Guid;
			string name = data.Name;
			string tagName = string.Empty;
			int level = data.Level;
			int cardsRequired = data.CardsToUpgrade;
			Rarity rarity = data.RARITY;
			int coinsToUpgrade = data.CoinsToUpgrade;

			// GetAllComponents draws only from the component data lists, so a type is always
			// found. If a guid appears in several lists, it takes the type of the first list
			// GetComponentType checks.
			ComponentCard.CarpartType carpartType = GetComponentType(guid);

			int reliability = data.Reliability;
			int power = data.Power;
			int aero = data.Aero;
			int grip = data.Grip;
			float pitTime = data.PitStopTime;

			int series = data.Series;

			SetupComponentCard(guid, name, tagName, level, cardsRequired, rarity, coinsToUpgrade, carpartType, reliability, power, aero, grip, pitTime, series);
		}

		for (int i = 0; i < drivers.Count; i++)
		{
			DriversData data = drivers[i];

			string guid = data.Guid;
			string name = data.Name;
			string tagName = data.Tagname;
			int level = data.Level;
			int cardsRequired = data.Cardstoupgrade;
			Rarity rarity = data.RARITY;
			int coinsToUpgrade = data.Coinstoupgrade;

			string icon = data.Icon;

			int overtaking = data.Overtaking;
			int blocking = data.Blocking;
			int smoothness = data.Smoothness;
			int fuelUse = data.Fueluse;
			int tyreUse = data.Tyreuse;
			int wetWeatherAbility = data.Wetweatherability;

			int series = data.Series;

			SetupDriverCard(guid, name, tagName, level, cardsRequired, rarity, coinsToUpgrade, icon, overtaking, blocking, smoothness, fuelUse, tyreUse, wetWeatherAbility, series);
		}

		for (int i = 0; i < boosts.Count; i++)
		{
			BoostsData data = boosts[i];

			string guid = data.Guid;
			string internalName = data.Internalname;
			string namelocalisationKey = data.Namelocalisationkey;
			string icon = data.Icon;
			int overtakeTier = data.Overtaketier;
			int blockTier = data.Blocktier;
			int gripTier = data.Griptier;
			int speedTier = data.Speedtier;
			int cornersTier = data.Cornerstier;
			int wetnessTier = data.Wetnesstier;
			int tyreUseTies = data.Tyreusetier;
			int fuelUseTier = data.Fuelusetier;

			SetupBoostCard(guid, internalName, namelocalisationKey, icon, overtakeTier, blockTier, gripTier, speedTier, cornersTier, wetnessTier, tyreUseTies, fuelUseTier);
		}
	}

	/// <summary>
	/// Setups a component card, and adds it to the correct lists.
	/// </summary>
	/// <param name="guid">Guid.</param>
	/// <param name="name">Name.</param>
	/// <param name="tagName">Tag name for nationality.</param>
	/// <param name="level">Level.</param>
	/// <param name="cardsToUpgrade">Cards to upgrade.</param>
	/// <param name="rarity">Rarity.</param>
	/// <param name="coinsToUpgrade">Coins to upgrade.</param>
	/// <param name="componentType">Component type.</param>
	/// <param name="reliability">Reliability.</param>
	/// <param name="power">Power.</param>
	/// <param name="aero">Aero.</param>
	/// <param name="grip">Grip.</param>
	/// <param name="pitTime">Pit time.</param>
	/// <param name="series">Series tag.</param>
	public void SetupComponentCard(string guid, string name, string tagName, int level, int cardsToUpgrade, Rarity rarity, int coinsToUpgrade, ComponentCard.CarpartType componentType, int reliability, int power, int aero, int grip, float pitTime, int series)
	{
		if (string.IsNullOrEmpty(guid))
		{
			Debug.LogError("[CardManager] - component card guid is null or empty!");
			return;
		}

		ComponentCard carCard = null;

		carCard = new ComponentCard(guid, name, tagName, level, cardsToUpgrade, rarity, coinsToUpgrade, componentType, reliability, power, aero, grip, pitTime, series);
		// Every level is added to m_components. Only the rarity pools are restricted to level 1.
		m_components.Add(carCard);

		//Add only the first level cards to the component list (so we don't have two cards or multiples)
		if (level == 1 && cardsToUpgrade > 0)
		{
			//Handlerarity type/
			switch (rarity)
			{
			case Rarity.Common:
				{
					m_commonComponents.Add(carCard);
					break;
				}
			case Rarity.Rare:
				{
					m_rareComponents.Add(carCard);
					break;
				}
			case Rarity.Epic:
				{
					m_epicComponents.Add(carCard);
					break;
				}
			}
		}
	
		SetupCard(carCard);
	}

	/// <summary>
	/// Setups a driver card, and adds it to the correct lists.
	/// </summary>
	/// <param name="guid">Guid.</param>
	/// <param name="name">Name.</param>
	/// <param name="tagName">Tag name for nationality.</param>
	/// <param name="level">Level.</param>
	/// <param name="cardsToUpgrade">Cards to upgrade.</param>
	/// <param name="rarity">Rarity.</param>
	/// <param name="coinsToUpgrade">Coins to upgrade.</param>
	/// <param name="icon">Icon.</param>
	/// <param name="overtaking">Overtaking.</param>
	/// <param name="blocking">Blocking.</param>
	/// <param name="smoothness">Smoothness.</param>
	/// <param name="fuelUse">Fuel use.</param>
	/// <param name="tyreUse">Tyre use.</param>
	/// <param name="wetnessAbility">Wet weather ability.</param>
	/// <param name="series">Series tag.</param>
	public void SetupDriverCard(string guid, string name, string tagName, int level, int cardsToUpgrade, Rarity rarity, int coinsToUpgrade, string icon, int overtaking, int blocking, int smoothness, int fuelUse, int tyreUse, int wetnessAbility, int series)
	{
		if (string.IsNullOrEmpty(guid))
		{
			Debug.LogError("[CardManager] - driver card guid is null or empty!");
			return;
		}

		DriverCard driverCard = null;

		driverCard = new DriverCard(guid, name, tagName, level, cardsToUpgrade, rarity, coinsToUpgrade, icon, overtaking, blocking, smoothness, fuelUse, tyreUse, wetnessAbility, series);
		m_drivers.Add(driverCard);

		//Add only the first level cards to the driver list (so we don't have two cards or multiples)
		if (level == 1)
		{
			//Handlerarity type.
			switch (rarity)
			{
			case Rarity.Common:
				{
					m_commonDrivers.Add(driverCard);
					break;
				}
			case Rarity.Rare:
				{
					m_rareDrivers.Add(driverCard);
					break;
				}
			case Rarity.Epic:
				{
					m_epicDrivers.Add(driverCard);
					break;
				}
			}
		}
	
		SetupCard(driverCard);
	}

	/// <summary>
	/// Setups a boast card, and adds it to the correct lists.
	/// </summary>
	/// <param name="guid">Guid.</param>
	/// <param name="boostName">Boost name.</param>
	/// <param name="nameLocalisationKey">Localisation key.</param>
	/// <param name="icon">Icon.</param>
	/// <param name="overtakeTier">Overtake tier.</param>
	/// <param name="blockTier">Block tier.</param>
	/// <param name="gripTier">Grip tier.</param>
	/// <param name="speedTier">Speed tier.</param>
	/// <param name="cornersTier">Corners tier.</param>
	/// <param name="wetnessTier">Wetness tier.</param>
	/// <param name="tyreUseTier">Tyre use tier.</param>
	/// <param name="fuelUseTier">Fuel use tier.</param>
	public void SetupBoostCard(string guid, string boostName, string nameLocalisationKey, string icon, int overtakeTier, int blockTier, int gripTier, int speedTier, int cornersTier, int wetnessTier, int tyreUseTier, int fuelUseTier)
	{
		if (string.IsNullOrEmpty(guid))
		{
			Debug.LogError("[CardManager] - boost card guid is null or empty!");
			return;
		}

		BoostCard boostCard = null;

		boostCard = new BoostCard(guid, boostName, nameLocalisationKey, icon, overtakeTier, blockTier, gripTier, speedTier, cornersTier, wetnessTier, tyreUseTier, fuelUseTier);
		m_boosts.Add(boostCard);

		SetupCard(boostCard);
	}
		
	public bool DoesCardExist(string guid)
	{
		for (int i = 0; i < m_cards.Count; i++)
		{
			Card card = m_cards[i];
			// SetupCard rejects empty guids, so card.GUID is never null here.
			if (card.GUID.Equals(guid))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Clears the cards collections.
	/// </summary>
	public void ClearCards()
	{
		m_cards.Clear();

		m_components.Clear();

		m_commonComponents.Clear();

		m_rareComponents.Clear();

		m_epicComponents.Clear();

		m_drivers.Clear();

		m_commonDrivers.Clear();

		m_rareDrivers.Clear();

		m_epicDrivers.Clear();

		m_boosts.Clear();
	}
		
	public Card GetCard(string guid, int level = k_defaultBoostLevel)
	{
		// Levels below 1 are clamped, so a record level of 0 still finds the level-1 card.
		if(level < k_defaultBoostLevel)
			level = k_defaultBoostLevel;

		// A linear scan that returns the first match. If a guid and level pair was set up twice,
		// the later copy is never returned.
		foreach (var card in m_cards)
		{
			//guid and level can never be null, no need to check.
			if (card.GUID == guid && card.Level == level)
			{
				return card;
			}
		}

		return null;
	}

	/// <summary>
	/// Gets a card by guid anfd level.
	/// </summary>
	/// <param name="guid">GUID.</param>
	/// <param name="level">Level.</param>
	public T GetCard<T>(string guid, int level = k_defaultBoostLevel) where T : Card
	{
		// On a miss, this logs and retries at level 1. The `as T` cast gives null when the card is
		// not of type T.
		Card card = GetCard(guid, level);

		if (card == null)
		{
			Debug.LogError(string.Format("[CardManager] - Trying to retrieve a null card: {0} ({1})", guid, level));
			card = GetCard(guid, k_defaultBoostLevel);
		}

		return card as T;
	}

	/// <summary>
	/// Gets the card from card identifier.
	/// </summary>
	/// <returns>The card.</returns>
	/// <param name="cardIdentifier">Card identifier.</param>
	public T GetCard<T>(QuaroLia.CardIdentifier cardIdentifier) where T : Card
	{ 
		return GetCard<T>(cardIdentifier.Guid, cardIdentifier.Level);
	}

	public T GetCard<T>(CardRecord cardRecord) where T : Card
	{
		if (cardRecord == null)
		{
			Debug.LogError("[CardManager] - Trying to retrieve a card with a null card record");
			return null;
		}
		return GetCard<T>(cardRecord.GUID, cardRecord.Level);
	}

	/// <summary>
	/// Gets a random prize card. Including level. Mainly used for race stars currency.
	/// (No specified card guid exists for these cards).
	/// </summary>
	/// <returns>The prize card.</returns>
	/// <param name="rarity">Rarity.</param>
	public T GetRandomPrizeCard<T>(Rarity rarity) where T : Card
	{
		Card targetCard = null;
		//Boosts are handled differently (atm), because they can't be squire, senior, etc, and they don't really have a rarity at the moment.
		if (typeof(T) == typeof(BoostCard))
		{
			// Boosts ignore the rarity argument and draw from all boosts. UnityEngine.Random.Range
			// with ints excludes the max, so every index is valid.
			targetCard = m_boosts.Count > 0 ? m_boosts[UnityEngine.Random.Range(0, m_boosts.Count)] : null;
			return targetCard as T;
		}

		// Returns null when the pool is empty or T is neither ComponentCard nor DriverCard. A
		// rarity other than Common, Rare or Epic throws, but only for non-boost T.
		switch (rarity)
		{
		case Rarity.Common:
			{
				//Components are currency only for prizes *atm.
				if (typeof(T) == typeof(ComponentCard))
				{	
					targetCard = m_commonComponents.Count > 0 ? m_commonComponents[UnityEngine.Random.Range(0, m_commonComponents.Count)] : null;
				}
				//Drivers are not coins only, but will never be needed coins only, so we can include them.
				//Also note, that, the first levels, are all we currently need, and these are special lists that only contain level 1.
				else if (typeof(T) == typeof(DriverCard))
				{
					targetCard = m_commonDrivers.Count > 0 ? m_commonDrivers[UnityEngine.Random.Range(0, m_commonDrivers.Count)] : null;
				}

				break;
			}
		case Rarity.Rare:
			{
				//Components are currency only for prizes *atm.
				if (typeof(T) == typeof(ComponentCard))
				{	
					targetCard = m_rareComponents.Count > 0 ? m_rareComponents[UnityEngine.Random.Range(0, m_rareComponents.Count)] : null;
				}
				//Drivers are not coins only, but will never be needed coins only, so we can include them.
				//Also note, that, the first levels, are all we currently need, and these are special lists that only contain level 1.
				else if (typeof(T) == typeof(DriverCard))
				{
					targetCard = m_rareDrivers.Count > 0 ? m_rareDrivers[UnityEngine.Random.Range(0, m_rareDrivers.Count)] : null;
				}

				break;
			}
		case Rarity.Epic:
			{
				//Components are currency only for prizes *atm.
				if (typeof(T) == typeof(ComponentCard))
				{	
					targetCard = m_epicComponents.Count > 0 ? m_epicComponents[UnityEngine.Random.Range(0, m_epicComponents.Count)] : null;
				}
				//Drivers are not coins only, but will never be needed coins only, so we can include them.
				//Also note, that, the first levels, are all we currently need, and these are special lists that only contain level 1.
				else if (typeof(T) == typeof(DriverCard))
				{
					targetCard = m_epicDrivers.Count > 0 ? m_epicDrivers[UnityEngine.Random.Range(0, m_epicDrivers.Count)] : null;
				}

				break;
			}
		default:
			throw new ArgumentOutOfRangeException("rarity", rarity, null);
		}
			
		return targetCard as T;
	}

	#region DriverCards

	/// <summary>
	/// Returns whether the specified driver guid matches a driver card in the library
	/// </summary>
	/// <returns><c>true</c>, if the guid i sfor a driver, <c>false</c> otherwise.</returns>
	/// <param name="guid">GUID.</param>
	public bool IsDriver(string guid)
	{
		foreach (var card in m_drivers)
		{
			if (card.GUID == guid)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets a card by guid and level.
	/// </summary>
	/// <returns>The driver card.</returns>
	/// <param name="guid">Guid.</param>
	/// <param name="level">Level.</param>
	public DriverCard GetDriverCard(string guid, int level = k_defaultBoostLevel)
	{
		return GetCard<DriverCard>(guid, level);
	}

	/// <summary>
	/// Gets the unique drivers.
	/// </summary>
	/// <returns>The unique drivers.</returns>
	public DriverCard[] GetUniqueDrivers()
	{
		// Filtering on level 1 gives one entry per driver. OrderBy is stable, so drivers of equal
		// rarity keep their set-up order.
		return m_drivers
			.Where(x => x.Level == k_defaultBoostLevel)
			.OrderBy(x => x.Rarity)
			.ToArray();
	}

	/// <summary>
	/// Gets the levels for driver
	/// </summary>
	/// <returns>The levels for driver.</returns>
	/// <param name="guid">Guid.</param>
	public DriverCard[] GetLevelsForDriver(string guid)
	{
		return m_drivers
			.Where(x => x.GUID == guid)
			.OrderBy(x => x.Level)
			.ToArray();
	}
	#endregion
	#region CarComponent Cards

	/// <summary>
	/// Returns whether the specified component guid matches a component card in the library
	/// </summary>
	/// <returns><c>true</c>, if the guid is for a component, <c>false</c> otherwise.</returns>
	/// <param name="guid">GUID.</param>
	public bool IsComponent(string guid)
	{
		foreach (var card in m_components)
		{
			if (card.GUID == guid)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets a card by guid and level.
	/// </summary>
	/// <returns>The component card.</returns>
	/// <param name="guid">Guid.</param>
	/// <param name="level">Level.</param>
	public ComponentCard GetComponentCard(string guid, int level = k_defaultBoostLevel)
	{
		return GetCard<ComponentCard>(guid, level);
	}

	/// <summary>
	/// Gets the unique components.
	/// </summary>
	/// <returns>The unique components.</returns>
	/// <param name="componentType">Component type. Defaults to CarpartType.Max to show all.</param>
	public ComponentCard[] GetUniqueComponents(ComponentCard.CarpartType componentType = ComponentCard.CarpartType.Max)
	{
		return m_components
			.Where(x => (componentType == ComponentCard.CarpartType.Max || x.ComponentType == componentType) && x.Level == k_defaultBoostLevel)
			.OrderBy(x => x.Rarity)
			.ToArray();
	}

	/// <summary>
	/// Gets the levels for component.
	/// </summary>
	/// <returns>The levels for component.</returns>
	/// <param name="guid">Guid.</param>
	/// <param name="componentType">Component type. Incase there's collision with a guid.</param>
	public ComponentCard[] GetLevelsForComponent(string guid, ComponentCard.CarpartType componentType)
	{
		return m_components
			.Where(x => x.GUID == guid && x.ComponentType == componentType)
			.OrderBy(x => x.Level)
			.ToArray();
	}
	#endregion
	#region BoostCards


	/// <summary>
	/// Returns whether the specified boost guid matches a boost card in the library
	/// </summary>
	/// <returns><c>true</c>, if the guid is for a boost, <c>false</c> otherwise.</returns>
	/// <param name="guid">GUID.</param>
	public bool IsBoost(string guid)
	{
		foreach (var card in m_boosts)
		{
			if (card.GUID == guid)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Gets the boost card.
	/// </summary>
	/// <returns>The boost card.</returns>
	/// <param name="guid">GUID.</param>
	public BoostCard GetBoostCard(string guid)
	{
		return GetCard<BoostCard>(guid);
	}

	/// <summary>
	/// Gets the boosts modifiers data by the guid
	/// </summary>
	/// <returns>The modifier data</returns>
	/// <param name="guid"> The guid of the boost</param>
	public BoostRaceData GetBoostModifiersData(string guid)
	{
		if (string.IsNullOrEmpty(guid))
		{
			ZalnoviaCore.LogError("[CardManager] - Can't get boost modifier data with a null or empty guid");
			return null;
		}
		//first we try to find the boost card.
		var card = Game.CardManager.GetBoostCard(guid);

		BoostRaceData result = new BoostRaceData();

		result.Guid = guid;
		result.OvertakeModifier = card.OvertakeModifier();
		result.BlockModifier = card.BlockModifier();
		result.GripModifier = card.GripModifier();
		result.SpeedModifier = card.SpeedModifier();
		result.CornersModifier = card.CornersModifier();
		result.WetnessModifier = card.WetnessModifier();
		result.TyreUseModifier = card.TyreUseModifier();
		result.FuelUseModifier = card.FuelUseModifier();

		return result;
	}

	/// <summary>
	/// Gets the all boost modifiers data.
	/// </summary>
	/// <returns>The all boost modifier data.</returns>
	public BoostRaceData[] GetAllBoostModifierData()
	{
		BoostRaceData[] boostRaceData = new BoostRaceData[m_boosts.Count];

		for (int i = 0; i < m_boosts.Count; i++)
		{
			BoostCard card = m_boosts[i];
			BoostRaceData result = new BoostRaceData();

			result.Guid = card.GUID;
			result.OvertakeModifier = card.OvertakeModifier();
			result.BlockModifier = card.BlockModifier();
			result.GripModifier = card.GripModifier();
			result.SpeedModifier = card.SpeedModifier();
			result.CornersModifier = card.CornersModifier();
			result.WetnessModifier = card.WetnessModifier();
			result.TyreUseModifier = card.TyreUseModifier();
			result.FuelUseModifier = card.FuelUseModifier();

			boostRaceData[i] = result;
		}

		return boostRaceData;
	}


	#endregion
	#region racing
	/// <summary>
	/// Gets the loadout.
	/// </summary>
	/// <returns>The loadout.</returns>
	/// <param name="loadoutData">Loadout data.</param>
	public QuaroLia.CarStats GetLoadout(QuaroLia.TeamLoadoutData loadoutData)
	{
		return GetLoadout(
			loadoutData.m_driver1Component,
			loadoutData.m_driver2Component,
			loadoutData.m_frontWingComponent,
			loadoutData.m_rearWingComponent,
			loadoutData.m_suspensionComponent,
			loadoutData.m_brakesComponent,
			loadoutData.m_engineComponent,
			loadoutData.m_gearboxComponent
		);
	}
	/// <summary>
	/// Gets the loadout.
	/// </summary>
	/// <returns>The loadout.</returns>
	/// <param name="driver1">Driver 1.</param>
	/// <param name="driver2">Driver 2.</param>
	/// <param name="frontWing">Front wing.</param>
	/// <param name="rearWing">Rear wing.</param>
	/// <param name="suspension">Suspension.</param>
	/// <param name="brakes">Brakes.</param>
	/// <param name="engine">Engine.</param>
	/// <param name="gearbox">Gearbox.</param>
	public QuaroLia.CarStats GetLoadout(QuaroLia.CardIdentifier driver1, QuaroLia.CardIdentifier driver2, 
		QuaroLia.CardIdentifier frontWing, QuaroLia.CardIdentifier rearWing, QuaroLia.CardIdentifier suspension, QuaroLia.CardIdentifier brakes, QuaroLia.CardIdentifier engine, QuaroLia.CardIdentifier gearbox)
	{
		// Each slot must resolve to a card. GetCard<T> returns null when no card of that guid
		// exists or it has the wrong type, and ToStats is then called on that result.
		var stats = new QuaroLia.CarStats()
		{
			m_driver1 = GetCard<DriverCard>(driver1).ToStats(),
			m_driver2 = GetCard<DriverCard>(driver2).ToStats(),
			m_frontWing = GetCard<ComponentCard>(frontWing).ToStats(),
			m_rearWing = GetCard<ComponentCard>(rearWing).ToStats(),
			m_suspension = GetCard<ComponentCard>(suspension).ToStats(),
			m_brakes = GetCard<ComponentCard>(brakes).ToStats(),
			m_engine = GetCard<ComponentCard>(engine).ToStats(),
			m_gearbox = GetCard<ComponentCard>(gearbox).ToStats(),
		};

		return stats;
	}
	#endregion racing

	/// <summary>
	/// These return array copies, so changes to the result do not affect the manager's lists.
	/// </summary>
	public ComponentCard[] Components { get { return m_components.ToArray(); } }
	public DriverCard[] Drivers { get { return m_drivers.ToArray(); } }
	public BoostCard[] Boosts { get { return m_boosts.ToArray(); } }

	#endregion SetupCards
	#region Card Data

	//Base Data
	#region INITIALISATION

	/// <summary>
	/// Initialise all. Called from the GM manager.
	/// </summary>
	public void Initialise_Data()
	{
		// GET ALL CAR COMPONENTS
		for (int i = 0; i < m_frontWingLibrary.dataArray.Length; i++)
		{
			m_frontwingData.Add(m_frontWingLibrary.dataArray[i]);
		}
			
		for (int i = 0; i < m_rearWingLibrary.dataArray.Length; i++)
		{
			m_rearWingData.Add(m_rearWingLibrary.dataArray[i]);
		}
			
		for (int i = 0; i < m_suspensionLibrary.dataArray.Length; i++)
		{
			m_suspensionData.Add(m_suspensionLibrary.dataArray[i]);
		}
			
		for (int i = 0; i < m_brakeLibrary.dataArray.Length; i++)
		{
			m_brakeData.Add(m_brakeLibrary.dataArray[i]);
		}
			
		for (int i = 0; i < m_engineLibrary.dataArray.Length; i++)
		{
			m_engineData.Add(m_engineLibrary.dataArray[i]);
		}
			
		for (int i = 0; i < m_gearboxLibrary.dataArray.Length; i++)
		{
			m_gearboxData.Add(m_gearboxLibrary.dataArray[i]);
		}
			
		//GET ALL DRIVERS
		for (int i = 0; i < m_driverLibrary.dataArray.Length; i++)
		{
			m_driverData.Add(m_driverLibrary.dataArray[i]);
		}

		//GET ALL BOOSTS
		for (int i = 0; i < m_boostlibrary.dataArray.Length; i++)
		{
			m_boostData.Add(m_boostlibrary.dataArray[i]);
		}
	}

	/// <summary>
	/// Gets the default cards guid's
	/// </summary>
	/// <value>The default card guid's</value>
	public string[] GetDefaults()
	{
		// At least two starter drivers are required. The first two in data order fill the two
		// driver slots.
		var starterDrivers = m_driverData.FindAll(delegate (DriversData driver)
		{
			return (driver.ToCard().IsStarterCard);
		});

		// Order is the six part types, then the two drivers. Each part list must contain a starter
		// card, or Find returns null and reading its Guid throws.
		var result = new string[]
		{
			m_frontwingData.Find(delegate (CarComponent component)
			{
				return (component.ToCard().IsStarterCard);
			}).Guid,
			m_rearWingData.Find(delegate (CarComponent component)
			{
				return (component.ToCard().IsStarterCard);
			}).Guid,
			m_suspensionData.Find(delegate (CarComponent component)
			{
				return (component.ToCard().IsStarterCard);
			}).Guid,
			m_brakeData.Find(delegate (CarComponent component)
			{
				return (component.ToCard().IsStarterCard);
			}).Guid,
			m_engineData.Find(delegate (CarComponent component)
			{
				return (component.ToCard().IsStarterCard);
			}).Guid,
			m_gearboxData.Find(delegate (CarComponent component)
			{
				return (component.ToCard().IsStarterCard);
			}).Guid,
			starterDrivers[0].Guid, //note! this means the order on the drivers list defines is the first or second driver. this can cause potential issues in the future
			starterDrivers[1].Guid
		};

		return result;
	}

	/// <summary>
	/// Gets all components libraries
	/// </summary>
	/// <returns>The all components.</returns>
	public List<CarComponent> GetAllComponents()
	{
		var lists = AllComponentLists();

		var newList = new List<CarComponent>();

		// Order is front wing, rear wing, suspension, brake, engine, gearbox. The result is a new
		// list; the data lists themselves are not exposed.
		for ( int i = 0 ; i < lists.Length ; i++ ) {
			newList.AddRange(lists[i]);
		}

		return newList;
	}

	/// <summary>
	/// Gets all drivers
	/// </summary>
	/// <returns>The all drivers.</returns>
	public List<DriversData> GetAllDrivers()
	{
		// Returns the live list, not a copy. SetupCards iterates it, and ClearData empties it.
		return m_driverData;
	}
	/// <summary>
	/// Gets all the boosts.
	/// </summary>
	/// <returns>The all boosts</returns>
	public List<BoostsData> GetAllBoosts()
	{
		return m_boostData;
	}

	/// <summary>
	/// Gets the type of the card within its own library
	/// </summary>
	/// <returns>The type.</returns>
	/// <param name="guid">The GUID of the card</param>
	public Card.Type GetType(string guid)
	{
		foreach (var component in m_frontwingData)
		{
			if (component.Guid == guid)
			{
				return Card.Type.CarPart;
			}
		}

		foreach (var component in m_rearWingData)
		{
			if (component.Guid == guid)
			{
				return Card.Type.CarPart;
			}
		}

		foreach (var component in m_brakeData)
		{
			if (component.Guid == guid)
			{
				return Card.Type.CarPart;
			}
		}

		foreach (var component in m_engineData)
		{
			if (component.Guid == guid)
			{
				return Card.Type.CarPart;
			}
		}

		foreach (var component in m_suspensionData)
		{
			if (component.Guid == guid)
			{
				return Card.Type.CarPart;
			}
		}

		foreach (var component in m_gearboxData)
		{
			if (component.Guid == guid)
			{
				return Card.Type.CarPart;
			}
		}

		foreach (var driverData in m_driverData)
		{
			if (driverData.Guid == guid)
			{
				return Card.Type.Driver;
			}
		}

		foreach (var driverData in m_boostData)
		{
			if (driverData.Guid == guid)
			{
				return Card.Type.Boost;
			}
		}
		// Any guid found in no data list ends here, including an empty string.
		throw new UnityException("Card.Type not found for guid: '" + guid + "'.");
	}
	/// <summary>
	/// Get the internal component type of the specified guid. If it's not in any component, it means it belongs to the driver library so it will throw an exception
	/// </summary>
	/// <returns>The type.</returns>
	/// <param name="guid">The GUID of the card</param>
	public ComponentCard.CarpartType GetComponentType(string guid)
	{
		foreach (var component in m_frontwingData)
		{
			if (component.Guid == guid)
			{
				return ComponentCard.CarpartType.FrontWing;
			}
		}

		foreach (var component in m_rearWingData)
		{
			if (component.Guid == guid)
			{
				return ComponentCard.CarpartType.RearWing;
			}
		}

		foreach (var component in m_brakeData)
		{
			if (component.Guid == guid)
			{
				return ComponentCard.CarpartType.Brakes;
			}
		}

		foreach (var component in m_engineData)
		{
			if (component.Guid == guid)
			{
				return ComponentCard.CarpartType.Engine;
			}
		}

		foreach (var component in m_suspensionData)
		{
			if (component.Guid == guid)
			{
				return ComponentCard.CarpartType.Suspension;
			}
		}

		foreach (var component in m_gearboxData)
		{
			if (component.Guid == guid)
			{
				return ComponentCard.CarpartType.Gearbox;
			}
		}
			
		// Drivers and boosts always reach this throw.
		throw new UnityException("Component not found, perhaps it's a driver: " + guid);
	}

	/// <summary>
	/// Unlocks all the Default Items.
	/// </summary>
	public void UnlockDefaultItems()
	{
		var guids = GetDefaults();

		foreach (var guid in guids)
		{
			UnlockItem(guid);
		}
	}

	/// <summary>
	/// Clears the lists of data.
	/// </summary>
	public void ClearData()
	{
		m_frontwingData.Clear();
		m_rearWingData.Clear();
		m_suspensionData.Clear();
		m_brakeData.Clear();
		m_engineData.Clear();
		m_gearboxData.Clear();
		m_driverData.Clear();
		m_boostData.Clear();
	}

	/// <summary>
	/// Return all car component lists in an array.
	/// </summary>
	/// <returns>The component lists.</returns>
	private List<CarComponent>[] AllComponentLists()
	{
		return new[] {
			m_frontwingData,
			m_rearWingData,
			m_suspensionData,
			m_brakeData,
			m_engineData,
			m_gearboxData
		};
	}

	/// <summary>
	/// Gets the front wing library.
	/// </summary>
	/// <value>The front wing library.</value>
	public CarComponentList FrontWingLibrary { get { return m_frontWingLibrary; } }
	/// <summary>
	/// Gets the rear wing library.
	/// </summary>
	/// <value>The rear wing library.</value>
	public CarComponentList RearWingLibrary { get { return m_rearWingLibrary; } }
	/// <summary>
	/// Gets the suspension library.
	/// </summary>
	/// <value>The suspension library.</value>
	public CarComponentList SuspensionLibrary { get { return m_suspensionLibrary; } }
	/// <summary>
	/// Gets the brake library.
	/// </summary>
	/// <value>The brake library.</value>
	public CarComponentList BrakeLibrary { get { return m_brakeLibrary; } }
	/// <summary>
	/// Gets the engine library.
	/// </summary>
	/// <value>The engine library.</value>
	public CarComponentList EngineLibrary { get { return m_engineLibrary; } }
	/// <summary>
	/// Gets the gearbox library.
	/// </summary>
	/// <value>The gearbox library.</value>
	public CarComponentList GearboxLibrary { get { return m_gearboxLibrary; } }
	/// <summary>
	/// Gets the driver library.
	/// </summary>
	/// <value>The driver library.</value>
	public Drivers Driverlibrary { get { return m_driverLibrary; } }
	/// <summary>
	/// Gets the boosts.
	/// </summary>
	/// <value>The boosts.</value>
	public Boosts BoostLibrary { get { return m_boostlibrary; } }
	/// <summary>
	/// Gets the overtake boost levels.
	/// </summary>
	/// <value>The overtake.</value>
	public BoostTierEffects Overtake { get { return m_overtake; } }
	/// <summary>
	/// Gets the block boost levels.
	/// </summary>
	/// <value>The block.</value>
	public BoostTierEffects Block { get { return m_block; } }
	/// <summary>
	/// Gets the grip boost levels.
	/// </summary>
	/// <value>The grip.</value>
	public BoostTierEffects Grip { get { return m_grip; } }
	/// <summary>
	/// Gets the speed boost levels.
	/// </summary>
	/// <value>The speed.</value>
	public BoostTierEffects Speed { get { return m_speed; } }
	/// <summary>
	/// Gets the corners boost levels.
	/// </summary>
	/// <value>The corners.</value>
	public BoostTierEffects Corners { get { return m_corners; } }
	/// <summary>
	/// Gets the wetness boost levels.
	/// </summary>
	/// <value>The wetness.</value>
	public BoostTierEffects Wetness { get { return m_wetness; } }
	/// <summary>
	/// Gets the tyre use boost levels.
	/// </summary>
	/// <value>The tyre use.</value>
	public BoostTierEffects TyreUse { get { return m_tyreUse; } }
	/// <summary>
	/// Gets the fuel use boost levels
	/// </summary>
	/// <value>The fuel use.</value>
	public BoostTierEffects FuelUse { get { return m_fuelUse; } }
	#endregion Initialisation
	#endregion Card Data
	#region Card Manager User

	#region Initialisation

	protected void Initiaiise_LocalUser()
	{
		if (EllaRiaManager<Save>.HasInstance)
		{
			// This assigns a reference, so m_cardRecords and the save share one dictionary and
			// later record edits land in the save.
			m_cardRecords = EllaRiaManager<Save>.Current.m_cardRecords;
		}
	}

	protected void SetCardRecord_LocalUser(CardRecord cardRecord)
	{
		if (EllaRiaManager<Save>.HasInstance && cardRecord != null)
		{
			string guid = cardRecord.GUID;
			EllaRiaManager<Save>.Current.m_cardRecords[guid] = cardRecord;

			// Each single record change writes the save immediately.
			SaveManager.Save();
		}
	}

	protected void ResetCardRecords_LocalUser()
	{
		if (EllaRiaManager<Save>.HasInstance)
		{
			var startingCards = GetDefaults().ToList(); //make a list of the starting cards that cannot be removed from the users records.

			// Reverse buffers the entries first, so removing from the save's dictionary inside
			// this loop does not break the enumeration.
			foreach (var cardRecord in EllaRiaManager<Save>.Current.m_cardRecords.Reverse()) 
			{
				var guid = cardRecord.Key;
				if (!startingCards.Contains(guid))
					EllaRiaManager<Save>.Current.m_cardRecords.Remove(guid);//if it is not one of the starting cards remove it when we reset the cards, or it makes loging on another account more tricky.
			}

			SaveManager.Save();
		}
	}

	#endregion Initialisation
	#region Network

	private void Awake_Server()
	{
		// Created in Awake so it exists before any network coroutine can start.
		m_networkInterface = new CardManagerRestNetworkInterface();
	}

	public void SetCardDataFromServer(ResponseHelper data)
	{

		// Data lists are cleared first so that repeated syncs replace the data instead of
		// appending duplicates.
		ClearData();

		#region CarParts
		var components = data.GetList<IDictionary<string, object>>(k_carpartsKey);
		for (int i = 0; i < components.Count; i++)
		{
			List<CarComponent> partlist = new List<CarComponent>(); 
			ResponseHelper partData = new ResponseHelper(components[i]);
			string id = partData.GetString("id", string.Empty);
			string dataVersion = partData.GetString("dataVersion", string.Empty);
			string name = partData.GetString("name", string.Empty);
			Rarity rarity = (Rarity)(partData.GetInt("rarity", 0));
			int series = partData.GetInt("series", 0);
			Card.Type cardType = (Card.Type)(partData.GetInt("cardType", 0));
			ComponentCard.CarpartType carPartType = (ComponentCard.CarpartType)(partData.GetInt("carPartType", 0));
			var carPartStatsPerLevelList = partData.GetList<IDictionary<string, object>>("carPartStatsPerLevel");
			for (int j = 0; j < carPartStatsPerLevelList.Count; j++)
			{
				var carPartStatsPerLevel = new ResponseHelper(carPartStatsPerLevelList[j]);
				int reliability = carPartStatsPerLevel.GetInt("reliability", 0);
				int power = carPartStatsPerLevel.GetInt("power", 0);
				int aero = carPartStatsPerLevel.GetInt("aero", 0);
				int grip = carPartStatsPerLevel.GetInt("grip", 0);
				float pitStopTime = carPartStatsPerLevel.GetFloat("pitStopTime", 0.0f);
				int cardsToUpgrade = carPartStatsPerLevel.GetInt("cardsToUpgrade", 0);
				int softCurrencyToUpgrade = carPartStatsPerLevel.GetInt("softCurrencyToUpgrade", 0);
				CarComponent part = new CarComponent();
				part.Guid = id;
				part.Name = name;
				// Each entry in carPartStatsPerLevel becomes one level. The first entry is level
				// 1, the second level 2, and so on.
				part.Level = j+1;
				part.RARITY = rarity;
				part.Series = series;
				part.Reliability = reliability;
				part.Power = power;
				part.Aero = aero;
				part.Grip = grip;
				part.PitStopTime = pitStopTime;
				part.CardsToUpgrade = cardsToUpgrade;
				part.CoinsToUpgrade = softCurrencyToUpgrade;
				partlist.Add(part);
			}
			// Part types outside these six cases, including Max, are dropped.
			switch(carPartType)
			{
				case ComponentCard.CarpartType.FrontWing:
					m_frontwingData.AddRange(partlist);
					break;
				case ComponentCard.CarpartType.RearWing:
					m_rearWingData.AddRange(partlist);
					break;
				case ComponentCard.CarpartType.Brakes:
					m_brakeData.AddRange(partlist);
					break;
				case ComponentCard.CarpartType.Engine:
					m_engineData.AddRange(partlist);
					break;
				case ComponentCard.CarpartType.Suspension:
					m_suspensionData.AddRange(partlist);
					break;
				case ComponentCard.CarpartType.Gearbox:
					m_gearboxData.AddRange(partlist);
					break;
			}
		}
		#endregion CarPart

		#region Drivers
		var drivers = data.GetList<IDictionary<string, object>>(k_driversKey);
		for (int i = 0; i < drivers.Count; i++)
		{
			List<DriversData> driverlist = new List<DriversData>(); 
			ResponseHelper driverData = new ResponseHelper(drivers[i]);
			string id = driverData.GetString("id", string.Empty);
			string dataVersion = driverData.GetString("dataVersion", string.Empty);
			string name = driverData.GetString("name", string.Empty);
			Rarity rarity = (Rarity)(driverData.GetInt("rarity", 0));
			int series = driverData.GetInt("series", 0);
			Card.Type cardType = (Card.Type)(driverData.GetInt("cardType", 0));
			string icon = driverData.GetString("icon", string.Empty);
			string country = driverData.GetString("country", string.Empty);
			string birthday = driverData.GetString("birthday", string.Empty);
			string team = driverData.GetString("team", string.Empty);
			int podiumns = driverData.GetInt("numPodiums", 0);
			int championshipWins = driverData.GetInt("numChampionships", 0);
			int highestRaceFinish = driverData.GetInt("highestRaceFinish", 0);
			int highestGridPosition = driverData.GetInt("highestGridPosition", 0);
			string bio = driverData.GetString("bio", string.Empty);
			var driverStatsPerLevelList = driverData.GetList<IDictionary<string, object>>("driverStatsPerLevel");
			for (int j = 0; j < driverStatsPerLevelList.Count; j++)
			{
				var driverStatsPerLevel = new ResponseHelper(driverStatsPerLevelList[j]);
				int overtaking = driverStatsPerLevel.GetInt("overtaking", 0);
				int blocking = driverStatsPerLevel.GetInt("blocking", 0);
				int smoothness = driverStatsPerLevel.GetInt("smoothness", 0);
				int fuelUse = driverStatsPerLevel.GetInt("fuelUse", 0);
				int tyreUse = driverStatsPerLevel.GetInt("tyreUse", 0);
				int wetWeatherability = driverStatsPerLevel.GetInt("wetWeatherability", 0);
				int cardsToUpgrade = driverStatsPerLevel.GetInt("cardsToUpgrade", 0);
				int softCurrencyToUpgrade = driverStatsPerLevel.GetInt("softCurrencyToUpgrade", 0);
				DriversData driver = new DriversData();
				driver.Guid = id;
				driver.Name = name;
				// Takes everything after the first space, e.g. "First Last" gives "Last" and "A B
				// C" gives "B C". With no space, IndexOf returns -1, so the whole name is kept.
				driver.Tagname = name.Substring(name.IndexOf(' ')+1);
				driver.Level = j+1;
				driver.RARITY = rarity;
				driver.Series = series;
				driver.Icon = icon;
				driver.Overtaking = overtaking;
				driver.Blocking = blocking;
				driver.Smoothness = smoothness;
				driver.Fueluse = fuelUse;
				driver.Tyreuse = tyreUse;
				driver.Wetweatherability = wetWeatherability;
				driver.Cardstoupgrade = cardsToUpgrade;
				driver.Coinstoupgrade = softCurrencyToUpgrade;
				driverlist.Add(driver);
			}
			m_driverData.AddRange(driverlist);
		}
		#endregion Drivers
				
		#region Boosts
		var boosts = data.GetList<IDictionary<string, object>>(k_boostsKey);
		for (int i = 0; i < boosts.Count; i++)
		{
			BoostsData boostData = new BoostsData();
			ResponseHelper boostArray = new ResponseHelper(boosts[i]);

			var dataVersion = boostArray.GetString("dataVersion", string.Empty);
			boostData.Guid = boostArray.GetString("id", string.Empty);

			boostData.Internalname = boostArray.GetString("name", string.Empty);
			// The internal name and the localisation key are both taken from "name".
			boostData.Namelocalisationkey = boostArray.GetString("name", string.Empty);
			boostData.Description = boostArray.GetString("description", string.Empty);
			boostData.Icon = boostArray.GetString("icon", string.Empty);
			boostData.Overtaketier = boostArray.GetInt("overtakeTier", 0);
			boostData.Blocktier = boostArray.GetInt("blockTier", 0);
			boostData.Griptier = boostArray.GetInt("gripTier", 0);
			boostData.Speedtier = boostArray.GetInt("speedTier", 0);
			boostData.Cornerstier = boostArray.GetInt("cornersTier", 0);
			boostData.Wetnesstier = boostArray.GetInt("wetnessTier", 0);
			boostData.Tyreusetier = boostArray.GetInt("tyreUseTier", 0);
			boostData.Fuelusetier = boostArray.GetInt("fuelUseTier", 0);
			m_boostData.Add(boostData);
		}
		#endregion Boosts

		// The cards are rebuilt from the freshly loaded data lists. The default items are then
		// unlocked; GetDefaults reads those same lists.
		SetupCards();
		UnlockDefaultItems();
	}

	//NEW SERVER API
	public void SetDeckFromServer(IDictionary<string, object> responseData)
	{
		UnityEngine.Debug.Log("[GameLoginManager] - Set card manager deck from server");
			
		// Records are reset first so cards the server no longer lists are dropped. The starter
		// cards from GetDefaults are kept.
		ResetCardRecords();

		ResponseHelper responseHelper = new ResponseHelper(responseData);


		if (responseHelper.ContainsKey(k_deckKey))
		{
			ResponseHelper ownedCardsHelper = new ResponseHelper(responseHelper.GetDictionary(k_deckKey));

			// Drivers and boosts are parsed only when the deck also contains car parts.
			if (ownedCardsHelper.ContainsKey(k_carpartsKey))
			{
				UpdateOwnedCards(ownedCardsHelper, k_carpartsKey);
				UpdateOwnedCards(ownedCardsHelper, k_driversKey);
				UpdateOwnedBoosts(ownedCardsHelper, k_boostsKey);
			}
		}

		else
		{
			Debug.LogWarning("[CardManager_Server] - No deck data contained in server sync response.");
		}

		// This flag is cleared only after the first deck sync. Records created during that sync
		// raise no notification badges; later ones do. It is cleared even when the response has no
		// deck.
		m_isInitialRecordLoad = false;

	}

	public void UpdateOwnedCards(ResponseHelper deckHelper, string cardKey)
	{
		List<object> cardRecords = deckHelper.GetList<object>(cardKey);
		
		foreach (var card in cardRecords)
		{
			// Each element is cast directly, so an entry that is not a dictionary throws
			// InvalidCastException.
			ParseServerCardRecord((IDictionary<string,object>)card);
		}
	}

	public void UpdateOwnedBoosts(ResponseHelper deckHelper, string boostsKey)
	{
		List<object> boostsRecords = deckHelper.GetList<object>(boostsKey);
		foreach (var boosts in boostsRecords)
		{
			ParseServerBoostRecord((IDictionary<string,object>)boosts);
		}
	}

	public void DebugAddCard(string guid, int amountToAdd, Action<bool> onComplete)
	{
		// An empty guid fails synchronously, with false passed to the callback, and starts no
		// request.
		if (string.IsNullOrEmpty(guid))
		{
			Debug.LogError("[CardManager_Server] - Trying to debug add a card with a null or empty guid!");

			if (onComplete != null)
			{
				onComplete(false);
			}

			return;
		}

		StartCoroutine(OnDebugAddCard(guid,amountToAdd, onComplete));
	}

	public void UpgradeItem(string guid, Action<bool> onComplete)
	{

		if (string.IsNullOrEmpty(guid))
		{
			Debug.LogError("[CardManager_Server] - Trying to debug add a card with a null or empty guid!");

			if (onComplete != null)
			{
				onComplete(false);
			}

			return;
		}

		StartCoroutine(OnUpgradeItem(guid, onComplete));
	}

	public void UpdateCardRecordsFromServer(object serverRecords)
	{
		IList<object> records = serverRecords as IList<object>;

		// Input that is not an IList<object> is ignored and raises no event.
		if (records != null)
		{
			foreach (var record in records)
			{
				ParseServerCardRecord(record as Dictionary<string, object>);
			}
				
			EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
		}
	}

	private IEnumerator OnDebugAddCard(string guid, int amountToAdd, Action<bool> OnComplete)
	{
		Debug.Log("[CardManager_Server] - Debug add card with guid '" + guid + "'.");

		bool success = false;

		IDictionary<string, object> args = new Dictionary<string, object>();

		args.Add(k_guidKey, guid);
		args.Add(k_amountKey, amountToAdd);

		IDictionary<string, object> response = new Dictionary<string, object>();

		yield return StartCoroutine(m_networkInterface.debugAddCard(args, response));

		// Success means only that the response has no "errorCode". The callback runs in both
		// outcomes.
		if (!response.ContainsKey("errorCode"))
		{
			ResponseHelper responseHelper = new ResponseHelper(response);
			IDictionary<string,object> cardRecord = responseHelper.GetDictionary("cardRecord");

			ParseServerCardRecord(cardRecord);

			success = true;
			EventRouter.Global.RouteEvent(F1EventCode.CardsChanged);
		}

		if (OnComplete != null)
		{
			OnComplete(success);
		}

		yield return null;
	}

	private void ParseServerCardRecord(IDictionary<string,object> serverRecord){ 

		ResponseHelper record = new ResponseHelper (serverRecord);
		string guid = record.GetString (k_guidKey, string.Empty);

		// GetType throws UnityException for a guid found in no data list, including an empty guid.
		// Card data must therefore be loaded before any record is parsed.
		Card.Type cardType = GetType(guid);
		// Boost records default to k_defaultBoostLevel and other records to k_defaultCardLevel,
		// before the increment below.
		int defaultLevel = cardType == Card.Type.Boost ? k_defaultBoostLevel : k_defaultCardLevel;

		int level = record.GetInt (k_levelKey, defaultLevel);
		int amount = record.GetInt (k_amountKey, 0);

		// Server levels are zero-based, while card levels are 1-based (SetCardDataFromServer
		// assigns j+1). The increment maps them, so server level 0 becomes card level 1.
		level++;

		SetCardRecord (guid, level, amount);
	}

	private void ParseServerBoostRecord(IDictionary<string,object> boostRecord)
	{
		ResponseHelper record = new ResponseHelper (boostRecord);

		string guid = record.GetString (k_guidKey, string.Empty);
		int amount = record.GetInt (k_amountKey, 0);

		// Boost records always use level 1; any level sent by the server is ignored.
		SetCardRecord (guid, k_defaultBoostLevel, amount);
	}

	private IEnumerator OnUpgradeItem(string guid, Action<bool> OnComplete)
	{
		Debug.Log("[CardManager_Server] - Upgrade card with guid '" + guid + "'.");
		// The card is read at level 1 before the request, and its name, type and rarity feed the
		// analytics event sent after a successful upgrade.
		Card card = GetCard(guid, k_defaultBoostLevel);

		bool success = false;

		IDictionary<string, object> args = new Dictionary<string, object>();
		args.Add(k_guidKey, guid);

		IDictionary<string, object> response = new Dictionary<string, object>();

		yield return StartCoroutine(m_networkInterface.upgradeCard(args, response));
		ResponseHelper responseData = new ResponseHelper(response);
		// Records are updated and the events raised only when the response has no "errorCode". The
		// callback always runs.
		if (!responseData.ContainsKey("errorCode"))
		{
			IDictionary<string,object> serverDataCard = responseData.GetDictionary("card");

			ParseServerCardRecord(serverDataCard);

			//Analytics. An event every time a PC item is upgraded.
			var itemName = card.Name;
			var cardType = card.CardType.ToString();
			var rarity = card.Rarity.ToString();

			ZalnoviaSingleton<AnalyticsCollector>.Get.UpgradePurchased(itemName, rarity, cardType, guid);

			EventRouter.Global.RouteEvent(F1EventCode.CardsChanged);
			success = true;
		}

		if (OnComplete != null)
		{
			OnComplete(success);
		}

		yield return null;
	}
		
	#endregion Network
	#region User CardRecords

	public void Initialise_User()
	{
	}
		
	public void SetCardRecord(string guid, int level, int count)
	{
		if (string.IsNullOrEmpty(guid))
		{
			ZalnoviaCore.LogError("[CardManager_User] - guid is null or empty when trying to set a card record!");
			return;
		}

		// Records are accepted only for guids that already have a set-up card, so SetupCards must
		// run before the server deck is applied.
		if (!DoesCardExist(guid))
		{
			ZalnoviaCore.LogError("[CardManager_User] - Card with the guid '" + guid + "' does not exist!");
			return;
		}

		CardRecord cardRecord = null;

		// The count is passed on, but it is overwritten just below in either branch.
		if (!m_cardRecords.ContainsKey(guid))
		{
			//Adds a new record, increases any notifiactions badge required.
			cardRecord = AddNewCardRecord(guid, count);
		}
		else
		{
			cardRecord = m_cardRecords[guid];
		}

		// The level and amount are overwritten, not added to. AddCardsToRecord is the method that
		// accumulates.
		cardRecord.Level = level;
		cardRecord.Amount = count;
		// Also raises InventoryChanged, once per record set.
		UnlockItem(guid);
	}

	private CardRecord AddNewCardRecord(string guid, int count)
	{
		// The new record starts at k_defaultCardLevel (0). Callers then set the level or rely on
		// UnlockItem to lift it to 1.
		CardRecord record = new CardRecord(guid, k_defaultCardLevel, count);
		m_cardRecords.Add(guid, record);

		// Badges are counted only after the initial load. The first check that matches wins, so a
		// guid found as a component never counts as a driver or boost.
		if (!m_isInitialRecordLoad)
		{
			if (Game.CardManager.IsComponent(guid))
			{
				EllaRiaManager<Save>.Current.m_partCardsNotifications++;
			}
			else if (Game.CardManager.IsDriver(guid))
			{
				EllaRiaManager<Save>.Current.m_driverCardsNotifications++;
			}
			else if (Game.CardManager.IsBoost(guid))
			{
				EllaRiaManager<Save>.Current.m_boostCardsNotifications++;
			}
		}

		return record;
	}

	public void AddCardsToRecord(string guid, int count = 1)
	{
		CardRecord cardRecord = null;

		// Unlike SetCardRecord, this does not check DoesCardExist. A new record takes count as its
		// amount, and UnlockItem then raises its level from 0 to 1.
		if (!m_cardRecords.ContainsKey(guid))
		{
			cardRecord = AddNewCardRecord(guid, count);
		}
		else
		{
			cardRecord = m_cardRecords[guid];
			cardRecord.Amount += count;
		}

		UnlockItem(guid);
	}

	public void ResetCardRecords()
	{
		var startingCards = GetDefaults().ToList(); //make a list of the starting cards that cannot be removed from the users records.

		// Enumerable.Reverse buffers the whole dictionary before yielding. That lets the loop
		// remove entries without invalidating the enumerator it is reading from.
		foreach (var cardRecord in m_cardRecords.Reverse()) 
		{
			var guid = cardRecord.Key;
			if (!startingCards.Contains(guid))
				m_cardRecords.Remove(guid);//if it is not one of the starting cards remove it when we reset the cards, or it makes loging on another account more tricky.
		}
	}

	public T GetPlayerCard<T>(string guid) where T : Card
	{
		// An unowned guid yields level 0. GetCard clamps that to 1, so this returns the level-1
		// card even when the player has no record.
		int level = GetCardRecordLevel (guid);

		Card card = GetCard (guid, level);

		return card == null ? null : card as T;
	}

	public int GetCardRecordLevel(string guid)
	{
		CardRecord cardRecord = GetCardRecord(guid);

		// Unowned cards report level 0, which matches k_defaultCardLevel.
		if (cardRecord != null)
			return cardRecord.Level;

		return 0;
	}

	public void SetCardRecordLevel(string guid, int level)
	{
		CardRecord cardRecord = GetCardRecord(guid);
		if (cardRecord != null)
			cardRecord.Level = level;
	}

	public int GetCardRecordAmount(string guid)
	{
		CardRecord cardRecord = GetCardRecord(guid);

		if (cardRecord != null)
			return cardRecord.Amount;

		return 0;
	}

	public void SetCardRecordAmount(string guid, int amount)
	{
		CardRecord cardRecord = GetCardRecord(guid);

		if (cardRecord != null)
			cardRecord.Amount = amount;
	}

	public bool DoesOwnCard(string guid)
	{
		CardRecord record = GetCardRecord(guid);

		return record != null;
	}

	public int UpgradeableCardCount()
	{
		int result = 0;

		foreach (KeyValuePair<string, CardRecord> pair in m_cardRecords)
		{
			if (pair.Value.Amount == 0)
			{
				continue;
			}

			// On a missing level, GetCard<T> logs and falls back to the level-1 card.
			Card card = GetCard<Card>(pair.Value);

			if (card != null)
			{
				// Despite its name, this holds the owned amount. A record counts as upgradeable
				// when it owns at least CardsToUpgrade of its current-level card, e.g. 10 owned
				// against 8 required. A CardsToUpgrade of 0 never counts.
				int level = pair.Value.Amount;

				int cardsToUpgrade = card.CardsToUpgrade;

				if (cardsToUpgrade > 0 && level >= cardsToUpgrade)
				{
					result++;
				}

			}

		}

		return result;
	}

	/// <summary>
	/// Gets the card record.
	/// </summary>
	/// <returns>The card record.</returns>
	/// <param name="guid">Guid.</param>
	private CardRecord GetCardRecord(string guid)
	{
		if (m_cardRecords.ContainsKey(guid))
		{
			return m_cardRecords[guid];
		}

		return null;
	}

	private void UnlockItem(string guid)
	{
		if (!m_cardRecords.ContainsKey(guid))
		{
			// A record created here starts at level 1 with an amount of 1.
			CardRecord cardRecord = new CardRecord(guid, k_defaultBoostLevel, 1);
			m_cardRecords.Add(guid, cardRecord);
		}

		// A record at level 0 is lifted to level 1, so every record UnlockItem has seen resolves
		// to a real card through GetCard.
		if (m_cardRecords[guid].Level == k_defaultCardLevel)
		{
			m_cardRecords[guid].Level = k_defaultBoostLevel;
		}

		EventRouter.Global.RouteEvent(F1EventCode.InventoryChanged);
	}

	#endregion User CardRecords
	#region Boosts

	public void ConsumeBoosts(string guid, int count = 1)
	{
		if ( string.IsNullOrEmpty(guid))
		{
			ZalnoviaCore.LogError("[CardManager_User_Boosts] - can't consume a boost with a null or empty guid");
			return;
		}

		if (count < 1)
		{
			ZalnoviaCore.LogWarning("[CardManager_User_Boosts] - can't consume a boost with a count lower than 1");
			// Any count below 1 is coerced to 1; k_defaultBoostLevel equals 1 here.
			count = k_defaultBoostLevel;
		}

		CardRecord cardRecord = GetCardRecord(guid);

		if (cardRecord != null)
			cardRecord.Amount = Mathf.Max(cardRecord.Amount - count, 0);//we never want to go bellow zero.
	}
	#endregion Boosts
	#endregion Card Manager User
	#region Sub Classes

		[Serializable]
	public class BoostTierEffects
	{
		/// <summary>
		/// Unity's Range attribute also works on int fields, giving a 0 to 100 slider in the
		/// inspector.
		/// </summary>
		[SerializeField] [Range(0.0f, 100.0f)] 
		private int m_tier1;

		[SerializeField] [Range(0.0f, 100.0f)] 
		private int m_tier2;

		[SerializeField] [Range(0.0f, 100.0f)] 
		private int m_tier3;

		[SerializeField] [Range(0.0f, 100.0f)] 
		private int m_tier4;

		[SerializeField] [Range(0.0f, 100.0f)] 
		private int m_tier5;

		public float GetModifierForTier(int tier)
		{
			// Index 0 is a fixed zero, so tier 0 means no effect and tiers 1 to 5 map straight to
			// the fields.
			int[] modifierByTier = new int[]
			{
				0,
				m_tier1,
				m_tier2,
				m_tier3,
				m_tier4,
				m_tier5
			};

			// Tiers above 5 log an error and yield no modifier.
			if (tier >= modifierByTier.Length)
			{
				ZalnoviaCore.LogError("[CardManager_Data] - tier '" + tier + "' doesn't exists in the modifers list.");
				return 0.0f;
			}

			int value = modifierByTier[tier];

			// Fields hold percentages (0 to 100); the result is a fraction. For example, m_tier3 =
			// 25 gives tier 3 a value of 0.25.
			return value * 0.01f;
		}
	}
	#endregion Sub Classes
}
