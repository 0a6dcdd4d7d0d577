/*
 * Drives a ranged enemy each frame. Update stops on pause, death, stun or polymorph, then
 * refreshes the target and turns toward it. It then either advances an active cast or moves, tries
 * a kick and may start a new cast. A cast is a timed state (_casting, _castEndTime): BeginCast
 * opens it, TickCast checks it, and FinishCast closes it by spawning a homing sphere. An interrupt
 * can also close it, which only pushes back _nextAttackTime. HandleMovement and ApplyGravityOnly
 * share _verticalVelocity, so falling continues whichever path runs, and OnGUI draws crowd-control
 * tags and the cast bar.
 */
using UnityEngine;

/// <summary>
/// Caster-style enemy: picks the best target on the opposing team, holds its preferred range
/// and casts a homing bolt when it has line of sight.
/// </summary>
[RequireComponent(typeof(Health))]
[RequireComponent(typeof(CharacterController))]
public class EnemyAI : MonoBehaviour
{
    [Header("Combat")]
    [SerializeField] private float aggroRange = 30f;
    [SerializeField] private float preferredRange = 10f;
    /// <summary>
    /// Half-width of the band around preferredRange; with defaults the enemy holds between 7.5 and
    /// 12.5.
    /// </summary>
    [SerializeField] private float rangeTolerance = 2.5f;
    [SerializeField] private float attackCooldown = 2.8f;
    [SerializeField] private float castTime = 1.6f;
    /// <summary>
    /// Delay after Start before the first cast can begin; later casts wait attackCooldown counted
    /// from a bolt's release.
    /// </summary>
    [SerializeField] private float firstAttackDelay = 1.25f;
    [SerializeField] private float damage = 10f;
    [SerializeField] private float projectileSpeed = 14f;
    [SerializeField] private float projectileLifetime = 4f;
    [SerializeField] private float hitRadius = 0.55f;
    /// <summary>
    /// Seconds between target re-evaluations; Update also calls AcquireTarget at once when the
    /// target is missing or dead.
    /// </summary>
    [SerializeField] private float retargetInterval = 1.25f;

    [Header("Kick")]
    [SerializeField] private float kickCooldown = 24f;
    [SerializeField] private float kickRange = 18f;
    [SerializeField] private float schoolLockDuration = 4f;

    [Header("Movement")]
    [SerializeField] private float moveSpeed = 4.2f;
    [SerializeField] private float turnSpeed = 8f;
    [SerializeField] private float gravity = -30f;
    [SerializeField] private float spawnHeight = 1.0f;
    /// <summary>Height used for line-of-sight checks.</summary>
    [SerializeField] private float eyeHeight = 1.0f;

    [Header("VFX")]
    [SerializeField] private Color projectileColor = new Color(1f, 0.35f, 0.15f, 1f);
    [SerializeField] private Color castingTint = new Color(1f, 0.7f, 0.2f, 1f);

    private Health _self;
    private CrowdControl _cc;
    private CharacterController _controller;
    private Health _combatTarget;
    private Renderer _renderer;
    private Color _baseColor;
    private float _nextAttackTime;
    private float _nextRetargetTime;
    private float _nextKickTime;
    private float _verticalVelocity;
    /// <summary>
    /// Holds +1 or -1 and picks the side used both for in-band strafing and for cover steering; it
    /// flips on a random timer.
    /// </summary>
    private float _strafeSign = 1f;
    private float _nextStrafeFlip;
    private bool _casting;
    private float _castEndTime;

    public bool IsCasting => _casting;
    public bool IsMoving { get; private set; }

    /// <summary>Called when respawning so walk animation clears.</summary>
    public void ClearMovementAnim() => IsMoving = false;

