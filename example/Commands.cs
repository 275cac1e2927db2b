/*
 * The host's part: the frame loop in real time and the typed commands, turned into what a player's finger
 * would do on the device (a tap on a button, a slider moved, text typed, a checker dragged, a key, a push
 * notification arriving). Commands run on the frame loop's thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using SimpleJSON;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shared state is the one clock and the time of the last frame, so every command, wait and frame
/// is timed against the same real-time line. Command methods hand their control to the frame loop
/// through Step, Wait or WaitUntil.
/// </summary>
public static class Commands
{
    /// <summary>
    /// Printed by `help` and at start-up. Drag points use the server's numbering, which Drag turns
    /// into board indices through s2c.
    /// </summary>
    public const string Help =
        "commands: click <object>[#n] [method] [args] | set <object> <value> | set <Class>.<field> <value> | set PlayerPrefs.<key> <value>\n" +
        "  | drag <from> <to> (server points 1-24, bars 90/91, off 92/93) | key <KeyCode> | notify <data> | wait <seconds> | board | quit";

    /// <summary>
    /// A monotonic clock started when the class is first used; `last` is the clock time in seconds
    /// at the end of the previous Step, and starts at 0.
    /// </summary>
    static readonly Stopwatch clock = Stopwatch.StartNew();
    static double last;
    static readonly CultureInfo inv = CultureInfo.InvariantCulture;

    /// <summary>One frame, about 30 a second, with the real time since the last one as deltaTime.</summary>
    public static void Step()
    {
        // Sleeps only for what is left of a 1/30 s slot. For example, with last = 1.0 and the
        // clock at 1.01, it sleeps about 0.0233 s. When a command already took longer than that,
        // the wait is negative and there is no sleep.
        double wait = last + 1.0 / 30 - clock.Elapsed.TotalSeconds;
        if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
        double now = clock.Elapsed.TotalSeconds;
        // The frame's deltaTime is capped at 0.1 s. For example, after a 2 s pause, or on the very
        // first frame (last = 0), the game is still told that only 0.1 s passed.
        float delta = (float)Math.Min(now - last, 0.1);
        last = now;
        // A frame that throws is printed and swallowed, so one failing component does not stop the
        // loop or the command that called Step.
        try { EngineHost.Frame(delta); }
        catch (Exception e) { EngineHost.Print("[error] frame: " + e); }
    }

    /// <summary>Frames for that many seconds of real time.</summary>
    public static void Wait(double seconds)
    {
        // The do-while runs at least one frame, even for `wait 0` or a negative time.
        double end = clock.Elapsed.TotalSeconds + seconds;
        do Step(); while (clock.Elapsed.TotalSeconds < end);
    }

    /// <summary>
    /// The condition is checked before each frame, so this may run no frames at all. A timeout is
    /// not reported; the caller goes on in either case.
    /// </summary>
    static void WaitUntil(Func<bool> done, double seconds)
    {
        double end = clock.Elapsed.TotalSeconds + seconds;
        while (!done() && clock.Elapsed.TotalSeconds < end) Step();
    }

    /// <summary>Runs one typed line; false after quit.</summary>
    public static bool Run(string line)
    {
        // A null separator splits on any whitespace, and a null line is treated as empty.
        string[] w = (line ?? string.Empty).Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines starting with # are ignored, so a piped script can hold comments.
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        try
        {
            switch (w[0])
            {
                // Word 2 is the target and word 3 the method. The arguments are the raw text after
                // the third word, so they keep their spaces.
                case "click": Click(w.Length > 1 ? w[1] : null, w.Length > 2 ? w[2] : null, Rest(line, 3)); break;
                case "set": Set(w.Length > 1 ? w[1] : null, Rest(line, 2)); break;
                // A missing second or third word raises IndexOutOfRangeException, which the
                // handler below reports as a missing argument. A word that is not a number raises
                // FormatException.
                case "drag": Drag(int.Parse(w[1], inv), int.Parse(w[2], inv)); break;
                case "key":
                    // The key name is matched case-insensitively. On a miss, the error lists every
                    // KeyCode name.
                    if (!Enum.TryParse(w[1], true, out KeyCode key)) throw new ArgumentException("no key " + w[1] + " (" + string.Join(", ", Enum.GetNames(typeof(KeyCode))) + ")");
                    // The key is pressed, then one frame is run so that components polling Input
                    // during Update see it.
                    Input.PressKey(key);
                    Step();
                    break;
                case "notify": Notify(Rest(line, 1)); break;
                case "wait": Wait(double.Parse(w[1], inv)); break;
                case "board": PrintBoard(); break;
                case "quit":
                    EngineHost.Quit();
                    Thread.Sleep(200);
                    return false;
                case "help": EngineHost.Print(Help); break;
                default: Bad("unknown command: " + w[0] + " (help lists them)"); break;
            }
        }
        catch (IndexOutOfRangeException) { Bad("missing argument: " + line.Trim()); }
        catch (FormatException) { Bad("not a number: " + line.Trim()); }
        catch (ArgumentException e) { Bad(e.Message); }
        catch (TargetInvocationException e) { Bad(w[0] + ": " + e.InnerException); }
        catch (Exception e) { Bad(w[0] + ": " + e); }
        // Every failure is printed and the line counts as done. Only `quit` returns false, which
        // makes the caller stop reading.
        return true;
    }

    static void Bad(string text) { EngineHost.Print("[command error] " + text); }

    // The line after its first n words, as typed (so an argument may hold spaces), or null.
    static string Rest(string line, int n)
    {
        // Drops the first n whitespace-separated words. For example, "click  chat  send hi there"
        // with n = 3 gives "hi there". If the line has n words or fewer, the result is null, not
        // "".
        string s = line.Trim();
        for (int i = 0; i < n && s.Length > 0; i++)
        {
            // Only space and tab count as separators here, matching what users type.
            int space = s.IndexOfAny(new[] { ' ', '\t' });
            s = space < 0 ? string.Empty : s.Substring(space + 1).TrimStart();
        }
        return s.Length == 0 ? null : s;
    }

    /// <summary>A scene object by name (active or not, first match, or the n-th with name#n) or by a path a/b.</summary>
    public static GameObject Find(string spec)
    {
        // An absent name (for example `click` alone) becomes an ArgumentException, which Run
        // prints as its message.
        if (spec == null) throw new ArgumentException("missing object name");
        // "name#n" picks the n-th match, for example "aralik0#2" gives the second. A '#' in first
        // place, or a suffix that is not a number, keeps the whole text as the name with n = 1.
        // TryParse zeroes n on failure, so the else branch resets it.
        int n = 1, hash = spec.LastIndexOf('#');
        if (hash > 0 && int.TryParse(spec.Substring(hash + 1), out n)) spec = spec.Substring(0, hash);
        else n = 1;
        // Objects are looked up by the last path segment. With a '/', the object's path with a
        // leading '/' must end in "/" + spec, so "masaListesi/container" matches only at a segment
        // boundary.
        string name = spec.Substring(spec.LastIndexOf('/') + 1);
        List<GameObject> found = EngineHost.FindAll(name).Where(g => !spec.Contains("/") || ("/" + g.Path()).EndsWith("/" + spec)).ToList();
        // n counts from 1 in FindAll's order.
        if (found.Count < n) throw new ArgumentException("no object " + spec + (n > 1 ? " #" + n : ""));
        return found[n - 1];
    }

    /// <summary>
    /// Every Component type from the game's assembly (the one holding PopUp) and the UI assembly
    /// (the one holding Text). It is built once, when the class is first used.
    /// </summary>
    static readonly Type[] componentTypes = typeof(PopUp).Assembly.GetTypes().Concat(typeof(Text).Assembly.GetTypes())
        .Where(t => typeof(Component).IsAssignableFrom(t)).ToArray();

    static IEnumerable<Component> ComponentsOf(GameObject go)
    {
        // One lookup per known type. A component returned under several types, such as its own
        // type and a base type, is kept once. The order follows componentTypes, which decides
        // which component's method Click tries first.
        return componentTypes.Select(t => go.GetComponent(t)).Where(c => c != null).Distinct();
    }

    // A tap on the object's Button; or its component's public method, with the typed arguments (one: the rest of
    // the line; more: split at spaces); a callback parameter gets one that prints the reply.
    static void Click(string target, string method, string arg)
    {
        GameObject go = Find(target);
        // With no method word, this is a plain tap: the Button's onClick listeners run, then one
        // frame.
        if (method == null)
        {
            Button button = go.GetComponent<Button>();
            if (button == null) throw new ArgumentException(target + " has no Button");
            button.onClick.Invoke();
            Step();
            return;
        }
        foreach (Component c in ComponentsOf(go))
        {
            // Overloads with the requested name are tried in turn. The first one whose count of
            // typed parameters matches the split arguments is invoked.
            foreach (MethodInfo m in c.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(mi => mi.Name == method))
            {
                ParameterInfo[] ps = m.GetParameters();
                // Delegate parameters take no typed text, because they are filled with Reply
                // below.
                int typed = ps.Count(p => !typeof(Delegate).IsAssignableFrom(p.ParameterType));
                // No text gives no parts. With one typed parameter, the whole rest is the value.
                // With more, the text is split into at most `typed` parts, so the last keeps its
                // spaces; for example "5 hello there" with 2 parameters gives "5" and "hello
                // there".
                string[] parts = arg == null ? new string[0] : typed == 1 ? new[] { arg } : arg.Split((char[])null, typed, StringSplitOptions.RemoveEmptyEntries);
                // A count mismatch falls through to the next overload or component instead of
                // failing.
                if (parts.Length != typed) continue;
                int next = 0;
                // Reply is found by name through reflection. CreateDelegate throws if the
                // parameter's delegate type cannot bind a static void method taking one string.
                object[] args = ps.Select(p => typeof(Delegate).IsAssignableFrom(p.ParameterType)
                    ? Delegate.CreateDelegate(p.ParameterType, typeof(Commands).GetMethod("Reply", BindingFlags.NonPublic | BindingFlags.Static))
                    : Convert(parts[next++], p.ParameterType)).ToArray();
                object result = m.Invoke(c, args);
                // A returned IEnumerator is run as a coroutine on the component, then one frame
                // lets it start.
                if (result is IEnumerator routine && c is MonoBehaviour mb) mb.StartCoroutine(routine);
                Step();
                return;
            }
        }
        // Reached when no component on the object has a public instance method of that name with a
        // matching count of typed arguments.
        throw new ArgumentException(target + " has no public method " + method + " taking " + (arg == null ? "no" : "these") + " arguments");
    }

    /// <summary>
    /// Found only through reflection in Click, so renaming it or changing its signature breaks
    /// every callback argument.
    /// </summary>
    static void Reply(string text) { EngineHost.Print("[reply] " + text); }

    /// <summary>
    /// The checks run in order: string as is, enum by name ignoring case, JSON parsed (narrowed to
    /// object or array when the parameter asks for that), scene objects through Find, and anything
    /// else through ChangeType with the invariant culture. For example, "3.5" gives 3.5f for a
    /// float whatever the culture.
    /// </summary>
    static object Convert(string value, Type type)
    {
        if (type == typeof(string)) return value;
        if (type.IsEnum) return Enum.Parse(type, value, true);
        if (typeof(JSONNode).IsAssignableFrom(type))
        {
            JSONNode node = JSON.Parse(value);
            return type == typeof(JSONClass) ? node.AsObject : type == typeof(JSONArray) ? node.AsArray : node;
        }
        if (type == typeof(GameObject)) return Find(value);
        // GetComponent may give null if the found object lacks that component, and the null is
        // passed on.
        if (typeof(Component).IsAssignableFrom(type)) return Find(value).GetComponent(type);
        return System.Convert.ChangeType(value, type, inv);
    }

    // A slider moved or text typed; or a setting that no scene shows (a static field, a saved preference).
    static void Set(string target, string value)
    {
        // The value is the raw rest of the line, so it may contain spaces.
        if (target == null || value == null) throw new ArgumentException("set needs an object and a value");
        int dot = target.IndexOf('.');
        // A dotted target is treated as Class.member only when no scene object has that exact
        // name, so an object named with a dot still wins.
        if (dot > 0 && EngineHost.FindAll(target).Count == 0)
        {
            string cls = target.Substring(0, dot), member = target.Substring(dot + 1);
            if (cls == "PlayerPrefs")
            {
                // A value that parses as an integer is saved with SetInt, anything else with
                // SetString. For example, "42" is stored as an int and "4.2" as a string.
                if (int.TryParse(value, NumberStyles.Integer, inv, out int i)) PlayerPrefs.SetInt(member, i);
                else PlayerPrefs.SetString(member, value);
            }
            else
            {
                // Game classes are looked up by full name in the game's assembly. UI classes are
                // found by simple name. Only a public static field, or failing that a public
                // static property, can be set.
                Type t = typeof(PopUp).Assembly.GetType(cls) ?? typeof(Text).Assembly.GetTypes().FirstOrDefault(x => x.Name == cls)
                    ?? throw new ArgumentException("no class " + cls);
                FieldInfo f = t.GetField(member, BindingFlags.Public | BindingFlags.Static);
                PropertyInfo p = f == null ? t.GetProperty(member, BindingFlags.Public | BindingFlags.Static) : null;
                if (f != null) f.SetValue(null, Convert(value, f.FieldType));
                else if (p != null) p.SetValue(null, Convert(value, p.PropertyType));
                else throw new ArgumentException(cls + " has no static " + member);
            }
            // This path prints a confirmation but runs no frame; the object path below does.
            EngineHost.Print("[set] " + target + " = " + value);
            return;
        }
        GameObject go = Find(target);
        Slider slider = go.GetComponent<Slider>();
        InputField input = go.GetComponent<InputField>();
        // A Slider is tried before an InputField, so an object with both only gets its slider
        // moved.
        if (slider != null) slider.value = float.Parse(value, inv);
        else if (input != null) input.text = value;
        else throw new ArgumentException(target + " is neither a Slider nor an InputField");
        Step();
    }

    // Press on the top checker of server point `from`, drag it over point `to`, release.
    static void Drag(int from, int to)
    {
        // Mimics a finger: press on the checker, move, release. Frames run between each step so
        // the board's Update sees each mouse state.
        Board board = Board.instance;
        if (board == null || board.pulSiralari == null) throw new ArgumentException("no board");
        // Waits up to 5 s for the board to accept input, but goes on even if it never does. The
        // result is then reported through `held`.
        WaitUntil(() => board.isAvailable(), 5);
        // s2c turns the server's point number into the client's index into pulSiralari and
        // siraKonumObjeleri.
        Stack<Pul> stack = board.pulSiralari[board.s2c(from)];
        if (stack.Count == 0) throw new ArgumentException("no checker on point " + from);
        Pul pul = stack.Peek();
        // The mouse is placed on the top checker and pressed, and tut is called directly. Whether
        // the board took the checker is read at once from tutuluPul.
        Input.mousePosition = pul.transform.position;
        Input.SetMouseButton(0, true);
        pul.tut();
        bool held = board.tutuluPul != null;
        Wait(0.2);
        // The mouse moves over the target point's anchor object, then is released after 0.2 s. One
        // extra frame lets the drop be handled.
        Input.mousePosition = board.siraKonumObjeleri[board.s2c(to)].transform.position;
        Wait(0.2);
        Input.SetMouseButton(0, false);
        Step();
        // Waits up to 5 s for the checker animation to end and the board to accept input again, so
        // the next command sees the settled board.
        WaitUntil(() => !board.isAPulMoving() && board.isAvailable(), 5);
        if (!held) EngineHost.Print("[drag] the checker on point " + from + " can't be taken now (not your turn, no dice, or another checker first)");
    }

    static void Notify(string data)
    {
        MenuManager menu = MenuManager.instance;
        // Only allowed while the menu scene is live. DontRequireReceiver means no error if nothing
        // handles the message; null data is sent as "".
        if (menu == null || !menu.gameObject.activeInHierarchy) throw new ArgumentException("the menu is not open");
        menu.gameObject.SendMessage("notificationReceivedEvent", data ?? string.Empty, SendMessageOptions.DontRequireReceiver);
        Step();
    }

    static void PrintBoard()
    {
        Board board = Board.instance;
        if (board == null || board.gameRecord == null) throw new ArgumentException("no board");
        // Reads the newest Turn and the newest board state inside it; both are stacks.
        Turn turn = board.gameRecord.Peek();
        BoardStateInfo bs = turn.boardInfos.Peek();
        Func<int, string> at = p =>
        {
            // pul_b and pul_s hold one position per checker, so counting equal entries gives the
            // stack size. For example, two b checkers on 24 print "24:2b", an empty point prints
            // "24:-", and a mixed point prints "3:1b2s".
            int b = bs.pul_b.Count(x => x == p), s = bs.pul_s.Count(x => x == p);
            return p + ":" + (b + s == 0 ? "-" : (b > 0 ? b + "b" : "") + (s > 0 ? s + "s" : ""));
        };
        // Top row 13 to 24, then the bottom row from 12 down to 1, as on the board.
        EngineHost.Print("[board] " + string.Join(" ", Enumerable.Range(13, 12).Select(at)));
        EngineHost.Print("[board] " + string.Join(" ", Enumerable.Range(1, 12).Reverse().Select(at)));
        // Bars are 90 and 91, and the borne-off trays print 93 before 92. The player's and the
        // mover's colours are b for white and s for the other side; there is a dash when no dice
        // are set.
        EngineHost.Print("[board] bar " + at(90) + " " + at(91) + "  off " + at(93) + " " + at(92) + "  you: " + (GameStateController.isPlayerWhite ? "b" : "s") +
            "  turn: " + (turn.isWhite ? "b" : "s") + "  dice: " + (bs.zarlar == null || bs.zarlar.Count == 0 ? "-" : string.Join(" ", bs.zarlar)));
    }
}
