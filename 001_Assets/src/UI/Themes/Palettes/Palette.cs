/*
 * Holds the game's inspector-assigned colours, sprites and team materials in one asset and maps
 * gameplay enums to them. Callers pass a tyre, rarity, team, crate, weather, boost modifier, round
 * or division and get the configured value back. Tyre, rarity, rating, crate and component lookups
 * throw for values they do not map. Weather, boost effect and round lookups return null, white,
 * clear or a default item type instead. Team, boost tier and division lookups fall back to the
 * last entry or a clamped index.
 */
using System;
using UnityEngine;
using QuaroLia;

public class Palette : ScriptableObject
{
	/// <summary>
	/// Keys for GetColor, also stored by PaletteTinter. Members have no explicit values, so Unity
	/// saves them by position, and inserting one mid-list changes what already saved components
	/// point to.
	/// </summary>
	public enum EItemType
	{
		SoftTyres,
		HardTyres,
		WetTyres,
		CommonCard,
		RareCard,
		EpicCard,
		PlayerTeam,
		RivalTeam,
		LowRating,
		MedRating,
		HighRating,
		GainResourceColor,
		LoseResourceColor,
		EmptyCrate,
		FreeCrate,
		StandardCrate,
		GoldCrate,
		EpicCrate,
		RaceCrate,
		SoftCurrency,
		PremiumCurrency,
		SafetyCar,
		CompareDeltaPositive,
		CompareDeltaNegative,
		StarterCard,
		RaceWeekendRoundQualifying,
		RaceWeekendRoundOpening,
		RaceWeekendRoundAllOut,
		Boost

	}

	/// <summary>
	/// Pairs a team with the colour and material used for it. GetTeamBranding finds entries by
	/// Team.
	/// </summary>
	[Serializable]
	public struct TeamBranding
	{
		public Team		Team;
		public Color	Color;
		public Material	Material;
	}

	/// <summary>
	/// Open and closed icons for one crate type, read by CrateIconOpen and CrateIconClosed.
	/// </summary>
	[Serializable]
	public struct CrateSettings
	{
		public Sprite	IconClosed;
		public Sprite	IconOpen;
	}

	[Header("Tyres")]
	public Color	SoftTyres;
	public Color	HardTyres;
	public Color	WetTyres;
	public Sprite	SoftTyresSprite;
	public Sprite	HardTyresSprite;
	public Sprite	WetTyresSprite;

	[Header("Teams")]
	public TeamBranding	SafetyCarBranding;
	/// <summary>
	/// GetTeamBranding searches this array in order. The last element doubles as the fallback for
	/// teams with no entry, and Team.Safety is never looked up here.
	/// </summary>
	public TeamBranding	[] TeamBrandings;

	[Header("Cards")]
	[Header("Starter")]
	public Color	StarterCard;

	public Sprite	StarterCardImage;
	public Sprite	StarterCardHUDImage;

	[Header("1. Common")]
	public Color	CommonCard;

	public Sprite	CommonCardImage;
	public Sprite	CommonCardHUDImage;

	[Header("2. Rare")]
	public Color	RareCard;

	public Sprite	RareCardImage;
	public Sprite	RareCardHUDImage;

	[Header("3. Epic")]
	public Color	EpicCard;

	public Sprite	EpicCardImage;
	public Sprite	EpicCardHUDImage;

	[Header("Components")]
	public Sprite	FrontWingImage;

	public Sprite	RearWingImage;
	public Sprite	SuspensionImage;
	public Sprite	BrakesImage;
	public Sprite	EngineImage;
	public Sprite	GearboxImage;

	[Header("Track Rating")]
	public Color	LowRating;

	public Color	MedRating;
	public Color	HighRating;

	[Header("Winnings")]
	public Color	GainResourceColor;

	public Color	LoseResourceColor;

	[Header("Crates")]
	public CrateSettings	EmptyCrateSettings;

	public CrateSettings	FreeCrateSettings;
	public CrateSettings	RaceCrateSettings;
	public CrateSettings	StandardCrateSettings;
	public CrateSettings	GoldCrateSettings;
	public CrateSettings	EpicCrateSettings;
	public CrateSettings	LegendaryCrateSettings;
	public CrateSettings	FTUECrateSettings;

	[Header("Weather")]
	public Sprite	IconSunny;

