/*
 * Keeps the child named "Visual" planted on the floor under the player root, offset by a user
 * height nudge, without ever moving the root. PlantFeet finds the floor with a sphere cast, lets
 * CharacterVisualCatalog place the mesh, adds the nudge, and caches the resulting local position
 * and root Y. LateUpdate then reapplies that cached pose every frame and absorbs small root height
 * drift while grounded. Airborne state comes from the motor, PlayerMove or the controller. The
 * component's first plant is followed by up to three timed replants, and the nudge is stored in
 * PlayerPrefs when persistence is on.
 */
using UnityEngine;

/// <summary>
/// Persistent feet offset for the player's 3D mesh (not the root collider Y).
///
/// Adjust <b>heightNudge</b> — saved to PlayerPrefs.
/// Root Transform Y stays untouched for CharacterController / physics / net sync.
/// </summary>
[DefaultExecutionOrder(2000)]
public class NetworkPlayerVisualAnchor : MonoBehaviour
{
    private const string NudgePrefsKey = "CharHeightNudge";

    [Header("★ Adjust feet here (not Transform Y)")]
    [Tooltip("+ = higher, − = lower. Survives Play stop. Player Transform Y is controlled by physics/net.")]
    [SerializeField] private float heightNudge = -0.01f;

    [SerializeField] private bool persistNudge = true;

    private Transform _visual;
    private Animator _animator;
    private Vector3 _localPos;
    private float _plantParentY;
    /// <summary>
    /// Starts as NaN so it matches no nudge until PlantFeet records one.
    /// </summary>
    private float _appliedNudge = float.NaN;
    private SkinnedMeshRenderer[] _smrs;
    private float _replantAt;
    /// <summary>
    /// Counts timed replants and is never reset, so the follow-up schedule runs only once per
    /// component.
    /// </summary>
    private int _replantPasses;
    private bool _wasAirborne;

    public float HeightNudge
    {
        get => heightNudge;
        set
        {
            heightNudge = value;
            PlantFeet();
        }
    }

    private void Awake()
    {
        if (persistNudge && PlayerPrefs.HasKey(NudgePrefsKey))
            heightNudge = PlayerPrefs.GetFloat(NudgePrefsKey, heightNudge);
    }

    private void OnValidate()
    {
        if (Application.isPlaying && _visual != null)
            PlantFeet();
    }

    private void LateUpdate()
    {
        var health = GetComponent<Health>();
        // A dead body's mesh is left where it is.
        if (health != null && health.IsDead)
            return;

        if (_visual == null)
        {
            // Visual is looked up lazily; until that child exists, nothing else runs.
            _visual = transform.Find("Visual");
            if (_visual == null)
                return;
            PlantFeet();
        }

        if (_visual.parent != transform)
            _visual.SetParent(transform, false);

        bool airborne = IsAirborne();
        // On landing, the current root Y becomes the new reference, so the change between air and
        // ground is not treated as drift.
        if (_wasAirborne && !airborne)
            _plantParentY = transform.position.y;
        _wasAirborne = airborne;

        // A changed heightNudge, from the inspector or the field, triggers a full replant on the
        // next frame.
        if (!Mathf.Approximately(_appliedNudge, heightNudge))
            PlantFeet();
        else
            ApplyCachedPose(airborne);

        // Animator lives on Visual or its children.
        if (_animator == null)
            _animator = _visual.GetComponentInChildren<Animator>(true);
        // Root motion is turned off so the animator cannot move the mesh away from the cached
        // pose.
        if (_animator != null)
            _animator.applyRootMotion = false;

        EnsureSkinRootBones();

        if (_replantAt > 0f && Time.unscaledTime >= _replantAt)
        {
            _replantAt = 0f;
            if (!IsAirborne())
                PlantFeet();
            if (_replantPasses < 2)
            {
                _replantPasses++;
                _replantAt = Time.unscaledTime + 0.5f;
            }
        }
    }

    /// <summary>
    /// Re-applies the cached feet pose.
    /// Only while grounded — if airborne, follows the parent in the air instead.
    /// </summary>
    private void ApplyCachedPose(bool airborne)
    {
        // The local position is restored first, so any other offset applied to Visual is discarded
        // every frame.
        _visual.localPosition = _localPos;

        if (airborne)
            return;  // follow parent up — don't anchor to ground

        // Example: planted at root Y 1.00 with the root now at 0.97 gives a drift of 0.03, so the
        // mesh is raised 0.03 and the feet stay at the planted height. A drift of 0.08 or more is
        // taken as a real height change: it becomes the new reference, and the mesh follows the
        // root.
        float drift = _plantParentY - transform.position.y;
        if (Mathf.Abs(drift) <= 0.0001f)
            return;

        if (Mathf.Abs(drift) < 0.08f)
            _visual.position += Vector3.up * drift;
        else
            _plantParentY = transform.position.y;
    }

