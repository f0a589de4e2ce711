/*
 * Bobs a camera transform's local position while the player moves on the ground. It adds a
 * vertical sine and a slower sideways cosine to the rest position cached in Start, and eases back
 * to that rest position when movement stops. When the linked FPCotnroler is crouching, amplitude
 * and frequency are scaled down.
 */
using UnityEngine;

public class HeadBob : MonoBehaviour
{
    [SerializeField]
    private bool enabled = true;

    [SerializeField]
    private float amplitude = 0.015f;

    [SerializeField]
    private float frequency = 10f;
    [SerializeField]
    private float crouchAmplitudeMultiplier = 0.5f;
    [SerializeField]
    private float crouchFrequencyMultiplier = 0.7f;

    [SerializeField]
    private Transform cameraTransform;
    [SerializeField]
    private FPCotnroler playerController;

    private Vector3 startPosition;
    private float timer = 0;
    public CharacterController characterController;

    private void Start()
    {
        if (cameraTransform == null)
        {
            cameraTransform = Camera.main.transform;
        }

        startPosition = cameraTransform.localPosition;

        if (playerController == null)
        {
            playerController = GetComponentInParent<FPCotnroler>();
        }
    }

    void Update()
    {
        if (!enabled || playerController == null || playerController.isDie) return;

        // Only horizontal velocity counts, so jumping or falling alone does not bob the camera.
        if (new Vector3(characterController.velocity.x, 0.0f, characterController.velocity.z).magnitude > 0.1f && characterController.isGrounded)
        {
            float currentAmplitude = amplitude;
            float currentFrequency = frequency;

            if (playerController.crouching)
            {
                currentAmplitude *= crouchAmplitudeMultiplier;
                currentFrequency *= crouchFrequencyMultiplier;
            }

            // frequency is in radians per second: at 10, one vertical cycle lasts about 0.63 s,
            // and the sideways cosine runs at half that rate with 30% of the amplitude.
            timer += Time.deltaTime * currentFrequency;

            float verticalOffset = Mathf.Sin(timer) * currentAmplitude;
            float horizontalOffset = Mathf.Cos(timer * 0.5f + 0.7f) * currentAmplitude * 0.3f;

            cameraTransform.localPosition = startPosition + new Vector3(horizontalOffset, verticalOffset, 0);
        }
        else
        {
            cameraTransform.localPosition = Vector3.Lerp(
                cameraTransform.localPosition,
                startPosition,
                Time.deltaTime * 10f
            );

            // Snapping and resetting the timer make the next bob start from phase 0.
            if (Vector3.Distance(cameraTransform.localPosition, startPosition) < 0.0001f)
            {
                timer = 0;
                cameraTransform.localPosition = startPosition;
            }
        }
    }
}