    private void Awake()
    {
        _self = GetComponent<Health>();
        _cc = GetComponent<CrowdControl>();
        // CrowdControl, DiminishingReturns and SchoolLock are added when missing, so later
        // GetComponent lookups find them.
        if (_cc == null) _cc = gameObject.AddComponent<CrowdControl>();
        if (GetComponent<DiminishingReturns>() == null) gameObject.AddComponent<DiminishingReturns>();
        if (GetComponent<SchoolLock>() == null) gameObject.AddComponent<SchoolLock>();
        _controller = GetComponent<CharacterController>();
        _renderer = GetComponentInChildren<Renderer>();
        if (_renderer != null)
            _baseColor = _renderer.material.color;
        // Real GLB unit visual: disable primitive renderer for cast feedback
        if (GetComponent<UnitVisual>() != null)
            _renderer = null;
        // Each enemy gets a random starting side and first flip time, so separate enemies don't
        // strafe in step.
        _strafeSign = Random.value < 0.5f ? -1f : 1f;
        _nextStrafeFlip = Time.time + Random.Range(1.5f, 3f);
        // These assignments replace whatever the Inspector holds, so the kick cooldown and lockout
        // are always 24 s and 4 s.
        kickCooldown = 24f;
        schoolLockDuration = 4f;

        // An object without a TeamMember joins the Enemy team, which makes AcquireTarget hunt Ally
        // members.
        if (GetComponent<TeamMember>() == null)
        {
            var tm = gameObject.AddComponent<TeamMember>();
            tm.team = TeamId.Enemy;
            tm.role = ClassRole.Enemy;
            tm.displayName = name;
        }
    }

    private void Start()
    {
        // The first pick is forced, and the first-attack delay starts counting from this frame.
        AcquireTarget(true);
        _nextAttackTime = Time.time + firstAttackDelay;
    }

    private void Update()
    {
        // A paused game skips all AI, including gravity.
        if (Time.timeScale <= 0f) return;
        if (_self != null && _self.IsDead)
        {
            IsMoving = false;
            return;
        }
        // Stun or polymorph cancels a cast but still lets the body fall.
        if (_cc != null && (_cc.IsPolymorphed || _cc.IsStunned))
        {
            if (_casting) InterruptCast();
            ApplyGravityOnly();
            return;
        }

        // The force flag drops the stickiness bonus only when the old target can't be kept; a
        // timed retarget still favours the current target.
        if (_combatTarget == null || _combatTarget.IsDead || Time.time >= _nextRetargetTime)
            AcquireTarget(_combatTarget == null || _combatTarget.IsDead);

        if (_combatTarget == null)
        {
            if (_casting) InterruptCast();
            ApplyGravityOnly();
            return;
        }

        Transform tr = _combatTarget.transform;
        Vector3 toTarget = tr.position - transform.position;
        // Distance and facing ignore height, so a target above or below counts at its horizontal
        // range.
        toTarget.y = 0f;
        float dist = toTarget.magnitude;

        if (dist > aggroRange)
        {
            if (_casting) InterruptCast();
            ApplyGravityOnly();
            return;
        }

        // Turning is skipped when almost on top of the target, where the look direction would be
        // degenerate.
        if (toTarget.sqrMagnitude > 0.001f)
        {
            Quaternion look = Quaternion.LookRotation(toTarget.normalized, Vector3.up);
            // Slerp with turnSpeed × deltaTime eases toward the target; at 60 fps each frame
            // covers about 8/60 ≈ 13% of the remaining angle.
            transform.rotation = Quaternion.Slerp(transform.rotation, look, turnSpeed * Time.deltaTime);
        }

        // While casting, the enemy stands in place and only keeps turning and falling.
        if (_casting)
        {
            TickCast();
            ApplyGravityOnly();
            return;
        }

        HandleMovement(toTarget, dist, tr);

        bool hasLOS = LineOfSight.HasLOS(transform, tr, eyeHeight, 0.9f);
        // The cast test below also accepts dist ≤ preferredRange + 2 × rangeTolerance (15 with
        // defaults). That already contains the 7.5–12.5 band, so any distance up to 15 qualifies.
        bool inPreferredBand = Mathf.Abs(dist - preferredRange) <= rangeTolerance;

        // A kick is tried on every frame that reaches this point, separately from the bolt
        // cooldown.
        TryKickCastingPlayer();

        // Cast only with line of sight and when near the preferred band.
        if (Time.time >= _nextAttackTime && hasLOS && (inPreferredBand || dist <= preferredRange + rangeTolerance * 2f))
            BeginCast();
    }

