using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Holy Priest — Flash Heal (Q, cast), Holy Stun (1), Renew (E), Cleanse (R), Trinket (T); the wand
/// (C) runs through <see cref="AutoAttack"/>. Friendly spells land on the current
/// <see cref="TargetingSystem"/> target when it is a friend, else on yourself.
/// </summary>
public class HealerCombat : MonoBehaviour
{
    [SerializeField] private TargetingSystem targeting;
    [SerializeField] private ManaResource mana;

    [Header("Flash Heal (Q)")]
    [SerializeField] private float flashHealAmount = 35f;
    [SerializeField] private float flashHealCastTime = 1.5f;
    [SerializeField] private float flashHealCooldown = 1.5f;
    [SerializeField] private float flashHealManaCost = 30f;
    [SerializeField] private Color healColor = new Color(0.95f, 0.9f, 0.55f, 1f);

    [Header("Holy Stun (1) — DR")]
    [SerializeField] private float stunDuration = 6f;
    [SerializeField] private float stunCooldown = 30f;
    [SerializeField] private float stunManaCost = 25f;

    [Header("Renew (E) — HoT")]
    [SerializeField] private float renewHealPerTick = 5f;
    [SerializeField] private float renewTickInterval = 1f;
    [SerializeField] private float renewDuration = 12f;
    [SerializeField] private float renewCooldown = 8f;
    [SerializeField] private float renewManaCost = 18f;

    [Header("Cleanse (R)")]
    [SerializeField] private float cleanseCooldown = 20f;
    [SerializeField] private float cleanseManaCost = 15f;

    [Header("Trinket (T)")]
    [SerializeField] private float trinketCooldown = 120f;

    [Header("Shared")]
    [SerializeField] private float eyeHeight = 1.2f;
    [SerializeField] private float globalCooldown = 1.5f;

    private float _nextHealTime;
    private float _nextStunTime;
    private float _nextRenewTime;
    private float _nextCleanseTime;
    private float _nextTrinketTime;
    private float _gcdUntil;
    private string _castHint;
    private float _castHintUntil;
    private GameObject _castOrb;

    /// <summary>Only Flash Heal has a cast time, so a cast is either running or not.</summary>
    private bool _casting;
    private float _castEndTime;
    private Health _castTarget;

    public float HealCooldown => flashHealCooldown;
    public float StunCooldown => stunCooldown;
    public float RenewCooldown => renewCooldown;
    public float CleanseCooldown => cleanseCooldown;
    public float TrinketCooldown => trinketCooldown;
    public float GlobalCooldown => globalCooldown;
    public float FlashHealManaCost => flashHealManaCost;
    public float StunManaCost => stunManaCost;
    public float RenewManaCost => renewManaCost;
    public float CleanseManaCost => cleanseManaCost;

    public float HealCooldownRemaining => Mathf.Max(0f, _nextHealTime - Time.time);
    public float StunCooldownRemaining => Mathf.Max(0f, _nextStunTime - Time.time);
    public float RenewCooldownRemaining => Mathf.Max(0f, _nextRenewTime - Time.time);
    public float CleanseCooldownRemaining => Mathf.Max(0f, _nextCleanseTime - Time.time);
    public float TrinketCooldownRemaining => Mathf.Max(0f, _nextTrinketTime - Time.time);
    public float GcdRemaining => Mathf.Max(0f, _gcdUntil - Time.time);
    /// <summary>The same 0.01s tolerance as DpsCombat, so a nearly expired GCD reads as ready.</summary>
    public bool OnGcd => GcdRemaining > 0.01f;
    public bool TrinketReady => TrinketCooldownRemaining <= 0.01f;
    public bool IsCasting => _casting;
    /// <summary>0 when idle, like DpsCombat.</summary>
    public float ActiveCastDuration => _casting ? flashHealCastTime : 0f;

