/*
 * Describes which boost effects a BoostCard carries and how strong each one is. BoostModifier
 * pairs an effect type with a tier, and resolves its localisation key and Roman-numeral tier label
 * from static tables. The extension methods either list a card's effects whose tier is above zero,
 * or look up the numeric modifier for one effect's tier in the matching table on Game.CardManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BoostModifier {
    public BoostModifier(BoostEffectType type, int tier) {
        this.Type = type;
        this.Tier = tier;
    }

    /// <summary>
    /// Type and Tier are set only by the constructor.
    /// </summary>
    public BoostEffectType Type {
        get; private set;
    }

    public int Tier {
        get; private set;
    }

    /// <summary>
    /// Tier labels are indexed by Tier - 1, so tiers run from 1 to 10. Tier 3 yields "III", while 0
    /// or 11 throws IndexOutOfRangeException.
    /// </summary>
    private static string[] tiers = new string[] { "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX", "X" };

    /// <summary>
    /// A type missing from m_effectLocKeys throws KeyNotFoundException; None maps to
    /// LocalisationKeys.None.
    /// </summary>
    public LocalisationKeys NameLocalisationKey {
        get {
            return m_effectLocKeys[Type];
        }
    }

    public string TierDisplayName => tiers[Tier - 1];

    private static Dictionary<BoostEffectType, LocalisationKeys> m_effectLocKeys = new Dictionary<BoostEffectType, LocalisationKeys> {
        { BoostEffectType.Block, LocalisationKeys.BOOST_EFFECT_BLOCK_NAME },
        { BoostEffectType.Corners, LocalisationKeys.BOOST_EFFECT_CORNERS_NAME },
        { BoostEffectType.FuelUse, LocalisationKeys.BOOST_EFFECT_FUEL_USE_NAME },
        { BoostEffectType.Grip, LocalisationKeys.BOOST_EFFECT_GRIP_NAME },
        { BoostEffectType.Overtake, LocalisationKeys.BOOST_EFFECT_OVERTAKE_NAME },
        { BoostEffectType.Speed, LocalisationKeys.BOOST_EFFECT_SPEED_NAME },
        { BoostEffectType.TyreUse, LocalisationKeys.BOOST_EFFECT_TYRE_USE_NAME },
        { BoostEffectType.Wetness, LocalisationKeys.BOOST_EFFECT_WETNESS_NAME },
        { BoostEffectType.None, LocalisationKeys.None }
    };
}

public static class BoostsExtensions {
    /// <summary>
    /// Effects are added in a fixed order (Block, Corners, FuelUse, Grip, Overtake, Speed, TyreUse,
    /// Wetness), and only when their tier is above zero. A card with no tiers yields an empty
    /// array, while GripTier 2 and SpeedTier 1 give [Grip II, Speed I].
    /// </summary>
    public static BoostModifier[] Modifiers(this BoostCard boostCard) {
        var boostModifiers = new List<BoostModifier>();

        if (boostCard.BlockTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.Block, boostCard.BlockTier));
        if (boostCard.CornersTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.Corners, boostCard.CornersTier));
        if (boostCard.FuelUseTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.FuelUse, boostCard.FuelUseTier));
        if (boostCard.GripTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.Grip, boostCard.GripTier));
        if (boostCard.OvertakeTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.Overtake, boostCard.OvertakeTier));
        if (boostCard.SpeedTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.Speed, boostCard.SpeedTier));
        if (boostCard.TyreUseTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.TyreUse, boostCard.TyreUseTier));
        if (boostCard.WetnessTier > 0) boostModifiers.Add(new BoostModifier(BoostEffectType.Wetness, boostCard.WetnessTier));

        return boostModifiers.ToArray();
    }

    /// <summary>
    /// A null card yields 0 without consulting the table. Otherwise the card's Overtake tier,
    /// including 0, is passed to GetModifierForTier. Each modifier method below follows the same
    /// pattern for its own effect.
    /// </summary>
    public static float OvertakeModifier(this BoostCard boostCard) {
        // Game.CardManager is read before the null check, so it is fetched even when the card is
        // null.
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.Overtake.GetModifierForTier(boostCard.OvertakeTier);
        }
    }

    public static float BlockModifier(this BoostCard boostCard) {
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.Block.GetModifierForTier(boostCard.BlockTier);
        }
    }

    public static float GripModifier(this BoostCard boostCard) {
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.Grip.GetModifierForTier(boostCard.GripTier);
        }
    }

    public static float SpeedModifier(this BoostCard boostCard) {
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.Speed.GetModifierForTier(boostCard.SpeedTier);
        }
    }

    public static float CornersModifier(this BoostCard boostCard) {
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.Corners.GetModifierForTier(boostCard.CornersTier);
        }
    }

    public static float WetnessModifier(this BoostCard boostCard) {
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.Wetness.GetModifierForTier(boostCard.WetnessTier);
        }
    }

    public static float TyreUseModifier(this BoostCard boostCard) {
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.TyreUse.GetModifierForTier(boostCard.TyreUseTier);
        }
    }

    public static float FuelUseModifier(this BoostCard boostCard) {
        var cm = Game.CardManager;
        if (boostCard == null) {
            return 0.0f;
        }
        else {
            return cm.FuelUse.GetModifierForTier(boostCard.FuelUseTier);
        }
    }
}
