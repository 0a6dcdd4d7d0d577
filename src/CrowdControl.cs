using UnityEngine;

/// <summary>
/// Crowd-control state on a player or mob. Consumers query SpeedMultiplier,
/// CanAct, and the hard-CC flags every frame instead of subscribing to
/// events — keeps the check a single cheap property everywhere.
/// </summary>
public class CrowdControl : MonoBehaviour
{
    private float _snareUntil;
    private float _snareFactor = 1f;
    private float _polyUntil;
    private float _rootUntil;
    private float _stunUntil;

    private CcVisualEffects _vfx;

    public bool IsSnared { get { return Time.time < _snareUntil; } }
    public bool IsPolymorphed { get { return Time.time < _polyUntil; } }
    public bool IsRooted { get { return Time.time < _rootUntil; } }
    public bool IsStunned { get { return Time.time < _stunUntil; } }

    public bool IsHardCCd { get { return IsPolymorphed || IsRooted || IsStunned; } }

    // A polymorphed or stunned caster can't cast, heal, or swing.
    public bool CanAct { get { return !IsPolymorphed && !IsStunned; } }

    // Polymorph, root and stun stop movement; otherwise the snare factor
    // applies while a snare is active.
    public float SpeedMultiplier
    {
        get
        {
            if (IsPolymorphed || IsRooted || IsStunned) return 0f;
            // The snare factor only applies once hard CC ends; any polymorph, root or stun gives
            // 0.
            return IsSnared ? _snareFactor : 1f;
        }
    }

    // Seconds left on each effect.
    public float SnareTimeLeft { get { return Mathf.Max(0f, _snareUntil - Time.time); } }
    public float PolyTimeLeft { get { return Mathf.Max(0f, _polyUntil - Time.time); } }
    public float RootTimeLeft { get { return Mathf.Max(0f, _rootUntil - Time.time); } }
    public float StunTimeLeft { get { return Mathf.Max(0f, _stunUntil - Time.time); } }

    void Awake()
    {
        EnsureVfx();
    }

    private void EnsureVfx()
    {
        _vfx = GetComponent<CcVisualEffects>();
        if (_vfx == null) _vfx = gameObject.AddComponent<CcVisualEffects>();
    }

    public void ApplySnare(float speedFactor, float duration)
    {
        // The factor is kept between 0.05 and 1, so a snare never fully stops a unit and never
        // speeds it up.
        speedFactor = Mathf.Clamp(speedFactor, 0.05f, 1f);
        // A deeper snare (lower factor) or one lasting longer replaces the
        // current snare, factor and timer both.
        if (!IsSnared || speedFactor < _snareFactor || Time.time + duration > _snareUntil)
        {
            _snareFactor = speedFactor;
            _snareUntil = Time.time + duration;
        }
    }

    public bool TryApplyPolymorph(float baseDuration)
    {
        EnsureVfx();
        float applied;
        var dr = TryGetComponent(out DiminishingReturns d) ? d : gameObject.AddComponent<DiminishingReturns>();
        // Diminishing returns can shorten the duration; results of 0.05 seconds or less are
        // rejected as immune.
        if (!dr.TryApplyCc(baseDuration, out applied) || applied <= 0.05f) return false;
        _polyUntil = Time.time + applied;
        // Polymorph overrides any root and stun that are already running.
        _rootUntil = 0f;
        _stunUntil = 0f;
        return true;
    }

    public bool TryApplyRoot(float baseDuration)
    {
        // A root can't land on a polymorphed or stunned target; diminishing returns are not
        // consumed when it is refused.
        if (IsPolymorphed || IsStunned) return false;
        EnsureVfx();
        float applied;
        var dr = TryGetComponent(out DiminishingReturns d) ? d : gameObject.AddComponent<DiminishingReturns>();
        if (!dr.TryApplyCc(baseDuration, out applied) || applied <= 0.05f) return false;
        _rootUntil = Time.time + applied;
        return true;
    }

    public bool TryApplyStun(float baseDuration)
    {
        if (IsPolymorphed) return false;
        EnsureVfx();
        float applied;
        var dr = TryGetComponent(out DiminishingReturns d) ? d : gameObject.AddComponent<DiminishingReturns>();
        if (!dr.TryApplyCc(baseDuration, out applied) || applied <= 0.05f) return false;
        _stunUntil = Time.time + applied;
        // A stun replaces a running root; an active polymorph blocks the stun.
        _rootUntil = 0f;
        return true;
    }

    // Ends polymorph, root, and stun immediately. A plain snare is
    // deliberately left in place.
    public void BreakHardCc()
    {
        _polyUntil = 0f;
        _rootUntil = 0f;
        _stunUntil = 0f;
        _vfx?.ClearAll();
    }

    // Removes every crowd-control effect, snares included; reports whether any was active.
    public bool CleanseMagical()
    {
        bool had = IsPolymorphed || IsRooted || IsStunned || IsSnared;
        _polyUntil = 0f;
        _rootUntil = 0f;
        _stunUntil = 0f;
        _snareUntil = 0f;
        _snareFactor = 1f;
        if (had) _vfx?.ClearAll();
        return had;
    }

    public void Clear()
    {
        _snareUntil = 0f;
        _snareFactor = 1f;
        _polyUntil = 0f;
        _rootUntil = 0f;
        _stunUntil = 0f;
        _vfx?.ClearAll();
    }
}
