/*
 * Draws the local player's social overlay with immediate-mode GUI: a chat panel with channel tabs
 * and slash commands, party and duel invite popups, duel countdown labels, a right-click player
 * menu and an inspect window. Update handles keyboard input each frame and OnGUI draws the panels;
 * non-owned player objects draw nothing, and their component is disabled on its first Update. The
 * camera's RightClickReleased event feeds TryOpenContextMenu, which picks a player by raycast or
 * by screen distance. The open flags _chatOpen, _menuOpen and _inspectOpen are folded into the
 * static BlocksWorldInput on each state change. PlayerParty keeps the pending party invite as
 * static state, with -1 meaning none.
 */
using FishNet.Connection;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Zichtbare party invite (Y/N).
/// </summary>
public static class PlayerParty
{
    /// <summary>
    /// A value of -1 means no invite is pending; Update and DrawInvitePopup test for &gt;= 0, so
    /// any non-negative client id shows the popup and sends Y/N to the party.
    /// </summary>
    public static int PendingInviteFromClientId { get; set; } = -1;
    public static string PendingInviteFromName { get; set; } = "";

    /// <summary>
    /// Only the id decides whether an invite is pending; the name is display text for the popup.
    /// </summary>
    public static void ClearPending()
    {
        PendingInviteFromClientId = -1;
        PendingInviteFromName = "";
    }
}

/// <summary>
/// Chat met kanalen, duel-popup, right-click menu, inspect.
/// </summary>
public class PlayerSocialUI : MonoBehaviour
{
    /// <summary>
    /// The chat panel is anchored bottom-left by DrawChat, and DrawChannelHint uses ChatHeight to
    /// place its hint just above the panel.
    /// </summary>
    private const float ChatWidth = 420f;
    private const float ChatHeight = 180f;
    /// <summary>
    /// The number of newest log entries DrawChat draws.
    /// </summary>
    private const int VisibleLines = 12;

    private TargetingSystem _targeting;
    private NetworkPlayerController _self;
    private bool _chatOpen;
    /// <summary>
    /// The channel used for plain messages; it is seeded from PlayerChat.LastChannel and written
    /// back whenever a tab or slash command changes it.
    /// </summary>
    private ChatChannel _channel;
    private string _draft = "";

    private bool _menuOpen;
    /// <summary>
    /// Stored in GUI coordinates (top-left origin), converted from the camera event's screen
    /// position.
    /// </summary>
    private Vector2 _menuPos;
    private NetworkPlayerController _menuTarget;

    private bool _inspectOpen;
    private NetworkPlayerController _inspectTarget;

    private ThirdPersonCamera _camera;
    /// <summary>
    /// Keeps the right-click handler from being added twice to the same camera.
    /// </summary>
    private bool _subscribedCamera;

    /// <summary>
    /// Each place that closes a panel recomputes this as the OR of the panels still open; while the
    /// canvas chat is focused, Update forces it true.
    /// </summary>
    public static bool BlocksWorldInput { get; private set; }

    /// <summary>
    /// Closes at most one panel per call, checking chat first, then inspect, then the menu, and
    /// returns false only when none was open. Example: with chat and menu open, the first call
    /// closes chat but keeps BlocksWorldInput true because of the menu; the second call closes the
    /// menu.
    /// </summary>
    public bool TryCloseEscapeUi()
    {
        if (_chatOpen)
        {
            _chatOpen = false;
            _draft = "";
            BlocksWorldInput = _menuOpen || _inspectOpen;
            return true;
        }
        if (_inspectOpen)
        {
            _inspectOpen = false;
            BlocksWorldInput = _menuOpen;
            return true;
        }
        if (_menuOpen)
        {
            _menuOpen = false;
            BlocksWorldInput = _inspectOpen;
            return true;
        }
        return false;
    }

    /// <summary>
    /// Both components are looked up on the same GameObject and may be null; the later code checks
    /// them before use.
    /// </summary>
    private void Awake()
    {
        _targeting = GetComponent<TargetingSystem>();
        _self = GetComponent<NetworkPlayerController>();
        _channel = PlayerChat.LastChannel;
    }

