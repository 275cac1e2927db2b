/*
 * The host's part, what the Unity player and the scenes would do: scenes 0 (login), 1 (menu) and 2 (table)
 * and the prefabs Prefabs/DailyBonusItem and Prefabs/carouselButton, built in code from the game's own
 * components with the fields that Unity's inspector would set. Each scene has a "Canvas" root, the Fader,
 * an HTTPController and a LocalizationManager. Button clicks set in the inspector are persistent listeners
 * (they follow a clone to its own component). UI fields still unset at the end are filled with new child
 * objects named after the field, as a scene would hold them; popups start hidden.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Builders run when EngineHost loads a scene index. Each one starts with Begin, which sets the
/// shared canvas and clears `made`, and ends with End, which adds the Fader and fills what is still
/// unset.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Every component added through Add (and so through Make, Label, Btn and Pop) in the scene
    /// being built. It is cleared by Begin and walked by Fill.
    /// </summary>
    static readonly List<Component> made = new List<Component>();
    /// <summary>
    /// The current scene's Canvas root; the helpers parent new objects under it.
    /// </summary>
    static Transform canvas;
    /// <summary>
    /// Checker prefabs made once in Prefabs and handed to each new Board in Table.
    /// </summary>
    static Pul whitePul, blackPul;

    /// <summary>Registers the scene builders 0, 1, 2 and the prefabs.</summary>
    public static void Register()
    {
        // Must run before the first scene loads. Program calls it before LoadLevelNow(0). The
        // prefabs are built here once, not per scene.
        EngineHost.RegisterScene(0, Login);
        EngineHost.RegisterScene(1, Menu);
        EngineHost.RegisterScene(2, Table);
        Prefabs();
    }

    // ---------- scene 0: login ----------
    static void Login()
    {
        // The LoginManager gets its own object under the canvas. The two login buttons call its
        // methods as persistent listeners.
        Begin();
        var login = Make<LoginManager>("LoginManager", canvas);
        Label("title", canvas, null);
        Btn("guestButton", canvas, login.guestLogin);
        Btn("facebookButton", canvas, login.facebookLogin);
        Add<Language>(Label("language", canvas, null).gameObject);
        End();
    }

    // ---------- scene 1: menu ----------
    static void Menu()
    {
        // MenuManager sits on the Canvas root itself, which Commands.Notify relies on when it
        // checks that root is active and sends it messages.
        GameObject root = Begin();
        var menu = Add<MenuManager>(root);
        Text title = Label("title", canvas, null);
        Add<Gradient>(title.gameObject);
        Add<NoCollision>(title.gameObject);
        Btn("buttonQuickPlay", canvas, menu.buttonQuickPlay);

        var profil = Pop<PopUp>("profilPopup", canvas);
        // These are MenuManager's fields, but they are created as children of the profile popup.
        Under(menu, profil.transform, "popupNameText", "popupScoreText", "popupOynadiText", "popupKazandiText", "popupKaybettiText",
            "popupTerkettiText", "popupGalibiyetText", "popupEnyuksekText", "popupSeviyeText", "profileImage2", "xpBar2");
        Btn("profilButton", canvas, profil.open);
        // The logout button sits inside the popup, so it is only reachable while the popup is
        // open. Closer adds "profilPopupKapat".
        Btn("logoutButton", profil.transform, profil.OnLogOut);
        Closer(profil);

        // A key gives the popup a localized child named "label".
        menu.hediyePop = Pop<PopUp>("hediyePop", canvas, "hediye");
        Under(menu, menu.hediyePop.transform, "hediyeText", "hediyePuanText");
        Closer(menu.hediyePop);
        menu.oyunAraniyor = Pop<PopUp>("oyunAraniyor", canvas, "oyunaraniyor");
        Closer(menu.oyunAraniyor);

        // room list
        var odaSec = Pop<OdaSecPopup>("odaSecPopup", canvas);
        // Each list popup gets a "container" child holding a hidden sample row that is used as a
        // template.
        odaSec.containerRect = (RectTransform)Obj("container", odaSec.transform).transform;
        odaSec.layout = Add<GridLayoutGroup>(odaSec.containerRect.gameObject);
        odaSec.sample = Make<ButtonOdaSec>("odaSample", odaSec.containerRect);
        Btn(odaSec.sample.gameObject, odaSec.sample.odayaGir);
        odaSec.sample.gameObject.SetActive(false);
        odaSec.aralikPopUp = Pop<PopUp>("aralikPopUp", odaSec.transform);
        // `range` is a fresh copy per pass. Capturing `i` itself would leave all four lambdas
        // seeing 4. These are plain AddListener calls, not persistent ones like Btn's.
        for (int i = 0; i < 4; i++)
        {
            int range = i;
            Btn("aralik" + i, odaSec.aralikPopUp.transform).onClick.AddListener(() => odaSec.setMinMax(range));
        }
        Btn("odaSecButton", canvas, odaSec.open);
        Btn("aralikButton", odaSec.transform, odaSec.toggleAralikPopup);
        Closer(odaSec);

        // table list of a room, with its table set-up popup and chat
        var masa = menu.masaListesi = Pop<MasaSecPopup>("masaListesi", canvas);
        masa.containerRect = (RectTransform)Obj("container", masa.transform).transform;
        masa.layout = Add<GridLayoutGroup>(masa.containerRect.gameObject);
        masa.sample = Make<TableButton>("tableSample", masa.containerRect);
        Btn(masa.sample.gameObject, masa.sample.masayaOtur);
        masa.sample.gameObject.SetActive(false);
        masa.katilmaok = Pop<PopUp>("katilmaok", masa.transform, "katilmaok");
        Closer(masa.katilmaok);
        Closer(masa);
        Btn("odaHemenOynaButton", masa.transform, menu.odaHemenOyna);

        // The game length slider runs from 1 to 4.
        var kur = Pop<OyunKurPopup>("oyunKurPopup", canvas);
        kur.sureSlider = Make<Slider>("sureSlider", kur.transform);
        kur.sureSlider.minValue = 1;
        kur.sureSlider.maxValue = 4;
        Under(kur, kur.transform, "katlamaliOpen", "katlamaliClosed", "hemenOynaOpen", "hemenOynaClosed");
        // Only the "Open" variants start visible.
        kur.katlamaliClosed.SetActive(false);
        kur.hemenOynaClosed.SetActive(false);
        Btn("oyunKurButton", masa.transform, kur.open);
        Btn("kurButton", kur.transform, kur.kur);
        Btn("katlamaButton", kur.transform, kur.toggleKatlama);
        Btn("hemenOynaButton", kur.transform, kur.toggleHemenOyna);
        Closer(kur);

        menu.chat = Chat(canvas);
        Btn("chatButton", masa.transform, menu.chat.open);

        // leaderboard
        var enIyiler = Pop<EnIyilerPopup>("enIyilerPopup", canvas);
        enIyiler.containerRect = (RectTransform)Obj("container", enIyiler.transform).transform;
        enIyiler.layout = Add<VerticalLayoutGroup>(enIyiler.containerRect.gameObject);
        enIyiler.sample = Make<LeaderboardItem>("leaderSample", enIyiler.containerRect);
        ((RectTransform)enIyiler.sample.transform).sizeDelta = new Vector2(600, 80);
        Under(enIyiler.sample, enIyiler.sample.transform, "firstImage");
        enIyiler.sample.firstImage.SetActive(false);
        enIyiler.sample.gameObject.SetActive(false);
        Btn("enIyilerButton", canvas, enIyiler.open);
        Closer(enIyiler);

        // daily bonus (rows come from Prefabs/DailyBonusItem)
        var bonus = Make<DailyBonus>("DailyBonus", canvas);
        bonus.DailyBonusDialog = Obj("dailyBonusDialog", bonus.transform);
        bonus.dailyBonusContent = Obj("dailyBonusContent", bonus.DailyBonusDialog.transform);
        Btn("dailyBonusKapatButton", bonus.DailyBonusDialog.transform, bonus.CloseDailyDialog);
        bonus.DailyBonusDialog.SetActive(false);
        Btn("dailyBonusButton", canvas, bonus.ShowDailyDialog);

        // multi-purpose popup: its banner is the button
        var mpp = Make<MultiPurposePop>("multiPurposePop", canvas);
        // The banner starts as a disabled, fully transparent button. Its Image and RectTransform
        // are the same object's.
        mpp.button = Btn("banner", mpp.transform, mpp.OnButtonPressed);
        mpp.button.enabled = false;
        mpp.image = mpp.button.GetComponent<Image>();
        mpp.image.color = new Color(1f, 1f, 1f, 0f);
        mpp.imageRect = (RectTransform)mpp.button.transform;
        mpp.shopPop = Pop<PopUp>("shopPop", canvas);
        Closer(mpp.shopPop);

        // carousel: the scene holds what the editor's Instantiate button made (in the editor, not playing)
        GameObject view = Obj("carouselView", canvas, 0, -200);
        Add<ScrollRect>(view);
        var carousel = Make<Carousel>("Carousel", view.transform);
        carousel.canvas = root;
        carousel.scroller = view.GetComponent<ScrollRect>();
        carousel.container = Make<Image>("carouselContainer", view.transform);
        carousel.overlay = Make<Image>("carouselOverlay", view.transform);
        carousel.count = 3;
        carousel.sprites = new[] { Sprite("carousel1"), Sprite("carousel2"), Sprite("carousel3") };
        carousel.useContainer = true;
        carousel.containerSprite = Sprite("carouselFrame");
        carousel.itemWidth = carousel.itemHeight = 150;
        carousel.containerWidth = carousel.containerHeight = 170;
        var camera = Obj("Main Camera");
        Add<Camera>(camera);
        var width = Add<GetGameWidthFromEditor>(camera);
        bool editor = Application.isEditor, playing = Application.isPlaying;
        // The flags are switched to edit mode for the two calls and restored in finally, even if a
        // call throws. OnPreRender is private, so it is called through reflection, before
        // Instantiate.
        Application.isEditor = true;
        Application.isPlaying = false;
        try
        {
            typeof(GetGameWidthFromEditor).GetMethod("OnPreRender", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(width, null);
            carousel.Instantiate();
        }
        finally
        {
            Application.isEditor = editor;
            Application.isPlaying = playing;
        }

        Make<UIPurchaseNotify>("UIPurchaseNotify", canvas);
        End();
    }

    // ---------- scene 2: the table ----------
    static void Table()
    {
        Begin();
        // The audio source and two named, empty clips.
        var audio = Make<AudioManager>("AudioManager", canvas);
        audio.src = Add<AudioSource>(audio.gameObject);
        audio.zar = new AudioClip { name = "zar" };
        audio.sira = new AudioClip { name = "sira" };

        // Two die faces at x = -40 and 40 from the Dice object, each with a "value" Text child.
        var dice = Make<ThrowableDice>("Dice", canvas, 0, 0);
        dice.images = new[] { Make<Image>("zar1", dice.transform, -40, 0), Make<Image>("zar2", dice.transform, 40, 0) };
        foreach (Image img in dice.images) Make<Text>("value", img.transform);

        // The board before the GameStateController: Board.Start sets isPlayerWhite, which GameStateController.Start reads.
        var board = Make<Board>("Board", canvas);
        board.beyazPulPrefabi = whitePul;
        board.siyahPulPrefabi = blackPul;
        board.pulContainer = Obj("pulContainer", board.transform);
        // 28 point objects, indices 0 to 27 as Anchor lays them out. Each has a hidden "glow"
        // child that its Line component references.
        board.siraKonumObjeleri = new GameObject[28];
        for (int c = 0; c < 28; c++)
        {
            GameObject point = Obj("sira" + c, board.transform);
            point.transform.position = Anchor(c);
            GameObject glow = Obj("glow", point.transform);
            glow.SetActive(false);
            Add<Line>(point).glow = glow;
            board.siraKonumObjeleri[c] = point;
        }
        // Pul.findDroppedIndex: [0] left edge of the left half, [3] its right edge, [1] left edge of the right half,
        // [2] its right edge (beyond it: bear off).
        board.offsetObjects = new GameObject[4];
        // With the constants below, this gives [0] 140, [1] 620, [2] 1040 and [3] 560, all at half
        // the screen height (360 at 720 high).
        float[] edges = { Left, Right, Right + Half, Left + Half };
        for (int i = 0; i < 4; i++)
        {
            board.offsetObjects[i] = Obj("offset" + i, board.transform);
            board.offsetObjects[i].transform.position = new Vector3(edges[i], Screen.height / 2f);
        }
        // The undo button starts hidden.
        board.revertButton = Btn("revertButton", board.transform, board.revertLastMove).gameObject;
        board.revertButton.SetActive(false);

        var game = Make<GameStateController>("GameStateController", canvas);
        game.board = board;
        game.dice = dice;
        // The roll button calls the dice's sendRollMessage and starts hidden.
        game.zarButton = Btn("zarButton", game.transform, dice.sendRollMessage).gameObject;
        game.zarButton.SetActive(false);
        game.topMenu = Pop<TopMenuPopup>("topMenu", game.transform);
        // Pop hides every popup; the top menu is shown again at once.
        game.topMenu.gameObject.SetActive(true);
        Under(game, game.topMenu.transform, "topScore", "topRoomName");
        Btn("masadanKalkButton", game.transform, game.masadanKalk);
        Btn("ikiyeKatlaButton", game.transform, game.sendIkiyeKatla);
        Btn("oyunOlsunButton", game.transform, game.oyunOlsun);

        game.rakipBekleniyor = Pop<PopUp>("rakipBekleniyor", game.transform, "rakipbekleniyor");
        game.hemenOynaPopup = Pop<PopUp>("hemenOynaPopup", game.transform);
        Text countDown = Label("geriSayim", game.hemenOynaPopup.transform, "oyunbasliyor");
        // The start-game countdown is set to 10.
        Add<GeriSayim>(countDown.gameObject).countDown = 10;
        Btn("oyunBaslaButton", game.hemenOynaPopup.transform, game.oyunBasla);
        game.cikisPopup = Pop<PopUp>("cikisPopup", game.transform, "cikis");
        // Both listeners are bound to one click: the action and the popup's close.
        Btn("marsOlsunButton", game.cikisPopup.transform, game.marsOlsun, game.cikisPopup.close);
        Closer(game.cikisPopup);
        game.ikiyeKatlaGeldi = Pop<PopUp>("ikiyeKatlaGeldi", game.transform, "ikiyekatlageldi");
        Btn("ikiyeKatlaKabulButton", game.ikiyeKatlaGeldi.transform, game.ikiyeKatlaKabul, game.ikiyeKatlaGeldi.close);
        Btn("ikiyeKatlaRedButton", game.ikiyeKatlaGeldi.transform, game.ikiyeKatlaRed, game.ikiyeKatlaGeldi.close);
        game.ikiyeKatlaKabulEdildi = Pop<PopUp>("ikiyeKatlaKabulEdildi", game.transform, "ikiyekatlakabul");
        Closer(game.ikiyeKatlaKabulEdildi);
        game.oyunOlsunMu = Pop<PopUp>("oyunOlsunMu", game.transform, "oyunolsunmu");
        Btn("oyunOlsunKabulButton", game.oyunOlsunMu.transform, game.oyunOlsunKabul, game.oyunOlsunMu.close);
        Btn("oyunOlsunRedButton", game.oyunOlsunMu.transform, game.oyunOlsunRed, game.oyunOlsunMu.close);
        game.oyunOlsunRedPop = Pop<PopUp>("oyunOlsunRedPop", game.transform, "oyunolsunred");
        Closer(game.oyunOlsunRedPop);
        game.duyuru = Pop<DuyuruPopup>("duyuru", game.transform, "duyuru");
        Closer(game.duyuru);
        game.baglanti = Pop<PopUp>("baglanti", game.transform, "baglantikoptu");
        Btn("baglantiButton", game.baglanti.transform, game.baglantiyiKopar);
        game.oyunBitti = Pop<OyunBittiPopup>("oyunBitti", game.transform);
        Btn("tekrarOynaButton", game.oyunBitti.transform, game.tekrarOyna, game.oyunBitti.close);
        Btn("masadanAyrilButton", game.oyunBitti.transform, game.masadanAyril);
        var istek = game.girisIstekPop = Pop<GirisIstekPopup>("girisIstekPop", game.transform);
        Btn("kabulEtButton", istek.transform, istek.kabulEt);
        Btn("reddetButton", istek.transform, istek.reddet);
        // The table has its own chat, under the GameStateController rather than the canvas.
        game.chat = Chat(game.transform);
        Btn("chatButton", game.transform, game.chat.open);
        game.chatNotif = Pop<ChatNotifPopup>("chatNotif", game.transform);
        Under(game, game.chatNotif.transform, "chatNotifText");
        Closer(game.chatNotif);
        End();
    }

    // Board layout in screen pixels (Canvas at the screen's centre, scale 1): two halves of six points, the bar
    // between them, the trays right of the right half.
    const float Left = 140f, Half = 420f, Col = Half / 6f, Bar = 60f, Right = Left + Half + Bar;

    /// <summary>Where client index c sits: 0..11 the top row right to left, 12..23 the bottom row left to right,
    /// 24/25 the bars, 26/27 the trays.</summary>
    public static Vector3 Anchor(int c)
    {
        // At 720 high, the top row is at y = 690, the bottom row at 30 and the middle at 360.
        float top = Screen.height - 30f, bottom = 30f, mid = Screen.height / 2f;
        // Column centres fall at half steps. For example, c = 0 is at x = 1005, c = 5 at 655, c =
        // 6 at 525, c = 11 and c = 12 at 175, and c = 23 at 1005.
        if (c < 6) return new Vector3(Right + (5.5f - c) * Col, top);
        if (c < 12) return new Vector3(Left + (11.5f - c) * Col, top);
        if (c < 18) return new Vector3(Left + (c - 11.5f) * Col, bottom);
        if (c < 24) return new Vector3(Right + (c - 17.5f) * Col, bottom);
        // Both bars sit at x = 590, the bar's centre: 24 at y = 560 and 25 at y = 160.
        if (c == 24) return new Vector3(Left + Half + Bar / 2f, mid + 200f);
        if (c == 25) return new Vector3(Left + Half + Bar / 2f, mid - 200f);
        // Trays are at x = 1090: 26 at the bottom (y = 30) and 27 at y = 400.
        return new Vector3(Right + Half + 50f, c == 26 ? bottom : mid + 40f);
    }

    // ---------- prefabs: objects made and registered first, so no component of an asset comes alive ----------
    static void Prefabs()
    {
        // Components here go through AddComponent, not Add, so they never enter `made` and Fill
        // leaves them alone.
        var row = new GameObject("DailyBonusItem");
        GameObject money = Obj("money", row.transform), wait = Obj("waitButton", row.transform), timer = Obj("timer", wait.transform),
            claim = Obj("claimButton", row.transform), ad = Obj("adButton", row.transform);
        EngineHost.RegisterPrefab("Prefabs/DailyBonusItem", row);
        var item = row.AddComponent<DailyBonusItem>();
        row.AddComponent<CountDownTimer>().timerText = timer.AddComponent<Text>();
        item.money = money.AddComponent<Text>();
        item.Buttons = new[] { wait, claim, ad };
        wait.AddComponent<Button>();
        // A persistent listener, so each clone's claim button calls its own item's method.
        claim.AddComponent<Button>().onClick.AddPersistentListener(item.OnClaimClickMulti);
        ad.AddComponent<Button>();
        ad.AddComponent<DailyRewardedAds>().DailyBonusItem = row;
        // All three row buttons start hidden.
        foreach (GameObject b in item.Buttons) b.SetActive(false);

        // Button prefab whose CarouselItem holds three child Images.
        var button = new GameObject("carouselButton");
        GameObject container = Obj("container", button.transform), image = Obj("item", button.transform), overlay = Obj("overlay", button.transform);
        EngineHost.RegisterPrefab("Prefabs/carouselButton", button);
        button.AddComponent<Image>();
        button.AddComponent<Button>();
        var ci = button.AddComponent<CarouselItem>();
        ci.container = container.AddComponent<Image>();
        ci.item = image.AddComponent<Image>();
        ci.overlay = overlay.AddComponent<Image>();

        // One prefab per colour; Table hands them to each new Board.
        whitePul = Checker("beyazPul", Color.white);
        blackPul = Checker("siyahPul", Color.black);
    }

    static Pul Checker(string name, Color color)
    {
        var go = new GameObject(name);
        // The checker starts at the screen's centre, (640, 360) at 1280x720.
        go.transform.position = new Vector3(Screen.width / 2f, Screen.height / 2f);
        EngineHost.RegisterPrefab("Prefabs/" + name, go);
        go.AddComponent<Image>().color = color;
        go.AddComponent<Piece>();
        return go.AddComponent<Pul>();
    }

    // ---------- helpers ----------
    static GameObject Begin()
    {
        // Clearing here keeps Fill to the components of the scene being built.
        made.Clear();
        var root = new GameObject("Canvas");
        // The root sits at the screen's centre. Its 1280x720 reference matches the screen size
        // Program sets, so canvas units equal pixels as Anchor assumes.
        root.transform.localPosition = new Vector3(Screen.width / 2f, Screen.height / 2f);
        Add<CanvasScaler>(root).referenceResolution = new Vector2(1280f, 720f);
        canvas = root.transform;
        // These two sit on root objects of their own, outside the Canvas.
        Add<HTTPController>(new GameObject("HTTPController")).guestImg = Sprite("guest");
        Add<LocalizationManager>(new GameObject("LocalizationManager"));
        return root;
    }

    static void End()
    {
        // The Fader is the canvas's last child and gets a black image. Fill runs last, so it only
        // sees fields still null after all the wiring.
        GameObject fader = Obj("Fader", canvas);
        Add<Image>(fader).color = Color.black;
        Add<Fader>(fader);
        Fill();
    }

    static GameObject Obj(string name, Transform parent = null, float x = 0f, float y = 0f)
    {
        var go = new GameObject(name);
        // SetParent with false keeps local values, so the position set next is relative to the
        // parent. No parent means a root object.
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y);
        return go;
    }

    static T Add<T>(GameObject go) where T : Component { return (T)Add(go, typeof(T)); }

    static Component Add(GameObject go, Type type)
    {
        Component c = go.AddComponent(type);
        // Recording here is what lets Fill reach components made by any helper.
        made.Add(c);
        return c;
    }

    static T Make<T>(string name, Transform parent, float x = 0f, float y = 0f) where T : Component
    {
        return Add<T>(Obj(name, parent, x, y));
    }

    static Text Label(string name, Transform parent, string key)
    {
        Text text = Make<Text>(name, parent);
        // Only labels given a key get a LocalizedText.
        if (key != null) Add<LocalizedText>(text.gameObject).key = key;
        return text;
    }

    static Button Btn(string name, Transform parent, params UnityAction[] calls) { return Btn(Obj(name, parent), calls); }

    static Button Btn(GameObject go, params UnityAction[] calls)
    {
        Add<Image>(go);
        Button b = Add<Button>(go);
        // Each call becomes a persistent listener, in the order given.
        foreach (UnityAction call in calls) b.onClick.AddPersistentListener(call);
        return b;
    }

    static T Pop<T>(string name, Transform parent, string key = null) where T : PopUp { return (T)Pop(typeof(T), name, parent, key); }

    static PopUp Pop(Type type, string name, Transform parent, string key = null)
    {
        // The component is recorded in `made`, so Fill also completes the popup's own fields.
        var p = (PopUp)Add(Obj(name, parent), type);
        p.group = Add<CanvasGroup>(p.gameObject);
        if (key != null) Label("label", p.transform, key);
        // The popup starts hidden with a CanvasGroup in `group`; a key adds a localized "label"
        // child.
        p.gameObject.SetActive(false);
        return p;
    }

    /// <summary>
    /// The close button is named after the popup plus "Kapat", for example "chatKapat".
    /// </summary>
    static void Closer(PopUp p) { Btn(p.name + "Kapat", p.transform, p.close); }

    static ChatPopup Chat(Transform parent)
    {
        var chat = Pop<ChatPopup>("chat", parent);
        // A hidden "chatLine" template under a "lines" object, an input field and a send button.
        chat.sample = Make<Text>("chatLine", Obj("lines", chat.transform).transform);
        chat.sample.gameObject.SetActive(false);
        chat.input = Make<InputField>("chatInput", chat.transform);
        Btn("chatSendButton", chat.transform, chat.send);
        Closer(chat);
        return chat;
    }

    static Sprite Sprite(string name)
    {
        // A blank 64x64 texture with its pivot at the corner, named for lookup.
        Sprite s = UnityEngine.Sprite.Create(new Texture2D(64, 64), new Rect(0f, 0f, 64f, 64f), Vector2.zero);
        s.name = name;
        return s;
    }

    /// <summary>Named fields of c as new child objects under parent (for fields that belong inside a panel).</summary>
    static void Under(Component c, Transform parent, params string[] names)
    {
        foreach (string name in names)
        {
            // Each name must be a public field of c's type, or GetField returns null and SetValue
            // throws. A type New cannot build sets the field to null.
            FieldInfo f = c.GetType().GetField(name);
            f.SetValue(c, New(f.FieldType, name, parent));
        }
    }

    static object New(Type type, string name, Transform parent)
    {
        // Tried in order: a bare child, its transform, a hidden popup, and then any concrete
        // UI-assembly component on a new child. The game's own other component types and plain
        // values give null.
        if (type == typeof(GameObject)) return Obj(name, parent);
        if (type == typeof(RectTransform)) return Obj(name, parent).transform;
        if (typeof(PopUp).IsAssignableFrom(type)) return Pop(type, name, parent);
        if (type.Assembly == typeof(Text).Assembly && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract) return Add(Obj(name, parent), type);
        return null;
    }

    /// <summary>Every still-unset public field of the scene's game components, as Unity would hold it: UI parts
    /// and popups as new child objects named after the field, serialized lists empty, strings "".</summary>
    static void Fill()
    {
        // The loop re-reads Count, so popups and UI components New adds during the walk are filled
        // too. A foreach would throw once the list grows.
        for (int i = 0; i < made.Count; i++)
        {
            Component c = made[i];
            // Only the game's own components are filled; UI components keep their defaults.
            if (c.GetType().Assembly != typeof(PopUp).Assembly) continue;
            foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                // Fields already set, or marked NonSerialized, are left as they are.
                if (f.GetValue(c) != null || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                Type t = f.FieldType;
                object value;
                // Strings become "". A List of serializable elements becomes a new empty list, for
                // example List<int>. Anything else goes to New, and a null result leaves the field
                // untouched.
                if (t == typeof(string)) value = string.Empty;
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) && Serialized(t.GetGenericArguments()[0])) value = Activator.CreateInstance(t);
                else value = New(t, f.Name, c.transform);
                if (value != null) f.SetValue(c, value);
            }
        }
    }

    static bool Serialized(Type t)
    {
        // Element types that count: primitives, string, any UnityEngine.Object, or types carrying
        // [Serializable] themselves.
        return t.IsPrimitive || t == typeof(string) || typeof(UnityEngine.Object).IsAssignableFrom(t) || t.IsDefined(typeof(SerializableAttribute), false);
    }
}
