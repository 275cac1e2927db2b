/*
 * Runs the start scene through Harness and checks each way of logging in: a guest login fills the
 * menu profile, an API that gives no answer keeps level 0 without engine errors, a Facebook login
 * sets a non-guest id, and a remembered login works again until logout clears it. The tests read
 * static state such as GameSettings.myUser and MenuManager.instance, so each one depends on the
 * reset in the constructor.
 */
using UnityEngine;
using Xunit;

namespace Tavla.Tests;

/// <summary>Scene 0: start and login (JOBS.md L1 to L3), through the example's scenes and the servers stand-in.</summary>
[Collection("game")]
public class StartTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so Harness.Init runs before every test.
    /// </summary>
    public StartTests() { Harness.Init(); }

    [Fact]
    public void L1_Guest_login_opens_the_menu_with_the_profile_filled()
    {
        Harness.Login();
        MenuManager menu = MenuManager.instance;
        Assert.StartsWith("99900000", GameSettings.myUser.Fuid);
        Assert.Equal(GameSettings.myUser.Name, menu.mainProfileNameText.text);
        // The money text has comma group separators, so "1,250" is compared as "1250".
        Assert.Equal(GameSettings.myUser.Money, menu.mainMlText.text.Replace(",", ""));
        Assert.Equal(("1", "0/42", "0", "0", "0", "0", "0 %"), (menu.mainLevelText.text, menu.mainXpText.text, menu.popupOynadiText.text,
            menu.popupKazandiText.text, menu.popupKaybettiText.text, menu.popupTerkettiText.text, menu.popupGalibiyetText.text));
        Assert.Same(HTTPController.instance.guestImg, menu.profileImage.sprite);
    }

    [Fact]
    public void L1_An_unreachable_API_leaves_the_login_screen()
    {
        string api = Environment.GetEnvironmentVariable("TAVLA_API_URL");
        // Environment variables apply to the whole process, so the finally block restores the
        // saved value, even null, for later tests.
        Environment.SetEnvironmentVariable("TAVLA_API_URL", "http://127.0.0.1:9");
        try
        {
            // A fresh device id means no login remembered by an earlier test can start by itself.
            SystemInfo.deviceUniqueIdentifier = Harness.NewDevice();
            EngineHost.LoadLevelNow(0);
            Harness.Run("click guestButton");
            // RunUntil returns false when the condition is not met within the limit, so staying on
            // level 0 is the pass here.
            Assert.False(Harness.RunUntil(() => EngineHost.loadedLevel != 0, 2));
            Assert.Empty(EngineHost.Errors);
        }
        finally { Environment.SetEnvironmentVariable("TAVLA_API_URL", api); }
    }

    [Fact]
    public void L2_Facebook_login_through_the_sign_in_stand_in()
    {
        Harness.Login(button: "facebookButton");
        Assert.False(HTTPController.instance.isGuest(GameSettings.myUser.Fuid));
        Assert.Equal(GameSettings.myUser.Fuid, GameSettings.facebookID);
        Assert.Equal(GameSettings.myUser.Name, MenuManager.instance.mainProfileNameText.text);
    }

    [Fact]
    public void L3_A_remembered_login_logs_in_by_itself_and_log_out_forgets_it()
    {
        string device = Harness.NewDevice();
        Harness.Login(device);
        string id = GameSettings.myUser.Fuid;
        // A second login on the same device, with null as the second argument, must return the
        // same Fuid, which shows the remembered login was reused.
        Harness.Login(device, null);
        Assert.Equal(id, GameSettings.myUser.Fuid);
        Harness.Run("click logoutButton");
        Assert.True(Harness.RunUntil(() => EngineHost.loadedLevel == 0));
        Assert.False(PlayerPrefs.HasKey("loginType"));
        // Once loginType is gone, the start scene must not move on by itself.
        Assert.False(Harness.RunUntil(() => EngineHost.loadedLevel != 0, 1));
    }
}
