using UnityEngine;
using GameJam.Manager;

namespace GameJam.PlayerController
{
    /// <summary>
    /// Walks the player's Rigidbody and turns its camera from InputManager's values, attacks along the
    /// camera's forward, and takes damage into healthSystem, updating the HUD. Max health is 100.
    /// </summary>
    public class PlyerController : MonoBehaviour
    {
        [SerializeField] private float walkSpeed = 4f;
        [SerializeField] private float runSpeed = 7f;
        [SerializeField] private float lookSpeed = 2f;
        [SerializeField] private float lookXLimit = 80f;
        [SerializeField] private float attackDamage = 10f;
        [SerializeField] private float attackRange = 2.5f;

        [SerializeField] private Transform cameraTransform;
        [SerializeField] private DamageOverlay damageOverlay;
        [SerializeField] private HeartFill heartFill;
        [SerializeField] private HeartMonitor heartMonitor;
        [SerializeField] private GameObject diePanel;

        private Rigidbody rb;
        private Animator animator;
        private InputManager inputManager;
        private float rotationX;
        private bool isPaused;
        private bool isDead;

        private void Awake()
        {
            rb = GetComponent<Rigidbody>();
            animator = GetComponent<Animator>();
            inputManager = GetComponent<InputManager>();
        }

        private void Start()
        {
            // The heart and the monitor read the starting health themselves; the overlay is told it.
            damageOverlay.UpdateHealth(healthSystem.Instance.health, 100f);
        }

        private void OnEnable()
        {
            inputManager.OnAttackPressed += OnAttackPressed;
            inputManager.OnAttackReleased += OnAttackReleased;
        }

        private void OnDisable()
        {
            inputManager.OnAttackPressed -= OnAttackPressed;
            inputManager.OnAttackReleased -= OnAttackReleased;
        }

        private void Update()
        {
            if (isPaused || isDead) return;

            // Move is x right, y forward, in the body's facing.
            float speed = inputManager.Run ? runSpeed : walkSpeed;
            Vector3 move = (transform.right * inputManager.Move.x + transform.forward * inputManager.Move.y) * speed;
            rb.velocity = new Vector3(move.x, rb.velocity.y, move.z);

            transform.Rotate(0, inputManager.Look.x * lookSpeed, 0);
            rotationX = Mathf.Clamp(rotationX - inputManager.Look.y * lookSpeed, -lookXLimit, lookXLimit);
            cameraTransform.localRotation = Quaternion.Euler(rotationX, 0, 0);
        }

        private void OnAttackPressed()
        {
            if (isPaused || isDead) return;

            animator.SetLayerWeight(1, 1f);
            animator.SetTrigger("Attack");

            if (Physics.Raycast(cameraTransform.position, cameraTransform.forward, out RaycastHit hit, attackRange))
            {
                EnemyHealth enemy = hit.collider.GetComponent<EnemyHealth>();
                if (enemy != null)
                {
                    enemy.TakeDamage(attackDamage);
                }
            }
        }

        private void OnAttackReleased()
        {
            animator.SetLayerWeight(1, 0f);
        }

        public void TakeDamage(float damage)
        {
            if (isDead) return;

            healthSystem.Instance.health = Mathf.Max(healthSystem.Instance.health - damage, 0f);
            float health = healthSystem.Instance.health;

            damageOverlay.OnTakeDamage(health, 100f);
            heartFill.SetHealth(health, 100f);
            heartMonitor.SetHealth(health);

            if (health <= 0f)
            {
                Die();
            }
        }

        private void Die()
        {
            // SaveSceneManager's buttons on the die panel restore the cursor and time scale.
            isDead = true;
            rb.velocity = Vector3.zero;
            diePanel.SetActive(true);
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            Time.timeScale = 0f;
            Debug.Log("Player died");
        }

        public void SetPaused(bool paused)
        {
            isPaused = paused;
            if (paused)
            {
                rb.velocity = Vector3.zero;
            }
        }

        public void TeleportTo(Vector3 position)
        {
            transform.position = position;
            rb.velocity = Vector3.zero;
        }
    }
}
