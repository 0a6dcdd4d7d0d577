/*
 * Keeps running damage and healing totals for one object. It republishes both to RoundCombatLog
 * after every change, on round reset and at Start, so the panel lists the object before it has
 * done anything.
 */
using UnityEngine;

/// <summary>
/// Round-scoped combat tallies shown in the PvP stats panel.
/// </summary>
public class CombatStatsTracker : MonoBehaviour
{
    public float DamageDealt { get; private set; }
    public float HealingDone { get; private set; }

    public void AddDamage(float amount)
    {
        // Zero or negative amounts are ignored, but the current totals are still republished.
        if (amount > 0f) DamageDealt += amount;
        RoundCombatLog.Upsert(gameObject, DamageDealt, HealingDone);
    }

    public void AddHealing(float amount)
    {
        if (amount > 0f) HealingDone += amount;
        RoundCombatLog.Upsert(gameObject, DamageDealt, HealingDone);
    }

    public void ResetRound()
    {
        DamageDealt = 0f;
        HealingDone = 0f;
        RoundCombatLog.Upsert(gameObject, 0f, 0f);
    }

    public static CombatStatsTracker Ensure(GameObject go)
    {
        if (go == null) return null;
        var t = go.GetComponent<CombatStatsTracker>();
        if (t == null) t = go.AddComponent<CombatStatsTracker>();
        return t;
    }

    private void Start()
    {
        RoundCombatLog.Upsert(gameObject, DamageDealt, HealingDone);
    }
}
