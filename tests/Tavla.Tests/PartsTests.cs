/*
 * Tests the building blocks on their own: most tests make bare GameObjects with Make, wire fields
 * by hand, run frames and check component state or new lines in Harness.Screen. The networking
 * test uses a local TcpListener as the peer. The G4 tests give Board hand-built BoardStateInfo
 * values: pul_b takes arrays like WhiteStart and pul_s arrays like BlackStart, one position per
 * checker, with zarlar as the dice. Some tests change shared static state such as the language,
 * GameSettings, isPlayerWhite and Application flags.
 */
using System.Net;
using System.Net.Sockets;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tavla.Tests;

/// <summary>The parts every screen rests on (JOBS.md P1 to P9) and Board's move rules behind G4.</summary>
[Collection("game")]
public class PartsTests
{
    public PartsTests() { Harness.Init(); }

    static T Make<T>(string name = "test") where T : Component { return new GameObject(name).AddComponent<T>(); }

    /// <summary>
    /// The trailing numbers become the dice list.
    /// </summary>
    static BoardStateInfo State(int[] b, int[] s, params int[] zarlar)
    {
        return new BoardStateInfo { pul_b = b, pul_s = s, zarlar = zarlar.ToList() };
    }

    /// <summary>
    /// Fifteen entries each, repeated for stacked checkers: the five 12s are five checkers on point
    /// 12.
    /// </summary>
    static readonly int[] WhiteStart = { 1, 1, 12, 12, 12, 12, 12, 17, 17, 17, 19, 19, 19, 19, 19 };
    static readonly int[] BlackStart = { 6, 6, 6, 6, 6, 8, 8, 8, 13, 13, 13, 13, 13, 24, 24 };

    [Fact]
    public void P1_Localization_two_languages_and_a_missing_key()
    {
        Lang.setLanguage("tr");
        string tr = Lang.getString("oyunukazandiniz");
        Lang.setLanguage("en");
        Assert.NotNull(tr);
        Assert.NotEqual(tr, Lang.getString("oyunukazandiniz"));
        // A missing key gives null rather than throwing.
        Assert.Null(Lang.getString("no-such-key"));
        Make<LocalizationManager>();
        Assert.Equal(Lang.getString("playerText"), LocalizationManager.instance.GetLocalizedValue("playerText"));
        Text label = Make<Text>();
        label.text = "unchanged";
        label.gameObject.AddComponent<LocalizedText>().key = "no-such-key";
        Harness.Frames(0.1f);
        // A LocalizedText whose key is missing leaves the text it found.
        Assert.Equal("unchanged", label.text);
        // Turkish is restored because other tests compare Turkish text, such as "Bonus Alındı." in
        // M10.
        Lang.setLanguage("tr");
    }

    [Fact]
    public void P2_Fader_fades_out_then_fades_in_and_loads_the_level()
    {
        bool built = false;
        // The builder flag shows exactly when Fader loads scene 9.
        EngineHost.RegisterScene(9, () => built = true);
        Image image = Make<Image>("Fader");
        image.gameObject.AddComponent<Fader>();
        // Adding Fader hides its object straight away.
        Assert.False(image.gameObject.activeSelf);
        Fader.fade(6f, Color.black, false, 9);
        Harness.Frames(0.5f);
        Assert.False(image.gameObject.activeSelf);
        // With false as the third argument the fade runs without loading; with true the level
        // loads within 0.5 s at speed 6.
        Assert.False(built);
        Fader.fade(6f, Color.black, true, 9);
        Harness.Frames(0.5f);
        Assert.True(built);
    }

