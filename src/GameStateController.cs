/*
 * Runs one table session of a dice-and-board game on the client. Start fills the header, hooks the
 * socket disconnect event and maps server message names to handler methods here, which then update
 * popups, the shared Board instance and static GameSettings values such as currentPuan. Button
 * methods send the player's choices through SocketController. Static isPlayerWhite and
 * isGameStarted, together with instance, are read by Pul to decide whether a piece may be picked
 * up. Turn messages go through the playTurn coroutine, which replays the opponent's moves before
 * handing the dice back.
 */
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.UI;
using System.Collections.Generic;
using SimpleJSON;
using Facebook.Unity;
using GameAnalyticsSDK;
using UnityEngine.Purchasing;

public class GameStateController : MonoBehaviour {
	/// <summary>
	/// Static, so it survives scene loads; Start reads it to choose between waiting for an opponent
	/// (true) and showing both players at once (false), and isPlayersTurn compares it with the side
	/// on top of the game record.
	/// </summary>
	public static bool isPlayerWhite = false;

    public static bool isReverse;

    public int id;

    public static int puan;

    public static int[] beyaz;
    public static int[] siyah;

    public static int durum;
    public static int sure;
    public static int katlamali;

    public static bool hemenOyna;

    public Board board;
	public ThrowableDice dice;
	public bool isDisconnected;

    public bool katlaSirasi;

    public bool autoZarOn;

    //GUI
    public Text playerName;
    public Text opponentName;
    public Text score;
    public Text topScore;
    public Text topRoomName;

    public Image playerImage;
    public Image opponentImage;

    public static GameStateController instance;
	public static bool isGameStarted;

    public PopUp rakipBekleniyor;
    public PopUp hemenOynaPopup;
    public PopUp cikisPopup;
    public PopUp ikiyeKatlaKabulEdildi;
    public PopUp ikiyeKatlaGeldi;
    public PopUp oyunOlsunMu;
    public PopUp oyunOlsunRedPop;
    public PopUp duyuru;
    public PopUp baglanti;
    public TopMenuPopup topMenu;
    public OyunBittiPopup oyunBitti;
    public GirisIstekPopup girisIstekPop;

    public ChatPopup chat;
    public ChatNotifPopup chatNotif;
    public Text chatNotifText;

    public GameObject zarButton;

    public void Awake() {
        // The setting is stored as an int, and only 1 counts as on; a missing key defaults to 0,
        // so auto-roll is off.
        autoZarOn = PlayerPrefs.GetInt("autoZar", 0) == 1;
        // Set in Awake so Pul and other scripts can use instance in their own Start or Update.
        instance = this;
    }

    // Use this for initialization
    void Start(){

        FB.LogAppEvent("Game_Screen_View" , 1 );
        GameAnalytics.NewDesignEvent("Game_Screen_View" , 1 );

        topRoomName.text = GameSettings.roomName;
        // Invoke calls the method by its string name, so renaming topClose breaks this silently;
        // the top menu hides after 3 seconds.
        Invoke("topClose" , 3);
        // The white player waits for an opponent, and OnOyunHazirReceived fills the header later;
        // otherwise both users are already in GameSettings.
        if (isPlayerWhite) {
            rakipBekleniyor.open();
        }
        else {
            hemenOynaPopup.open();
            playerName.text = GameSettings.myUser.Name.GetFirstName();
            opponentName.text = GameSettings.opponentUser.Name.GetFirstName();
            HTTPController.instance.LoadFBImage(GameSettings.myUser.Fuid, playerImage);
            HTTPController.instance.LoadFBImage(GameSettings.opponentUser.Fuid, opponentImage);
            updateScore();
        }



        // isGameStarted is static, so it must be reset here or it would keep the value from the
        // previous table.
        katlaSirasi = true;
		isGameStarted = false;
		isDisconnected = false;
        // OnDisconnect only raises a flag, and Update opens the connection popup on the next
        // frame.
        SocketController.instance.gameConnection.onDisconnect += OnDisconnect;

        // Each call pairs a server message name with the string name of a handler in this class,
        // so renaming a handler means changing its string here as well.
        ObserverCenter.getInstance().AddObserver("onOyunHazir", "OnOyunHazirReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onOyunBaslat", "OnOyunBaslatReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onOyunZar", "OnOyunZarReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onOyunSira", "OnOyunSiraReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onRakipAyrildi", "onRakipAyrildiReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onIkiyeKatla", "onIkiyeKatlaReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onOyunBitti", "onOyunBittiReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onPuan", "onPuanReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onIkiyeKatlaKabul", "onIkiyeKatlaKabulReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onOyunOlsun", "onOyunOlsunReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onOyunOlsunRed", "onOyunOlsunRedReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onDuyuru", "onDuyuruReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onGirisistek", "onGirisistekReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onOdaoyunmesaj", "onOdaoyunmesajReceived", gameObject);
        ObserverCenter.getInstance().AddObserver("onHatalipul" , "onHatalipulReceived" , gameObject);
        ObserverCenter.getInstance().AddObserver("onOyun" , "OnOyunReceived" , gameObject);
        ObserverCenter.getInstance().AddObserver("onTekraroyna" , "OnTekraroynaReceived" , gameObject);

        GoogleAnalyticsV3.instance.LogScreen("Oyun");
    }
    private void topClose(){
        topMenu.close();
    }

