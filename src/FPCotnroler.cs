/*
 * First-person controller built on a CharacterController. Update moves the player from axis input
 * when canMove is set, then applies mouse look and jump input, and LateUpdate eases the capsule
 * between standing and crouching sizes. The horizontal velocity is rebuilt from input every frame,
 * but the vertical part of moveDirection carries over between frames, so jump and gravity
 * accumulate across HandleMovement calls. Footsteps come from one coroutine at a time, alternating
 * between two clips. Damage lowers health, and Die sets isDie, which stops every update here and
 * shows DiePanel.
 */
using System.Collections;
using UnityEngine;

public class FPCotnroler : MonoBehaviour
{
    public float health;
    /// <summary>
    /// Copied from health in Start; Damage subtracts from this copy only.
    /// </summary>
    private float currentHealth;
    public bool isDie;
    public bool isWin;

    public GameObject DiePanel;

    // Movements
    public float walkSpeed = 7.5f;
    public float runSpeed = 11.5f;
    [SerializeField]
    private float jumpSpeed = 8f;
    [SerializeField]
    private float gravity = 20f;

    public CharacterController characterController;
    private Vector3 moveDirection = Vector3.zero;
    public bool canMove;
    private float currentWalkSpeed = 0f;

    // Camera
    [SerializeField]
    private float lookSpeed = 2f;
    [SerializeField]
    private float lookXLimit = 45f;
    [SerializeField]
    private GameObject playerCamera;
    [SerializeField]
    private Transform pivot;
    private float rotationX = 0;

    // Crouching
    public float crouchSpeed = 5f;
    public float crouchWalkSpeed = 3.5f;
    [SerializeField]
    private float normalHeight = 2f;
    [SerializeField]
    private float crouchHeight = 1f;
    [SerializeField]
    private bool crouchToggle = true;
    public bool crouching = false;
    [SerializeField]
    private Vector3 standingCenter = Vector3.zero;
    [SerializeField]
    private Vector3 crouchingCenter = new Vector3(0, -0.5f, 0);
    private float currentHeight;
    private bool wantsToStand = false;

    public LayerMask obstructionMask;

    // Sounds

    public AudioSource audioSource;
    public AudioClip stepSound;
    public AudioClip stepSound2;
    public float timeBetweenStep = 0.5f;
    private bool isSecondSound;
    private bool playSound;
    public float runMultiplayer = 0.7f;
    public float crouchMultiplayer = 1.3f;

    // Bobbing
    public HeadBob headBob;
    public HeadBob armsBob;

