/*
 * Loads animation clips for a unit's visual from Resources and from legacy Animation components,
 * assigns them to roles such as idle, run, attack, cast and death by scoring their names against
 * keywords, and plays them through a two-input Playable mixer that crossfades between clips.
 * BindToVisual resets all state, collects clips, assigns roles and starts an idle-like clip.
 * LateUpdate then picks each frame's clip, checking death, crowd control, casting, emote, attack
 * lock, airborne and movement state in that order. The public pulse, dance and death methods set
 * flags or an attack-lock time that LateUpdate honours. Play is the only path into the graph: it
 * builds the graph on demand, loads the new clip into the back mixer slot, and TickCrossfade swaps
 * the slots once the blend completes.
 */
using System.Collections.Generic;
using FishNet.Object;
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

/// <summary>
/// Drives visual clips via a Playable graph (no Animator state transitions).
/// Bone rigs stay frozen until Play() sets an explicit clip.
/// </summary>
public class UnitAnimDriver : MonoBehaviour
{
    /// <summary>
    /// Planar speed at or above this value, in units per second, counts as moving in LateUpdate
    /// even when there is no move input.
    /// </summary>
    [SerializeField] float moveThreshold = 0.15f;

    /// <summary>
    /// Each suffix gives both an asset path "&lt;base&gt;_Anims/&lt;base&gt;_&lt;suffix&gt;" and
    /// the logical clip name "&lt;base&gt;_&lt;suffix&gt;" in CollectClips, so AssignRoles can
    /// match role keywords such as "_idle" or "running" against these names.
    /// </summary>
    static readonly string[] MeshyAnimSuffixes = { "Idle", "Walking", "Running", "Jump", "SpellCast", "Dead", "Dance", "WeaponCombo", "Biped_WeaponCombo", "ChargedSpell", "Spell_Cast" };

    CharacterController _cc;
    PlayerMove _playerMove;
    NetworkPlayerController _netPlayer;
    DpsCombat _dpsCombat;
    HealerCombat _healerCombat;
    EnemyAI _enemyAi;
    HealerAI _healerAi;
    CrowdControl _crowd;
    Animator _animator;

    /// <summary>
    /// Role slots hold keys into _clips, not the clips themselves. Null means no clip matched the
    /// role, even after the fallbacks at the end of AssignRoles.
    /// </summary>
    string _idle, _walk, _run, _jump, _cast, _castCharged, _dance, _attack, _unarmed, _meleeWeapon;
    string _death;
    /// <summary>
    /// Maps a logical name to its clip. AddClipUnique keeps the first clip stored under a name, so
    /// the load order in CollectClips decides which source owns a name.
    /// </summary>
    readonly Dictionary<string, AnimationClip> _clips = new Dictionary<string, AnimationClip>();
    /// <summary>
    /// Key of the clip most recently sent to the graph. Play ignores a non-forced request for this
    /// same key, which lets LateUpdate ask for the same clip every frame without restarting it.
    /// </summary>
    string _current;
    /// <summary>
    /// Set by Play only for the idle, walk, run and dance clips. LateUpdate wraps time on these and
    /// lets every other clip run past its end.
    /// </summary>
    bool _currentLoops;
    /// <summary>
    /// Grounded state from the previous LateUpdate, compared against the current state to detect
    /// takeoff and landing.
    /// </summary>
    bool _wasGrounded = true;
    bool _dead;
    /// <summary>
    /// True when death found no clip and the visual was tilted instead. ResetAfterDeath checks it
    /// before restoring _standingLocalPos.
    /// </summary>
    bool _deathLieFallback;
    Vector3 _standingLocalPos;
    bool _emoting;
    /// <summary>
    /// Set by FreezePose and cleared only by BindToVisual. While it is set, LateUpdate returns at
    /// once, so no role selection, crossfade or time wrapping happens.
    /// </summary>
    bool _poseFrozen;

    // --- Playable graph ---
    PlayableGraph _graph;
    /// <summary>
    /// Handle to the clip playable that Play created most recently, which is the incoming clip
    /// during a fade. LateUpdate uses it for time wrapping and FreezePose uses it to stop playback.
    /// </summary>
    AnimationClipPlayable _clipPlayable;
    AnimationMixerPlayable _mixer; // 2 inputs for crossfade blending
    AnimationPlayableOutput _output;
    /// <summary>
    /// True from EnsureGraph until TeardownGraph. Code checks it together with _graph.IsValid()
    /// before touching the graph.
    /// </summary>
    bool _graphReady;
    /// <summary>
    /// True once at least one clip is collected. Until then every public playback method returns
    /// early and LateUpdate keeps trying to bind.
    /// </summary>
    bool _bound;
    /// <summary>
    /// Set in Awake and pushed forward by LateUpdate while no child named "Visual" exists.
    /// </summary>
    float _rebindAt;
    /// <summary>
    /// Time.time until which LateUpdate leaves the attack or shoot clip playing instead of
    /// switching to locomotion.
    /// </summary>
    float _attackLockUntil;

    /// <summary>
    /// Position from the previous LateUpdate. Its horizontal change over deltaTime gives
    /// _measuredSpeed, which PlanarSpeed uses for units without their own speed source.
    /// </summary>
    Vector3 _lastPos;
    float _measuredSpeed;
    bool _haveLastPos;

    /// <summary>
    /// Passes no race or class, so CollectClips takes them from GameSession.Instance if one exists.
    /// </summary>
    public void BindToVisual(Transform visualRoot)
    {
        BindToVisual(visualRoot, null, null, false);
    }

    public void BindToVisual(Transform visualRoot, RaceId? race, PlayerClass? playerClass)
    {
        BindToVisual(visualRoot, race, playerClass, false);
    }