    public float CastProgress
    {
        get
        {
            if (!_casting || flashHealCastTime <= 0.01f)
                return 0f;
            float left = Mathf.Max(0f, _castEndTime - Time.time);
            return 1f - left / flashHealCastTime;
        }
    }

    private void Awake()
    {
        if (targeting == null)
            targeting = GetComponent<TargetingSystem>();
        if (mana == null)
            mana = GetComponent<ManaResource>();
    }

    /// <summary>Clears GCD, cast, and all cooldowns.</summary>
    public void ResetCombatState()
    {
        _nextHealTime = 0f;
        _nextStunTime = 0f;
        _nextRenewTime = 0f;
        _nextCleanseTime = 0f;
        _nextTrinketTime = 0f;
        _gcdUntil = 0f;
        _casting = false;
        _castTarget = null;
        _castHint = null;
        ClearCastOrb();
    }

    /// <summary>Interrupt from another player: the cast is lost without a refund and the school is locked.</summary>
    public bool TryReceiveKick(SpellSchool school, float lockSeconds)
    {
        if (!_casting)
            return false;
        _casting = false;
        _castTarget = null;
        ShowHint("Kicked!");
        ClearCastOrb();
        var locks = TryGetComponent(out SchoolLock sl) ? sl : gameObject.AddComponent<SchoolLock>();
        locks.LockSchool(school, lockSeconds);
        return true;
    }

    /// <summary>Cancel cast (e.g. player died).</summary>
    public void CancelActiveCast(bool refund = true)
    {
        if (!_casting)
            return;
        CancelCast("Cancelled.", refund ? flashHealManaCost : 0f);
    }

    private void Update()
    {
        if (Time.timeScale <= 0f)
            return;

        var kb = Keyboard.current;
        if (kb == null)
            return;

        // Stunned or polymorphed: the cast is dropped without a refund, and only the trinket
        // answers, since breaking that crowd control is what it is for.
        var cc = GetComponent<CrowdControl>();
        if (cc != null && !cc.CanAct)
        {
            if (_casting)
            {
                _casting = false;
                _castTarget = null;
                ClearCastOrb();
            }
            if (!HudController.OwnsAbilityHotkeys && KeybindManager.Pressed(KeybindManager.Action.HealTrinket)
                && Time.time >= _nextTrinketTime)
                UseTrinket();
            return;
        }

        // During a cast no other ability fires; moving cancels it with a full refund.
        if (_casting)
        {
            if (HasMovementKeys(kb))
            {
                CancelCast("Interrupted by moving.", flashHealManaCost);
                return;
            }
            TickActiveCast();
            return;
        }

        // Don't cast spells while rebinding a key in Options.
        if (OptionsMenu.Instance != null && OptionsMenu.Instance.IsListening)
            return;

        // HUD buttons own input when the canvas is present (avoids double-fire).
        if (HudController.OwnsAbilityHotkeys)
            return;

        if (KeybindManager.Pressed(KeybindManager.Action.HealFlash) && Time.time >= _nextHealTime)
            BeginFlashHeal();

        if (KeybindManager.Pressed(KeybindManager.Action.HealStun) && Time.time >= _nextStunTime)
            CastHolyStun();

        if (KeybindManager.Pressed(KeybindManager.Action.HealRenew) && Time.time >= _nextRenewTime)
            CastRenew();

        if (KeybindManager.Pressed(KeybindManager.Action.HealCleanse) && Time.time >= _nextCleanseTime)
            CastCleanse();

        if (KeybindManager.Pressed(KeybindManager.Action.HealTrinket) && Time.time >= _nextTrinketTime)
            UseTrinket();
    }

