/*
 * Runs one NavMesh-driven NPC through four states each frame: Normal roaming, Enemy lurking in
 * darkness, Hostile chasing, and Scared fleeing. Update reads the player's karma and honours an
 * attack lock. It then runs the suspicion, fear, karma-speed, head, stuck and animator passes
 * before calling the handler for the current state. Suspicion rises while the player is in view
 * and decays otherwise, at rates shifted by karma, and thresholds move the NPC between Normal and
 * Hostile. TakeDamage and TakeHostage push it into Scared or Enemy from outside. All movement
 * samples random NavMesh points filtered by DarkZone.IsDark, with pathRetryTimer and
 * pathRetryCount throttling replans.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.AI;

/// <summary>
/// Needs a NavMeshAgent on the same object; Start fetches it, and Update does nothing while it or
/// player is missing.
/// </summary>
public class NPC_AI : MonoBehaviour
{
    [Header("Базовые настройки")]
    public float viewDistance = 6f;
    /// <summary>
    /// IsSeePlayer treats this as the full cone, so 90 means 45 degrees either side of forward.
    /// </summary>
    public float viewAngle = 90f;
    public float roamRadius = 8f;
    public float normalSpeed = 2f;
    /// <summary>
    /// enemySpeed, hostileSpeed and scaredSpeed are scaled up by bad karma in ApplyKarma;
    /// normalSpeed never is.
    /// </summary>
    public float enemySpeed = 4f;
    public float hostileSpeed = 3.5f;
    public float scaredSpeed = 5f;
    public float attackDistance = 1.5f;
    public float attackCooldown = 1f;
    /// <summary>
    /// Length of the attack lock, during which Update skips all other logic; it should stay below
    /// attackCooldown for the NPC to move between swings.
    /// </summary>
    public float attackDuration = 0.8f;
    
    [Header("Типы поведения")]
    public NPCType npcType = NPCType.Civilian;
    /// <summary>
    /// Read only by Enemy; BecomeEnemy sets it true, BecomeHostile false, and BecomeNormal true
    /// unless the NPC is a hostage.
    /// </summary>
    public bool mustStayInDark = true;
    
    [Header("Подозрительность")]
    public float maxSuspicion = 100f;
    public float baseSuspicionRate = 0.5f;
    public float baseSuspicionDecay = 0.2f;
    /// <summary>
    /// Suspicion at or above this turns a Normal NPC Hostile; falling below half of it (35 by
    /// default) turns a Hostile one back to Normal.
    /// </summary>
    public float hostileThreshold = 70f;
    
    [Header("Карма влияние")]
    public float karmaNeutralPoint = 50f;
    public float karmaSuspicionMultiplier = 0.008f;
    public float karmaDecayMultiplier = 0.008f;
    /// <summary>
    /// Lower bounds so that high karma can never stop suspicion from growing or from decaying.
    /// </summary>
    public float minSuspicionRate = 0.02f;
    public float minDecayRate = 0.02f;
    
    /// <summary>
    /// These two are compared with the raw karma in UpdateKarmaStateInfluence, not with
    /// karmaNeutralPoint.
    /// </summary>
    public float karmaHostileThreshold = -20f;
    public float karmaFriendlyThreshold = 20f;
    
    [Header("Страх")]
    public float maxFear = 100f;
    /// <summary>
    /// Seconds a Scared NPC keeps fleeing; from the starting fear of 50 at 10 per second, fearLevel
    /// also runs out after 5 s unless damage added more.
    /// </summary>
    public float fearDuration = 5f;
    public float fearRunDistance = 10f;
    /// <summary>
    /// Added in full to neighbours by IncreaseNearbySuspicion and at half strength to this NPC in
    /// BecomeScared.
    /// </summary>
    public float fearSuspicionIncrease = 15f;
    public float fearDecayRate = 10f;

    [Header("Может ли превратиться в врага")]
    public bool canBecomeEnemy = true;

    // Параметры аниматора
    [Header("Аниматор")]
    public string speedParam = "Speed";
    public string stateParam = "State";
    /// <summary>
    /// These names go straight to the Animator setters, so each must match a parameter of the
    /// matching type in the controller.
    /// </summary>
    public string isMovingParam = "IsMoving";
    public string isRunningParam = "IsRunning";
    public string isAttackingParam = "IsAttacking";
    public string headYawParam = "HeadYaw";

    // Состояния
    public enum State { Normal, Enemy, Hostile, Scared }
    /// <summary>
    /// Assigning this directly skips the speed, eyes and flag setup that the Become* methods
    /// perform.
    /// </summary>
    public State state = State.Normal;
    
    public enum NPCType 
    { 
        Civilian,     // Мирный житель
        NaturalEnemy  // Враг природы
    }
    
    public Transform player;
    /// <summary>
    /// Followed by Enemy while playerHasHostage is set.
    /// </summary>
    public Transform hostage;
    public Transform head;
    /// <summary>
    /// Activated by BecomeEnemy and BecomeHostile and deactivated by BecomeNormal, so it must be
    /// assigned before any of them runs.
    /// </summary>
    public GameObject eyes;
    /// <summary>
    /// Its GameObject is switched on by Attack and off when the attack lock ends or a swing is
    /// still on cooldown.
    /// </summary>
    public AttackColider attackCol;
    public AudioSource audioSource;
    public AudioClip attantiobnSound;
    public bool isHostage = false;
    /// <summary>
    /// Kept between 0 and maxSuspicion; other NPCs also write it through IncreaseNearbySuspicion.
    /// </summary>
    public float suspicion = 0f;
    public bool isKarmaConverted = false;
    public float fearLevel = 0f;
    /// <summary>
    /// When false, flee targets that lie in darkness, or whose straight line from here crosses
    /// darkness, are rejected.
    /// </summary>
    public bool canRunInDark = false;
    
    // NavMesh и аниматор
    private NavMeshAgent agent;
    public Animator animator;
    
    // Приватные переменные для кармы
    private float playerKarma = 0f;
    /// <summary>
    /// Seconds an Enemy chasing a held hostage must spend out of darkness before it reverts to
    /// Normal.
    /// </summary>
    public float returnTime = 2f;
    private float returnTimer = 0f;
    private bool isReturningToNormal = false;
    
    // Для застревания
    private float stuckTimer = 0f;
    /// <summary>
    /// Time.time of the last swing; starting at 0 only blocks swings during the first
    /// attackCooldown seconds of play.
    /// </summary>
    private float lastAttackTime = 0f;
    
    // Для анимации атаки
    private bool isAttacking = false;
    private float attackTimer = 0f;
    
    // Для страха
    private float fearTimer = 0f;
    private Vector3 fearRunDestination;
    private bool isRunningFromPlayer = false;

    // Для избежания бесконечных попыток
    private float pathRetryTimer = 0f;
    private int pathRetryCount = 0;
    public bool playerHasHostage = false;
    
    private bool canPlayAttSound = false;
    /// <summary>
    /// timer accumulates only while the player is out of view; reaching attSoundTimer sets
    /// canPlayAttSound, and IsSeePlayer clears it when the player is inside range and cone.
    /// </summary>
    public float attSoundTimer;

    private float timer=0;

    /// <summary>
    /// Falls back to the Animator on this object when none was assigned; animator-dependent code
    /// checks for null, so a missing animator only skips animation.
    /// </summary>
    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        
        if (isHostage)
        {
            state = State.Normal;
            mustStayInDark = false;
            canBecomeEnemy = false;
        }
        
        // Also starts the 1 s pathRetryTimer lockout.
        SetRandomPoint();
    }

    /// <summary>
    /// Latch so bad karma converts this NPC only once; it is cleared only when karma reaches
    /// karmaFriendlyThreshold while the NPC is out of Normal.
    /// </summary>
    bool wasConvertedByKarma = false;
    void Update()
    {
        if (agent == null || player == null) return;
        
        // Without a KarmaSystem instance karma reads as 0, which is below karmaNeutralPoint and so
        // speeds suspicion from 0.5 to 0.9 per second with defaults.
        playerKarma = KarmaSystem.Instance?.GetKarma() ?? 0f;
        
        // While a swing plays, only its timer runs; when it expires the collider is hidden and the
        // agent resumes.
        if (isAttacking)
        {
            attackTimer -= Time.deltaTime;
            if (attackTimer <= 0f)
            {
                isAttacking = false;
                agent.isStopped = false;
                attackCol.gameObject.SetActive(false);
                if (animator != null)
                {
                    animator.SetBool(isAttackingParam, false);
                }
            }
            return; // Пока атакуем, больше ничего не делаем
        }
        
        // Karma and suspicion run first so that a state change they make is seen by fear, speed
        // and the state handler in the same frame.
        UpdateKarmaStateInfluence();
        UpdateSuspicion();
        UpdateFear();
        ApplyKarma();
        UpdateHeadRotation();
        CheckStuck();
        UpdateAnimation();
        
        // Set by Enemy while it chases a hostage in light; the count restarts whenever it
        // re-enters darkness.
        if (isReturningToNormal)
        {
            returnTimer += Time.deltaTime;
            if (returnTimer >= returnTime)
            {
                BecomeNormal();
                isReturningToNormal = false;
                returnTimer = 0f;
            }
        }
        
        // May go below zero; every check treats any value at or below 0 as ready.
        if (pathRetryTimer > 0f)
        {
            pathRetryTimer -= Time.deltaTime;
        }
        
        switch (state)
        {
            case State.Normal:
                Normal();
                break;
            case State.Enemy:
                Enemy();
                break;
            case State.Hostile:
                Hostile();
                break;
            case State.Scared:
                Scared();
                break;
        }
        if (!IsSeePlayer())
        {
            timer += Time.deltaTime;
            if (timer >= attSoundTimer)
            {
                canPlayAttSound = true;
                timer = 0f;
            }
        }
    }
    
    /// <summary>
    /// Natural enemies and hostages ignore karma. With defaults, karma -20 turns a Normal NPC
    /// Hostile and sets the latch; karma 20 while it is still non-Normal clears the latch and calms
    /// it. Between the two nothing happens.
    /// </summary>
    void UpdateKarmaStateInfluence()
    {

        if(npcType == NPCType.NaturalEnemy)
            {
                return;
            }
        
        if (isHostage)
        {
            return;
        }
        
 
        if (playerKarma <= karmaHostileThreshold && state == State.Normal && canBecomeEnemy)
        {
            if (!wasConvertedByKarma)
            {
                wasConvertedByKarma = true;
                isKarmaConverted = true;
                BecomeHostile();
            }
        }

        else if (playerKarma >= karmaFriendlyThreshold && wasConvertedByKarma && state != State.Normal)
        {
            wasConvertedByKarma = false;
            isKarmaConverted = false;
            BecomeNormal();
        }
    }
    
    /// <summary>
    /// Plays the Damage layer for 0.5 s, then reacts by state: Scared ignores the hit, Enemy and
    /// Hostile gain 10 suspicion, and others within three view distances (18 by default) flee.
    /// Example: 4 damage adds 20 fear to the 50 set by BecomeScared, giving 70.
    /// </summary>
    public void TakeDamage(float damage)
    {
       if(isDead)
       {
        return;
       }
    if (animator != null)
        {
            // stopDamage undoes this stop after 0.5 s, and is only started when an animator
            // exists.
            agent.isStopped = true;
            agent.ResetPath();
            animator.SetLayerWeight(animator.GetLayerIndex("Damage"), 1f);
            StartCoroutine(stopDamage());
        }
        if(state == State.Scared)return;
        
        if (Vector3.Distance(transform.position, player.position) < viewDistance * 3f)
        {
            if  (state != State.Enemy && state != State.Hostile)
            {
            BecomeScared();
            }
            else
            {
                suspicion = Mathf.Min(suspicion+10f,maxSuspicion);
                return;
            }
            fearLevel = Mathf.Min(fearLevel + damage * 5f, maxFear);
            FindSafeRunDestination(player.position);
        }
    }
    /// <summary>
    /// Checks agent.enabled because the agent may have been disabled during the wait.
    /// </summary>
    IEnumerator stopDamage()
    {
        yield return new WaitForSeconds(0.5f);
        animator.SetLayerWeight(animator.GetLayerIndex("Damage"), 0f);
        if (agent.enabled) agent.isStopped = false;
    }
    
    /// <summary>
    /// Each try adds a flat random offset up to three times the length of the unit away vector, so
    /// candidates spread widely around the away direction before projection onto the NavMesh. After
    /// 30 rejected tries, a straight-away point at half distance is tried, checking only its end
    /// for darkness, then a short random move.
    /// </summary>
    void FindSafeRunDestination(Vector3 damageSource)
    {
        Vector3 awayFromDamage = (transform.position - damageSource).normalized;
        // Zero when the damage source is exactly at the NPC; the player direction replaces it,
        // which is also zero when the player is the source.
        if (awayFromDamage == Vector3.zero)
        {
            awayFromDamage = (transform.position - player.position).normalized;
        }
        
        for (int i = 0; i < 30; i++)
        {
            Vector3 randomOffset = Random.insideUnitSphere * 3f;
            randomOffset.y = 0;
            Vector3 runDirection = awayFromDamage + randomOffset;
            runDirection.Normalize();
            
            if (NavMesh.SamplePosition(transform.position + runDirection * fearRunDistance, 
                out NavMeshHit hit, fearRunDistance, NavMesh.AllAreas))
            {
                if (!canRunInDark && DarkZone.IsDark(hit.position))
                    continue;
                    
                if (!canRunInDark && PathGoesThroughDark(transform.position, hit.position))
                    continue;
                
                fearRunDestination = hit.position;
                isRunningFromPlayer = true;
                agent.SetDestination(fearRunDestination);
                return;
            }
        }
        
        if (NavMesh.SamplePosition(transform.position + awayFromDamage * fearRunDistance * 0.5f, 
            out NavMeshHit favorableHit, fearRunDistance, NavMesh.AllAreas))
        {
            if (canRunInDark || !DarkZone.IsDark(favorableHit.position))
            {
                fearRunDestination = favorableHit.position;
                isRunningFromPlayer = true;
                agent.SetDestination(fearRunDestination);
                return;
            }
        }
        
        TryMoveRandomDirection();
    }
    
    /// <summary>
    /// Samples 11 points along the straight segment, both ends included (t = 0, 0.1, ..., 1), not
    /// the NavMesh path itself; darkness shorter than a tenth of the segment can fall between
    /// samples.
    /// </summary>
    bool PathGoesThroughDark(Vector3 start, Vector3 end)
    {
        int samples = 10;
        for (int i = 0; i <= samples; i++)
        {
            float t = (float)i / samples;
            Vector3 point = Vector3.Lerp(start, end, t);
            if (DarkZone.IsDark(point))
                return true;
        }
        return false;
    }
        bool isDead = false;

    /// <summary>
    /// Counts down only while Scared; either fearTimer or fearLevel reaching zero ends the state
    /// through BecomeNormal.
    /// </summary>
    void UpdateFear()
    {
        if (state != State.Scared) return;
        
        fearTimer -= Time.deltaTime;
        fearLevel -= fearDecayRate * Time.deltaTime;
        
        // pathPending is checked first because remainingDistance is not meaningful until the path
        // has been computed.
        if (isRunningFromPlayer && !agent.pathPending && agent.remainingDistance < 1f)
        {
            isRunningFromPlayer = false;

            if (state == State.Scared && fearTimer > 0f)
            {
                FindNewScaredDestination();
            }
        }
        
        if (fearTimer <= 0f || fearLevel <= 0f)
        {
            BecomeNormal();
        }
    }
    
    /// <summary>
    /// Same search as FindSafeRunDestination but aimed at 70% of fearRunDistance with smaller
    /// jitter, both on the base direction and per try; its fallback uses 30%.
    /// </summary>
    void FindNewScaredDestination()
    {
        Vector3 awayFromPlayer = (transform.position - player.position).normalized;
        awayFromPlayer += Random.insideUnitSphere * 0.5f;
        awayFromPlayer.Normalize();
        
        for (int i = 0; i < 20; i++)
        {
            Vector3 randomOffset = Random.insideUnitSphere * 2f;
            randomOffset.y = 0;
            Vector3 runDirection = awayFromPlayer + randomOffset;
            runDirection.Normalize();
            
            if (NavMesh.SamplePosition(transform.position + runDirection * fearRunDistance * 0.7f, 
                out NavMeshHit hit, fearRunDistance, NavMesh.AllAreas))
            {
                if (!canRunInDark && DarkZone.IsDark(hit.position))
                    continue;
                    
                if (!canRunInDark && PathGoesThroughDark(transform.position, hit.position))
                    continue;
                
                fearRunDestination = hit.position;
                isRunningFromPlayer = true;
                agent.SetDestination(fearRunDestination);
                return;
            }
        }
        
        if (NavMesh.SamplePosition(transform.position + awayFromPlayer * fearRunDistance * 0.3f, 
            out NavMeshHit favorableHit, fearRunDistance, NavMesh.AllAreas))
        {
            if (canRunInDark || !DarkZone.IsDark(favorableHit.position))
            {
                fearRunDestination = favorableHit.position;
                isRunningFromPlayer = true;
                agent.SetDestination(fearRunDestination);
                return;
            }
        }
        
        TryMoveRandomDirection();
    }
    
    /// <summary>
    /// Reaches NPCs through colliders within 15 units, so each NPC needs a collider on the same
    /// object as its NPC_AI. Each one that can become an enemy gains fearSuspicionIncrease up to
    /// its own maximum, and a Normal one reaching its own threshold turns Hostile at once.
    /// </summary>
    void IncreaseNearbySuspicion()
    {
        Collider[] nearby = Physics.OverlapSphere(transform.position, 15f);
        foreach (Collider col in nearby)
        {
            NPC_AI otherNPC = col.GetComponent<NPC_AI>();
            if (otherNPC != null && otherNPC != this && otherNPC.canBecomeEnemy)
            {
                otherNPC.suspicion = Mathf.Min(otherNPC.suspicion + fearSuspicionIncrease, otherNPC.maxSuspicion);
                
                if (otherNPC.suspicion >= otherNPC.hostileThreshold && otherNPC.state == State.Normal)
                {
                    otherNPC.BecomeHostile();
                }
            }
        }
    }
    
    /// <summary>
    /// NPCs with canBecomeEnemy off, which includes hostages, never become Scared. Any attack lock
    /// is cleared so fleeing is not delayed, and half of fearSuspicionIncrease (7.5 by default) is
    /// added.
    /// </summary>
    void BecomeScared()
    {
        if(!canBecomeEnemy)
        {
            return;
        }
        state = State.Scared;
        fearTimer = fearDuration;
        fearLevel = maxFear * 0.5f;
        agent.speed = scaredSpeed;
        isReturningToNormal = false;
        
        isAttacking = false;
        agent.isStopped = false;
        if (animator != null)
        {
            animator.SetBool(isAttackingParam, false);
        }
        
        suspicion = Mathf.Min(suspicion + fearSuspicionIncrease * 0.5f, maxSuspicion);
    }

    /// <summary>
    /// Skipped while Scared, so fleeing neither raises nor lowers suspicion.
    /// </summary>
    void UpdateSuspicion()
    {
        if(!canBecomeEnemy)
        {
            return;
        }
        
        if (state == State.Scared) return;
        
        if (IsSeePlayer())
        {
            // Defaults: karma -50 gives 0.5 + 0.8 = 1.3 per second, while karma 150 gives 0.5 -
            // 0.8, clamped to 0.02.
            float karmaEffect = -(playerKarma - karmaNeutralPoint) * karmaSuspicionMultiplier;
            float suspicionRate = baseSuspicionRate + karmaEffect;
            suspicionRate = Mathf.Max(suspicionRate, minSuspicionRate);
            
            suspicion = Mathf.Min(suspicion + suspicionRate * Time.deltaTime, maxSuspicion);
            
            if (suspicion >= hostileThreshold && state == State.Normal && canBecomeEnemy)
            {
                BecomeHostile();
            }
        }
        else
        {
            // Defaults: karma 100 decays at 0.2 + 0.4 = 0.6 per second, while karma -50 gives 0.2
            // - 0.8, clamped to 0.02.
            float karmaEffect = -(playerKarma - karmaNeutralPoint) * karmaDecayMultiplier;
            float decayRate = baseSuspicionDecay - karmaEffect;
            decayRate = Mathf.Max(decayRate, minDecayRate);
            
            suspicion = Mathf.Max(0, suspicion - decayRate * Time.deltaTime);
            
            // The half-threshold gap is hysteresis: with 70, a Hostile NPC only calms below 35,
            // not just under 70.
            if (suspicion < hostileThreshold * 0.5f && state == State.Hostile)
            {
                BecomeNormal();
            }
        }
    }
    
    void ApplyKarma()
    {
        // Only negative karma counts: karma -100 gives 1.5, so an Enemy moves at 4 × 1.5 = 6; any
        // positive karma gives 1.
        float speedMultiplier = 1f + Mathf.Max(0f, -playerKarma) / 200f;
        
        if (state == State.Scared)
        {
            agent.speed = scaredSpeed * speedMultiplier;
        }
        else
        {
            agent.speed = state == State.Enemy ? enemySpeed * speedMultiplier :
                          state == State.Hostile ? hostileSpeed * speedMultiplier :
                          normalSpeed;
        }
    }
    
    /// <summary>
    /// First leaves darkness, unless it is a hostage; then keeps its distance from the player when
    /// suspicious; otherwise roams.
    /// </summary>
    void Normal()
    {
        if (!isHostage && DarkZone.IsDark(transform.position))
        {
            Vector3 exitPoint = FindExitPoint();
            // Vector3.zero from FindExitPoint means no lit point was found nearby.
            if (exitPoint != Vector3.zero)
            {
                agent.SetDestination(exitPoint);
                return;
            }
            else
            {
                TryMoveRandomDirection();
                return;
            }
        }
        
        if (suspicion > 30f && canBecomeEnemy)
        {
            float distanceToPlayer = Vector3.Distance(transform.position, player.position);
            // Suspicion 60 gives 2 + 3 = 5 units, so a more suspicious NPC keeps the player
            // farther away.
            float avoidDistance = 2f + (suspicion / 20f);
            
            if (distanceToPlayer < avoidDistance)
            {
                Vector3 avoidDir = (transform.position - player.position).normalized;
                Vector3 targetPos = transform.position + avoidDir * avoidDistance;
                
                if (NavMesh.SamplePosition(targetPos, out NavMeshHit hit, 3f, NavMesh.AllAreas))
                {
                    agent.SetDestination(hit.position);
                    return;
                }
            }
        }
        
        // Replans only once the target is reached or lost and the 1 s lockout from the last
        // SetRandomPoint has run out.
        if (!agent.hasPath || agent.remainingDistance < 0.5f)
        {
            if(pathRetryTimer <= 0f)
            {
                SetRandomPoint();
            }
        }
    }
    
    /// <summary>
    /// While a hostage is held it chases the hostage, in light or dark. Otherwise it first returns
    /// to darkness if bound to it, then attacks or chases a seen player, and else wanders between
    /// dark points.
    /// </summary>
    void Enemy()
{
    bool isDark = DarkZone.IsDark(transform.position);
    
    if (playerHasHostage && hostage != null)
    {
        agent.isStopped = false;
        agent.SetDestination(hostage.position);

        // Starting the timer only when it is not already running keeps the count from restarting
        // each frame in light.
        if (!isDark && !isReturningToNormal)
        {
            isReturningToNormal = true;
            returnTimer = 0f;
        }
        else if (isDark)
        {
            isReturningToNormal = false;
            returnTimer = 0f;
        }
        return;
    }
    
    if (mustStayInDark && !isDark)
    {
        Vector3 darkPoint = FindNearestDarkPoint();
        if (darkPoint != Vector3.zero)
        {
            agent.SetDestination(darkPoint);
        }
        else
        {
            if(pathRetryTimer <= 0f)
            {
                TryMoveRandomDirection();
            }
        }
        return;
    }
    
    if (IsSeePlayer())
    {
        if (Vector3.Distance(transform.position, player.position) < attackDistance)
        {
            PerformAttack();
        }
        else
        {
            agent.isStopped = false;
            agent.SetDestination(player.position);
        }
    }
    else
    {
        if (!agent.hasPath || agent.remainingDistance < 0.5f)
        {
            if(pathRetryTimer <= 0f)
            {
                SetDarkPoint();
            }
        }
    }
}
    
    /// <summary>
    /// Chases the player regardless of darkness or sight. It also calms below half the threshold
    /// here, which applies even while the player is seen.
    /// </summary>
    void Hostile()
    {
        if (Vector3.Distance(transform.position, player.position) < attackDistance)
        {
            PerformAttack();
        }
        else
        {
            agent.isStopped = false;
            agent.SetDestination(player.position);
        }
        
        if (suspicion < hostileThreshold * 0.5f)
        {
            BecomeNormal();
        }
    }
    
    /// <summary>
    /// Picks a new flee point on arrival, or whenever it is not fleeing while fear time remains.
    /// </summary>
    void Scared()
    {
        if (isRunningFromPlayer && !agent.pathPending && agent.remainingDistance < 1f)
        {
            isRunningFromPlayer = false;

            if (state == State.Scared && fearTimer > 0f)
            {
                FindNewScaredDestination();
            }
        }
        else if (!isRunningFromPlayer && state == State.Scared && fearTimer > 0f)
        {
            FindNewScaredDestination();
        }
        
        // && binds tighter than ||, so this reads as stopped, or else arrived and motionless.
        if (agent.isStopped || agent.hasPath && agent.remainingDistance < 0.1f && agent.velocity.sqrMagnitude < 0.01f)
        {
            if(pathRetryTimer <= 0f)
            {
                FindNewScaredDestination();
            }
        }
    }
    
    /// <summary>
    /// Called every frame in range; the agent is stopped so the swing happens in place.
    /// </summary>
    void PerformAttack()
    {
        agent.isStopped = true;
        agent.ResetPath();
        
        Vector3 direction = (player.position - transform.position);
        direction.y = 0;
        if (direction != Vector3.zero)
        {
            // A factor of dt × 10 turns about a sixth of the remaining angle per frame at 60 fps.
            transform.rotation = Quaternion.Slerp(transform.rotation, 
                Quaternion.LookRotation(direction), Time.deltaTime * 10f);
        }
        
        // Starting the lock makes Update skip everything for attackDuration seconds after this.
        if (Time.time - lastAttackTime >= attackCooldown)
        {
            Attack();
            lastAttackTime = Time.time;
            
            isAttacking = true;
            attackTimer = attackDuration;
            
            if (animator != null)
            {
                animator.SetBool(isAttackingParam, true);
               animator.SetTrigger(isAttackingParam);
            }
        }
        else
        {
            attackCol.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// Damage grows only with negative karma: karma -50 gives 5 × 1.5 = 7.5.
    /// </summary>
    void Attack()
    {
        attackCol.gameObject.SetActive(true);
        
        float baseDamage = 5f;
        float damageMultiplier = 1f + Mathf.Max(0f, -playerKarma) / 100f;
        attackCol.curDamage = baseDamage * damageMultiplier;
    }
    
    /// <summary>
    /// SignedAngle around up gives negative yaw for the player on the left and positive on the
    /// right, limited to ±90 degrees.
    /// </summary>
    void UpdateHeadRotation()
    {
        if (animator == null) return;
        
        if (IsSeePlayer())
        {
            Vector3 toPlayer = (player.position - transform.position);
            toPlayer.y = 0;
            if (toPlayer != Vector3.zero)
            {
                float angle = Vector3.SignedAngle(transform.forward, toPlayer, Vector3.up);
                animator.SetFloat(headYawParam, Mathf.Clamp(angle, -90f, 90f));
            }
        }
        else
        {
            animator.SetFloat(headYawParam, 0f);
        }
    }
    
    /// <summary>
    /// Checks range, then the cone, then a ray for blockers.
    /// </summary>
    private bool IsSeePlayer()
    {
        if (player == null) return false;
        
        Vector3 direction = player.position - transform.position;
        
        if (direction.magnitude > viewDistance) return false;
        if (Vector3.Angle(transform.forward, direction) > viewAngle / 2f) return false;
        if(canPlayAttSound)
        {
            canPlayAttSound = false;
            timer = 0f;
        }

        // The ray starts half a unit above the pivot; if it hits nothing within viewDistance, the
        // player still counts as seen.
        if (Physics.Raycast(transform.position + Vector3.up * 0.5f, direction, out RaycastHit hit, viewDistance))
        {
            return hit.transform == player || hit.transform.IsChildOf(player);
        }
        return true;
    }
    
    void UpdateAnimation()
    {
        if (animator == null) return;
        
        // Uses the agent's actual velocity, so a blocked agent reads as idle.
        float speed = agent.velocity.magnitude;
        bool isMoving = speed > 0.1f && !isAttacking;
        // Strictly above 2, so walking at the default normalSpeed of 2 is not running.
        bool isRunning = speed > 2f && !isAttacking;
        
        animator.SetFloat(speedParam, speed);
        animator.SetBool(isMovingParam, isMoving);
        animator.SetBool(isRunningParam, isRunning);
    }
    
    /// <summary>
    /// Tries 30 random points within roamRadius, keeping the first on the NavMesh that is lit, or
    /// any point for a hostage.
    /// </summary>
    void SetRandomPoint()
    {
        pathRetryTimer = 1f;
        pathRetryCount = 0;
        
        for (int i = 0; i < 30; i++)
        {
            Vector3 random = Random.insideUnitSphere * roamRadius + transform.position;
            
            if (NavMesh.SamplePosition(random, out NavMeshHit hit, roamRadius, NavMesh.AllAreas))
            {
                if (isHostage || !DarkZone.IsDark(hit.position))
                {
                    agent.SetDestination(hit.position);
                    pathRetryCount = 0;
                    return;
                }
            }
        }
        
        TryMoveRandomDirection();
    }
    
    /// <summary>
    /// Mirror of SetRandomPoint that keeps only dark points, used by Enemy to wander inside
    /// darkness.
    /// </summary>
    void SetDarkPoint()
    {
        pathRetryTimer = 1f;
        pathRetryCount = 0;
        
        for (int i = 0; i < 30; i++)
        {
            Vector3 random = Random.insideUnitSphere * roamRadius + transform.position;
            
            if (NavMesh.SamplePosition(random, out NavMeshHit hit, roamRadius, NavMesh.AllAreas))
            {
                if (DarkZone.IsDark(hit.position))
                {
                    agent.SetDestination(hit.position);
                    pathRetryCount = 0;
                    return;
                }
            }
        }
        
        TryMoveRandomDirection();
    }
    
    /// <summary>
    /// Short-range fallback that takes any NavMesh point within about 3 units. Only SetRandomPoint,
    /// SetDarkPoint, BecomeNormal and a teleport reset the count, and the first two reset it just
    /// before calling here.
    /// </summary>
    void TryMoveRandomDirection()
    {
        pathRetryCount++;
        pathRetryTimer = 0.5f;
        
        for (int i = 0; i < 20; i++)
        {
            Vector3 randomDir = Random.insideUnitSphere;
            randomDir.y = 0;
            randomDir.Normalize();
            
            Vector3 testPoint = transform.position + randomDir * 3f;
            
            if (NavMesh.SamplePosition(testPoint, out NavMeshHit hit, 5f, NavMesh.AllAreas))
            {
                agent.SetDestination(hit.position);
                return;
            }
        }
        
        // Stopping here leaves the agent halted until another call clears isStopped.
        agent.isStopped = true;
        
        if (pathRetryCount > 5)
        {
            TeleportToValidPosition();
            pathRetryCount = 0;
        }
    }
    
    /// <summary>
    /// Warp moves the agent without a path; if all 50 samples fail, the NPC stays where it is.
    /// </summary>
    void TeleportToValidPosition()
    {
        for (int i = 0; i < 50; i++)
        {
            Vector3 random = Random.insideUnitSphere * roamRadius * 2f;
            Vector3 testPoint = transform.position + random;
            
            if (NavMesh.SamplePosition(testPoint, out NavMeshHit hit, roamRadius * 2f, NavMesh.AllAreas))
            {
                agent.Warp(hit.position);
                agent.ResetPath();
                return;
            }
        }
    }
    
    /// <summary>
    /// Same sampling as SetRandomPoint without the darkness filter or the retry lockout.
    /// </summary>
    void FallbackPoint()
    {
        for (int i = 0; i < 30; i++)
        {
            Vector3 random = Random.insideUnitSphere * roamRadius + transform.position;
            
            if (NavMesh.SamplePosition(random, out NavMeshHit hit, roamRadius, NavMesh.AllAreas))
            {
                agent.SetDestination(hit.position);
                return;
            }
        }
        
        TryMoveRandomDirection();
    }
    
    /// <summary>
    /// Tests only four points 2 units away along the NPC's own axes, returning the first lit one.
    /// </summary>
    private Vector3 FindExitPoint()
    {
        Vector3[] directions = new Vector3[]
        {
            transform.forward,
            -transform.forward,
            transform.right,
            -transform.right
        };
        
        foreach (Vector3 dir in directions)
        {
            Vector3 testPoint = transform.position + dir * 2f;
            
            if (NavMesh.SamplePosition(testPoint, out NavMeshHit hit, 2f, NavMesh.AllAreas))
            {
                if (!DarkZone.IsDark(hit.position))
                {
                    return hit.position;
                }
            }
        }
        
        return Vector3.zero;
    }
    
    /// <summary>
    /// The nearest of 30 random dark samples within roamRadius, not the true nearest dark point;
    /// Vector3.zero means none was found.
    /// </summary>
    private Vector3 FindNearestDarkPoint()
    {
        float nearestDistance = float.MaxValue;
        Vector3 bestPoint = Vector3.zero;
        
        for (int i = 0; i < 30; i++)
        {
            Vector3 random = Random.insideUnitSphere * roamRadius + transform.position;
            
            if (NavMesh.SamplePosition(random, out NavMeshHit hit, roamRadius, NavMesh.AllAreas))
            {
                if (DarkZone.IsDark(hit.position))
                {
                    float dist = Vector3.Distance(transform.position, hit.position);
                    if (dist < nearestDistance)
                    {
                        nearestDistance = dist;
                        bestPoint = hit.position;
                    }
                }
            }
        }
        
        return bestPoint;
    }
    
    /// <summary>
    /// Skipped while stopped or attacking, so a deliberate halt is never treated as stuck.
    /// </summary>
    void CheckStuck()
    {
        if (agent == null || agent.isStopped || isAttacking) return;
        
        // Three seconds with a path but under 0.1 speed triggers a state-specific replan; Hostile
        // falls to a random short move.
        if (agent.velocity.sqrMagnitude < 0.01f && agent.hasPath)
        {
            stuckTimer += Time.deltaTime;
            if (stuckTimer > 3f)
            {
                stuckTimer = 0f;
                pathRetryTimer = 0f;
                
                if (state == State.Normal)
                {
                    SetRandomPoint();
                }
                else if (state == State.Enemy)
                {
                    SetDarkPoint();
                }
                else if (state == State.Scared)
                {
                    FindNewScaredDestination();
                }
                else
                {
                    TryMoveRandomDirection();
                }
            }
        }
        else
        {
            stuckTimer = 0f;
        }
    }
    
    /// <summary>
    /// The flag is set even when this NPC does not turn, so a later BecomeEnemy will still make it
    /// chase the hostage.
    /// </summary>
    public void TakeHostage()
    {
        playerHasHostage = true;
        
        if (!isHostage && canBecomeEnemy && ShouldBecomeEnemy())
        {
            BecomeEnemy();
        }
    }
    
    /// <summary>
    /// Any one of these is enough: standing in darkness, suspicion over 50, already Hostile or
    /// Enemy, or an Enemy or Guard tag.
    /// </summary>
    private bool ShouldBecomeEnemy()
    {
        if (DarkZone.IsDark(transform.position))
        {
            return true;
        }
        
        if (suspicion > 50f)
        {
            return true;
        }
        
        if (state == State.Hostile || state == State.Enemy)
        {
            return true;
        }
        
        if (CompareTag("Enemy") || CompareTag("Guard"))
        {
            return true;
        }
        
        return false;
    }
    
    /// <summary>
    /// Enemy and Hostile both calm down, even if Hostile came from suspicion rather than the
    /// hostage.
    /// </summary>
    public void HostageReleased()
    {
        playerHasHostage = false;
        
        if (state == State.Enemy || state == State.Hostile)
        {
            BecomeNormal();
        }
    }
    
    /// <summary>
    /// Does not clear an attack lock; when it is already in darkness, its current destination stays
    /// until Enemy replans.
    /// </summary>
    public void BecomeEnemy()
    {
        if (state == State.Enemy || !canBecomeEnemy) return;
        
        state = State.Enemy;
        mustStayInDark = true;
        eyes.SetActive(true);
        if (!DarkZone.IsDark(transform.position))
        {
            Vector3 darkPoint = FindNearestDarkPoint();
            if (darkPoint != Vector3.zero)
            {
                agent.SetDestination(darkPoint);
            }
            else
            {
                TryMoveRandomDirection();
            }
        }
    }
    
    /// <summary>
    /// Only flips flags and shows the eyes; Hostile then starts chasing in the same or next frame.
    /// </summary>
    public void BecomeHostile()
    {
        if (state == State.Hostile || !canBecomeEnemy) return;
        state = State.Hostile;
        mustStayInDark = false;
        eyes.SetActive(true);
    }
    
    /// <summary>
    /// Resets flee, attack and retry state and picks a new roaming point.
    /// </summary>
    public void BecomeNormal()
    {
        if (state == State.Normal) return;
        
        state = State.Normal;
        mustStayInDark = !isHostage;
        // 30 is the level Normal must exceed to avoid the player, so a calmed NPC stops avoiding
        // straight away.
        suspicion = Mathf.Min(suspicion, 30f);
        isAttacking = false;
        agent.isStopped = false;
        eyes.SetActive(false);
        isRunningFromPlayer = false;
        fearLevel = 0f;
        pathRetryCount = 0;
        SetRandomPoint();
    }
    
    /// <summary>
    /// Matches the hostage setup in Start, and also sets isHostage and picks a roaming point, so it
    /// can be called after Start.
    /// </summary>
    public void InitializeAsHostage()
    {
        isHostage = true;
        mustStayInDark = false;
        state = State.Normal;
        canBecomeEnemy = false;
        SetRandomPoint();
    }
    
    /// <summary>
    /// Yellow is sight range, red attack range, blue roam radius; while Scared the flee range and
    /// target are added, with the target red when dark.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, viewDistance);
        
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackDistance);
        
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, roamRadius);
        
        if (state == State.Scared)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawWireSphere(transform.position, fearRunDistance);
            
            if (isRunningFromPlayer)
            {
                Gizmos.DrawLine(transform.position, fearRunDestination);
                Gizmos.color = DarkZone.IsDark(fearRunDestination) ? Color.red : Color.green;
                Gizmos.DrawSphere(fearRunDestination, 0.5f);
            }
        }
    }
}
