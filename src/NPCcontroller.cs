/*
 * Drives a NavMesh NPC that wakes up when the player comes near, then patrols random points inside
 * a circular zone. If it sees the player within the zone and has hostility, it attacks; otherwise
 * it keeps its distance. The hostility value, from 0 to 100, sets both movement speed and damage.
 * Each frame, Update checks activation, then whether the player is in the zone. A hostage chase
 * overrides everything else; otherwise vision decides between attack and patrol, and the NPC
 * returns to the zone if it has left. Patrol waits are shared between a coroutine and a per-frame
 * countdown through isWaiting and waitTimer.
 */
using UnityEngine;
using System.Collections;

public class NPCcontroller : MonoBehaviour
{
    [Header("Zone Settings")]
    [SerializeField] private Transform zoneCenter;
    /// <summary>
    /// While this is false, Update only checks the distance to the player against activationRadius.
    /// </summary>
    [SerializeField] private bool isActive = false;

    [Header("Attack")]
    [SerializeField] private float attackRange = 2f;
    [SerializeField] private float attackCooldown = 1f;

    [Header("Stats")]
    [SerializeField] private float hostility = 50f;
    [SerializeField] private float minSpeed = 3f;
    [SerializeField] private float maxSpeed = 10f;
    [SerializeField] private float minDamage = 10f;
    [SerializeField] private float maxDamage = 30f;

    [Header("Hostage")]
    [SerializeField] private float hostageChaseSpeed = 8f;

    [Header("Patrol")]
    [SerializeField] private float minWaitTime = 2f;
    [SerializeField] private float maxWaitTime = 5f;
    [SerializeField] private float stopDistance = 0.5f;

    [Header("Activation & Zone")]
    [SerializeField] private float zoneRadius = 10f;
    [SerializeField] private bool useZone = true;
    /// <summary>
    /// Distance from the player at which an inactive NPC switches itself on.
    /// </summary>
    [SerializeField] private float activationRadius = 5f;

    [Header("Vision")]
    [SerializeField] private float viewRadius = 10f;
    /// <summary>
    /// This is the full cone width; half of it is allowed on each side of the body's forward
    /// direction.
    /// </summary>
    [SerializeField] private float viewAngle = 60f;
    [SerializeField] private Transform headTransform;
    [SerializeField] private Transform player;

    [Header("Hostage State")]
    [SerializeField] private bool isChasingHostage = false;
    [SerializeField] private Transform hostageTarget;
    [SerializeField] private float forgetHostageTime = 10f;
    private float hostageTimer;

    private UnityEngine.AI.NavMeshAgent agent;
    private bool isPlayerVisible = false;
    private bool isPlayerInZone = false;
    private Quaternion defaultHeadRotation;
    private Quaternion targetHeadRotation;
    /// <summary>
    /// Set by WaitAndSetNewDestination and cleared by whichever finishes first, the coroutine or
    /// Patrol's countdown, so only one of them picks the next destination.
    /// </summary>
    private bool isWaiting = false;
    private float waitTimer;
    private Vector3 currentTarget;
    private float lastAttackTime;

    void Start()
    {
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        agent.stoppingDistance = stopDistance;

        // A missing head falls back to the body transform, so head-turning and raycasts still have
        // an origin.
        if (headTransform == null)
            headTransform = transform;
        defaultHeadRotation = headTransform.localRotation;
        targetHeadRotation = defaultHeadRotation;

        if (player == null)
        {
            GameObject p = GameObject.FindGameObjectWithTag("Player");
            if (p != null) player = p.transform;
        }

        if (zoneCenter == null)
            zoneCenter = transform;

        // This call returns immediately while the NPC is inactive. The first real destination
        // comes from CheckActivation or Activate.
        SetNewDestination();
    }

