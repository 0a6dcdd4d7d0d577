/// <summary>Display helpers for chat channels.</summary>
public static class ChatChannelInfo
{
    /// <summary>
    /// Maps each listed channel to its display name; any other enum value falls back to its own
    /// ToString text.
    /// </summary>
    public static string DisplayName(ChatChannel ch)
    {
        switch (ch)
        {
            case ChatChannel.Say: return "Say";
            case ChatChannel.Yell: return "Yell";
            case ChatChannel.Party: return "Party";
            case ChatChannel.System: return "System";
            case ChatChannel.Whisper: return "Whisper";
            case ChatChannel.Global: return "Global";
            case ChatChannel.Emote: return "Emote";
            default: return ch.ToString();
        }
    }

    /// <summary>
    /// Builds the tag written before a logged line. Whisper and Global use the short tags "[W]" and
    /// "[1]", Emote gets no prefix at all, and any other value is wrapped as "[Name]" from the enum
    /// text.
    /// </summary>
    public static string LogPrefix(ChatChannel ch)
    {
        switch (ch)
        {
            case ChatChannel.Say: return "[Say]";
            case ChatChannel.Yell: return "[Yell]";
            case ChatChannel.Party: return "[Party]";
            case ChatChannel.System: return "[System]";
            case ChatChannel.Whisper: return "[W]";
            case ChatChannel.Global: return "[1]";
            case ChatChannel.Emote: return "";
            default: return $"[{ch}]";
        }
    }

    /// <summary>True when Say/Yell need 3D spatial targeting.</summary>
    public static bool IsSpatial(ChatChannel ch)
    {
        return ch == ChatChannel.Say || ch == ChatChannel.Yell;
    }

    /// <summary>True if the channel shows a floating bubble above the sender.</summary>
    public static bool ShowsBubble(ChatChannel ch)
    {
        return ch == ChatChannel.Say || ch == ChatChannel.Yell;
    }

    /// <summary>
    /// Ties the spatial channels to PlayerChat's ranges: Say gives 25, Yell gives 80, and every
    /// other channel gives 0, matching the channels IsSpatial picks.
    /// </summary>
    public static float SpatialRange(ChatChannel ch)
    {
        // 0 means not spatial.
        return ch == ChatChannel.Say ? PlayerChat.SayRange : ch == ChatChannel.Yell ? PlayerChat.YellRange : 0f;
    }

    /// <summary>Slash commands accepted when typing in the message box.</summary>
    public static bool TryResolveSlash(string cmd, out ChatChannel channel, out string label)
    {
        // Both outputs are set to Say before any check, so a false return still leaves them
        // defined.
        channel = ChatChannel.Say;
        label = "Say";
        if (string.IsNullOrEmpty(cmd)) return false;
        // Matching ignores case and surrounding spaces, so " /Yell " becomes "/yell" and resolves
        // to Yell; text with no listed alias returns false.
        string c = cmd.Trim().ToLowerInvariant();
        // The table is scanned in order, and the first equal slash wins.
        for (int i = 0; i < Aliases.Length; i++)
        {
            if (Aliases[i].Slash != c) continue;
            channel = Aliases[i].Channel;
            label = Aliases[i].Label;
            return true;
        }
        return false;
    }

    private struct Alias
    {
        public string Slash;
        public ChatChannel Channel;
        public string Label;
    }

    /// <summary>
    /// Several slashes can map to one channel: "/1", "/global" and "/g" all select Global. Whisper,
    /// System and Emote have no slash in this table.
    /// </summary>
    private static readonly Alias[] Aliases =
    {
        new Alias { Slash = "/s", Channel = ChatChannel.Say, Label = "Say" },
        new Alias { Slash = "/say", Channel = ChatChannel.Say, Label = "Say" },
        new Alias { Slash = "/y", Channel = ChatChannel.Yell, Label = "Yell" },
        new Alias { Slash = "/yell", Channel = ChatChannel.Yell, Label = "Yell" },
        new Alias { Slash = "/p", Channel = ChatChannel.Party, Label = "Party" },
        new Alias { Slash = "/party", Channel = ChatChannel.Party, Label = "Party" },
        new Alias { Slash = "/1", Channel = ChatChannel.Global, Label = "Global" },
        new Alias { Slash = "/global", Channel = ChatChannel.Global, Label = "Global" },
        new Alias { Slash = "/g", Channel = ChatChannel.Global, Label = "Global" },
    };
}
