using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>
/// A Player process (the game as `dotnet Player.dll` starts it) with its own data folder: typed
/// commands in, printed lines out. Disposing kills it.
/// </summary>
public sealed class PlayerProcess : IDisposable
{
    static readonly string Root = Path.Combine(Path.GetTempPath(), "arena-net-tests-" + Environment.ProcessId);
    static int _markers;

    readonly Process _process;
    readonly List<string> _lines = new List<string>();

    public PlayerProcess(string name, params string[] args)
    {
        string data = Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(data);
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Player.dll"));
        foreach (string arg in args)
            start.ArgumentList.Add(arg);
        start.Environment["ARENA_DATA_DIR"] = data;
        _process = Process.Start(start);
        _process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
        _process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
    }

    /// <summary>A UDP port on 127.0.0.1 that nothing uses right now.</summary>
    public static int FreePort()
    {
        using var socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        return ((IPEndPoint)socket.Client.LocalEndPoint).Port;
    }

    public int Mark() { lock (_lines) return _lines.Count; }

    public string Since(int mark) { lock (_lines) return string.Join("\n", _lines.GetRange(mark, _lines.Count - mark)); }

    public void Send(params string[] commands)
    {
        foreach (string command in commands)
            _process.StandardInput.WriteLine(command);
        _process.StandardInput.Flush();
    }

    /// <summary>The first line after mark matching pattern, waiting up to seconds; fails with the output.</summary>
    public string WaitFor(string pattern, double seconds = 15, int mark = 0)
    {
        var regex = new Regex(pattern);
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            lock (_lines)
                for (int i = mark; i < _lines.Count; i++)
                    if (regex.IsMatch(_lines[i]))
                        return _lines[i];
            Thread.Sleep(30);
        }
        Assert.Fail($"no line /{pattern}/ within {seconds}s; output:\n{Tail(mark)}");
        return null;
    }

    /// <summary>What `screen` prints now (the marker `where` ends it).</summary>
    public string Screen()
    {
        string marker = "__end" + Interlocked.Increment(ref _markers) + "__";
        int mark = Mark();
        Send("screen", "where " + marker);
        WaitFor(Regex.Escape(marker), 15, mark);
        return Since(mark);
    }

    /// <summary>Waits until the screen shows pattern and returns that screen; fails with the last screen.</summary>
    public string Until(string pattern, double seconds = 15)
    {
        var clock = Stopwatch.StartNew();
        string screen = "";
        while (clock.Elapsed.TotalSeconds < seconds)
        {
            screen = Screen();
            if (Regex.IsMatch(screen, pattern))
                return screen;
            Thread.Sleep(100);
        }
        Assert.Fail($"screen never showed /{pattern}/ within {seconds}s; last screen:\n{screen}");
        return null;
    }

    /// <summary>Enter opens the chat, the text is typed (again, if the field had no focus yet), Enter sends it.</summary>
    public void Chat(string text)
    {
        for (int attempt = 0; attempt < 5; attempt++)
        {
            string marker = "__end" + Interlocked.Increment(ref _markers) + "__";
            int mark = Mark();
            Send("key Enter", "type " + text, "where " + marker);
            WaitFor(Regex.Escape(marker), 15, mark);
            if (!Since(mark).Contains("no text field has focus"))
                break;
        }
        Send("key Enter");
    }

    /// <summary>Creates a character on the select screen (name typed, then the given buttons) and enters the world.</summary>
    public void EnterWorld(string name, params string[] buttons)
    {
        Send("click Create New Character", "type " + name);
        foreach (string button in buttons)
            Send("click " + button);
        Send("click Create", "click Enter World");
    }

    /// <summary>Waits until this client's own networked player is in the world with its HUD up.</summary>
    public void WaitInWorld()
    {
        WaitFor("Jouw character in Hierarchy", 60);
        Until("Welkom in", 20);
    }

    /// <summary>The line `where NAME` prints about the object.</summary>
    public string Where(string name)
    {
        int mark = Mark();
        Send("where " + name);
        return WaitFor("^" + Regex.Escape(name) + " at |^where: no active object", 15, mark);
    }

    string Tail(int mark)
    {
        lock (_lines)
        {
            int from = Math.Max(mark, _lines.Count - 60);
            return string.Join("\n", _lines.GetRange(from, _lines.Count - from));
        }
    }

    public void Dispose()
    {
        try
        {
            if (!_process.HasExited)
                _process.Kill(entireProcessTree: true);
            _process.WaitForExit(5000);
        }
        catch (InvalidOperationException)
        {
        }
        _process.Dispose();
    }
}
