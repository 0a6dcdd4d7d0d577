/*
 * Builds a chat panel at runtime from HudUi helpers: a channel label, a row of four channel tabs,
 * a log area and an input field. While enabled, the panel listens to PlayerChat and redraws the
 * newest log entries on each notification. Plain text is sent through the owning
 * NetworkPlayerController on the current channel. Lines starting with a slash are parsed as
 * commands that switch channel, dance, or pass on to PlayerSocialUI. The chosen channel is written
 * back to PlayerChat so the next Build starts on it, and until Build runs the refresh, focus and
 * submit paths return early.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>Chat venster: tabs Say / Yell / Global / Party (formele kanalen).</summary>
public class HudChatPanel : MonoBehaviour
{
    private Text _log;
    private InputField _input;
    private Text _channelLabel;
    /// <summary>
    /// Cleared and reused on every refresh rather than created anew, with 2048 characters of
    /// initial capacity.
    /// </summary>
    private readonly StringBuilder _sb = new StringBuilder(2048);
    private ChatChannel _channel;
    private NetworkPlayerController _self;
    /// <summary>
    /// Build and OnEnable both call Subscribe, so this flag keeps OnLog from being registered
    /// twice.
    /// </summary>
    private bool _subscribed;

    public bool IsFocused => _input != null && _input.isFocused;

    public void Build(NetworkPlayerController self)
    {
        _self = self;
        // Starts on whatever channel was last picked, by tab or slash command.
        _channel = PlayerChat.LastChannel;

        var theme = HudTheme.Current;
        var rt = GetComponent<RectTransform>();
        rt.sizeDelta = new Vector2(420f, 200f);

        HudUi.Image(rt, "Bg", theme.panelBg, true);

        _channelLabel = HudUi.Text(rt, "Channel", "Say", 12,
            theme.accent, TextAnchor.UpperLeft, false);
        // The large bottom margin keeps the label in a strip along the panel's top, above the tabs.
        StretchMargins(_channelLabel.GetComponent<RectTransform>(), 8f, 178f, 8f, 4f);

        var tabsRt = HudUi.Root(rt, "Tabs");
        tabsRt.anchorMin = new Vector2(0f, 1f);
        tabsRt.anchorMax = new Vector2(1f, 1f);
        tabsRt.pivot = new Vector2(0.5f, 1f);
        // With stretched anchors, the -16 width makes the row 8 px narrower on each side, and the
        // -22 y places its top edge 22 px below the panel's top.
        tabsRt.sizeDelta = new Vector2(-16f, 24f);
        tabsRt.anchoredPosition = new Vector2(0f, -22f);
        var row = tabsRt.gameObject.AddComponent<HorizontalLayoutGroup>();
        row.spacing = 4f;
        row.childForceExpandWidth = false;
        row.childForceExpandHeight = true;

        AddTab(tabsRt, "Say", ChatChannel.Say);
        AddTab(tabsRt, "Yell", ChatChannel.Yell);
        AddTab(tabsRt, "Global", ChatChannel.Global);
        AddTab(tabsRt, "Party", ChatChannel.Party);

        _log = HudUi.Text(rt, "Log", "", 12, theme.textPrimary, TextAnchor.LowerLeft, false);
        // The 36 px bottom margin clears the input strip, which spans 6 to 34 px from the bottom.
        StretchMargins(_log.GetComponent<RectTransform>(), 8f, 36f, 8f, 36f);
        _log.horizontalOverflow = HorizontalWrapMode.Wrap;
        _log.verticalOverflow = VerticalWrapMode.Truncate;

        var inputWrap = HudUi.Root(rt, "InputWrap");
        inputWrap.anchorMin = new Vector2(0f, 0f);
        inputWrap.anchorMax = new Vector2(1f, 0f);
        inputWrap.pivot = new Vector2(0.5f, 0f);
        inputWrap.sizeDelta = new Vector2(-16f, 28f);
        inputWrap.anchoredPosition = new Vector2(0f, 6f);

        _input = HudUi.Input(inputWrap, "Input", "Enter message…");
        HudUi.Stretch(_input.GetComponent<RectTransform>());
        // The submitted string is ignored because Submit reads and clears _input.text itself.
        _input.onSubmit.AddListener(_ => Submit());

        Subscribe();
        RefreshLog();
    }

    private void AddTab(RectTransform parent, string label, ChatChannel ch)
    {
        var tabRt = HudUi.Root(parent, label);
        var le = tabRt.gameObject.AddComponent<LayoutElement>();
        le.preferredWidth = 52f;
        le.preferredHeight = 22f;
        HudUi.Button(tabRt, "Btn", label, new Color(0.18f, 0.16f, 0.14f, 0.95f), () =>
        {
            _channel = ch;
            PlayerChat.SetLastChannel(ch);
            UpdateChannelLabel();
        });
        // Finds the button by the "Btn" name it was given above and stretches it over the tab
        // cell.
        HudUi.Stretch(tabRt.Find("Btn") as RectTransform);
    }

    /// <summary>
    /// Margins run left, bottom, right, top; for example, 8, 36, 8, 36 on a 420x200 panel leaves a
    /// 404x128 rect.
    /// </summary>
    private static void StretchMargins(RectTransform rt, float l, float b, float r, float t)
    {
        rt.anchorMin = Vector2.zero;
        rt.anchorMax = Vector2.one;
        rt.offsetMin = new Vector2(l, b);
        rt.offsetMax = new Vector2(-r, -t);
    }

    private void OnEnable() => Subscribe();
    private void OnDisable()
    {
        if (_subscribed)
        {
            PlayerChat.Unsubscribe(OnLog);
            _subscribed = false;
        }
    }

    private void Subscribe()
    {
        if (_subscribed) return;
        PlayerChat.Subscribe(OnLog);
        _subscribed = true;
    }

    private void OnLog() => RefreshLog();

    private void UpdateChannelLabel()
    {
        if (_channelLabel != null)
            _channelLabel.text = ChatChannelInfo.DisplayName(_channel);
    }

    private void RefreshLog()
    {
        if (_log == null) return;
        _sb.Clear();
        var lines = PlayerChat.Log;
        // Only the last 14 entries are shown; with 20 entries, start is 6 and entries 6 to 19 are
        // drawn.
        int start = Mathf.Max(0, lines.Count - 14);
        for (int i = start; i < lines.Count; i++)
        {
            var item = lines[i];
            // Emotes are drawn whole in fixed orange with no prefix or sender, which needs
            // supportRichText set below.
            if (item.Channel == ChatChannel.Emote)
            {
                _sb.Append("<color=#FF8C26>");
                _sb.Append(item.Text);
                _sb.Append("</color>\n");
                continue;
            }
            var prefix = ChatChannelInfo.LogPrefix(item.Channel);
            if (!string.IsNullOrEmpty(prefix))
            {
                _sb.Append(prefix);
                _sb.Append(' ');
            }
            if (!string.IsNullOrEmpty(item.From))
            {
                _sb.Append('[');
                _sb.Append(item.From);
                _sb.Append("]: ");
            }
            _sb.Append(item.Text);
            _sb.Append('\n');
        }
        _log.supportRichText = true;
        _log.text = _sb.ToString();
        UpdateChannelLabel();
    }

    public void FocusInput()
    {
        if (_input == null) return;
        _input.ActivateInputField();
        _input.Select();
    }

    public void Submit()
    {
        if (_input == null) return;
        // Null text counts as empty, and the field is cleared even when the message is blank or a
        // command.
        var msg = (_input.text ?? "").Trim();
        _input.text = "";
        if (string.IsNullOrEmpty(msg)) return;

        if (msg.StartsWith("/"))
        {
            HandleSlash(msg);
            return;
        }
        // With no owning controller, the message is dropped without feedback.
        _self?.SendChat(_channel, msg);
    }

    private void HandleSlash(string msg)
    {
        // For "/y hello there", sp is 2, cmd is "/y" and rest is "hello there"; for "/dance", sp
        // is -1 and the whole line is the command.
        int sp = msg.IndexOf(' ');
        string cmd = (sp > 0 ? msg.Substring(0, sp) : msg).ToLowerInvariant();
        string rest = sp > 0 ? msg.Substring(sp + 1).Trim() : "";

        if (ChatChannelInfo.TryResolveSlash(cmd, out var ch, out var label))
        {
            _channel = ch;
            PlayerChat.SetLastChannel(ch);
            UpdateChannelLabel();
            // A bare channel command only switches channel and posts a local notice naming it.
            if (!string.IsNullOrEmpty(rest))
                _self?.SendChat(ch, rest);
            else
                PlayerChat.AddLocalSystem("Kanaal: " + label);
            return;
        }
        if (cmd == "/dance")
        {
            _self?.RequestDance();
            return;
        }
        // The party, duel and inspect commands are the social UI's; it reports unknown ones.
        PlayerSocialUI social = _self != null ? _self.GetComponent<PlayerSocialUI>() : null;
        if (social != null)
        {
            // The whole original line is passed on, not the lowercased command.
            social.HandleSlash(msg);
            return;
        }
        PlayerChat.AddLocalSystem("Onbekend commando: " + cmd);
    }
}