    [Fact]
    public void P3_AudioManager_plays_and_vibrates_only_when_its_setting_is_on()
    {
        AudioManager audio = Make<AudioManager>();
        audio.src = audio.gameObject.AddComponent<AudioSource>();
        audio.zar = new AudioClip { name = "zar" };
        audio.sira = new AudioClip { name = "sira" };
        GameSettings.soundOn = false;
        GameSettings.vibrationOn = false;
        int before = Harness.Screen.Count;
        audio.playZar();
        audio.vibrate();
        // With both settings off, none of the three calls writes an output line.
        Assert.Equal(before, Harness.Screen.Count);
        GameSettings.soundOn = true;
        GameSettings.vibrationOn = true;
        audio.playZar();
        audio.playSira();
        audio.vibrate();
        // Skip(before) keeps only the new lines, in call order.
        Assert.Equal(new[] { "[sound] zar", "[sound] sira", "[vibrate]" }, Harness.Screen.Skip(before));
    }

    public class Receiver : MonoBehaviour
    {
        public List<string> got = new List<string>();
        public void onData(JSONClass data) { got.Add((string)data["x"]); }
        public void onPing() { got.Add("ping"); }
        /// <summary>
        /// Posting from inside a delivery checks that a handler can queue a new message.
        /// </summary>
        public void onRepost() { got.Add("repost"); ObserverCenter.getInstance().PostMessage("ping", "123"); }
    }

    [Fact]
    public void P4_ObserverCenter_delivers_socket_thread_messages_in_LateUpdate_until_removed()
    {
        Receiver r = Make<Receiver>();
        ObserverCenter center = ObserverCenter.getInstance();
        center.AddObserver("data", "onData", r.gameObject);
        center.AddObserver("ping", "onPing", r.gameObject);
        // AddObserver attaches an ObserverRemover to the observing object.
        Assert.NotNull(r.GetComponent<ObserverRemover>());
        // The post comes from another thread, as a socket would post it; it is only queued there.
        var socketThread = new Thread(() => center.PostMessage("data", JSON.Parse("{\"x\":\"1\"}").AsObject));
        socketThread.Start();
        socketThread.Join();
        center.PostMessage("ping", "123");
        // Nothing is delivered until a frame runs, and delivery keeps posting order.
        Assert.Empty(r.got);
        Harness.Frames(0.05f);
        Assert.Equal(new[] { "1", "ping" }, r.got);
        center.removeAll();
        center.PostMessage("ping", "123");
        Harness.Frames(0.05f);
        // After removeAll, posts reach no observer.
        Assert.Equal(2, r.got.Count);
        center.AddObserver("ping", "onPing", r.gameObject);
        center.AddObserver("repost", "onRepost", r.gameObject);
        center.PostMessage("repost", "123");
        // 0.1 s gives two frames, so the "ping" posted during the "repost" delivery arrives by the
        // second frame.
        Harness.Frames(0.1f);
        Assert.Equal(new[] { "1", "ping", "repost", "ping" }, r.got);
        UnityEngine.Object.DestroyImmediate(r.gameObject);
        center.PostMessage("ping", "123");
        Harness.Frames(0.05f);
        // Once the object is destroyed, its observations no longer receive messages.
        Assert.Equal(4, r.got.Count);
    }