	public Color	ColorSunny;

	public Sprite	IconPartlyCloudy;

	public Color	ColorPartlyCloudy;

	public Sprite	IconCloudy;

	public Color	ColorCloudy;

	public Sprite	IconLightRain;

	public Color	ColorLightRain;

	public Sprite	IconHeavyRain;

	public Color	ColorHeavyRain;

	[Header("Currencies")]
	public Color	SoftCurrency;

	public Color	PremiumCurrency;

	public Sprite	SoftCurrencyImage;

	public Sprite	PremiumCurrencyImage;

	[Header("Boosts")]
	public Color	ColourBoosts;

	/// <summary>
	/// GetBoostTier indexes this array by tier minus one. It has five slots by default, though the
	/// asset can resize it.
	/// </summary>
	public Sprite[]	BoostTiers = new Sprite[5];

	public Sprite	BoostEffectOvertake;
	public Sprite	BoostEffectBlock;
	public Sprite	BoostEffectGrip;
	public Sprite	BoostEffectSpeed;
	public Sprite	BoostEffectCorners;
	public Sprite	BoostEffectWetness;
	public Sprite	BoostEffectTyreUse;
	public Sprite	BoostEffectFuelUse;

	[Header("Race Weekend")]
	public Color	RaceWeekendRoundQualifying;

	public Color	RaceWeekendRoundOpening;
	public Color	RaceWeekendRoundAllOut;

	[Header("Divisions")]
	public Sprite[]	DivisionSprites;

	[Header("General UI")]

	public Color	CompareDeltaPositive;

	public Color	CompareDeltaNegative;

	public Color	CompareDeltaSame;
	public Color	UpgradeCardComparison;

	#region Accessors

	/// <summary>
	/// Returns the colour for an item key. PlayerTeam and RivalTeam go through GetTeamBranding,
	/// SafetyCar reads SafetyCarBranding, and Boost reads ColourBoosts.
	/// </summary>
	public Color GetColor(EItemType item)
	{
		switch (item)
		{
			case EItemType.SoftTyres:
				return SoftTyres;
			case EItemType.HardTyres:
				return HardTyres;
			case EItemType.WetTyres:
				return WetTyres;
			case EItemType.StarterCard:
				return StarterCard;
			case EItemType.CommonCard:
				return CommonCard;
			case EItemType.RareCard:
				return RareCard;
			case EItemType.EpicCard:
				return EpicCard;
			case EItemType.PlayerTeam:
				TeamBranding playerBranding = GetTeamBranding(Team.Player);
				return playerBranding.Color;
			case EItemType.RivalTeam:
				return GetTeamBranding(Team.Rival).Color;
			case EItemType.LowRating:
				return LowRating;
			case EItemType.MedRating:
				return MedRating;
			case EItemType.HighRating:
				return HighRating;
			case EItemType.GainResourceColor:
				return GainResourceColor;
			case EItemType.LoseResourceColor:
				return LoseResourceColor;
			case EItemType.SoftCurrency:
				return SoftCurrency;
			case EItemType.PremiumCurrency:
				return PremiumCurrency;
			case EItemType.SafetyCar:
				return SafetyCarBranding.Color;
			case EItemType.CompareDeltaPositive:
				return CompareDeltaPositive;
			case EItemType.CompareDeltaNegative:
				return CompareDeltaNegative;
			case EItemType.RaceWeekendRoundQualifying:
				return RaceWeekendRoundQualifying;
			case EItemType.RaceWeekendRoundOpening:
				return RaceWeekendRoundOpening;
			case EItemType.RaceWeekendRoundAllOut:
				return RaceWeekendRoundAllOut;
			case EItemType.Boost:
				return ColourBoosts;

		}

		// Reached by the six crate keys, which have no case, and by any value outside the enum,
		// e.g. (EItemType)99.
		throw new ArgumentException($"Provided item type [{item}] doesn't have a colour!");
	}

	/// <summary>
	/// Reads the same fields as GetColor's tyre keys and throws for any other tyre.
	/// </summary>
	public Color TyreColor(ETyreType tyre)
	{
		switch (tyre)
		{
			case ETyreType.Soft:
				return SoftTyres;
			case ETyreType.Hard:
				return HardTyres;
			case ETyreType.Wet:
				return WetTyres;
			default:
				throw new ArgumentOutOfRangeException("tyre", tyre, null);
		}
	}