    /// <summary>
    /// Interrupts the first casting DPS within kick range and sight, else the first such casting
    /// healer; cooldown starts only if the kick lands.
    /// </summary>
    private void TryKickCastingPlayer()
    {
        if (Time.time < _nextKickTime) return;

        Transform target = null;
        // Set to the chosen player's kick handler, so DPS and healer targets share one call path.
        System.Func<SpellSchool, float, bool> tryKick = null;
        SpellSchool school = SpellSchool.Arcane;
        // Reach uses full 3D distance, unlike the flat distance in Update, and also needs line of
        // sight.
        System.Func<Transform, bool> inReach = t => Vector3.Distance(transform.position, t.position) <= kickRange
            && LineOfSight.HasLOS(transform, t, eyeHeight, 0.9f);

        // DPS casters are scanned first and healers only when no DPS qualifies; order within each
        // list is unspecified because of FindObjectsSortMode.None.
        var dps = Object.FindObjectsByType<DpsCombat>(FindObjectsSortMode.None);
        foreach (var d in dps)
        {
            if (d == null || !d.enabled || !d.IsCasting || !inReach(d.transform)) continue;
            target = d.transform;
            tryKick = d.TryReceiveKick;
            // A DPS cast that reports no school is locked out as Arcane.
            school = d.CurrentCastSchool != SpellSchool.None ? d.CurrentCastSchool : SpellSchool.Arcane;
            break;
        }
        if (target == null)
        {
            var healers = Object.FindObjectsByType<HealerCombat>(FindObjectsSortMode.None);
            foreach (var h in healers)
            {
                if (h == null || !h.enabled || !h.IsCasting || !inReach(h.transform)) continue;
                target = h.transform;
                tryKick = h.TryReceiveKick;
                // Healer casts are always locked out as Holy.
                school = SpellSchool.Holy;
                break;
            }
        }
        if (target == null || tryKick == null) return;
        // The handler decides whether the kick lands; a refused kick leaves the cooldown
        // unstarted, so the next frame tries again.
        if (tryKick(school, schoolLockDuration)) _nextKickTime = Time.time + kickCooldown;
    }

    private void AcquireTarget(bool force)
    {
        // The timer resets on every call, even when nothing is found; with no target, Update calls
        // this every frame anyway.
        _nextRetargetTime = Time.time + retargetInterval;
        TeamMember meMember = GetComponent<TeamMember>();
        // Any team other than Enemy hunts Enemy members, while Enemy, or no TeamMember at all,
        // hunts Ally.
        TeamId targetTeam = meMember != null
            ? (meMember.team == TeamId.Enemy ? TeamId.Ally : TeamId.Enemy)
            : TeamId.Ally;

        Health best = null;
        float bestScore = float.MaxValue;

        var members = Object.FindObjectsByType<TeamMember>(FindObjectsSortMode.None);
        foreach (var tm in members)
        {
            if (tm.team != targetTeam) continue;
            Health h = tm.GetComponent<Health>();
            if (h == null || h.IsDead) continue;

            float d = Vector3.Distance(transform.position, tm.transform.position);
            // Wider than aggroRange, so a target just outside it can still be chosen, although
            // Update idles until it comes within aggroRange.
            if (d > aggroRange * 1.25f) continue;

            // Prefer near targets with low health.
            float score = d + h.Normalized * 8f;
            // Lower scores win. Example: a target 10 away with Normalized 0.5 scores 10 + 4 = 14.
            // A healer at the same spot scores 12.5, and the current target gets another 3 off on
            // an unforced retarget.
            if (tm.role == ClassRole.Healer) score -= 1.5f; // healers are a priority anchor
            if (!force && h == _combatTarget) score -= 3f; // stick during retarget interval

            // Strict < keeps the first of equal scores, which depends on the unsorted find order.
            if (score < bestScore)
            {
                bestScore = score;
                best = h;
            }
        }

        // Null when no living opposing member is in range, which sends Update into its idle,
        // gravity-only path.
        _combatTarget = best;
    }

