/*
 * Starts, once per test process, one game engine inside this process against a local ServerHost,
 * and gives the tests helpers to drive it. Init picks free loopback ports, points the game's API
 * URL and prefs folder at them through environment variables, starts the servers and routes every
 * engine output line into Screen, which Shows searches. Frames advances game time without
 * sleeping, while RunUntil mixes frames with short real sleeps so socket traffic can arrive. Seat
 * is a second client that logs in over HTTP, then exchanges line-delimited JSON with a room port.
 * Its received messages are queued for Wait, which keeps the engine running while it looks.
 * Parallel test runs are switched off for the assembly because all of this state is static.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tavla.Tests;

/// <summary>One player's engine in this process (as the example runs it) against the servers stand-in.</summary>
public static class Harness
{
    /// <summary>
    /// Lines are added and read under a lock on the list itself. Login clears it, so Shows only
    /// sees output from after the menu was reached.
    /// </summary>
    public static readonly List<string> Screen = new List<string>();
    public static int HttpPort, RoomPort;
    public static Servers.ServerHost Servers;
    /// <summary>
    /// Every test class constructor calls Init, and this flag makes only the first call do the
    /// work.
    /// </summary>
    static bool ready;
    static int devices;

    public static void Init()
    {
        if (ready) return;
        ready = true;
        // Invariant culture makes numbers format the same on every machine, which assertions such
        // as "1,500" depend on.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        // Five consecutive ports are reserved. HttpPort is the first, and Seat(room) connects to
        // RoomPort + room, so rooms 0 to 2 use HttpPort + 1 to + 3.
        HttpPort = FreePorts(5);
        RoomPort = HttpPort + 1;
        Environment.SetEnvironmentVariable("TAVLA_API_URL", "http://127.0.0.1:" + HttpPort);
        // A folder per process id keeps saved preferences, such as the room range M3 expects to be
        // remembered, apart from other runs.
        Environment.SetEnvironmentVariable("TAVLA_PREFS_DIR", Path.Combine(Path.GetTempPath(), "tavla-tests-" + Environment.ProcessId));
        // bonusWaitSeconds of 2 keeps the daily bonus countdown short enough for M10 to watch it
        // run out.
        Servers = global::Servers.ServerHost.Start(HttpPort, RoomPort, 7, "Duyuru metni", bonusWaitSeconds: 2);
        EngineHost.Output = line => { lock (Screen) Screen.Add(line); };
        Scenes.Register();
        ObserverCenter.init();
    }

    static int FreePorts(int count)
    {
        // The search starts at a port derived from the process id (pid 45123 gives 20000 + 5123 =
        // 25123). A block where any bind throws SocketException is skipped by count ports, and the
        // next block is tried.
        for (int port = 20000 + Environment.ProcessId % 20000; ; port += count)
        {
            var listeners = new List<TcpListener>();
            try
            {
                for (int i = 0; i < count; i++) { var l = new TcpListener(IPAddress.Loopback, port + i); l.Start(); listeners.Add(l); }
                return port;
            }
            catch (SocketException) { }
            finally { listeners.ForEach(l => l.Stop()); }
        }
    }

    /// <summary>Runs frames of game time without waiting.</summary>
    public static void Frames(float seconds)
    {
        // Fixed 0.05 s steps, so Frames(1) runs about 20 frames; float accumulation can add one
        // more.
        for (float t = 0; t < seconds; t += 0.05f) EngineHost.Frame(0.05f);
    }

    /// <summary>Runs frames, in real time for the network, until the condition holds.</summary>
    public static bool RunUntil(Func<bool> condition, double seconds = 10)
    {
        // The condition is checked before each frame, so a condition that already holds returns
        // true without running a frame; false comes back only after the deadline.
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            EngineHost.Frame(0.05f);
            Thread.Sleep(2);
        }
        return true;
    }

    public static bool Shows(string text) { lock (Screen) return Screen.Any(l => l.Contains(text)); }

    public static void Run(string command) { Commands.Run(command); }

    public static T Find<T>(string name) { return EngineHost.FindAll(name).First().GetComponent<T>(); }

    public static string NewDevice() { return "test-" + Environment.ProcessId + "-" + ++devices; }

    /// <summary>A new player on this device logs in through scene 0 and reaches the menu.</summary>
    public static void Login(string device = null, string button = "guestButton")
    {
        // Dropping the old game connection first means the new login never starts with a
        // connection left by an earlier test.
        SocketController.getInstance().DisconnectFromGameQuietly();
        // The device id decides which player logs in: a reused id brings back the same player, as
        // in M1 and M3.
        SystemInfo.deviceUniqueIdentifier = device ?? NewDevice();
        EngineHost.LoadLevelNow(0);
        // With button null nothing is clicked, and the wait below relies on scene 0 reaching the
        // menu by itself.
        if (button != null) Run("click " + button);
        Assert.True(RunUntil(() => EngineHost.loadedLevel == 1 && MenuManager.instance != null && MenuManager.instance.gameObject.activeInHierarchy));
        Frames(0.1f);
        lock (Screen) Screen.Clear();
    }

    public static void DisconnectFromGameQuietly(this SocketController controller)
    {
        // DisconnectFromGame is only called on a live connection; the reference is cleared either
        // way.
        if (controller.gameConnection != null && controller.gameConnection.IsConnected()) controller.DisconnectFromGame();
        controller.gameConnection = null;
    }
}

/// <summary>The other seat: a player speaking the game's protocol straight to the servers stand-in.</summary>
public sealed class Seat : IDisposable
{
    readonly TcpClient client = new TcpClient();
    readonly StreamWriter writer;
    /// <summary>
    /// Filled by the reader task started in the constructor and emptied by Wait.
    /// </summary>
    readonly BlockingCollection<JObject> inbox = new BlockingCollection<JObject>();
    public readonly JObject User;

    public Seat(int room = 0)
    {
        using var http = new HttpClient();
        string device = Harness.NewDevice();
        // The HTTP login for a new device returns the user under "uyebilgi" and a "uhash" that the
        // socket login below sends back.
        JObject login = JObject.Parse(http.GetStringAsync($"http://127.0.0.1:{Harness.HttpPort}/mobile/mobile_api_android_v2.php?id=-1&device_id={device}&action=login").Result);
        User = (JObject)login["uyebilgi"];
        client.Connect(IPAddress.Loopback, Harness.RoomPort + room);
        writer = new StreamWriter(client.GetStream()) { AutoFlush = true };
        var reader = new StreamReader(client.GetStream());
        // Each received line is parsed as one JSON object. The loop ends at end of stream, or on
        // the IOException raised once Dispose closes the client.
        Task.Run(() => { try { for (string line; (line = reader.ReadLine()) != null;) inbox.Add(JObject.Parse(line)); } catch (IOException) { } });
        Send(new JObject { ["tip"] = "login", ["id"] = (string)User["id"], ["uhash"] = login["uhash"] });
        // The constructor only returns after the room answers the login with "odauyelistesi", so
        // callers can send at once.
        Wait("odauyelistesi");
    }

    public string Id { get { return (string)User["id"]; } }

    public void Send(JObject message) { writer.WriteLine(message.ToString(Newtonsoft.Json.Formatting.None)); }

    public void Send(string tip) { Send(new JObject { ["tip"] = tip }); }

    /// <summary>The next message of that kind, while the engine runs frames.</summary>
    public JObject Wait(string tip, double seconds = 10)
    {
        JObject found = null;
        // Each pass takes at most one queued message, and messages of any other tip are dropped.
        // If "odaoyunekle" arrives before "oyun", Wait("oyun") discards the first. When the queue
        // is empty, a frame runs instead.
        Assert.True(Harness.RunUntil(() => inbox.TryTake(out JObject m) && (string)(found = m)["tip"] == tip, seconds), "no " + tip);
        return found;
    }

    public void Dispose() { client.Close(); }
}
