/*
 * Runs a player's automatic attack in one of three modes: off, melee or wand shooting. Each frame
 * Update reads toggle hotkeys, then passes a chain of gates (menus, spell casting, movement while
 * shooting, crowd control, target validity, range and line of sight); some gates end the mode,
 * others only reset the swing timer. Once progress fills over the weapon's swing time,
 * PerformSwing fires a homing projectile for wands or deals instant melee damage. Weapon profiles
 * come from the sibling Equipment component on demand, falling back to a shared unarmed profile,
 * and OnGUI draws hints and an optional swing bar.
 */
using UnityEngine;

public class AutoAttack : MonoBehaviour
{
    public enum Mode { Off, Wand, Melee }

    [SerializeField]
    private TargetingSystem targeting;

    [SerializeField]
    private float eyeHeight = 1.4f;

    [SerializeField]
    private float projectileSpeed = 28f;

    /// <summary>
    /// When false, OnGUI still draws hints but skips the immediate-mode swing bar.
    /// </summary>
    public bool UseLegacySwingGui { get; set; } = true;

    private Mode _mode;
    /// <summary>
    /// Fraction of the current swing from 0 to 1; reaching 1 fires a swing and resets it to 0.
    /// </summary>
    private float _swingProgress;
    /// <summary>
    /// Time.time until which _hint is drawn.
    /// </summary>
    private float _hintUntil;
    private string _hint;
    /// <summary>
    /// Built lazily by Unarmed and shared by every AutoAttack instance.
    /// </summary>
    private static ItemDef _unarmed;

    public Mode CurrentMode
    {
        get { return _mode; }
    }

    public bool IsEnabled
    {
        get { return _mode != Mode.Off; }
    }

    public float SwingProgress01
    {
        get { return _swingProgress; }
    }

    public static ItemDef Unarmed
    {
        get
        {
            if (_unarmed == null)
            {
                // Its id unarmed_fist is what StartMelee checks to show the Unarmed hint.
                _unarmed = new ItemDef
                {
                    id = "unarmed_fist",
                    displayName = "Unarmed",
                    weaponKind = WeaponKind.None,
                    isRangedWeapon = false,
                    autoDamage = 8f,
                    swingSeconds = 2.0f,
                    autoRange = 5f,
                    tint = new Color(0.85f, 0.8f, 0.7f),
                    description = "Fist / hand strike."
                };
            }
            return _unarmed;
        }
    }

    /// <summary>
    /// Reports 2.0 when the mode is Off, since ActiveWeapon is then null; otherwise the weapon's
    /// swing time floored at 0.4 s, the same timing Update uses.
    /// </summary>
    public float SwingSeconds
    {
        get
        {
            var w = ActiveWeapon;
            if (w == null) return 2.0f;
            return Mathf.Max(0.4f, w.swingSeconds);
        }
    }

    public ItemDef MainHand
    {
        get
        {
            var eq = GetComponent<Equipment>();
            return eq != null ? eq.MainHand : null;
        }
    }

    /// <summary>
    /// Active auto-attack profile for the current mode.
    /// </summary>
    public ItemDef ActiveWeapon
    {
        // Wand mode gives null if no wand is equipped; melee mode never gives null because
        // ResolveMeleeWeapon falls back to Unarmed; Off gives null.
        get
        {
            if (_mode == Mode.Wand) return ResolveWand();
            if (_mode == Mode.Melee) return ResolveMeleeWeapon();
            return null;
        }
    }

    /// <summary>True when a wand is equipped.</summary>
    public bool CanWandShoot
    {
        get { return ResolveWand() != null; }
    }

    /// <summary>
    /// Melee needs no equipment because the unarmed profile is always available.
    /// </summary>
    public bool CanMeleeAttack
    {
        get { return true; }
    }

    private void Awake()
    {
        // Uses a TargetingSystem on the same GameObject when none is assigned in the inspector.
        if (targeting == null) targeting = GetComponent<TargetingSystem>();
        FloatingCombatText.Ensure();
    }