    private void HandleMovement(Vector3 toTarget, float dist, Transform targetT)
    {
        // Snares reach movement through CrowdControl's speed multiplier.
        float mult = _cc != null ? _cc.SpeedMultiplier : 1f;
        float speed = moveSpeed * mult;
        Vector3 dir;

        // Falls back to current facing when the target is almost exactly overhead or underneath.
        Vector3 toward = toTarget.sqrMagnitude > 0.001f ? toTarget.normalized : transform.forward;
        // Tested again here because Update's own test runs only after this movement.
        bool hasLOS = LineOfSight.HasLOS(transform, targetT, eyeHeight, 0.9f);

        if (Time.time >= _nextStrafeFlip)
        {
            _strafeSign *= -1f;
            _nextStrafeFlip = Time.time + Random.Range(1.2f, 2.8f);
        }

        // Cross(up, toward) is horizontal and perpendicular to the target direction, and
        // _strafeSign picks left or right.
        Vector3 perp = Vector3.Cross(Vector3.up, toward) * _strafeSign;

        // With sight and defaults, the enemy advances beyond 12.5, backs away under 7.5, and
        // drifts sideways at 35% speed in between.
        if (!hasLOS)
        {
            // Move laterally around cover to pop out for a shot instead of standing in the open.
            dir = CombatSteering.SeekLosDirection(transform, targetT, eyeHeight, _strafeSign);
        }
        else if (dist > preferredRange + rangeTolerance)
            dir = toward;
        else if (dist < preferredRange - rangeTolerance)
            dir = -toward;
        else
            dir = perp * 0.35f;

        dir = CombatSteering.SteerClear(transform, dir, 0.5f, 1.5f);

        // When grounded, downward speed resets to -6 so it doesn't keep growing but still presses
        // the controller onto the ground.
        if (_controller.isGrounded && _verticalVelocity < 0f)
            _verticalVelocity = -6f;
        _verticalVelocity += gravity * Time.deltaTime;

        Vector3 move = dir * speed;
        move.y = _verticalVelocity;
        _controller.Move(move * Time.deltaTime);

        // The slow in-band strafe (0.35) still counts as moving, but a near-zero speed multiplier
        // does not.
        IsMoving = dir.sqrMagnitude > 0.01f && speed > 0.05f;
    }

    private void ApplyGravityOnly()
    {
        if (_controller.isGrounded && _verticalVelocity < 0f)
            _verticalVelocity = -6f;
        _verticalVelocity += gravity * Time.deltaTime;
        _controller.Move(new Vector3(0f, _verticalVelocity, 0f) * Time.deltaTime);
        IsMoving = false;
    }

    private void BeginCast()
    {
        if (_combatTarget == null || _combatTarget.IsDead) return;
        var locks = GetComponent<SchoolLock>();
        // The bolt counts as Arcane, so an Arcane lock blocks casting; blocked starts retry after
        // only 0.35 s.
        if (locks != null && locks.IsLocked(SpellSchool.Arcane)) { _nextAttackTime = Time.time + 0.35f; return; }
        if (!LineOfSight.HasLOS(transform, _combatTarget.transform, eyeHeight, 0.9f))
        {
            _nextAttackTime = Time.time + 0.35f;
            return;
        }

        // The attack cooldown isn't set here; it starts when FinishCast releases the bolt.
        _casting = true;
        _castEndTime = Time.time + castTime;
        if (_renderer != null)
            _renderer.material.color = castingTint;
    }

    private void TickCast()
    {
        // Losing the target or line of sight cancels the cast with a 0.75 s retry delay.
        if (_combatTarget == null || _combatTarget.IsDead) { InterruptCast(); return; }

        // Losing line of sight cancels the bolt.
        if (!LineOfSight.HasLOS(transform, _combatTarget.transform, eyeHeight, 0.9f))
        {
            InterruptCast();
            return;
        }

        // Completion is checked only after both cancellation tests pass.
        if (Time.time >= _castEndTime) FinishCast();
    }

    /// <summary>Interrupts the current cast, if any.</summary>
    public bool TryInterrupt(float lockoutSeconds = 2.2f)
    {
        // Returns false when idle, so a caller can tell whether the interrupt landed; a landed
        // interrupt delays the next cast by 0.4 s.
        if (!_casting) return false;
        _casting = false;
        _nextAttackTime = Time.time + 0.4f;
        RestoreColor();
        return true;
    }

    private void InterruptCast()
    {
        _casting = false;
        _nextAttackTime = Time.time + 0.75f;
        RestoreColor();
    }

