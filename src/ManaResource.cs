/*
 * Holds a mana value that starts full, regenerates at a per-5-second rate and is drained or topped
 * up by callers through TrySpend, Refund and Refill.
 */
using UnityEngine;

/// <summary>
/// Regenerating mana pool.
/// </summary>
public class ManaResource : MonoBehaviour, ISecondaryResource
{
    [SerializeField] float maxMana = 100f;
    [SerializeField] float baseRegenPer5 = 3f;

    float _mana;
    CharacterStats _stats;

    public float Current => _mana;
    public float Max => maxMana;
    public float Normalized => maxMana > 0f ? Mathf.Clamp01(_mana / maxMana) : 0f;
    public string DisplayName => "Mana";
    public Color FillColor => new Color(0.25f, 0.45f, 0.95f, 1f);

    /// <summary>
    /// A CharacterStats on the same object overrides baseRegenPer5, and it is looked up again if
    /// Awake found none. Configure's regen therefore only applies to objects without
    /// CharacterStats.
    /// </summary>
    public float RegenPer5
    {
        get
        {
            if (_stats == null)
                _stats = GetComponent<CharacterStats>();
            if (_stats != null)
                return _stats.ManaRegenPer5;
            return baseRegenPer5;
        }
    }

    /// <summary>
    /// E.g. 10 per 5 seconds gives 2 per second.
    /// </summary>
    public float RegenPerSecond => RegenPer5 / 5f;

    void Awake()
    {
        _mana = maxMana;
        _stats = GetComponent<CharacterStats>();
    }

    void Update()
    {
        // Regen stops while the game is paused at timeScale zero.
        if (Time.timeScale <= 0f)
            return;
        if (_mana < maxMana)
            _mana = Mathf.Min(maxMana, _mana + RegenPerSecond * Time.deltaTime);
    }

    public void Configure(float max, float regenPerSec, bool fill = true)
    {
        // Max is floored at 1. With fill false, current mana is cut down to the new max but never
        // raised.
        maxMana = Mathf.Max(1f, max);
        // The base regen is kept per 5 seconds, so 2 per second is stored as 10 per 5.
        baseRegenPer5 = regenPerSec * 5f;
        if (fill)
            _mana = maxMana;
        else
            _mana = Mathf.Min(_mana, maxMana);
    }

    /// <summary>Set max mana, optionally refilling; otherwise current mana is clamped.</summary>
    public void ConfigureMax(float max, bool fill = true)
    {
        maxMana = Mathf.Max(1f, max);
        if (fill)
            _mana = maxMana;
        else
            _mana = Mathf.Min(_mana, maxMana);
    }

    public bool Has(float cost)
    {
        // Only compares; TrySpend makes the same test and leaves mana unchanged when it fails.
        return _mana >= cost;
    }

    public bool TrySpend(float cost)
    {
        if (_mana < cost)
            return false;
        _mana -= cost;
        return true;
    }

    public void Refill()
    {
        _mana = maxMana;
    }

    /// <summary>Give mana back, capped at max.</summary>
    public void Refund(float amount)
    {
        if (amount <= 0f)
            return;
        _mana = Mathf.Min(maxMana, _mana + amount);
    }

}