    /// <summary>
    /// The camera may not be found here; Update keeps retrying until it is.
    /// </summary>
    private void OnEnable()
    {
        PlayerChat.Subscribe(OnLog);
        TrySubscribeCamera();
    }

    private void OnDisable()
    {
        PlayerChat.Unsubscribe(OnLog);
        UnsubscribeCamera();
    }

    private void OnLog()
    {
    }

    /// <summary>
    /// Camera.main may not exist yet when the component is enabled; Update calls this every frame
    /// until a ThirdPersonCamera is found, and again once that camera is destroyed.
    /// </summary>
    private void TrySubscribeCamera()
    {
        // Returns early when the handler is already attached to a camera that still exists.
        if (_subscribedCamera && _camera != null) return;
        var cam = Camera.main;
        // Unity's overloaded null check also treats a destroyed camera or a missing
        // ThirdPersonCamera as null.
        _camera = cam != null ? cam.GetComponent<ThirdPersonCamera>() : null;
        if (_camera == null) return;
        _camera.RightClickReleased += OnCameraRightClickReleased;
        _subscribedCamera = true;
    }

    private void UnsubscribeCamera()
    {
        // The handler is removed and the state is reset only while the camera still exists.
        if (!_subscribedCamera || _camera == null) return;
        _camera.RightClickReleased -= OnCameraRightClickReleased;
        _subscribedCamera = false;
        _camera = null;
    }

    /// <summary>
    /// screenPos is in screen coordinates with a bottom-left origin.
    /// </summary>
    private void OnCameraRightClickReleased(Vector2 screenPos)
    {
        TryOpenContextMenu(screenPos);
    }

    private void Update()
    {
        // Remote copies of players carry this component too; turning it off on a non-owner leaves
        // input and drawing to the local player's instance.
        if (_self != null && !_self.IsOwner)
        {
            enabled = false;
            return;
        }

        // Also runs again after the subscribed camera has been destroyed.
        if (!_subscribedCamera || _camera == null)
            TrySubscribeCamera();

        var kb = Keyboard.current;
        // Without a keyboard, every input step below is skipped, including closing chat.
        if (kb == null) return;

        // Party invite (Y / N) when nothing else is capturing: neither this chat nor a focused
        // canvas chat.
        bool typing = _chatOpen || (HudController.Instance != null && HudController.Instance.ChatFocused);
        // The party invite takes priority: with both an invite and a duel pending, Y or N answers
        // only the invite, which matches DrawDuelPopup hiding the duel popup.
        if (PlayerParty.PendingInviteFromClientId >= 0 && !typing)
        {
            if (kb.yKey.wasPressedThisFrame) _self?.AcceptInvite();
            if (kb.nKey.wasPressedThisFrame) _self?.DeclineInvite();
        }
        else if (PlayerDuel.PendingDuelFromClientId >= 0 && !typing)
        {
            if (kb.yKey.wasPressedThisFrame) _self?.AcceptDuel();
            if (kb.nKey.wasPressedThisFrame) _self?.DeclineDuel();
        }

        // While chat is open only Escape and Enter are handled, and the return skips the rest of
        // Update.
        if (_chatOpen)
        {
            BlocksWorldInput = true;
            // Escape discards the draft without sending it.
            if (kb.escapeKey.wasPressedThisFrame)
            {
                _chatOpen = false;
                _draft = "";
                BlocksWorldInput = _menuOpen || _inspectOpen;
                return;
            }
            // SubmitChat closes chat even when the text is empty.
            if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame)
                SubmitChat();
            return;
        }

        // With chat closed the flag follows the open panels, and a focused canvas chat then forces
        // it true.
        BlocksWorldInput = _menuOpen || _inspectOpen;

        if (HudController.Instance != null && HudController.Instance.ChatFocused)
            BlocksWorldInput = true;

        if (kb.enterKey.wasPressedThisFrame || kb.numpadEnterKey.wasPressedThisFrame)
        {
            // When the canvas HUD is active, Enter does not open this chat, and the early return
            // skips Escape and mouse handling for that frame.
            if (HudController.IsCanvasHudActive)
                return;
            _chatOpen = true;
            _draft = "";
            _channel = PlayerChat.LastChannel;
            BlocksWorldInput = true;
            return;
        }

