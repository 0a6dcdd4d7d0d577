using UnityEngine;

/// <summary>
/// A chat line floating above the player for a few seconds (IMGUI), tinted by its channel.
/// </summary>
public class PlayerChatBubble : MonoBehaviour
{
    private const float ShowSeconds = 5f;
    private const float HeightOffset = 2.7f;

    private string _text;
    private Color _color;
    private float _until;

    /// <summary>Shows the line, replacing any earlier one.</summary>
    public void Show(string message, ChatChannel ch)
    {
        if (string.IsNullOrEmpty(message))
            return;
        _text = message;
        _color = PlayerChat.ChannelColor(ch);
        // Unscaled time lets the bubble expire while the game is paused.
        _until = Time.unscaledTime + ShowSeconds;
    }

    private void OnGUI()
    {
        if (Time.unscaledTime >= _until || Camera.main == null)
            return;
        Vector3 sp = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * HeightOffset);
        if (sp.z < 0.1f)
            return;
        // The 240x40 box sits just above the projected point.
        var r = new Rect(sp.x - 120f, Screen.height - sp.y - 40f, 240f, 40f);
        GuiUtil.DrawRect(r, new Color(0f, 0f, 0f, 0.55f));
        GuiUtil.LabelOutlined(r, _text, 13, TextAnchor.MiddleCenter, _color, Color.black);
    }
}
