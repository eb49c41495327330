/*
 * Keeps one persistent Facebook SDK handler across scenes. It starts the SDK, logs in with publish
 * permission and reports login, failure and logout through static events. Coroutines load a
 * profile picture either from a URL or from a Resources avatar chosen by
 * PreferenceManager.profileID. fetchPlayerName asks the Graph API for the user's first name and
 * passes it on through onFBNameRecvd.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Facebook.Unity;

public class FBManager : MonoBehaviour
{
    public static FBManager myInstance;

    public static event Action onFBLoginSuccess = delegate { };
    public static event Action onFBLoginFailure = delegate { };    
    public static event Action onFBLogoutSuccess = delegate { };

    public static event Action<string> onFBNameRecvd = delegate { };

    void Awake()
    {
        // The first instance survives scene loads; any later copy destroys its whole GameObject.
        if(myInstance == null)
        {
            myInstance = this;
            DontDestroyOnLoad(this.gameObject);
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    private void Start()
    {
        // The SDK is initialized once; if it is already initialized and logged in, login success
        // is raised immediately.
        if (FB.IsInitialized == false)
        {
            FB.Init(this.OnInitComplete, this.OnHideUnity);
        }else if(FB.IsLoggedIn)
        {
            this.enableLogoutBtn();
        }
    }

    public void onFBBtnTap()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
            // Logout success fires right after FB.LogOut, without waiting for any SDK
            // confirmation.
            if (onFBLogoutSuccess != null)
            {
                onFBLogoutSuccess();
            }
        }
        else
        {
            this.login();
        }
    }

    /// <summary>
    /// Init completion is reported as login success only when a user is already logged in.
    /// </summary>
    private void OnInitComplete()
    {
        if (FB.IsLoggedIn && onFBLoginSuccess != null)
        {
            onFBLoginSuccess();
        }

    }

    private void OnHideUnity(bool isGameShown)
    {
    }

    /// <summary>
    /// Only raises the same login-success event that a completed login raises.
    /// </summary>
    private void enableLogoutBtn()
    {

        if (onFBLoginSuccess != null) {
            onFBLoginSuccess();
        }
    }

    //----------------------------------- facebook login -------------------------------
    public void login() {

        List<string> permissions = new List<string>();
        // Asks for a single publish permission through the publish-permission login call.
        permissions.Add("publish_actions");
        FB.LogInWithPublishPermissions(permissions, this.HandleResult);

    }

    public void logout()
    {
        if (FB.IsLoggedIn)
        {
            FB.LogOut();
            if (onFBLogoutSuccess != null)
            {
                onFBLogoutSuccess();
            }
        }
    }

    /// <summary>
    /// Checks run in order: a null result, an error, a cancel, and an empty RawResult all count as
    /// failure. Only a result that clears the first three checks and has non-empty RawResult counts
    /// as success.
    /// </summary>
    protected void HandleResult(IResult result)
    {
        if (result == null)
        {
            if (onFBLoginFailure != null)
            {
                onFBLoginFailure();
            }
            return;
        }
        if (string.IsNullOrEmpty(result.Error) == false)
        {
            if (onFBLoginFailure != null)
            {
                onFBLoginFailure();
            }
            return;
        }
        else if (result.Cancelled)
        {
            if (onFBLoginFailure != null)
            {
                onFBLoginFailure();
            }
            return;
        }
        else if (string.IsNullOrEmpty(result.RawResult) == false)
        {
            if (onFBLoginSuccess != null)
            {
                onFBLoginSuccess();
            }
            return;
        }
        else
        {
            if (onFBLoginFailure != null)
            {
                onFBLoginFailure();
            }
        }
    }

    /// <summary>
    /// profTex is a by-value parameter, so assigning it stays local; the texture reaches other code
    /// only through the RawImage and player.mProfileTexture.
    /// </summary>
    public IEnumerator loadUserProfilePic(GameObject profileUI, Texture profTex, string url, Player player = null)
    {

        if (string.IsNullOrEmpty(url) == false)
        {

            // The coroutine pauses here until the download finishes.
            WWW www = new WWW(url);
            yield return www;
            // profileUI needs a child "fb" with a RawImage and a child "Image"; the first is shown
            // and the second hidden.
            GameObject picUI = profileUI.transform.Find("fb").gameObject;
            picUI.GetComponent<RawImage>().texture = www.texture;
            profTex = picUI.GetComponent<RawImage>().texture;
            picUI.SetActive(true);
            profileUI.transform.Find("Image").gameObject.SetActive(false);
            if (player != null)
            {
                player.mProfileTexture = www.texture;
            }
            www.Dispose();
        }
        else {
            GameObject picUI = profileUI.transform.Find("fb").gameObject;
            // The resource path is built from the profile ID, so an ID of 3 loads "avatars/3". The
            // "as Texture" cast gives null if the asset is not a texture.
            picUI.GetComponent<RawImage>().texture = Resources.Load("avatars/" + PreferenceManager.profileID) as Texture;
            profTex = picUI.GetComponent<RawImage>().texture;
            picUI.SetActive(true);
            profileUI.transform.Find("Image").gameObject.SetActive(false);
            if (player != null)
            {
                player.mProfileTexture = profTex;
            }
        }
    }
    
    /// <summary>
    /// Sets the texture directly on profileUI's own RawImage, with no child switching and no player
    /// update.
    /// </summary>
    public IEnumerator loadUserProfilePicEx(GameObject profileUI, string url)
    {
        if (string.IsNullOrEmpty(url) == false)
        {
            WWW www = new WWW(url);
            yield return www;
            profileUI.GetComponent<RawImage>().texture = www.texture;
            www.Dispose();

        }
        else {
           profileUI.GetComponent<RawImage>().texture = Resources.Load("avatars/" + PreferenceManager.profileID) as Texture;
        }

    }

    public void fetchPlayerName() {
        
            // The query uses the current access token's user ID, so a logged-in session must
            // already exist.
            FB.API("?fields=first_name&id=" + AccessToken.CurrentAccessToken.UserId, HttpMethod.GET,
                                  this.onFBUserNameRecvd, null);
        
    }

    void onFBUserNameRecvd(IResult result)
    {
        string userName = "Guest";

        // On error, only a log line is written and no name event is raised.
        if (result.Error == null)
        {
            // Reads first_name, the one field asked for in fetchPlayerName's query.
            userName = result.ResultDictionary["first_name"].ToString();

            if (onFBNameRecvd != null)
            {
                onFBNameRecvd(userName);
            }
        }
        else
        {
            Debug.Log("Error : " + result.Error);
        }
    }
}
