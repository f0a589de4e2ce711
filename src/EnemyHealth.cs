/*
 * Tracks an enemy's health and turns damage into hit feedback, death and karma changes. TakeDamage
 * lowers health, fires the hit trigger, spawns the hit effect, forwards the damage to an NPC_AI on
 * the same object, and calls Die at zero or below. Die runs once: it shuts down navigation and AI,
 * reports the kill to the KarmaSystem singleton by NPC state, plays the death trigger and effect,
 * and schedules destruction.
 */
using UnityEngine;

public class EnemyHealth : MonoBehaviour
{
    [SerializeField] private KarmaSystem karmaSystem;

    [SerializeField] private float health = 30f;
    [SerializeField] private float maxHealth = 30f;
    [SerializeField] private GameObject deathEffect;
    [SerializeField] private GameObject hitEffect;

    [SerializeField] private string hitAnimParam = "Hit";
    [SerializeField] private string deathAnimParam = "Die";

    [SerializeField] private float hitAnimDuration = 0.3f;

    private Animator animator;
    private bool isDead = false;
    private float hitAnimTimer = 0f;
    private bool isHitAnimPlaying = false;
    private NPC_AI npcAI;
    private UnityEngine.AI.NavMeshAgent agent;

    private void Start()
    {
        // The serialized reference is replaced by the singleton here, so the inspector value only
        // matters until Start runs.
        karmaSystem = KarmaSystem.Instance;

        animator = GetComponent<Animator>();
        npcAI = GetComponent<NPC_AI>();
        agent = GetComponent<UnityEngine.AI.NavMeshAgent>();
        // maxHealth is overwritten with the starting health, so the health field set in the
        // inspector is the real maximum.
        maxHealth = health;
    }

    private void Update()
    {
        if (isHitAnimPlaying)
        {
            hitAnimTimer += Time.deltaTime;
            // Once hitAnimDuration (0.3 s by default) has passed, the hit parameter is cleared as
            // a bool.
            if (hitAnimTimer >= hitAnimDuration)
            {
                isHitAnimPlaying = false;
                if (animator != null)
                    animator.SetBool(hitAnimParam, false);
            }
        }
    }

    public void TakeDamage(float damage)
    {
        if (isDead) return;

        health -= damage;
        Debug.Log($"Enemy took {damage} damage! Remaining: {health}");

        // Проигрываем анимацию получения урона
        PlayHitAnimation();

        // Эффект получения урона
        if (hitEffect != null)
        {
            Instantiate(hitEffect, transform.position, Quaternion.identity);
        }

        if (npcAI != null)
        {
            npcAI.TakeDamage(damage);
        }

        // Health can go below zero. For example, 30 health taking 40 damage leaves -10, which
        // still triggers Die.
        if (health <= 0)
        {
            Die();
        }
    }

    private void PlayHitAnimation()
    {
        if (animator == null) return;

        // Сбрасываем триггер перед использованием (на случай, если он уже активен)
        animator.ResetTrigger(hitAnimParam);

        // Активируем триггер
        animator.SetTrigger(hitAnimParam);
    }

    void Die()
    {
        // This guard makes the karma report, effects and Destroy happen only once, even if Die is
        // reached again.
        if (isDead) return;
        isDead = true;

        if (agent != null)
        {
            // The agent is stopped and its path cleared while it is still enabled, because these
            // calls act on an active agent.
            agent.isStopped = true;
            agent.ResetPath();
            agent.enabled = false;
        }

        if (npcAI != null)
        {
            npcAI.enabled = false;
        }

        // An enemy-state NPC counts as an enemy kill. Any other state, or an object with no NPC_AI
        // at all, counts as an NPC kill.
        if (npcAI != null && npcAI.state == NPC_AI.State.Enemy)
        {
            karmaSystem.OnPlayerKillEnemy();
        }
        else
        {
            karmaSystem.OnPlayerKillNPC();
        }

        // Анимация смерти — ТОЛЬКО ТРИГГЕР
        if (animator != null)
        {
            animator.ResetTrigger(deathAnimParam);
            animator.SetTrigger(deathAnimParam);
        }

        // Эффект смерти
        if (deathEffect != null)
        {
            Instantiate(deathEffect, transform.position, Quaternion.identity);
        }

        // Ставим уничтожение СРАЗУ — по её длительности
        float deathAnimLength = 2f;
        if (animator != null)
        {
            AnimatorStateInfo stateInfo = animator.GetCurrentAnimatorStateInfo(0);
            // The destroy delay uses the current layer-0 state length only when that state is
            // named or tagged Death; otherwise it stays at 2 seconds.
            if (stateInfo.IsName("Death") || stateInfo.IsTag("Death"))
            {
                deathAnimLength = stateInfo.length;
            }
        }

        Destroy(gameObject, deathAnimLength);
    }

    public void DestroyNow()
    {
        Destroy(gameObject);
    }

    public float GetHealth() => health;
    public float GetMaxHealth() => maxHealth;
    /// <summary>
    /// The ratio is not clamped. For example, 12 of 30 gives 0.4, and negative health gives a
    /// negative value.
    /// </summary>
    public float GetHealthPercent() => health / maxHealth;


}
