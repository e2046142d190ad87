/*
 * Wraps Facebook login in static calls. Login initializes the SDK when needed, asks for the
 * public_profile permission, stores the user id from the access token and then requests the
 * profile name. When the name arrives, it locks the username field to that name, swaps the login
 * button for logout and sends the name as a network message. Logout restores the buttons, and each
 * step appends results and errors to a static message string.
 */
using UnityEngine;
using System.Collections.Generic;


public class FacebookLogin : MonoBehaviour
{
    [SerializeField] private GUISkin skin;

    /// <summary>
    /// Set only from the login callbacks in this class; the setters are protected.
    /// </summary>
    static string _FacebookId, _FacebookName;

    public static bool IsLoggedIn
    {
        get
        {
            return Facebook.Unity.FB.IsLoggedIn;
        }
    }

    public static string FacebookId
    {
        get { return _FacebookId; }
        protected set { _FacebookId = value; }

    }
    public static string FacebookName
    {
        get { return _FacebookName; }
        protected set { _FacebookName = value; }

    }


    /// <summary>
    /// Debug text appended to by each step and never cleared in this class.
    /// </summary>
    static string message;

    static void UserResult(Facebook.Unity.IGraphResult userResult)
    {
        message += userResult.RawResult;
        // The Graph call asks for id and name; a failed call has no "name" and changes nothing.
        if (userResult.ResultDictionary == null || !userResult.ResultDictionary.ContainsKey("name"))
        {
            message += userResult.Error;
            return;
        }
        FacebookName = (string)userResult.ResultDictionary["name"];
        message += "Facebook name came: " + FacebookName + " sending to the opponent.";
        OnLogin();

        Manager.SendNetworkMessage(new Manager.FacebookName(FacebookName));

        Facebook.Unity.FB.ActivateApp();
    }

    public static void Login()
    {
        if (!Manager.RequestInternet())
            return;
        // An existing session is logged out first, so each Login makes a fresh permission request.
        if (Facebook.Unity.FB.IsLoggedIn)
            Logout();

        message += "Login()";
        // FB.Init calls OnInitialized when it finishes, so both branches reach the login request.
        if (!Facebook.Unity.FB.IsInitialized)
        {
            Facebook.Unity.FB.Init(OnInitialized, OnHideUnity);
        }
        else
        {
            OnInitialized();
        }
    }

    public static void Logout()
    {
        if (Facebook.Unity.FB.IsInitialized)
        {
            message += "Logout()";
            Facebook.Unity.FB.LogOut();
            ScreenManager.Instance.UsernameInput.interactable = true;
            ScreenManager.Instance.facebookLogin.gameObject.SetActive(true);
            ScreenManager.Instance.facebookLogout.gameObject.SetActive(false);
        }
    }

    private static void OnInitialized()
    {
        Debug.Log("OnInitialized ()");
        var perms = new List<string>() { "public_profile" };
        Facebook.Unity.FB.LogInWithReadPermissions(perms, HandleResult);
    }

    private static void HandleResult(Facebook.Unity.ILoginResult result)
    {
        if (!string.IsNullOrEmpty(result.Error))
            message += result.Error;
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // AccessToken class will have session details  
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            // The id comes from the access token; the name needs the separate Graph request, which
            // UserResult handles.
            FacebookId = aToken.UserId;

            foreach (string perm in aToken.Permissions)
                message += perm;
            Facebook.Unity.FB.API("/me?fields=id,name", Facebook.Unity.HttpMethod.GET, UserResult);
        }
        else
            message += "User cancelled login";
    }

    /// <summary>
    /// FB.Init takes this hide callback; nothing is done when the game is hidden or shown.
    /// </summary>
    private static void OnHideUnity(bool isGameShown)
    {
    }


    static void OnLogin()
    {
        ScreenManager.Instance.UsernameInput.interactable = false;
        ScreenManager.Instance.UsernameInput.text = FacebookName;
        ScreenManager.Instance.facebookLogin.gameObject.SetActive(false);
        ScreenManager.Instance.facebookLogout.gameObject.SetActive(true);
    }
}