    [Fact]
    public void P5_SocketConnection_splits_lines_across_packets_reports_the_disconnect_and_wraps_SendToGame()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var lines = new System.Collections.Concurrent.BlockingCollection<string>();
        bool closed = false;
        SocketConnection con = SocketConnection.createConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "\n", true);
        con.onData = (c, d) => lines.Add(d);
        con.onDisconnect = c => closed = true;
        con.Connect();
        using TcpClient peer = listener.AcceptTcpClient();
        NetworkStream stream = peer.GetStream();
        // The first write ends mid-line, and the sleep sends the rest separately, so "b" is held
        // until "c\n" completes it as "bc".
        stream.Write("a\nb"u8);
        stream.Flush();
        Thread.Sleep(100);
        stream.Write("c\n"u8);
        Assert.True(lines.TryTake(out string first, 3000));
        Assert.True(lines.TryTake(out string second, 3000));
        Assert.Equal(new[] { "a", "bc" }, new[] { first, second });

        var controller = new SocketController { gameConnection = con };
        Harness.RunUntil(() => con.IsConnected());
        // The expected text shows that types 5 and 7 get an <s>1;1</s> element and type 42 does
        // not, and that a third argument switches to the msg- tag names.
        controller.SendToGame(5, "x");
        controller.SendToGame(42, "y");
        controller.SendToGame(7, "z", "1");
        peer.ReceiveTimeout = 3000;
        var buffer = new byte[1000];
        string sent = "";
        while (!sent.Contains("</msg-str>")) sent += System.Text.Encoding.UTF8.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
        Assert.Equal("<messages><enc-sck-id>2</enc-sck-id><enc-sck-type>5</enc-sck-type><enc-sck-str>x</enc-sck-str><s>1;1</s></messages>"
            + "<messages><enc-sck-id>2</enc-sck-id><enc-sck-type>42</enc-sck-type><enc-sck-str>y</enc-sck-str></messages>"
            + "<messages><msg-id>1</msg-id><type>7</type><msg-str>z</msg-str><s>1;1</s></messages>", sent);
        peer.Close();
        // Closing the peer reaches onDisconnect; RunUntil polls for it.
        Assert.True(Harness.RunUntil(() => closed));
        listener.Stop();
        // The listener is stopped, so this connect is refused; refusal is reported through
        // onDisconnect and IsConnected stays false.
        SocketConnection refused = SocketConnection.createConnection("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, "\n");
        bool refusedClosed = false;
        refused.onDisconnect = c => refusedClosed = true;
        refused.Connect();
        Assert.True(Harness.RunUntil(() => refusedClosed));
        Assert.False(refused.IsConnected());
    }

    [Fact]
    public void P6_Carousel_items_snap_to_the_nearest_and_the_editor_widens_the_screen_ratio()
    {
        // Logging in loads the menu, which holds the Carousel.
        Harness.Login();
        Carousel carousel = Harness.Find<Carousel>("Carousel");
        Assert.Equal(new[] { "carouselItem1", "carouselItem2", "carouselItem3" }, carousel.items.Select(i => i.button.name));
        // The first item shows the third sprite.
        Assert.Same(carousel.sprites[2], carousel.items[0].itemImage.sprite);
        float step = carousel.width * carousel.screenRatio, canvasX = carousel.canvas.transform.position.x;
        // Placed 0.7 steps right of the canvas, the carousel snaps to the nearest item: with a 100
        // step it moves from 70 to 100 and index 1.
        carousel.transform.position = new Vector3(canvasX + 0.7f * step, carousel.transform.position.y);
        carousel.Moving();
        Harness.Frames(2f);
        Assert.Equal(1, carousel.currentIndex);
        Assert.Equal(canvasX + step, carousel.transform.position.x, 1);
        // The centred item is full size and the others are scaled down.
        Assert.Equal(1f, carousel.items[1].button.transform.localScale.x, 2);
        Assert.True(carousel.items[0].button.transform.localScale.x < 1f);
        carousel.Instantiate2();
        // With the default count, Instantiate2 still leaves three children.
        Assert.Equal(3, carousel.transform.childCount);
        carousel.count = 2;
        carousel.Instantiate2();
        Assert.Equal(2, carousel.items.Length);
        carousel.count = 4;
        carousel.Instantiate();
        // Instantiate with count 4 still gives three items, the third showing the first sprite.
        Assert.Equal(3, carousel.items.Length);
        Assert.Same(carousel.sprites[0], carousel.items[2].itemImage.sprite);
        GameObject camera = EngineHost.FindAll("Main Camera").First();
        camera.SendMessage("OnPreRender", null);
        // OnPreRender outside the editor leaves the ratio unchanged.
        Assert.Equal(step, carousel.width * carousel.screenRatio);
        carousel.screenRatio = 0f;
        Application.isEditor = true;
        Application.isPlaying = false;
        camera.SendMessage("OnPreRender", null);
        Application.isEditor = false;
        Application.isPlaying = true;
        // In the editor when not playing, OnPreRender recomputes screenRatio as Screen.width over
        // the canvas reference width; the flags are restored just before.
        Assert.Equal(Screen.width / GameObject.Find("Canvas").GetComponent<CanvasScaler>().referenceResolution.x, carousel.screenRatio);
    }

    [Fact]
    public void P7_Gradient_colours_from_bottom_to_top_and_NoCollision_lets_clicks_through()
    {
        Gradient gradient = Make<Gradient>();
        var vertices = new[] { 0f, 100f, 25f }.Select(y => new UIVertex { position = new Vector3(0, y) }).ToList();
        gradient.ModifyVertices(vertices);
        Assert.Equal(0, vertices[0].color.r);
        Assert.Equal(255, vertices[1].color.r);
        // Red grows with height between the lowest and highest vertex: y 25 of 100 gives 0.25 ×
        // 255 = 63.75, stored as 63.
        Assert.Equal(63, vertices[2].color.r);
        // NoCollision rejects every raycast, so clicks pass through to what lies below.
        Assert.False(Make<NoCollision>().IsRaycastLocationValid(Vector2.zero, null));
    }

    [Fact]
    public void P8_User_and_Utils_parse_and_format()
    {
        string[] p = "Ay]s[e|Y]i[lmaz|x|x|1500|7|3|2|x|sock|x|lobi|1|0|5|1|1|1".Split('|');
        // Fields split on '|': Name is built from the first two, Money comes from [4], wins [6],
        // losses [7], SocketId [9], sound [12], invite [13] and DailyGift [14].
        User user = User.ParseWithParams(p);
        Assert.Equal("Ayşe Yılmaz", user.Name);
        Assert.Equal(("1500", 3, 2, "sock", true, false, 5, true), (user.Money, user.WonGameCount, user.LostGameCount, user.SocketId, user.IsSoundOn, user.IsInviteOn, user.DailyGift, user.HaveGift));
        // Too few fields give a User with a null Name rather than an exception.
        Assert.Null(User.ParseWithParams(new[] { "short" }).Name);
        Assert.Equal("1,234,567", 1234567L.numberFormat());
        Assert.Equal("Ali", "Ali Veli".GetFirstName());
        // A leading "TC" is skipped and the next word returned.
        Assert.Equal("Veli", "TC Veli Can".GetFirstName());
        Assert.Equal("Zeynep", "Zeynep Nur Kaya".GetFirstName());
    }

    [Fact]
    public void P9_HTTPController_loads_pictures_and_answers_a_purchase_unpaid()
    {
        HTTPController http = Make<HTTPController>();
        http.guestImg = new Sprite { name = "guest" };
        Image guest = Make<Image>(), friend = Make<Image>();
        http.LoadFBImage("999000000001", guest);
        http.LoadFBImage("1234", friend);
        // This id sets the guest sprite at once; the other id loads a picture asynchronously, here
        // 1 pixel wide.
        Assert.Same(http.guestImg, guest.sprite);
        Assert.True(Harness.RunUntil(() => friend.sprite != null));
        Assert.Equal(1, friend.sprite.texture.width);
        string receipt = null;
        http.buyItem(text => receipt = text, "signature", "data");
        http.sendLog("board");
        Assert.True(Harness.RunUntil(() => receipt != null));
        // The purchase callback gets a JSON reply whose success is false.
        Assert.False(JSON.Parse(receipt)["success"].AsBool);
    }

    [Fact]
    public void G4_rules_closed_point_hit_and_bar_first()
    {
        Board board = Make<Board>();
        BoardStateInfo closed = State(WhiteStart, BlackStart, 5);
        // Die 5 from point 1 lands on 6, where five black checkers stand, so the move is refused;
        // from 12 it lands on white's own 17.
        Assert.False(board.checkMovement(1, true, closed));
        Assert.True(board.checkMovement(12, true, closed));

        int[] black = (int[])BlackStart.Clone();
        // A single black checker on point 4 can be hit.
        black[0] = 4;
        var move = new Movement { startingIndex = 1, endingIndex = 4, endingBoardState = State((int[])WhiteStart.Clone(), black, 3) };
        Assert.NotNull(board.pulOynat(move, true));
        Assert.Equal(4, move.endingBoardState.pul_b[1]);
        // The move from 1 to 4 changes the second white entry, and the hit black checker is
        // recorded as 91.
        Assert.Equal(91, move.endingBoardState.pul_s[0]);

        int[] white = (int[])WhiteStart.Clone();
        white[0] = 90;
        BoardStateInfo bar = State(white, BlackStart, 3);
        // While a white checker is at 90, a checker on 12 may not move; 90 itself may move with a
        // 3 but not a 6.
        Assert.False(board.checkMovement(12, true, bar));
        Assert.True(board.checkMovement(90, true, bar));
        Assert.False(board.checkMovement(90, true, State(white, BlackStart, 6)));
    }

    [Fact]
    public void G4_rules_bearing_off_needs_all_home_and_a_higher_die_takes_only_the_farthest()
    {
        Board board = Make<Board>();
        // Thirteen checkers on 24, one on 20 and one on 23, all home.
        int[] home = Enumerable.Repeat(24, 13).Concat(new[] { 20, 23 }).ToArray();
        Assert.True(board.checkMovement(20, true, State(home, BlackStart, 5)));
        Assert.True(board.checkMovement(20, true, State(home, BlackStart, 6)));
        // With a 6, only the farthest checker, on 20, may bear off; the one on 23 may not.
        Assert.False(board.checkMovement(23, true, State(home, BlackStart, 6)));
        int[] notHome = (int[])home.Clone();
        notHome[0] = 18;
        // One checker on 18 is outside home, so 23 with a 2 is refused even though it reaches 25
        // exactly.
        Assert.False(board.checkMovement(23, true, State(notHome, BlackStart, 2)));
        var off = new Movement { startingIndex = 23, endingIndex = 25, endingBoardState = State(home, BlackStart) };
        // Bearing off from 23 ends at index 93.
        Assert.Equal(93, board.pulOynat(off, true).endingIndex);
        int[] blackHome = Enumerable.Repeat(1, 14).Concat(new[] { 5 }).ToArray();
        Assert.False(board.checkMovement(1, false, State(WhiteStart, blackHome, 6)));
        // For black the mirrored rule holds: with a 6 only the checker on 5 may move.
        Assert.True(board.checkMovement(5, false, State(WhiteStart, blackHome, 6)));
    }

    [Fact]
    public void G4_rules_server_and_client_indices_round_trip_for_both_colours()
    {
        Board board = Make<Board>();
        foreach (bool white in new[] { true, false })
        {
            GameStateController.isPlayerWhite = white;
            // For either colour, s2c then c2s returns each of 1 to 24, 90 and 91 unchanged.
            foreach (int i in Enumerable.Range(1, 24).Concat(new[] { 90, 91 })) Assert.Equal(i, board.c2s(board.s2c(i)));
            Assert.Equal(white ? 24 : 25, board.s2c(90));
            // Only 90, 92 and 93 map differently by colour; 92 and 93 swap between 26 and 27.
            Assert.Equal(white ? new[] { 26, 27 } : new[] { 27, 26 }, new[] { board.s2c(93), board.s2c(92) });
        }
        GameStateController.isPlayerWhite = true;
        // For white a client index is the server index minus one: 1 gives 0 and 24 gives 23.
        Assert.Equal(0, board.s2c(1));
        Assert.Equal(23, board.s2c(24));
    }
}
