/*
 * Moves the locally owned player body each frame from keyboard input, and on the server samples
 * lag-compensation history. Ownership decides who simulates: ApplyOwnershipController enables the
 * CharacterController only where NetworkPlayerController reports IsOwner, and non-owners just zero
 * their input readouts. The owner's Update turns WASD into a camera-relative planar direction,
 * works out grounding from ProbeGrounded plus a spawn grace timer, applies jump and gravity to one
 * shared vertical velocity, and calls CharacterController.Move once per frame. SnapToGroundLocal
 * and NotifySpawnedOnGround reset grounding and the grace timer, and ask NetworkPlayerVisualAnchor
 * to replant the mesh.
 */
using FishNet.Object;
using UnityEngine;

/// <summary>
/// CharacterController movement for the local owner.
///
/// OWNER: WASD relative to the camera, jump, gravity and ground probing; the
/// CharacterController is enabled only on the owner.
/// SERVER: records lag-compensation samples at a fixed rate.
/// NetworkTransform is configured to sync the body to observers.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(CharacterController))]
[DefaultExecutionOrder(-20)]
public class NetworkPlayerMotor : MonoBehaviour
{
    [SerializeField] private float moveSpeed = 6f;
    [SerializeField] private float jumpHeight = 1.4f;
    [SerializeField] private float gravity = -30f;
    /// <summary>
    /// A small downward speed kept while grounded, so each Move keeps pressing the capsule onto
    /// slopes and steps instead of leaving it hovering.
    /// </summary>
    [SerializeField] private float groundedStickForce = -6f;
    [SerializeField] private float groundProbe = 0.35f;
    [SerializeField] private float turnSpeed = 12f;

    /// <summary>
    /// Seconds during which the body counts as grounded and cannot jump; Update counts it down, and
    /// the spawn and snap paths reset it to 0.75.
    /// </summary>
    private float _spawnGrace = 0.75f;

    private NetworkPlayerController _net;
    private CharacterController _cc;
    private float _verticalVelocity;
    private bool _grounded;
    private float _recordAccum;

    public bool IsGrounded => _grounded;
    public bool HasMoveInput { get; private set; }
    public float PlanarSpeed { get; private set; }
    public bool SpawnGraceActive => _spawnGrace > 0f;

    private float SpeedMult()
    {
        // Looked up on every call, so a CrowdControl added or removed at runtime takes effect on
        // the next frame; without one, speed is unchanged.
        var cc = GetComponent<CrowdControl>();
        return cc != null ? cc.SpeedMultiplier : 1f;
    }

    private void Awake()
    {
        _net = GetComponent<NetworkPlayerController>();
        _cc = GetComponent<CharacterController>();
        ConfigureNetworkTransform();
    }

    private void Start()
    {
        // Ownership is checked here, in OnEnable and on every Update, so the controller's enabled
        // state follows IsOwner whenever it changes.
        ApplyOwnershipController();
        ConfigureNetworkTransform();
        if (IsLocalOwner())
        {
            HubGround.Ensure();
            SnapToGroundLocal();
        }
    }

    private void OnEnable()
    {
        ApplyOwnershipController();
    }

    private bool IsLocalOwner()
    {
        if (_net == null)
            _net = GetComponent<NetworkPlayerController>();
        return _net != null && _net.IsOwner;
    }

    private void ApplyOwnershipController()
    {
        if (_cc == null)
            _cc = GetComponent<CharacterController>();
        if (_cc == null)
            return;

        bool localOwner = IsLocalOwner();
        // Writes only on a change, so an unchanged ownership state does not toggle the controller
        // every frame.
        if (_cc.enabled != localOwner)
            _cc.enabled = localOwner;
    }

