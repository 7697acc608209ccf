/*
 * Handles the VRoid Hub session. Start must run first: it builds the SDK config, OAuth client and
 * browser from the credential file and shows the signed-out view. Login opens the browser flow and
 * reveals the code field; Connect hands the typed code to that flow, whose success leads to
 * OnLogin. OnLogin initialises HubApi, fetches the account, then shows it and refreshes the model
 * list. Logout clears the session, the selection and the list.
 */
using System.IO;
using System.Threading;
using Caldatra.VroidSdk;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Legacy;
using Caldatra.VroidSdk.Browser;
using Caldatra.VroidSdk.Oauth;
using UnityEngine;
using UnityEngine.UI;
using VRoidSDK.Examples.Core.View;

/// <summary>
/// Signs in to VRoid Hub through the login view: Login opens the authorisation URL, Connect sends the
/// code typed into the code field, Logout returns to the login view. Signed in, the account shows and
/// the model list loads.
/// </summary>
public class VRoidHubLogin : MonoBehaviour
{
    public RootView rootView;
    public InputField code;
    public VRoidAvatarSelect avatarSelect;

    private ISdkConfig config;
    private Client client;
    private IManualCodeRegistrable browser;

    void Start()
    {
        // If the credential file is missing, ReadAllText throws and nothing below is set up.
        config = OauthProvider.LoadConfigFromCredential(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "VRoidHub", "credential.json")));
        // Passes the context of the thread running Start.
        client = OauthProvider.CreateOauthClient(config, SynchronizationContext.Current);
        browser = BrowserProvider.Create(client, config);
        Show(null);
    }

    public void Login()
    {
        var view = rootView.loginView;
        view.loginFailureMessageText.Active = false;
        view.connectionFailureMessageText.Active = false;
        // The code field and connect button appear only once login has begun.
        view.codeField.Active = true;
        view.loginConnectButton.Active = true;
        client.Login(browser, account => OnLogin(), e =>
        {
            Debug.Log("VRoid Hub login failed: " + e.Message);
            view.loginFailureMessageText.Active = true;
        });
    }

    public void Connect()
    {
        browser.RegisterCode(code.text);
    }

    public void Logout()
    {
        client.Logout();
        // Clearing the selection makes VRoidAvatarInfo.Approved hold again.
        VRoidAvatarSelect.selectedAvatar = null;
        avatarSelect.Clear();
        Show(null);
    }

    private void OnLogin()
    {
        // Must come before any HubApi call, including the list refresh that follows.
        HubApi.Initialize(client, config);
        HubApi.GetAccount(account =>
        {
            Show(account);
            avatarSelect.Refresh();
        }, error =>
        {
            Debug.Log("VRoid Hub connection failed: " + error.message);
            rootView.loginView.connectionFailureMessageText.Active = true;
        });
    }

    private void Show(Account account)
    {
        var view = rootView.loginView;
        bool signedIn = account != null;
        view.loginButton.Active = !signedIn;
        view.logoutButton.Active = signedIn;
        view.accountInfo.Active = signedIn;
        // Both the signed-in and signed-out paths hide the code field and login failure message.
        view.codeField.Active = false;
        view.loginFailureMessageText.Active = false;
        view.loginConnectButton.Active = false;
        avatarSelect.gameObject.SetActive(signedIn);
        if (signedIn)
            view.accountInfo.Set(account.user.name, account.user.icon);
    }
}
