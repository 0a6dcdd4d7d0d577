/*
 * A meter from zero to a configurable max (default 100) that grows from hits and other gains and
 * drains while its owner is out of combat. Awake makes sure a CombatPresence component exists to
 * supply combat state, and Update applies the decay each frame. Callers can query the value,
 * configure the max, and spend with TrySpend.
 */
using UnityEngine;

/// <summary>
/// Warpath: 0–100 meter. +3 per landed hit, decays out of combat.
/// Spent on resource-gated abilities.
/// </summary>
public class WarpathResource : MonoBehaviour, ISecondaryResource
{
    public const string ResourceName = "Warpath";
    public const float DefaultMax = 100f;
    public const float GainPerHit = 3f;

    [SerializeField] private float maxWarpath = DefaultMax;
    [SerializeField]
    private float oocDecayPerSecond = 8f;

    private float _value;
    private CombatPresence _combat;

    public float Current => _value;
    public float Max => maxWarpath;
    /// <summary>
    /// A non-positive max yields 0 rather than dividing; for example, 45 of 100 gives 0.45.
    /// </summary>
    public float Normalized => maxWarpath <= 0f ? 0f : Mathf.Clamp01(_value / maxWarpath);
    public string DisplayName => ResourceName;
    public Color FillColor => new Color(0.95f, 0.35f, 0.12f, 1f);

    private void Awake()
    {
        // Adds a CombatPresence component when none exists, so decay always has a combat flag to
        // read.
        _combat = TryGetComponent(out CombatPresence presence) ? presence : gameObject.AddComponent<CombatPresence>();
        _value = 0f;
    }

    private void Update()
    {
        // Skips decay while the game is paused or the meter is empty. At the default rate, 24
        // points drain in three seconds.
        if (Time.timeScale <= 0f || _value <= 0f)
            return;
        if (_combat != null && !_combat.InCombat)
            _value = Mathf.Max(0f, _value - oocDecayPerSecond * Time.deltaTime);
    }

    public void Configure(float max, bool clear = true)
    {
        // The max is floored at 1. Without clearing, the current value is clamped to the new max,
        // so 80 becomes 50 when the max drops to 50.
        maxWarpath = Mathf.Max(1f, max);
        if (clear)
            _value = 0f;
        else
            _value = Mathf.Min(_value, maxWarpath);
    }

    /// <summary>Generic gain hook (ISecondaryResource).</summary>
    public void Gain(float amount)
    {
        if (amount <= 0f)
            return;
        // The gain is capped at the max, so 99 plus one hit gives 100, not 102.
        _value = Mathf.Min(maxWarpath, _value + amount);
    }

    public void GainFromHit()
    {
        Gain(GainPerHit);
    }

    public bool Has(float cost) => _value >= cost;

    public bool TrySpend(float cost)
    {
        // A cost of zero or less always succeeds and leaves the meter unchanged.
        if (cost <= 0f)
            return true;
        if (_value < cost)
            return false;
        _value -= cost;
        return true;
    }

    /// <summary>Clear meter.</summary>
    public void Clear()
    {
        _value = 0f;
    }
}