	// Update is called once per frame
	void Update () {

        // Escape closes the chat first if it is open; only otherwise does it start leaving the
        // table.
        if(Input.GetKeyDown(KeyCode.Escape)) {

            if(chat.isOpen) {
                chat.close();
            } else {
                masadanKalk();
            }
        }
		// The flag is cleared before opening, so each disconnect opens the popup once.
		if (isDisconnected) {
			isDisconnected = false;
            baglanti.open();
        }
	}

    /// <summary>
    /// When asked to show the button with auto-roll on, the roll is sent at once and the button is
    /// left as it was; hiding always works on the button directly.
    /// </summary>
    public void toggleZarButton(bool toggle) {
        if (toggle) {
            if(instance.autoZarOn) {
                dice.sendRollMessage();
            } else {
                zarButton.SetActive(toggle);
            }
        } else {
            zarButton.SetActive(toggle);
        }
    }
    public bool isPlayersTurn() {
        // True when the colour of the side on top of gameRecord equals the player's colour.
        return (Board.instance.gameRecord.Peek().isWhite == isPlayerWhite);
    }

    /// <summary>
    /// The opponent has joined a waiting player: swap popups, read both users from uyebilgi, fill
    /// the header, then reset the board with no state.
    /// </summary>
    public void OnOyunHazirReceived(JSONClass oyunInfo) {
        rakipBekleniyor.close();
        hemenOynaPopup.open();

        GameSettings.parseLoginData(oyunInfo["uyebilgi"].AsObject, false);
        playerName.text = GameSettings.myUser.Name.GetFirstName();
        opponentName.text = GameSettings.opponentUser.Name.GetFirstName();
        HTTPController.instance.LoadFBImage(GameSettings.myUser.Fuid, playerImage);
        HTTPController.instance.LoadFBImage(GameSettings.opponentUser.Fuid, opponentImage);
        updateScore();
        Board.instance.masayiKur(null);
    }

    public void onOdaoyunmesajReceived(JSONClass oyunInfo) {
        // An ordinal match between the sender id and the player's own Fuid marks the message as
        // the player's own echo; only other people's messages raise the notification.
        if(String.Compare(oyunInfo["uyebilgi"]["id"] , GameSettings.myUser.Fuid, StringComparison.Ordinal) == 0) {
            chat.newMessage(oyunInfo["mesaj"] , true , string.Empty);
        } else {
            chatNotifText.text = oyunInfo["mesaj"];
            chatNotif.open();
            chat.newMessage(oyunInfo["mesaj"], false, string.Empty);
        }
    }
	public void onHatalipulReceived() {
		SocketController.instance.sendWakeUp ();
	}
	