    private void Start()
    {
        currentHeight = normalHeight;
        currentHealth = health;
        characterController.height = currentHeight;
        characterController.center = standingCenter;

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    private void Update()
    {
        if (isDie || isWin) return;

        if (canMove)
        {
            HandleMovement();
            headBob.enabled = true;
            armsBob.enabled = true;
        }
        else
        {
            headBob.enabled = false;
            armsBob.enabled = false;
        }

        // Look and jump run even when canMove is false; only yaw is gated, inside HandleLook.
        HandleLook();
        // The jump speed is written after this frame's Move, so it first moves the player in the
        // next HandleMovement.
        HandleJump();
    }

    private void LateUpdate()
    {
        if (isDie || isWin) return;

        HandleCrouch();
    }


    private void HandleMovement()
    {
        var forward = transform.TransformDirection(Vector3.forward);
        var right = transform.TransformDirection(Vector3.right);

        var isSprint = Input.GetKey(KeyCode.LeftShift);
        // Crouching overrides sprint, so holding shift while crouched still gives crouchWalkSpeed.
        currentWalkSpeed = crouching ? crouchWalkSpeed : (isSprint ? runSpeed : walkSpeed);

        var curSpeedX = currentWalkSpeed * Input.GetAxis("Vertical");
        var curSpeedY = currentWalkSpeed * Input.GetAxis("Horizontal");

        var verticalInput = Mathf.Abs(Input.GetAxis("Vertical")) > 0.1f;
        var horizontalInput = Mathf.Abs(Input.GetAxis("Horizontal")) > 0.1f;

        // The vertical speed is saved because the next line rebuilds moveDirection with y = 0.
        var previousYVelocity = moveDirection.y;
        moveDirection = (forward * curSpeedX) + (right * curSpeedY);

        if ((verticalInput || horizontalInput) && characterController.isGrounded)
        {
            // Scales the step interval: the 0.5 s base becomes 0.35 s when sprinting and 0.65 s
            // when crouching, with the default values.
            var multiplier = crouching ? crouchMultiplayer : (isSprint ? runMultiplayer : 1f);
            if (!playSound)
            {
                StartCoroutine(PlayFootstepSound(multiplier));
            }
        }
        moveDirection.y = previousYVelocity;

        if (!characterController.isGrounded)
        {
            // Gravity accumulates while airborne: at 20 with 0.02 s frames it removes 0.4 per
            // frame, so a jumpSpeed of 8 peaks after about 0.4 s.
            moveDirection.y -= gravity * Time.deltaTime;
        }

        characterController.Move(moveDirection * Time.deltaTime);
    }

    private void HandleJump()
    {
        if (Input.GetButton("Jump") && characterController.isGrounded && !crouching)
        {
            moveDirection.y = jumpSpeed;
        }
    }

    private void HandleLook()
    {
        // Negated so that moving the mouse up gives a negative X rotation, which pitches the
        // camera up; the clamp keeps pitch within plus or minus lookXLimit degrees.
        rotationX += Input.GetAxis("Mouse Y") * -lookSpeed;
        rotationX = Mathf.Clamp(rotationX, -lookXLimit, lookXLimit);
        playerCamera.transform.localRotation = Quaternion.Euler(rotationX, 0, 0);

        if (canMove)
        {
            pivot.Rotate(0, Input.GetAxis("Mouse X") * lookSpeed, 0);
        }
    }

    private void HandleCrouch()
    {
        // In toggle mode, a press this frame flips the current state. Crouched with no press gives
        // true != false, so the player stays down. Crouched with a press gives true != true, which
        // is a request to stand. While a stand is pending the state counts as false, so pressing
        // again re-crouches. In hold mode the key only has to be held down.
        var wantsToCrouch = crouchToggle ? (crouching && !wantsToStand) != Input.GetKeyDown(KeyCode.LeftControl) : Input.GetKey(KeyCode.LeftControl);

        if (wantsToCrouch && characterController.isGrounded)
        {
            crouching = true;
            wantsToStand = false;
        }
        else if (!wantsToCrouch && crouching)
        {
            wantsToStand = true;
        }

        // Standing waits until nothing blocks overhead, and crouching stays true until then.
        if (wantsToStand && CanStandUp())
        {
            crouching = false;
            wantsToStand = false;
        }

        float targetHeight = crouching ? crouchHeight : normalHeight;
        Vector3 targetCenter = crouching ? crouchingCenter : standingCenter;

        // Height changes at crouchSpeed units per second, so going from 2 to 1 at a speed of 5
        // takes 0.2 s; the center moves at the same rate and reaches -0.5 in 0.1 s.
        currentHeight = Mathf.MoveTowards(currentHeight, targetHeight, crouchSpeed * Time.deltaTime);
        characterController.height = currentHeight;

        characterController.center = Vector3.MoveTowards(characterController.center, targetCenter, crouchSpeed * Time.deltaTime);
    }

    private bool CanStandUp()
    {
        // The ray starts half the current height above the transform and reaches normalHeight
        // minus radius upward; with height 1 and radius 0.5 it spans from 0.5 to 2 above the
        // position.
        float rayDistance = normalHeight - characterController.radius;
        return !Physics.Raycast(transform.position + Vector3.up * (characterController.height / 2), Vector3.up, rayDistance, obstructionMask);
    }

    private IEnumerator PlayFootstepSound(float soundMultiplier)
    {
        // The flag keeps HandleMovement from starting another step coroutine until this one ends,
        // and the clip choice flips on each step.
        playSound = true;
        isSecondSound = !isSecondSound;
        yield return new WaitForSeconds(timeBetweenStep * soundMultiplier);
        // Ground contact and input are checked again after the wait, so stopping or leaving the
        // ground mid-interval skips the sound.
        if (characterController.isGrounded)
        {
            var forwardMove = Mathf.Abs(Input.GetAxis("Vertical")) > 0.1f;
            var horizontalMove = Mathf.Abs(Input.GetAxis("Horizontal")) > 0.1f;

            if (forwardMove || horizontalMove)
            {
                audioSource.PlayOneShot(isSecondSound ? stepSound : stepSound2);
            }
        }
        yield return new WaitForSeconds(0.05f);
        playSound = false;
    }

    public void Damage(float damage)
    {
        currentHealth -= damage;

        // Any hit that takes health to zero or below calls Die, including further hits after
        // death.
        if (currentHealth <= 0)
            Die();
    }

    public void Die() 
    {
        isDie = true;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        DiePanel.SetActive(true);
    }
}
