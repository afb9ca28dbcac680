/*
 * Tints the UI graphic on the same object with a palette colour chosen by item key, replacing its
 * alpha with alphaOverride. It runs in edit mode too, and reapplies the colour whenever ItemType
 * is set.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class PaletteTinter : MonoBehaviour
{
	[SerializeField]				private Palette.EItemType	itemType;
	[SerializeField, Range(0, 1)]	private float				alphaOverride				= 1;

	public Palette.EItemType ItemType
	{
		get => itemType;
		set
		{
			itemType	= value;
			UpdateColour();
		}
	}

	private void Awake()
	{
		UpdateColour();
	}

	private void UpdateColour()
	{
		var graphic = GetComponent<MaskableGraphic>();
		// Skips without error when there is no MaskableGraphic or no Game singleton yet. The
		// colour is then only applied by a later ItemType set.
		if (graphic != null && ZalnoviaSingleton<Game>.Exists)
		{
			var color = Game.Palette.GetColor(itemType);
			color.a = alphaOverride;
			graphic.color = color;
		}
	}

	/// <summary>
	/// Common, Rare and Epic map to their card keys. Starter and any other rarity fall back to
	/// StarterCard.
	/// </summary>
	public static Palette.EItemType RarityToRarityItemType(Rarity rarity)
	{
		switch (rarity)
		{
			case Rarity.Common: return Palette.EItemType.CommonCard;
			case Rarity.Rare:   return Palette.EItemType.RareCard;
			case Rarity.Epic:   return Palette.EItemType.EpicCard;
		}
		return Palette.EItemType.StarterCard;
	}
}
