/*
 * Turns a child button into a trigger for a yes/no popup built from m_popup, and the popup's yes
 * and no answers invoke CustomYesAction and CustomNoAction. ShowPopup can also be called directly,
 * and with no child button that is the only way to open it.
 */
using UnityEngine;
using UnityEngine.Events;

public class UIPopupButton : MonoBehaviour
{
	[SerializeField] private UIPopupSettings m_popup = null;
	[Header("Custom YES Action")]
	[SerializeField] private UnityEvent CustomYesAction = new UnityEvent();
	[Header("Custom NO Action")]
	[SerializeField] private UnityEvent CustomNoAction = new UnityEvent();

	private void Start()
	{
		var button = GetComponentInChildren<ZalnoviaButton>();
		if (button != null)
		{
			button.ActionType = ButtonActionType.Custom;
			button.onClick.AddListener(OnClickButton);
		}
		else
		{
			Debug.LogError("No button to attach popup to!", gameObject);
		}
	}

	private void OnClickButton()
	{
		ShowPopup();
	}

	public void ShowPopup()
	{
		UIYesNoPopup.Show(m_popup, () => { CustomYesAction.Invoke(); }, () => { CustomNoAction.Invoke(); });
	}
}