    /// <summary>Player Select preview: load matching clips and start on the idle clip at frame 0.</summary>
    public void BindPreviewIdle(Transform visualRoot, RaceId race, PlayerClass playerClass)
    {
        BindToVisual(visualRoot, race, playerClass, true);
    }

    bool _hasRaceClass;
    RaceId _race;
    PlayerClass _playerClass;

    /// <summary>
    /// Can be called again for a new visual: the graph is torn down and every role, clip and state
    /// flag is cleared before anything loads, so nothing from the old rig survives.
    /// </summary>
    public void BindToVisual(Transform visualRoot, RaceId? race, PlayerClass? playerClass, bool previewIdle)
    {
        TeardownGraph();
        _clips.Clear();
        _idle = _walk = _run = _jump = _cast = _castCharged = _dance = _attack = _unarmed = _meleeWeapon = null;
        _current = null;
        _death = null;
        _bound = false;
        _dead = false;
        _poseFrozen = false;
        _emoting = false;
        _animator = null;

        // Race and class are used only when both are given. Otherwise CollectClips falls back to
        // the session's race and class.
        _hasRaceClass = race.HasValue && playerClass.HasValue;
        if (_hasRaceClass)
        {
            _race = race.Value;
            _playerClass = playerClass.Value;
        }

        if (visualRoot == null)
            return;

        _animator = visualRoot.GetComponentInChildren<Animator>(true);
        // An Animator is added when the rig has none, because the AnimationPlayableOutput made in
        // EnsureGraph needs one to write into.
        if (_animator == null)
            _animator = visualRoot.gameObject.AddComponent<Animator>();

        _animator.runtimeAnimatorController = null; // We drive via Playables
        // AlwaysAnimate keeps clips evaluating while the unit is off screen, so poses and the
        // LateUpdate time wrap stay consistent.
        _animator.cullingMode = AnimatorCullingMode.AlwaysAnimate;
        _animator.applyRootMotion = false;
        _animator.enabled = true;

        CollectClips(visualRoot);
        AssignRoles();

        // Role assignment runs even with no clips. In that case every role stays null and the unit
        // counts as unbound.
        _bound = _clips.Count > 0;
        var hp = GetComponent<Health>();
        if (hp != null)
        {
            // Removing before adding keeps exactly one subscription, even though Awake and every
            // rebind both subscribe.
            hp.Died -= OnHealthDied;
            hp.Died += OnHealthDied;
        }

        if (_bound)
        {
            // The preview starts only on idle or walk. Normal binding may also fall back to run or
            // attack.
            string start = previewIdle
                ? FirstExisting(_idle, _walk)
                : FirstExisting(_idle, _walk, _run, _attack);
            // Play builds the graph on first use here. _current was cleared above, so this clip
            // starts fresh.
            Play(start, force: true);
            if (previewIdle && _clipPlayable.IsValid())
            {
                // Start the preview clip at frame 0
                _clipPlayable.SetTime(0);
            }
            Debug.Log($"[UnitAnimDriver] clips={_clips.Count} idle={_idle} run={_run} walk={_walk} cast={_cast}/{_castCharged} melee={_meleeWeapon} unarmed={_unarmed} dance={_dance} jump={_jump} death={_death}");
        }
        else
            Debug.LogWarning("[UnitAnimDriver] No AnimationClips found. Check FBX import (Animation = Import).");
    }

    /// <summary>
    /// Sources load in this order: the body asset, each suffixed animation asset, the merged asset,
    /// every clip in the anims folder, the shared warrior combo, the rig's Animation components,
    /// and finally the "Characters" folder only when nothing else loaded. Because AddClipUnique
    /// keeps the first entry for a name, earlier sources win name collisions.
    /// </summary>
    void CollectClips(Transform visualRoot)
    {
        string meshyFolder = null;
        if (_hasRaceClass)
        {
            var path = CharacterVisualCatalog.ResourcePath(_race, _playerClass);
            if (!string.IsNullOrEmpty(path))
                meshyFolder = path;
        }
        else if (GameSession.Instance != null)
        {
            var path = CharacterVisualCatalog.ResourcePath(GameSession.Instance.Race, GameSession.Instance.SelectedClass);
            if (!string.IsNullOrEmpty(path))
                meshyFolder = path;
        }

        if (!string.IsNullOrEmpty(meshyFolder))
        {
            // Body asset FBX may include its own idle when Animation = Import
            var baseName = meshyFolder;
            // Example: the path "Characters/Human_Warrior" gives the base name "Human_Warrior".
            // The body loads from that path as "Human_Warrior_Body", and the animations come from
            // "Characters/Human_Warrior_Anims".
            int slash = meshyFolder.LastIndexOf('/');
            // With no slash, or a slash as the last character, the whole path is used as the base
            // name.
            if (slash >= 0 && slash < meshyFolder.Length - 1)
                baseName = meshyFolder.Substring(slash + 1);

            AddClipsFromAsset(meshyFolder, baseName + "_Body");

            string animsFolder = meshyFolder + "_Anims";
            foreach (var suf in MeshyAnimSuffixes)
            {
                string path = animsFolder + "/" + baseName + "_" + suf;
                AddClipsFromAsset(path, baseName + "_" + suf);
            }

            // The merged asset is read twice. First its longest clip is stored under its own name,
            // then every clip is stored, with generic take names replaced by a path-and-index name
            // so they do not collide.
            AddClipsFromAsset(animsFolder + "/" + baseName + "_MergedAnims", null);
            AddAllClipsFromAsset(animsFolder + "/" + baseName + "_MergedAnims");

            // Fallback: shared Anims folder naming (Meshy_AI_Biped_Character_Output.fbx, etc.)
            AddClipsFromFolderByAssetName(animsFolder);
        }

        LoadSharedMeleeWeaponClips();

        var animComps = visualRoot.GetComponentsInChildren<Animation>(true);
        foreach (var anim in animComps)
        {
            if (anim == null) continue;
            // Legacy Animation components add their states' clips under each clip's own name,
            // after all the Resources sources.
            foreach (AnimationState st in anim)
            {
                if (st?.clip != null)
                    AddClipUnique(st.clip, st.clip.name);
            }
        }

        // The last resort loads every clip under "Characters" so the unit still animates when no
        // race-specific assets were found.
        if (_clips.Count == 0)
            AddClipsFromFolderByAssetName("Characters");
    }

