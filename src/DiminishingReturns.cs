using UnityEngine;

/// <summary>
/// Classic Blizzard-style diminishing returns for crowd control on a single target.
/// After enough stacks, new stun/root/snare applications are fully resisted until the window expires.
/// </summary>
public class DiminishingReturns : MonoBehaviour
{
    [SerializeField] private float drWindowSeconds = 18f;

    private int _stacks;
    private float _windowEnds;

    /// <summary>Stacks that affect duration (0–2 used for scaling). After 3 applies → immune.</summary>
    public int CurrentStacks {
        get {
            if (!IsWindowActive())
                return 0;
            return _stacks;
        }
    }

    public float WindowTimeLeft {
        get {
            if (!IsWindowActive())
                return 0f;
            return Mathf.Max(0f, _windowEnds - Time.time);
        }
    }

    public bool IsImmune => CurrentStacks >= 3;

    public bool HasActiveWindow => IsWindowActive() && _stacks > 0;

    /// <summary>Duration multiplier for the *next* CC application if allowed.</summary>
    public float NextMultiplier
    {
        get
        {
            int s = CurrentStacks;
            if (s >= 3)
                return 0f;
            switch (s)
            {
                case 0: return 1f;
                case 1: return 0.5f;
                default: return 0.25f;
            }
        }
    }

    public string NextLabel
    {
        get
        {
            if (!HasActiveWindow && CurrentStacks == 0)
                return "DR full";
            if (IsImmune)
                return "DR immune";
            switch (CurrentStacks)
            {
                case 1: return "DR 50%";
                case 2: return "DR 25%";
                default: return "DR full";
            }
        }
    }

    private bool IsWindowActive()
    {
        return Time.time < _windowEnds;
    }

    private void RefreshWindowIfExpired()
    {
        if (!IsWindowActive())
            _stacks = 0;
    }

    /// <summary>
    /// Applies DR scaling if the incoming CC is not immune. Immune applications still refresh the window (Blizzard behavior).
    /// </summary>
    /// <returns>False if fully immune (duration 0).</returns>
    public bool TryApplyCc(float baseDuration, out float actualDuration)
    {
        // Stale stacks from an expired window must be dropped first, or an old count would scale a
        // fresh application.
        RefreshWindowIfExpired();

        // Stacks only count up to 3 here, since the immune branch returns before the increment.
        if (_stacks >= 3)
        {
            actualDuration = 0f;
            // Resisted applies still push the window out, so repeated CC keeps the target immune
            // until a full window passes without any.
            _windowEnds = Time.time + drWindowSeconds;
            return false;
        }

        // Multiplier is chosen from the stack count before the increment, so successive applies in
        // one window give 1, 0.5, 0.25 of base; e.g. 4s yields 4s, 2s, 1s.
        float mult = _stacks == 0 ? 1f : (_stacks == 1 ? 0.5f : 0.25f);
        actualDuration = baseDuration * mult;
        _stacks++;
        _windowEnds = Time.time + drWindowSeconds;
        // Results of 0.05s or less report false even though the stack was consumed and the window
        // restarted, e.g. a 0.16s base on the third apply gives 0.04s.
        return actualDuration > 0.05f;
    }

    /// <summary>Clear DR (e.g. death / respawn).</summary>
    public void Clear()
    {
        _stacks = 0;
        // Zero puts the window end in the past once time has advanced, so every getter reads as no
        // window.
        _windowEnds = 0f;
    }
}
