// Stand-in for the game's HTTP API (login, rooms, top list, daily bonus, push award, log, receipts,
// pictures, rate reward) on http://127.0.0.1:PORT/, plus the state it shares with the TCP game server
// stand-in (GameServer.cs). Everything is kept in memory and computed from what the clients sent.
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers;

/// <summary>
/// Routes each request by the last segment of its path: picture paths get one PNG built at startup,
/// and every other answer is made under one lock over the in-memory users, guest devices and bonus
/// timers. Each login issues a fresh random uhash and adds 500 points on the first login of a UTC
/// day. Points are floored at zero, and the highest score follows them up.
/// </summary>
internal sealed class User
{
    public string Id, Name, Hash, LoginDay;
    public long Puan = 1000, Enyuksek = 1000;
    public int Seviye = 1, Tecrube, Oynadi, Kazandi, Kaybetti, Terketti;
    public DateTime NextAward = DateTime.MinValue;

    public JObject Json() => new JObject
    {
        ["id"] = Id, ["username"] = Name, ["puan"] = Puan.ToString(), ["seviye"] = Seviye.ToString(),
        ["tecrube"] = Tecrube.ToString(), ["oynadi"] = Oynadi.ToString(), ["kazandi"] = Kazandi.ToString(),
        ["kaybetti"] = Kaybetti.ToString(), ["terketti"] = Terketti.ToString(), ["enyuksek"] = Enyuksek.ToString(),
    };

    public void Add(long amount)
    {
        Puan = Math.Max(0, Puan + amount);
        Enyuksek = Math.Max(Enyuksek, Puan);
    }

    public void Played(bool won, bool left)
    {
        Oynadi++;
        if (won) Kazandi++; else Kaybetti++;
        if (left) Terketti++;
        if (++Tecrube >= 42) { Seviye++; Tecrube = 0; }
    }
}

public sealed partial class ServerHost
{
    static readonly object LogLock = new();
    static readonly (int Id, int Value, bool Free)[] Bonuses = { (1, 100, true), (2, 250, false), (3, 500, false) };
    static readonly byte[] Png = BlankPng();

    readonly object gate = new();
    readonly Random rnd;
    readonly string duyuru, roomHost;
    /// <summary>The menu's multi-purpose popup that a login turns on (type rate, link, storeLink or store); null: none.</summary>
    public string PopupType = "rate", PopupData;
    readonly int capacity, bonusWait;
    readonly Dictionary<string, User> users = new();
    readonly Dictionary<string, string> devices = new();          // device_id -> guest user id
    readonly Dictionary<string, DateTime[]> bonusReady = new();   // fuid -> when each bonus is ready
    long guestCount;
    HttpListener http;
    volatile bool stopped;

    ServerHost(int? seed, string duyuru, string roomHost, int capacity, int bonusWait)
    {
        rnd = seed.HasValue ? new Random(seed.Value) : new Random();
        this.duyuru = string.IsNullOrEmpty(duyuru) ? null : duyuru;
        this.roomHost = roomHost ?? "127.0.0.1";
        this.capacity = capacity;
        this.bonusWait = bonusWait;
    }

    public static ServerHost Start(int httpPort, int firstRoomPort, int? seed = null, string duyuru = null,
        string roomHost = "127.0.0.1", int roomCapacity = 145, int bonusWaitSeconds = 60)
    {
        var h = new ServerHost(seed, duyuru, roomHost, roomCapacity, bonusWaitSeconds);
        try
        {
            h.http = new HttpListener();
            h.http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
            h.http.Start();
            new Thread(h.HttpLoop) { IsBackground = true, Name = "http" }.Start();
            h.StartRooms(firstRoomPort);
        }
        catch
        {
            h.Stop();
            throw;
        }
        Log($"HTTP http://127.0.0.1:{httpPort}/, rooms on 127.0.0.1:{firstRoomPort}-{firstRoomPort + 3}" +
            (seed.HasValue ? $", seed {seed}" : "") + (h.duyuru != null ? ", duyuru set" : ""));
        return h;
    }

    public void Stop()
    {
        if (stopped) return;
        stopped = true;
        try { http?.Close(); } catch { }
        StopRooms();
        Log("stopped");
    }

    internal static void Log(string line)
    {
        lock (LogLock) Console.WriteLine(line);
    }