    /// <summary>
    /// Only the longest usable clip from the asset is kept (see PickBestClip). When logicalName is
    /// empty the clip's own name is used.
    /// </summary>
    void AddClipsFromAsset(string resourcesPath, string logicalName)
    {
        var clip = PickBestClip(UnityEngine.Resources.LoadAll<AnimationClip>(resourcesPath));
        if (clip == null) return;
        if (!string.IsNullOrEmpty(logicalName))
            AddClipUnique(clip, logicalName);
        else
            AddClipUnique(clip, clip.name);
    }

    void AddAllClipsFromAsset(string resourcesPath)
    {
        var clips = UnityEngine.Resources.LoadAll<AnimationClip>(resourcesPath);
        if (clips == null) return;
        for (int i = 0; i < clips.Length; i++)
        {
            var clip = clips[i];
            if (clip == null) continue;
            // Generic names such as "Take 001" repeat across assets, so they become
            // "<path>_take<i>". For example, index 2 of "X/Y_MergedAnims" becomes
            // "X/Y_MergedAnims_take2".
            string name = IsGenericTakeName(clip.name) ? $"{resourcesPath}_take{i}" : clip.name;
            AddClipUnique(clip, name);
        }
    }

    void AddClipsFromFolderByAssetName(string folder)
    {
        var loaded = UnityEngine.Resources.LoadAll(folder, typeof(AnimationClip));
        if (loaded == null) return;
        for (int i = 0; i < loaded.Length; i++)
        {
            var clip = loaded[i] as AnimationClip;
            if (clip == null) continue;
            string name = clip.name;
            if (IsGenericTakeName(name))
                name = folder.Replace('/', '_') + "_clip" + i;
            AddClipUnique(clip, name);
        }
    }

    /// <summary>
    /// Empty names also count as generic, so callers rename those clips instead of AddClipUnique
    /// dropping them.
    /// </summary>
    static bool IsGenericTakeName(string name)
    {
        if (string.IsNullOrEmpty(name)) return true;
        string ln = name.ToLowerInvariant();
        return ln == "mixamo.com"
            || ln.StartsWith("take ")
            || ln == "take001"
            || ln == "take 001"
            || ln.StartsWith("__preview__");
    }

    /// <summary>
    /// Clips shorter than 0.05 s and "__preview__" clips are skipped. The comparison is strict, so
    /// among clips of equal length the first one wins. The result is null when nothing qualifies.
    /// </summary>
    static AnimationClip PickBestClip(AnimationClip[] clips)
    {
        if (clips == null || clips.Length == 0) return null;
        AnimationClip best = null;
        float bestLen = -1f;
        for (int i = 0; i < clips.Length; i++)
        {
            var c = clips[i];
            if (c == null || c.length < 0.05f) continue;
            if (c.name != null && c.name.StartsWith("__preview__", System.StringComparison.Ordinal))
                continue;
            if (c.length > bestLen)
            {
                bestLen = c.length;
                best = c;
            }
        }
        return best;
    }

    /// <summary>
    /// Rejects null clips, empty names, clips shorter than 0.05 s and names that are already
    /// present. Nothing is ever replaced.
    /// </summary>
    void AddClipUnique(AnimationClip clip, string logicalName)
    {
        if (clip == null || string.IsNullOrEmpty(logicalName)) return;
        if (clip.length < 0.05f) return;
        if (_clips.ContainsKey(logicalName)) return;
        _clips[logicalName] = clip;
    }

    void AddClips(AnimationClip[] clips)
    {
        if (clips == null) return;
        foreach (var c in clips)
            AddClipUnique(c, c != null ? c.name : null);
    }

    void AddClip(AnimationClip clip)
    {
        AddClipUnique(clip, clip != null ? clip.name : null);
    }

