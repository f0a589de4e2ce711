/*
 * Lets the player pick up a hostage by holding the interact input near it, and drop it with a
 * fresh press. Each frame Update asks CheckHostageNearby whether a pickable hostage is within
 * interactionRange and sets the prompt UI to drop, pick-up or hidden. It then calls
 * TryPickupHostage, which fills the radial icon while interact is held and attaches the hostage to
 * holdPoint once the fill completes. currentFill is shared by these methods and goes back to zero
 * whenever the hold is broken or no hostage is near. Dropping is edge-triggered through
 * _isInteractPressed, so one press drops once.
 */
using GameJam.Manager;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using TMPro;

public class PlayerInteractions : MonoBehaviour
{
    public Transform holdPoint;
    public GameObject pickUpPrompt;
    public float interactionRange = 2f;
    public string pickUpText = "Press E to pick up";
    public string dropText = "Press E to drop";
    public GameObject pickUpIconOB;
    public Image pickUpIcon;
    public TMP_Text pickUpTextP;
    
    private Hostage currentHostage;
    private bool hasHostage = false;
    private float currentFill = 0f;
    private float targetFill = 1f;
    private InputManager _inputManager;
    /// <summary>
    /// True while interact stays held, so the drop branch fires only on the frame a press begins.
    /// </summary>
    private bool _isInteractPressed = false;
    
    void Start()
    {
        _inputManager = GetComponent<InputManager>();
        pickUpIcon.fillAmount = 0f;
    }
    
    void Update()
    {
        bool hostageNearby = CheckHostageNearby();
        
        if (hasHostage)
        {
            pickUpPrompt.SetActive(true);
            pickUpIconOB.SetActive(false);
            pickUpTextP.text = dropText;
        }
        else if (hostageNearby)
        {
            pickUpPrompt.SetActive(true);
            pickUpIconOB.SetActive(true);
            pickUpTextP.text = pickUpText;
        }
        else
        {
            pickUpPrompt.SetActive(false);
            pickUpIconOB.SetActive(false);
            currentFill = 0f;
            pickUpIcon.fillAmount = currentFill;
        }
        
        if (hostageNearby && !hasHostage)
        {
            TryPickupHostage();
        }
        
        if (Keyboard.current != null && _inputManager.Interact)
        {
            // The press that completes a pick-up already set this flag on its first held frame, so
            // the player must release and press again before the hostage is dropped.
            if (!_isInteractPressed)
            {
                _isInteractPressed = true;
                if (hasHostage)
                {
                    DropHostage();
                }
            }
        }
        else
        {
            _isInteractPressed = false;
        }
    }
    
    bool CheckHostageNearby()
    {
        Collider[] hostagesInRange = Physics.OverlapSphere(transform.position, interactionRange);
        
        foreach (Collider col in hostagesInRange)
        {
            Hostage hostage = col.GetComponent<Hostage>();
            
            // Hostages already carried or in the IsNPC state are not pickable.
            if (hostage != null && 
                !hostage.isPickedUp &&
                hostage.state != Hostage.HostageState.IsNPC)
            {
                return true;
            }
        }
        return false;
    }
    
    void TryPickupHostage()
    {
        // Repeats the overlap query and filter of CheckHostageNearby; only the first matching
        // collider in the returned array is handled, because every path breaks out after it.
        Collider[] hostagesInRange = Physics.OverlapSphere(transform.position, interactionRange);
        bool hostageInRange = false;
        
        foreach (Collider col in hostagesInRange)
        {
            Hostage hostage = col.GetComponent<Hostage>();
            
            if (hostage != null && 
                !hostage.isPickedUp &&
                hostage.state != Hostage.HostageState.IsNPC)
            {
                hostageInRange = true;
                
                if (_inputManager.Interact)
                {
                    // Fill grows by 0.5 per second, so from 0 it reaches the 0.99 threshold after
                    // about 1.98 seconds of holding.
                    currentFill += Time.deltaTime * 0.5f;
                    currentFill = Mathf.Min(currentFill, targetFill);
                    pickUpIcon.fillAmount = currentFill;
                    
                    if (currentFill >= targetFill - 0.01f)
                    {
                        hostage.followTarget = holdPoint;
                        hostage.PickUp();
                        currentHostage = hostage;
                        hasHostage = true;
                        Debug.Log("Player picked up hostage!");
                        pickUpIconOB.SetActive(false);
                        currentFill = 0f;
                        pickUpIcon.fillAmount = 0f;
                        break;
                    }
                }
                else
                {
                    // Releasing interact before the fill completes starts the hold over from zero.
                    currentFill = 0f;
                    pickUpIcon.fillAmount = currentFill;
                }
                break;
            }
        }
        
        // Clears leftover progress when no pickable hostage was found in this call.
        if (!hostageInRange && currentFill > 0f)
        {
            currentFill = 0f;
            pickUpIcon.fillAmount = currentFill;
        }
    }
    
    void DropHostage()
    {
        // Calling this with nothing held changes nothing.
        if (currentHostage != null)
        {
            currentHostage.Drop();
            currentHostage = null;
            hasHostage = false;
        }
    }
    
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, interactionRange);
    }
}