    /// <summary>Server-to-observer sync with interpolation; nothing sent back to the owner.</summary>
    private void ConfigureNetworkTransform()
    {
        var nt = GetComponent<FishNet.Component.Transforming.NetworkTransform>();
        if (nt == null)
            return;

        nt.enabled = true;
        // The private fields are reached by reflection, and the null-conditional calls turn a
        // missing field into a no-op. Teleport is off, scale is not synced, and nothing is sent
        // back to the owner, whose own controller drives the body.
        var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
        var type = typeof(FishNet.Component.Transforming.NetworkTransform);
        type.GetField("_componentConfiguration", flags)?.SetValue(
            nt, FishNet.Component.Transforming.NetworkTransform.ComponentConfigurationType.Disabled);
        type.GetField("_enableTeleport", flags)?.SetValue(nt, false);
        type.GetField("_teleportThreshold", flags)?.SetValue(nt, 100f);
        nt.SetSendToOwner(false);
        nt.SetInterpolation(1);
        nt.SetSynchronizeScale(false);
    }

    public void NotifySpawnedOnGround()
    {
        // Sets grounded state directly; SnapToGroundLocal then moves the body onto the floor and
        // restarts the 0.75 s grace.
        _spawnGrace = 0.75f;
        _verticalVelocity = groundedStickForce;
        _grounded = true;
        SnapToGroundLocal();
    }

    /// <summary>
    /// Server: records lag-compensation samples.
    /// Owner: camera-relative intent → controller.Move.
    /// Remote copies do not move here.
    /// </summary>
    private void Update()
    {
        if (_spawnGrace > 0f)
            _spawnGrace -= Time.deltaTime;

        ApplyOwnershipController();

        // Sampling is throttled to about 30 per second. The accumulator is zeroed rather than
        // reduced when it passes 1/30 s, so leftover time is dropped and the rate stays at or
        // below 30 Hz. This runs before the owner check, so a host samples its own body too.
        if (_net != null && _net.IsServerStarted)
        {
            _recordAccum += Time.deltaTime;
            if (_recordAccum >= 1f / 30f)
            {
                _recordAccum = 0f;
                GetComponent<LagCompensationBuffer>()?.Record();
            }
        }

        if (!IsLocalOwner())
        {
            // Remote copies report no input and zero speed; their motion comes from network sync,
            // not from this method.
            HasMoveInput = false;
            PlanarSpeed = 0f;
            return;
        }

        HasMoveInput = false;
        PlanarSpeed = 0f;

        // While a social UI blocks world input, the body still falls but ignores keys.
        if (PlayerSocialUI.BlocksWorldInput)
        {
            ApplyGravityOnly();
            return;
        }

        var kb = UnityEngine.InputSystem.Keyboard.current;
        // With no keyboard, or with the controller disabled, nothing moves this frame, and gravity
        // is skipped as well.
        if (kb == null || _cc == null || !_cc.enabled)
            return;

        Vector3 raw = Vector3.zero;
        // Opposite keys cancel each other: W and S together give z = 0, so no input is reported.
        if (kb.wKey.isPressed) raw.z += 1f;
        if (kb.sKey.isPressed) raw.z -= 1f;
        if (kb.aKey.isPressed) raw.x -= 1f;
        if (kb.dKey.isPressed) raw.x += 1f;

        HasMoveInput = raw.sqrMagnitude > 0.01f;

        Vector3 dir = Vector3.zero;
        if (HasMoveInput)
        {
            Transform cam = Camera.main != null ? Camera.main.transform : null;
            if (cam != null)
            {
                // The camera axes are flattened onto the ground plane. W plus D gives right +
                // forward, which is normalized to length 1, so diagonal moves are no faster than
                // straight ones.
                Vector3 f = cam.forward;
                f.y = 0f;
                f.Normalize();
                Vector3 right = cam.right;
                right.y = 0f;
                right.Normalize();
                Vector3 camWish = right * raw.x + f * raw.z;
                dir = camWish.normalized;
            }
            else
            {
                dir = raw.normalized;
            }

            // The slerp fraction is turnSpeed × deltaTime, so at 60 fps the body turns about 0.2
            // of the remaining angle each frame.
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                Quaternion.LookRotation(dir, Vector3.up),
                turnSpeed * Time.deltaTime);
        }