    /// <summary>
    /// Each role first searches its preferred keywords. The broader fallback keywords are tried
    /// only when no preferred keyword matches any name. Empty roles are then filled from related
    /// roles at the end.
    /// </summary>
    void AssignRoles()
    {
        var names = new List<string>(_clips.Keys);

        // Matching is done on lowercased names, so these keys must stay lowercase to match
        // anything.
        _idle = PickPrefer(names,
            new[] { "idle_4", "idle_02", "_idle", "idle" },
            new[] { "stand", "wait", "breath" });
        _run = PickPrefer(names,
            new[] { "_running", "running" },
            new[] { "run_02", "_run", "run", "sprint", "jog" });
        _walk = PickPrefer(names,
            new[] { "_walking", "walking" },
            new[] { "_walk", "walk" });
        _jump = PickPrefer(names,
            new[] { "hop_with_arms_raised", "_jump", "jump", "hop" },
            null);

        _meleeWeapon = PickPrefer(names,
            new[] { "reaping_swing", "double_combo_attack", "double_blade_spin", "weaponcombo",
                "biped_weaponcombo", "shared_weaponcombo", "double_combo", "weapon_combo" },
            new[] { "slash", "strike", "melee", "attack", "weapon" });
        _unarmed = PickPrefer(names,
            new[] { "punch_combo", "punch", "boxing_practice", "boxing" },
            new[] { "simple_kick", "kick", "combo" });
        // The generic attack role prefers a weapon combo, then the unarmed clip. It falls back to
        // cast only in the fix-ups below.
        _attack = FirstExisting(_meleeWeapon, _unarmed);
        _cast = PickPrefer(names,
            new[] { "mage_soell_cast", "mage_spell_cast", "spellcast", "spell_cast" },
            new[] { "soell", "cast", "spell", "shoot", "heal", "channel" });
        _castCharged = PickPrefer(names,
            new[] { "charged_spell_cast", "chargedspell", "charged_spell", "mage_soell_cast_5", "mage_soell_cast_8" },
            new[] { "charged" });
        // When both cast lists choose the same clip, only the normal cast keeps it, so
        // ResolveCastClip never treats that clip as a separate charged variant.
        if (_castCharged == _cast)
            _castCharged = null;
        _death = PickPrefer(names,
            new[] { "fall_dead", "_dead", "dead" },
            new[] { "death", "die", "injury", "dying" });
        _dance = PickPrefer(names,
            new[] { "cardio_dance", "hip_hop_dance", "breakdance", "funnydancing", "_dance", "dance" },
            new[] { "cardio", "hip_hop", "break" });

        // An idle that came from the body asset (ending in "_Body") is swapped for a dedicated
        // idle clip whenever one matches.
        if (_idle != null && _idle.EndsWith("_Body", System.StringComparison.Ordinal))
        {
            string upgrade = Pick(names, "idle_4", "idle_02", "idle");
            if (upgrade != null && upgrade != _idle)
                _idle = upgrade;
        }

        // The order matters here: attack copies cast before cast falls back to the charged clip,
        // so a unit with only a charged cast clip ends up with a null attack.
        if (_idle == null) _idle = _walk ?? _run;
        if (_run == null) _run = _walk;
        if (_walk == null) _walk = _run;
        if (_attack == null) _attack = _cast;
        if (_cast == null) _cast = _castCharged;
    }

    /// <summary>
    /// Stores the warrior weapon combo as "Shared_WeaponCombo", which the "shared_weaponcombo" key
    /// in AssignRoles can match for units that have no combo of their own.
    /// </summary>
    void LoadSharedMeleeWeaponClips()
    {
        string aliasBase = "Characters/Human_Warrior_Anims/Human_Warrior_Biped_WeaponCombo";
        AddClipsFromAsset(aliasBase, "Shared_WeaponCombo");
    }

    /// <summary>
    /// Returns null when there are no matches and no fallbacks, which leaves the role empty.
    /// </summary>
    static string PickPrefer(List<string> names, string[] preferred, string[] fallbacks)
    {
        string best = PickBestMatch(names, preferred);
        if (best != null) return best;
        if (fallbacks != null)
            return PickBestMatch(names, fallbacks);
        return null;
    }

    /// <summary>
    /// The score is key length × 10, plus 50 when the name contains "_"+key or ends with the key,
    /// plus the full name length, plus 80 for the exact names "idle_4", "running" and "walking".
    /// Example: for "Human_Warrior_Idle" (18 characters), key "_idle" scores 50+50+18=118 and key
    /// "idle" scores 40+50+18=108. The highest score across all keys wins, and ties keep the
    /// earlier match.
    /// </summary>
    static string PickBestMatch(List<string> names, string[] keys)
    {
        if (keys == null) return null;
        string best = null;
        int bestScore = -1;
        foreach (var key in keys)
        {
            foreach (var n in names)
            {
                string ln = n.ToLowerInvariant();
                if (!ln.Contains(key)) continue;
                // These per-key exclusions stop broad keywords from taking a clip that belongs to
                // another role, for example "attack" taking a punch or spell clip.
                if (key == "stand" && (ln.Contains("run") || ln.Contains("walk") || ln.Contains("weapon")))
                    continue;
                if (key == "move" && (ln.Contains("remove") || ln.Contains("weapon")))
                    continue;
                if (key == "attack" && (ln.Contains("punch") || ln.Contains("boxing") || ln.Contains("spell")))
                    continue;
                if (key == "weapon" && (ln.Contains("punch") || ln.Contains("boxing")))
                    continue;
                // Under the key "run", short names ending in "s" that contain "run" but not
                // "running" are skipped.
                if (key == "run" && !ln.Contains("running") && ln.EndsWith("s") && ln.Length < 12)
                    continue;
                // Walk and run keys skip backward, pickup, strafe and sideways clips, so plain
                // forward locomotion is chosen.
                if ((key.Contains("walk") || key == "run" || key.Contains("run")) &&
                    (ln.Contains("backward") || ln.Contains("pick_up") || ln.Contains("pickup") ||
                     ln.Contains("strafe") || ln.Contains("side")))
                    continue;
                int score = key.Length * 10 + (ln.Contains("_" + key) || ln.EndsWith(key) ? 50 : 0) + n.Length;
                if (ln == "idle_4" || ln == "running" || ln == "walking") score += 80;
                if (score > bestScore)
                {
                    bestScore = score;
                    best = n;
                }
            }
        }
        return best;
    }

    static string Pick(List<string> names, params string[] keys)
    {
        return PickBestMatch(names, keys);
    }

    /// <summary>
    /// Returns the first non-empty argument, or null. Passing null role slots is expected.
    /// </summary>
    static string FirstExisting(params string[] names)
    {
        foreach (var n in names)
            if (!string.IsNullOrEmpty(n)) return n;
        return null;
    }

