/*
 * Keeps one lockout end time for each of Arcane, Frost and Holy, measured in scaled game time. A
 * lock only ever extends the current end time, never shortens it. While the time scale is zero,
 * Time.time stops, so locks neither expire nor count down. None and any other school are never
 * locked.
 */
using UnityEngine;

/// <summary>
/// Per-school spell lockout. Casting any spell of the locked school is blocked until the timer expires.
/// </summary>
public class SchoolLock : MonoBehaviour
{
    private float _arcaneUntil;
    private float _frostUntil;
    private float _holyUntil;

    public void LockSchool(SpellSchool school, float durationSeconds)
    {
        // Zero or negative durations are ignored.
        if (school == SpellSchool.None || durationSeconds <= 0f)
            return;

        float until = Time.time + durationSeconds;
        switch (school)
        {
            case SpellSchool.Arcane:
                // Example: locked until 12 s, at 10 s a 3 s lock gives 13 s, but a 1 s lock gives
                // 11 s and leaves it at 12 s.
                _arcaneUntil = Mathf.Max(_arcaneUntil, until);
                break;
            case SpellSchool.Frost:
                _frostUntil = Mathf.Max(_frostUntil, until);
                break;
            case SpellSchool.Holy:
                _holyUntil = Mathf.Max(_holyUntil, until);
                break;
        }

        Debug.Log($"{name} school-locked {school} for {durationSeconds:0.#}s", this);
    }

    public bool IsLocked(SpellSchool school)
    {
        switch (school)
        {
            case SpellSchool.Arcane:
                return Time.time < _arcaneUntil;
            case SpellSchool.Frost:
                return Time.time < _frostUntil;
            case SpellSchool.Holy:
                return Time.time < _holyUntil;
            default:
                return false;
        }
    }

    public float TimeLeft(SpellSchool school)
    {
        float until;
        switch (school)
        {
            case SpellSchool.Arcane:
                until = _arcaneUntil;
                break;
            case SpellSchool.Frost:
                until = _frostUntil;
                break;
            case SpellSchool.Holy:
                until = _holyUntil;
                break;
            default:
                until = 0f;
                break;
        }

        // Clamped so an expired lock reports 0 rather than a negative time.
        return Mathf.Max(0f, until - Time.time);
    }

    public void ClearAll()
    {
        // Zero unlocks every school because Time.time is never negative.
        _arcaneUntil = 0f;
        _frostUntil = 0f;
        _holyUntil = 0f;
    }
}
