using UnityEngine;
using UnityEngine.AI;

/// <summary>
/// Hostage Script - Non-player character that can be kidnapped and saved
/// </summary>
public class Hostage : MonoBehaviour
{
    public enum HostageState
    {
        Waiting,    // Waiting for player to pick up
        PickedUp,   // Being carried by player
        IsNPC       // Converted to normal NPC after being saved
    }

    [Header("Hostage State")]
    public HostageState state = HostageState.Waiting;
    public bool isPickedUp = false;
    
    [Header("References")]
    public GameObject visualObject;
    public Transform followTarget;
    
    [Header("Colors")]
    public Color lightColor = Color.white;
    public Color darkColor = Color.gray;
    
    [Header("NPC Behavior")]
    public float npcSpeed = 2f;
    public float npcRoamRadius = 8f;
    
    public KarmaSystem karmaSystem;
    public NPC_AI[] allNPCs;
    
    private NPC_AI npcAI;
    private Transform player;
    private NavMeshAgent agent;
    private Renderer[] renderers;
    private bool isInDark = false;
    public bool isSaved;
    
    void Start()
    {
        // Find managers
        karmaSystem = KarmaSystem.Instance;
        player = GameObject.FindGameObjectWithTag("Player")?.transform;
        
        // Get components
        renderers = GetComponentsInChildren<Renderer>();
        agent = GetComponent<NavMeshAgent>();
        
        // Add NavMeshAgent if missing (for after becoming NPC)
        if (agent == null)
        {
            agent = gameObject.AddComponent<NavMeshAgent>();
            agent.speed = npcSpeed;
            agent.stoppingDistance = 0.5f;
        }
        agent.enabled = false; // Disabled until becomes NPC
        
        // Add NPC_AI if missing (for after becoming NPC)
        npcAI = GetComponent<NPC_AI>();
        if (npcAI == null)
        {
            npcAI = gameObject.AddComponent<NPC_AI>();
        }
        npcAI.enabled = false; // Disabled until becomes NPC
        
        if (npcAI != null)
        {
            npcAI.isHostage = true;
            npcAI.mustStayInDark = false; // Can go anywhere once freed
            npcAI.player = player;
            npcAI.hostage = transform;
            npcAI.normalSpeed = npcSpeed;
            npcAI.roamRadius = npcRoamRadius;
            npcAI.state = NPC_AI.State.Normal;
            npcAI.canBecomeEnemy = false;
        }
        
        // Initial state
        SetHostageActive(true);
        UpdateColor(false);
        
        Debug.Log(gameObject.name + ": Waiting");
    }

    void Update()
    {
        // Check lighting only if not being carried
        if (state != HostageState.PickedUp)
        {
            CheckLighting();
        }
        
        // If waiting, keep NavMeshAgent and NPC_AI disabled
        if (state == HostageState.Waiting)
        {
            if (agent != null && agent.enabled)
                agent.enabled = false;
            if (npcAI != null && npcAI.enabled)
                npcAI.enabled = false;
        }
    }

    void CheckLighting()
    {
        bool inDark = DarkZone.IsDark(transform.position);
        
        if (inDark != isInDark)
        {
            isInDark = inDark;
            UpdateColor(inDark);
        }
    }
    
    void UpdateColor(bool inDark)
    {
        if (state == HostageState.PickedUp) return;
        
        Color targetColor = inDark ? darkColor : lightColor;
        SetColor(targetColor);
    }
    
    void SetColor(Color color)
    {
        foreach (var r in renderers)
        {
            if (r != null)
            {
                r.material = new Material(r.material);
                r.material.color = color;
            }
        }
    }
    
    // === PLAYER INTERACTION ===
    
    public void PickUp()
    {
        if (isPickedUp) return;
        
        isPickedUp = true;
        state = HostageState.PickedUp;
        
        // Hide hostage visual
        SetHostageActive(false);
        
        // Attach to follow target
        if (followTarget != null)
        {
            transform.position = followTarget.position;
            transform.parent = followTarget;
        }
        
        // Disable NPC components while being carried
        if (agent != null)
            agent.enabled = false;
        if (npcAI != null)
            npcAI.enabled = false;
        
        // Tell all NPCs hostage is being carried
        foreach (var npc in allNPCs)
        {
            if (npc != null && npc != npcAI)
                npc.TakeHostage();
        }
        
        Debug.Log("Hostage picked up!");
    }
    
