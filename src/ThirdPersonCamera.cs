using System;
using UnityEngine;

/// <summary>
/// Orbit camera mouse handling.
/// RIGHT drag = orbit (cursor hidden/locked while dragging).
/// RIGHT click without drag = raises RightClickReleased.
/// Mouse wheel = zoom.
/// </summary>
public class ThirdPersonCamera : MonoBehaviour
{
    [SerializeField] private Vector3 targetOffset = new Vector3(0f, 1.4f, 0f);

    [Header("Orbit")]
    [SerializeField] private float mouseSensitivity = 0.15f;
    [SerializeField] private float minPitch = -30f;
    [SerializeField] private float maxPitch = 65f;
    [SerializeField] private float defaultPitch = 18f;

    [Header("Zoom (scroll)")]
    [SerializeField] private float defaultDistance = 5.5f;
    [SerializeField] private float minDistance = 1.5f;
    [SerializeField] private float maxDistance = 14f;
    [SerializeField] private float zoomSpeed = 2f;
    [SerializeField] private float zoomSmooth = 12f;

    [Header("Collision")]
    [SerializeField] private float collisionRadius = 0.2f;
    [SerializeField] private LayerMask collisionMask = ~0;

    public Transform target;

    private float _yaw;
    private float _pitch;
    private float _distance;
    private float _desiredDistance;

    /// <summary>True while RMB is held and dragging — UI raycasts must not grab the mouse.</summary>
    public bool IsLooking { get; private set; }
    /// <summary>
    /// True when the last right-button press moved far enough to count as a drag.
    /// </summary>
    public bool LookWasDrag => _rmbDrag >= LookDragPixels;

    /// <summary>Screen position where the RMB press started.</summary>
    public Vector2 RightClickOrigin => _rmbDownPos;

    public event Action<Vector2> RightClickReleased;

    private bool _rmbHeld;
    private Vector2 _rmbDownPos;
    private float _rmbDrag;
    private bool _cursorLocked;

    /// <summary>
    /// Total mouse movement, in pixels, that turns a right press into an orbit drag instead of a
    /// click.
    /// </summary>
    private const float LookDragPixels = 4f;

    private void Start()
    {
        UnitGhostCollision.EnsureConfigured();
        collisionMask = UnitGhostCollision.WorldCollisionMask;

        if (target == null)
        {
            GameObject player = GameObject.Find("Player");
            if (player != null) target = player.transform;
        }

        _yaw = target != null ? target.eulerAngles.y : 0f;
        _pitch = defaultPitch;
        _distance = defaultDistance;
        _desiredDistance = defaultDistance;

        SetCursorFree(restore: false);
    }

    private void OnDisable()
    {
        SetCursorFree(restore: false);
    }

    private void LateUpdate()
    {
        if (target == null)
        {
            NetworkPlayerController[] players = FindObjectsByType<NetworkPlayerController>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i] != null && players[i].IsOwner)
                {
                    target = players[i].transform;
                    // Yaw is reset to the new target's heading, so the camera starts out behind
                    // it.
                    _yaw = target.eulerAngles.y;
                    break;
                }
            }

            if (target == null)
            {
                GameObject p = GameObject.Find("Player");
                if (p != null)
                {
                    target = p.transform;
                    _yaw = target.eulerAngles.y;
                }
                else
                {
                    return;
                }
            }
        }

        HandleInput();
        PlaceCamera();
    }

    private void HandleInput()
    {
        UnityEngine.InputSystem.Mouse mouse = UnityEngine.InputSystem.Mouse.current;
        if (mouse == null) return;

        // RMB hold → orbit camera
        if (mouse.rightButton.wasPressedThisFrame)
        {
            _rmbHeld = true;
            _rmbDownPos = mouse.position.ReadValue();
            _rmbDrag = 0f;
        }

        if (_rmbHeld && mouse.rightButton.isPressed)
        {
            // Adds up the movement length over the whole hold, so a press that wanders and comes
            // back still counts as a drag.
            _rmbDrag += mouse.delta.ReadValue().magnitude;

            if (_rmbDrag >= LookDragPixels)
            {
                IsLooking = true;
                if (!_cursorLocked)
                {
                    UnityEngine.Cursor.lockState = CursorLockMode.Locked;
                    UnityEngine.Cursor.visible = false;
                    _cursorLocked = true;
                }

                Vector2 delta = mouse.delta.ReadValue();
                _yaw += delta.x * mouseSensitivity;
                _pitch -= delta.y * mouseSensitivity;
                _pitch = Mathf.Clamp(_pitch, minPitch, maxPitch);
            }
            else
            {
                IsLooking = false;
            }
        }

        if (_rmbHeld && mouse.rightButton.wasReleasedThisFrame)
        {
            // Read before the release resets the hold state, so the drag decision uses this
            // press's movement.
            bool wasDrag = LookWasDrag;
            _rmbHeld = false;
            IsLooking = false;

            if (_cursorLocked)
            {
                // Right-click that moved the mouse (camera drag): release lock and
                // warp cursor back to the original press position.
                SetCursorFree(restore: true);
            }
            else
            {
                // Right-click that never locked the cursor: just make sure it is free.
                SetCursorFree(restore: false);
            }

            if (!wasDrag)
                RightClickReleased?.Invoke(_rmbDownPos);
        }

        // Scroll wheel zoom
        float scroll = mouse.scroll.ReadValue().y;
        if (Mathf.Abs(scroll) > 0.01f)
        {
            // Each wheel notch changes distance by a fixed zoomSpeed, whatever the scroll size,
            // within minDistance to maxDistance.
            _desiredDistance -= Mathf.Sign(scroll) * zoomSpeed;
            _desiredDistance = Mathf.Clamp(_desiredDistance, minDistance, maxDistance);
        }

        // Smoothing that does not depend on frame rate: at zoomSmooth 12 and 60 fps, about 18% of
        // the remaining gap closes each frame.
        _distance = Mathf.Lerp(_distance, _desiredDistance,
            1f - Mathf.Exp(-zoomSmooth * Time.deltaTime));
    }

    private void SetCursorFree(bool restore)
    {
        // The press position is read before the cursor is unlocked, and the warp returns the
        // cursor to where the drag began.
        Vector2 anchor = _rmbDownPos;
        UnityEngine.Cursor.lockState = CursorLockMode.None;
        UnityEngine.Cursor.visible = true;
        _cursorLocked = false;

        if (restore)
        {
            UnityEngine.InputSystem.Mouse.current?.WarpCursorPosition(anchor);
        }
    }

    private void PlaceCamera()
    {
        Vector3 pivot = target.position + targetOffset;
        Quaternion rot = Quaternion.Euler(_pitch, _yaw, 0f);
        // The camera sits _distance behind the pivot along the rotated forward axis, or in front of
        // the first wall or terrain a sphere of collisionRadius meets on the way there.
        Vector3 back = -(rot * Vector3.forward);
        float distance = _distance;
        if (Physics.SphereCast(pivot, collisionRadius, back, out RaycastHit hit, _distance, collisionMask,
                QueryTriggerInteraction.Ignore))
            distance = hit.distance;
        transform.position = pivot + back * distance;
        transform.rotation = rot;
    }

    /// <summary>0 = close, 1 = max zoom.</summary>
    public float TacticalZoom01 =>
        Mathf.InverseLerp(minDistance, maxDistance, _desiredDistance);

    public void SetTarget(Transform newTarget)
    {
        // Returning early keeps yaw as it is when the same target is assigned again.
        if (target == newTarget) return;
        target = newTarget;
        if (target != null) _yaw = target.eulerAngles.y;
    }
}