    public void OnOyunBaslatReceived() {
        FB.LogAppEvent("startGame", 1);
        GameAnalytics.NewDesignEvent("startGame", 1);

        hemenOynaPopup.close();
        rakipBekleniyor.close();

		// The roll button appears only for the side whose turn is on record.
		toggleZarButton(isPlayersTurn());
        isGameStarted = true;
    }

	public void OnOyunZarReceived(JSONClass oyunInfo) {
        // Both dice values arrive as strings and go through int.Parse, so a non-numeric value
        // throws FormatException before the dice animate.
        Dice.roll(int.Parse(oyunInfo["zarlar"][0]), int.Parse(oyunInfo["zarlar"][1]));
		dice.rollDice ();

	}

    public void onOyunOlsunReceived() {
        oyunOlsunMu.open();
    }

    public void onOyunOlsunRedReceived() {
        FB.LogAppEvent("oyunOlsunRed", 1);
        GameAnalytics.NewDesignEvent("oyunOlsunRed", 1);
        oyunOlsunRedPop.open();
    }

	public void OnOyunSiraReceived(JSONClass oyunInfo) {
		// The coroutine is started by its string name, so playTurn must keep that name.
		StartCoroutine ("playTurn" , oyunInfo);
	}

    public void OnOyunReceived(JSONClass oyunInfo) {
        Board.instance.masayiKur(oyunInfo);
    }

    public void OnTekraroynaReceived(JSONClass oyunInfo) {
        rakipBekleniyor.close();
        hemenOynaPopup.open();
        Board.instance.masayiKur(oyunInfo);
    }

	/// <summary>
	/// Handles two message shapes. With pullar, the opponent's moves are replayed one by one,
	/// waiting for movement to stop plus 0.6 s, then the turn is passed to the player. Without
	/// pullar, renk decides whose turn it is: "b" marks white, so with isPlayerWhite true it
	/// becomes the player's turn.
	/// </summary>
	public IEnumerator playTurn(JSONClass oyunInfo){
		if (oyunInfo ["pullar"] != null) {
			JSONArray pullar = (JSONArray)oyunInfo ["pullar"];
			for (int i = 0; i < pullar.Count; i++) {
                // Each entry is parsed again from its string form so id and pos can be read from a
                // JSONClass.
                JSONClass pul = JSONNode.Parse(pullar[i].ToString()).AsObject;
                    int tempId = pul["id"].AsInt;
                    int pos = pul["pos"].AsInt;

                    // The moved pieces are in the opponent's colour, hence !isPlayerWhite.
                    Board.instance.moveOpponentsPul (tempId, pos , !isPlayerWhite);
				while (Board.instance.isAPulMoving ()) {
					yield return false;
				}
				// The loop yields every frame until 0.6 s of game time has passed, pacing the
				// moves.
				double dur = Time.time + 0.6f;
				while (dur > Time.time) {
					yield return false;
				}

			}
            // Passes the turn to the player's colour with no preset dice, mirroring Pul.birak,
            // which passes it to the opponent after sending moves.
            Board.instance.endTurn(isPlayerWhite, new List<int>());
			toggleZarButton (true);

		} else {
			Board.instance.gameRecord.Peek ().isWhite = String.Compare (oyunInfo ["renk"], "b", StringComparison.Ordinal) == 0;
			toggleZarButton(isPlayersTurn());
		}
	}

	public void onRakipAyrildiReceived() {
        // Acts only if it is the player's turn: the player becomes white and, before the game
        // starts, returns to the waiting popup.
        if (isPlayersTurn()) {
            isPlayerWhite = true;
            if (!isGameStarted) {
                rakipBekleniyor.open();
                hemenOynaPopup.close();
            }
        }
	}

    public void onIkiyeKatlaReceived() {
        ikiyeKatlaGeldi.open();
        katlaSirasi = true;
    }

	public void onOyunBittiReceived(JSONClass oyunInfo) {
        FB.LogAppEvent("endGame", 1);
        GameAnalytics.NewDesignEvent("endGame", 1);

        oyunBitti.open(oyunInfo);
	}

