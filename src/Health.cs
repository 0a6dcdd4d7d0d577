using System;
using UnityEngine;

/// <summary>
/// Hit points of a unit. Damage and healing report to combat state, round stats, floating numbers
/// and the attacker's warpath; damage breaks polymorph. Died fires once when HP reaches 0.
/// </summary>
public class Health : MonoBehaviour
{
    public const float DefaultMax = 100f;

    [SerializeField] private float maxHp = DefaultMax;
    [SerializeField] private bool destroyOnDeath = true;

    private float _current;

    public event Action<Health> Died;

    public float Max => maxHp;
    public float Current => _current;
    public float Normalized => maxHp > 0f ? Mathf.Clamp01(_current / maxHp) : 0f;
    public bool IsDead => _current <= 0f;

    private void Awake()
    {
        _current = maxHp;
    }

    /// <summary>
    /// Sets max HP. instantBar fills to the new max at once (and so revives a dead unit);
    /// otherwise current HP is kept, capped at the new max.
    /// </summary>
    public void SetMaxHp(float max, bool instantBar)
    {
        maxHp = Mathf.Max(1f, max);
        if (instantBar)
            _current = maxHp;
        else
            _current = Mathf.Min(_current, maxHp);
    }

    /// <summary>By default the object is destroyed on death; units that respawn or spectate turn that off.</summary>
    public void SetDestroyOnDeath(bool destroy)
    {
        destroyOnDeath = destroy;
    }

    public void TakeDamage(float amount, GameObject source)
    {
        // Dead units take no more damage, so Died is raised only once per life.
        if (amount <= 0f || IsDead)
            return;
        float dealt = Mathf.Min(amount, _current);
        _current -= dealt;

        CombatPresence.HostileBetween(source, gameObject);
        if (source != null)
        {
            source.GetComponent<CombatStatsTracker>()?.AddDamage(dealt);
            source.GetComponent<WarpathResource>()?.GainFromHit();
        }
        FloatingCombatText.Show(transform.position, amount, false);

        // Polymorph breaks on damage. Root and stun cannot run beside it, so this ends only the
        // polymorph.
        var cc = GetComponent<CrowdControl>();
        if (cc != null && cc.IsPolymorphed)
            cc.BreakHardCc();

        if (_current <= 0f)
            Die();
    }

    public void Heal(float amount, GameObject source)
    {
        // Only ResurrectFull brings a dead unit back.
        if (amount <= 0f || IsDead)
            return;
        // Healing done counts only what was restored, not overhealing.
        float healed = Mathf.Min(amount, maxHp - _current);
        _current += healed;

        if (source != null)
            source.GetComponent<CombatStatsTracker>()?.AddHealing(healed);
        FloatingCombatText.Show(transform.position, amount, true);
    }

    public void ResurrectFull()
    {
        _current = maxHp;
    }

    private void Die()
    {
        Died?.Invoke(this);
        if (destroyOnDeath)
            Destroy(gameObject);
    }
}