    void Update()
    {
        if (!isActive)
        {
            CheckActivation();
            return;
        }

        // The player-in-zone flag must be refreshed before vision and attack, because both read
        // it.
        CheckPlayerInZone(); // --- В начале всегда проверяем, в зоне ли мы ---

        if (isChasingHostage && hostageTarget != null)
        {
            ChaseHostage();
            // A hostage chase skips vision, attack and the return-to-zone check for this frame.
            return;
        }

        CheckPlayerVisibility();
        RotateHead();
        // The default speeds give 3 at hostility 0, 6.5 at 50 and 10 at 100.
        agent.speed = Mathf.Lerp(minSpeed, maxSpeed, hostility / 100f);

        // --- Атаковать только если в зоне ---
        if (isPlayerVisible && hostility > 0 && isPlayerInZone)
        {
            AttackPlayer();
        }
        else
        {
            Patrol();
        }

        // The zone check runs after patrol or attack, so it can override the destination set this
        // frame.
        if (useZone && !isChasingHostage && !IsInsideZone(transform.position))
        {
            ReturnToZone();
        }
    }

    private bool IsInsideZone(Vector3 position)
    {
        // With no centre, every position counts as inside, so zone limits are turned off.
        if (zoneCenter == null) return true;
        return Vector3.Distance(position, zoneCenter.position) <= zoneRadius;
    }

    private void CheckPlayerInZone()
    {
        if (player == null || zoneCenter == null)
        {
            isPlayerInZone = false;
            return;
        }

        isPlayerInZone = IsInsideZone(player.position);
    }

    void ChaseHostage()
    {
        if (hostageTarget == null)
        {
            isChasingHostage = false;
            return;
        }

        // Chasing turns zone limits off, and nothing here turns them back on except SetHostility,
        // MakeEnemy or SetZone.
        useZone = false;

        agent.speed = hostageChaseSpeed;
        agent.SetDestination(hostageTarget.position);

        // Голова смотрит на заложника
        Vector3 dir = hostageTarget.position - headTransform.position;
        if (dir.magnitude > 0.1f)
        {
            // The direction is converted into the head parent's local space because it is applied
            // to localRotation. With no parent, the world direction is used.
            Quaternion lookRot = Quaternion.LookRotation(headTransform.parent?.InverseTransformDirection(dir.normalized) ?? dir.normalized, Vector3.up);
            // The head turns at most 80 degrees from its default pose, however far round the
            // target is.
            targetHeadRotation = Quaternion.RotateTowards(defaultHeadRotation, lookRot, 80f);
            RotateHead();
        }
    }

    public void SetHostageState(bool pickedUp, Transform hostage)
    {
        // Only a pickup changes anything; calls with pickedUp false do nothing.
        if (pickedUp)
        {
            isChasingHostage = true;
            hostageTarget = hostage;
            hostageTimer = 0f;
            useZone = false;
            Debug.Log(gameObject.name + " начал преследование заложника!");
        }
    }

    private void ReturnToZone()
    {
        if (zoneCenter == null) return;

        Vector3 dir = (zoneCenter.position - transform.position).normalized;
        UnityEngine.AI.NavMeshHit hit;
        // dir points from the NPC toward the centre, so this samples a point 80% of the radius out
        // from the centre on the NPC's side. With radius 10, that is 8 units from the centre,
        // searching up to 10 units for NavMesh.
        if (UnityEngine.AI.NavMesh.SamplePosition(zoneCenter.position - dir * (zoneRadius * 0.8f), out hit, zoneRadius, UnityEngine.AI.NavMesh.AllAreas))
        {
            agent.SetDestination(hit.position);
        }
    }

    void CheckActivation()
    {
        if (player == null) return;

        float dist = Vector3.Distance(transform.position, player.position);
        if (dist <= activationRadius)
        {
            isActive = true;
            SetNewDestination();
        }
    }