	public void onPuanReceived(JSONClass oyunInfo) {
		GameSettings.myUser.Money = oyunInfo["puan"];
	}

    public void onIkiyeKatlaKabulReceived() {
        FB.LogAppEvent("ikiyeKatlaKabul", 1);
        GameAnalytics.NewDesignEvent("ikiyeKatlaKabul" , 1);
        // The stake doubles here when the opponent accepts the player's request, and in
        // ikiyeKatlaKabul when the player accepts theirs; 100 becomes 200.
        GameSettings.currentPuan *= 2;
        updateScore();
        ikiyeKatlaKabulEdildi.open();
    }

    public void onDuyuruReceived(JSONClass oyunInfo) {
        duyuru.open(oyunInfo);
    }

    public void updateScore() {
        // The top bar shows the stake with an " ML" suffix; the score field shows the bare number.
        topScore.text = GameSettings.currentPuan.numberFormat() + " ML";
        score.text = GameSettings.currentPuan.numberFormat();
    }

    public void onGirisistekReceived(JSONClass oyunInfo) {
        girisIstekPop.open();
        // puan goes through Int64.Parse, so a non-numeric value throws; the popup is opened before
        // Initialize fills it.
        girisIstekPop.Initialize(((string)oyunInfo["uyebilgi"]["username"]).GetFirstName(), Int64.Parse(oyunInfo["uyebilgi"]["puan"]), oyunInfo["uyebilgi"]["id"]);
    }


    // Disconnect inputs
    public void OnDisconnect(SocketConnection con){
		// Only a flag; the popup is opened from Update.
		isDisconnected = true;
	}
	private void OnApplicationPause() {
		
	}

	/// <summary>
	/// Leaves the table and sends the disconnect, the same steps as masadanAyril, and then also
	/// closes the game connection.
	/// </summary>
	public void OnApplicationQuit() {
		SocketController.getInstance().masadanAyril ();
		SocketController.getInstance().sendDisconnect ();
		SocketController.getInstance().DisconnectFromGame ();
	}

    public void masadanKalk() {
        // Before the game starts the player leaves at once; during a game cikisPopup asks for
        // confirmation first.
        if(!isGameStarted) {
            masadanAyril();
        } else {
            cikisPopup.open();
        }
    }
    public void masadanAyril() {
        SocketController.getInstance().masadanAyril();
        SocketController.getInstance().sendDisconnect();
        Fader.fade(6, Color.black , true, 1);
    }

	public void baglantiyiKopar() {
		Fader.fade (6, Color.black, true, 1);
	}

    public void oyunBasla() {
        SocketController.instance.sendHemenBasla();
    }

    public void oyunOlsun() {
        FB.LogAppEvent("oyunOlsunIstek", 1);
        GameAnalytics.NewDesignEvent("oyunOlsunIstek", 1);
        SocketController.instance.sendOyunOlsun();
    }

    public void marsOlsun() {
        FB.LogAppEvent("marsOlsun", 1);
        GameAnalytics.NewDesignEvent("marsOlsun", 1);
        SocketController.instance.sendMarsOlsun();
    }

    public void sendIkiyeKatla() {
        FB.LogAppEvent("ikiyeKatlaIstek", 1);
        GameAnalytics.NewDesignEvent("ikiyeKatlaIstek", 1);
        SocketController.instance.sendIkiyeKatla();
    }

    public void ikiyeKatlaKabul() {
        // The stake is doubled locally before the acceptance is sent.
        GameSettings.currentPuan *= 2;
        updateScore();
        SocketController.instance.ikiyeKatlaKabul();
    }

    public void ikiyeKatlaRed() {
        SocketController.instance.ikiyeKatlaRed();
    }

    public void oyunOlsunRed() {
        SocketController.instance.sendOyunOlsunRed();
    }
    
    public void oyunOlsunKabul() {
        SocketController.instance.sendOyunOlsunKabul();
    }

    public void tekrarOyna() {
        // The reset lets masadanKalk leave without confirmation while a rematch is pending.
        isGameStarted = false;
        rakipBekleniyor.open();
        SocketController.instance.sendTekrarOyna();
    }
}
