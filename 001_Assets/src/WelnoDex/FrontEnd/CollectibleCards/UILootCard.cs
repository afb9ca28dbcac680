/*
 * Drives one collectible card widget, showing either a driver card or a component card with
 * sprite, name, series, rarity tint and level progress, mostly through animator bools. SetItem or
 * SetDriver comes first: each clears the other card, resets the visuals and then fills them, so
 * extra calls such as SetDriverVehicle, DisplayAsPrize, SetEquipped or SetPressToFocus must follow
 * it. Taps either open the stats popup at once or, in press-to-focus mode, first focus the card.
 * One static reference tracks the focused card across all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuaroLia;
using TMPro;

public class UILootCard : MonoBehaviour
{
	[SerializeField] private ZalnoviaText m_name = null;
	[SerializeField] private ZalnoviaImage m_sprite = null;
	[SerializeField] private PaletteTinter m_rarityTinter = null;
	/// <summary>
	/// SetCardName fills this from the names array, so {0} and {1} take the first and second
	/// entries: ["Ana", "Ruiz"] gives "Ana Ruiz".
	/// </summary>
	[SerializeField, Multiline] private string m_nameFormat = "{0} {1}";
	[SerializeField] private ZalnoviaTextPro m_series = null;
	[SerializeField] private ZalnoviaAnimatedUI m_animator = null;

	[Header("Equipped Car")]
	[SerializeField] private GameObject m_vehicleObject = null;
	[SerializeField] private ZalnoviaText m_vehicleText = null;

	[Header("Level and Progress")]
	[SerializeField] private ZalnoviaText m_levelLabel = null;
	[SerializeField] private ZalnoviaText m_progressLabel = null;
	[SerializeField] private ZalnoviaImage m_progressSlider = null;

	[Header("Prize")]
	[SerializeField] private ZalnoviaText m_prizeAmount = null;
	/// <summary>
	/// Wraps the count from DisplayAsPrize, which is formatted with N0; a count of 1500 shows as
	/// "x1,500" under a culture that groups thousands with commas.
	/// </summary>
	[SerializeField] private string m_prizeAmountFormat = "x{0}";

	private DriverCard m_driver;
	private ComponentCard m_component;
	private bool m_isPressToFocus = false;

	public bool IsFocused { get; private set; }
	public bool IsFocusedThisFrame { get; private set; }

	private void Start()
	{
		if (m_animator != null)
		{
			// Keeps the animator's controller state when the card is disabled, so bools set before
			// disabling are still in place when it is enabled again.
			m_animator.keepAnimatorControllerStateOnDisable = true;
		}
	}

	public void SetEquipped(bool isEquipped)
	{
		m_animator.SetBool("IsEquipped", isEquipped);
	}

	public void SetSoldOut(bool isSoldOut)
	{
		m_animator.SetBool("IsSoldOut", isSoldOut);
	}

	public void PlayEquip()
	{
		m_animator.SetTrigger("Equip");
	}

	private void UpdateAnimatorCardType()
	{
		m_animator.SetBool("IsDriver", m_driver != null);
		m_animator.SetBool("IsComponent", m_component != null);
		// One of the two cards must be set here; when a component is present, its stock flag is
		// used.
		m_animator.SetBool("IsStock", m_component == null ? m_driver.IsStock : m_component.IsStock);
	}

	private void UpdateNewState()
	{
		var guid = m_driver == null ? m_component.GUID : m_driver.GUID;
		bool hasNoCards = !Game.CardManager.DoesOwnCard(guid);
		m_animator.SetBool("IsNew", hasNoCards);
	}

	public void SetPressToFocus(bool isPressToFocus)
	{
		m_isPressToFocus = isPressToFocus;
	}

	public void SetItem(ComponentCard item, int cardsOwned, int level, bool isStoreItem = false)
	{
		// Clearing the driver first leaves only one card set, and UpdateAnimatorCardType and
		// UpdateNewState depend on that choice.
		m_driver = null;
		m_component = item;

		ResetVisuals();

		UpdateAnimatorCardType();
		UpdateNewState();
		m_animator.SetBool("IsStoreItem", isStoreItem);

		if (m_component != null)
		{
			UpdateSprite();
			ShowProgress(m_component, cardsOwned, level);
			SetRarityTint(m_component.Rarity);
			SetCardName(m_component.FirstLastNames());
			SetCardSeries(m_component.Series);
		}
	}

	public void SetDriver(DriverCard driver, int cardsOwned, int level, bool isStoreItem = false)
	{
		m_component = null;
		m_driver = driver;

		ResetVisuals();

		UpdateAnimatorCardType();
		UpdateNewState();
		m_animator.SetBool("IsStoreItem", isStoreItem);

		if (m_driver != null)
		{
			UpdateSprite();
			ShowProgress(m_driver, cardsOwned, level);
			SetRarityTint(m_driver.Rarity);
			SetCardName(m_driver.FirstLastNames());
			SetCardSeries(m_driver.Series);
		}
	}

	public void SetDriverVehicle(int carIndex)
	{
		// The label is 1-based, so carIndex 0 shows "1". Call this after SetDriver, because its
		// reset hides the vehicle object again.
		if (m_vehicleObject != null) { m_vehicleObject.SetActive(true); }
		if (m_vehicleText != null) { m_vehicleText.text = (carIndex + 1).ToString(); }

		m_animator.SetBool("IsEquipped", true);
	}

	void ResetVisuals()
	{
		m_sprite.sprite = null;
		m_isPressToFocus = false;

		if (m_vehicleObject != null) { m_vehicleObject.SetActive(false); }

		m_animator.SetBool("IsLocked", false);
		m_animator.SetBool("IsEquipped", false);
		m_animator.SetBool("IsPrize", false);
		m_animator.SetBool("IsEquippedPressed", false);
		m_animator.SetBool("IsSoldOut", false);

		m_animator.SetBool("IsStock", false);
		m_animator.SetBool("IsNew", false);
		m_animator.SetBool("IsStoreItem", false);
	}

	public void DisplayAsPrize(int count = 1)
	{
		m_animator.SetBool("IsPrize", true);
		m_prizeAmount.text = string.Format(m_prizeAmountFormat, count.ToString("N0"));
	}

	void ShowProgress(Card card, int cardsOwned, int level)
	{
		// The card definition at the given level gives the number of copies the next upgrade
		// needs, and zero marks the max level.
		int toUpgrade = Game.CardManager.GetCard(card.GUID, level).CardsToUpgrade;
		bool atMaxLevel = toUpgrade == 0;
		bool isUnlocked = level > 0;
		bool readyToUpgrade = !atMaxLevel && cardsOwned >= toUpgrade;

		m_levelLabel.text = level.ToString();

		if (atMaxLevel)
		{
			// At the max level, a level above 1 shows the max text and level 1 shows the stock
			// text.
			m_progressLabel.text = (level > 1)
				? ZalnoviaText.Localise(LocalisationKeys.POPUP_CARD_MAX)
				: ZalnoviaText.Localise(LocalisationKeys.POPUP_CARD_STOCK);
		}
		else
		{
			// For example, 7 cards owned of 10 needed shows "<b>7</b>/10" with a 0.7 fill, and
			// IsReadyToUpgrade stays false until cardsOwned reaches 10.
			m_progressLabel.text = string.Format("<b>{0}</b>/{1}", cardsOwned, toUpgrade);
		}

		m_progressSlider.fillAmount = (float)cardsOwned / (float)toUpgrade;
		m_animator.SetBool("IsLocked", !isUnlocked);
		m_animator.SetBool("IsReadyToUpgrade", readyToUpgrade);
	}

	void UpdateSprite()
	{
		if (m_driver != null)
		{
			m_sprite.sprite = ResourceManager.LoadResource<Sprite>(m_driver.Icon);
		}

		if (m_component != null)
		{
			m_sprite.sprite = Game.Palette.ComponentImage(m_component.ComponentType);
		}
	}

	void SetRarityTint(Rarity rarity)
	{
		m_rarityTinter.ItemType = PaletteTinter.RarityToRarityItemType(rarity);
	}

	public void SetCardName()
	{
		m_name.text = string.Empty;
	}

	public void SetCardName(string[] names)
	{
		m_name.text = string.Format(m_nameFormat, names);
	}

	public void SetCardSeries(int series)
	{
		if (m_series != null)
		{
			m_series.text = string.Format("{0:N0}", series);
		}
	}

	public void TapEquippedItem(int index)
	{
	}

	public void Unfocus()
	{
		IsFocused = false;
		m_animator.SetBool("IsEquippedPressed", false);
	}

	public void TapInventoryItem()
	{
		// Reads the IsLocked bool that ShowProgress sets for level 0, so locked cards ignore taps.
		if (m_animator.GetBool("IsLocked")) { return; }

		if ((m_component != null) && (m_driver != null))
		{
			Debug.LogError("[UILootCard] - Card has had a driver AND a component set, it should only have one");
			return;
		}

		if (m_isPressToFocus)
		{
			StartCoroutine(CheckFocusPress());
		}
		else
		{
			ShowCardPopup();
		}
	}

	private IEnumerator CheckFocusPress()
	{
		if (IsFocused)
		{
			ShowCardPopup();
			Unfocus();
		}
		else
		{
			// Only one card is focused at a time: the card focused before is unfocused, and then
			// this one takes over the shared static reference.
			if (FocusedCard != null)
			{
				FocusedCard.Unfocus();
			}

			IsFocused = true;
			IsFocusedThisFrame = true;

			m_animator.SetBool("IsEquippedPressed", true);
			FocusedCard = this;

			// Wait 2 updates...
			yield return null;
			yield return null;

			IsFocusedThisFrame = false;
		}
	}

	public void ShowCardPopup()
	{
		UICardInfoPopup.Data data = new UICardStatsPopup.Data(LocalisationKeys.None, LocalisationKeys.None);
		if (m_component != null) { data.SetCard(m_component); }
		if (m_driver != null) { data.SetCard(m_driver); }

		ZalnoviaScreenManager.OpenPopup(PopupNames.CardStatsPopup, data);

		Unfocus();
	}

	/// <summary>
	/// Shared by every UILootCard instance; it holds the last card focused through CheckFocusPress.
	/// </summary>
	static UILootCard FocusedCard;

	public static UILootCard CreateCard(GameObject prefab, Transform parent)
	{
		var card = Instantiate(prefab, parent).GetComponent<UILootCard>();

		var rect = card.GetComponent<RectTransform>();
		// Zeroing the anchored position and the local z places the new card at its parent's anchor
		// point and in the parent's plane, whatever values the prefab held.
		rect.anchoredPosition = Vector2.zero;

		var pos = card.transform.localPosition;
		pos.z = 0;
		card.transform.localPosition = pos;

		return card;
	}
}
