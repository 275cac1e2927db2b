/*
 * Static session state: sound and vibration switches, the chosen room and stake range, login
 * identity, and the parsed profiles of the player and the opponent. parseLoginData turns a server
 * profile object into a User and stores it as mine or as the opponent's. Md5 gives a lowercase hex
 * digest of a string's UTF-8 bytes.
 */
using System.Security.Cryptography;
using System.Text;
using SimpleJSON;

public static class GameSettings
{
    public static bool soundOn = true;

    public static bool vibrationOn = true;

    public static int min;

    public static int max;

    public static string roomName;

    public static string facebookID = "-1";

    public static string facebookToken;

    public const string apiKey = "API_KEY_PLACEHOLDER";

    public static string deviceId;

    public static string hashSecret;

    public static User myUser;

    public static User opponentUser;

    public static long currentPuan;

    public static bool directHemenOyna;

    public static bool hediye;

    public static long hediyePuan;

    public static void parseLoginData(JSONClass data, bool isMe)
    {
        if (data == null)
        {
            return;
        }
        User user = new User();
        user.Fuid = GameSettings.getString(data["id"], string.Empty);
        user.Name = GameSettings.getString(data["username"], string.Empty);
        user.Money = GameSettings.getString(data["puan"], "0");
        user.Level = GameSettings.getString(data["seviye"], "1");
        user.Experience = GameSettings.getString(data["tecrube"], "0");
        // Counters missing from the data become 0 through AsInt; string fields use the defaults
        // given here.
        user.TotalGames = data["oynadi"].AsInt;
        user.WonGameCount = data["kazandi"].AsInt;
        user.LostGameCount = data["kaybetti"].AsInt;
        user.GamesLeft = data["terketti"].AsInt;
        user.TopScore = GameSettings.getString(data["enyuksek"], "0");
        // The ratio is a fraction, not a percent: 3 wins in 4 games gives 0.75. With no games, the
        // division is skipped and the value stays at User's default.
        if (user.TotalGames > 0)
        {
            user.WinPercentage = (float)user.WonGameCount / user.TotalGames;
        }
        if (isMe)
        {
            GameSettings.myUser = user;
        }
        else
        {
            GameSettings.opponentUser = user;
        }
    }

    private static string getString(JSONNode node, string defaultValue)
    {
        // A missing key gives a node that compares equal to null, so the default is used;
        // otherwise the node converts implicitly to its text.
        if (node == null)
        {
            return defaultValue;
        }
        return node;
    }

    public static string Md5(string strToEncrypt)
    {
        byte[] hashBytes = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(strToEncrypt));
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < hashBytes.Length; i++)
        {
            // x2 pads each byte to two lowercase hex digits, so MD5's 16 bytes give 32 characters.
            sb.Append(hashBytes[i].ToString("x2"));
        }
        return sb.ToString();
    }
}
