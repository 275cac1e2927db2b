// Stand-in for the game's HTTP API and TCP game server (loopback only): reads the settings from the
// environment, starts ServerHost and runs until Ctrl+C.
namespace Servers;

internal static class Program
{
    static string Env(string name) => string.IsNullOrEmpty(Environment.GetEnvironmentVariable(name)) ? null : Environment.GetEnvironmentVariable(name);
    static int Env(string name, int def) => int.TryParse(Env(name), out var v) ? v : def;

    static void Main()
    {
        int? seed = int.TryParse(Env("TAVLA_SEED"), out var s) ? s : null;
        var host = ServerHost.Start(Env("TAVLA_HTTP_PORT", 8480), Env("TAVLA_ROOM_PORT", 8481), seed, Env("TAVLA_DUYURU"),
            Env("TAVLA_ROOM_HOST") ?? "127.0.0.1", Env("TAVLA_ROOM_CAPACITY", 145), Env("TAVLA_BONUS_WAIT", 60));
        host.PopupType = Env("TAVLA_POPUP") ?? "rate";
        host.PopupData = Env("TAVLA_POPUP_DATA");
        var done = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
        done.Wait();
        host.Stop();
    }
}
