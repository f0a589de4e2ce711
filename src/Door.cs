/*
 * Opens a door once when the player stands within interactionRange and presses E. Start stores the
 * closed rotation and finds the player by tag. Update then toggles the prompt by distance, latches
 * isOpen and plays the sound on the key press, and eases the separate door object toward openRot
 * or closedRot every frame.
 */
using UnityEngine;
using TMPro;
using UnityEngine.InputSystem;
public class Door : MonoBehaviour
{
    [SerializeField]
    private float angle = -90f;
    [SerializeField]
    private float speed = 2.0f;
    [SerializeField]
    private float interactionRange = 3f;

    [SerializeField]
    private string playerTag = "Player";
   


    [SerializeField]
    private GameObject door;

    [SerializeField]
    private AudioSource auidoSource;
    [SerializeField]
    private AudioClip openSound;


    public string pickUpText = "Press E to pick up";
    public GameObject pickUpPrompt;
    public TMP_Text pickUpTextP;  
    public bool isOpen = false;

    private Quaternion closedRot;
    private Quaternion openRot;
    private Transform player;


    private void Start()
    {
        closedRot = door.transform.rotation;
        // The Euler rotation is multiplied on the right, so openRot is closedRot turned by angle
        // about the door's own Z axis; the default -90 gives a quarter turn.
        openRot = closedRot * Quaternion.Euler(0, 0, angle);

        
        GameObject playerObj = GameObject.FindGameObjectWithTag(playerTag);
        if (playerObj != null)
        {
            player = playerObj.transform;
        }
       
    }

    void Update()
    {
        // If no player was found at Start, the player is never in range, so the prompt stays
        // hidden and E has no effect.
        bool playerInRange = player != null && Vector3.Distance(transform.position, player.position) <= interactionRange;

       
        // SetActive is called only when the in-range state changes, not every frame.
        if (playerInRange && !pickUpPrompt.activeSelf)
        {
            pickUpPrompt.SetActive(true);
        }
        else if (!playerInRange && pickUpPrompt.activeSelf)
        {
            pickUpPrompt.SetActive(false);
        }

        if ( Keyboard.current.eKey.wasPressedThisFrame&& !isOpen && playerInRange)
        {
            isOpen = true;
            auidoSource.PlayOneShot(openSound);
        }

        // Using Time.deltaTime * speed as the Slerp factor moves a share of the remaining angle
        // each frame, so the door slows as it arrives. At speed 2 and 60 fps, each frame closes
        // about 3.3% of the gap. In this class isOpen is only ever set to true.
        if (isOpen)
        {
            door.transform.rotation = Quaternion.Slerp(door.transform.rotation, openRot, Time.deltaTime * speed);
        }
        else
        {
            door.transform.rotation = Quaternion.Slerp(door.transform.rotation, closedRot, Time.deltaTime * speed);
        }
    }

    private void OnDrawGizmosSelected()
    {
        
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, interactionRange);
    }
}