    private void FinishCast()
    {
        // Casting is cleared first, so every early return below still leaves the enemy free to
        // act.
        _casting = false;
        RestoreColor();
        if (_combatTarget == null || _combatTarget.IsDead) return;
        // Sight is rechecked at release; failing it skips the bolt and the full cooldown.
        if (!LineOfSight.HasLOS(transform, _combatTarget.transform, eyeHeight, 0.9f))
        {
            _nextAttackTime = Time.time + 0.75f;
            return;
        }

        // The cooldown counts from release, so with defaults bolts are at least 1.6 + 2.8 = 4.4 s
        // apart.
        _nextAttackTime = Time.time + attackCooldown;

        Vector3 spawn = transform.position + Vector3.up * spawnHeight + transform.forward * 0.7f;
        GameObject orb = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        orb.name = "EnemyBolt";
        orb.transform.position = spawn;
        orb.transform.localScale = Vector3.one * 0.32f;
        var r = orb.GetComponent<Renderer>();
        if (r != null) r.material.color = projectileColor;
        // The primitive's collider is removed, so the sphere doesn't physically push or block
        // anything.
        Object.Destroy(orb.GetComponent<Collider>());
        orb.AddComponent<SpellProjectile>().InitHoming(
            gameObject, _combatTarget, projectileSpeed, damage, projectileLifetime, hitRadius, 1f, 0f);
    }

    private void RestoreColor()
    {
        if (_renderer != null) _renderer.material.color = _baseColor;
    }

    private void OnGUI()
    {
        // Without a main camera there is no screen projection, so nothing is drawn.
        if (Camera.main == null) return;
        Vector3 sp = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * 2.4f);
        // Points behind or at the camera plane give meaningless screen positions and are skipped.
        if (sp.z < 0.1f) return;
        float x = sp.x;
        // IMGUI measures y from the top while screen points measure from the bottom, hence the
        // flip.
        float y = Screen.height - sp.y;

        // CC tag above nameplate
        if (_cc != null && _cc.IsPolymorphed)
        {
            var poly = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 12, fontStyle = FontStyle.Bold };
            poly.normal.textColor = new Color(1f, 0.85f, 0.4f);
            GUI.Label(new Rect(x - 50f, y - 38f, 100f, 18f), $"SHEEP {_cc.PolyTimeLeft:0.0}s", poly);
        }
        else if (_cc != null && _cc.IsStunned)
        {
            var st = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 12, fontStyle = FontStyle.Bold };
            st.normal.textColor = new Color(1f, 0.8f, 0.3f);
            GUI.Label(new Rect(x - 50f, y - 38f, 100f, 18f), $"STUN {_cc.StunTimeLeft:0.0}s", st);
        }
        else if (_cc != null && _cc.IsSnared)
        {
            var sn = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 12, fontStyle = FontStyle.Bold };
            sn.normal.textColor = new Color(0.4f, 0.75f, 1f);
            GUI.Label(new Rect(x - 40f, y - 22f, 80f, 18f), "SNARED", sn);
        }

        // The silence tag uses the same rectangle as the sheep and stun tags and is drawn after
        // them.
        var locks = GetComponent<SchoolLock>();
        if (locks != null && locks.IsLocked(SpellSchool.Arcane))
        {
            var silence = new GUIStyle(GUI.skin.label) { alignment = TextAnchor.MiddleCenter, fontSize = 11, fontStyle = FontStyle.Bold };
            silence.normal.textColor = new Color(0.7f, 0.4f, 1f);
            GUI.Label(new Rect(x - 50f, y - 38f, 100f, 18f), $"SILENCED {locks.TimeLeft(SpellSchool.Arcane):0.0}s", silence);
        }

        if (!_casting) return;

        // Fraction of the cast elapsed, with the 0.01 floor preventing division by zero. Example:
        // castTime 1.6 with 0.4 s left gives t = 0.75, filling 52.5 of 70 pixels.
        float t = 1f - Mathf.Clamp01((_castEndTime - Time.time) / Mathf.Max(0.01f, castTime));
        float w = 70f;
        float h = 8f;
        float x0 = x - w * 0.5f;

        // A dark backing one pixel larger on each side is drawn, then the tinted fill, and
        // GUI.color is reset so later GUI calls aren't tinted.
        GUI.color = new Color(0f, 0f, 0f, 0.75f);
        GUI.DrawTexture(new Rect(x0 - 1f, y - 1f, w + 2f, h + 2f), GuiUtil.White);
        GUI.color = castingTint;
        GUI.DrawTexture(new Rect(x0, y, w * t, h), GuiUtil.White);
        GUI.color = Color.white;
    }
}
