using UnityEngine;
using UnityEngine.AI;

public class SimpleNPC : MonoBehaviour
{
    // Основные параметры
    [SerializeField] float minWaitTime = 2f;
    [SerializeField] float maxWaitTime = 5f;
    [SerializeField] float stopDistance = 0.5f;
    [SerializeField] Transform zoneCenter; // Центр зоны
    [SerializeField] float zoneRadius = 10f; // Радиус зоны
    [SerializeField] float activationRadius = 5f; // Радиус активации
    [SerializeField] bool useTriggerZone = true; // Использовать триггер для активации
    
    // Зрение и атака
    [SerializeField] float viewRadius = 10f;
    [SerializeField] float viewAngle = 60f;
    [SerializeField] float attackRange = 2f;
    [SerializeField] float attackCooldown = 1f;
    
    // Подвижность головы
    [SerializeField] Transform headTransform; // Трансформ головы для поворота
    
    // Скорость и враждебность
    [SerializeField, Range(0, 100)] float hostility = 0f; // 0-100%
    [SerializeField] float minSpeed = 3f;
    [SerializeField] float maxSpeed = 10f;
    
    // Урон
    [SerializeField] float minDamage = 10f;
    [SerializeField] float maxDamage = 30f;
    
    // Поведение
    [SerializeField] float avoidanceRadius = 2f; // Радиус для обхода игрока
    [SerializeField] LayerMask avoidanceMask; // Слои для обхода
    [SerializeField] bool isActive = false; // Активен ли NPC
    
    // Игрок
    [SerializeField] Transform player;
    
    private NavMeshAgent agent;
    private bool isPlayerVisible = false;
    private bool isPlayerInZone = false;
    private Quaternion defaultHeadRotation;
    private Quaternion targetHeadRotation;
    private bool isWaiting = false;
    private float waitTimer;
    private Vector3 currentTarget;
    private float lastAttackTime;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        agent.stoppingDistance = stopDistance;
        
        if (headTransform == null)
            headTransform = transform;
            