    /// <summary>
    /// Derives the weapon kind from the main hand. An empty hand, a missing Equipment component or
    /// a wand all count as unarmed.
    /// </summary>
    public void PlayAttackPulse()
    {
        PlayAttackPulse(ResolveEquippedMeleeKind());
    }

    /// <summary>Client predicted LMB — do not call on server copy (duplicate anim + race guards).</summary>
    public void PlayAttackPulse(WeaponKind weaponKind)
    {
        if (!_bound || _dead) return;

        string clip;
        // Swords and staves prefer the weapon combo and unarmed prefers punches. Any other kind
        // passed in directly goes straight to the generic attack, then cast.
        if (weaponKind == WeaponKind.Sword || weaponKind == WeaponKind.Staff)
            clip = FirstExisting(_meleeWeapon, _attack, _cast);
        else if (weaponKind == WeaponKind.None)
            clip = FirstExisting(_unarmed, _attack, _cast);
        else
            clip = FirstExisting(_attack, _cast, _castCharged);

        if (string.IsNullOrEmpty(clip)) return;

        // The lock lasts 85% of the clip with a minimum of 0.3 s. For example, a 1.2 s clip locks
        // for 1.02 s and a 0.3 s clip locks for 0.3 s. If the clip length is unknown, 0.5 s is
        // assumed.
        float clipLen = _clips.TryGetValue(clip, out var ac) && ac != null ? ac.length : 0.5f;
        _attackLockUntil = Time.time + Mathf.Max(0.3f, clipLen * 0.85f);
        _emoting = false;
        Play(clip, force: true);
        // The weapon stays drawn for 90% of the clip, with a minimum of 0.45 s.
        if (weaponKind == WeaponKind.Sword || weaponKind == WeaponKind.Staff)
            GetComponent<WeaponVisual>()?.SetDrawn(true, Mathf.Max(0.45f, clipLen * 0.9f));
    }

    /// <summary>DPS bow / ranged phys — soell/spell or punch fallback, ~55% of clip, shorter lock.</summary>
    public void PlayRangedShootPulse()
    {
        if (!_bound || _dead) return;
        string clip = FirstExisting(_cast, _castCharged, _attack, _unarmed);
        if (string.IsNullOrEmpty(clip)) return;

        float clipLen = _clips.TryGetValue(clip, out var ac) && ac != null ? ac.length : 0.45f;
        // The lock is 55% of the clip, clamped between 0.28 and 0.65 s. For example, a 2 s clip
        // locks for 0.65 s and a 0.4 s clip locks for 0.28 s.
        _attackLockUntil = Time.time + Mathf.Clamp(clipLen * 0.55f, 0.28f, 0.65f);
        _emoting = false;
        Play(clip, force: true);
    }

    WeaponKind ResolveEquippedMeleeKind()
    {
        var eq = GetComponent<Equipment>();
        var md = eq != null ? eq.MainHand : null;
        if (md == null || md.weaponKind == WeaponKind.None || md.weaponKind == WeaponKind.Wand)
            return WeaponKind.None;
        return md.weaponKind;
    }

    /// <summary>Cut multi-hit melee clip short when the combo ends or target range breaks.</summary>
    public void CancelAttackPulse()
    {
        if (!_bound || _dead) return;
        // Counts as an attack when the lock is still running or the current clip is any attack or
        // cast role. The lock is cleared in either case.
        bool wasAttackClip = Time.time < _attackLockUntil
            || (!string.IsNullOrEmpty(_current)
                && (_current == _attack
                    || _current == _cast
                    || _current == _castCharged
                    || _current == _meleeWeapon
                    || _current == _unarmed));
        _attackLockUntil = 0f;
        if (!wasAttackClip) return;

        // An active cast takes over from the attack instead of returning to idle.
        if (IsCasting())
        {
            Play(ResolveCastClip(), force: true);
            return;
        }

        Play(FirstExisting(_idle, _walk, _run), force: true);
        GetComponent<WeaponVisual>()?.SetDrawn(false, 0.65f);
    }

    public bool HasDance => _bound && !string.IsNullOrEmpty(_dance);
    public bool IsEmoting => _emoting;
    public bool IsAttackLocked => Time.time < _attackLockUntil;

    /// <summary>
    /// Clears the attack lock so LateUpdate does not hold the old attack clip. LateUpdate keeps the
    /// dance going until the unit moves or enters combat.
    /// </summary>
    public bool TryPlayDance()
    {
        if (!HasDance || _dead) return false;
        _emoting = true;
        _attackLockUntil = 0f;
        Play(_dance, force: true);
        return true;
    }

    public void CancelEmote()
    {
        if (!_emoting) return;
        _emoting = false;
        // Idle is not forced while dead or casting, so the death hold and the cast clip stay in
        // place.
        if (!_dead && !IsCasting())
            Play(FirstExisting(_idle, _walk, _run), force: true);
    }

    /// <summary>Plays the death clip on unscaled time, or lays the visual down when no death clip exists.</summary>
    public void PlayDeath()
    {
        // Calling it twice is harmless: _dead blocks a second death, and only ResetAfterDeath
        // clears it.
        if (!_bound) return;
        if (_dead) return;

        _dead = true;
        _deathLieFallback = false;
        _enemyAi?.ClearMovementAnim();
        _healerAi?.ClearMovementAnim();
        string clip = FirstExisting(_death);
        if (string.IsNullOrEmpty(clip))
        {
            // No native death clip — freeze then tilt visual to lie down
            Play(FirstExisting(_idle), force: true);
            // Not looped, so LateUpdate's death hold freezes it on its last frame.
            _currentLoops = false;
            // The standing offset is saved before ApplyLieDownFallback lifts the visual, so
            // ResetAfterDeath can put it back.
            var standing = transform.Find("Visual");
            if (standing != null)
                _standingLocalPos = standing.localPosition;
            _deathLieFallback = true;
            ApplyLieDownFallback();
            return;
        }

        // The graph switches to unscaled time, so the death clip advances regardless of
        // Time.timeScale. ResetAfterDeath switches it back to game time.
        EnsureGraph();
        if (_graphReady && _graph.IsValid())
            _graph.SetTimeUpdateMode(DirectorUpdateMode.UnscaledGameTime);
        Play(clip, force: true);
    }

