// Stand-in for the game's TCP game server: one listener per room on 127.0.0.1, one JSON object per
// line ('\n') in both directions, every message with a "tip". It keeps the rooms, tables and a board
// copy per table in memory (indices as the client's Board: 1..24 points, 90/91 white/black bar,
// 93/92 white/black borne off) and shares the users of the HTTP API stand-in.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers;

/// <summary>
/// Each room gets a loopback listener with its own accept thread, and each accepted connection gets
/// a read thread that parses every non-empty line as a JSON object and passes it to Handle while
/// holding the gate lock, so room, table and user state changes one message at a time. Before a
/// login with a matching id and uhash succeeds, anything other than login and baglantikapat is only
/// logged; after login, the tip picks among table creation, seating, dice, moves, doubling, draw
/// offers, leaving, replays and chat. A game runs from CreateTable or Seat, through oyunbasla from
/// both players, then turns of oyunzarat and oyunpul until EndGame moves the stake between the two
/// users and sends each their new points. A move list is checked against copies of both boards, and
/// the copies are kept only if the whole list passes. Leave, which Close also calls, ends a running
/// game as a loss for the player who leaves and gives the table to the one who stays.
/// </summary>
internal sealed class Room
{
    public int No, Port;
    public long Min, Max;
    public string Name;
    public TcpListener Listener;
    public readonly List<Client> Clients = new();   // logged in
    public readonly List<Table> Tables = new();
}

internal sealed class Client
{
    public int No;
    public TcpClient Tcp;
    public Room Room;
    public User User;
    public Table Table;
    public bool Closed;
    public string Tag => $"[{Room.Port} #{No}{(User != null ? " " + User.Id : "")}]";
}

internal sealed class Table
{
    public int Id;
    public Room Room;
    public Client Owner, Joiner, DoubleFrom, DrawFrom;   // the owner plays white "b", the joiner black "s"
    public long BaseStake, Stake;
    public string Sure, Sayi, Sira;
    public bool Katlamali, Hemen, Running, Ended;
    public int[] B, S, Zar;
    public readonly HashSet<Client> Start = new(), Again = new();   // asked for oyunbasla / tekraroyna

    public string Color(Client c) => c == Owner ? "b" : "s";
    public Client Other(Client c) => c == Owner ? Joiner : Owner;
    public Client Player(string renk) => renk == "b" ? Owner : Joiner;

    public void Reset()   // a fresh game at Board.masayiKur's start position, not yet started
    {
        B = new[] { 1, 1, 12, 12, 12, 12, 12, 17, 17, 17, 19, 19, 19, 19, 19 };
        S = new[] { 6, 6, 6, 6, 6, 8, 8, 8, 13, 13, 13, 13, 13, 24, 24 };
        Sira = "b";
        Zar = null;
        Running = Ended = false;
        Start.Clear();
        Again.Clear();
        DoubleFrom = DrawFrom = null;
        Stake = BaseStake;
    }
}

public sealed partial class ServerHost
{
    static readonly (string Name, long Min, long Max)[] RoomSpecs =
    {
        ("Acemi Salonu", 10, 2000), ("Amatör Salonu", 2000, 10000), ("Usta Salonu", 10000, 100000), ("Şampiyonlar Salonu", 100000, 5000000),
    };

    readonly List<Room> rooms = new();
    readonly List<Client> connections = new();
    int clientCount, tableCount;

    void StartRooms(int firstPort)
    {
        for (int i = 0; i < RoomSpecs.Length; i++)
        {
            var r = new Room { No = i + 1, Port = firstPort + i, Name = RoomSpecs[i].Name, Min = RoomSpecs[i].Min, Max = RoomSpecs[i].Max };
            r.Listener = new TcpListener(IPAddress.Loopback, r.Port);
            r.Listener.Start();
            rooms.Add(r);
            new Thread(() => AcceptLoop(r)) { IsBackground = true, Name = "room " + r.Port }.Start();
        }
    }

    void StopRooms()
    {
        foreach (var r in rooms) try { r.Listener.Stop(); } catch { }
        lock (gate) foreach (var c in connections.ToList()) try { c.Tcp.Close(); } catch { }
    }