    void HttpLoop()
    {
        while (!stopped && http.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = http.GetContext(); }
            catch { continue; }
            ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
        }
    }

    void Serve(HttpListenerContext ctx)
    {
        try
        {
            var req = ctx.Request;
            string path = req.Url.AbsolutePath, last = path[(path.LastIndexOf('/') + 1)..];
            var form = ParseForm(req.Url.Query.TrimStart('?'));
            string body = "";
            if (req.HasEntityBody)
            {
                using var reader = new StreamReader(req.InputStream, Encoding.UTF8);
                body = reader.ReadToEnd();
                foreach (var kv in ParseForm(body)) form[kv.Key] = kv.Value;
            }
            int status = 200;
            string type = "application/json; charset=utf-8", text;
            byte[] data;
            string lower = path.ToLowerInvariant();
            if (lower.EndsWith(".png") || lower.EndsWith(".jpg") || lower.Contains("picture"))
            {
                data = Png;
                type = "image/png";
                text = $"(blank png, {Png.Length} bytes)";
            }
            else
            {
                lock (gate)
                {
                    switch (last)
                    {
                        case "mobile_api_android_v1.php":
                        case "mobile_api_android_v2.php":
                            text = Get(form, "action") switch
                            {
                                "login" => Login(form),
                                "rooms" => RoomsJson(),
                                "toplist" => TopList(),
                                _ => Error("bilinmeyen action"),
                            };
                            break;
                        case "check_dailybonus_api.php": text = DailyBonus(form); break;
                        case "local_push_award.php": text = PushAward(form); break;
                        case "log.php":
                            Log("board log: " + Get(form, "boardstate"));
                            text = "ok";
                            type = "text/plain; charset=utf-8";
                            break;
                        case "verifyReceiptAndro.php": text = "{\"success\":false,\"paid\":false}"; break;
                        case "" when path == "/":
                            text = new JObject { ["success"] = true, ["amount"] = 1000, ["message"] = "Değerlendirdiğin için teşekkürler!" }.ToString(Formatting.None);
                            break;
                        default:
                            status = 404;
                            text = Error("bilinmeyen adres");
                            break;
                    }
                }
                data = Encoding.UTF8.GetBytes(text);
            }
            Log($"HTTP {req.HttpMethod} {path}{req.Url.Query}{(body.Length > 0 ? " [" + body + "]" : "")} -> {status} {text}");
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data);
            ctx.Response.Close();
        }
        catch (Exception e)
        {
            Log("HTTP error: " + e.Message);
            try { ctx.Response.Abort(); } catch { }
        }
    }

    // ---- HTTP answers (called under the lock) ----

    string Login(Dictionary<string, string> f)
    {
        string id = Get(f, "id"), device = Get(f, "device_id"), token = Get(f, "access_token");
        User u;
        if (id == "-1")
        {
            if (device == "") return Error("device_id eksik");
            if (!devices.TryGetValue(device, out var known) || !users.TryGetValue(known, out u))
            {
                u = NewGuest(null);
                devices[device] = u.Id;
            }
        }
        else if (id == "" || !id.All(char.IsAsciiDigit)) return Error("gecersiz id");
        else if (users.TryGetValue(id, out u))
        {
            if (!IsGuest(id) && (token == "" || token == "0")) return Error("access_token eksik");
        }
        else if (IsGuest(id)) u = NewGuest(id);           // a guest the server forgot (restart): keep its id
        else if (token == "" || token == "0") return Error("access_token eksik");
        else users[id] = u = new User { Id = id, Name = "Facebook " + id };

        if (IsGuest(u.Id) && device != "") devices[device] = u.Id;
        string today = DateTime.UtcNow.ToString("yyyy-MM-dd");
        bool gift = u.LoginDay != today;
        u.LoginDay = today;
        u.Hash = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        var reply = new JObject { ["uyebilgi"] = u.Json(), ["uhash"] = u.Hash, ["hediye"] = gift ? "500" : "0" };
        if (PopupType != null) reply["popup"] = PopupData == null ? new JObject { ["type"] = PopupType } : new JObject { ["type"] = PopupType, ["data"] = PopupData };
        if (gift) u.Add(500);   // the reply shows the points before the gift; the client adds it itself
        return reply.ToString(Formatting.None);
    }

    static bool IsGuest(string id) => id.StartsWith("99900000");

    User NewGuest(string id)
    {
        long n;
        if (id != null && long.TryParse(id[8..], out n)) guestCount = Math.Max(guestCount, n);
        else
        {
            do { n = ++guestCount; id = "99900000" + n.ToString("D4"); } while (users.ContainsKey(id));
        }
        var u = new User { Id = id, Name = "Misafir" + n };
        users[id] = u;
        return u;
    }

    string RoomsJson() => new JObject
    {
        ["rooms"] = new JArray(rooms.Select(r => new JObject
        {
            ["id"] = r.No.ToString(), ["isim"] = r.Name, ["host"] = roomHost, ["port"] = r.Port.ToString(),
            ["online"] = r.Clients.Count.ToString(), ["min"] = r.Min.ToString(), ["max"] = r.Max.ToString(),
        })),
    }.ToString(Formatting.None);

    string TopList() => new JObject
    {
        ["toplist"] = new JArray(users.Values.OrderByDescending(u => u.Puan).ThenBy(u => u.Id, StringComparer.Ordinal).Take(50)
            .Select(u => new JObject { ["username"] = u.Name, ["puan"] = u.Puan.ToString() })),
    }.ToString(Formatting.None);

    string DailyBonus(Dictionary<string, string> f)
    {
        string fuid = Get(f, "fuid"), type = Get(f, "type");
        if (fuid == "") return Error("fuid eksik");
        if (!bonusReady.TryGetValue(fuid, out var ready)) bonusReady[fuid] = ready = new DateTime[Bonuses.Length];
        var now = DateTime.UtcNow;
        if (type == "checktime")
        {
            return new JObject
            {
                ["bonusTimerList"] = new JArray(Bonuses.Select((b, i) => new JObject
                {
                    ["id"] = b.Id, ["value"] = b.Value, ["free"] = b.Free,
                    ["time"] = (long)Math.Ceiling(Math.Max(0, (ready[i] - now).TotalSeconds)),
                })),
            }.ToString(Formatting.None);
        }
        if (type != "claim") return Error("bilinmeyen type");
        int.TryParse(Get(f, "bonusId"), out int id);
        int k = Array.FindIndex(Bonuses, b => b.Id == id);
        if (k < 0) return new JObject { ["id"] = id, ["value"] = "0", ["status"] = 0 }.ToString(Formatting.None);
        User u = null;
        bool ok = ready[k] <= now && users.TryGetValue(fuid, out u);
        if (ok)
        {
            u.Add(Bonuses[k].Value);
            ready[k] = now.AddSeconds(bonusWait);
        }
        return new JObject { ["id"] = id, ["value"] = Bonuses[k].Value.ToString(), ["status"] = ok ? 1 : 0 }.ToString(Formatting.None);
    }

    string PushAward(Dictionary<string, string> f)
    {
        string fuid = Get(f, "fuid");
        string expected = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(fuid + "SALT_PLACEHOLDER"))).ToLowerInvariant();
        var now = DateTime.UtcNow;
        User u = null;
        bool ok = fuid != "" && string.Equals(Get(f, "h"), expected, StringComparison.OrdinalIgnoreCase)
            && users.TryGetValue(fuid, out u) && now >= u.NextAward;
        if (ok)
        {
            u.Add(10000);
            u.NextAward = now.AddMinutes(10);
        }
        return new JObject { ["success"] = ok }.ToString(Formatting.None);
    }

    static string Error(string message) => new JObject { ["hata"] = message }.ToString(Formatting.None);

    static string Get(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) ? v : "";

    static Dictionary<string, string> ParseForm(string s)
    {
        var d = new Dictionary<string, string>();
        foreach (var part in s.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int i = part.IndexOf('=');
            d[Decode(i < 0 ? part : part[..i])] = i < 0 ? "" : Decode(part[(i + 1)..]);
        }
        return d;
    }

    static string Decode(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));

    // A 1x1 white PNG, built here: signature, IHDR, IDAT (zlib of one filtered RGB row), IEND.
    static byte[] BlankPng()
    {
        var ms = new MemoryStream();
        ms.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        void Chunk(string type, byte[] data)
        {
            var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            ms.Write(BigEndian((uint)data.Length));
            ms.Write(typed);
            ms.Write(BigEndian(Crc32(typed)));
        }
        Chunk("IHDR", new byte[] { 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0 });
        var z = new MemoryStream();
        using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(new byte[] { 0, 255, 255, 255 });
        Chunk("IDAT", z.ToArray());
        Chunk("IEND", Array.Empty<byte>());
        return ms.ToArray();
    }

    static byte[] BigEndian(uint v) => new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v };

    static uint Crc32(byte[] bytes)
    {
        uint c = 0xFFFFFFFF;
        foreach (byte b in bytes)
        {
            c ^= b;
            for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
        }
        return ~c;
    }
}
