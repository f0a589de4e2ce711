/*
 * Runs a one-shot camera sequence when the player enters this trigger. StartAnim freezes the
 * player and moves them to a set pose. Update then eases the camera transform through the
 * waypoints, turning it toward the matching look targets and pausing waitTime at each one. The
 * index advances modulo the waypoint count, and wrapping back to 0 hands off to
 * ShowObjectAndEndGame, which reveals objectToShow, stops time and frees the cursor. isStarted
 * limits the sequence to one run, and isFinished stops Update as soon as the end coroutine starts.
 */
using GameJam.PlayerController;
using UnityEngine;
using UnityEngine.Animations.Rigging;

public class CameraAnimator : MonoBehaviour
{
    [SerializeField]
    private Transform[] waypoints;
    [SerializeField]
    private Transform[] lookTargets;

    [SerializeField]
    private float moveSpeed = 3f;
    [SerializeField]
    private float rotateSpeed = 2f;
    [SerializeField]
    private float waitTime = 2f;

    [SerializeField]
    private MultiAimConstraint multiConstraint;

    [SerializeField]
    private GameObject objectToShow;  // Object to reveal after all waypoints
    [SerializeField]
    private float showDelay = 0.5f;   // Delay before showing object

    public PlyerController controller;  // Ссылка на основной плеер-контроллер
    public Animator playerAnimator;
    public GameObject heartSound;

    public Transform camera;
    public GameObject playerGameObject;

    public Transform playerPosition;
    public Transform playerLookTarget;

    /// <summary>
    /// Index into both arrays; look targets use the same index modulo their own length, so a
    /// shorter lookTargets array repeats its entries.
    /// </summary>
    private int currentPointIndex;
    private bool isWaiting;
    private float waitTimer;
    private bool isStarted;
    private bool isFinished;
    private float originalConstraintWeight;

    private void Start()
    {
        // Travel begins at index 1, so with three waypoints the camera visits 1 then 2, and
        // wrapping to 0 ends the sequence rather than moving to waypoint 0.
        if (waypoints.Length > 0 && lookTargets.Length > 0)
        {
            currentPointIndex = 1;
        }
        
        // Сохраняем оригинальное значение Weight
        if (multiConstraint != null)
        {
            originalConstraintWeight = multiConstraint.weight;
        }

        // Object is hidden by default
        if (objectToShow != null)
        {
            objectToShow.SetActive(false);
        }
    }

    public void StartAnim()
    {
        // Trigger entries after the first one do nothing.
        if (isStarted) return;

        isStarted = true;
        isFinished = false;

        if (multiConstraint != null)
        {
            // Weight 0 removes the aim constraint's influence on the rig while the sequence plays.
            multiConstraint.weight = 0f;
        }

        playerAnimator.ResetTrigger("Attack");
        playerAnimator.SetLayerWeight(1, 0);

        heartSound.SetActive(false);

        // Полностью отключаем контроллер
        if (controller != null)
        {
            controller.enabled = false;
            controller.SetPaused(true);
        }

        // Перемещаем игрока и отключаем все физические компоненты его
        playerGameObject.transform.position = playerPosition.position;
        // The direction is measured from the position just assigned, so the player faces
        // playerLookTarget from playerPosition, including any height difference.
        Quaternion lookRotation = Quaternion.LookRotation(
            playerLookTarget.position - playerGameObject.transform.position
        );
        playerGameObject.transform.rotation = lookRotation;
        
        // Отключаем все компоненты, которые мешают позиционированию
        Rigidbody rb = controller?.GetComponent<Rigidbody>();
        if (rb != null)
        {
            // Kinematic mode stops physics from pushing the body off the placed pose, and its
            // velocities are cleared as well.
            rb.isKinematic = true;
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
        
        // Отключаем Animator, если он контролирует позицию
        Animator animator = controller?.GetComponent<Animator>();
        if (animator != null)
        {
            // Speed 0 freezes the controller's Animator on its current pose.
            animator.speed = 0;
        }

        Debug.Log("Camera animation started");
    }

    private void Update()
    {
        if (!isStarted || isFinished) return;
        if (waypoints.Length == 0 || lookTargets.Length == 0) return;

        // Waiting at point
        if (isWaiting)
        {
            waitTimer += Time.deltaTime;
            if (waitTimer >= waitTime)
            {
                isWaiting = false;
                waitTimer = 0f;
                
                // With three waypoints, after waiting at index 2, (2 + 1) % 3 = 0, which starts
                // the ending.
                currentPointIndex = (currentPointIndex + 1) % waypoints.Length;
                
                // Check if we've completed a full cycle
                if (currentPointIndex == 0)
                {
                    // StartCoroutine runs the coroutine up to its first yield immediately, so
                    // isFinished is already true and later frames return early.
                    StartCoroutine(ShowObjectAndEndGame());
                }
            }
            return;
        }

        // Get current waypoint and look target
        var point = waypoints[currentPointIndex % waypoints.Length];
        var lookTarget = lookTargets[currentPointIndex % lookTargets.Length];
        
        // Move to waypoint
        var targetPosition = point.position;
        // Each frame covers moveSpeed * deltaTime of the remaining distance, e.g. 3 * 0.02 = 6%,
        // so the camera eases in and never lands exactly; the 0.1 threshold below ends the
        // approach.
        camera.position = Vector3.Lerp(camera.position, targetPosition, 
            moveSpeed * Time.deltaTime);

        // Look at target
        var targetRotation = Quaternion.LookRotation(
            lookTarget.position - camera.position
        );
        camera.rotation = Quaternion.Slerp(camera.rotation, targetRotation, 
            rotateSpeed * Time.deltaTime);

        var distance = Vector3.Distance(camera.position, targetPosition);
        if (distance < 0.1f)
        {
            // Arrival switches to the waiting branch, where the camera holds until waitTimer
            // reaches waitTime.
            isWaiting = true;
            waitTimer = 0f;
        }
    }

    private System.Collections.IEnumerator ShowObjectAndEndGame()
    {
        // Set before the delay so Update stops moving the camera during showDelay.
        isFinished = true;

        // Wait a bit, then show the object
        yield return new WaitForSeconds(showDelay);

        // WaitForSeconds runs on scaled time, so the delay finishes before timeScale is set to 0
        // below.
        if (objectToShow != null)
        {
            objectToShow.SetActive(true);
            Debug.Log("Object shown - Game Over!");
        }

        // Pause the game
        Time.timeScale = 0f;
        
        // Optional: unlock cursor for UI interactions
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
        
        Debug.Log("Game paused - object displayed");
    }

    private void OnTriggerEnter(Collider other)
    {
        // Only colliders tagged Player start the sequence.
        if (!other.CompareTag("Player")) return;

        StartAnim();
    }

    private void OnDrawGizmos()
    {
        // Editor drawing: waypoints are green and look targets red, with radius 0.3; null arrays
        // and null entries are skipped.
        if (waypoints != null)
        {
            Gizmos.color = Color.green;
            foreach (var wp in waypoints)
            {
                if (wp != null)
                    Gizmos.DrawSphere(wp.position, 0.3f);
            }
        }

        if (lookTargets != null)
        {
            Gizmos.color = Color.red;
            foreach (var lt in lookTargets)
            {
                if (lt != null)
                    Gizmos.DrawSphere(lt.position, 0.3f);
            }
        }
    }
}
