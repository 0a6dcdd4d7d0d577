/*
 * Runs a healer companion that, each frame, scores same-team allies by missing HP, danger, recent
 * damage and reach. It then either moves to reach that ally or rests at a spot beside and behind
 * the followed player, and it starts a timed Flash Heal cast or applies an instant Renew. Update
 * works in a fixed order: pause and death checks, then a crowd-control halt that aborts any cast,
 * then the damage-memory refresh, then either the cast tick or triage, movement, heal and Renew. A
 * smoothed per-ally HP memory is shared by UpdateDamageMemory, RecentlyDamaged and FinishCast.
 * Mana is spent when a cast starts, and InterruptCast refunds it. An on-screen overlay shows
 * silence and crowd-control timers and a cast bar.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(Health))]
[RequireComponent(typeof(CharacterController))]
[RequireComponent(typeof(ManaResource))]
[RequireComponent(typeof(TeamMember))]
public class HealerAI : MonoBehaviour
{
    [Header("Flash Heal")]
    [SerializeField] private float healAmount = 20f;
    [SerializeField] private float manaCost = 30f;
    [SerializeField] private float castTime = 1.5f;
    [SerializeField] private float healRange = 20f;
    [SerializeField] private float healCooldown = 0.25f;
    /// <summary>
    /// Thresholds are fractions of max HP, compared against Health.Normalized. An ally at or above
    /// this value is skipped by PickHealTarget unless RecentlyDamaged says otherwise. Any ally
    /// below it counts as recently damaged.
    /// </summary>
    [SerializeField] private float softHpThreshold = 0.92f;  // only top-off when a bit hurt
    /// <summary>
    /// At or below this fraction an ally gets +50 in triage, always qualifies for Flash Heal, pulls
    /// the healer within 6 units, and is refused by Renew.
    /// </summary>
    [SerializeField] private float criticalHpThreshold = 0.45f;
    /// <summary>
    /// Adds 40 to the healer's own triage score and lets Flash Heal target self at or below this
    /// fraction.
    /// </summary>
    [SerializeField] private float selfPreserveHp = 0.35f;    // self heal when breach close

    [Header("Renew (instant HoT)")]
    [SerializeField] private float renewManaCost = 18f;
    [SerializeField] private float renewHealPerTick = 4f;
    [SerializeField] private float renewTickInterval = 1f;
    [SerializeField] private float renewDuration = 12f;
    [SerializeField] private float renewCooldown = 1.2f;
    /// <summary>
    /// Renew only targets allies strictly between criticalHpThreshold and this value, which is 0.45
    /// &lt; hp &lt; 0.88 with the defaults.
    /// </summary>
    [SerializeField] private float renewHpThreshold = 0.88f;   // cast Renew below this, not critical

    [Header("Movement")]
    [SerializeField] private float followDistance = 5.5f;
    /// <summary>
    /// Horizontal distance to the followed target beyond which the healer walks straight back,
    /// ignoring the resting spot.
    /// </summary>
    [SerializeField] private float maxLeash = 14f;
    [SerializeField] private float moveSpeed = 5.2f;
    [SerializeField] private float turnSpeed = 9f;
    [SerializeField] private float gravity = -30f;
    [SerializeField] private float eyeHeight = 1.2f;
    [SerializeField] private float sideOffset = 2.4f;

    [Header("VFX")]
    [SerializeField] private Color idleColor = new Color(0.25f, 0.85f, 0.45f);
    [SerializeField] private Color castingTint = new Color(0.55f, 1f, 0.75f);

    private Health _self;
    private ManaResource _mana;
    private TeamMember _team;
    private CharacterController _controller;
    /// <summary>
    /// Awake adds a CrowdControl when none exists, so this is set from then on.
    /// </summary>
    private CrowdControl _cc;
    /// <summary>
    /// Stays null when a UnitVisual is present, and every tint change then does nothing.
    /// </summary>
    private Renderer _renderer;
    private Color _baseColor;
    private Transform _followTarget;
    private float _verticalVelocity;
    private float _nextHealTime;
    private float _nextRenewTime;
    private float _nextStrafeFlip;
    private bool _casting;
    /// <summary>
    /// Time.time at which the current Flash Heal lands. OnGUI reads it for the progress bar.
    /// </summary>
    private float _castEndTime;
    private Health _healTarget;
    /// <summary>
    /// _strafeSign flips every 1.4–2.8 s to vary the sideways drift. _sideSign is chosen once in
    /// Awake and fixes which flank the resting spot is on.
    /// </summary>
    private float _strafeSign = 1f;
    private float _sideSign = 1f;
    /// <summary>
    /// Keyed by the hash code of each ally's entity id. Holds an HP value that drops instantly and
    /// recovers slowly, which RecentlyDamaged compares against.
    /// </summary>
    private readonly Dictionary<int, float> _lastSeenHp = new();

    public bool IsCasting => _casting;
    /// <summary>
    /// Set by ApplyMove and ApplyGravityOnly, and cleared on death. ClearMovementAnim lets other
    /// code reset it.
    /// </summary>
    public bool IsMoving { get; private set; }
    public void ClearMovementAnim() => IsMoving = false;

    private void Awake()
    {
        _self = GetComponent<Health>();
        _mana = GetComponent<ManaResource>();
        _team = GetComponent<TeamMember>();
        _controller = GetComponent<CharacterController>();
        _cc = GetComponent<CrowdControl>();
        if (_cc == null) _cc = gameObject.AddComponent<CrowdControl>();
        if (GetComponent<DiminishingReturns>() == null)
            gameObject.AddComponent<DiminishingReturns>();

        _renderer = GetComponentInChildren<Renderer>();
        // With a UnitVisual present the renderer is dropped, so this class never recolours that
        // object.
        if (_renderer != null && GetComponent<UnitVisual>() == null)
        {
            // Enemy-team healers get their own idle and casting colours before _baseColor captures
            // the idle one.
            if (_team != null && _team.IsEnemy)
                idleColor = new Color(0.75f, 0.35f, 0.55f);
            _baseColor = idleColor;
            _renderer.material.color = idleColor;
            if (_team != null && _team.IsEnemy) castingTint = new Color(1f, 0.55f, 0.8f);
        }
        else _renderer = null;

        _mana.Configure(300f, 2f, true);
        _self.SetMaxHp(120f, true);
        _self.SetDestroyOnDeath(false);

        // A random flank, so two healers following one player are likely to spread out.
        _sideSign = Random.value < 0.5f ? -1f : 1f;
        _strafeSign = _sideSign;
        _nextStrafeFlip = Time.time + Random.Range(1.5f, 3f);
    }

    /// <summary>
    /// FindFollowTarget is also retried from Update while no target is set.
    /// </summary>
    private void Start() => FindFollowTarget();

    private void Update()
    {
        // A zero time scale freezes all behaviour, including gravity.
        if (Time.timeScale <= 0f) return;

        if (_self != null && _self.IsDead) { IsMoving = false; return; }
        // Stun or polymorph aborts a cast with a mana refund and allows only falling.
        if (_cc != null && (_cc.IsPolymorphed || _cc.IsStunned))
        {
            if (_casting) InterruptCast(refund: true);
            ApplyGravityOnly();
            return;
        }

        if (_followTarget == null) FindFollowTarget();

        // Runs before the casting branch so the HP memory stays current during a cast.
        UpdateDamageMemory();

        if (_casting)
        {
            TickCast();
            ApplyGravityOnly();
            return;
        }

        // Healer triage: who *needs* a player heal right now? Recently damaged beats lazy
        // percent-only math, self first under pressure — so we roam/hide instead of camping
        // a full-HP ally across the courtyard forever.
        Health triage = PickHealTarget();
        // Movement runs first, so the LOS and range checks in TryBeginHeal use the new position.
        // TryCastRenew then bails when TryBeginHeal has just started a cast, so at most one spell
        // begins per frame.
        HandleSmartMovement(triage);
        TryBeginHeal(triage);
        TryCastRenew(triage);
    }

    /// <summary>
    /// Drops of more than 0.5 HP are stored at once. Otherwise the memory eases 15% toward current
    /// HP per frame. For example, remembered 80 with current 100 gives 83, then 85.55 on the next
    /// frame. An ally seen for the first time is stored as is.
    /// </summary>
    private void UpdateDamageMemory()
    {
        TeamId team = _team != null ? _team.team : TeamId.Player;
        foreach (TeamMember tm in Object.FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
        {
            if (tm.team != team) continue;
            Health h = tm.GetComponent<Health>();
            if (h == null || h.IsDead) continue;
            int key = h.GetEntityId().GetHashCode();
            if (_lastSeenHp.TryGetValue(key, out float prev))
            {
                if (h.Current < prev - 0.5f) _lastSeenHp[key] = h.Current;
                else _lastSeenHp[key] = Mathf.Lerp(prev, h.Current, 0.15f);
            }
            else _lastSeenHp[key] = h.Current;
        }
    }

    /// <summary>
    /// An ally not yet in memory is never reported as damaged. Otherwise it counts if HP is over 1
    /// below the remembered value or below softHpThreshold.
    /// </summary>
    private bool RecentlyDamaged(Health h)
    {
        int key = h.GetEntityId().GetHashCode();
        if (!_lastSeenHp.TryGetValue(key, out float seen)) return false;
        return h.Current < seen - 1f || h.Normalized < softHpThreshold;
    }

    /// <summary>
    /// Only same-team members other than this object are considered. Without FindObjectsSortMode
    /// sorting, which match comes first is not fixed. A Player-team healer with no match falls back
    /// to any PlayerMove in the scene.
    /// </summary>
    private void FindFollowTarget()
    {
        TeamId team = _team != null ? _team.team : TeamId.Player;
        foreach (TeamMember tm in Object.FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
        {
            if (tm.team != team) continue;
            // Only the player of the same team (Player role or PlayerMove) is followed; the first one found wins.
            if (tm.role != ClassRole.Player && tm.GetComponent<PlayerMove>() == null) continue;
            if (tm.gameObject == gameObject) continue;
            _followTarget = tm.transform;
            return;
        }
        if (team == TeamId.Player)
        {
            PlayerMove p = Object.FindAnyObjectByType<PlayerMove>();
            if (p != null) _followTarget = p.transform;
        }
    }

    private void HandleSmartMovement(Health triage)
    {
        // Sideways direction flips on a timer. This affects both the LOS search and the idle
        // drift.
        if (Time.time >= _nextStrafeFlip)
        {
            _strafeSign *= -1f;
            _nextStrafeFlip = Time.time + Random.Range(1.4f, 2.8f);
        }

        Vector3 move = Vector3.zero;

        // ---- Has someone worth healing nearby? roam into LOS then pre-position.
        if (triage != null)
        {
            float d = Vector3.Distance(transform.position, triage.transform.position);
            bool hasLos = LineOfSight.HasLOS(transform, triage.transform, eyeHeight);
            bool critical = triage.Normalized <= criticalHpThreshold || triage == _self;

            // Repositioning kicks in without LOS, beyond 90% of range (18 units by default), or
            // past 6 units from a critical ally. Otherwise the healer falls through to follow
            // mode.
            if (!hasLos || d > healRange * 0.9f || (critical && d > 6f))
            {
                Vector3 toT = triage.transform.position - transform.position;
                toT.y = 0f;
                // Guards against normalizing or looking along a near-zero vector when standing on
                // the target.
                if (toT.sqrMagnitude > 0.01f)
                {
                    Vector3 chord = toT.normalized;
                    Vector3 strafe = Vector3.Cross(Vector3.up, chord) * _strafeSign;
                    // Without LOS a steering helper picks the direction. Inside heal range the
                    // move is mostly sideways (0.25 forward, 1 side). Outside it the move is
                    // mostly forward (0.85, 0.35).
                    if (!hasLos)
                        move = CombatSteering.SeekLosDirection(transform, triage.transform, eyeHeight, _strafeSign);
                    else if (d < healRange)
                        move = (chord * 0.25f + strafe).normalized;
                    else
                        move = (chord * 0.85f + strafe * 0.35f).normalized;
                    // Obstacle steering is applied here and again inside ApplyMove.
                    move = CombatSteering.SteerClear(transform, move);
                    transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(chord), turnSpeed * Time.deltaTime);
                }
                ApplyMove(move);
                // Returns so the follow logic below does not override the triage move.
                return;
            }
        }

        // ---- No one urgent: sit behind the player.
        if (_followTarget == null)
        {
            ApplyGravityOnly();
            return;
        }

        // The resting spot is followDistance behind and sideOffset to one side. For a target at
        // the origin facing +z with _sideSign 1, right is (-1,0,0), so the spot is (-2.4, y,
        // -5.5). If the target faces straight up or down, the healer's own back is used instead.
        Vector3 behind = -_followTarget.forward;
        behind.y = 0f;
        if (behind.sqrMagnitude < 0.01f)
            behind = -transform.forward;
        behind.Normalize();
        Vector3 right = Vector3.Cross(Vector3.up, behind);
        Vector3 desired = _followTarget.position + behind * followDistance + right * (_sideSign * sideOffset);
        desired.y = transform.position.y;

        Vector3 toDesired = desired - transform.position;
        toDesired.y = 0f;
        float distToDesired = toDesired.magnitude;
        float distToPlayer = Vector3.Distance(
            new Vector3(transform.position.x, 0f, transform.position.z),
            new Vector3(_followTarget.position.x, 0f, _followTarget.position.z));
        // The leash beats the resting spot. Within 0.7 units of the spot the healer only drifts
        // sideways at 20% speed.
        if (distToPlayer > maxLeash)
        {
            Vector3 back = _followTarget.position - transform.position;
            back.y = 0f;
            move = back.normalized;
        }
        else if (distToDesired > 0.7f)
            move = toDesired.normalized;
        else
            move = right * (_strafeSign * 0.2f);

        // Keeps facing the followed target whatever direction the move goes.
        Vector3 lookDir = _followTarget.position - transform.position;
        lookDir.y = 0f;
        if (lookDir.sqrMagnitude > 0.01f)
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(lookDir.normalized), turnSpeed * Time.deltaTime);

        ApplyMove(move);
    }

    /// <summary>
    /// Horizontal direction times moveSpeed, scaled by the crowd-control speed multiplier. For
    /// example, a 0.5 multiplier gives 2.6 units/s. A grounded fall speed is reset to -6 so the
    /// controller stays grounded.
    /// </summary>
    private void ApplyMove(Vector3 move)
    {
        move = CombatSteering.SteerClear(transform, move);
        if (_controller.isGrounded && _verticalVelocity < 0f) _verticalVelocity = -6f;
        _verticalVelocity += gravity * Time.deltaTime;
        float speedMult = _cc != null ? _cc.SpeedMultiplier : 1f;
        float speed = moveSpeed * speedMult;
        Vector3 step = move * speed;
        step.y = _verticalVelocity;
        _controller.Move(step * Time.deltaTime);
        // Counts as moving only with a non-trivial direction and usable speed, so a full root
        // reads as idle.
        IsMoving = move.sqrMagnitude > 0.01f && speed > 0.05f;
    }

    /// <summary>
    /// Checks cooldown, mana, Holy lock, target worth, LOS and range in that order. Mana is only
    /// taken by TrySpend after every check passes. _nextHealTime is not set here, because
    /// FinishCast or InterruptCast sets it when the cast ends.
    /// </summary>
    private void TryBeginHeal(Health prepicked)
    {
        if (Time.time < _nextHealTime) return;
        if (_mana == null || !_mana.Has(manaCost)) return;
        SchoolLock sl = GetComponent<SchoolLock>();
        if (sl != null && sl.IsLocked(SpellSchool.Holy)) return;

        Health target = prepicked != null ? prepicked : PickHealTarget();
        if (target == null) return;
        // Must be actually worth spending Flash Heal vs Renew path.
        if (target.Normalized > criticalHpThreshold &&
            !(target == _self && target.Normalized <= selfPreserveHp) &&
            target.Normalized > 0.65f)
            return;
        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight)) return;
        float d = Vector3.Distance(transform.position, target.transform.position);
        if (d > healRange) return;
        // Allies must be within healRange - 0.5 (19.5 by default), which leaves slack before
        // TickCast's abort distance. Self is exempt.
        if (d > healRange - 0.5f && target != _self) return;
        if (!_mana.TrySpend(manaCost)) return;

        _healTarget = target;
        _casting = true;
        _castEndTime = Time.time + castTime;

        if (_renderer != null) _renderer.material.color = castingTint;
    }

    /// <summary>
    /// An instant heal-over-time with its own cooldown. The triage pick is kept unless it is null,
    /// dead or at or above renewHpThreshold. For example, a pick at 0.95 switches to
    /// PickRenewTarget, while a pick at 0.40 is kept and then rejected as critical, so nothing is
    /// cast that frame.
    /// </summary>
    private void TryCastRenew(Health prepicked)
    {
        if (_casting) return;
        if (Time.time < _nextRenewTime) return;
        if (_mana == null || !_mana.Has(renewManaCost)) return;
        SchoolLock sl = GetComponent<SchoolLock>();
        if (sl != null && sl.IsLocked(SpellSchool.Holy)) return;

        Health target = prepicked;
        if (target == null || target.IsDead || target.Normalized >= renewHpThreshold)
            target = PickRenewTarget();
        if (target == null) return;
        // Renew is for chip damage, not emergency.
        if (target.Normalized <= criticalHpThreshold) return;
        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight)) return;
        if (Vector3.Distance(transform.position, target.transform.position) > healRange) return;

        HotBuff existing = target.GetComponent<HotBuff>();
        // An existing HotBuff component is reused. Only an active one blocks the cast.
        if (existing != null && existing.IsActive) return;
        if (!_mana.TrySpend(renewManaCost)) return;

        if (existing == null) existing = target.gameObject.AddComponent<HotBuff>();
        existing.ApplyRenew(renewHealPerTick, renewTickInterval, renewDuration, gameObject);
        _nextRenewTime = Time.time + renewCooldown;

        // A short-lived marker sphere with no collider. Renderer.material makes a per-object copy,
        // so that copy is destroyed alongside the object.
        GameObject flashObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        flashObj.name = "RenewSpark";
        flashObj.transform.position = target.transform.position + Vector3.up * 1.5f;
        flashObj.transform.localScale = Vector3.one * 0.28f;
        Renderer rr = flashObj.GetComponent<Renderer>();
        if (rr != null) { rr.material.color = new Color(0.45f, 1f, 0.55f); Object.Destroy(rr.material, 0.3f); }
        Object.Destroy(flashObj.GetComponent<Collider>());
        Object.Destroy(flashObj, 0.3f);
    }

    /// <summary>
    /// Picks the eligible ally with the most missing HP. bestMissing starts at 0, so a tie keeps
    /// the earlier ally.
    /// </summary>
    private Health PickRenewTarget()
    {
        TeamId team = _team != null ? _team.team : TeamId.Player;
        Health best = null;
        float bestMissing = 0f;
        foreach (TeamMember tm in Object.FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
        {
            if (tm.team != team) continue;
            Health h = tm.GetComponent<Health>();
            if (h == null || h.IsDead) continue;
            if (h.Normalized >= renewHpThreshold) continue;
            if (h.Normalized <= criticalHpThreshold) continue;
            HotBuff hot = h.GetComponent<HotBuff>();
            if (hot != null && hot.IsActive) continue;
            float missing = h.Max - h.Current;
            if (missing > bestMissing) { bestMissing = missing; best = h; }
        }
        return best;
    }

    /// <summary>
    /// The score starts at missing HP and adds bonuses. For example, an ally at 40/100 in LOS and
    /// range scores 60+50+12+15 = 137, and the player at 60/100 scores 40+20+8+12+15 = 95. The
    /// healer is a candidate like any other same-team member.
    /// </summary>
    private Health PickHealTarget()
    {
        TeamId team = _team != null ? _team.team : TeamId.Player;
        Health best = null;
        float bestScore = float.MinValue;
        foreach (TeamMember tm in Object.FindObjectsByType<TeamMember>(FindObjectsSortMode.None))
        {
            if (tm.team != team) continue;
            Health h = tm.GetComponent<Health>();
            if (h == null || h.IsDead) continue;
            float missing = h.Max - h.Current;
            // Allies missing under 1 HP are never picked, even when critical by fraction.
            if (missing < 1f) continue;
            // Topping off a full-ish ally is wasted cast + wasted reason to camp; require pull or crisis.
            if (h.Normalized >= softHpThreshold && !RecentlyDamaged(h) && h.Normalized > criticalHpThreshold)
                continue;

            float score = missing;

            // Self-preserve under breach.
            if (h == _self && h.Normalized <= selfPreserveHp)
                score += 40f;
            if (h.Normalized <= criticalHpThreshold)
                score += 50f;
            else if (h.Normalized <= 0.65f)
                score += 20f;

            if (tm.role == ClassRole.Player || tm.GetComponent<PlayerMove>() != null)
                score += 8f;
            if (RecentlyDamaged(h))
                score += 12f;

            bool los = LineOfSight.HasLOS(transform, h.transform, eyeHeight);
            float d = Vector3.Distance(transform.position, h.transform.position);
            // Reachable allies get +15. Those without LOS or within 4 units past range get +3.
            // Farther ones lose 10.
            if (los && d <= healRange) score += 15f;
            else if (d <= healRange + 4f) score += 3f;
            else score -= 10f;

            if (score > bestScore)
            {
                bestScore = score;
                best = h;
            }
        }
        return best;
    }

    /// <summary>
    /// Called instead of movement while casting, so the healer stands still apart from gravity.
    /// Losing the target, LOS, or distance beyond healRange + 1.25 (21.25 by default) aborts with a
    /// refund.
    /// </summary>
    private void TickCast()
    {
        if (_healTarget == null || _healTarget.IsDead) { InterruptCast(refund: true); return; }
        if (!LineOfSight.HasLOS(transform, _healTarget.transform, eyeHeight))
        {
            InterruptCast(refund: true); return;
        }
        float d = Vector3.Distance(transform.position, _healTarget.transform.position);
        if (d > healRange + 1.25f) { InterruptCast(refund: true); return; } // breach mid-cast → abort

        Vector3 look = _healTarget.transform.position - transform.position;
        look.y = 0f;
        if (look.sqrMagnitude > 0.01f)
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(look.normalized), turnSpeed * Time.deltaTime);

        if (Time.time >= _castEndTime) FinishCast();
    }

    /// <summary>
    /// A short 0.2 s delay before the next heal attempt after an abort.
    /// </summary>
    private void InterruptCast(bool refund)
    {
        _casting = false;
        if (refund && _mana != null) _mana.Refund(manaCost);
        _healTarget = null;
        _nextHealTime = Time.time + 0.2f;
        RestoreColor();
    }

    /// <summary>
    /// The cooldown starts before the final checks. If LOS is gone at this point, the cast ends
    /// with no heal and no refund.
    /// </summary>
    private void FinishCast()
    {
        _casting = false;
        Health target = _healTarget;
        _healTarget = null;
        RestoreColor();
        _nextHealTime = Time.time + healCooldown;

        if (target == null || target.IsDead) return;
        if (!LineOfSight.HasLOS(transform, target.transform, eyeHeight)) return;

        target.Heal(healAmount, gameObject);
        // Records post-heal HP directly so the gain is not eased in by UpdateDamageMemory.
        _lastSeenHp[target.GetEntityId().GetHashCode()] = target.Current;

        GameObject flashObj = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        flashObj.name = "HealSpark";
        flashObj.transform.position = target.transform.position + Vector3.up * 1.4f;
        flashObj.transform.localScale = Vector3.one * 0.35f;
        Renderer rr = flashObj.GetComponent<Renderer>();
        if (rr != null) { rr.material.color = castingTint; Object.Destroy(rr.material, 0.35f); }
        Object.Destroy(flashObj.GetComponent<Collider>());
        Object.Destroy(flashObj, 0.35f);
    }

    private void RestoreColor()
    {
        if (_renderer != null) _renderer.material.color = _baseColor;
    }

    /// <summary>
    /// Same fall handling as ApplyMove, with no horizontal motion.
    /// </summary>
    private void ApplyGravityOnly()
    {
        if (_controller.isGrounded && _verticalVelocity < 0f) _verticalVelocity = -6f;
        _verticalVelocity += gravity * Time.deltaTime;
        _controller.Move(new Vector3(0, _verticalVelocity, 0) * Time.deltaTime);
        IsMoving = false;
    }

    /// Interrupt a cast in progress.
    public bool TryInterrupt(float lockoutSeconds = 1.5f)
    {
        // Unlike InterruptCast, this refunds no mana and delays the next heal by 0.4 s. It returns
        // false when no cast is running.
        if (!_casting) return false;
        _casting = false;
        _healTarget = null;
        _nextHealTime = Time.time + 0.4f;
        RestoreColor();
        return true;
    }

    private void OnGUI()
    {
        if (Camera.main == null) return;
        Vector3 p = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * 2.4f);
        // Skips drawing when the point is behind or nearly on the camera plane.
        if (p.z < 0.1f) return;
        float sx = p.x;
        // Screen y is flipped because GUI coordinates start at the top-left.
        float sy = Screen.height - p.y;

        SchoolLock sl = GetComponent<SchoolLock>();
        if (sl != null && sl.IsLocked(SpellSchool.Holy))
        {
            GUIStyle lockS = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 11,
                fontStyle = FontStyle.Bold
            };
            lockS.normal.textColor = new Color(0.7f, 0.4f, 1f);
            // Labels stack above the cast bar: silence at 38 px, crowd control at 54 px.
            GUI.Label(new Rect(sx - 50f, sy - 38f, 100f, 18f), $"SILENCED {sl.TimeLeft(SpellSchool.Holy):0.0}s", lockS);
        }

        if (_cc != null && (_cc.IsPolymorphed || _cc.IsStunned))
        {
            GUIStyle ccS = new GUIStyle(GUI.skin.label)
            {
                alignment = TextAnchor.MiddleCenter,
                fontSize = 12,
                fontStyle = FontStyle.Bold
            };
            ccS.normal.textColor = new Color(1f, 0.85f, 0.4f);
            GUI.Label(new Rect(sx - 50f, sy - 54f, 100f, 18f),
                _cc.IsPolymorphed ? $"SHEEP {_cc.PolyTimeLeft:0.0}s" : $"STUNNED {_cc.StunTimeLeft:0.0}s", ccS);
        }

        if (!_casting) return;

        // Fraction of the cast done. For example, with castTime 1.5 and 0.6 s left, prog is 0.6
        // and the bar is 46.8 px wide. Max keeps a zero castTime from dividing by zero.
        float prog = 1f - Mathf.Clamp01((_castEndTime - Time.time) / Mathf.Max(0.01f, castTime));
        float w = 78f;
        float h = 8f;
        float x = sx - w * 0.5f;

        GUI.color = new Color(0f, 0f, 0f, 0.75f);
        GUI.DrawTexture(new Rect(x - 1f, sy - 1f, w + 2f, h + 2f), GuiUtil.White);
        GUI.color = castingTint;
        GUI.DrawTexture(new Rect(x, sy, w * prog, h), GuiUtil.White);

        GUIStyle label = new GUIStyle(GUI.skin.label)
        {
            alignment = TextAnchor.UpperCenter,
            fontSize = 11,
            fontStyle = FontStyle.Bold
        };
        label.normal.textColor = castingTint;
        // Resets the global tint so the label colour comes only from its style and later GUI
        // drawing is not tinted.
        GUI.color = Color.white;
        GUI.Label(new Rect(x - 20f, sy - 16f, w + 40f, 16f), "Flash Heal", label);
    }
}