    /// <summary>Activates an ability from a HUD button instead of a key press.</summary>
    public bool TryActivateFromHud(KeybindManager.Action action)
    {
        if (!enabled || Time.timeScale <= 0f)
            return false;

        // A button press cannot overlap a cast, and under stun or polymorph only the trinket works.
        if (_casting)
            return false;
        var cc = GetComponent<CrowdControl>();
        if (cc != null && !cc.CanAct && action != KeybindManager.Action.HealTrinket)
            return false;

        switch (action)
        {
            case KeybindManager.Action.HealFlash:
                if (Time.time < _nextHealTime) return false;
                BeginFlashHeal();
                return true;
            case KeybindManager.Action.HealStun:
                if (Time.time < _nextStunTime) return false;
                CastHolyStun();
                return true;
            case KeybindManager.Action.HealRenew:
                if (Time.time < _nextRenewTime) return false;
                CastRenew();
                return true;
            case KeybindManager.Action.HealCleanse:
                if (Time.time < _nextCleanseTime) return false;
                CastCleanse();
                return true;
            case KeybindManager.Action.HealTrinket:
                if (Time.time < _nextTrinketTime) return false;
                UseTrinket();
                return true;
            default:
                return false;
        }
    }

    private bool BlockedByGcd()
    {
        if (!OnGcd)
            return false;
        ShowHint($"GCD {GcdRemaining:0.0}s");
        return true;
    }

    private bool HolyLocked()
    {
        var locks = GetComponent<SchoolLock>();
        if (locks == null || !locks.IsLocked(SpellSchool.Holy))
            return false;
        ShowHint($"Silenced (Holy) — {locks.TimeLeft(SpellSchool.Holy):0.0}s");
        return true;
    }

    private void TriggerGcd()
    {
        _gcdUntil = Time.time + globalCooldown;
        GetComponent<AutoAttack>()?.OnCombatAbilityStarted(false);
    }

    private static bool HasMovementKeys(Keyboard keyboard) =>
        keyboard.wKey.isPressed || keyboard.aKey.isPressed || keyboard.sKey.isPressed || keyboard.dKey.isPressed;

    private void CancelCast(string reason, float refund)
    {
        _casting = false;
        _castTarget = null;
        ClearCastOrb();
        if (refund > 0f && mana != null)
            mana.Refund(refund);
        ShowHint(reason);
    }

    private void ClearCastOrb()
    {
        if (_castOrb != null)
        {
            Destroy(_castOrb);
            _castOrb = null;
        }
    }

    private void BeginFlashHeal()
    {
        if (BlockedByGcd() || HolyLocked())
            return;

        var kb = Keyboard.current;
        if (kb != null && HasMovementKeys(kb))
        {
            ShowHint("Must be standing still to cast.");
            return;
        }

        // Every check runs before mana is spent, so a refused cast costs nothing. The cooldown only
        // starts when the heal lands.
        var target = GetFriendlyTarget();
        if (target == null || !SpendMana(flashHealManaCost))
            return;

        TriggerGcd();
        _castTarget = target;
        _casting = true;
        _castEndTime = Time.time + flashHealCastTime;
        ClearCastOrb();
        _castOrb = SpellVfx.SpawnCastOrb(transform, healColor);
    }

    private void TickActiveCast()
    {
        // A dead target cancels without a refund; losing line of sight refunds the full cost.
        if (_castTarget == null || _castTarget.IsDead)
        {
            CancelCast("Your target died.", 0f);
            return;
        }

        if (!InSight(_castTarget))
        {
            CancelCast("Line of sight lost.", flashHealManaCost);
            return;
        }

        if (Time.time >= _castEndTime)
            FinishFlashHeal();
    }

    private void FinishFlashHeal()
    {
        var target = _castTarget;
        _casting = false;
        _castTarget = null;
        ClearCastOrb();
        if (target == null || target.IsDead)
            return;

        _nextHealTime = Time.time + flashHealCooldown;
        target.Heal(flashHealAmount, gameObject);
        SpellVfx.Burst(target.transform.position + Vector3.up * 1.2f, healColor, 10, 0.5f);
    }

