/*
 * Holds the local chat log as a static list capped at 80 lines, together with the last channel
 * used and the Say and Yell ranges. Every addition goes through Append, which stamps the line with
 * unscaled time, drops the oldest lines past the cap, and then invokes the callbacks registered
 * with Subscribe.
 */
using System.Collections.Generic;
using UnityEngine;

public static class PlayerChat
{
    public const float SayRange = 25f;
    public const float YellRange = 80f;

    public const int MaxMessageLength = 180;

    private const int MaxLogLines = 80;
    private static readonly List<ChatLine> _log = new List<ChatLine>();

    public struct ChatLine
    {
        public ChatChannel Channel;
        public string From;
        public string Text;
        public float Time;
        public Color Color;
    }

    /// <summary>Last channel the player used (defaults to Say).</summary>
    public static ChatChannel LastChannel { get; private set; } = ChatChannel.Say;

    public static System.Collections.Generic.IReadOnlyList<ChatLine> Log => _log;

    private static event System.Action OnLogChanged;

    public static void Subscribe(System.Action cb) => OnLogChanged += cb;
    public static void Unsubscribe(System.Action cb) => OnLogChanged -= cb;

    public static void SetLastChannel(ChatChannel ch)
    {
        // System is never remembered, so LastChannel always stays on a channel other than System.
        if (ch == ChatChannel.System) return;
        LastChannel = ch;
    }

    public static void AddLocalSystem(string text)
    {
        Append(ChatChannel.System, "", text, ChannelColor(ChatChannel.System));
    }

    /// <summary>/me action line added to the local log.</summary>
    public static void AddEmote(string text)
    {
        Append(ChatChannel.Emote, "", text, ChannelColor(ChatChannel.Emote));
    }

    public static void Append(ChatChannel ch, string from, string text, Color color)
    {
        // A null sender or text is stored as an empty string, so readers of the log never see
        // null.
        _log.Add(new ChatLine
        {
            Channel = ch,
            From = from ?? "",
            Text = text ?? "",
            Time = Time.unscaledTime,
            Color = color,
        });
        // The oldest lines go first: adding the 81st line removes the line at index 0.
        while (_log.Count > MaxLogLines)
            _log.RemoveAt(0);
        // Subscribers run synchronously after trimming, so they see the final, capped list.
        OnLogChanged?.Invoke();
    }

    public static Color ChannelColor(ChatChannel ch)
    {
        switch (ch)
        {
            case ChatChannel.Say: return new Color(1f, 1f, 1f);          // white
            case ChatChannel.Yell: return new Color(1f, 0.45f, 0.25f);    // orange/red
            case ChatChannel.Party: return new Color(0.45f, 0.75f, 1f);   // blue
            case ChatChannel.System: return new Color(1f, 0.92f, 0.35f);  // yellow
            case ChatChannel.Whisper: return new Color(1f, 0.55f, 1f);    // magenta
            case ChatChannel.Global: return new Color(1f, 0.82f, 0.35f);  // gold
            case ChatChannel.Emote: return new Color(1f, 0.55f, 0.15f);   // dark orange
            default: return Color.white;
        }
    }
}
