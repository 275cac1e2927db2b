/*
 * Singleton game client that owns one SocketConnection, sends newline-terminated JSON commands and
 * republishes server messages through ObserverCenter. connectToGame records the Game2, creates a
 * connection with "\n" as delimiter, wires its three callbacks to this object and starts
 * connecting. Each received line is parsed as JSON, and handleMessage maps its "tip" field to an
 * ObserverCenter key. It posts either the parsed object or a fixed placeholder string. onData and
 * onDisconnect ignore any connection other than the current gameConnection. Posting only queues a
 * Notification, so listeners run later in LateUpdate on Unity's main thread and not on the socket
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SimpleJSON;
using UnityEngine;

public class SocketController {

    public static SocketController instance;
	public SocketConnection gameConnection;
	private Game2 connectedGame;
	private JSONClass messageData;
	private static Dictionary<string, int> bq;
	public SocketController()
	{
	}
	
	public static SocketController getInstance()
	{
		if(instance == null){
			instance = new SocketController();
		}
		return instance;
	}
	public Game2 getConnectedGame()
	{
		return connectedGame;
	}

	public void DisconnectFromGame()
	{
		// Closes the socket but leaves gameConnection and connectedGame assigned.
		if (gameConnection != null)
		{
			gameConnection.CloseConnection();
		}
	}
	public void connectToGame(Game2 game,bool isDNS)
	{
		// Replacing gameConnection makes the identity checks in onData and onDisconnect ignore
		// events from any earlier connection.
		connectedGame = game;
		gameConnection = SocketConnection.createConnection(game.ip, game.port, "\n",isDNS);
		gameConnection.onData 		= onData;
		gameConnection.onConnect 	= onConnect;
		gameConnection.onDisconnect = onDisconnect;
		gameConnection.Connect ();
	}

	public void onDisconnect(SocketConnection con)
	{
		if (gameConnection == con) 
		{
            Debug.Log ("Game disconnected");
			// The posted data is the literal string "null", not a null reference.
			ObserverCenter.getInstance().PostMessage("GAME_DISCONNECTED","null");
		}
	}
	public void onConnect(SocketConnection con)
	{
		// Posted for any connection, before the identity check below.
		ObserverCenter.getInstance().PostMessage("onConnect","23123123");
		if (gameConnection == con)
		{
            Debug.Log("Game connected");
		}
	}
	
	private void SendInitParameters()
	{
		String message = "2" ;
	}
	
	public void onData(SocketConnection con, string data)
	{
		if (con == gameConnection)
		{
            Debug.Log("Game << " + data);
            // Each line gets a new JSONClass, so a queued notification keeps its own object after
            // this field is overwritten by the next line.
            this.messageData = JSON.Parse(data).AsObject;

            // handleMessage reads the messageData field, not a parameter, so it must run right
            // after the assignment.
            handleMessage();
		}
	}

    public void handleMessage()
    {
        // The dispatch key is the "tip" field. Unknown values post nothing.
        switch ((string)messageData["tip"])
        {

            case "login":
				// This case and several others post a fixed placeholder string, so their listeners
				// get only the event and none of the message's fields.
				ObserverCenter.getInstance ().PostMessage ("onLogin","23123123");
                break;
            case "odauyelistesi":
                ObserverCenter.getInstance().PostMessage("onOdaUyeListesi", messageData);
                break;
            case "oyunhazir":
                ObserverCenter.getInstance().PostMessage("onOyunHazir", messageData);
                break;
            case "oyun":
                ObserverCenter.getInstance().PostMessage("onOyun", messageData);
                break;
            case "oyunbaslat":
                ObserverCenter.getInstance().PostMessage("onOyunBaslat","23123123");
                break;
            case "oyunsira":
                ObserverCenter.getInstance().PostMessage("onOyunSira", messageData);
                break;
            case "oyunzar":
                ObserverCenter.getInstance().PostMessage("onOyunZar", messageData);
                break;
            case "oyunbitti":
                ObserverCenter.getInstance().PostMessage("onOyunBitti", messageData);
                break;
            case "puan":
                ObserverCenter.getInstance().PostMessage("onPuan", messageData);
                break;
            // Recognised, but posts nothing.
            case "masarakipayrildi":
                break;
            case "rakipayrildi":
                ObserverCenter.getInstance().PostMessage("onRakipAyrildi", messageData);
                break;
            case "ikiyekatlat":
                ObserverCenter.getInstance().PostMessage("onIkiyeKatla", "123123");
                break;
            case "ikiyekatlakabul":
                ObserverCenter.getInstance().PostMessage("onIkiyeKatlaKabul", "123123");
                break;
            case "ikiyekatlared":
                ObserverCenter.getInstance().PostMessage("onIkiyeKatlaRed", "123123");
                break;
            case "oyunolsunt":
                ObserverCenter.getInstance().PostMessage("onOyunOlsun", "123123");
                break;
            case "oyunolsunred":
                ObserverCenter.getInstance().PostMessage("onOyunOlsunRed", "123123");
                break;
            case "duyuru":
                ObserverCenter.getInstance().PostMessage("onDuyuru", messageData);
                break;
            case "roomfull":
                ObserverCenter.getInstance().PostMessage("onRoomfull", "123123");
                break;
            case "odaoyunekle":
                ObserverCenter.getInstance().PostMessage("onOdaoyunekle", messageData);
                break;
            case "odaoyuniptal":
                ObserverCenter.getInstance().PostMessage("onOdaoyuniptal", messageData);
                break;
            case "odaoyunbasladi":
                ObserverCenter.getInstance().PostMessage("onOdaoyunbasladi", messageData);
                break;
            case "katilmaok":
                ObserverCenter.getInstance().PostMessage("onKatilmaok", "123456");
                break;
            case "girisistek":
                ObserverCenter.getInstance().PostMessage("onGirisistek", messageData);
                break;
            case "odaoyunmesaj":
                ObserverCenter.getInstance().PostMessage("onOdaoyunmesaj", messageData);
                break;
            case "odamesaj":
                ObserverCenter.getInstance().PostMessage("onOdamesaj", messageData);
                break;
            case "hatalipul":
                ObserverCenter.getInstance().PostMessage("onHatalipul", "123");
                break;
            case "baglantikapat":
                ObserverCenter.getInstance().PostMessage("onBaglantikapat", "123");
                break;
            case "tekraroynat":
                ObserverCenter.getInstance().PostMessage("onTekraroynat", "123");
                break;
            case "tekraroyna":
                ObserverCenter.getInstance().PostMessage("onTekraroyna", messageData);
                break;
            default:
                break;

        }
    }

	/// <summary>
	/// Builds an XML-style envelope; the message is inserted without escaping. Example:
	/// SendToGame(5, "x") gives
	/// "&lt;messages&gt;&lt;enc-sck-id&gt;2&lt;/enc-sck-id&gt;&lt;enc-sck-type&gt;5&lt;/enc-sck-type&gt;&lt;enc-sck-str&gt;x&lt;/enc-sck-str&gt;&lt;s&gt;1;1&lt;/s&gt;&lt;/messages&gt;".
	/// Any type other than "2" uses the msg-id, type and msg-str tags. No "\n" is appended.
	/// </summary>
	public void SendToGame(int command, String message,string type="2")
	{
		String data = "<messages>";
		if (type == "2") {
			data += String.Format("<enc-sck-id>{0}</enc-sck-id>","2");
			data += String.Format("<enc-sck-type>{0}</enc-sck-type>", command);
			data += String.Format("<enc-sck-str>{0}</enc-sck-str>", message);
			// In the type "2" format, command 42 is sent without the trailing <s>1;1</s> element.
			if(command!=42)
				data += "<s>1;1</s>";
		} else {
			data += String.Format("<msg-id>{0}</msg-id>","1");
			data += String.Format("<type>{0}</type>", command);
			data += String.Format("<msg-str>{0}</msg-str>", message);
			data += "<s>1;1</s>";
		}
		data += "</messages>";
		
		// Sends nothing unless a connection exists and is connected.
		if (gameConnection != null && gameConnection.IsConnected())
		{
			gameConnection.Send(data);
		}
	}

    public void SendToGameTest()
    {
		// This method and the senders below call gameConnection.Send with no null check, so
		// connectToGame must have run first. Each command ends with "\n", the same delimiter used
		// to split incoming messages. Fuid and hashSecret are inserted without escaping.
		gameConnection.Send("{\"tip\":\"login\", \"platform\": \""+"android"+"\", \"id\":\"" + GameSettings.myUser.Fuid + "\",\"uhash\":\"" + GameSettings.hashSecret + "\",\"access_token\":\"ACCESS_TOKEN_PLACEHOLDER\"}\n");
    }

    public void sendHemenOyna()
    {
        gameConnection.Send("{\"tip\":\"hemenoyna\"}\n");
    }

    public void sendMove(string moveString)
    {
        // moveString is placed raw inside the array brackets, so it must already be valid JSON
        // elements; for example "1,2" gives {"tip":"oyunpul","pullar":[1,2]}.
        string message = "{\"tip\":\"oyunpul\",\"pullar\":[" + moveString + "]}\n";
        gameConnection.Send(message);
    }

    public void sendZarAt()
    {
        gameConnection.Send("{\"tip\":\"oyunzarat\"}\n");
    }

    public void masadanAyril()
    {
        gameConnection.Send("{\"tip\":\"masaayril\"}\n");
    }

    public void oyunBaslat()
    {
    }

    public void ikiyeKatlaKabul()
    {
        // Accept and reject share the tip "ikiyekatlac" and differ only in c: "k" here, "r" in
        // ikiyeKatlaRed.
        gameConnection.Send("{\"tip\":\"ikiyekatlac\",\"c\":\"k\"}\n");
    }

    public void ikiyeKatlaRed()
    {
        gameConnection.Send("{\"tip\":\"ikiyekatlac\",\"c\":\"r\"}\n");
    }

    public void sendIkiyeKatla()
    {
        gameConnection.Send("{\"tip\":\"ikiyekatla\"}\n");
    }

    public void sendHemenBasla()
    {
        gameConnection.Send("{\"tip\":\"oyunbasla\"}\n");
    }

    public void sendOyunOlsun()
    {
        gameConnection.Send("{\"tip\":\"oyunolsun\"}\n");
    }

    public void sendMarsOlsun()
    {
        // Sends exactly what sendOyunAyril sends.
        sendOyunAyril();
    }

    public void sendOyunAyril()
    {
        gameConnection.Send("{\"tip\":\"oyunayril\"}\n");
    }

    public void sendOyunOlsunRed()
    {
        // Uses c "h" for this answer and "k" in sendOyunOlsunKabul, under the same tip.
        gameConnection.Send("{\"tip\":\"oyunolsunc\",\"c\":\"h\"}\n");
    }

    public void sendOyunOlsunKabul()
    {
        gameConnection.Send("{\"tip\":\"oyunolsunc\",\"c\":\"k\"}\n");
    }

    public void sendOyunKatil(string id)
    {
        // The id is inserted without quotes, so it must be a JSON number or literal; for example
        // "17" gives "id":17.
        gameConnection.Send("{\"tip\":\"oyunkatil\",\"id\":"+id+"}\n");
    }

    public void sendOyunKur(long puan,int sure,int katla,int hemen)
    {
        // Every value is sent as a quoted string and sayi is always "1". For example,
        // sendOyunKur(500, 30, 1, 0) gives
        // "puan":"500","sure":"30","sayi":"1","katlamali":"1","hemenoyna":"0".
        gameConnection.Send("{\"tip\":\"oyunkur\",\"puan\":\"" + puan + "\",\"sure\":\"" + sure + "\",\"sayi\":\"1\",\"katlamali\":\"" + katla + "\",\"hemenoyna\":\"" + hemen + "\"}\n");
    }

    public void sendOyunGirisKabul(string id)
    {
        // uyeid is inserted unquoted, just as in sendOyunKatil.
        gameConnection.Send("{\"tip\":\"istekkabul\",\"uyeid\":" + id + "}\n");
    }

    public void sendOdaOyunMesaj(string message)
    {
        // Chat text goes through EscapeJsonString, so quotes and newlines typed by the user cannot
        // end the JSON string or the line early.
        gameConnection.Send("{\"tip\":\"odaoyunmesaj\",\"mesaj\":\"" + EscapeJsonString(message) + "\"}\n");
    }

    public void sendOdaMesaj(string message)
    {
        gameConnection.Send("{\"tip\":\"odamesaj\",\"mesaj\":\"" + EscapeJsonString(message) + "\"}\n");
    }

    private static string EscapeJsonString(string s)
    {
        if (s == null)
            return string.Empty;
        StringBuilder sb = new StringBuilder(s.Length);
        foreach (char c in s)
        {
            switch (c)
            {
                case '\\': sb.Append("\\\\"); break;
                case '"': sb.Append("\\\""); break;
                case '\n': sb.Append("\\n"); break;
                case '\r': sb.Append("\\r"); break;
                case '\t': sb.Append("\\t"); break;
                default:
                    if (c < ' ')
                        sb.AppendFormat("\\u{0:x4}", (int)c);
                    else
                        sb.Append(c);
                    break;
            }
        }
        return sb.ToString();
    }

    public void sendWakeUp()
    {
        gameConnection.Send("{\"tip\":\"wakeup\"}\n");
    }

    public void sendDisconnect()
    {
		// Checks gameConnection for null before sending, as sendTekrarOyna below also does.
		if(gameConnection!=null)
			gameConnection.Send("{\"tip\":\"baglantikapat\"}\n");
    }

    public void sendTekrarOyna()
    {
		if(gameConnection!=null)
			gameConnection.Send("{\"tip\":\"tekraroyna\"}\n");
    }
}