    private void CastHolyStun()
    {
        if (BlockedByGcd() || HolyLocked())
            return;

        var target = GetHostileTarget();
        if (target == null)
            return;

        // Like Polymorph, a target immune through DR is refused before any mana is spent.
        var dr = target.TryGetComponent(out DiminishingReturns d) ? d : target.gameObject.AddComponent<DiminishingReturns>();
        if (dr.IsImmune)
        {
            ShowHint("Target is immune to CC (DR).");
            return;
        }

        if (!SpendMana(stunManaCost))
            return;

        var cc = target.TryGetComponent(out CrowdControl c) ? c : target.gameObject.AddComponent<CrowdControl>();
        if (!cc.TryApplyStun(stunDuration))
        {
            mana?.Refund(stunManaCost);
            ShowHint("Target is immune to stun.");
            return;
        }

        TriggerGcd();
        _nextStunTime = Time.time + stunCooldown;
        CombatPresence.HostileBetween(gameObject, target.gameObject);
        SpellVfx.Burst(target.transform.position + Vector3.up * 1.2f, new Color(1f, 0.85f, 0.4f), 10, 0.4f);
        ShowHint($"Holy Stun ({cc.StunTimeLeft:0.0}s)");
    }

    private void CastRenew()
    {
        if (BlockedByGcd() || HolyLocked())
            return;

        var target = GetFriendlyTarget();
        if (target == null || !SpendMana(renewManaCost))
            return;

        TriggerGcd();
        _nextRenewTime = Time.time + renewCooldown;
        // Renew does not stack: casting it again replaces the running one.
        var hot = target.TryGetComponent(out HotBuff h) ? h : target.gameObject.AddComponent<HotBuff>();
        hot.ApplyRenew(renewHealPerTick, renewTickInterval, renewDuration, gameObject);
        SpellVfx.Burst(target.transform.position + Vector3.up * 1.5f, new Color(0.45f, 1f, 0.55f), 6, 0.3f);
        ShowHint(target.gameObject == gameObject ? "Renew on you" : "Renew");
    }

    private void CastCleanse()
    {
        if (BlockedByGcd() || HolyLocked())
            return;

        var target = GetFriendlyTarget();
        if (target == null)
            return;

        // Like the trinket, Cleanse is only spent when there is something to remove.
        var cc = target.GetComponent<CrowdControl>();
        if (cc == null || !(cc.IsHardCCd || cc.IsSnared))
        {
            ShowHint("Nothing to cleanse.");
            return;
        }

        if (!SpendMana(cleanseManaCost))
            return;

        TriggerGcd();
        _nextCleanseTime = Time.time + cleanseCooldown;
        cc.CleanseMagical();
        SpellVfx.Burst(target.transform.position + Vector3.up * 1.2f, new Color(0.7f, 0.9f, 1f), 8, 0.4f);
        ShowHint("Cleansed!");
    }

    private void UseTrinket()
    {
        // The trinket is only consumed while hard CC is active.
        var cc = GetComponent<CrowdControl>();
        if (cc == null || !cc.IsHardCCd)
        {
            ShowHint("Trinket: not crowd controlled.");
            return;
        }

        cc.BreakHardCc();
        _nextTrinketTime = Time.time + trinketCooldown;
        GetComponent<AutoAttack>()?.OnCombatAbilityStarted(false);
        ShowHint("Trinket used!");
    }

    private bool SpendMana(float cost)
    {
        // A null mana counts as having enough, as in DpsCombat.
        if (mana != null && !mana.TrySpend(cost))
        {
            ShowHint("Not enough mana.");
            return false;
        }
        return true;
    }

    /// <summary>Yourself is always in sight; anyone else needs a clear line from the eyes.</summary>
    private bool InSight(Health target) =>
        target.gameObject == gameObject || LineOfSight.HasLOS(transform, target.transform, eyeHeight);

    /// <summary>
    /// The current target when it is a living friend in spell range and sight; with no target or a
    /// hostile one the spell lands on yourself.
    /// </summary>
    private Health GetFriendlyTarget()
    {
        var target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead || TargetingSystem.IsHostileTo(gameObject, target))
            target = GetComponent<Health>();
        if (target == null || target.IsDead)
            return null;