    /// <summary>Mesh/FBX death clip not found — rotate visual subtree toward horizontal pose.</summary>
    void ApplyLieDownFallback()
    {
        // LateUpdate calls this every frame while dead with the fallback active, so the tilted
        // pose is reapplied each frame.
        var visual = transform.Find("Visual");
        if (visual == null) return;
        visual.localRotation = Quaternion.Euler(90f, 0, 0);
        visual.localPosition = new Vector3(0f, 0.35f, 0f);
    }

    /// <summary>
    /// Reverses PlayDeath and OnHealthDied: it restores the visual transform, re-enables the
    /// CharacterController that OnHealthDied disabled, and returns the graph to game time before
    /// restarting idle.
    /// </summary>
    public void ResetAfterDeath()
    {
        _dead = false;
        var visual = transform.Find("Visual");
        // The lie-down lifted the visual; it goes back to where it stood.
        if (visual != null && _deathLieFallback)
            visual.localPosition = _standingLocalPos;
        _deathLieFallback = false;
        if (visual != null)
            visual.localRotation = Quaternion.identity;

        var cc = GetComponent<CharacterController>();
        if (cc != null)
            cc.enabled = true;

        if (_graphReady && _graph.IsValid())
            _graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);
        Play(FirstExisting(_idle, _walk, _run), force: true);
    }

    void Awake()
    {
        _cc = GetComponent<CharacterController>();
        _playerMove = GetComponent<PlayerMove>();
        _netPlayer = GetComponent<NetworkPlayerController>();
        _dpsCombat = GetComponent<DpsCombat>();
        _healerCombat = GetComponent<HealerCombat>();
        _enemyAi = GetComponent<EnemyAI>();
        _healerAi = GetComponent<HealerAI>();
        _crowd = GetComponent<CrowdControl>();
        // Schedules the first rebind check 0.2 s after Awake.
        _rebindAt = Time.time + 0.2f;

        var hp = GetComponent<Health>();
        if (hp != null)
        {
            hp.Died -= OnHealthDied;
            hp.Died += OnHealthDied;
        }
    }

    /// <summary>
    /// The CharacterController is disabled before PlayDeath, so IsGroundedForAnim treats the body
    /// as grounded from then on.
    /// </summary>
    void OnHealthDied(Health _)
    {
        _enemyAi?.ClearMovementAnim();
        _healerAi?.ClearMovementAnim();
        var cc = GetComponent<CharacterController>();
        if (cc != null)
            cc.enabled = false;

        PlayDeath();
    }

    void OnDestroy()
    {
        var hp = GetComponent<Health>();
        if (hp != null)
            hp.Died -= OnHealthDied;
        // Destroying the graph also destroys all of its playables.
        TeardownGraph();
    }

    void OnDisable()
    {
        TeardownGraph();
        // Nothing plays without the graph, so the next Play rebuilds it even for the same clip.
        _current = null;
    }

    /// <summary>
    /// Stops the pose in two places: on the current clip playable and on the Animator's speed. Once
    /// set, LateUpdate no longer ticks the crossfade or picks clips.
    /// </summary>
    public void FreezePose()
    {
        _poseFrozen = true;
        if (_graphReady && _clipPlayable.IsValid())
            _clipPlayable.SetSpeed(0);
        if (_animator != null)
        {
            _animator.applyRootMotion = false;
            _animator.speed = 0f;
        }
    }

    /// <summary>
    /// The branches run in priority order and each one returns: unbound, dead, crowd control,
    /// casting, emote, attack lock, then jump or movement.
    /// </summary>
    void LateUpdate()
    {
        if (_poseFrozen) return;
        TickCrossfade();

        // Example: moving 0.05 horizontally in a 0.02 s frame gives 2.5 units/s. Very small
        // deltaTime values are skipped to avoid dividing by near zero.
        if (_haveLastPos && Time.deltaTime > 0.0001f)
        {
            var d = (transform.position - _lastPos); d.y = 0;
            _measuredSpeed = d.magnitude / Time.deltaTime;
        }
        _lastPos = transform.position;
        _haveLastPos = true;

        // While unbound, the driver tries each frame to bind to a child named "Visual".
        if (!_bound)
        {
            var v = transform.Find("Visual");
            if (v != null) BindToVisual(v);
            else if (Time.time >= _rebindAt)
                _rebindAt = Time.time + 0.5f;
            return;
        }

        // Looped clips wrap their time by hand. For example, t = 1.3 on a 1.2 s clip becomes 0.1.
        // The jump clip is held on its last frame instead.
        if (_graphReady && _clipPlayable.IsValid() && _clips.TryGetValue(_current, out var playingClip))
        {
            double t = _clipPlayable.GetTime();
            if (_currentLoops)
            {
                if (t >= playingClip.length)
                    _clipPlayable.SetTime(t % playingClip.length);
            }
            else if (_current == _jump && t >= playingClip.length)
            {
                // Hold last frame (no rubber-band loop)
                _clipPlayable.SetTime(playingClip.length - 0.01);
            }
        }

        if (_dead)
        {
            if (_deathLieFallback)
                ApplyLieDownFallback();
            // The death clip is held 0.01 s before its end, so the body stays down instead of
            // reaching the end of the clip.
            if (_graphReady && _clipPlayable.IsValid() && _clips.TryGetValue(_current, out var deathClip))
            {
                double t = _clipPlayable.GetTime();
                if (t >= deathClip.length)
                    _clipPlayable.SetTime(deathClip.length - 0.01);
            }
            return;
        }

        // The unforced idle keeps the pose steady without restarting it every frame while the unit
        // is polymorphed, rooted or stunned.
        if (_crowd != null && (_crowd.IsPolymorphed || _crowd.IsRooted || _crowd.IsStunned))
        {
            CancelEmote();
            Play(_idle, force: false);
            return;
        }

        if (IsCasting())
        {
            CancelEmote();
            // Any running attack lock is cleared so it cannot override the cast once casting ends.
            bool resumeAttack = Time.time < _attackLockUntil ||
                                (!string.IsNullOrEmpty(_current) &&
                                 (_current == _attack || _current == _meleeWeapon || _current == _unarmed));
            _attackLockUntil = 0f;
            string castClip = ResolveCastClip();
            // The cast clip is forced when the unit comes out of an attack, or when it moves
            // between the normal and charged cast clips (or from idle). For example, a cast that
            // changes to 1.5 s switches to the charged clip.
            bool castChanged = !string.IsNullOrEmpty(_current)
                && _current != castClip
                && (_current == _cast || _current == _castCharged || _current == _idle);
            Play(castClip, force: resumeAttack || castChanged);
            return;
        }

        // Any single source counts: measured or reported speed, local or networked move input, or
        // the AI reporting movement.
        bool moving = PlanarSpeed() >= moveThreshold
            || (_playerMove != null && _playerMove.HasMoveInput)
            || (_netPlayer != null && _netPlayer.HasMoveInput)
            || (_enemyAi != null && _enemyAi.IsMoving)
            || (_healerAi != null && _healerAi.IsMoving);

        var presence = GetComponent<CombatPresence>();
        if (_emoting)
        {
            if (moving || (presence != null && presence.InCombat))
            {
                CancelEmote();
            }
            else
            {
                // The dance is forced only when something else replaced it, so it does not restart
                // every frame.
                if (_current != _dance)
                    Play(_dance, force: true);
                return;
            }
        }

        // The attack clip is held only while AutoAttack is missing or enabled. With auto-attack
        // disabled, the lock is dropped and locomotion resumes at once.
        if (Time.time < _attackLockUntil)
        {
            var autoAtk = GetComponent<AutoAttack>();
            if (autoAtk == null || autoAtk.IsEnabled)
                return;
            _attackLockUntil = 0f;
        }

        bool grounded = IsGroundedForAnim();
        bool takeoff = _wasGrounded && !grounded;
        // Landing forces idle to restart so the held jump frame does not carry over into the
        // landing.
        if (!_wasGrounded && grounded)
            Play(_idle, force: true);
        _wasGrounded = grounded;

        var motor = _netPlayer != null ? _netPlayer.GetComponent<NetworkPlayerMotor>() : null;
        // During spawn grace the jump clip is never chosen, even when airborne.
        bool pastSpawnGrace = motor == null || !motor.SpawnGraceActive;

        string target;
        bool force = false;
        if (pastSpawnGrace && !grounded && !string.IsNullOrEmpty(_jump))
        {
            target = _jump;
            // Only the takeoff frame restarts the jump. Later frames request it unforced, so it
            // keeps playing toward its held last frame.
            force = takeoff;
        }
        else if (moving)
            target = FirstExisting(_run, _walk, _idle);
        else
            target = FirstExisting(_idle, _walk, _run);

        Play(target, force: force);
    }

    /// <summary>
    /// The network motor's value wins when a motor exists. Otherwise a missing or disabled
    /// CharacterController reads as grounded.
    /// </summary>
    bool IsGroundedForAnim()
    {
        var motor = GetComponent<NetworkPlayerMotor>();
        if (motor != null)
            return motor.IsGrounded || motor.SpawnGraceActive;
        return _cc == null || !_cc.enabled || _cc.isGrounded;
    }

    /// <summary>
    /// Units with their own speed value use it. Networked owners also take the measured speed if it
    /// is larger, and remote copies use only the measured speed.
    /// </summary>
    float PlanarSpeed()
    {
        if (_playerMove != null)
            return _playerMove.PlanarSpeed;
        if (_netPlayer != null)
        {
            if (_netPlayer.IsOwner)
                return Mathf.Max(_netPlayer.PlanarSpeed, _measuredSpeed);
            return _measuredSpeed;
        }
        if (_cc == null) return _measuredSpeed;
        Vector3 v = _cc.velocity; v.y = 0;
        return Mathf.Max(v.magnitude, _measuredSpeed);
    }

    /// <summary>
    /// Casts lasting 1.2 s or more use the charged clip when one exists. For example, a 2 s cast
    /// gets the charged clip and a 0.8 s cast gets the normal one. With no cast clips at all, idle
    /// is used.
    /// </summary>
    string ResolveCastClip()
    {
        float dur = ActiveCastDuration();
        if (dur >= 1.2f && !string.IsNullOrEmpty(_castCharged))
            return _castCharged;
        return FirstExisting(_cast, _castCharged, _idle);
    }

    float ActiveCastDuration()
    {
        // Healer combat is checked before DPS combat. AI casters report no duration, so they
        // always get the normal cast clip.
        if (_healerCombat != null && _healerCombat.enabled && _healerCombat.IsCasting)
            return _healerCombat.ActiveCastDuration;
        if (_dpsCombat != null && _dpsCombat.enabled && _dpsCombat.IsCasting)
            return _dpsCombat.ActiveCastDuration;
        return 0f;
    }

    bool IsCasting()
    {
        if (_dpsCombat != null && _dpsCombat.enabled && _dpsCombat.IsCasting)
            return true;
        if (_healerCombat != null && _healerCombat.enabled && _healerCombat.IsCasting)
            return true;
        if (_enemyAi != null && _enemyAi.IsCasting) return true;
        if (_healerAi != null && _healerAi.IsCasting) return true;
        return false;
    }

    // -------------------------------------------------------
    // Playable graph
    // -------------------------------------------------------
    void EnsureGraph()
    {
        // Builds the graph only once per bind and needs an Animator. Without one, Play leaves the
        // graph unbuilt and returns.
        if (_graphReady && _graph.IsValid()) return;
        if (_animator == null) return;

        _graph = PlayableGraph.Create("UnitAnim");
        _graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

        _output = AnimationPlayableOutput.Create(_graph, "Animation", _animator);

        // Two-input mixer for crossfade
        _mixer = AnimationMixerPlayable.Create(_graph, 2);
        _output.SetSourcePlayable(_mixer);
        // Both mixer inputs start empty. Play sees the empty front slot and makes its first clip a
        // hard swap instead of a fade.
        _mixerFront = 0;

        _blend01 = 1f; // Start at full front input (no blend)
        _graph.Play();
        _graphReady = true;
    }

    void TeardownGraph()
    {
        // Destroying the graph invalidates the _mixer and _clipPlayable handles. The IsValid
        // checks elsewhere stop any use of them until EnsureGraph runs again.
        if (_graphReady && _graph.IsValid())
            _graph.Destroy();
        _graphReady = false;
        _blend01 = 1f;
    }

    /// <summary>Advances the mixer weights toward their target each frame.</summary>
    void TickCrossfade()
    {
        // _blend01 at 1 means no fade is running, so the weights are left alone.
        if (!_graphReady || !_mixer.IsValid()) return;
        if (_blend01 >= 0.999f) return;

        _blend01 = Mathf.MoveTowards(_blend01, 1f, Time.deltaTime / CrossfadeSeconds);

        // Smoothstep easing. For example, _blend01 = 0.25 gives t = 0.0625 × 2.5 ≈ 0.156. At 60
        // fps each frame adds about 0.11, so a fade lasts about nine frames.
        float t = _blend01 * _blend01 * (3f - 2f * _blend01);

        int backInput = 1 - _mixerFront;
        _mixer.SetInputWeight(_mixerFront, 1f - t);
        _mixer.SetInputWeight(backInput, t);

        // When the fade completes, the outgoing clip is disconnected and destroyed, and the back
        // slot becomes the front.
        if (_blend01 >= 0.999f)
        {
            _mixer.SetInputWeight(backInput, 1f);
            _mixer.SetInputWeight(_mixerFront, 0f);

            var old = _mixer.GetInput(_mixerFront);
            if (old.IsValid())
            {
                _graph.Disconnect(_mixer, _mixerFront);
                old.Destroy();
            }
            _mixerFront = backInput;
            _blend01 = 1f;
        }
    }

    /// <summary>
    /// Unknown or empty names are ignored, so role slots can be passed in without null checks.
    /// </summary>
    void Play(string clipName, bool force)
    {
        if (string.IsNullOrEmpty(clipName)) return;
        if (!_clips.TryGetValue(clipName, out var clip) || clip == null) return;
        if (!force && clipName == _current) return;

        EnsureGraph();

        if (!_graphReady || !_graph.IsValid() || !_mixer.IsValid())
            return;

        _current = clipName;
        // Only locomotion and dance loop. Attacks, casts, jump and death play once.
        _currentLoops = clipName == _idle || clipName == _walk || clipName == _run || clipName == _dance;

        // --- Clean up whatever is in the BACK slot ---
        int oldSlot = 1 - _mixerFront;
        var existing = _mixer.GetInput(oldSlot);
        if (existing.IsValid())
        {
            _graph.Disconnect(_mixer, oldSlot);
            existing.Destroy();
        }

        // --- Build the new clip playable in the back slot ---
        var newClip = AnimationClipPlayable.Create(_graph, clip);
        // Foot IK is off for every clip playable.
        newClip.SetApplyFootIK(false);
        newClip.SetTime(0);
        newClip.Play();

        _graph.Connect(newClip, 0, _mixer, oldSlot);
        _clipPlayable = newClip;

        // --- Force hard swap on first clip (mixer had no valid input yet) ---
        if (!_mixer.GetInput(_mixerFront).IsValid())
        {
            _mixer.SetInputWeight(oldSlot, 1f);
            _mixer.SetInputWeight(_mixerFront, 0f);
            _mixerFront = oldSlot;
            _blend01 = 1f;
        }
        else
        {
            // Start crossfade: back input weight goes 0→1 over CrossfadeSeconds
            _mixer.SetInputWeight(oldSlot, 0f);
            // TickCrossfade then moves the weight from the front slot to this back slot over
            // CrossfadeSeconds.
            _mixer.SetInputWeight(_mixerFront, 1f);
            _blend01 = 0f;
        }

        _graph.Play();
    }

    // -------------------------------------------------------
    // State
    // -------------------------------------------------------
    const float CrossfadeSeconds = 0.15f;

    // --- Playable graph ---
    float _blend01 = 1f;
    /// <summary>
    /// Play always writes into 1 - _mixerFront, and TickCrossfade flips this index once a fade
    /// finishes.
    /// </summary>
    int _mixerFront = 0; // Which mixer input slot (0 or 1) currently has the front clip
}
