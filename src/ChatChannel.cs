/// <summary>Chat channel a line is sent on.</summary>
public enum ChatChannel
{
    Say,
    Yell,
    Party,
    Global,
    Whisper,
    System,
    Emote
}
