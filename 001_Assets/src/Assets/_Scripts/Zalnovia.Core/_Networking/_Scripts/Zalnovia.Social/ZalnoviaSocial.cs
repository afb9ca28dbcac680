// Stands in for the social sign-in services (Facebook SDK, Google Play Games): no one can sign in here, so each login answers not signed in and the game goes on with its device-id login.
using System;
using UnityEngine;

public class ZalnoviaSocial : ZalnoviaSingleton<ZalnoviaSocial>
{
    [Flags]
    public enum ESocialProvider
    {
        k_eFacebook = 1 << 0,
        k_eGooglePlayGameServices = 1 << 1,
    }

    public static event Action<ESocialProvider> NetworkLogInSuccess;
    public static event Action<ESocialProvider> NetworkLogInFail;
    public static event Action<ESocialProvider> NetworkLogOut;

    public int m_sFacebookUserPictureWidth = 128;
    public int m_sFacebookUserPictureHeight = 128;

    private readonly ZalnoviaSocialUser m_playerUser = new ZalnoviaSocialUser();

    public ZalnoviaSocialUser PlayerUser
    {
        get { return m_playerUser; }
    }

    public void LogIn(ESocialProvider provider, bool bSilent)
    {
        Debug.Log("[Social] " + provider + " sign-in is not available: not signed in");
        NetworkLogInFail?.Invoke(provider);
    }

    public bool IsLoggedIn(ESocialProvider provider)
    {
        return false;
    }

    public string AccessToken(ESocialProvider provider)
    {
        return null;
    }

    public ZalnoviaSocialUser GetUser(string userId)
    {
        // Only signed-in services know other players; with none signed in no user is known
        return null;
    }

    public void FetchFacebookProfilePic(string facebookId, Action<Texture2D> onFetched)
    {
        onFetched?.Invoke(null);
    }
}

public class ZalnoviaSocialUser
{
    public string FacebookID
    {
        get { return SocialId(ZalnoviaSocial.ESocialProvider.k_eFacebook); }
    }

    public string SocialId(ZalnoviaSocial.ESocialProvider provider)
    {
        // No service is signed in, so the player has no social id
        return null;
    }
}
