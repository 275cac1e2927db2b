/*
 * The host's part, what the Unity player would do: starts the "device" named on the command line, loads
 * scene 0 and runs frames in real time (about 30 a second), reading command lines from stdin (typed or
 * piped). At the end of the input (Ctrl+D, or the end of a piped file) it quits as `quit` does, once the
 * commands before have run; end a script with `wait <seconds>` to keep watching.
 *   dotnet run --project example -- <device>
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Threading;
using UnityEngine;

internal static class Program
{
    static volatile bool interrupted;

    static void Main(string[] args)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        SystemInfo.deviceUniqueIdentifier = args.Length > 0 ? args[0] : "device1";
        Screen.width = 1280;
        Screen.height = 720;
        Scenes.Register();
        ObserverCenter.init();
        EngineHost.Print("[device] " + SystemInfo.deviceUniqueIdentifier + "  (" + Commands.Help + ")");
        EngineHost.LoadLevelNow(0);

        var lines = new BlockingCollection<string>();
        bool echo = System.Console.IsInputRedirected;
        new Thread(() =>
        {
            for (string line; (line = System.Console.ReadLine()) != null;) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();

        System.Console.CancelKeyPress += (sender, e) => { e.Cancel = true; interrupted = true; };   // Ctrl+C: quit as `quit` does
        while (true)
        {
            if (interrupted)
            {
                Commands.Run("quit");
                return;
            }
            if (lines.TryTake(out string line))
            {
                if (echo) EngineHost.Print("> " + line);
                if (!Commands.Run(line)) return;
            }
            else if (lines.IsCompleted)
            {
                Commands.Run("quit");
                return;
            }
            else Commands.Step();
        }
    }
}