    /// <summary>Motor grounded flag (spawn grace counts as grounded), else PlayerMove, else CharacterController.</summary>
    private bool IsAirborne()
    {
        // The motor counts spawn grace as grounded, so a freshly spawned body is never treated as
        // airborne.
        var motor = GetComponent<NetworkPlayerMotor>();
        if (motor != null)
            return !motor.IsGrounded && !motor.SpawnGraceActive;

        var playerMove = GetComponent<PlayerMove>();
        if (playerMove != null)
            return !playerMove.IsGrounded;

        var cc = GetComponent<CharacterController>();
        return cc != null && cc.enabled && !cc.isGrounded;
    }

    private void EnsureSkinRootBones()
    {
        if (_smrs == null || _smrs.Length == 0)
            _smrs = _visual.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        if (_smrs == null) return;

        Transform hips = null;
        if (_animator != null && _animator.isHuman)
            hips = _animator.GetBoneTransform(HumanBodyBones.Hips);

        for (int i = 0; i < _smrs.Length; i++)
        {
            var smr = _smrs[i];
            if (smr == null) continue;
            if (smr.rootBone == null)
                smr.rootBone = hips != null ? hips : _visual;
            smr.updateWhenOffscreen = true;
        }
    }

    [ContextMenu("Plant Feet Now")]
    public void PlantFeet()
    {
        // Caches are cleared so a replaced Visual, animator or set of renderers is found fresh.
        _visual = transform.Find("Visual");
        _animator = null;
        _smrs = null;
        if (_visual == null)
        {
            // Without a Visual child, the nudge still counts as applied, with a zero local pose.
            _localPos = Vector3.zero;
            _appliedNudge = heightNudge;
            _plantParentY = transform.position.y;
            return;
        }

        float floorY = ResolveFloorY();
        _plantParentY = transform.position.y;

        CharacterVisualCatalog.PlantFeetOnParent(_visual.gameObject, transform, floorY);

        if (Mathf.Abs(heightNudge) > 0.0001f)
        {
            var p = _visual.position;
            p.y += heightNudge;
            _visual.position = p;
        }

        _localPos = _visual.localPosition;
        _appliedNudge = heightNudge;
        // Right after a plant, _plantParentY equals the root Y, so this call only writes the local
        // position.
        ApplyCachedPose(IsAirborne());

        if (_replantPasses == 0)
            _replantAt = Time.unscaledTime + 0.35f;

        // Every plant writes the nudge, timed replants included.
        if (persistNudge)
        {
            PlayerPrefs.SetFloat(NudgePrefsKey, heightNudge);
            PlayerPrefs.Save();
        }
    }

    private float ResolveFloorY()
    {
        Vector3 o = transform.position + Vector3.up * 2.5f;
        var hits = Physics.SphereCastAll(
            o, 0.12f, Vector3.down, 8f,
            UnitGhostCollision.WorldCollisionMask,
            QueryTriggerInteraction.Ignore);

        // The closest hit is used, skipping this object's own colliders and what the starting
        // sphere already overlaps (a low ceiling: distance 0, zero point); the cast starts 2.5 above
        // the root and reaches 8 down.
        float closest = float.PositiveInfinity;
        float closestY = 0f;
        bool any = false;
        for (int i = 0; i < hits.Length; i++)
        {
            var c = hits[i].collider;
            // A hit at distance 0 comes from something the starting sphere already overlaps and
            // reports no usable point.
            if (c == null || hits[i].distance <= 0f || c.transform == transform || c.transform.IsChildOf(transform))
                continue;
            if (hits[i].distance < closest)
            {
                closest = hits[i].distance;
                closestY = hits[i].point.y;
                any = true;
            }
        }

        if (any) return closestY;
        // Fallbacks: with no usable hit, a root below Y 2 assumes a floor at 0; higher up, the
        // root's own Y is used as the floor.
        if (transform.position.y < 2f) return 0f;
        return transform.position.y;
    }

    public void ConfigurePersist(bool persist, string key)
    {
        persistNudge = persist;
        // Turning persistence on reloads any saved nudge at once, as Awake does.
        if (persistNudge && PlayerPrefs.HasKey(NudgePrefsKey))
            heightNudge = PlayerPrefs.GetFloat(NudgePrefsKey, heightNudge);
    }

    public void CaptureFootOffset()
    {
        PlantFeet();
    }
}
