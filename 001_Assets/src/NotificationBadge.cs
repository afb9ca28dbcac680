/*
 * Setting Count writes it to the label and hides the badge when it is zero or negative.
 */
using UnityEngine;

public class NotificationBadge : MonoBehaviour
{
    [SerializeField] ZalnoviaText m_label = default;

    public int Count
    {
        set
        {
            m_label.text = value.ToString();
            gameObject.SetActive(value > 0);
        }
    }
}
