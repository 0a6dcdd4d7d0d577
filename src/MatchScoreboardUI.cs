/*
 * Shows an end-of-match overlay with the result, the rating change and each fighter's damage and
 * healing, and leads the player out of the arena. One object is created on the first Show and kept
 * across scene loads. Show copies the round log and pauses time, and OnGUI draws the panel each
 * frame. Either the GUI button or the mouse check in Update calls DoLeave. Leaving or Hide resumes
 * time at scale 1.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// End-of-match summary: ELO, per-player damage/healing, and button to return to the world.
/// </summary>
public class MatchScoreboardUI : MonoBehaviour
{
    /// <summary>
    /// Created lazily by Show and never destroyed, so later matches reuse the same component.
    /// </summary>
    static MatchScoreboardUI _instance;

    bool _visible;
    bool _won;
    int _eloBefore;
    int _eloAfter;
    int _eloDelta;
    /// <summary>
    /// OnGUI writes this each time it draws and Update reads it to hit-test clicks; its width stays
    /// zero until the first draw.
    /// </summary>
    Rect _leaveBtnRect;

    /// <summary>
    /// Rows are copied once when shown, so combat logged afterwards appears only after the next
    /// Show.
    /// </summary>
    CombatRow[] _rows = System.Array.Empty<CombatRow>();

    struct CombatRow
    {
        public string name;
        public bool ally;
        public float damage;
        public float healing;
        public bool isYou;
    }

    public static void Show(bool won, int eloBefore, int eloAfter)
    {
        if (_instance == null)
        {
            GameObject go = new GameObject("MatchScoreboardUI");
            _instance = go.AddComponent<MatchScoreboardUI>();
            DontDestroyOnLoad(go);
        }
        _instance.Build(won, eloBefore, eloAfter);
    }

    public static void Hide()
    {
        if (_instance != null)
        {
            _instance._visible = false;
            Time.timeScale = 1f;
        }
    }

    void Build(bool won, int eloBefore, int eloAfter)
    {
        _won = won;
        _eloBefore = eloBefore;
        _eloAfter = eloAfter;
        // E.g. 1500 to 1488 stores -12. A gain or no change is drawn with a plus sign, so 0 shows
        // as +0.
        _eloDelta = eloAfter - eloBefore;
        _visible = true;

        IReadOnlyList<RoundCombatLog.Entry> log = RoundCombatLog.Snapshot();
        List<CombatRow> rows = new List<CombatRow>();
        foreach (var e in log)
        {
            rows.Add(new CombatRow
            {
                name = e.name,
                ally = e.ally,
                damage = e.damage,
                healing = e.healing,
                isYou = e.isYou
            });
        }
        _rows = rows.ToArray();

        // Time stops while the board is up, and the cursor is freed and HUD edit mode turned off
        // so the button can be clicked.
        Time.timeScale = 0f;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        if (HudController.Instance != null)
            HudController.Instance.SetEditMode(false);
    }

    void Update()
    {
        if (!_visible)
            return;
        Mouse ms = Mouse.current;
        if (ms == null || !ms.leftButton.wasPressedThisFrame)
            return;
        Vector2 pos = ms.position.ReadValue();
        // The Input System reports the mouse from the bottom-left while GUI rects use the
        // top-left, so y is flipped before the test.
        Vector2 g = new Vector2(pos.x, Screen.height - pos.y);
        if (_leaveBtnRect.width > 1f && _leaveBtnRect.Contains(g))
            DoLeave();
    }

    void DoLeave()
    {
        // The GUI button and the Update check may both fire on one click, and this guard makes the
        // second call do nothing.
        if (!_visible)
            return;
        _visible = false;
        Time.timeScale = 1f;
        // An existing GameRestart in the scene is preferred, with SceneFlow used when none is
        // found.
        GameRestart gr = FindAnyObjectByType<GameRestart>();
        if (gr != null)
            gr.LeaveToHub();
        else
            SceneFlow.LeaveArena();
    }

    void OnGUI()
    {
        if (!_visible)
            return;

        GUI.color = new Color(0f, 0f, 0f, 0.72f);
        GUI.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), GuiUtil.White);
        GUI.color = Color.white;

        const float panelW = 560f;
        const float panelH = 420f;
        Rect panel = new Rect(
            (Screen.width - panelW) * 0.5f,
            (Screen.height - panelH) * 0.5f,
            panelW,
            panelH);
        GuiUtil.DrawRect(panel, new Color(0.06f, 0.07f, 0.1f, 0.96f));
        GuiUtil.DrawRect(new Rect(panel.x, panel.y, panel.width, 4f),
            _won ? new Color(0.35f, 0.9f, 0.45f) : new Color(0.9f, 0.3f, 0.25f));

        string title = _won ? "VICTORY" : "DEFEAT";
        Color titleCol = _won ? new Color(0.4f, 0.95f, 0.5f) : new Color(1f, 0.4f, 0.35f);
        GuiUtil.LabelOutlined(new Rect(panel.x, panel.y + 16f, panel.width, 36f), title,
            32, TextAnchor.MiddleCenter, titleCol, Color.black);

        string deltaText = _eloDelta >= 0 ? $"+{_eloDelta}" : _eloDelta.ToString();
        Color eloCol = _eloDelta >= 0 ? new Color(0.45f, 0.95f, 0.55f) : new Color(1f, 0.45f, 0.4f);
        GuiUtil.LabelOutlined(new Rect(panel.x, panel.y + 54f, panel.width, 24f),
            $"2v2 Rating  {_eloBefore}  →  {_eloAfter}  ({deltaText})",
            16, TextAnchor.MiddleCenter, eloCol, Color.black);

        // Table header
        float rowY = panel.y + 95f;
        Color headerCol = new Color(0.75f, 0.78f, 0.85f);
        GuiUtil.LabelOutlined(new Rect(panel.x + 24f, rowY, 200f, 20f), "Fighter",
            13, TextAnchor.MiddleLeft, headerCol, Color.black);
        GuiUtil.LabelOutlined(new Rect(panel.x + 240f, rowY, 100f, 20f), "Damage",
            13, TextAnchor.MiddleRight, headerCol, Color.black);
        GuiUtil.LabelOutlined(new Rect(panel.x + 350f, rowY, 100f, 20f), "Healing",
            13, TextAnchor.MiddleRight, headerCol, Color.black);
        GuiUtil.LabelOutlined(new Rect(panel.x + 460f, rowY, 70f, 20f), "Side",
            13, TextAnchor.MiddleCenter, headerCol, Color.black);
        // Rows start 121 px below the panel top and step 26 px. The button's top sits 356 px down
        // (420 - 44 - 20), so nine rows fit above it.
        rowY += 26f;

        // Rows
        foreach (CombatRow row in _rows)
        {
            Color nameCol = row.isYou ? new Color(1f, 0.92f, 0.45f) : Color.white;
            string name = row.isYou ? row.name + " (You)" : row.name;
            GuiUtil.LabelOutlined(new Rect(panel.x + 24f, rowY, 200f, 22f), name,
                14, TextAnchor.MiddleLeft, nameCol, Color.black);
            // Values are shown rounded to whole numbers.
            GuiUtil.LabelOutlined(new Rect(panel.x + 240f, rowY, 100f, 22f), $"{row.damage:0}",
                14, TextAnchor.MiddleRight, new Color(1f, 0.55f, 0.4f), Color.black);
            GuiUtil.LabelOutlined(new Rect(panel.x + 350f, rowY, 100f, 22f), $"{row.healing:0}",
                14, TextAnchor.MiddleRight, new Color(0.4f, 0.95f, 0.55f), Color.black);
            GuiUtil.LabelOutlined(new Rect(panel.x + 460f, rowY, 70f, 22f), row.ally ? "Ally" : "Enemy",
                12, TextAnchor.MiddleCenter,
                row.ally ? new Color(0.45f, 0.75f, 1f) : new Color(1f, 0.5f, 0.45f), Color.black);
            rowY += 26f;
        }

        // Leave button
        GUIStyle btn = new GUIStyle(GUI.skin.button)
        {
            fontSize = 18,
            fontStyle = FontStyle.Bold
        };
        float bw = 240f;
        float bh = 44f;
        // The button is centred horizontally, 20 px above the panel's bottom edge, and the stored
        // rect lets Update do its own hit test.
        _leaveBtnRect = new Rect(panel.x + (panel.width - bw) * 0.5f, panel.yMax - bh - 20f, bw, bh);
        if (GUI.Button(_leaveBtnRect, "Leave Arena → World", btn))
            DoLeave();
    }
}