	public Sprite TyreSprite(ETyreType tyre)
	{
		switch (tyre)
		{
			case ETyreType.Soft:
				return SoftTyresSprite;
			case ETyreType.Hard:
				return HardTyresSprite;
			case ETyreType.Wet:
				return WetTyresSprite;
			default:
				throw new ArgumentOutOfRangeException("tyre", tyre, null);
		}
	}

	/// <summary>
	/// Converts a tyre to its GetColor key, e.g. Wet to EItemType.WetTyres, for code that works
	/// with item types instead of tyres.
	/// </summary>
	public EItemType TyreType(ETyreType tyre)
	{
		switch (tyre)
		{
			case ETyreType.Soft:
				return EItemType.SoftTyres;
			case ETyreType.Hard:
				return EItemType.HardTyres;
			case ETyreType.Wet:
				return EItemType.WetTyres;
			default:
				throw new ArgumentOutOfRangeException("tyre", tyre, null);
		}
	}

	/// <summary>
	/// Both TeamColor overloads and TeamMaterial go through GetTeamBranding, so they share its
	/// fallback to the last entry.
	/// </summary>
	public Color TeamColor(ClientCar car)
	{
		return GetTeamBranding(car.Team).Color;
	}

	public Color TeamColor(Team team)
	{
		return GetTeamBranding(team).Color;
	}

	public Material TeamMaterial(ClientCar car)
	{
		return GetTeamBranding(car.Team).Material;
	}

	/// <summary>
	/// Lookup order: Safety returns SafetyCarBranding, then the first TeamBrandings entry whose
	/// Team matches, then the last entry. An empty TeamBrandings array makes that fallback index
	/// -1, which throws.
	/// </summary>
	private TeamBranding GetTeamBranding(Team team)
	{
		if (team == Team.Safety)
			return SafetyCarBranding;

		foreach (TeamBranding t in TeamBrandings)
			if (t.Team == team)
				return t;

		return TeamBrandings[TeamBrandings.Length - 1];
	}