        // Each press closes one panel, inspect before menu; BlocksWorldInput catches up on the
        // next Update.
        if (kb.escapeKey.wasPressedThisFrame)
        {
            if (_inspectOpen) _inspectOpen = false;
            else if (_menuOpen) _menuOpen = false;
        }

        var mouse = Mouse.current;
        // Holding the right button while the camera is in look mode closes the menu, so turning
        // the view dismisses it.
        if (_menuOpen && mouse != null && mouse.rightButton.isPressed && _camera != null && _camera.IsLooking)
        {
            _menuOpen = false;
            BlocksWorldInput = _inspectOpen;
        }
    }

    /// <summary>
    /// While chat is open the click is ignored; clicking empty space or the player's own character
    /// closes the menu instead.
    /// </summary>
    private void TryOpenContextMenu(Vector2 screenPos)
    {
        if (_chatOpen) return;

        var target = PickPlayer(screenPos);
        if (target == null || target.IsOwner)
        {
            _menuOpen = false;
            return;
        }

        var hp = target.GetComponent<Health>();
        // Selecting the player as the current target also makes /invite, /duel and /inspect act on
        // the same player.
        if (hp != null && _targeting != null)
            _targeting.SetTarget(hp);

        _menuTarget = target;
        // Flips the y axis for GUI drawing: on a 1080-pixel-high screen, a click at y = 100 puts
        // the menu top at y = 980.
        _menuPos = new Vector2(screenPos.x, Screen.height - screenPos.y);
        _menuOpen = true;
        // Opening the menu closes any inspect window.
        _inspectOpen = false;
    }

    /// <summary>
    /// Picks a non-owned player in two passes: first the nearest ray hit within 80 units, triggers
    /// included, whose collider has a NetworkPlayerController parent; failing that, the player
    /// whose point one unit above its origin projects closest to the click, within 36 pixels.
    /// </summary>
    private NetworkPlayerController PickPlayer(Vector2 screenPos)
    {
        var cam = Camera.main;
        if (cam == null) return null;

        var ray = cam.ScreenPointToRay(screenPos);
        var hits = Physics.RaycastAll(ray, 80f, ~0, QueryTriggerInteraction.Collide);
        // RaycastAll returns hits in no set order, so they are sorted by distance to find the
        // nearest first.
        System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
        foreach (var h in hits)
        {
            var p = h.collider.GetComponentInParent<NetworkPlayerController>();
            if (p != null && !p.IsOwner) return p;
        }

        NetworkPlayerController best = null;
        // Example: a player projected at (510, 300) for a click at (500, 300) gives d = 10, under
        // the 36-pixel limit, so it is kept unless another player is closer.
        float bestDist = 36f;
        var players = Object.FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
        foreach (var p in players)
        {
            if (p == null || p.IsOwner) continue;
            var world = p.transform.position + Vector3.up * 1f;
            var sp = cam.WorldToScreenPoint(world);
            // Points behind the camera project with negative z; the 0.1 cut skips them and points
            // right at the camera.
            if (sp.z < 0.1f) continue;
            var d = Vector2.Distance(screenPos, new Vector2(sp.x, sp.y));
            if (d < bestDist)
            {
                bestDist = d;
                best = p;
            }
        }
        return best;
    }

    /// <summary>
    /// Chat is closed and the draft cleared before any check, so submitting empty or
    /// whitespace-only text just closes the input.
    /// </summary>
    private void SubmitChat()
    {
        var text = (_draft ?? "").Trim();
        _chatOpen = false;
        _draft = "";
        BlocksWorldInput = _menuOpen || _inspectOpen;

        // With no local player controller the text is discarded.
        if (string.IsNullOrEmpty(text) || _self == null)
            return;

        if (text.StartsWith("/"))
        {
            HandleSlash(text);
            return;
        }

        _self.SendChat(_channel, text);
    }

    /// <summary>
    /// Splits raw text into a lowercased command and a trimmed remainder at the first run of
    /// spaces: "/P hello there" gives cmd "/p" and rest "hello there". Channel commands are tried
    /// before the fixed command list.
    /// </summary>
    public void HandleSlash(string raw)
    {
        var parts = raw.Split(new[] { ' ' }, 2, System.StringSplitOptions.RemoveEmptyEntries);
        var cmd = parts[0].ToLowerInvariant();
        var rest = parts.Length > 1 ? parts[1].Trim() : "";

        // A channel command switches both the local and the shared last channel; with trailing
        // text it sends that text on the new channel, otherwise it prints a local system line
        // naming the channel.
        if (ChatChannelInfo.TryResolveSlash(cmd, out var ch, out var label))
        {
            _channel = ch;
            PlayerChat.SetLastChannel(ch);
            if (!string.IsNullOrEmpty(rest))
                _self.SendChat(ch, rest);
            else
                PlayerChat.AddLocalSystem("Kanaal: " + label);
            return;
        }

        // Target-based commands use the targeting system's current target; any other command
        // prints a local system message with the command.
        switch (cmd)
        {
            case "/invite":
                InviteCurrentTarget();
                break;
            case "/leave":
                _self.LeaveParty();
                break;
            case "/duel":
                DuelCurrentTarget();
                break;
            case "/forfeit":
                _self.ForfeitDuel();
                break;
            case "/inspect":
                OpenInspect(CurrentTargetPlayer());
                break;
            case "/dance":
                _self.RequestDance();
                break;
            default:
                PlayerChat.AddLocalSystem("Onbekend commando: " + cmd);
                break;
        }
    }

    /// <summary>
    /// Returns null when there is no target or when the targeted Health has no
    /// NetworkPlayerController.
    /// </summary>
    private NetworkPlayerController CurrentTargetPlayer()
    {
        if (_targeting == null || _targeting.CurrentTarget == null) return null;
        return _targeting.CurrentTarget.GetComponent<NetworkPlayerController>();
    }

    private void InviteCurrentTarget()
    {
        // With no player targeted, a local system line is shown and no invite is sent.
        var t = CurrentTargetPlayer();
        if (t == null)
        {
            PlayerChat.AddLocalSystem("Geen speler geselecteerd.");
            return;
        }
        _self.InviteTarget(t);
    }

    private void DuelCurrentTarget()
    {
        // As with invites, no target means a local system line and no request.
        var t = CurrentTargetPlayer();
        if (t == null)
        {
            PlayerChat.AddLocalSystem("Geen speler geselecteerd.");
            return;
        }
        _self.RequestDuel(t);
    }

    /// <summary>
    /// Opening inspect closes the context menu; a null target only prints a local system line.
    /// </summary>
    private void OpenInspect(NetworkPlayerController target)
    {
        if (target == null)
        {
            PlayerChat.AddLocalSystem("Geen speler om te inspecteren.");
            return;
        }
        _inspectTarget = target;
        _inspectOpen = true;
        _menuOpen = false;
    }

    private void OnGUI()
    {
        if (_self != null && !_self.IsOwner) return;

        // The built-in chat panel and hint are drawn only when the canvas HUD is not active;
        // popups, timers, menu and inspect are drawn in either case.
        if (!HudController.IsCanvasHudActive)
        {
            DrawChat();
            DrawChannelHint();
        }
        DrawInvitePopup();
        DrawDuelPopup();
        DrawDuelTimers();
        DrawContextMenu();
        DrawInspect();
    }

    private void DrawChannelHint()
    {
        var label = ChatChannelInfo.DisplayName(_channel);
        GuiUtil.LabelOutlined(
            new Rect(12f, Screen.height - ChatHeight - 28f, ChatWidth, 20f),
            "Chat [" + label + "] — Enter · /s /y /1 /p",
            12, TextAnchor.MiddleLeft,
            new Color(0.75f, 0.8f, 0.9f), Color.black);
    }

    /// <summary>
    /// The panel sits 8 pixels above the bottom edge and darkens while chat is open (0.72 alpha
    /// instead of 0.45).
    /// </summary>
    private void DrawChat()
    {
        const float x = 12f;
        float y = Screen.height - ChatHeight - 8f;
        var panel = new Rect(x, y, ChatWidth, ChatHeight);

        GuiUtil.DrawRect(panel, new Color(0f, 0f, 0f, _chatOpen ? 0.72f : 0.45f));

        var log = PlayerChat.Log;
        // Example: with 20 log entries, start = 8 and entries 8 through 19 are drawn, newest at
        // the bottom.
        int start = Mathf.Max(0, log.Count - VisibleLines);
        float lineH = 14f;
        float ty = panel.y + 6f;
        for (int i = start; i < log.Count; i++)
        {
            var line = log[i];
            string text;
            // Emote lines show their text unchanged; other lines get the channel prefix, plus the
            // sender in brackets when From is not empty.
            if (line.Channel == ChatChannel.Emote)
            {
                text = line.Text;
            }
            else
            {
                var prefix = ChatChannelInfo.LogPrefix(line.Channel);
                text = string.IsNullOrEmpty(line.From) ? prefix + " " + line.Text : prefix + " [" + line.From + "]: " + line.Text;
            }
            // A style is built for each line so each line can have its own text colour.
            var st = new GUIStyle(GUI.skin.label)
            {
                fontSize = 12,
                wordWrap = true,
                alignment = TextAnchor.UpperLeft
            };
            st.normal.textColor = line.Color;
            GUI.Label(new Rect(panel.x + 8f, ty, panel.width - 16f, 28f), text, st);
            ty += lineH + 2f;
        }

        float tabY = panel.yMax - 28f;
        ChannelTab(new Rect(panel.x + 6f, tabY, 42f, 22f), "Say", ChatChannel.Say);
        ChannelTab(new Rect(panel.x + 50f, tabY, 42f, 22f), "Yell", ChatChannel.Yell);
        ChannelTab(new Rect(panel.x + 94f, tabY, 48f, 22f), "Global", ChatChannel.Global);
        ChannelTab(new Rect(panel.x + 144f, tabY, 48f, 22f), "Party", ChatChannel.Party);

        if (_chatOpen)
        {
            // Naming the field and focusing it on each GUI call keeps keyboard focus in it while
            // chat is open; input is limited to 180 characters.
            GUI.SetNextControlName("ArenaChatInput");
            _draft = GUI.TextField(new Rect(panel.x + 198f, tabY, panel.width - 258f, 22f), _draft, 180);
            GUI.FocusControl("ArenaChatInput");
            if (GUI.Button(new Rect(panel.xMax - 54f, tabY, 48f, 22f), "Send"))
                SubmitChat();
        }
    }

    /// <summary>
    /// Highlights the selected channel's button, restores the previous background colour so later
    /// controls are unaffected, and on click updates both the local and the shared last channel.
    /// </summary>
    private bool ChannelTab(Rect r, string label, ChatChannel ch)
    {
        bool selected = _channel == ch;
        var prev = GUI.backgroundColor;
        if (selected) GUI.backgroundColor = new Color(0.35f, 0.55f, 0.9f, 1f);
        bool clicked = GUI.Button(r, label);
        GUI.backgroundColor = prev;
        if (clicked)
        {
            _channel = ch;
            PlayerChat.SetLastChannel(ch);
        }
        return clicked;
    }

    private void DrawInvitePopup()
    {
        if (PlayerParty.PendingInviteFromClientId < 0) return;

        // The x offset is 180, half of the 360-pixel width, so the popup is centred horizontally.
        var panel = new Rect(Screen.width * 0.5f - 180f, 80f, 360f, 90f);
        GuiUtil.DrawRect(panel, new Color(0.05f, 0.08f, 0.14f, 0.95f));
        GuiUtil.LabelOutlined(
            new Rect(panel.x, panel.y + 8f, panel.width, 28f),
            PlayerParty.PendingInviteFromName + " nodigt je uit voor een party",
            15, TextAnchor.MiddleCenter, Color.white, Color.black);

        // These buttons call the same methods as the Y and N keys in Update.
        if (GUI.Button(new Rect(panel.x + 40f, panel.y + 48f, 120f, 28f), "Accept (Y)"))
            _self?.AcceptInvite();
        if (GUI.Button(new Rect(panel.x + 200f, panel.y + 48f, 120f, 28f), "Decline (N)"))
            _self?.DeclineInvite();
    }

    private void DrawDuelPopup()
    {
        if (PlayerDuel.PendingDuelFromClientId < 0) return;
        if (PlayerParty.PendingInviteFromClientId >= 0) return; // party wins visually

        var panel = new Rect(Screen.width * 0.5f - 180f, 80f, 360f, 90f);
        GuiUtil.DrawRect(panel, new Color(0.14f, 0.06f, 0.05f, 0.95f));
        GuiUtil.LabelOutlined(
            new Rect(panel.x, panel.y + 8f, panel.width, 28f),
            PlayerDuel.PendingDuelFromName + " daagt je uit tot een duel",
            15, TextAnchor.MiddleCenter, new Color(1f, 0.75f, 0.4f), Color.black);

        if (GUI.Button(new Rect(panel.x + 40f, panel.y + 48f, 120f, 28f), "Accept (Y)"))
            _self?.AcceptDuel();
        if (GUI.Button(new Rect(panel.x + 200f, panel.y + 48f, 120f, 28f), "Decline (N)"))
            _self?.DeclineDuel();
    }

    /// <summary>
    /// Each label shows only above 0.05 seconds and rounds up, so 2.3 seconds left reads as 3.
    /// </summary>
    private void DrawDuelTimers()
    {
        if (PlayerDuel.LocalCountdownSecondsLeft > 0.05f)
        {
            int n = Mathf.CeilToInt(PlayerDuel.LocalCountdownSecondsLeft);
            GuiUtil.LabelOutlined(
                new Rect(0f, Screen.height * 0.28f, Screen.width, 48f),
                string.Format("DUEL {0}", n),
                36, TextAnchor.MiddleCenter,
                new Color(1f, 0.9f, 0.35f), Color.black);
        }

        if (PlayerDuel.LocalForfeitSecondsLeft > 0.05f)
        {
            int s = Mathf.CeilToInt(PlayerDuel.LocalForfeitSecondsLeft);
            GuiUtil.LabelOutlined(
                new Rect(0f, Screen.height * 0.36f, Screen.width, 36f),
                string.Format("Return to duel flag — {0}s or forfeit", s),
                22, TextAnchor.MiddleCenter,
                new Color(1f, 0.35f, 0.25f), Color.black);
        }
    }

    private void DrawContextMenu()
    {
        if (!_menuOpen || _menuTarget == null) return;

        float w = 160f, h = 120f;
        var panel = new Rect(_menuPos.x, _menuPos.y, w, h);
        // Clamps the menu on screen: at _menuPos.x = 1850 on a 1920-pixel-wide screen, xMax 2010
        // exceeds the width, so x becomes 1756.
        if (panel.xMax > Screen.width) panel.x = Screen.width - w - 4f;
        if (panel.yMax > Screen.height) panel.y = Screen.height - h - 4f;

        GuiUtil.DrawRect(panel, new Color(0.06f, 0.07f, 0.1f, 0.96f));

        GuiUtil.LabelOutlined(
            new Rect(panel.x, panel.y + 4f, panel.width, 22f),
            _menuTarget.DisplayName,
            13, TextAnchor.MiddleCenter, new Color(1f, 0.9f, 0.5f), Color.black);

        // OpenInspect closes the menu itself; the invite and duel buttons close it explicitly.
        if (GUI.Button(new Rect(panel.x + 8f, panel.y + 30f, panel.width - 16f, 24f), "Inspect"))
            OpenInspect(_menuTarget);

        if (GUI.Button(new Rect(panel.x + 8f, panel.y + 56f, panel.width - 16f, 24f), "Invite to Party"))
        {
            _self?.InviteTarget(_menuTarget);
            _menuOpen = false;
        }

        if (GUI.Button(new Rect(panel.x + 8f, panel.y + 82f, panel.width - 16f, 24f), "Duel"))
        {
            _self?.RequestDuel(_menuTarget);
            _menuOpen = false;
        }

        // Any mouse press outside the menu closes it; buttons inside were handled earlier in this
        // call.
        var e = Event.current;
        if (e != null && e.type == EventType.MouseDown && !panel.Contains(e.mousePosition))
            _menuOpen = false;
    }

    private void DrawInspect()
    {
        if (!_inspectOpen || _inspectTarget == null) return;

        float w = 380f, h = 340f;
        // The window is centred on screen and a 4-pixel accent bar is drawn along its top edge.
        var panel = new Rect((Screen.width - w) * 0.5f, (Screen.height - h) * 0.5f, w, h);
        GuiUtil.DrawRect(panel, new Color(0.05f, 0.05f, 0.08f, 0.94f));
        GuiUtil.DrawRect(new Rect(panel.x, panel.y, panel.width, 4f), new Color(0.95f, 0.8f, 0.3f));

        GuiUtil.LabelOutlined(
            new Rect(panel.x, panel.y + 12f, panel.width, 28f),
            "Inspect",
            20, TextAnchor.MiddleCenter, new Color(1f, 0.92f, 0.55f), Color.black);

        string name = _inspectTarget.DisplayName;
        string race = _inspectTarget.Race.ToString();
        string cls = PlayerClassInfo.DisplayName(_inspectTarget.Class);
        string faction = FactionRules.DisplayName(_inspectTarget.Faction);
        // Any role other than Healer is shown as DPS.
        string role = PlayerClassInfo.ToRole(_inspectTarget.Class) == ClassRole.Healer ? "Healer" : "DPS";
        string party = _inspectTarget.InParty
            ? (_inspectTarget.IsPartyLeader ? string.Format("Party leader (id {0})", _inspectTarget.PartyId) : string.Format("In party (id {0})", _inspectTarget.PartyId))
            : "Niet in een party";
        string duel = _inspectTarget.DuelState == PlayerDuel.DuelState.None ? "Niet aan het duelleren" : string.Format("Duel: {0}", _inspectTarget.DuelState);

        var hp = _inspectTarget.GetComponent<Health>();
        string hpLine = hp != null ? string.Format("HP  {0:0}/{1:0}", hp.Current, hp.Max) : "HP  —";
        // Shows -1 when the target has no owning connection.
        int clientId = _inspectTarget.Owner != null ? _inspectTarget.Owner.ClientId : -1;
        // Shows 0 when there is no local player controller.
        float dist = _self != null ? Vector3.Distance(_self.transform.position, _inspectTarget.transform.position) : 0f;
        string elo = "Rating  —";
        // Rating and gold come from the first roster entry whose display name equals the target's
        // name; with no match the dash stays.
        var roster = CharacterRoster.GetAll();
        if (roster != null)
        {
            foreach (var slot in roster)
            {
                if (slot == null || slot.displayName != name) continue;
                elo = string.Format("2v2 Rating  {0}   ·   Gold  {1}", slot.elo, slot.gold);
                break;
            }
        }

        GuiUtil.LabelOutlined(
            new Rect(panel.x + 24f, panel.y + 52f, panel.width - 48f, 220f),
            name + "\n" +
            race + "  ·  " + cls + "  (" + role + ")\n" +
            "Faction  " + faction + "\n" +
            hpLine + "\n" +
            party + "\n" +
            duel + "\n" +
            elo + "\n" +
            string.Format("Afstand  {0:0.0}m   ·   Client #{1}\n\n", dist, clientId) +
            "Gear/talents volgen later.",
            14, TextAnchor.UpperLeft, new Color(0.9f, 0.92f, 0.98f), Color.black);

        // Close only hides the window; the invite and duel buttons below leave it open.
        if (GUI.Button(new Rect(panel.xMax - 90f, panel.y + 10f, 70f, 26f), "Close"))
            _inspectOpen = false;

        if (GUI.Button(new Rect(panel.x + 24f, panel.yMax - 44f, 120f, 28f), "Invite"))
            _self?.InviteTarget(_inspectTarget);
        if (GUI.Button(new Rect(panel.x + 160f, panel.yMax - 44f, 120f, 28f), "Duel"))
            _self?.RequestDuel(_inspectTarget);
    }
}