    public void Drop()
    {
        if (!isPickedUp) return;
        
        isPickedUp = false;
        transform.parent = null;
        
        // Show hostage visual again
        SetHostageActive(true);
        
        // Find valid drop position (on the ground)
        Vector3 dropPosition = GetValidDropPosition();
        transform.position = dropPosition;
        
        // Check if dropped in light or dark
        if (!DarkZone.IsDark(transform.position))
        {
            // Dropped in light = saved! Becomes normal NPC
            BecomeNPC();
            karmaSystem.OnPlayerSaveHostage();
            isSaved = true;
            Debug.Log(gameObject.name + ": Dropped in LIGHT zone → became NPC!");
        }
        else
        {
            // Dropped in dark = waiting to be kidnapped
            state = HostageState.Waiting;
            
            // Ensure NavMeshAgent is disabled (waiting state)
            if (agent != null)
                agent.enabled = false;
            if (npcAI != null)
                npcAI.enabled = false;
                
            UpdateColor(true);
            Debug.Log(gameObject.name + ": Dropped in DARK zone → waiting...");
        }
        
        // Tell all NPCs hostage is free
        foreach (var npc in allNPCs)
        {
            if (npc != null && npc != npcAI)
                npc.HostageReleased();
        }
    }
    
    Vector3 GetValidDropPosition()
    {
        if (player == null)
            return transform.position;
        
        // Try positions around the player
        Vector3[] directions = new Vector3[]
        {
            player.forward * 2f,                              // Front
            player.forward * 1.5f + player.right * 0.5f,      // Front-right
            player.forward * 1.5f - player.right * 0.5f,      // Front-left
            player.forward * 1f + player.right * 1f,          // Right
            player.forward * 1f - player.right * 1f,          // Left
        };
        
        foreach (Vector3 direction in directions)
        {
            Vector3 potentialPosition = player.position + direction;
            
            // Try to find NavMesh position
            if (NavMesh.SamplePosition(potentialPosition, out NavMeshHit navMeshHit, 2f, NavMesh.AllAreas))
            {
                // Check if position is clear (no obstacles)
                if (!Physics.CheckSphere(navMeshHit.position + Vector3.up * 0.5f, 0.3f))
                {
                    return navMeshHit.position;
                }
            }
        }
        
        // If no good position found, use original
        return transform.position;
    }

    public void BecomeNPC()
    {
        if (state == HostageState.IsNPC) return;
        
        state = HostageState.IsNPC;
        isPickedUp = false;
        
        // Enable NavMeshAgent
        if (agent != null)
        {
            agent.enabled = true;
            agent.speed = npcSpeed;
            
            // Warp to valid NavMesh position
            if (NavMesh.SamplePosition(transform.position, out NavMeshHit hit, 2f, NavMesh.AllAreas))
            {
                agent.Warp(hit.position);
            }
        }
        
        // Enable NPC AI behavior
        if (npcAI != null)
        {
            npcAI.enabled = true;
            npcAI.BecomeNormal();
            
            // Update NPC settings
            npcAI.isHostage = true;
            npcAI.mustStayInDark = false;
            npcAI.canBecomeEnemy = false; // They won't become enemies
        }
        
        // Detach from player follow
        transform.parent = null;
        
        // Update color
        UpdateColor(DarkZone.IsDark(transform.position));
        
        Debug.Log(gameObject.name + ": Became a normal NPC!");
    }
    
    void SetHostageActive(bool active)
    {
        if (visualObject == null)
            gameObject.SetActive(active);
        else
            visualObject.SetActive(active);
    }
    
    void OnTriggerEnter(Collider other)
    {
    }
    
    void OnDrawGizmosSelected()
    {
        if (state == HostageState.IsNPC)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(transform.position, npcRoamRadius);
        }
        else if (state == HostageState.Waiting)
        {
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, 0.5f);
        }
    }
}
