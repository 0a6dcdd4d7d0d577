/*
 * Moves the player each frame from WASD input, relative to the camera's flattened forward and
 * right. It turns the player smoothly toward the move direction and drives gravity and jumping
 * through a CharacterController, with no Rigidbody. Crowd control can block input and jumping or
 * scale the speed. HasMoveInput and PlanarSpeed are updated during each Update for other
 * components to read.
 */
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Camera-relative WASD using <see cref="CharacterController"/> (capsule + slopes).
/// </summary>
[RequireComponent(typeof(CharacterController))]
public class PlayerMove : MonoBehaviour
{
    [SerializeField]
    private float moveSpeed = 6f;

    [SerializeField]
    private float jumpHeight = 1.4f;

    [SerializeField]
    private float gravity = -30f;

    [SerializeField]
    private float groundedStickForce = -6f;

    [SerializeField]
    private float turnSpeed = 12f;

    [SerializeField]
    private Transform cameraTransform;

    private CharacterController _controller;
    private float _verticalVelocity;
    public bool HasMoveInput { get; private set; }
    public float PlanarSpeed { get; private set; }
    public bool IsGrounded => _controller != null && _controller.isGrounded;

    private void Awake()
    {
        _controller = GetComponent<CharacterController>();
        ConfigureController();

        if (cameraTransform == null && Camera.main != null)
            cameraTransform = Camera.main.transform;

        var pos = transform.position;
        // A spawn point just above the ground is pulled down to y = 0; for example, y = 0.9
        // becomes 0. Heights of 0.05 or below, or 1.6 or above, are kept.
        if (pos.y > 0.05f && pos.y < 1.6f)
            transform.position = new Vector3(pos.x, 0f, pos.z);
    }

    private void ConfigureController()
    {
        _controller.height = 1.8f;
        _controller.radius = 0.4f;
        _controller.center = new Vector3(0f, 0.9f, 0f);
        _controller.skinWidth = 0.08f;
        _controller.minMoveDistance = 0f;
        _controller.stepOffset = 0.35f;

        // Remove legacy capsule from older prefabs / procedural builds (CC owns the shape).
        var legacy = GetComponent<CapsuleCollider>();
        // DestroyImmediate removes the capsule at once, so the controller's own capsule is the
        // only shape from Awake on.
        if (legacy != null)
            DestroyImmediate(legacy);
    }

    private void Update()
    {
        HandleMove();
    }

    private void HandleMove()
    {
        var keyboard = Keyboard.current;
        // Without a keyboard the whole step is skipped, including gravity.
        if (keyboard == null) return;

        float h = 0f;
        float v = 0f;

        if (keyboard.aKey.isPressed) h -= 1f;
        if (keyboard.dKey.isPressed) h += 1f;
        if (keyboard.sKey.isPressed) v -= 1f;
        if (keyboard.wKey.isPressed) v += 1f;

        var input = new Vector3(h, 0f, v);
        // Only input longer than 1 is scaled down. W+D gives (1,0,1), which becomes about
        // (0.707,0,0.707), so moving diagonally is not faster than moving straight.
        if (input.sqrMagnitude > 1f) input.Normalize();

        HasMoveInput = input.sqrMagnitude > 0.001f;

        var cc = GetComponent<CrowdControl>();
        // While polymorphed or stunned, input is dropped: the player does not move, turn or jump,
        // but gravity still applies.
        bool polyLocked = cc != null && (cc.IsPolymorphed || cc.IsStunned);
        if (polyLocked)
            HasMoveInput = false;

        Vector3 worldDir = Vector3.zero;
        // If no camera was found, worldDir stays zero even while a key is held, so PlanarSpeed
        // drops to zero.
        if (HasMoveInput && cameraTransform != null)
        {
            var fwd = cameraTransform.forward;
            fwd.y = 0f;
            // Removing y before normalizing keeps a tilted camera from shortening horizontal
            // movement.
            fwd.Normalize();

            var right = cameraTransform.right;
            right.y = 0f;
            right.Normalize();

            worldDir = right * input.x + fwd * input.z;

            var targetRot = Quaternion.LookRotation(worldDir, Vector3.up);
            // Slerp with turnSpeed * deltaTime closes part of the gap each frame, about 0.19 of it
            // at 60 fps, so turning eases in rather than snapping.
            transform.rotation = Quaternion.Slerp(
                transform.rotation,
                targetRot,
                turnSpeed * Time.deltaTime);
        }

        // Gravity + jump (kinematic CC; no Rigidbody).
        bool grounded = _controller.isGrounded;
        if (grounded && _verticalVelocity < 0f)
            _verticalVelocity = groundedStickForce;

        if (!polyLocked && grounded && keyboard.spaceKey.wasPressedThisFrame)
            _verticalVelocity = Mathf.Sqrt(jumpHeight * -2f * gravity);

        _verticalVelocity += gravity * Time.deltaTime;

        // The CrowdControl SpeedMultiplier scales only horizontal speed; vertical velocity is
        // added separately.
        var speed = moveSpeed * (cc != null ? cc.SpeedMultiplier : 1f);
        var motion = worldDir * speed;
        motion.y = _verticalVelocity;

        _controller.Move(motion * Time.deltaTime);

        // Read from the controller after Move, so walls and slopes lower PlanarSpeed below the
        // requested speed.
        var vel = _controller.velocity;
        vel.y = 0f;
        PlanarSpeed = vel.magnitude;
    }
}
