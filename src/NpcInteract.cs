/*
 * Lets a world NPC offer talk, plus an optional arena or vendor action, to whichever local player
 * is near. Each frame Update finds and caches the player's transform, treats it as in range within
 * interactRange, opens or closes dialogue with E and Escape, and closes it when the player leaves
 * range. OnGUI reads those same two flags to draw either a talk prompt or the dialogue panel,
 * whose buttons depend on offer. Awake guesses the offer from the NPC's name only while it is
 * still None, and Configure can overwrite all three settings later.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Talk-to-NPC dialogue + optional offers (arena shuttle, vendor shop).
/// Auto-detects kind from NPC name when offer is left as None.
/// </summary>
public class NpcInteract : MonoBehaviour
{
    [SerializeField] float interactRange = 5f;
    [SerializeField] string npcName = "NPC";
    [SerializeField, TextArea] string dialogueBody = "...";
    [SerializeField] Offer offer = Offer.None;

    public enum Offer { None, Arena, Vendor }

    bool _inRange;
    bool _dialogueOpen;
    Transform _player;

    public bool IsDialogueOpen => _dialogueOpen;

    public void ForceClose() => _dialogueOpen = false;

    public static bool CloseAnyOpenDialogue()
    {
        // Closes the open dialogue on every active NpcInteract, and returns true only if at least
        // one was open.
        bool closed = false;
        foreach (var npc in Object.FindObjectsByType<NpcInteract>(
                     FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            // The null check also skips components Unity has already destroyed.
            if (npc == null || !npc._dialogueOpen) continue;
            npc._dialogueOpen = false;
            closed = true;
        }
        return closed;
    }

    void Awake()
    {
        // An offer set in the inspector or by Configure before Awake is kept, and the name is not
        // checked.
        if (offer != Offer.None) return;
        if (string.IsNullOrEmpty(npcName)) return;
        // Matching ignores case and checks Arena first, so "Arena Vendor" becomes Arena. A name
        // with none of the three words stays None.
        if (npcName.IndexOf("Arena", System.StringComparison.OrdinalIgnoreCase) >= 0)
            offer = Offer.Arena;
        else if (npcName.IndexOf("Quarter", System.StringComparison.OrdinalIgnoreCase) >= 0 ||
                 npcName.IndexOf("Vendor", System.StringComparison.OrdinalIgnoreCase) >= 0)
            offer = Offer.Vendor;
    }

    public void Configure(string displayName, string body, Offer npcOffer)
    {
        npcName = displayName;
        dialogueBody = body;
        offer = npcOffer;
    }

    public void Configure(string displayName, string body, bool arenaEntry)
    {
        // This bool overload can only choose Arena or None, so Vendor needs the Offer overload.
        Configure(displayName, body, arenaEntry ? Offer.Arena : Offer.None);
    }

    void Update()
    {
        // The cached transform is looked up again whenever it is null or destroyed. No player
        // means no range check and no input.
        if (_player == null) _player = FindLocalPlayerTransform();
        if (_player == null) return;

        float dist = Vector3.Distance(transform.position, _player.position);
        // The test is inclusive, so at the default range a player exactly 5 units away is in
        // range.
        _inRange = dist <= interactRange;

        if (!_inRange)
        {
            // Walking away closes the dialogue, so it is closed when the player comes back.
            _dialogueOpen = false;
            return;
        }

        var kb = Keyboard.current;
        if (kb != null && kb.eKey.wasPressedThisFrame)
            _dialogueOpen = !_dialogueOpen;
        // Escape is checked after E, so pressing both in the same frame leaves the dialogue
        // closed.
        if (kb != null && kb.escapeKey.wasPressedThisFrame)
            _dialogueOpen = false;
    }

    static Transform FindLocalPlayerTransform()
    {
        // A single-player PlayerMove wins over any networked player. Otherwise the first networked
        // controller owned locally is used.
        var solo = Object.FindAnyObjectByType<PlayerMove>();
        if (solo != null) return solo.transform;

        foreach (var c in Object.FindObjectsByType<NetworkPlayerController>(
                     FindObjectsInactive.Exclude, FindObjectsSortMode.None))
        {
            if (c != null && c.IsOwner)
                return c.transform;
        }
        return null;
    }

    void OnGUI()
    {
        if (!_inRange) return;

        // In range with the dialogue closed, only the prompt is drawn, centred across the screen
        // at 72% of its height.
        if (!_dialogueOpen)
        {
            var prompt = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 16,
                fontStyle = FontStyle.Bold,
            };
            prompt.normal.textColor = new Color(1f, 0.92f, 0.55f);
            GUI.Label(new Rect(0, Screen.height * 0.72f, Screen.width, 28),
                      $"[E] Talk to {npcName}", prompt);
            return;
        }

        DrawDialogue();
    }

    void DrawDialogue()
    {
        float w = 480f;
        // The Arena panel is 40 pixels taller to fit the extra "Enter as" line above its button.
        float h = offer == Offer.Arena ? 260f : 220f;
        // The panel is centred horizontally. On a 1920-wide screen, x = (1920 - 480) / 2 = 720.
        var box = new Rect((Screen.width - w) * 0.5f, Screen.height * 0.26f, w, h);

        // GUI.color tints the texture drawn next. It is reset to white after that so the text and
        // buttons are not darkened too.
        GUI.color = new Color(0f, 0f, 0f, 0.72f);
        GUI.DrawTexture(box, GuiUtil.White);
        GUI.color = Color.white;

        var title = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.UpperLeft,
            fontSize = 20,
            fontStyle = FontStyle.Bold,
        };
        title.normal.textColor = new Color(1f, 0.85f, 0.45f);
        GUI.Label(new Rect(box.x + 18f, box.y + 14f, w - 36f, 28f), npcName, title);

        var body = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.UpperLeft,
            fontSize = 15,
            wordWrap = true,
        };
        body.normal.textColor = new Color(0.9f, 0.92f, 0.95f);
        GUI.Label(new Rect(box.x + 18f, box.y + 50f, w - 36f, 70f), dialogueBody, body);

        var btn = new GUIStyle(GUI.skin.button)
        {
            fontSize = 15,
            fontStyle = FontStyle.Bold,
        };
        float btnW = 200f;
        float btnH = 36f;
        // Buttons are centred in the panel: btnX = box.x + (480 - 200) / 2 = box.x + 140.
        float btnX = box.x + (w - btnW) * 0.5f;

        if (offer == Offer.Arena)
        {
            var session = GameSession.Ensure();
            var small = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 13,
            };
            small.normal.textColor = new Color(0.75f, 0.8f, 0.9f);
            // Rows are placed up from the panel's bottom edge. With an Arena height of 260, the
            // label sits at yMax - 128, Enter at yMax - 96, and Leave at yMax - 44.
            GUI.Label(new Rect(box.x + 18f, box.yMax - 128f, w - 36f, 22f),
                      $"Enter as: {session.SelectedClass}", small);

            if (GUI.Button(new Rect(btnX, box.yMax - 96f, btnW, btnH), "Enter 2v2 Arena", btn))
            {
                // The dialogue is closed before the arena is entered.
                _dialogueOpen = false;
                SceneFlow.EnterArena(session.SelectedClass);
            }
        }
        else if (offer == Offer.Vendor)
        {
            if (GUI.Button(new Rect(btnX, box.yMax - 88f, btnW, btnH), "Browse Gear", btn))
            {
                _dialogueOpen = false;
                var ui = VendorUI.Instance;
                // With no VendorUI instance, one is added to the PlayerMove's object, or to a new
                // object if there is no PlayerMove.
                if (ui == null)
                {
                    var host = Object.FindAnyObjectByType<PlayerMove>();
                    if (host != null) ui = host.gameObject.AddComponent<VendorUI>();
                    else ui = new GameObject("VendorUI").AddComponent<VendorUI>();
                }
                ui?.Open();
            }
        }

        if (GUI.Button(new Rect(btnX, box.yMax - 44f, btnW, btnH), "Leave", btn))
            _dialogueOpen = false;
    }
}
