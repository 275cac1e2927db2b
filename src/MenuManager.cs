/*
 * Drives the main menu: it shows the player's profile and balance, and runs the quick-play and
 * room-joining flow over the socket layer. Start registers this object for server events, so the
 * socket layer calls methods such as OnLoginReceived and OnOyunReceived by name. Quick play sets
 * hemenOyna, fetches the room list over HTTP and connects to the first suitable room. It then
 * sends the quick-play request once the login event arrives. The static Game2 holds the target
 * host and port shared by quick play and connectRoom. GameSettings.myUser holds the balance as a
 * string that several methods parse and rewrite.
 */
using Facebook.Unity;
using GameAnalyticsSDK;
using SimpleJSON;
using System;
using System.Net.Sockets;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MenuManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other components such as MultiPurposePop can reach the menu once it has
    /// loaded.
    /// </summary>
    public static MenuManager instance;

    public Text hediyeText;

    public Text hediyePuanText;

    public Text mainProfileNameText;

    public Text mainMlText;

    public Text mainLevelText;

    public Text mainXpText;

    public Text popupNameText;

    public Text popupScoreText;

    public Text popupOynadiText;

    public Text popupKazandiText;

    public Text popupKaybettiText;

    public Text popupTerkettiText;

    public Text popupGalibiyetText;

    public Text popupEnyuksekText;

    public Text popupSeviyeText;

    public Image profileImage;

    public Image profileImage2;

    public Image xpBar;

    public Image xpBar2;

    public bool hemenOyna;

    public PopUp oyunAraniyor;

    public PopUp hediyePop;

    public MasaSecPopup masaListesi;

    /// <summary>
    /// Created lazily by buttonQuickPlay or connectRoom and shared by both, so the most recently
    /// chosen room's address is the one used.
    /// </summary>
    private static Game2 game;

    public static bool notifShowed;

    public ChatPopup chat;

    private void Start()
    {
        // Clears any game payload left from a previous match before the menu starts listening
        // again.
        Board.startingOyunInfo = null;

        // Drops every earlier registration of this object first, so re-entering the scene does not
        // register the same handlers twice.
        ObserverCenter.getInstance().RemoveObserver(base.gameObject);
        ObserverCenter.getInstance().AddObserver("onConnect", "gameConnected", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onLogin", "OnLoginReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onOyun", "OnOyunReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onPuan", "onPuanReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onRoomfull", "onRoomfullReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onOdaUyeListesi", "onOdaUyeListesiReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onBaglantikapat", "OnBaglantikapatReceived", base.gameObject);
        ObserverCenter.getInstance().AddObserver("onOdamesaj", "onOdamesajReceived", base.gameObject);
        FB.LogAppEvent("MainMenu_Screen_View", 1f, null);
        GameAnalytics.NewDesignEvent("MainMenu_Screen_View", 1f);
        this.assignText();
        Fader.fade(6f, Color.black, false, 1);

        // A one-shot flag, cleared before use, so quick play starts only once per request.
        if (GameSettings.directHemenOyna)
        {
            GameSettings.directHemenOyna = false;
            this.buttonQuickPlay();
        }

        // The daily bonus uses the same one-shot pattern and is shown with its amount from
        // GameSettings.
        if (GameSettings.hediye)
        {
            GameSettings.hediye = false;
            this.hediyeKazan(GameSettings.hediyePuan, "günlük bonus kazandın");
        }
        if (GoogleAnalyticsV3.getInstance() != null)
        {
            GoogleAnalyticsV3.getInstance().LogScreen("AnaMenu");
        }
    }

    private void Awake()
    {
        MenuManager.instance = this;
    }

    public void buttonQuickPlay()
    {
        FB.LogAppEvent("quickPlay", 1f, null);
        GameAnalytics.NewDesignEvent("quickPlay", 1f);
        this.oyunAraniyor.open();
        // game must exist before onRoomsData writes the chosen host into it.
        if (MenuManager.game == null)
        {
            MenuManager.game = new Game2();
        }
        // Remembered until OnLoginReceived, which sends the quick-play request only after the
        // server has logged us in.
        this.hemenOyna = true;
        HTTPController.instance.GetRooms(new HTTPController.Callback(this.onRoomsData));
    }

    public static void connectRoom(string ip, int port, string roomName, int min, int max)
    {
        if (MenuManager.game == null)
        {
            MenuManager.game = new Game2();
        }
        // Stored before connecting; MasaSecPopup.Initialize and OyunKurPopup.open later read the
        // room name and range from GameSettings.
        MenuManager.game.ip = ip;
        MenuManager.game.port = port;
        GameSettings.roomName = roomName;
        GameSettings.min = min;
        GameSettings.max = max;
        SocketController.getInstance().connectToGame(MenuManager.game,true);
    }

    public void assignText()
    {
        this.mainProfileNameText.text = GameSettings.myUser.Name;
        this.mainMlText.text = Utils.numberFormat(long.Parse(GameSettings.myUser.Money));
        this.mainLevelText.text = GameSettings.myUser.Level;
        // Experience is shown against a fixed cap of 42, and the bars use the same ratio: 21 gives
        // "21/42" and a fill of 0.5.
        this.mainXpText.text = GameSettings.myUser.Experience + "/42";
        this.popupNameText.text = GameSettings.myUser.Name;
        this.popupScoreText.text = Utils.numberFormat(long.Parse(GameSettings.myUser.Money));
        this.popupSeviyeText.text = GameSettings.myUser.Level;
        this.popupOynadiText.text = GameSettings.myUser.TotalGames.ToString();
        this.popupKazandiText.text = GameSettings.myUser.WonGameCount.ToString();
        this.popupKaybettiText.text = GameSettings.myUser.LostGameCount.ToString();
        this.popupTerkettiText.text = GameSettings.myUser.GamesLeft.ToString();
        // WinPercentage is a fraction: 0.756 becomes 75.6 and is truncated to 75 %.
        this.popupGalibiyetText.text = ((int)(GameSettings.myUser.WinPercentage * 100f)).ToString() + " %";
        this.popupEnyuksekText.text = GameSettings.myUser.TopScore.ToString();
        float fillAmount = float.Parse(GameSettings.myUser.Experience) / 42f;
        this.xpBar.fillAmount = fillAmount;
        this.xpBar2.fillAmount = fillAmount;
        HTTPController.instance.LoadFBImage(GameSettings.myUser.Fuid, this.profileImage);
        HTTPController.instance.LoadFBImage(GameSettings.myUser.Fuid, this.profileImage2);
    }

    public void gameConnected()
    {
        // Runs on the onConnect event and hands the next step of the handshake to SendToGameTest.
        SocketController.getInstance().SendToGameTest();
    }

    private void OnApplicationPause()
    {
    }

    public void OnApplicationQuit()
    {
        // The leave message is sent while the socket is still open, before the connection is
        // dropped.
        SocketController.getInstance().sendDisconnect();
        SocketController.getInstance().DisconnectFromGame();
    }

    public void OnBaglantikapatReceived()
    {
        SocketController.getInstance().DisconnectFromGame();
    }

    public void OnLoginReceived()
    {
        if (this.hemenOyna)
        {
            this.hemenOyna = false;
            SocketController.getInstance().sendHemenOyna();
        }
    }

    public void OnOyunReceived(JSONClass oyunInfo)
    {
        Board.startingOyunInfo = oyunInfo;
        // Creates fresh 15-slot arrays for both colours, filled from pul_b and pul_s. Both payload
        // arrays need at least 15 entries.
        GameStateController.beyaz = new int[15];
        GameStateController.siyah = new int[15];
        for (int i = 0; i < 15; i++)
        {
            GameStateController.beyaz[i] = int.Parse(((JSONArray)oyunInfo["pul_b"])[i]);
            GameStateController.siyah[i] = int.Parse(((JSONArray)oyunInfo["pul_s"])[i]);
        }
        GameStateController.puan = int.Parse(oyunInfo["puan"]);
        // Only the waiting-for-opponent state is mapped; any other durum leaves
        // GameStateController.durum as it was.
        if (oyunInfo["durum"] == "rakipbekleniyor")
        {
            GameStateController.durum = 0;
        }
        GameStateController.sure = int.Parse(oyunInfo["sure"]);
        GameStateController.katlamali = int.Parse(oyunInfo["katlamali"]);
        GameStateController.hemenOyna = bool.Parse(oyunInfo["hemenoyna"]);
        JSONArray oyuncular = (JSONArray)oyunInfo["oyuncular"];
        // Picks the player whose id differs from ours: entry 0 if it is not us, otherwise entry 1,
        // so the record parsed is the opponent's.
        if (oyuncular[0]["id"] != GameSettings.myUser.Fuid.ToString())
        {
            GameSettings.parseLoginData(oyuncular[0].AsObject, false);
        }
        else
        {
            GameSettings.parseLoginData(oyuncular[1].AsObject, false);
        }
        // currentPuan keeps the table's stake for the match that follows.
        GameSettings.currentPuan = long.Parse(oyunInfo["puan"]);
        Fader.fade(6f, Color.black, true, 2);
    }

    public void onPuanReceived(JSONClass oyunInfo)
    {
        // Money is kept as the server's string and parsed again for display by updatePuan.
        GameSettings.myUser.Money = oyunInfo["puan"];
        this.updatePuan();
    }

    public void onRoomfullReceived()
    {
        HTTPController.instance.GetRooms(new HTTPController.Callback(this.onRoomsData));
        UnityEngine.Object.FindObjectOfType<GameObject>();
    }

    public void updatePuan()
    {
        this.mainMlText.text = Utils.numberFormat(long.Parse(GameSettings.myUser.Money));
        this.popupScoreText.text = Utils.numberFormat(long.Parse(GameSettings.myUser.Money));
    }

    public void onOdaUyeListesiReceived(JSONClass oyunInfo)
    {
        this.masaListesi.Initialize(oyunInfo);
    }

    public void onRoomsData(string response)
    {
        JSONNode json = JSON.Parse(response);
        if (json != null)
        {
            JSONArray rooms = (JSONArray)json["rooms"];
            for (int i = 0; i < rooms.Count; i++)
            {
                // Takes the first room with 1 to 144 players online where the balance covers twice
                // the room's minimum. With 5000 points, a room with min 2000 qualifies (4000), but
                // one with min 3000 does not (6000). If no room qualifies, nothing is connected.
                if (int.Parse(rooms[i]["online"]) > 0 && int.Parse(rooms[i]["online"]) < 145 && long.Parse(GameSettings.myUser.Money) >= long.Parse(rooms[i]["min"]) * 2L)
                {
                    MenuManager.game.ip = rooms[i]["host"];
                    MenuManager.game.port = int.Parse(rooms[i]["port"]);
                    GameSettings.roomName = rooms[i]["isim"];
                    SocketController.getInstance().connectToGame(MenuManager.game,true);
                    // Stops at the first match, so only one connection is opened.
                    break;
                }
            }
        }
    }


    public void odaHemenOyna()
    {
        FB.LogAppEvent("Room_QuickPlay", 1f, null);
        GameAnalytics.NewDesignEvent("Room_QuickPlay", 1f);
        // Used inside a room, where the connection is already open, so the request goes out at
        // once without the hemenOyna flag.
        SocketController.getInstance().sendHemenOyna();
    }

    private void notificationReceivedEvent(string extraData)
    {
        // Only the ten-minute notification payload triggers a reward request; other payloads are
        // ignored.
        if (extraData == "10minNotif")
        {
            HTTPController.instance.Get10MinReward(new HTTPController.Callback(this.onHediyeData));
        }
    }

    public void onOdamesajReceived(JSONClass oyunInfo)
    {
        // Compares the sender id with our own Fuid using ordinal comparison. Our own messages are
        // shown without a name, and others with the sender's first name.
        if (string.Compare(oyunInfo["uyebilgi"]["id"], GameSettings.myUser.Fuid, StringComparison.Ordinal) == 0)
        {
            this.chat.newMessage(oyunInfo["mesaj"], true, string.Empty);
        }
        else
        {
            this.chat.newMessage(oyunInfo["mesaj"], false, Utils.GetFirstName(oyunInfo["uyebilgi"]["username"]));
        }
    }

    public void hediyeKazan(long amount, string text)
    {
        this.hediyePuanText.text = Utils.numberFormat(amount) + "ML";
        // The balance string is parsed, increased and written back as text: 1500 plus 250 becomes
        // "1750".
        GameSettings.myUser.Money = long.Parse(GameSettings.myUser.Money) + amount + string.Empty;
        this.updatePuan();
        this.hediyeText.text = text;
        this.hediyePop.open();
    }

    public void onHediyeData(string response)
    {
        JSONNode json = JSON.Parse(response);
        if (json != null)
        {
            if (json["success"].AsBool)
            {
                // A successful reply always grants a fixed 10000, whatever else the response
                // carries.
                this.hediyeKazan(10000L, "hoşgeldin bonusu kazandın");
            }
        }
    }
}
