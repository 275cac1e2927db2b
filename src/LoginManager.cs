/*
 * Runs the login screen. At Start, a saved login type replays guest or Facebook login, and either
 * path ends in onLoginData with the server's reply. A good reply fills GameSettings with the
 * profile, hash secret, gift points and an optional popup for MultiPurposePop, saves the login
 * type and starts a fade. A failed, cancelled or unreadable reply just returns and leaves the
 * screen as it is.
 */
using System.Collections.Generic;
using Facebook.Unity;
using SimpleJSON;
using UnityEngine;

public class LoginManager : MonoBehaviour
{
    private string loginType;

    private void Awake()
    {
        GameSettings.deviceId = SystemInfo.deviceUniqueIdentifier;
    }

    private void Start()
    {
        if (LocalizationManager.instance == null)
        {
            // AddComponent runs the new manager's Awake at once, which loads the saved language
            // before any login starts.
            base.gameObject.AddComponent<LocalizationManager>();
        }
        Fader.fade(6f, Color.black, false, 0);
        string savedLoginType = PlayerPrefs.GetString("loginType", string.Empty);
        if (savedLoginType == "guest")
        {
            this.guestLogin();
        }
        else if (savedLoginType == "facebook")
        {
            this.facebookLogin();
        }
    }

    public void guestLogin()
    {
        // loginType is saved only after the server gives a usable reply, so a login that failed is
        // not replayed on the next start.
        this.loginType = "guest";
        GameSettings.facebookID = "-1";
        HTTPController.instance.GuestLogin(new HTTPController.Callback(this.onLoginData));
    }

    public void facebookLogin()
    {
        this.loginType = "facebook";
        FB.LogInWithReadPermissions(new List<string> { "public_profile" }, new FacebookDelegate<ILoginResult>(this.onFacebookLogin));
    }

    private void onFacebookLogin(ILoginResult result)
    {
        if (result.Error != null || result.Cancelled)
        {
            return;
        }
        GameSettings.facebookID = result.AccessToken.UserId;
        GameSettings.facebookToken = result.AccessToken.TokenString;
        HTTPController.instance.FbLogin(new HTTPController.Callback(this.onLoginData));
    }

    public void onLoginData(string response)
    {
        // "-1": the API could not be reached; the login screen stays as it is.
        if (response == "-1")
        {
            return;
        }
        JSONNode json = JSON.Parse(response);
        // A reply without an uyebilgi object is dropped before any setting changes.
        if (json == null || json["uyebilgi"].AsObject == null)
        {
            return;
        }
        GameSettings.parseLoginData(json["uyebilgi"].AsObject, true);
        GameSettings.hashSecret = json["uhash"];
        // The id from the server replaces the local one, so a guest's "-1" becomes the id the
        // profile carries.
        GameSettings.facebookID = GameSettings.myUser.Fuid;
        GameSettings.hediyePuan = json["hediye"].AsInt;
        // Gift points of zero or less mean no gift.
        GameSettings.hediye = GameSettings.hediyePuan > 0L;
        if (json["popup"] != null)
        {
            MultiPurposePop.type = json["popup"]["type"];
            if (json["popup"]["data"] != null)
            {
                MultiPurposePop.data = json["popup"]["data"];
            }
            MultiPurposePop.isDestroyed = false;
        }
        PlayerPrefs.SetString("loginType", this.loginType);
        Fader.fade(6f, Color.black, true, 1);
    }
}