    void AcceptLoop(Room r)
    {
        while (!stopped)
        {
            TcpClient tcp;
            try { tcp = r.Listener.AcceptTcpClient(); }
            catch { return; }
            tcp.NoDelay = true;
            tcp.SendTimeout = 5000;
            var c = new Client { No = Interlocked.Increment(ref clientCount), Tcp = tcp, Room = r };
            lock (gate) connections.Add(c);
            Log($"{c.Tag} connected");
            new Thread(() => ReadLoop(c)) { IsBackground = true, Name = "client " + c.No }.Start();
        }
    }

    void ReadLoop(Client c)
    {
        try
        {
            using var reader = new StreamReader(c.Tcp.GetStream(), new UTF8Encoding(false));
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0) continue;
                lock (gate)
                {
                    if (c.Closed) break;
                    Log($"{c.Tag} << {line}");
                    JObject m;
                    try { m = JObject.Parse(line); }
                    catch { Log($"{c.Tag} not a JSON object, ignored"); continue; }
                    Handle(c, m);
                }
            }
        }
        catch (Exception e) when (e is IOException or ObjectDisposedException or InvalidOperationException) { }
        finally
        {
            lock (gate) Close(c);
        }
    }

    void Close(Client c)
    {
        if (c.Closed) return;
        c.Closed = true;
        Leave(c, 1);
        c.Room.Clients.Remove(c);
        connections.Remove(c);
        try { c.Tcp.Close(); } catch { }
        Log($"{c.Tag} closed");
    }

    void Send(Client c, JObject msg)
    {
        if (c == null || c.Closed) return;
        string s = msg.ToString(Formatting.None);
        Log($"{c.Tag} >> {s}");
        try { c.Tcp.GetStream().Write(Encoding.UTF8.GetBytes(s + "\n")); }
        catch { try { c.Tcp.Close(); } catch { } }   // the read loop then closes it properly
    }

    void ToRoom(Room r, JObject msg) { foreach (var c in r.Clients.ToList()) Send(c, msg); }
    void ToTable(Table t, JObject msg) { Send(t.Owner, msg); Send(t.Joiner, msg); }

    static JObject Tip(string tip) => new JObject { ["tip"] = tip };
    static string Str(JToken t) => t == null || t.Type == JTokenType.Null ? "" : t.ToString();
    static JObject Brief(User u) => new JObject { ["id"] = u.Id, ["username"] = u.Name };

    JObject TableJson(Table t, string tip = null)
    {
        var o = new JObject();
        if (tip != null) o["tip"] = tip;
        o["id"] = t.Id.ToString();
        o["uyebilgi"] = Brief(t.Owner.User);
        o["puan"] = t.Stake.ToString();
        o["sayi"] = t.Sayi;
        o["sure"] = t.Sure;
        o["katlamali"] = t.Katlamali ? "1" : "0";
        o["hemen"] = t.Hemen ? "true" : "false";
        return o;
    }

    JObject GameJson(Table t, Client to, string tip, bool withDice)
    {
        var players = new JArray(t.Owner.User.Json());
        if (t.Joiner != null) players.Add(t.Joiner.User.Json());
        var o = new JObject
        {
            ["tip"] = tip, ["id"] = t.Id.ToString(), ["durum"] = t.Joiner == null ? "rakipbekleniyor" : "oynaniyor",
            ["renk"] = t.Color(to), ["sira"] = t.Sira, ["pul_b"] = JArray.FromObject(t.B), ["pul_s"] = JArray.FromObject(t.S),
            ["puan"] = t.Stake.ToString(), ["sure"] = t.Sure, ["katlamali"] = t.Katlamali ? "1" : "0",
            ["hemenoyna"] = t.Hemen ? "true" : "false", ["oyuncular"] = players,
        };
        if (withDice && t.Zar != null) o["zarlar"] = JArray.FromObject(t.Zar);
        return o;
    }

    void Handle(Client c, JObject m)
    {
        string tip = Str(m["tip"]);
        if (tip == "baglantikapat")
        {
            Send(c, Tip("baglantikapat"));
            Close(c);
            return;
        }
        if (c.User == null)
        {
            if (tip == "login") Login(c, m);
            else Log($"{c.Tag} not logged in, ignored");
            return;
        }
        var t = c.Table;
        switch (tip)
        {
            case "login":
                Log($"{c.Tag} already logged in, ignored");
                break;
            case "oyunkur":
                if (!FreeUp(c)) break;
                CreateTable(c, long.TryParse(Str(m["puan"]), out var stake) && stake > 0 ? stake : c.Room.Min,
                    int.TryParse(Str(m["sure"]), out var sure) ? sure.ToString() : "30",
                    Str(m["sayi"]) is var sayi && sayi != "" ? sayi : "1",
                    Str(m["katlamali"]) == "1", Str(m["hemenoyna"]) is "1" or "true");
                break;
            case "hemenoyna":
                if (!FreeUp(c)) break;
                var open = c.Room.Tables.FirstOrDefault(x => x.Joiner == null && x.Owner != c && x.Hemen && x.Stake <= c.User.Puan);
                if (open != null) Seat(open, c);
                else CreateTable(c, c.Room.Min, "30", "1", true, true);
                break;
            case "oyunkatil":
            {
                string id = Str(m["id"]);
                var target = c.Room.Tables.FirstOrDefault(x => x.Id.ToString() == id);
                if (target == null || target.Joiner != null)
                    Send(c, new JObject { ["tip"] = "odaoyuniptal", ["id"] = id });   // stale entry in its list
                else if (target.Owner == c) Log($"{c.Tag} own table, ignored");
                else if (target.Hemen) { if (FreeUp(c)) Seat(target, c); }
                else
                {
                    var info = Brief(c.User);
                    info["puan"] = c.User.Puan.ToString();
                    Send(target.Owner, new JObject { ["tip"] = "girisistek", ["uyebilgi"] = info });
                    Send(c, Tip("katilmaok"));
                }
                break;
            }
            case "istekkabul":
            {
                string uid = Str(m["uyeid"]);
                var asker = c.Room.Clients.FirstOrDefault(x => x != c && x.User.Id == uid);
                if (t == null || t.Owner != c || t.Joiner != null || asker == null || asker.Table == t) Log($"{c.Tag} cannot seat {uid}, ignored");
                else if (FreeUp(asker)) Seat(t, asker);
                break;
            }
            case "oyunbasla":
                if (t == null || t.Joiner == null || t.Running || t.Ended) { Log($"{c.Tag} no game to start, ignored"); break; }
                t.Start.Add(c);
                if (t.Start.Count < 2) break;
                int white, black;
                do { white = rnd.Next(1, 7); black = rnd.Next(1, 7); } while (white == black);
                t.Sira = white > black ? "b" : "s";
                t.Running = true;
                Log($"table {t.Id}: opening dice white {white} black {black}, {t.Sira} starts");
                ToTable(t, Tip("oyunbaslat"));
                if (duyuru != null) ToTable(t, new JObject { ["tip"] = "duyuru", ["mesaj"] = duyuru });
                ToTable(t, new JObject { ["tip"] = "oyunsira", ["renk"] = t.Sira });
                break;
            case "oyunzarat":
                if (t == null || !t.Running || t.Color(c) != t.Sira || t.Zar != null) { Log($"{c.Tag} not its roll, ignored"); break; }
                t.Zar = new[] { rnd.Next(1, 7), rnd.Next(1, 7) };
                ToTable(t, new JObject { ["tip"] = "oyunzar", ["zarlar"] = JArray.FromObject(t.Zar) });
                break;
            case "oyunpul":
                Move(c, t, m["pullar"] as JArray ?? new JArray());
                break;
            case "ikiyekatla":
                if (t == null || !t.Running || !t.Katlamali || t.DoubleFrom != null) { Log($"{c.Tag} no double now, ignored"); break; }
                t.DoubleFrom = c;
                Send(t.Other(c), Tip("ikiyekatlat"));
                break;
            case "ikiyekatlac":
            {
                if (t == null || !t.Running || t.DoubleFrom == null || t.DoubleFrom == c) { Log($"{c.Tag} no double offered, ignored"); break; }
                var offerer = t.DoubleFrom;
                t.DoubleFrom = null;
                if (Str(m["c"]) == "k")
                {
                    t.Stake *= 2;
                    Send(offerer, Tip("ikiyekatlakabul"));
                }
                else
                {
                    Send(offerer, Tip("ikiyekatlared"));
                    EndGame(t, t.Color(offerer), "ikiyekatlared", t.Stake, null);
                }
                break;
            }
            case "oyunolsun":
                if (t == null || !t.Running || t.DrawFrom != null) { Log($"{c.Tag} no game, ignored"); break; }
                t.DrawFrom = c;
                Send(t.Other(c), Tip("oyunolsunt"));
                break;
            case "oyunolsunc":
            {
                if (t == null || !t.Running || t.DrawFrom == null || t.DrawFrom == c) { Log($"{c.Tag} nothing asked, ignored"); break; }
                var asker = t.DrawFrom;
                t.DrawFrom = null;
                if (Str(m["c"]) == "k") EndGame(t, t.Color(c), "oyunolsun", t.Stake, null);
                else Send(asker, Tip("oyunolsunred"));
                break;
            }
            case "oyunayril":
                Leave(c, 2);
                break;
            case "masaayril":
                Leave(c, 1);
                break;
            case "tekraroyna":
                if (t == null || t.Joiner == null || t.Running) { Log($"{c.Tag} no opponent to play again, ignored"); break; }
                t.Again.Add(c);
                if (t.Again.Count < 2) { Send(t.Other(c), Tip("tekraroynat")); break; }
                t.Reset();
                Send(t.Owner, GameJson(t, t.Owner, "tekraroyna", false));
                Send(t.Joiner, GameJson(t, t.Joiner, "tekraroyna", false));
                break;
            case "odamesaj":
                ToRoom(c.Room, new JObject { ["tip"] = "odamesaj", ["uyebilgi"] = Brief(c.User), ["mesaj"] = Str(m["mesaj"]) });
                break;
            case "odaoyunmesaj":
                if (t != null) ToTable(t, new JObject { ["tip"] = "odaoyunmesaj", ["uyebilgi"] = Brief(c.User), ["mesaj"] = Str(m["mesaj"]) });
                break;
            case "wakeup":
                if (t != null) Send(c, GameJson(t, c, "oyun", true));
                break;
            default:
                Log($"{c.Tag} unknown tip, ignored");
                break;
        }
    }

    void Login(Client c, JObject m)
    {
        string id = Str(m["id"]);
        if (!users.TryGetValue(id, out var u) || u.Hash == null || u.Hash != Str(m["uhash"]))
        {
            Send(c, Tip("baglantikapat"));
            Close(c);
            return;
        }
        var old = c.Room.Clients.FirstOrDefault(x => x.User == u);
        if (old != null)
        {
            Send(old, Tip("baglantikapat"));   // the same user logs in again: the older connection goes
            Close(old);
        }
        if (c.Room.Clients.Count >= capacity)
        {
            Send(c, Tip("roomfull"));
            Close(c);
            return;
        }
        c.User = u;
        c.Room.Clients.Add(c);
        Send(c, Tip("login"));
        Send(c, new JObject { ["tip"] = "odauyelistesi", ["oyunlar"] = new JArray(c.Room.Tables.Where(x => x.Joiner == null).Select(x => TableJson(x))) });
        if (duyuru != null) Send(c, new JObject { ["tip"] = "duyuru", ["mesaj"] = duyuru });
        Send(c, new JObject { ["tip"] = "puan", ["puan"] = c.User.Puan.ToString() });   // the points as the server keeps them
    }

    // A player that only waits alone at its own open table may start or join another: that table goes.
    bool FreeUp(Client c)
    {
        if (c.Table == null) return true;
        if (c.Table.Owner == c && c.Table.Joiner == null)
        {
            Leave(c, 1);
            return true;
        }
        Log($"{c.Tag} already seated at table {c.Table.Id}, ignored");
        return false;
    }

    void CreateTable(Client c, long stake, string sure, string sayi, bool katlamali, bool hemen)
    {
        var t = new Table { Id = ++tableCount, Room = c.Room, Owner = c, BaseStake = stake, Sure = sure, Sayi = sayi, Katlamali = katlamali, Hemen = hemen };
        t.Reset();
        c.Room.Tables.Add(t);
        c.Table = t;
        Send(c, GameJson(t, c, "oyun", false));
        ToRoom(c.Room, TableJson(t, "odaoyunekle"));
    }

    void Seat(Table t, Client j)
    {
        t.Joiner = j;
        j.Table = t;
        t.Reset();
        Send(j, GameJson(t, j, "oyun", false));
        Send(t.Owner, new JObject { ["tip"] = "oyunhazir", ["uyebilgi"] = j.User.Json() });
        ToRoom(t.Room, new JObject { ["tip"] = "odaoyunbasladi", ["id"] = t.Id.ToString() });
    }

    // Leaves the table (masaayril, oyunayril, a dropped connection). In a running game the leaver
    // loses stake*factor. The one who stays keeps the table as its owner (white), open again.
    void Leave(Client c, int factor)
    {
        var t = c.Table;
        if (t == null) return;
        var other = t.Other(c);
        if (t.Running && other != null) EndGame(t, t.Color(other), "oyunayril", t.Stake * factor, c);
        c.Table = null;
        if (other == null)
        {
            t.Room.Tables.Remove(t);
            ToRoom(t.Room, new JObject { ["tip"] = "odaoyuniptal", ["id"] = t.Id.ToString() });
            return;
        }
        t.Owner = other;
        t.Joiner = null;
        t.Reset();
        Send(other, Tip("rakipayrildi"));
        ToRoom(t.Room, TableJson(t, "odaoyunekle"));
    }

    void Move(Client c, Table t, JArray moves)
    {
        if (t == null || !t.Running || t.Color(c) != t.Sira)
        {
            Log($"{c.Tag} not its turn");
            Send(c, Tip("hatalipul"));
            return;
        }
        bool white = t.Sira == "b";
        int[] b = (int[])t.B.Clone(), s = (int[])t.S.Clone();
        string error = ApplyMoves(moves, white, white ? b : s, white ? s : b);
        if (error != null)
        {
            Log($"{c.Tag} bad move: {error}");
            Send(c, Tip("hatalipul"));
            return;
        }
        t.B = b;
        t.S = s;
        t.Zar = null;
        t.Sira = white ? "s" : "b";
        Send(t.Other(c), new JObject { ["tip"] = "oyunsira", ["pullar"] = moves });
        int off = white ? 93 : 92;
        if ((white ? b : s).All(x => x == off)) EndGame(t, white ? "b" : "s", "bitti", t.Stake, null);
    }

    // Applies {id, pos} moves of one side to its board copy; returns what is wrong, or null.
    static string ApplyMoves(JArray moves, bool white, int[] mine, int[] theirs)
    {
        int bar = white ? 90 : 91, off = white ? 93 : 92, theirBar = white ? 91 : 90;
        foreach (var mv in moves)
        {
            if (mv is not JObject o || !int.TryParse(Str(o["id"]), out int id) || !int.TryParse(Str(o["pos"]), out int pos)) return "unreadable move " + mv.ToString(Formatting.None);
            if (id < 0 || id >= mine.Length) return $"no checker {id}";
            int from = mine[id];
            if (from == off) return $"checker {id} is already borne off";
            if (pos == off)
            {
                if (from == bar) return $"checker {id} is on the bar";
                mine[id] = off;
                continue;
            }
            if (pos < 1 || pos > 24) return $"no point {pos}";
            if (from == bar ? (white ? pos > 6 : pos < 19) : (white ? pos <= from : pos >= from)) return $"checker {id} cannot go {from} -> {pos}";
            int hit = Array.IndexOf(theirs, pos);
            if (hit >= 0 && theirs.Count(x => x == pos) > 1) return $"point {pos} is closed";
            if (hit >= 0) theirs[hit] = theirBar;
            mine[id] = pos;
        }
        return null;
    }

    void EndGame(Table t, string winner, string sebep, long amount, Client leaver)
    {
        t.Running = false;
        t.Ended = true;
        t.Zar = null;
        t.DoubleFrom = t.DrawFrom = null;
        var w = t.Player(winner);
        var l = t.Other(w);
        ToTable(t, new JObject { ["tip"] = "oyunbitti", ["kazanan"] = winner, ["sebep"] = sebep, ["puan"] = amount.ToString() });
        w.User.Add(amount);
        l.User.Add(-amount);
        w.User.Played(true, false);
        l.User.Played(false, l == leaver);
        Log($"table {t.Id}: {winner} wins ({sebep}), {amount} points; {w.User.Id} has {w.User.Puan}, {l.User.Id} has {l.User.Puan}");
        Send(w, new JObject { ["tip"] = "puan", ["puan"] = w.User.Puan.ToString() });
        Send(l, new JObject { ["tip"] = "puan", ["puan"] = l.User.Puan.ToString() });
    }
}
