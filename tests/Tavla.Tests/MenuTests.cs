/*
 * Plays the menu scene as a user would: Harness.Run commands click buttons, set fields and press
 * keys, while Seats act as the other players on the same servers. Assertions read the engine's
 * components (MenuManager.instance, popups, cloned list rows) and the HTTP API for room counts and
 * the toplist. Most tests Login a fresh device first, so the player starts from the first-login
 * state, then wait with Until, which fails the test when RunUntil times out. List rows are found
 * by their "(Clone)" names; Rows keeps only active ones.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Tavla.Tests;

/// <summary>Scene 1, the menu (JOBS.md M1 to M13): typed as a player would, Seats as the other players.</summary>
[Collection("game")]
public class MenuTests
{
    /// <summary>
    /// Runs before each test; only the first Init call in the process starts anything.
    /// </summary>
    public MenuTests() { Harness.Init(); }

    static MenuManager Menu => MenuManager.instance;
    static string Me => GameSettings.myUser.Fuid;

    static JArray Api(string action)
    {
        using var http = new HttpClient();
        // The reply holds an array under a key equal to the action, so Api("rooms") reads the
        // "rooms" field.
        return (JArray)JObject.Parse(http.GetStringAsync($"http://127.0.0.1:{Harness.HttpPort}/mobile/mobile_api_android_v1.php?action={action}").Result)[action];
    }

    static string Id(JToken message) => (string)message["uyebilgi"]["id"];
    static bool On(Component c) => c.gameObject.activeSelf;

    /// <summary>
    /// Reads the server's own count for the room at that index, independent of what the menu shows.
    /// </summary>
    static int Online(int room) => (int)Api("rooms")[room]["online"];

    /// <summary>The shown clones of a sample (the rows of a list).</summary>
    static List<T> Rows<T>(string sample) where T : Component =>
        EngineHost.FindAll(sample + "(Clone)").Where(g => g.activeInHierarchy).Select(g => g.GetComponent<T>()).ToList();

    /// <summary>
    /// Requiring the controller as well lets the checks that follow use
    /// GameStateController.instance safely.
    /// </summary>
    static bool Scene2() => EngineHost.loadedLevel == 2 && GameStateController.instance != null;

    static List<ButtonOdaSec> Rooms => Rows<ButtonOdaSec>("odaSample");
    static void Run(string line) => Harness.Run(line);
    static void Until(Func<bool> condition, string failure = null) => Assert.True(Harness.RunUntil(condition), failure);

    static OdaSecPopup RoomList => Harness.Find<OdaSecPopup>("odaSecPopup");

    /// <summary>The Seat opens a table; returns its id.</summary>
    static string OpenTable(Seat seat, bool hemen, string katlamali = "1")
    {
        // Points and time are fixed at 100 and 30; hemen becomes "1" or "0". The server answers
        // with "oyun", whose id is the new table's id.
        seat.Send(new JObject { ["tip"] = "oyunkur", ["puan"] = "100", ["sure"] = "30", ["katlamali"] = katlamali, ["hemenoyna"] = hemen ? "1" : "0" });
        return (string)seat.Wait("oyun")["id"];
    }

    /// <summary>Enters the first room (Acemi Salonu) through the room list.</summary>
    static void EnterRoom()
    {
        Run("click odaSecButton");
        // The room list fills asynchronously, so the click below waits until at least one room row
        // exists.
        Until(() => Rooms.Any());
        Run("click odaSample(Clone)");
        // A non-null tables list shows the room's table list has arrived.
        Until(() => Menu.masaListesi.tables != null);
    }

    /// <summary>
    /// Null when the table is not shown, which tests use to wait for a removal; two shown rows with
    /// the same id would throw.
    /// </summary>
    static TableButton Row(string id) => Rows<TableButton>("tableSample").SingleOrDefault(b => b.id == id);

    static void ClickRow(string id)
    {
        // click's "#n" takes a 1-based position, so the index among all clones, in FindAll order,
        // is raised by one: the second clone becomes "#2".
        int n = EngineHost.FindAll("tableSample(Clone)").FindIndex(g => g.GetComponent<TableButton>().id == id) + 1;
        Run("click tableSample(Clone)#" + n);
    }

    [Fact]
    public void M1_The_first_login_of_the_day_shows_the_gift_and_adds_it()
    {
        string device = Harness.NewDevice();
        Harness.Login(device);
        Assert.True(On(Menu.hediyePop));
        // Money already includes the gift when the popup shows.
        Assert.Equal(("500ML", "1500", "1,500"), (Menu.hediyePuanText.text, GameSettings.myUser.Money, Menu.mainMlText.text));
        // The same device logs in again without a click; no popup and an unchanged 1,500 show the
        // gift is added only once.
        Harness.Login(device, null);
        Assert.False(On(Menu.hediyePop));
        Assert.Equal("1,500", Menu.mainMlText.text);
    }

    [Fact]
    public void M2_Quick_play_joins_the_first_room_with_players_and_enough_points_and_sits_down()
    {
        Harness.Login();
        // An empty first room means quick play has no table to join there.
        Until(() => Online(0) == 0, "Acemi Salonu still has players");
        using var rich = new Seat(1);   // Amatör Salonu asks for 2 x 2,000 points; the player has 1,500
        Run("click buttonQuickPlay");
        Assert.True(On(Menu.oyunAraniyor));
        // The rooms reply appears in the output; a null game connection afterwards shows quick
        // play found nowhere to sit.
        Until(() => Harness.Shows("{\"rooms\""));
        Harness.Frames(0.5f);
        Assert.Null(SocketController.instance.gameConnection);

        using var owner = new Seat();
        // Once the owner has an open quick table in the first room, the next quick play joins it,
        // and the owner is told with "oyunhazir" carrying this player's id.
        OpenTable(owner, true);
        Run("click buttonQuickPlay");
        Assert.Equal(Me, Id(owner.Wait("oyunhazir")));
        Until(Scene2);
        Assert.Equal("Acemi Salonu", GameSettings.roomName);
    }

    [Fact]
    public void M3_The_room_list_shows_the_rooms_in_the_chosen_range_and_remembers_it()
    {
        string device = Harness.NewDevice();
        Harness.Login(device);
        // The seat in the third room makes its online count non-zero, which the player-count text
        // below reflects.
        using var seat = new Seat(2);
        Run("click odaSecButton");
        Until(() => Rooms.Any());
        // The first range lists only one room, shown with its money range "10 - 2,000".
        ButtonOdaSec acemi = Assert.Single(Rooms);
        Assert.Equal(("Acemi Salonu", "10 - 2,000"), (acemi.odaIsmi.text, acemi.paraAraligi.text));

        Run("click aralikButton");
        Assert.True(On(RoomList.aralikPopUp));
        Run("click aralik2");
        ButtonOdaSec usta = Assert.Single(Rooms);
        // The player count is the server's online number followed by the localized "playerText"
        // word.
        Assert.Equal(("Usta Salonu", Online(2) + " " + LocalizationManager.instance.GetLocalizedValue("playerText")), (usta.odaIsmi.text, usta.kisiSayisi.text));
        Harness.Frames(1);
        // The range popup closes only after frames run, not right after the click.
        Assert.False(On(RoomList.aralikPopUp));

        Harness.Login(device, null);
        Run("click odaSecButton");
        Until(() => Rooms.Any());
        Assert.Equal("Usta Salonu", Assert.Single(Rooms).odaIsmi.text);
        // The range text uses no spaces around the dash, unlike the room row's range.
        Assert.Equal("10,000-100,000", RoomList.aralikText.text);
        Run("key Escape");
        Harness.Frames(1);
        Assert.False(On(RoomList));
    }

    [Fact]
    public void M4_Entering_a_room_fills_the_table_list_and_follows_it()
    {
        Harness.Login();
        using var first = new Seat();
        string firstTable = OpenTable(first, true);
        EnterRoom();
        Assert.Equal("Acemi Salonu", Menu.masaListesi.title.text);
        TableButton row = Row(firstTable);
        // Both icons show because this table was opened with katlamali "1" and hemen true.
        Assert.Equal(((string)first.User["username"], "100", "30 sn", true, true),
            (row.usernameText.text, row.puanText.text, row.sureText.text, row.katlamaliIcon.activeSelf, row.hemenOynaIcon.activeSelf));

        using var second = new Seat();
        string secondTable = OpenTable(second, false, "0");
        Until(() => Row(secondTable) != null);
        Assert.False(Row(secondTable).katlamaliIcon.activeSelf || Row(secondTable).hemenOynaIcon.activeSelf);
        // When the owner sends "masaayril", its table disappears from the list without a reload.
        second.Send("masaayril");
        Until(() => Row(secondTable) == null);

        using var third = new Seat();
        // A third player joining the first table takes that table off the list too.
        third.Send(new JObject { ["tip"] = "oyunkatil", ["id"] = firstTable });
        Until(() => Row(firstTable) == null);

        // The count is read before the click, so the wait can expect exactly one fewer after
        // leaving the room.
        int online = Online(0);
        Run("click masaListesiKapat");
        Until(() => Online(0) == online - 1);
        Harness.Frames(1);
        Assert.False(On(Menu.masaListesi));
        Assert.True(On(RoomList));
        // FindAll also counts inactive clones, so closing really removes the rows.
        Assert.Empty(EngineHost.FindAll("tableSample(Clone)"));
    }

    [Fact]
    public void M5_A_new_table_opens_the_game_scene_waiting_and_the_room_sees_it()
    {
        Harness.Login();
        using var other = new Seat();
        EnterRoom();
        Run("click oyunKurButton");
        // A points value beyond the slider's range shows as 2,000; sure slider value 2 shows 60 sn
        // and is sent as 60.
        Run("set puanSlider 99999");
        Run("set sureSlider 2");
        Run("click katlamaButton");
        Run("click hemenOynaButton");
        OyunKurPopup kur = Harness.Find<OyunKurPopup>("oyunKurPopup");
        Assert.Equal(("2,000", "60 sn"), (kur.puanText.text, kur.sureText.text));
        Run("click kurButton");
        JObject table = other.Wait("odaoyunekle");
        // The other seat in the room receives the new table. katlamali "0" and hemen "false" show
        // that the two clicks above switched both options off.
        Assert.Equal((Me, "2000", "60", "0", "false"), (Id(table), (string)table["puan"], (string)table["sure"], (string)table["katlamali"], (string)table["hemen"]));
        Until(() => Scene2() && On(GameStateController.instance.rakipBekleniyor));
    }

    [Fact]
    public void M6_A_private_table_asks_its_owner_and_a_quick_table_seats_at_once()
    {
        Harness.Login();
        using var owner = new Seat();
        string privateTable = OpenTable(owner, false);
        using var quick = new Seat();
        string quickTable = OpenTable(quick, true);
        EnterRoom();

        // Clicking a table opened with hemen false does not seat the player; its owner receives
        // "girisistek" with the player's id and points.
        ClickRow(privateTable);
        JObject ask = owner.Wait("girisistek");
        Assert.Equal((Me, "1500"), (Id(ask), (string)ask["uyebilgi"]["puan"]));
        Until(() => On(Menu.masaListesi.katilmaok));
        // The katilmaok panel is closed before the next row is clicked.
        Run("click katilmaokKapat");

        ClickRow(quickTable);
        Assert.Equal(Me, Id(quick.Wait("oyunhazir")));
        Until(Scene2);
        // The opponent shown in the game scene is the quick table's owner, by username.
        Assert.Equal((string)quick.User["username"], GameSettings.opponentUser.Name);
    }

    [Fact]
    public void M7_Quick_play_inside_a_room_sits_at_an_open_quick_table()
    {
        Harness.Login();
        using var owner = new Seat();
        OpenTable(owner, true);
        EnterRoom();
        // Inside a room, this button sits at the owner's open quick table without the row being
        // clicked.
        Run("click odaHemenOynaButton");
        Assert.Equal(Me, Id(owner.Wait("oyunhazir")));
        Until(Scene2);
    }

    [Fact]
    public void M8_A_room_chat_message_reaches_the_room_and_others_show_by_first_name()
    {
        Harness.Login();
        using var other = new Seat();
        EnterRoom();
        Run("click chatButton");
        // set takes the rest of the line as it is, so the quotes stay part of the message, as the
        // assertion below checks.
        Run("set chatInput Merhaba \"dostlar\"");
        Run("click chatSendButton");
        JObject got = other.Wait("odamesaj");
        Assert.Equal((Me, "Merhaba \"dostlar\""), (Id(got), (string)got["mesaj"]));
        // The input is emptied after sending.
        Assert.Equal("", Menu.chat.input.text);

        other.Send(new JObject { ["tip"] = "odamesaj", ["mesaj"] = "Selam" });
        Func<List<string>> lines = () => Rows<UnityEngine.UI.Text>("chatLine").ConvertAll(t => t.text);
        Until(() => lines().Count == 2);
        // The player's own line uses the fixed prefix "Ben"; the other line uses the username the
        // Seat logged in with.
        Assert.Equal(new[] { "Ben: Merhaba \"dostlar\"", (string)other.User["username"] + ": Selam" }, lines());
    }

    [Fact]
    public void M9_The_leaderboard_shows_the_API_rows_in_order_and_closing_removes_them()
    {
        Harness.Login();
        EnIyilerPopup popup = Harness.Find<EnIyilerPopup>("enIyilerPopup");
        Func<List<LeaderboardItem>> shown = () => Rows<LeaderboardItem>("leaderSample");
        Run("click enIyilerButton");
        Until(() => shown().Any());
        var rows = shown();
        // Rows must keep the API's order and show points through numberFormat.
        Assert.Equal(Api("toplist").Select(u => u["username"] + " " + ((long)u["puan"]).numberFormat()), rows.Select(r => r.nameText.text + " " + r.mlText.text));
        Assert.True(rows[0].firstImage.activeSelf);
        Assert.False(rows[1].firstImage.activeSelf);
        Assert.Equal("2", rows[1].placeText.text);
        // The container height is rows × 80 × 0.85, so 5 rows give 340.
        Assert.Equal(rows.Count * 80 * 0.85f, popup.containerRect.sizeDelta.y, 2);

        Run("click enIyilerPopupKapat");
        Harness.Frames(1);
        Assert.False(On(popup));
        // Closing destroys the clones rather than hiding them.
        Assert.Empty(EngineHost.FindAll("leaderSample(Clone)"));
        Run("click enIyilerButton");
        Until(() => shown().Any());
        Run("key Escape");
        Harness.Frames(1);
        Assert.False(On(popup));
    }

    [Fact]
    public void M10_Daily_bonus_claim_wait_countdown_and_ad()
    {
        Harness.Login();
        Run("click dailyBonusButton");
        List<DailyBonusItem> rows = null;
        // The list loads asynchronously; exactly three rows are expected.
        Until(() => (rows = Rows<DailyBonusItem>("DailyBonusItem")).Count == 3);
        Func<DailyBonusItem, string> shown = r => string.Join(",", r.Buttons.Where(b => b.activeSelf).Select(b => b.name));
        // Each row is summarised as its money text followed by the names of its active buttons.
        Assert.Equal(new[] { "100 claimButton", "250 adButton", "500 adButton" }, rows.Select(r => r.money.text + " " + shown(r)));

        Run("click claimButton");
        // Claiming the first row's 100 takes 1,500 to 1,600.
        Until(() => GameSettings.myUser.Money == "1600");
        Assert.Equal(("1,600", "Bonus Alındı.", true), (Menu.mainMlText.text, UIPurchaseNotify.instance.messageText.text, On(UIPurchaseNotify.instance.popup)));
        Until(() => shown(rows[0]) == "waitButton");
        // The countdown starts from the 2 seconds given to ServerHost, so it reads 00:01 or 00:02.
        Assert.Matches("^00:0[12]$", rows[0].GetComponent<CountDownTimer>().timerText.text);
        // When the countdown ends the list reloads and the row can be claimed again.
        Until(() => shown(rows[0]) == "claimButton", "the countdown did not reload the list");

        // "#2" picks the second adButton, the 250 row; the ad output names it Rewarded2, and the
        // row then offers a claim.
        Run("click adButton#2");
        Assert.True(Harness.Shows("[ad shown] Rewarded2"));
        Until(() => shown(rows[1]) == "claimButton");
    }

    [Fact]
    public void M11_The_banner_loads_and_a_tap_acts_by_its_type()
    {
        Harness.Login();
        MultiPurposePop pop = Harness.Find<MultiPurposePop>("multiPurposePop");
        // The button is enabled once the banner has loaded; the checks below expect a fully opaque
        // image with a 1-pixel-wide texture.
        Until(() => pop.button.enabled);
        Assert.Equal((1f, 1), (pop.image.color.a, pop.image.sprite.texture.width));
        try
        {
            // Keeping the banner after a click lets one banner be tapped once per type; finally
            // restores the setting even if an assertion fails.
            Run("set MultiPurposePop.destroyOnClick false");
            Run("click banner");
            // The first tap, with the type the banner loaded with, writes output containing
            // "amount".
            Until(() => Harness.Shows("\"amount\""));
            foreach (string type in new[] { "link", "storeLink", "store" })
            {
                Run("set MultiPurposePop.type " + type);
                Run("click banner");
            }
            // "link" opens data as it is, "storeLink" opens it as a market URL, and "store" opens
            // shopPop.
            Assert.True(Harness.Shows("[open url] " + MultiPurposePop.data));
            Assert.True(Harness.Shows("[open url] market://details?id=" + MultiPurposePop.data));
            Assert.True(On(pop.shopPop));
            // Money stays at 1,500 through 9 seconds of frames and becomes 2,500 by 10.5 seconds,
            // with 1,000ML in hediyePuanText.
            Harness.Frames(9);
            Assert.Equal("1500", GameSettings.myUser.Money);
            Harness.Frames(1.5f);
            Assert.Equal(("2500", "1,000ML"), (GameSettings.myUser.Money, Menu.hediyePuanText.text));
        }
        finally { Run("set MultiPurposePop.destroyOnClick true"); }
        // With destroyOnClick back on, a tap disables the button and makes the image transparent.
        Run("click banner");
        Assert.False(pop.button.enabled);
        Assert.Equal(0f, pop.image.color.a);
    }

    [Fact]
    public void M12_A_10minNotif_push_grants_10000_and_other_data_is_ignored()
    {
        Harness.Login();
        // Notification data other than 10minNotif writes no "local_push_award" line; 10minNotif
        // adds 10,000, giving 11,500.
        Run("notify someOtherData");
        Harness.Frames(0.5f);
        Assert.False(Harness.Shows("local_push_award"));
        Run("notify 10minNotif");
        Until(() => GameSettings.myUser.Money == "11500");
        Assert.Equal(("10,000ML", "11,500"), (Menu.hediyePuanText.text, Menu.mainMlText.text));
    }

    /// <summary>The servers stand-in sends none of these in the menu: a listener here plays the room server, reached
    /// through MenuManager.connectRoom as a room button does.</summary>
    [Fact]
    public void M13_Points_roomfull_and_baglantikapat_pushed_in_the_menu()
    {
        Harness.Login();
        // Port 0 lets the operating system choose a free port, read back through LocalEndpoint.
        var room = new TcpListener(IPAddress.Loopback, 0);
        room.Start();
        Func<TcpClient> connect = () =>
        {
            MenuManager.connectRoom("127.0.0.1", ((IPEndPoint)room.LocalEndpoint).Port, "Sahte", 10, 2000);
            Task<TcpClient> accept = room.AcceptTcpClientAsync();
            // The game logs in to the listener; its output line carrying the uhash built from
            // GameSettings.hashSecret shows the login was sent.
            Until(() => accept.IsCompleted && Harness.Shows("\"uhash\":\"" + GameSettings.hashSecret));   // the game's login
            return accept.Result;
        };
        // Each push is one newline-terminated JSON object whose puan is 12345, whatever the tip.
        Action<TcpClient, string> push = (c, tip) => c.GetStream().Write(Encoding.UTF8.GetBytes("{\"tip\":\"" + tip + "\",\"puan\":\"12345\"}\n"));
        try
        {
            using TcpClient first = connect();
            push(first, "puan");
            // A "puan" push sets both money texts, formatted as 12,345.
            Until(() => Menu.mainMlText.text == "12,345");
            Assert.Equal("12,345", Menu.popupScoreText.text);
            push(first, "baglantikapat");
            // A socket that polls readable and then receives 0 bytes was closed by the game; a
            // SocketException counts as closed too.
            Until(() => { try { return first.Client.Poll(0, SelectMode.SelectRead) && first.Client.Receive(new byte[999]) == 0; } catch (SocketException) { return true; } }, "the game kept the connection");

            using var seat = new Seat();
            // The count is taken after the Seat has joined the first room, so the game's own join
            // must add one.
            int online = Online(0);
            using TcpClient second = connect();
            push(second, "roomfull");
            Until(() => Online(0) == online + 1, "no room joined");
            // After "roomfull" the game leaves the listener and joins the real first room on
            // RoomPort.
            Assert.Equal(Harness.RoomPort, SocketController.instance.getConnectedGame().port);
        }
        finally { room.Stop(); }
    }
}