    private void Update()
    {
        // Paused time and an options menu waiting for a key press skip the frame entirely, leaving
        // mode and progress as they are.
        if (!enabled || Time.timeScale <= 0f) return;
        if (OptionsMenu.Instance != null && OptionsMenu.Instance.IsListening) return;

        bool menuOpen = OptionsMenu.Instance != null && OptionsMenu.Instance.IsOpen;
        var sheet = GetComponent<CharacterSheetUI>();
        if (sheet != null && sheet.IsOpen) menuOpen = true;

        // Hotkeys are read here only when the HUD does not handle them.
        if (!HudController.OwnsAbilityHotkeys)
        {
            if (KeybindManager.Pressed(KeybindManager.Action.AutoAttack))
                ToggleMelee();
            if (KeybindManager.Pressed(KeybindManager.Action.HealWand))
                ToggleWand();
        }

        // Off mode, an open options menu or an open character sheet pauses the swing: progress and
        // swing visuals reset but the mode stays.
        if (_mode == Mode.Off || menuOpen)
        {
            ResetSwingTimer();
            return;
        }

        // Casting a spell ends wand shooting and non-warrior melee outright; warrior melee keeps
        // swinging.
        if (IsUnitCasting() && BlocksAutoDuringSpellCast)
        {
            StopAttackCore(null);
            return;
        }

        // Wand shooting ends as soon as the player moves; melee is not affected.
        if (_mode == Mode.Wand && IsPlayerMoving())
        {
            StopAttackCore(null);
            return;
        }

        var cc = GetComponent<CrowdControl>();
        if (cc != null && !cc.CanAct)
        {
            ResetSwingTimer();
            return;
        }

        // A missing, dead or non-hostile target keeps the mode but restarts the swing from zero.
        Health target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead || !TargetingSystem.IsHostileTo(gameObject, target))
        {
            ResetSwingTimer();
            return;
        }

        ItemDef weapon = ActiveWeapon;
        if (_mode == Mode.Wand && weapon == null)
        {
            StopAttack("No wand equipped.");
            return;
        }
        if (weapon == null) weapon = Unarmed;

        // Leaving range or sight resets progress, so a swing must fill completely while the target
        // stays hittable.
        if (!CanHit(target, weapon))
        {
            ResetSwingTimer();
            return;
        }

        float swing = Mathf.Max(0.4f, weapon.swingSeconds);
        // Example: a 2.0 s swing at 60 fps adds about 0.0083 per frame and fires after about 120
        // frames; swingSeconds below 0.4 is treated as 0.4.
        _swingProgress += Time.deltaTime / swing;
        if (_swingProgress < 1f) return;