        defaultHeadRotation = headTransform.localRotation;
        targetHeadRotation = defaultHeadRotation;
        
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
                player = playerObj.transform;
        }
        
        if (avoidanceMask == 0)
            avoidanceMask = ~0; // Все слои
        
        if (zoneCenter == null)
            zoneCenter = transform; // Используем текущую позицию как центр по умолчанию
        
        SetNewDestination();
    }

    void Update()
    {
        // Если не активен, проверяем активацию
        if (!isActive && useTriggerZone)
        {
            CheckActivation();
            return;
        }
        
        // Проверяем, находится ли игрок в зоне
        CheckPlayerInZone();
        
        // Если игрок вне зоны, патрулируем зону
        if (!isPlayerInZone)
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
            
            // Если не в зоне, возвращаемся
            if (Vector3.Distance(transform.position, zoneCenter.position) > zoneRadius * 0.9f)
            {
                ReturnToZone();
                return;
            }
            
            Patrol();
            return;
        }
        
        CheckPlayerVisibility();
        RotateHead();
        
        // Обновляем скорость на основе враждебности
        agent.speed = Mathf.Lerp(minSpeed, maxSpeed, hostility / 100f);
        
        if (isPlayerVisible && hostility > 0f && isPlayerInZone)
        {
            AttackPlayer();
        }
        else
        {
            Patrol();
        }
        
        // Проверяем, что NPC остается внутри зоны
        if (isActive && !IsInsideZone(transform.position))
        {
            ReturnToZone();
        }
    }
    
    bool IsInsideZone(Vector3 position)
    {
        if (zoneCenter == null)
            return true; // Без зоны - везде можно
        return Vector3.Distance(position, zoneCenter.position) <= zoneRadius;
    }
    
    void CheckPlayerInZone()
    {
        if (player == null || zoneCenter == null)
        {
            isPlayerInZone = false;
            return;
        }
        
        isPlayerInZone = IsInsideZone(player.position);
    }
    
    void ReturnToZone()
    {
        // Идем к центру зоны
        Vector3 directionToCenter = (zoneCenter.position - transform.position).normalized;
        Vector3 returnTarget = zoneCenter.position - directionToCenter * (zoneRadius * 0.8f);
        
        NavMeshHit hit;
        if (NavMesh.SamplePosition(returnTarget, out hit, zoneRadius, NavMesh.AllAreas))
        {
            agent.SetDestination(hit.position);
        }
    }

    void CheckActivation()
    {
        if (player == null) return;
        
        float distanceToPlayer = Vector3.Distance(transform.position, player.position);
        
        // Активируем NPC если игрок вошел в зону
        if (distanceToPlayer <= activationRadius)
        {
            isActive = true;
            SetNewDestination();
        }
    }
    
    // Триггер для активации
    void OnTriggerEnter(Collider other)
    {
        if (useTriggerZone && other.CompareTag("Player"))
        {
            isActive = true;
            SetNewDestination();
        }
    }
    
    void AttackPlayer()
    {
        if (player == null || !isPlayerInZone) return;
        
        float distanceToPlayer = Vector3.Distance(transform.position, player.position);
        
        // Всегда смотрим на игрока если он в зоне
        Vector3 directionToPlayer = (player.position - transform.position).normalized;
        directionToPlayer.y = 0;
        if (directionToPlayer != Vector3.zero)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.LookRotation(directionToPlayer), Time.deltaTime * 5f);
        }
        
        // Атакуем если в пределах атаки
        if (distanceToPlayer <= attackRange && Time.time >= lastAttackTime + attackCooldown)
        {
            // Рассчитываем урон на основе враждебности (10-30)
            float damage = Mathf.Lerp(minDamage, maxDamage, hostility / 100f);
            FPCotnroler playerController = player.GetComponent<FPCotnroler>();
            playerController?.Damage(damage);
            lastAttackTime = Time.time;
            Debug.Log($"Damage {damage}");
        }
        // Иначе преследуем только если игрок в зоне
        else if (distanceToPlayer > attackRange)
        {
            // Идем к игроку только если он в зоне
            Vector3 targetPosition = player.position;
            
            // Проверяем, что цель внутри зоны
            if (IsInsideZone(targetPosition))
            {
                agent.SetDestination(targetPosition);
            }
        }
    }

    void Patrol()
    {
        if (!isActive)
        {
            // Не активен - стоим на месте
            return;
        }
        
        // Проверяем, не слишком ли близко к игроку (обход при низкой враждебности)
        if (hostility < 50f && player != null)
        {
            float distanceToPlayer = Vector3.Distance(transform.position, player.position);
            if (distanceToPlayer < avoidanceRadius)
            {
                // Двигаемся в противоположную сторону от игрока
                Vector3 directionFromPlayer = transform.position - player.position;
                directionFromPlayer.Normalize();
                Vector3 avoidanceTarget = FindClearPosition(directionFromPlayer);
                
                if (avoidanceTarget != Vector3.zero && IsInsideZone(avoidanceTarget))
                {
                    agent.SetDestination(avoidanceTarget);
                    return;
                }
            }
        }
    
        if (!isWaiting)
        {
            // Проверка достижения цели
            if (!agent.pathPending && agent.remainingDistance <= stopDistance)
            {
                StartCoroutine(WaitAndSetNewDestination());
            }
        }
        else
        {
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
        // Ищем свободную позицию в указанном направлении
        float[] offsets = new float[] { 0f, 30f, -30f, 60f, -60f };
        
        foreach (float offset in offsets)
        {
            Vector3 testDirection = Quaternion.Euler(0, offset, 0) * direction;
            
            for (float dist = 1f; dist <= avoidanceRadius; dist += 0.5f)
            {
                Vector3 testPosition = transform.position + testDirection * dist;
                
                // Проверяем, что позиция внутри зоны
                if (!IsInsideZone(testPosition)) continue;
                
                // Проверяем, что путь свободен
                if (!Physics.CheckSphere(testPosition, 0.5f, avoidanceMask))
                {
                    // Находим валидную позицию на NavMesh
                    NavMeshHit hit;
                    if (NavMesh.SamplePosition(testPosition, out hit, 1f, NavMesh.AllAreas))
                    {
                        return hit.position;
                    }
                }
            }
        }
        
        return Vector3.zero; // Не нашли свободную позицию
    }

    void CheckPlayerVisibility()
    {
        if (player == null || headTransform == null || !isActive || !isPlayerInZone)
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
            return;
        }

        var directionToPlayer = player.position - headTransform.position;

        // Проверяем, находится ли игрок в пределах радиуса и угла видимости
        if (directionToPlayer.magnitude > viewRadius || Vector3.Angle(transform.forward, directionToPlayer.normalized) > viewAngle / 2f)
        {
            isPlayerVisible = false;
            targetHeadRotation = defaultHeadRotation;
            return;
        }

        // Проверяем линию взгляда
        if (Physics.Raycast(headTransform.position + Vector3.up * 0.3f, directionToPlayer.normalized, out var hit, viewRadius))
        {
            if (hit.transform.CompareTag("Player"))
            {
                isPlayerVisible = true;
                targetHeadRotation = Quaternion.LookRotation(
                    headTransform.parent?.InverseTransformDirection(directionToPlayer.normalized) ?? directionToPlayer.normalized,
                    Vector3.up);
                targetHeadRotation = Quaternion.RotateTowards(defaultHeadRotation, targetHeadRotation, 80f);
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
        
        // Пробуем найти точку в зоне
        for (int i = 0; i < 15; i++) // Несколько попыток
        {
            // Случайная точка в круге радиуса zoneRadius
            Vector2 randomCircle = Random.insideUnitCircle * zoneRadius * 0.9f; // 0.9f чтобы точка была внутри зоны
            Vector3 potentialTarget = zoneCenter.position + new Vector3(randomCircle.x, 0, randomCircle.y);
            
            // Проверяем, что точка внутри зоны
            if (!IsInsideZone(potentialTarget))
                continue;
            
            // Ищем точку на NavMesh
            NavMeshHit hit;
            if (NavMesh.SamplePosition(potentialTarget, out hit, zoneRadius, NavMesh.AllAreas))
            {
                // Проверяем, что путь до точки валиден
                NavMeshPath testPath = new NavMeshPath();
                if (agent.CalculatePath(hit.position, testPath) && testPath.status == NavMeshPathStatus.PathComplete)
                {
                    // Проверяем, что точка не слишком близко к текущей позиции
                    if (Vector3.Distance(transform.position, hit.position) > 2f)
                    {
                        currentTarget = hit.position;
                        agent.SetDestination(currentTarget);
                        return;
                    }
                }
            }
        }
        
        // Если не нашли доступную точку, возвращаемся к центру
        ReturnToZone();
    }

    System.Collections.IEnumerator WaitAndSetNewDestination()
    {
        isWaiting = true;
        waitTimer = Random.Range(minWaitTime, maxWaitTime);
        yield return new WaitForSeconds(waitTimer);
        if (!isWaiting) yield break;
        isWaiting = false;
        SetNewDestination();
    }
    
    // Метод для активации из других скриптов
    public void Activate()
    {
        isActive = true;
        SetNewDestination();
    }
    
    // Метод для управления враждебностью
    public void SetHostility(float value)
    {
        hostility = Mathf.Clamp(value, 0f, 100f);
    }
    
    // Метод для установки зоны (радиус зоны будет использоваться для патруля)
    public void SetZone(Transform zone, float radius)
    {
        zoneCenter = zone;
        zoneRadius = radius;
    }
    
    // Визуализация в редакторе
    void OnDrawGizmosSelected()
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
        if (hostility > 0f)
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(transform.position, attackRange);
        }
    }
}
