/*
 * Runs the character select screen. Start prepares a preview stage (pivot, camera, a pedestal
 * without a collider, and lighting), loads the roster from disk, then selects the last-used
 * character or the first one. The selected character, or the one being built in the create panel,
 * is shown as a preview object parented to the pivot. That object is rebuilt whenever the
 * selection or the create choices change, and a coroutine then re-plants its feet over the next
 * few frames. OnGUI draws either the list panel (select, delete, enter world) or the create panel,
 * and _yaw, driven by right-drag, turns the pivot.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;

public class CharacterSelectController : MonoBehaviour
{
    [SerializeField] private Transform previewPivot;
    [SerializeField] private Transform cameraTarget;
    /// <summary>
    /// Degrees of yaw per pixel of horizontal mouse movement; dragging right 100 px at 0.25 lowers
    /// _yaw by 25 degrees.
    /// </summary>
    [SerializeField] private float previewDragYawSpeed = 0.25f;

    private string _selectedId;
    private GameObject _previewRoot;
    private UnitVisual _previewVisual;
    /// <summary>
    /// Written to the pivot every Update and LateUpdate. EnsureStage resets it to 180, so a model
    /// facing its local +Z turns toward the camera, which sits at negative Z.
    /// </summary>
    private float _yaw;

    // Create flow
    private bool _creating;
    private string _newName = "Hero";
    private PlayerClass _newClass = PlayerClass.Dps;
    /// <summary>
    /// The -1 value works as a "nothing previewed yet" marker, so PreviewCreateClass's equality
    /// check fails and a rebuild is forced, as long as no PlayerClass member is -1.
    /// </summary>
    private PlayerClass _previewedCreateClass = (PlayerClass)(-1);
    private RaceId _newRace = RaceId.Human;
    /// <summary>
    /// Same marker for race; resetting either marker is enough to force the next create-panel
    /// rebuild.
    /// </summary>
    private RaceId _previewedCreateRace = (RaceId)(-1);
    private FactionId _newFaction = FactionId.Dawn;

    /// <summary>
    /// Starts as an empty array, so the Length checks in Start and OnGUI never see null before
    /// ReloadRoster runs.
    /// </summary>
    private CharacterSlotData[] _roster = System.Array.Empty<CharacterSlotData>();
    /// <summary>
    /// Drawn only by DrawSelectPanel; it is cleared when the create panel opens and when a creation
    /// succeeds.
    /// </summary>
    private string _status;

    private void Start()
    {
        // Disabling the component stops Update, LateUpdate and OnGUI from running in a dedicated
        // server process.
        if (ArenaDedicatedServer.IsDedicatedProcess)
        {
            enabled = false;
            return;
        }

        // Puts the cursor and time scale into a known state, since the IMGUI buttons need a free,
        // visible cursor.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        Time.timeScale = 1f;

        GameSession.Ensure();
        EnsureStage();
        // The roster must be loaded before selection, because the fallback below reads _roster[0].
        ReloadRoster();

        string last = CharacterRoster.LastSelectedId;
        // The stored id is used only if it still exists in the roster. Otherwise the first slot is
        // chosen, and with an empty roster nothing is selected and no preview is built.
        if (!string.IsNullOrEmpty(last) && CharacterRoster.Find(last) != null)
            SelectCharacter(last);
        else if (_roster.Length > 0)
            SelectCharacter(_roster[0].id);
    }

    private void Update()
    {
        if (previewPivot == null) return;

        var mouse = Mouse.current;
        if (mouse != null && mouse.rightButton.isPressed)
        {
            Vector2 d = mouse.delta.ReadValue();
            // Subtracting makes a rightward drag lower the yaw.
            _yaw -= d.x * previewDragYawSpeed;
        }

        previewPivot.rotation = Quaternion.Euler(0f, _yaw, 0f);
    }

    private void LateUpdate()
    {
        // Animation is evaluated between Update and LateUpdate, so writing the rotation again here
        // overrides anything that turned the pivot during the frame.
        if (previewPivot != null)
            previewPivot.rotation = Quaternion.Euler(0f, _yaw, 0f);
    }

    /// <summary>
    /// Returns early unless a UnitAnimDriver sits on the root itself. Otherwise it turns off root
    /// motion and restores normal speed on every Animator below the root, inactive ones included.
    /// </summary>
    private void EnsurePreviewIdlePlaying()
    {
        if (_previewRoot == null) return;
        if (_previewRoot.GetComponent<UnitAnimDriver>() == null) return;

        var animators = _previewRoot.GetComponentsInChildren<Animator>(true);
        for (int i = 0; i < animators.Length; i++)
        {
            if (animators[i] == null) continue;
            animators[i].applyRootMotion = false;
            animators[i].speed = 1f;
        }
    }

    private void EnsureStage()
    {
        // Character stage at world origin
        if (previewPivot == null)
        {
            // GameObject.Find only sees active objects, so an inactive pivot of this name would
            // lead to a second one being created.
            var pivotGo = GameObject.Find("PreviewPivot");
            if (pivotGo == null)
            {
                pivotGo = new GameObject("PreviewPivot");
                pivotGo.transform.position = Vector3.zero;
            }
            previewPivot = pivotGo.transform;
        }

        // The pivot is forced to the origin and its rotation reset, even when it was assigned in
        // the inspector.
        previewPivot.position = new Vector3(0f, 0f, 0f);
        previewPivot.rotation = Quaternion.identity;
        _yaw = 180f;

        // Dedicated preview camera (not the long-range hub arena follow cam)
        if (Camera.main == null)
        {
            // With no main camera, one is created and tagged so that Camera.main finds it later.
            // It sits 4.2 units in front of the origin, 1.4 up, pitched 8 degrees down toward the
            // pedestal.
            var camGo = new GameObject("Main Camera") { tag = "MainCamera" };
            var cam = camGo.AddComponent<Camera>();
            cam.clearFlags = CameraClearFlags.SolidColor;
            cam.fieldOfView = 40f;
            camGo.AddComponent<AudioListener>();
            camGo.transform.position = new Vector3(0f, 1.4f, -4.2f);
            camGo.transform.rotation = Quaternion.Euler(8f, 0f, 0f);
        }
        else
        {
            var cam = Camera.main;
            cam.transform.position = new Vector3(0f, 1.4f, -4.2f);
            cam.transform.rotation = Quaternion.Euler(8f, 0f, 0f);
            cam.fieldOfView = 40f;
            // The follow camera is disabled so it cannot move the camera away from this fixed
            // framing.
            var follow = cam.GetComponent<ThirdPersonCamera>();
            if (follow != null)
                follow.enabled = false;
        }

        // Replace any existing pedestal with a fresh one that has no collider
        var pedestal = GameObject.Find("PreviewPedestal");
        // DestroyImmediate removes the old pedestal at once rather than at the end of the frame,
        // so the old and the newly created object never share the name.
        if (pedestal != null)
            Object.DestroyImmediate(pedestal);

        var platform = ArtLibrary.LitMaterial(new Color(0.22f, 0.20f, 0.18f), null, 0.15f);
        var stand = GroundPlane.RecreateCube(null, "PreviewPedestal",
            new Vector3(1.8f, 0.1f, 1.8f), platform, 0f);
        // A deferred Destroy is enough here because nothing looks the collider up later this
        // frame.
        Object.Destroy(stand.GetComponent<Collider>());

        StyleLighting();
    }

    private static void StyleLighting()
    {
        // Only one arbitrary Light is found, and it is restyled only if it happens to be
        // directional.
        var sun = Object.FindAnyObjectByType<Light>();
        if (sun != null && sun.type == LightType.Directional)
        {
            sun.color = new Color(1f, 0.95f, 0.88f);
            sun.intensity = 1.35f;
            sun.transform.rotation = Quaternion.Euler(35f, -25f, 0f);
            sun.shadows = LightShadows.Soft;
        }

        RenderSettings.ambientMode = AmbientMode.Trilight;
        RenderSettings.ambientSkyColor = new Color(0.45f, 0.55f, 0.75f);
        RenderSettings.ambientEquatorColor = new Color(0.5f, 0.45f, 0.4f);
        RenderSettings.ambientGroundColor = new Color(0.15f, 0.15f, 0.12f);
        RenderSettings.fog = false;
    }

    private void ReloadRoster()
    {
        // The roster is read from disk on every call, so the list reflects creates and deletes
        // made through CharacterRoster.
        CharacterRoster.ReloadFromDisk();
        _roster = CharacterRoster.GetAll();
    }

    /// <summary>
    /// Leaves create mode and persists the id as the last selection. It also resets the class
    /// marker, so that reopening the create panel rebuilds its preview instead of keeping this
    /// character's.
    /// </summary>
    private void SelectCharacter(string id)
    {
        _selectedId = id;
        _creating = false;
        _previewedCreateClass = (PlayerClass)(-1);
        CharacterRoster.LastSelectedId = id;
        RebuildPreview();
    }

    private void EnterWorld(CharacterSlotData slot)
    {
        // A null slot only sets the status message and the world is not entered.
        if (slot == null)
        {
            _status = "Select or create a character first.";
            return;
        }
        GameSession.Ensure().EnterWorld(slot);
    }

    /// <summary>
    /// Destroy is deferred, so the old preview lingers until the end of the frame. If the id is not
    /// found or there is no pivot, the old preview is still removed and nothing replaces it.
    /// </summary>
    private void RebuildPreview()
    {
        if (_previewRoot != null)
            Destroy(_previewRoot);

        var slot = CharacterRoster.Find(_selectedId);
        if (slot == null || previewPivot == null) return;

        _previewRoot = new GameObject("PreviewCharacter");
        _previewRoot.transform.SetParent(previewPivot, false);
        _previewRoot.transform.localPosition = Vector3.zero;
        _previewRoot.transform.localRotation = Quaternion.identity;

        _previewVisual = _previewRoot.AddComponent<UnitVisual>();
        _previewVisual.ApplyPreview(slot.Race, slot.Class);
        var anchor = _previewRoot.AddComponent<NetworkPlayerVisualAnchor>();
        // The same persist key is used in PreviewCreateClass, so both preview paths share one
        // stored setting.
        anchor.ConfigurePersist(true, "CharSelectHeightNudge");
        _previewRoot.AddComponent<Equipment>().EnsureStarterLoadout(slot.Class);

        Debug.Log("[CharacterSelect] Hierarchy: PreviewPivot → PreviewCharacter. Inspector → Height Nudge.");

        // Each rebuild starts its own coroutine. Every coroutine reads _previewRoot afresh, so
        // overlapping runs act on whichever preview is current.
        StartCoroutine(ReplantPreviewNextFrames());
    }

    /// <summary>
    /// Plants the feet once after each of the next eight frames, then once more right away: nine
    /// calls in total. It stops early once the preview root is destroyed.
    /// </summary>
    private IEnumerator ReplantPreviewNextFrames()
    {
        // Re-snap a few times after Animator/avatar applies root motion.
        for (int i = 0; i < 8; i++)
        {
            yield return null;
            // Unity's null check turns true once a destroyed object is really gone, which ends the
            // coroutine.
            if (_previewRoot == null) yield break;
            var anchor = _previewRoot.GetComponent<NetworkPlayerVisualAnchor>();
            if (anchor != null) anchor.PlantFeet();
            EnsurePreviewIdlePlaying();
        }

        if (_previewRoot != null)
        {
            var anchor = _previewRoot.GetComponent<NetworkPlayerVisualAnchor>();
            if (anchor != null) anchor.PlantFeet();
            EnsurePreviewIdlePlaying();
        }
    }

    // --- UI ---

    private void OnGUI()
    {
        // IMGUI calls OnGUI several times per frame for layout and repaint. Everything below is
        // drawn again on each call, and clicks are handled in the same calls.
        DrawBackdrop();
        DrawHeader();

        if (_creating)
            DrawCreatePanel();
        else
            DrawSelectPanel();
    }

    private void DrawBackdrop()
    {
        GUI.color = new Color(0.04f, 0.05f, 0.07f, 0.82f);
        // Draws a dark column 420 px wide on the left and a 110 px band at the bottom. GUI.color
        // tints the white texture, so it is reset to white before the text is drawn.
        GUI.DrawTexture(new Rect(0, 0, 420, Screen.height), GuiUtil.White);
        GUI.color = new Color(0.04f, 0.05f, 0.07f, 0.55f);
        GUI.DrawTexture(new Rect(0, Screen.height - 110, Screen.width, 110), GuiUtil.White);
        GUI.color = Color.white;
    }

    private void DrawHeader()
    {
        var title = new GUIStyle(GUI.skin.label)
        {
            fontSize = 28,
            fontStyle = FontStyle.Bold,
            alignment = TextAnchor.MiddleLeft,
        };
        title.normal.textColor = new Color(1f, 0.9f, 0.55f);
        GUI.Label(new Rect(28, 22, 360, 36), "Character Select", title);

        var sub = new GUIStyle(GUI.skin.label)
        {
            fontSize = 13,
        };
        sub.normal.textColor = new Color(0.75f, 0.78f, 0.85f);
        GUI.Label(new Rect(28, 58, 420, 22), "Right-click drag to rotate — then Enter World", sub);
    }

    private void DrawSelectPanel()
    {
        var body = new GUIStyle(GUI.skin.label) { fontSize = 14 };
        body.normal.textColor = new Color(0.9f, 0.92f, 0.95f);

        var playBtn = new GUIStyle(GUI.skin.button)
        {
            fontSize = 14,
            fontStyle = FontStyle.Bold,
        };

        var delBtn = new GUIStyle(GUI.skin.button) { fontSize = 12 };

        // Rows are 64 px tall and step by 72 px, leaving an 8 px gap. With three characters the
        // rows start at 100, 172 and 244, and y ends at 316, so the create button lands at 324.
        float y = 100f;

        if (_roster.Length == 0)
        {
            GUI.Label(new Rect(28, y, 360, 48), "No characters yet.\nCreate one to enter the Hub.", body);
            y += 56;
        }
        else
        {
            for (int i = 0; i < _roster.Length; i++)
            {
                var s = _roster[i];
                if (s == null) continue;
                bool sel = s.id == _selectedId;

                var row = new Rect(24, y, 372, 64);
                var bg = sel
                    ? new Color(0.35f, 0.28f, 0.12f, 0.95f)
                    : new Color(0.12f, 0.13f, 0.16f, 0.9f);
                GUI.color = bg;
                GUI.DrawTexture(row, GuiUtil.White);
                GUI.color = sel
                    ? new Color(1f, 0.85f, 0.35f)
                    : new Color(0.35f, 0.38f, 0.45f);
                // A 4 px strip on the left edge of the row, gold when selected and grey otherwise.
                GUI.DrawTexture(new Rect(row.x, row.y, 4, row.height), GuiUtil.White);
                GUI.color = Color.white;

                var name = new GUIStyle(GUI.skin.label)
                {
                    fontSize = 16,
                    fontStyle = FontStyle.Bold,
                };
                name.normal.textColor = Color.white;
                GUI.Label(new Rect(row.x + 14, row.y + 8, 280, 24), s.displayName, name);

                var info = new GUIStyle(GUI.skin.label) { fontSize = 12 };
                info.normal.textColor = new Color(0.75f, 0.78f, 0.85f);
                GUI.Label(new Rect(row.x + 14, row.y + 34, 280, 20),
                    $"{PlayerClassInfo.DisplayName(s.Class)}  ·  {s.Race}  ·  Rating {s.elo}", info);

                if (GUI.Button(new Rect(row.xMax - 70, row.y + 16, 56, 32), "Del", delBtn))
                {
                    // After a successful delete, the roster is reloaded and the first remaining
                    // character is selected. If none remain, the selection is cleared and the
                    // preview is destroyed.
                    if (CharacterRoster.Delete(s.id))
                    {
                        ReloadRoster();
                        if (_roster.Length > 0)
                            SelectCharacter(_roster[0].id);
                        else
                        {
                            _selectedId = null;
                            if (_previewRoot != null) Destroy(_previewRoot);
                        }
                    }
                }

                // Invisible full-row button that selects; drawn after Del because the first-drawn
                // control under the pointer takes the click, so the smaller Del over it keeps its own.
                if (GUI.Button(row, GUIContent.none, GUIStyle.none))
                    SelectCharacter(s.id);

                // This runs for every non-null slot, so skipped null entries leave no gaps.
                y += 72;
            }
        }

        if (CharacterRoster.CanCreateMore)
        {
            if (GUI.Button(new Rect(24, y + 8, 372, 40), "Create New Character", playBtn))
            {
                // Opening the create panel resets the name and class but keeps the last race and
                // faction. Resetting the marker makes the panel build its preview on the first
                // draw.
                _creating = true;
                _newName = "Hero";
                _newClass = PlayerClass.Dps;
                _previewedCreateClass = (PlayerClass)(-1);
                _status = null;
            }
        }
        else
        {
            GUI.Label(new Rect(28, y + 12, 360, 24),
                $"Max {CharacterRoster.MaxCharacterSlots} characters.", body);
        }

        var selected = CharacterRoster.Find(_selectedId);
        // The button is centred horizontally, 320 px wide, and sits 78 px above the bottom edge.
        var enterRect = new Rect(Screen.width * 0.5f - 160f, Screen.height - 78f, 320f, 52f);
        // Disables Enter World while nothing is selected. It is set back to true so the controls
        // drawn after it stay active.
        GUI.enabled = selected != null;
        var enterStyle = new GUIStyle(GUI.skin.button)
        {
            fontSize = 18,
            fontStyle = FontStyle.Bold,
        };
        if (GUI.Button(enterRect, "Enter World", enterStyle))
            EnterWorld(selected);
        GUI.enabled = true;

        if (selected != null)
        {
            var hint = new GUIStyle(GUI.skin.label) { fontSize = 13, alignment = TextAnchor.MiddleCenter };
            hint.normal.textColor = new Color(0.85f, 0.88f, 0.92f);
            // The "0" format rounds to whole numbers, so a hubX of 12.6 shows as 13.
            string spot = selected.hasLogoutPos
                ? $"Resume near logout spot ({selected.hubX:0}, {selected.hubZ:0})"
                : "Spawn at Hub entrance";
            GUI.Label(new Rect(Screen.width * 0.5f - 220f, Screen.height - 108f, 440f, 24f),
                $"{selected.displayName} — {PlayerClassInfo.DisplayName(selected.Class)}  |  {spot}", hint);
        }

        if (!string.IsNullOrEmpty(_status))
        {
            var err = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 13,
            };
            err.normal.textColor = new Color(1f, 0.55f, 0.45f);
            GUI.Label(new Rect(20, Screen.height - 140f, 380f, 24f), _status, err);
        }
    }

    private void DrawCreatePanel()
    {
        var body = new GUIStyle(GUI.skin.label) { fontSize = 14 };
        body.normal.textColor = new Color(0.9f, 0.92f, 0.95f);

        var btn = new GUIStyle(GUI.skin.button) { fontSize = 14, fontStyle = FontStyle.Bold };

        GUI.Label(new Rect(28, 100, 360, 24), "Character name", body);
        // Input is capped at 24 characters, and the null-coalesce keeps TextField from getting
        // null.
        _newName = GUI.TextField(new Rect(28, 126, 360, 28), _newName ?? "", 24);

        GUI.Label(new Rect(28, 170, 360, 24), "Class", body);
        float bx = 28f;
        float bw = 112f;
        float by = 196f;
        // The three buttons are 112 px wide at x 28, 148 and 268, leaving 8 px gaps.
        if (ClassButton(new Rect(bx, by, bw, 44), "Frost Mage", PlayerClass.Dps, btn))
            _newClass = PlayerClass.Dps;
        if (ClassButton(new Rect(bx + 120, by, bw, 44), "Warrior", PlayerClass.Melee, btn))
            _newClass = PlayerClass.Melee;
        if (ClassButton(new Rect(bx + 240, by, bw, 44), "Holy Priest", PlayerClass.Healer, btn))
            _newClass = PlayerClass.Healer;

        var soon = new GUIStyle(GUI.skin.label) { fontSize = 11 };
        soon.normal.textColor = new Color(0.6f, 0.65f, 0.72f);
        GUI.Label(new Rect(28, 248, 360, 20), "Soon: Rogue · Paladin · Warlock", soon);

        GUI.Label(new Rect(28, 280, 360, 24), "Race", body);
        if (GUI.Button(new Rect(28, 306, 170, 32), _newRace == RaceId.Human ? "● Human" : "Human", btn))
        {
            _newRace = RaceId.Human;
            // Race and faction are each derived from the other through FactionRules, so picking
            // one updates the other.
            _newFaction = FactionRules.FactionOf(_newRace);
        }
        if (GUI.Button(new Rect(210, 306, 170, 32), _newRace == RaceId.Orc ? "● Orc" : "Orc", btn))
        {
            _newRace = RaceId.Orc;
            _newFaction = FactionRules.FactionOf(_newRace);
        }

        GUI.Label(new Rect(28, 352, 360, 24), "Faction", body);
        if (GUI.Button(new Rect(28, 378, 170, 32), _newFaction == FactionId.Dawn ? "● Dawn" : "Dawn", btn))
        {
            _newFaction = FactionId.Dawn;
            // Keeps the chosen faction and adjusts the race to fit it.
            _newRace = FactionRules.ClampRaceToFaction(_newRace, _newFaction);
        }
        if (GUI.Button(new Rect(210, 378, 170, 32), _newFaction == FactionId.Dusk ? "● Dusk" : "Dusk", btn))
        {
            _newFaction = FactionId.Dusk;
            _newRace = FactionRules.ClampRaceToFaction(_newRace, _newFaction);
        }

        if (GUI.Button(new Rect(28, 440, 170, 40), "Cancel", btn))
        {
            _creating = false;
            // Returns to the list and rebuilds the selected character's preview in place of the
            // create preview.
            if (!string.IsNullOrEmpty(_selectedId))
                RebuildPreview();
        }

        if (GUI.Button(new Rect(210, 440, 170, 40), "Create", btn))
        {
            // A null result means creation failed. On success the new slot is selected, which also
            // rebuilds the preview.
            var slot = CharacterRoster.Create(_newName, _newClass, _newRace, _newFaction);
            if (slot == null)
                _status = "Could not create character.";
            else
            {
                _creating = false;
                ReloadRoster();
                SelectCharacter(slot.id);
                _status = null;
            }
        }

        // This runs at the end of every create-panel draw. The change check inside it makes the
        // repeated OnGUI calls cheap.
        PreviewCreateClass();
    }

    /// <summary>
    /// Tints the selected class button and adds a marker to its label. The previous background
    /// colour is restored so the other buttons keep their look.
    /// </summary>
    private bool ClassButton(Rect r, string label, PlayerClass cls, GUIStyle style)
    {
        bool sel = _newClass == cls;
        var c = GUI.backgroundColor;
        if (sel) GUI.backgroundColor = new Color(1f, 0.85f, 0.4f);
        bool pressed = GUI.Button(r, (sel ? "● " : "") + label, style);
        GUI.backgroundColor = c;
        return pressed;
    }

    private void PreviewCreateClass()
    {
        // Faction is not part of the check because only race and class go into the preview.
        if (_previewedCreateClass == _newClass && _previewedCreateRace == _newRace && _previewRoot != null)
            return;

        _previewedCreateClass = _newClass;
        _previewedCreateRace = _newRace;
        // The old root is destroyed before a new one is built, and it stays visible until the end
        // of the frame.
        if (_previewRoot != null) Destroy(_previewRoot);
        _previewRoot = new GameObject("PreviewCharacter");
        _previewRoot.transform.SetParent(previewPivot, false);
        _previewVisual = _previewRoot.AddComponent<UnitVisual>();
        _previewVisual.ApplyPreview(_newRace, _newClass);
        var anchor = _previewRoot.AddComponent<NetworkPlayerVisualAnchor>();
        anchor.ConfigurePersist(true, "CharSelectHeightNudge");
        _previewRoot.AddComponent<Equipment>().EnsureStarterLoadout(_newClass);
        StartCoroutine(ReplantPreviewNextFrames());
    }
}
