using UnityEngine;

/// <summary>
///     Used to move UI elements down for devices with no physical menu button
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class iPhoneXScreenPadding : MonoBehaviour 
{
    void Start()
    {
        UpdatePadding();
    }

    public void UpdatePadding()
    {
        // SafeArea.y is used as the top inset and the remainder as the bottom inset. For example,
        // a height of 2436 with safe y 132 and safe height 2202 gives top -132 and bottom 102.
        Rect safeArea = Game.ScreenManager.SafeArea;
        RectTransform rectTransform = GetComponent<RectTransform>();

        Vector2 newPosition = Vector2.zero; //min
        Vector2 newSize = Vector2.zero; //max

        newSize.x = -(Screen.width - safeArea.width - safeArea.x);
        newSize.y = -safeArea.y;

        newPosition.x = safeArea.x;
        newPosition.y = Screen.height - safeArea.height - safeArea.y;

        // Set bottom left and top right
        rectTransform.offsetMin = newPosition;
        rectTransform.offsetMax = newSize;
    }
}
