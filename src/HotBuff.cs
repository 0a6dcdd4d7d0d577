using UnityEngine;

/// <summary>
/// Renew: a heal-over-time on one unit, healing through Health.Heal on each tick. It does not
/// stack: applying it again replaces the running one.
/// </summary>
public class HotBuff : MonoBehaviour
{
    private float _perTick;
    private float _interval;
    private float _until;
    private float _nextTick;
    private GameObject _caster;
    private Health _health;

    public bool IsActive => Time.time < _until;
    public string Label => "Renew";
    public float TimeLeft => Mathf.Max(0f, _until - Time.time);

    public void ApplyRenew(float perTick, float interval, float duration, GameObject caster)
    {
        _perTick = perTick;
        _interval = Mathf.Max(0.1f, interval);
        _until = Time.time + duration;
        // The first tick lands one interval after the cast; 12 s at 1 s per tick gives 12 ticks.
        _nextTick = Time.time + _interval;
        _caster = caster;
    }

    private void Update()
    {
        // The last tick is due exactly at the end time, so ticks are checked against _until
        // rather than IsActive.
        while (_nextTick <= _until && Time.time >= _nextTick)
        {
            _nextTick += _interval;
            if (_health == null)
                _health = GetComponent<Health>();
            // A dead target ends the Renew.
            if (_health == null || _health.IsDead)
            {
                _until = 0f;
                return;
            }
            _health.Heal(_perTick, _caster);
        }
    }
}
