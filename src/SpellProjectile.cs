/*
 * Moves a spell bolt each frame in one of two modes chosen by calling InitFree or InitHoming
 * first. A free bolt sweeps its step with a sphere cast, moves, then checks for overlaps. The
 * first collider that is not its owner ends it: the bolt does damage if that collider has a Health
 * in its parents, and otherwise it is just removed. A homing bolt re-aims each frame at its target
 * and hits once it comes within the hit radius. It vanishes if the target is gone or dead. Impact
 * applies damage and any snare, spawns a burst and destroys the bolt. Both Init methods schedule
 * destruction after the lifetime.
 */
using UnityEngine;

/// <summary>Moving spell bolt that deals damage on contact.</summary>
public class SpellProjectile : MonoBehaviour
{
    private float _speed;
    private float _damage;
    private float _lifetime;
    private float _hitRadius;
    private float _snareDuration;
    /// <summary>
    /// Only InitHoming sets a snare, so free bolts keep a factor of 1 and a duration of 0 and never
    /// snare.
    /// </summary>
    private float _snareFactor = 1f;
    private GameObject _owner;
    private Health _homingTarget;
    private Vector3 _direction;
    private bool _homing;
    public void InitFree(
        GameObject owner,
        Vector3 direction,
        float speed,
        float damage,
        float lifetime,
        float hitRadius)
    {
        _owner = owner;
        // A near-zero direction falls back to world forward.
        _direction = direction.sqrMagnitude > 0.001f ? direction.normalized : Vector3.forward;
        _speed = speed;
        _damage = damage;
        _lifetime = lifetime;
        _hitRadius = hitRadius;
        _homing = false;
        transform.forward = _direction;

        // Lifetimes under 0.05 s, including zero or negative, become 4 s.
        if (_lifetime < 0.05f)
            _lifetime = 4f;

        Destroy(gameObject, _lifetime);
    }

    public void InitHoming(
        GameObject owner,
        Health target,
        float speed,
        float damage,
        float lifetime,
        float hitRadius,
        float snareFactor = 1f,
        float snareDuration = 0f)
    {
        _owner = owner;
        _homingTarget = target;
        _speed = speed;
        _damage = damage;
        _lifetime = lifetime;
        _hitRadius = hitRadius;
        _snareFactor = snareFactor;
        _snareDuration = snareDuration;
        _homing = true;

        if (target != null)
        {
            // With a null target, _direction keeps its current value, and the first Update
            // destroys the bolt.
            _direction = (GetAimPoint(target) - transform.position).normalized;
        }

        transform.forward = _direction;

        if (_lifetime < 0.05f)
            _lifetime = 4f;

        Destroy(gameObject, _lifetime);
    }

    private void Update()
    {
        if (_homing)
        {
            if (_homingTarget == null || _homingTarget.IsDead)
            {
                Destroy(gameObject);
                return;
            }

            Vector3 aim = GetAimPoint(_homingTarget);
            _direction = (aim - transform.position).normalized;
            transform.forward = _direction;
            transform.position += _direction * (_speed * Time.deltaTime);

            // The distance is measured after the move, so a step longer than the gap still hits.
            // Example: speed 20 at 0.05 s per frame moves 1 unit per frame.
            if (Vector3.Distance(transform.position, aim) <= _hitRadius)
                Impact(_homingTarget);
            return;
        }

        // Fast projectiles can skip over thin targets between overlap checks.
        Vector3 step = _direction * (_speed * Time.deltaTime);
        float stepLength = step.magnitude;
        // The sweep uses half the hit radius and all layers and ignores triggers. If the first hit
        // is the owner, it is rejected and the bolt moves on.
        if (stepLength > 0.001f && Physics.SphereCast(
                transform.position,
                _hitRadius * 0.5f,
                _direction,
                out RaycastHit stepHit,
                stepLength,
                ~0,
                QueryTriggerInteraction.Ignore))
        {
            if (TryHitCollider(stepHit.collider) || this == null)
                return;
        }

        transform.position += step;

        // The overlap at the new spot uses the full radius, and the first collider accepted ends
        // the bolt.
        Collider[] hits = Physics.OverlapSphere(transform.position, _hitRadius, ~0, QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++)
        {
            if (TryHitCollider(hits[i]))
                return;
        }
    }

    private bool TryHitCollider(Collider col)
    {
        if (col == null)
            return false;

        // The owner and its children are skipped, so a bolt spawned inside its caster does not hit
        // the caster.
        if (_owner != null && (col.gameObject == _owner || col.transform.IsChildOf(_owner.transform)))
            return false;

        Health health = col.GetComponentInParent<Health>();
        // Colliders without Health, such as walls or ground, remove the bolt with no burst and no
        // damage.
        if (health == null)
        {
            Destroy(gameObject);
            return true;
        }

        Impact(health);
        return true;
    }

    private void Impact(Health health)
    {
        Vector3 burstPos = transform.position;
        Color burstColor = Color.cyan;
        Renderer r = GetComponent<Renderer>();
        // The burst takes the bolt's own material color, falling back to cyan; the shared material
        // is read, since reading .material would clone it.
        if (r != null && r.sharedMaterial != null)
            burstColor = r.sharedMaterial.color;

        if (health != null && !health.IsDead)
        {
            if (_damage > 0f)
                health.TakeDamage(_damage, _owner);

            if (_snareDuration > 0f)
            {
                CrowdControl cc = health.GetComponent<CrowdControl>();
                // A CrowdControl is added on demand, so any Health target can be snared.
                if (cc == null)
                    cc = health.gameObject.AddComponent<CrowdControl>();
                cc.ApplySnare(_snareFactor, _snareDuration);

                // Snare-only spells still count as hostile actions
                if (_damage <= 0f)
                    CombatPresence.HostileBetween(_owner, health.gameObject);
            }
            // On a living target the burst is moved to 1 unit above its position; otherwise it
            // stays where the bolt was.
            burstPos = health.transform.position + Vector3.up * 1f;
        }

        SpellVfx.Impact(burstPos, burstColor);

        Destroy(gameObject);
    }

    private static Vector3 GetAimPoint(Health target)
    {
        // Aims at the bounds centre of the first collider on the target or its children, or 0.5
        // units above its origin if there is none.
        Collider col = target.GetComponentInChildren<Collider>();
        if (col != null)
            return col.bounds.center;

        return target.transform.position + Vector3.up * 0.5f;
    }
}
