using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Ring buffer of (tick, position, rotation) snapshots for any tracked entity. Record()
/// stores the current pose at the current tick; TrySample() and PushRewind()/PopRewind()
/// are used by LagCompensation to validate hits in the past.
///
/// Capacity is 128 ticks.
///
/// The buffer is intentionally tiny per-instance: it holds one array sized to
/// Capacity; we don't allocate per tick. The CharacterController on the transform is
/// disabled while a rewind is pending.
/// </summary>
[DisallowMultipleComponent]
public class LagCompensationBuffer : MonoBehaviour
{
    const int Capacity = 128;

    /// <summary>
    /// Slot equals tick % Capacity, so a snapshot older than 128 ticks is overwritten by a newer
    /// one.
    /// </summary>
    readonly Snapshot[] _ring = new Snapshot[Capacity];
    int _count;

    Vector3 _savedPosition;
    Quaternion _savedRotation;
    bool _ccWasEnabled;
    CharacterController _cc;
    bool _rewound;

    /// <summary>
    /// Registers in the shared list that LagCompensation iterates. The Contains check prevents
    /// duplicates across re-enables.
    /// </summary>
    void OnEnable()
    {
        if (!Active.Contains(this))
            Active.Add(this);
        _cc = GetComponent<CharacterController>();
    }

    /// <summary>
    /// A buffer disabled while rewound is popped first, so it does not keep its rewound pose once
    /// it leaves the list.
    /// </summary>
    void OnDisable()
    {
        PopRewind();
        Active.Remove(this);
    }

    /// <summary>Record the current transform pose at the current server tick.</summary>
    public void Record()
    {
        uint tick = 0;
        if (FishNet.InstanceFinder.TimeManager != null)
            tick = FishNet.InstanceFinder.TimeManager.Tick;
        else
            tick = (uint)Time.frameCount;

        int i = (int)(tick % (uint)Capacity);
        _ring[i] = new Snapshot
        {
            Tick = tick,
            Position = transform.position,
            Rotation = transform.rotation,
            Valid = true,
        };
        if (_count < Capacity)
            _count++;
    }

    /// <summary>Find the snapshot at <paramref name="tick"/>, or else the latest snapshot before it.</summary>
    public bool TrySample(uint tick, out Vector3 position, out Quaternion rotation)
    {
        // The outputs default to the current pose, so a false return still gives usable values.
        position = transform.position;
        rotation = transform.rotation;
        if (_count == 0)
            return false;

        int slot = (int)(tick % (uint)Capacity);
        Snapshot s = _ring[slot];
        // Fast path: the slot for this tick still holds exactly this tick.
        if (s.Valid && s.Tick == tick)
        {
            position = s.Position;
            rotation = s.Rotation;
            return true;
        }

        // Walk the ring for the newest snapshot at or before `tick`.
        Snapshot best = default;
        bool found = false;
        // Full scan of the ring. Cost is always 128 entries regardless of _count.
        for (int i = 0; i < Capacity; i++)
        {
            Snapshot c = _ring[i];
            if (!c.Valid)
                continue;
            if (c.Tick <= tick)
            {
                if (!found || c.Tick > best.Tick)
                {
                    best = c;
                    found = true;
                }
            }
        }
        if (!found)
            return false;

        position = best.Position;
        rotation = best.Rotation;
        return true;
    }

    public void PushRewind(uint tick)
    {
        // A second push before a pop is ignored, so the first saved pose stays the one restored.
        if (_rewound)
            return;

        _savedPosition = transform.position;
        _savedRotation = transform.rotation;
        _cc = _cc != null ? _cc : GetComponent<CharacterController>();
        // The controller is disabled so that the teleport is not overridden by its own position
        // handling, and it is re-enabled only if it was on before.
        _ccWasEnabled = _cc != null && _cc.enabled;
        if (_cc != null)
            _cc.enabled = false;

        // Without a snapshot at or before the tick, the transform stays where it is but still
        // counts as rewound.
        if (TrySample(tick, out Vector3 p, out Quaternion r))
            transform.SetPositionAndRotation(p, r);

        _rewound = true;
    }

    public void PopRewind()
    {
        if (!_rewound)
            return;

        transform.SetPositionAndRotation(_savedPosition, _savedRotation);
        if (_cc != null)
            _cc.enabled = _ccWasEnabled;
        _rewound = false;
    }

    public static IReadOnlyList<LagCompensationBuffer> All => Active;
    static readonly List<LagCompensationBuffer> Active = new List<LagCompensationBuffer>(32);

    struct Snapshot
    {
        public uint Tick;
        public Vector3 Position;
        public Quaternion Rotation;
        public bool Valid;
    }
}