    void AttackPlayer()
    {
        // The player is attacked only while standing inside the zone.
        if (player == null || !isPlayerInZone) return; // --- Добавил проверку isPlayerInZone

        float distance = Vector3.Distance(transform.position, player.position);

        Vector3 directionToPlayer = (player.position - transform.position).normalized;
        // Flattening the direction keeps the body upright when the player is higher or lower. A
        // zero vector is skipped because LookRotation cannot use it.
        directionToPlayer.y = 0;
        if (directionToPlayer != Vector3.zero)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(directionToPlayer), Time.deltaTime * 5f);
        }

        // An attack needs both range and cooldown. With the default 1 s cooldown, a hit at time
        // 4.2 blocks the next one until 5.2.
        if (distance <= attackRange && Time.time >= lastAttackTime + attackCooldown)
        {
            // The default damage is 10 at hostility 0, 20 at 50 and 30 at 100.
            float currentDamage = Mathf.Lerp(minDamage, maxDamage, hostility / 100f);
            FPCotnroler playerController = player.GetComponent<FPCotnroler>();
            if (playerController != null)
            {
                playerController.Damage(currentDamage);
            }
            lastAttackTime = Time.time;
        }
        else if (distance > attackRange)
        {
            Vector3 playerPos = player.position;
            // The NPC only follows the player to points inside its zone. Outside it, the agent
            // keeps its previous destination.
            if (IsInsideZone(playerPos))
            {
                agent.SetDestination(playerPos);
            }
        }
    }

    void Patrol()
    {
        if (!isActive) return;

        // A low-hostility NPC steps away when the player is in the zone and closer than 2 units. A
        // failed search returns Vector3.zero, which is treated as no result.
        if (hostility < 50f && player != null && isPlayerInZone)
        {
            float dist = Vector3.Distance(transform.position, player.position);
            if (dist < 2f)
            {
                Vector3 avoidDir = (transform.position - player.position).normalized;
                Vector3 newDest = FindClearPosition(avoidDir);
                if (newDest != Vector3.zero && IsInsideZone(newDest))
                {
                    agent.SetDestination(newDest);
                    return;
                }
            }
        }

        if (isWaiting == false)
        {
            // The wait starts only when the agent has a computed path and is within stopDistance
            // of its target.
            if (!agent.pathPending && agent.remainingDistance <= stopDistance)
            {
                StartCoroutine(WaitAndSetNewDestination());
            }
        }
        else
        {
            // This countdown runs alongside the coroutine's WaitForSeconds. When it reaches zero
            // first, clearing isWaiting makes the coroutine stop without choosing a second
            // destination.
            waitTimer -= Time.deltaTime;
            if (waitTimer <= 0f)
            {
                isWaiting = false;
                SetNewDestination();
            }
        }
    }

    Vector3 FindClearPosition(Vector3 direction)
    {
        // Candidates fan out from straight away, then 30 and 60 degrees to each side, at 1, 1.5
        // and 2 units: 15 tries, in that order.
        float[] angles = new float[] { 0, 30, -30, 60, -60 };

        foreach (float angle in angles)
        {
            Vector3 testDir = Quaternion.Euler(0, angle, 0) * direction;

            for (float dist = 1f; dist <= 2f; dist += 0.5f)
            {
                Vector3 testPos = transform.position + testDir * dist;

                if (!IsInsideZone(testPos)) continue;

                // A candidate must have no collider within 0.5 units and a NavMesh point within 1
                // unit. The first one that passes is returned.
                if (!Physics.CheckSphere(testPos, 0.5f))
                {
                    UnityEngine.AI.NavMeshHit hit;
                    if (UnityEngine.AI.NavMesh.SamplePosition(testPos, out hit, 1f, UnityEngine.AI.NavMesh.AllAreas))
                    {
                        return hit.position;
                    }
                }
            }
        }
        return Vector3.zero;
    }

    void CheckPlayerVisibility()
    {
        if (player == null || headTransform == null || !isActive || !isPlayerInZone) // --- Добавил isPlayerInZone
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
            return;
        }

        if (!isPlayerInZone && isChasingHostage)
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
            return;
        }

        Vector3 dirToPlayer = player.position - headTransform.position;
        float distance = dirToPlayer.magnitude;

        if (distance > viewRadius)
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
            return;
        }

        // The view angle is measured from the body's forward direction, not the head's. With a
        // 60-degree view, the player must be within 30 degrees of it.
        float angle = Vector3.Angle(transform.forward, dirToPlayer.normalized);
        if (angle > viewAngle / 2)
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
            return;
        }

        RaycastHit hit;
        // The ray starts 0.3 units above the head. The player counts as visible only if the first
        // thing it hits is Player-tagged, so any collider in between hides them.
        if (Physics.Raycast(headTransform.position + Vector3.up * 0.3f, dirToPlayer.normalized, out hit, viewRadius))
        {
            if (hit.transform.CompareTag("Player"))
            {
                isPlayerVisible = true;
                Quaternion lookRot = Quaternion.LookRotation(headTransform.parent?.InverseTransformDirection(dirToPlayer.normalized) ?? dirToPlayer.normalized, Vector3.up);
                targetHeadRotation = Quaternion.RotateTowards(defaultHeadRotation, lookRot, 80f);
            }
            else
            {
                isPlayerVisible = false;
                targetHeadRotation = defaultHeadRotation;
            }
        }
        else
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
        }
    }

    void RotateHead()
    {
        headTransform.localRotation = Quaternion.Slerp(headTransform.localRotation, targetHeadRotation, Time.deltaTime * 5f);
    }

    void SetNewDestination()
    {
        if (!isActive || zoneCenter == null) return;

        // Inside a zone, points are drawn within 90% of the radius, for example 9 units for radius
        // 10. Without a zone, they are drawn within 20 units of the head.
        float searchRadius = useZone ? zoneRadius * 0.9f : 20f;
        Vector3 searchCenter = useZone && zoneCenter != null ? zoneCenter.position : headTransform.position;

        for (int attempts = 0; attempts < 15; attempts++)
        {
            Vector2 randomCircle = Random.insideUnitCircle * searchRadius;
            Vector3 randomPoint = searchCenter + new Vector3(randomCircle.x, 0, randomCircle.y);

            if (useZone && !IsInsideZone(randomPoint)) continue;

            UnityEngine.AI.NavMeshHit hit;
            // The sampling distance is zoneRadius even when no zone is in use.
            if (UnityEngine.AI.NavMesh.SamplePosition(randomPoint, out hit, zoneRadius, UnityEngine.AI.NavMesh.AllAreas))
            {
                UnityEngine.AI.NavMeshPath path = new UnityEngine.AI.NavMeshPath();
                // A point is accepted only if it has a complete path and lies more than 2 units
                // away, so the NPC does not choose a spot it is already standing on.
                if (agent.CalculatePath(hit.position, path) &&
                    path.status == UnityEngine.AI.NavMeshPathStatus.PathComplete &&
                    Vector3.Distance(transform.position, hit.position) > 2f)
                {
                    currentTarget = hit.position;
                    agent.SetDestination(currentTarget);
                    return;
                }
            }
        }
        // If all 15 random tries fail, the NPC heads back toward its zone instead.
        ReturnToZone();
    }

    IEnumerator WaitAndSetNewDestination()
    {
        isWaiting = true;
        waitTimer = Random.Range(minWaitTime, maxWaitTime);
        yield return new WaitForSeconds(waitTimer);
        // The wait is abandoned if Patrol's countdown already cleared isWaiting and chose a
        // destination.
        if (!isWaiting) yield break;
        isWaiting = false;
        SetNewDestination();
    }

    public void Activate()
    {
        isActive = true;
        SetNewDestination();
    }

    public void SetHostility(float value)
    {
        hostility = Mathf.Clamp(value, 0f, 100f);
        // Any hostility above zero turns zone limits on; zero turns them off.
        useZone = hostility > 0;
    }

    public void MakeEnemy()
    {
        SetHostility(50f);
        // The zone is enabled here even though SetHostility(50) already did so.
        useZone = true;
    }

    public void MakeFriendly()
    {
        SetHostility(0f);
        useZone = false;
        // Ending the chase lets Update run vision and patrol again from the next frame.
        isChasingHostage = false;
    }

    public void SetZone(Transform zone, float radius)
    {
        zoneCenter = zone;
        zoneRadius = radius;
        // A new zone always re-enables zone limits, including after a hostage chase turned them
        // off.
        useZone = true;
    }

    /// <summary>
    /// The editor gizmos show the zone (cyan), view range (yellow), activation range (green),
    /// attack range when hostile (red) and a line to a chased hostage (magenta).
    /// </summary>
    private void OnDrawGizmosSelected()
    {
        if (zoneCenter != null)
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(zoneCenter.position, zoneRadius);
        }

        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, viewRadius);

        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(transform.position, activationRadius);

        if (hostility > 0)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, attackRange);
        }

        if (isChasingHostage && hostageTarget != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(transform.position, hostageTarget.position);
        }
    }
}
