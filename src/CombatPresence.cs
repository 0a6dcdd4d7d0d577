using UnityEngine;

/// <summary>
/// "In combat" flag with a timer.
/// Two-way: attacking or being attacked refreshes the timer on both.
/// </summary>
public class CombatPresence : MonoBehaviour
{
    public const float CombatDuration = 10f;
    private float _combatUntil;

    /// <summary>
    /// The state comes only from a deadline in Time.time, so it runs out without any Update; after
    /// Clear() sets 0, it reads as out of combat.
    /// </summary>
    public bool InCombat { get { return Time.time < _combatUntil; } }
    public float TimeRemaining { get { return Mathf.Max(0f, _combatUntil - Time.time); } }
    public float Normalized { get { return InCombat ? Mathf.Clamp01(TimeRemaining / CombatDuration) : 0f; } }

    public void NotifyHostile()
    {
        _combatUntil = Time.time + CombatDuration;
    }

    public void Clear()
    {
        _combatUntil = 0f;
    }

    // Mark both attacker and target as in combat with each other.
    public static void HostileBetween(GameObject actor, GameObject target)
    {
        if (actor != null) actor.GetComponent<CombatPresence>()?.NotifyHostile();
        // target != actor avoids refreshing the same object twice when something hits itself.
        if (target != null && target != actor) target.GetComponent<CombatPresence>()?.NotifyHostile();
    }
}
