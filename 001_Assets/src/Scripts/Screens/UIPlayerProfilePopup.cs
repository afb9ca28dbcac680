/*
 * Lets the player edit their name and choose a profile picture from a fixed list of sprites. Awake
 * builds one picture item per sprite and highlights the one matching the current picture. Editing
 * the name or picking a picture updates the profile, routes ProfileDataChanged, and refreshes the
 * name field and picture preview from the profile.
 */
using UnityEngine;

public class UIPlayerProfilePopup : ZalnoviaScreenBase
{
    [UnityEngine.SerializeField] PlayerProfile m_playerProfile;
    [UnityEngine.SerializeField] ZalnoviaImage m_profilePicture;
    [UnityEngine.SerializeField] ZalnoviaInputField m_profileName;

    [UnityEngine.SerializeField] Transform m_profilePicturesParent;
    [UnityEngine.SerializeField] GameObject m_profilePictureTemplate;
    [UnityEngine.SerializeField] Sprite[] m_profilePictures;

    UIProfilePictureItem m_currentPictureItem;

    // This function is called when the script instance is being loaded.
    // Runs once only
    protected override void Awake()
    {
        base.Awake();
        // Awake runs once, so the picture items are built a single time and are not duplicated
        // when the popup is shown again.
        ShowProfileImages();
    }
    // Called when the true start of the transition occurs
    public override void RefreshContent(object payload)
    {
        base.RefreshContent(payload);
        updateFromUserData();
    }
    // Button event, update UserData when editing player name.
    public void UpdatePlayerName()
    {
        string name = m_profileName.text;
        // The name is written both to the save data and to the player profile.
        EllaRiaManager<Save>.Current.m_playerName = name;
        m_playerProfile.Current.UserName = name;

        // Routed globally so that other screens showing profile data can refresh.
        EventRouter.Global.RouteEvent(F1EventCode.ProfileDataChanged);

        updateFromUserData();
    }

    // Button event
    void updateProfileImage(UIProfilePictureItem item)
    {
        m_playerProfile.ProfilePic = item.Sprite;

        // The previous item can be null when no sprite matched the stored picture while the items
        // were being built.
        if (m_currentPictureItem != null)
        {
            m_currentPictureItem.SetSelected(false);
        }
        m_currentPictureItem = item;
        m_currentPictureItem.SetSelected(true);

        EventRouter.Global.RouteEvent(F1EventCode.ProfileDataChanged);
        updateFromUserData();
    }

    public void ShowProfileImages()
    {
        foreach (Sprite item in m_profilePictures)
        {
            GameObject uiObject = Instantiate(m_profilePictureTemplate, m_profilePicturesParent);
            UIProfilePictureItem uiProfilePicture = uiObject.GetComponent<UIProfilePictureItem>();
            // Exactly one item starts selected when the stored picture is one of
            // m_profilePictures; otherwise none does.
            bool isSelected = m_playerProfile.ProfilePic == item;

            // Each clone is activated explicitly, so it shows even when the template object is
            // inactive.
            uiObject.SetActive(true);
            uiProfilePicture.Show(item, updateProfileImage);
            uiProfilePicture.SetSelected(isSelected);

            if (isSelected)
            {
                m_currentPictureItem = uiProfilePicture;
            }
        }
    }

    void updateFromUserData()
    {
        // Reads both values back from the profile, so the fields show what was stored.
        m_profileName.text = m_playerProfile.Current.UserName;
        m_profilePicture.sprite = m_playerProfile.ProfilePic;
    }
}
