/*
 * Mouse look driven by the Input System: vertical movement pitches this transform, clamped to
 * ±90°, and horizontal movement yaws playerBody. With sensitivity 100, a 5-pixel mouse delta gives
 * 10°.
 */
using UnityEngine;

public class PT_MouseLook : MonoBehaviour
{
    public float mouseSensitivity = 100f;
    public Transform playerBody;
    float xRotation = 0f;

    void Start()
    {
        // Locks the cursor for as long as this component is active.
        Cursor.lockState = CursorLockMode.Locked;
    }

    void Update()
    {
            float mouseX = 0f;
            float mouseY = 0f;
            if (UnityEngine.InputSystem.Mouse.current != null)
            {
                var mouseDelta = UnityEngine.InputSystem.Mouse.current.delta.ReadValue();
                mouseX = mouseDelta.x * mouseSensitivity * 0.02f;
                mouseY = mouseDelta.y * mouseSensitivity * 0.02f;
            }

        xRotation -= mouseY;
        xRotation = Mathf.Clamp(xRotation, -90f, 90f);

        transform.localRotation = Quaternion.Euler(xRotation, 0f, 0f);
        playerBody.Rotate(Vector3.up * mouseX);
    }
}
