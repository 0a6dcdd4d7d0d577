using System;
using UnityEngine;

/// <summary>
/// Network settings asset: server address, port and client cap. The command line
/// (-startmode, -address, -port) wins over it, and a missing config falls back to the defaults.
/// </summary>
public class ArenaNetworkConfig : ScriptableObject
{
    public const string DefaultAddress = "127.0.0.1";
    public const ushort DefaultPort = 7770;

    public string address = DefaultAddress;
    public ushort port = DefaultPort;
    public int maxClients = 16;

    /// <summary>The -startmode value in lower case ("server", "host", "client"), or "" when absent.</summary>
    public static string ResolveStartMode()
    {
        string mode = CommandLineValue("-startmode");
        return mode != null ? mode.Trim().ToLowerInvariant() : "";
    }

    public static string ResolveAddress(ArenaNetworkConfig cfg)
    {
        string arg = CommandLineValue("-address");
        if (!string.IsNullOrWhiteSpace(arg))
            return arg.Trim();
        if (cfg != null && !string.IsNullOrWhiteSpace(cfg.address))
            return cfg.address.Trim();
        return DefaultAddress;
    }

    public static ushort ResolvePort(ArenaNetworkConfig cfg)
    {
        // A port that does not parse, or 0, falls through to the config and then the default.
        if (ushort.TryParse(CommandLineValue("-port"), out ushort arg) && arg != 0)
            return arg;
        if (cfg != null && cfg.port != 0)
            return cfg.port;
        return DefaultPort;
    }

    /// <summary>The argument after the given flag (case-insensitive), or null.</summary>
    static string CommandLineValue(string flag)
    {
        string[] args = Environment.GetCommandLineArgs();
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (string.Equals(args[i], flag, StringComparison.OrdinalIgnoreCase))
                return args[i + 1];
        }
        return null;
    }
}
