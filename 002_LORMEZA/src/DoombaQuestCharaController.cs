/*
 * Drives a 2D player character from the generated input actions: each physics step sets horizontal
 * velocity from the movement axis and sets the animator's "moving" flag. The interact action adds
 * upward velocity, and the first quick action asks the referenced quest object to zoom its camera.
 * Callbacks are subscribed once in Awake, and the action map is enabled and disabled with the
 * component.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class DoombaQuestCharaController : MonoBehaviour
{
    public float maxSpeed = 5f;
    public float acceleration = 20f;

    public float jumpVelocity = 5f;

    public Rigidbody2D rb;

    public Animator anim;

    PlayerActions playerActions;

    Vector2 lastMove = Vector2.zero;
    
    public DoombaQuest doombaQuest;

    void Awake()
    {
        playerActions = new PlayerActions();
        // Handlers fire on "started", so holding the button gives one impulse per press.
        playerActions.Gameplay.Interact.started += Interact;
        playerActions.Gameplay.QuickAction1.started += UseComputer;
    }

    void OnEnable()
    {
        playerActions.Gameplay.Enable();
    }

    void OnDisable()
    {

        playerActions.Gameplay.Disable();
    }

    void Interact(InputAction.CallbackContext ctx)
    {
        rb.linearVelocityY += jumpVelocity;
    }

    void UseComputer(InputAction.CallbackContext ctx)
    {
        doombaQuest.ZoomCamera();
    }

    void FixedUpdate()
    {
        var moveValue = playerActions.Gameplay.Movement.ReadValue<Vector2>();

        var moveDesired = new Vector2(moveValue.x * maxSpeed, 0);

        var v = Vector3.MoveTowards(lastMove, moveValue, acceleration * Time.fixedDeltaTime);

        // Only the x part is applied below, so gravity and jump velocity on y are left untouched;
        // e.g. input 1 at maxSpeed 5 with current x velocity 2 adds 3.
        var velocityChange = moveDesired - rb.linearVelocity;

        rb.linearVelocityX += velocityChange.x;

        lastMove = v;

        anim.SetBool("moving", moveValue.x != 0);
    }
}