	public Color CardRarity(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.Starter:
				return StarterCard;
			case Rarity.Common:
				return CommonCard;
			case Rarity.Rare:
				return RareCard;
			case Rarity.Epic:
				return EpicCard;
			default:
				throw new ArgumentOutOfRangeException("rarity", rarity, null);
		}
	}

	/// <summary>
	/// isStarter is checked before the rarity, so Rarity.Epic with isStarter true still gets
	/// StarterCardImage. Rarity.Starter without the flag throws.
	/// </summary>
	public Sprite CardRarityImage(Rarity rarity, bool isStarter = false)
	{
		if (isStarter)
			return StarterCardImage;

		switch (rarity)
		{
			case Rarity.Common:
				return CommonCardImage;
			case Rarity.Rare:
				return RareCardImage;
			case Rarity.Epic:
				return EpicCardImage;
			// Starter falls through to the throw, because the starter image is only chosen through
			// isStarter.
			case Rarity.Starter:
			default:
				throw new ArgumentOutOfRangeException("Rarity", rarity, null);
		}
	}

	/// <summary>
	/// Same lookup as CardRarityImage, but it returns the HUD variants.
	/// </summary>
	public Sprite CardRarityHUDImage(Rarity rarity, bool isStarter = false)
	{
		if (isStarter)
			return StarterCardHUDImage;

		switch (rarity)
		{
			case Rarity.Common:
				return CommonCardHUDImage;
			case Rarity.Rare:
				return RareCardHUDImage;
			case Rarity.Epic:
				return EpicCardHUDImage;
			case Rarity.Starter:
			default:
				throw new ArgumentOutOfRangeException("Rarity", rarity, null);
		}
	}

	/// <summary>
	/// Returns the localised rarity name. Values outside the four handled rarities throw
	/// ArgumentException.
	/// </summary>
	public string GetRarityName(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.Starter:
				return Game.Localise(LocalisationKeys.CARD_RARITY_STARTER);
			case Rarity.Common:
				return Game.Localise(LocalisationKeys.CARD_RARITY_COMMON);
			case Rarity.Rare:
				return Game.Localise(LocalisationKeys.CARD_RARITY_RARE);
			case Rarity.Epic:
				return Game.Localise(LocalisationKeys.CARD_RARITY_EPIC);
		}

		throw new ArgumentException($"No name set up for rarity: {rarity}");
	}

	public Sprite ComponentImage(ComponentCard component)
	{
		return ComponentImage(component.ComponentType);
	}

	/// <summary>
	/// Checks the six part types in turn and throws ArgumentOutOfRangeException for any other
	/// value.
	/// </summary>
	public Sprite ComponentImage(ComponentCard.CarpartType componentType)
	{
		if (componentType == ComponentCard.CarpartType.FrontWing) return FrontWingImage;
		if (componentType == ComponentCard.CarpartType.RearWing) return RearWingImage;
		if (componentType == ComponentCard.CarpartType.Suspension) return SuspensionImage;
		if (componentType == ComponentCard.CarpartType.Brakes) return BrakesImage;
		if (componentType == ComponentCard.CarpartType.Engine) return EngineImage;
		if (componentType == ComponentCard.CarpartType.Gearbox) return GearboxImage;
		throw new ArgumentOutOfRangeException();
	}

	public Color Rating(F1TrackData.Rating rating)
	{
		switch (rating)
		{
			case F1TrackData.Rating.Low:
				return LowRating;
			case F1TrackData.Rating.Medium:
				return MedRating;
			case F1TrackData.Rating.High:
				return HighRating;
			default:
				throw new ArgumentOutOfRangeException("rating", rating, null);
		}
	}

	/// <summary>
	/// Crate.Type.None maps to EmptyCrateSettings. CrateIconClosed below uses the same mapping for
	/// the closed icon.
	/// </summary>
	public Sprite CrateIconOpen(Crate.Type crateType)
	{
		switch (crateType)
		{
			case Crate.Type.None:
				return EmptyCrateSettings.IconOpen;
			case Crate.Type.Free:
				return FreeCrateSettings.IconOpen;
			case Crate.Type.Race:
				return RaceCrateSettings.IconOpen;
			case Crate.Type.Standard:
				return StandardCrateSettings.IconOpen;
			case Crate.Type.Gold:
				return GoldCrateSettings.IconOpen;
			case Crate.Type.Epic:
				return EpicCrateSettings.IconOpen;
			case Crate.Type.Legendary:
				return LegendaryCrateSettings.IconOpen;
			case Crate.Type.FTUE:
				return FTUECrateSettings.IconOpen;
			default:
				throw new ArgumentOutOfRangeException("crateType", crateType, null);
		}
	}

	public Sprite CrateIconClosed(Crate.Type crateType)
	{
		switch (crateType)
		{
			case Crate.Type.None:
				return EmptyCrateSettings.IconClosed;
			case Crate.Type.Free:
				return FreeCrateSettings.IconClosed;
			case Crate.Type.Race:
				return RaceCrateSettings.IconClosed;
			case Crate.Type.Standard:
				return StandardCrateSettings.IconClosed;
			case Crate.Type.Gold:
				return GoldCrateSettings.IconClosed;
			case Crate.Type.Epic:
				return EpicCrateSettings.IconClosed;
			case Crate.Type.Legendary:
				return LegendaryCrateSettings.IconClosed;
			case Crate.Type.FTUE:
				return FTUECrateSettings.IconClosed;
			default:
				throw new ArgumentOutOfRangeException("crateType", crateType, null);
		}
	}

	/// <summary>
	/// Sets both sprite and tint from one weather value. An unmapped weather gives a null sprite
	/// and a white tint.
	/// </summary>
	public void SetWeather(ZalnoviaImage image, WeatherType weather)
	{
		image.sprite = WeatherIcon(weather);
		image.color = WeatherColor(weather);
	}

	public Sprite WeatherIcon(WeatherType weatherType)
	{
		switch (weatherType)
		{
			case WeatherType.Sunny:
				return IconSunny;
			case WeatherType.PartlyCloudy:
				return IconPartlyCloudy;
			case WeatherType.Cloudy:
				return IconCloudy;
			case WeatherType.LightRain:
				return IconLightRain;
			case WeatherType.HeavyRain:
				return IconHeavyRain;
			default:
				return null;
		}
	}

	/// <summary>
	/// Unmapped weather falls back to white, which leaves a tinted sprite's own colours unchanged.
	/// </summary>
	public Color WeatherColor(WeatherType weatherType)
	{
		switch (weatherType)
		{
			case WeatherType.Sunny:
				return ColorSunny;
			case WeatherType.PartlyCloudy:
				return ColorPartlyCloudy;
			case WeatherType.Cloudy:
				return ColorCloudy;
			case WeatherType.LightRain:
				return ColorLightRain;
			case WeatherType.HeavyRain:
				return ColorHeavyRain;
			default:
				return Color.white;
		}
	}

	/// <summary>
	/// Tiers start at 1, so tier 1 uses index 0. The index is clamped: tier 0 gives index 0, and
	/// tier 7 with five sprites gives index 4.
	/// </summary>
	public Sprite GetBoostTier(BoostModifier modifier)
	{
		return BoostTiers[Mathf.Clamp(modifier.Tier - 1, 0, BoostTiers.Length - 1)];
	}

	/// <summary>
	/// Returns the icon for the modifier's effect type, or null for a type that is not listed.
	/// </summary>
	public Sprite GetBoostEffect(BoostModifier modifier)
	{
		switch (modifier.Type)
		{
			case BoostEffectType.Overtake:
				return BoostEffectOvertake;
			case BoostEffectType.Block:
				return BoostEffectBlock;
			case BoostEffectType.Grip:
				return BoostEffectGrip;
			case BoostEffectType.Speed:
				return BoostEffectSpeed;
			case BoostEffectType.Corners:
				return BoostEffectCorners;
			case BoostEffectType.Wetness:
				return BoostEffectWetness;
			case BoostEffectType.TyreUse:
				return BoostEffectTyreUse;
			case BoostEffectType.FuelUse:
				return BoostEffectFuelUse;
			default:
				return null;
		}
	}

	/// <summary>
	/// All three qualifying rounds share one key. Any other round also returns the qualifying key,
	/// whereas GetRoundColor returns Color.clear for it.
	/// </summary>
	public EItemType GetRoundColorItemType(ERaceWeekendRound round)
	{
		switch (round)
		{
			case ERaceWeekendRound.Qualifying1:
			case ERaceWeekendRound.Qualifying2:
			case ERaceWeekendRound.Qualifying3:
				return EItemType.RaceWeekendRoundQualifying;
			case ERaceWeekendRound.Opening:
				return EItemType.RaceWeekendRoundOpening;
			case ERaceWeekendRound.AllOut:
				return EItemType.RaceWeekendRoundAllOut;
			default:
				return EItemType.RaceWeekendRoundQualifying;
		}
	}

	public Color GetRoundColor(ERaceWeekendRound round)
	{
		switch (round)
		{
			case ERaceWeekendRound.Qualifying1:
			case ERaceWeekendRound.Qualifying2:
			case ERaceWeekendRound.Qualifying3:
				return RaceWeekendRoundQualifying;
			case ERaceWeekendRound.Opening:
				return RaceWeekendRoundOpening;
			case ERaceWeekendRound.AllOut:
				return RaceWeekendRoundAllOut;
			default:
				return Color.clear;
		}
	}

	/// <summary>
	/// Uses the division's integer value as the index, clamped to the array, e.g. a value of 7 with
	/// five sprites gives the last sprite at index 4.
	/// </summary>
	public Sprite GetDivisionIcon(Division division)
	{
		return DivisionSprites[Mathf.Clamp((int)division, 0, DivisionSprites.Length-1)];
	}

	/// <summary>
	/// A positive CompareTo result (value1 greater) gives CompareDeltaPositive and a negative one
	/// gives CompareDeltaNegative. Equal values get defaultColour. For example, 5 against 3 is
	/// positive.
	/// </summary>
	public Color GetComparisonColor(IComparable value1, IComparable value2, Color defaultColour)
	{
		int checkValue = value1.CompareTo(value2);

		if (checkValue > 0)
			return CompareDeltaPositive;

		if (checkValue < 0)
			return CompareDeltaNegative;

		else
			return defaultColour;
	}


	/// <summary>
	/// Same comparison as the overload above, but equal values return Color.clear.
	/// </summary>
	public Color GetComparisonColor(IComparable value1, IComparable value2)
	{

		int checkValue = value1.CompareTo(value2);

		if (checkValue > 0)
			return CompareDeltaPositive;

		if (checkValue < 0)
			return CompareDeltaNegative;

		else
			return Color.clear;
	}
	#endregion
}
