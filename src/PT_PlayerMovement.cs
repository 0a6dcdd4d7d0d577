/*
 * Moves a CharacterController with WASD, runs with Shift while grounded, and jumps with Space. It
 * applies its own gravity through a vertical velocity that persists between frames.
 */
using UnityEngine;

public class PT_PlayerMovement : MonoBehaviour
{
    public CharacterController controller;
    public float speed = 3f; 
    public float gravity = -9.18f;
    public float jumpHeight = 3f;
    public Transform groundCheck;
    public float groundDistance = 0.4f;
    public LayerMask groundMask;

    Vector3 velocity;
    bool isGrounded;

    void Update()
    {
        isGrounded = Physics.CheckSphere(groundCheck.position, groundDistance, groundMask);
        if (isGrounded && velocity.y < 0)
        {
            // Resets to a small negative value rather than zero, so the controller keeps being
            // pushed onto the ground.
            velocity.y = -2f;
        }

        float x = 0f;
        float z = 0f;
        bool isShiftPressed = false;
        bool isJumpPressed = false;

        if (UnityEngine.InputSystem.Keyboard.current != null)
        {
            var keyboard = UnityEngine.InputSystem.Keyboard.current;
            if (keyboard.wKey.isPressed) z = 1f;
            // S is read after W, so holding both moves backward. Likewise D wins over A.
            if (keyboard.sKey.isPressed) z = -1f;
            if (keyboard.aKey.isPressed) x = -1f;
            if (keyboard.dKey.isPressed) x = 1f;
            
            isShiftPressed = keyboard.leftShiftKey.isPressed;
            isJumpPressed = keyboard.spaceKey.wasPressedThisFrame;
        }

        // Speed is reassigned every frame: 10 when Shift is held on the ground, otherwise 5.
        speed = (isShiftPressed && isGrounded) ? 10f : 5f;

        Vector3 move = transform.right * x + transform.forward * z;
        controller.Move(move * speed * Time.deltaTime);

        if (isJumpPressed && isGrounded)
        {
            // This launch speed reaches jumpHeight under gravity: with 3 and -9.18, it is √55.08 ≈
            // 7.42.
            velocity.y = Mathf.Sqrt(jumpHeight * -2f * gravity);
        }

        velocity.y += gravity * Time.deltaTime;
        // Vertical motion is a second Move call, after the horizontal one.
        controller.Move(velocity * Time.deltaTime);
    }
}