        if (!CombatRanges.InSpell(transform.position, target.transform.position))
        {
            ShowHint("Out of range.");
            return null;
        }

        if (!InSight(target))
        {
            ShowHint("Target not in line of sight.");
            return null;
        }

        return target;
    }

    /// <summary>The current target when it is a living enemy in spell range and sight.</summary>
    private Health GetHostileTarget()
    {
        var target = targeting != null ? targeting.CurrentTarget : null;
        if (target == null || target.IsDead)
        {
            ShowHint("You have no target.");
            return null;
        }

        if (!TargetingSystem.IsHostileTo(gameObject, target))
        {
            ShowHint("Must target an enemy.");
            return null;
        }

        if (!CombatRanges.InSpell(transform.position, target.transform.position))
        {
            ShowHint("Out of range.");
            return null;
        }

        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight))
        {
            ShowHint("Target not in line of sight.");
            return null;
        }

        return target;
    }

    private void ShowHint(string msg)
    {
        _castHint = msg;
        _castHintUntil = Time.time + 1.15f;
    }

    private void OnGUI()
    {
        // The cast bar, crowd-control line and auras are a fallback the canvas HUD replaces; hints
        // draw either way, as MeleeCombat's do, since the HUD has no place for them.
        if (!HudController.IsCanvasHudActive)
            DrawFallbackHud();

        if (Time.timeScale <= 0f || Time.time > _castHintUntil || string.IsNullOrEmpty(_castHint))
            return;

        var hintStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontSize = 18, fontStyle = FontStyle.Bold };
        bool positive = _castHint.StartsWith("Renew") || _castHint.StartsWith("Holy") || _castHint.StartsWith("Cleansed")
            || _castHint.StartsWith("Trinket used") || _castHint.StartsWith("Kicked");
        hintStyle.normal.textColor = positive ? new Color(1f, 0.85f, 0.3f, 1f) : new Color(1f, 0.35f, 0.3f, 1f);
        GUI.Label(new Rect(0f, Screen.height * 0.16f, Screen.width, 40f), _castHint, hintStyle);
    }

    private void DrawFallbackHud()
    {
        if (_casting)
        {
            float barWidth = 220f;
            float barHeight = 16f;
            float x = (Screen.width - barWidth) * 0.5f;
            float y = Screen.height * 0.68f;
            GUI.color = new Color(0f, 0f, 0f, 0.7f);
            GUI.DrawTexture(new Rect(x - 2f, y - 2f, barWidth + 4f, barHeight + 4f), GuiUtil.White);
            GUI.color = healColor;
            GUI.DrawTexture(new Rect(x, y, barWidth * CastProgress, barHeight), GuiUtil.White);
            GUI.color = Color.white;
            var castStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.UpperCenter, fontSize = 13, fontStyle = FontStyle.Bold };
            castStyle.normal.textColor = Color.white;
            GUI.Label(new Rect(x, y - 18f, barWidth, 18f), "Flash Heal", castStyle);
        }

        var cc = GetComponent<CrowdControl>();
        string ccLine = cc == null ? null
            : cc.IsStunned ? $"STUNNED {cc.StunTimeLeft:0.0}s"
            : cc.IsPolymorphed ? $"POLYMORPHED {cc.PolyTimeLeft:0.0}s"
            : cc.IsRooted ? $"ROOTED {cc.RootTimeLeft:0.0}s" : null;
        if (ccLine != null)
        {
            var ccStyle = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 20, fontStyle = FontStyle.Bold };
            ccStyle.normal.textColor = new Color(1f, 0.85f, 0.4f);
            GUI.Label(new Rect(0f, Screen.height * 0.4f, Screen.width, 40f), ccLine, ccStyle);
        }

        StatusUi.DrawAuras(new Rect(Screen.width * 0.5f - 160f, Screen.height - 120f, 320f, 18f), gameObject, false);
    }
}