        _swingProgress = 0f;
        PerformSwing(target, weapon, rangedWand: _mode == Mode.Wand);
    }

    private void ResetSwingTimer()
    {
        // Skips cancelling visuals when no swing is in progress, so resetting on every frame does
        // nothing extra.
        if (_swingProgress <= 0f) return;
        _swingProgress = 0f;
        CancelSwingVisuals();
    }

    private bool CanHit(Health target, ItemDef weapon)
    {
        // Allows 0.2 units of slack, measured between transform origins in 3D: an autoRange of 5
        // reaches up to 5.2 units.
        if (Vector3.Distance(transform.position, target.transform.position) > weapon.autoRange + 0.2f)
            return false;
        return LineOfSight.HasLOS(transform, target.transform, eyeHeight, 0.9f);
    }

    private ItemDef ResolveWand()
    {
        var eq = GetComponent<Equipment>();
        if (eq == null) return null;
        ItemDef w = eq.EquippedWand;
        // An item in the wand slot counts only if its weaponKind is Wand.
        return (w != null && w.weaponKind == WeaponKind.Wand) ? w : null;
    }

    private ItemDef ResolveMeleeWeapon()
    {
        var main = MainHand;
        // A missing main-hand item, one of kind None, or a wand all melee as Unarmed.
        if (main == null || main.weaponKind == WeaponKind.None) return Unarmed;
        if (main.weaponKind == WeaponKind.Wand) return Unarmed;
        return ToMeleeProfile(main);
    }

    private static ItemDef ToMeleeProfile(ItemDef src)
    {
        if (src == null) return Unarmed;
        // Non-ranged, non-staff items are returned as the same instance; otherwise a clone is
        // changed, so the equipped item keeps its values.
        if (!src.isRangedWeapon && src.weaponKind != WeaponKind.Staff) return src;
        var c = ItemDef.Clone(src);
        c.isRangedWeapon = false;
        // Ranges above 6 drop to 5, so 30 becomes 5 while 6 stays 6.
        if (c.autoRange > 6f) c.autoRange = 5f;
        return c;
    }

    /// <summary>Toggles melee auto-attack.</summary>
    public void Toggle()
    {
        if (_mode == Mode.Melee)
            StopAttack();
        else
            StartMelee();
    }

    /// <summary>Toggles melee auto-attack.</summary>
    public void ToggleMelee()
    {
        if (_mode == Mode.Melee)
            StopAttack();
        else
            StartMelee();
    }

    public void ToggleWand()
    {
        if (_mode == Mode.Wand)
            StopAttack();
        else
            StartWand();
    }

    public bool TryToggleWand()
    {
        if (_mode == Mode.Wand)
        {
            StopAttack();
            return true;
        }
        return StartWand();
    }

    public bool StartWand()
    {
        if (ResolveWand() == null)
        {
            ShowHint("Need a wand equipped.");
            return false;
        }

        // Switching from another mode cancels that mode's swing visuals; re-entering wand mode
        // only restarts progress.
        if (_mode != Mode.Wand)
            CancelSwingVisuals();
        _mode = Mode.Wand;
        _swingProgress = 0f;
        ShowHint("Wand Shoot ON");
        return true;
    }

    public bool StartMelee()
    {
        if (_mode != Mode.Melee)
            CancelSwingVisuals();
        _mode = Mode.Melee;
        _swingProgress = 0f;
        var w = ResolveMeleeWeapon();
        // The hint compares the resolved profile's id with the unarmed id.
        ShowHint(w != null && w.id == "unarmed_fist" ? "Attack ON (Unarmed)" : "Attack ON");
        return true;
    }

    public void StopAttack(string hint = null)
    {
        // Already off: only the timer resets and no hint is shown. A null hint becomes the default
        // message, while an empty string shows nothing.
        if (_mode == Mode.Off)
        {
            ResetSwingTimer();
            return;
        }
        StopAttackCore(hint ?? "Auto-attack OFF");
    }

    /// <summary>
    /// Called when a combat ability begins. Wand shooting always stops; melee keeps running for
    /// melee abilities or the warrior class and stops otherwise, silently in every case.
    /// </summary>
    public void OnCombatAbilityStarted(bool isMeleeAttackAbility = false)
    {
        if (_mode == Mode.Off) return;

        if (_mode == Mode.Wand)
        {
            StopAttackCore(null);
            return;
        }

        if (isMeleeAttackAbility || IsWarriorClass()) return;

        StopAttackCore(null);
    }

    /// <summary>
    /// Shared stop path; the caller decides the hint, and null or empty shows none.
    /// </summary>
    private void StopAttackCore(string hint)
    {
        _mode = Mode.Off;
        _swingProgress = 0f;
        CancelSwingVisuals();
        if (!string.IsNullOrEmpty(hint)) ShowHint(hint);
    }

    /// <summary>
    /// Turns melee on only for the warrior class, unlike StartMelee which works for any class; does
    /// nothing if melee is already on.
    /// </summary>
    public void EnableAttack()
    {
        if (!IsWarriorClass()) return;
        if (_mode == Mode.Melee) return;
        if (_mode != Mode.Off) CancelSwingVisuals();
        _mode = Mode.Melee;
        _swingProgress = 0f;
        ShowHint("Attack ON");
    }

    private bool BlocksAutoDuringSpellCast
    {
        get
        {
            if (_mode == Mode.Wand) return true;
            if (_mode == Mode.Melee && !IsWarriorClass()) return true;
            return false;
        }
    }

    private bool IsWarriorClass()
    {
        var loadout = GetComponent<ClassLoadout>();
        // Warrior here means a ClassLoadout whose current class is PlayerClass.Melee; a missing
        // ClassLoadout counts as non-warrior.
        return loadout != null && loadout.CurrentClass == PlayerClass.Melee;
    }

    private void CancelSwingVisuals()
    {
        var anim = GetComponent<UnitAnimDriver>();
        if (anim != null) anim.CancelAttackPulse();
        var wv = GetComponent<WeaponVisual>();
        if (wv != null) wv.CancelSwing();
    }

    private bool IsUnitCasting()
    {
        var dps = GetComponent<DpsCombat>();
        // Only enabled combat components count as casting.
        if (dps != null && dps.enabled && dps.IsCasting) return true;
        var heal = GetComponent<HealerCombat>();
        return heal != null && heal.enabled && heal.IsCasting;
    }

    private void PerformSwing(Health target, ItemDef weapon, bool rangedWand)
    {
        Vector3 dir = target.transform.position - transform.position;
        dir.y = 0f;
        // Turns only on the horizontal plane and only when the target is more than 0.1 units away
        // horizontally, avoiding a zero look direction.
        if (dir.sqrMagnitude > 0.01f)
            transform.rotation = Quaternion.LookRotation(dir.normalized, Vector3.up);

        var weaponVisual = GetComponent<WeaponVisual>();
        if (rangedWand)
        {
            if (weaponVisual != null) weaponVisual.PlaySwing(ranged: true);
            // The shoot pulse is skipped while casting, though the weapon visual above still
            // plays.
            if (!IsUnitCasting())
            {
                var anim = GetComponent<UnitAnimDriver>();
                if (anim != null) anim.PlayRangedShootPulse();
            }
        }
        else
        {
            if (!IsUnitCasting())
            {
                var anim = GetComponent<UnitAnimDriver>();
                if (anim != null)
                {
                    var kind = weapon != null ? weapon.weaponKind : WeaponKind.None;
                    // A wand kind maps to None, so the animation driver plays its bare-hand
                    // attack.
                    if (kind == WeaponKind.Wand) kind = WeaponKind.None;
                    anim.PlayAttackPulse(kind);
                }
            }
        }

        if (rangedWand)
        {
            // The muzzle sits 1.35 up, 0.45 forward and 0.15 right of the player, computed after
            // the turn above so forward points at the target.
            Vector3 muzzle = transform.position + Vector3.up * 1.35f
                             + transform.forward * 0.45f + transform.right * 0.15f;

            var proj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
            proj.name = "WandAuto";
            proj.transform.position = muzzle;
            proj.transform.localScale = Vector3.one * 0.2f;
            var r = proj.GetComponent<Renderer>();
            if (r != null) r.material = ArtLibrary.LitMaterial(weapon.tint);
            // The sphere's collider is removed, so the projectile object takes no part in physics
            // contacts.
            Destroy(proj.GetComponent<Collider>());
            SpellVfx.AttachTrail(proj, weapon.tint);

            float dist = Vector3.Distance(muzzle, target.transform.position);
            // Lifetime is flight time plus 0.35 s, clamped to 0.6 to 6 s, with speed floored at 1.
            // Example: 14 units at speed 28 gives 0.5 + 0.35 = 0.85 s; 1 unit gives about 0.39,
            // raised to 0.6.
            float life = Mathf.Clamp(dist / Mathf.Max(1f, projectileSpeed) + 0.35f, 0.6f, 6f);
            var sp = proj.AddComponent<SpellProjectile>();
            // Damage is rolled at launch and carried by the projectile.
            float dmg = weapon.RollAutoDamage();
            sp.InitHoming(gameObject, target, projectileSpeed, dmg, life, 0.55f, 1f, 0f);
            SpellVfx.Burst(muzzle, weapon.tint, 5, 0.22f);
        }
        else
        {
            // Melee damage lands on the frame the swing completes, with no travel time.
            target.TakeDamage(weapon.RollAutoDamage(), gameObject);
            SpellVfx.Burst(target.transform.position + Vector3.up * 1.15f, weapon.tint, 7, 0.28f);
        }
    }

    private void OnGUI()
    {
        if (!enabled || Time.timeScale <= 0f) return;

        // Hints draw with the canvas swing bar too, which shows only the weapon and mode.
        if (!string.IsNullOrEmpty(_hint) && Time.time <= _hintUntil)
        {
            // A hint stays on screen for 1.05 s after ShowHint.
            GuiUtil.LabelOutlined(
                new Rect(0, Screen.height * 0.15f, Screen.width, 24f),
                _hint, 16, TextAnchor.MiddleCenter, new Color(1f, 0.9f, 0.4f), Color.black);
        }

        if (!UseLegacySwingGui) return;

        const float w = 240f;
        const float h = 16f;
        // The bar is 240 by 16 pixels, centered horizontally and 122 pixels above the bottom edge,
        // drawn as a 2-pixel black frame, a dark track and a fill.
        float x = (Screen.width - w) * 0.5f;
        float y = Screen.height - 122f;

        GUI.color = new Color(0f, 0f, 0f, 0.8f);
        GUI.DrawTexture(new Rect(x - 2f, y - 2f, w + 4f, h + 4f), GuiUtil.White);

        GUI.color = new Color(0.1f, 0.1f, 0.12f, 1f);
        GUI.DrawTexture(new Rect(x, y, w, h), GuiUtil.White);

        GUI.color = IsEnabled ? new Color(1f, 0.82f, 0.2f) : new Color(0.35f, 0.35f, 0.38f);
        // Fill width is progress times 240, gold while a mode is on and grey when off.
        GUI.DrawTexture(new Rect(x, y, w * Mathf.Clamp01(_swingProgress), h), GuiUtil.White);

        var weapon = ActiveWeapon;
        string modeLabel = _mode == Mode.Wand ? "WAND"
            : (_mode == Mode.Melee ? "ATK" : "OFF");
        // With mode Off, ActiveWeapon is null and only OFF is shown.
        string label = weapon != null
            ? $"{weapon.displayName}  {modeLabel}"
            : modeLabel;
        GuiUtil.LabelOutlined(new Rect(x, y - 20f, w, 18f), label,
            13, TextAnchor.MiddleCenter, Color.white, Color.black);
    }

    private void ShowHint(string msg)
    {
        _hint = msg;
        _hintUntil = Time.time + 1.05f;
    }

    /// <summary>
    /// Counts as moving if any of the three controllers reports move input, or if the motor or
    /// controller has planar speed above 0.2.
    /// </summary>
    private bool IsPlayerMoving()
    {
        var ctrl = GetComponent<NetworkPlayerController>();
        if (ctrl != null && ctrl.HasMoveInput) return true;

        var move = GetComponent<PlayerMove>();
        if (move != null && move.HasMoveInput) return true;

        var motor = GetComponent<NetworkPlayerMotor>();
        if (motor != null && motor.HasMoveInput) return true;

        // Fallback: if planar speed is detectable above small numeric noise.
        if (motor != null && motor.PlanarSpeed > 0.2f) return true;
        if (ctrl != null && ctrl.PlanarSpeed > 0.2f) return true;

        return false;
    }
}