        float groundY;
        // Spawn grace forces grounded even when the probe misses, so no falling speed builds up
        // while the body settles.
        _grounded = ProbeGrounded(out groundY) || SpawnGraceActive;
        // Resets only zero or downward velocity to the stick force, which leaves the upward
        // velocity of a jump intact.
        if (_grounded && _verticalVelocity <= 0f)
            _verticalVelocity = groundedStickForce;

        if (!SpawnGraceActive && _grounded && kb.spaceKey.wasPressedThisFrame)
            _verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);

        // Gravity is added after the stick reset too, so a grounded frame pushes down by the stick
        // force plus one frame of gravity.
        _verticalVelocity += gravity * Time.deltaTime;

        Vector3 vel = dir * moveSpeed * SpeedMult();
        vel.y = _verticalVelocity;
        CollisionFlags flags = _cc.Move(vel * Time.deltaTime);
        // Contact below reported by Move overrides the probe result for this frame.
        if ((flags & CollisionFlags.Below) != 0)
        {
            _grounded = true;
            if (_verticalVelocity < 0f)
                _verticalVelocity = groundedStickForce;
        }

        // Read back from the controller's actual velocity, so walking into a wall reports less
        // than moveSpeed.
        Vector3 hv = _cc.velocity;
        hv.y = 0f;
        PlanarSpeed = hv.magnitude;
    }

    /// <summary>While world input is blocked, only gravity moves the body.</summary>
    private void ApplyGravityOnly()
    {
        if (_cc == null || !_cc.enabled)
            return;
        float groundY;
        _grounded = ProbeGrounded(out groundY) || SpawnGraceActive;
        // Unlike Update, this resets only strictly negative velocity.
        if (_grounded && _verticalVelocity < 0f)
            _verticalVelocity = groundedStickForce;
        _verticalVelocity += gravity * Time.deltaTime;
        Vector3 move = new Vector3(0f, _verticalVelocity, 0f) * Time.deltaTime;
        CollisionFlags flags = _cc.Move(move);
        if ((flags & CollisionFlags.Below) != 0 && _verticalVelocity < 0f)
            _verticalVelocity = groundedStickForce;
    }

    private bool ProbeGrounded(out float groundY)
    {
        groundY = transform.position.y;

        // The controller's own grounded flag is trusted first; the sphere cast is only a fallback.
        if (_cc != null && _cc.enabled && _cc.isGrounded)
            return true;

        // With radius 0.25, the cast starts 0.4 above the root, uses a 0.2 sphere and travels 0.35
        // + 0.25 + 0.35 = 0.95. A hit counts only if its point lies no more than groundProbe +
        // 0.05 = 0.4 below the root.
        float radius = 0.25f;
        Vector3 center = transform.position + Vector3.up * (radius + 0.15f);
        float dist = groundProbe + radius + 0.35f;

        if (Physics.SphereCast(
            center,
            radius * 0.8f,
            Vector3.down,
            out RaycastHit hit,
            dist,
            UnitGhostCollision.WorldCollisionMask,
            QueryTriggerInteraction.Ignore))
        {
            groundY = hit.point.y;
            return (transform.position.y - groundY) <= groundProbe + 0.05f;
        }

        return false;
    }

    private void SnapToGroundLocal()
    {
        Vector3 snapped = GroundPlane.SnapPoseToGround(transform.position, 0.05f);
        // A position written while the controller is enabled can be overridden by it, so the
        // controller is disabled around the write, and physics is synced before re-enabling.
        if (_cc != null) _cc.enabled = false;
        transform.position = snapped;
        Physics.SyncTransforms();
        if (_cc != null) _cc.enabled = true;
        _verticalVelocity = groundedStickForce;
        _grounded = true;
        _spawnGrace = 0.75f;
        var anchor = GetComponent<NetworkPlayerVisualAnchor>();
        if (anchor != null)
            anchor.PlantFeet();
    }

}
