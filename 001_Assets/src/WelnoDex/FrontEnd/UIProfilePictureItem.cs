/*
 * One selectable profile picture in a list. Show stores the sprite and a callback, and a click
 * hands this item to that callback. The owner then marks the choice through SetSelected, which
 * makes the frame white when selected and grey otherwise.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

public class UIProfilePictureItem : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] private ZalnoviaImage m_frameImage;
	[SerializeField] private ZalnoviaImage m_pictureImage;

	private Sprite m_sprite;

	private Action<UIProfilePictureItem> onSelect;

	public Sprite Sprite { get { return m_sprite; } }

	public void Show(Sprite sprite, Action<UIProfilePictureItem> onSelect)
	{
		m_sprite = sprite;
		this.onSelect = onSelect;
		m_pictureImage.sprite = sprite;
	}

	public void SetSelected(bool isSelected)
	{
		m_frameImage.color = isSelected ? Color.white : Color.grey;
	}

	public void Select()
	{
		onSelect(this);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		Select();
	}
}
