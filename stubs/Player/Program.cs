// Stand-in for the Unity player: boots the engine, runs frames in real time and applies typed commands at frame starts.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>The start: `dotnet run --project stubs/Player -- [-startmode server|host|client] [-address A] [-port P]`.</summary>
public static class Program
{
    static readonly BlockingCollection<string> Lines = new BlockingCollection<string>();
    static int _framesToRun = 1;
    static double _waitUntil;
    static string _pendingClick;

    public static int Main(string[] args)
    {
        bool server = IsServer(args);
        var reader = new Thread(ReadInput) { IsBackground = true };
        reader.Start();
        Console.CancelKeyPress += (s, e) =>
        {
            e.Cancel = true;
            Application.Quit();
        };

        SceneTable.Boot();
        var clock = Stopwatch.StartNew();
        double last = 0;
        while (!EngineHost.QuitRequested)
        {
            if (_framesToRun == 0 && clock.Elapsed.TotalSeconds >= _waitUntil)
                TakeCommand(server, clock.Elapsed.TotalSeconds);
            if (EngineHost.QuitRequested)
                break;
            double now = clock.Elapsed.TotalSeconds;
            EngineHost.Frame((float)(now - last));
            last = now;
            if (_framesToRun > 0)
                _framesToRun--;
            // A targetFrameRate of zero or below paces frames at 60 a second here, while a Unity
            // standalone player left at the default of -1 runs at the platform's default rate.
            int fps = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
            double sleep = last + 1.0 / fps - clock.Elapsed.TotalSeconds;
            if (sleep > 0)
                Thread.Sleep(TimeSpan.FromSeconds(sleep));
        }
        EngineHost.Quit();
        return 0;
    }

    static bool IsServer(string[] args)
    {
        for (int i = 0; i + 1 < args.Length; i++)
            if (args[i] == "-startmode" && args[i + 1].Equals("server", StringComparison.OrdinalIgnoreCase))
                return true;
        return false;
    }

    static void ReadInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
            Lines.Add(line);
        Lines.CompleteAdding();
    }

    static void TakeCommand(bool server, double now)
    {
        if (_pendingClick != null && !GUIHost.LastClickFound)
            Console.WriteLine("click: no button or toggle '" + _pendingClick + "' on screen");
        _pendingClick = null;
        if (!Lines.TryTake(out string line))
        {
            // End of input quits a client; a server runs until `quit` or it is stopped.
            if (Lines.IsAddingCompleted && Lines.Count == 0 && !server)
                Application.Quit();
            return;
        }
        line = line.Trim();
        if (line.Length == 0)
            return;
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
        string[] parts = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (verb)
        {
            case "frames":
                _framesToRun = Math.Max(0, ParseInt(rest, 1));
                break;
            case "wait":
                _waitUntil = now + float.Parse(rest, CultureInfo.InvariantCulture);
                break;
            case "screen":
                Console.Write(Screen());
                break;
            case "click":
                GUIHost.QueueClick(rest);
                _pendingClick = rest;
                Settle();
                break;
            case "type":
                if (!GUIHost.TypeText(rest) && !EventSystemHost.TypeText(rest))
                    Console.WriteLine("type: no text field has focus");
                Settle();
                break;
            case "key":
                if (!InputHost.Press(rest))
                    Console.WriteLine("key: unknown key '" + rest + "'");
                Settle();
                break;
            case "hold":
                if (parts.Length < 2 || !InputHost.Hold(parts[0], ParseInt(parts[1], 1)))
                    Console.WriteLine("hold: usage `hold NAME N` with a known key");
                Settle();
                break;
            case "mouse":
                if (parts.Length < 2)
                {
                    Console.WriteLine("mouse: usage `mouse X Y`");
                    break;
                }
                InputHost.SetMousePosition(float.Parse(parts[0], CultureInfo.InvariantCulture),
                    float.Parse(parts[1], CultureInfo.InvariantCulture));
                Settle();
                break;
            case "scroll":
                InputHost.Scroll(float.Parse(rest, CultureInfo.InvariantCulture));
                Settle();
                break;
            case "ui":
                if (!EventSystemHost.Click(rest))
                    Console.WriteLine("ui: no active object named '" + rest + "'");
                Settle();
                break;
            case "drag":
                if (parts.Length < 2 || !EventSystemHost.Drag(parts[0], parts[1]))
                    Console.WriteLine("drag: usage `drag FROM TO` with active objects");
                Settle();
                break;
            case "where":
                Console.Write(Where(rest));
                break;
            case "quit":
                Application.Quit();
                break;
            default:
                Console.WriteLine("unknown command: " + verb);
                break;
        }
    }

    /// <summary>Lets two frames run so an input's effect is drawn before the next command.</summary>
    static void Settle() => _framesToRun = 2;

    static int ParseInt(string s, int fallback) => int.TryParse(s, out int v) ? v : fallback;

    static string Screen()
    {
        var sb = new StringBuilder();
        sb.AppendLine("scene: " + EngineHost.ActiveSceneName);
        foreach (GUIRecord r in GUIHost.LastFrame)
            sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "[{0}] ({1:0},{2:0},{3:0},{4:0}) {5}",
                r.Kind, r.Rect.x, r.Rect.y, r.Rect.width, r.Rect.height, r.Text));
        foreach (string ui in EventSystemHost.DescribeActiveUi())
            sb.AppendLine(ui);
        return sb.ToString();
    }

    /// <summary>Two decimals, with no "-0.00" for a value that rounds to zero.</summary>
    static double Round(float v) => Math.Round(v, 2) + 0.0;

    static string Where(string name)
    {
        GameObject go = GameObject.Find(name);
        if (go == null)
            return "where: no active object named '" + name + "'\n";
        Vector3 p = go.transform.position;
        var sb = new StringBuilder();
        sb.AppendLine(string.Format(CultureInfo.InvariantCulture, "{0} at ({1:0.00}, {2:0.00}, {3:0.00}) yaw {4:0}",
            go.name, Round(p.x), Round(p.y), Round(p.z), go.transform.eulerAngles.y));
        foreach (Component c in go.GetComponents<Component>())
            if (!(c is Behaviour b) || b.enabled)
                sb.AppendLine("  " + c.GetType().Name);
        return sb.ToString();
    }
}
