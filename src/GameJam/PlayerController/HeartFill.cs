using UnityEngine;
using UnityEngine.UI;

namespace GameJam.PlayerController
{
    /// <summary>
    /// Fills a vertical heart image and plays a heartbeat. The beat rate and volume follow the
    /// displayed fill, not the latest health.
    /// </summary>
    public class HeartFill : MonoBehaviour
    {
        [SerializeField] private Image heartImage;
        [SerializeField] private AudioSource heartbeatAudioSource;
        [SerializeField] private AudioClip heartbeatClip;
        
        [SerializeField] private float minBeatInterval = 0.3f; // When health is low (fast heartbeat)
        [SerializeField] private float maxBeatInterval = 1.5f; // When health is full (slow heartbeat)
        [SerializeField] private float minVolume = 0.1f; // Volume when health is full
        [SerializeField] private float maxVolume = 0.8f; // Volume when health is low
        
        private float currentFill;
        private float targetFill = 1f;
        private float beatTimer = 0f;
        private float currentBeatInterval = 1.5f;
        private float currentVolume = 0.5f;
        
        private healthSystem healthSystem;
        private void Start()
        {
            healthSystem = healthSystem.Instance;
            // Max health is taken as 100 here. This only sets targetFill, so it can run before the
            // image is configured.
            SetHealth(healthSystem.health, 100);
            if (heartImage == null)
            {
                heartImage = GetComponent<Image>();
            }
            
            // Set up filled image properties
            heartImage.type = Image.Type.Filled;
            heartImage.fillMethod = Image.FillMethod.Vertical;
            heartImage.fillOrigin = (int)Image.Origin180.Bottom; // Fill from bottom to top
            // Starting empty makes the heart fill up to the current health over the first frames.
            // Meanwhile the heartbeat runs at its fast, loud end, since it follows currentFill.
            heartImage.fillAmount = 0f;
            
            // Set up heartbeat audio
            if (heartbeatAudioSource == null)
            {
                heartbeatAudioSource = GetComponent<AudioSource>();
            }
            
            // Configure heartbeat audio source
            if (heartbeatAudioSource != null)
            {
                heartbeatAudioSource.clip = heartbeatClip;
                // Beats are played with PlayOneShot, which overlaps when the clip is longer than
                // the beat interval.
                heartbeatAudioSource.loop = false; // We'll control timing manually
                heartbeatAudioSource.playOnAwake = false;
                heartbeatAudioSource.volume = minVolume;
            }
            
            // Initialize with random timer to avoid synchronized beating
            beatTimer = Random.Range(0f, 0.5f);
            
            currentVolume = minVolume; // Start with minimum volume
        }
        
        private void Update()
        {
            // Smooth interpolation to target fill
            if (Mathf.Abs(currentFill - targetFill) > 0.01f)
            {
                // The easing stops within 0.01 of the target, so fillAmount can stay up to that
                // far off.
                currentFill = Mathf.Lerp(currentFill, targetFill, Time.deltaTime * 8f);
                heartImage.fillAmount = currentFill;
            }
            
            // Update heartbeat audio
            UpdateHeartbeat();
        }
        
        private void UpdateHeartbeat()
        {
            // Safety check - don't update if audio source is null
            if (heartbeatAudioSource == null || heartbeatClip == null) return;
            
            // Calculate beat interval based on current health
            // When health is full (fill = 1), use maximum interval (slow heartbeat)
            // When health is empty (fill = 0), use minimum interval (fast heartbeat)
            float healthRatio = currentFill; // 0 to 1
            // With the defaults, a half fill gives a 0.9 s interval and a target volume of 0.45.
            currentBeatInterval = Mathf.Lerp(minBeatInterval, maxBeatInterval, healthRatio);
            
            // Calculate volume based on current health
            // When health is full (fill = 1), use minimum volume
            // When health is empty (fill = 0), use maximum volume
            float targetVolume = Mathf.Lerp(maxVolume, minVolume, healthRatio);
            currentVolume = Mathf.Lerp(currentVolume, targetVolume, Time.deltaTime * 4f);
            heartbeatAudioSource.volume = currentVolume;
            
            // Update beat timer
            beatTimer += Time.deltaTime;
            
            // Check if it's time for a heartbeat
            if (beatTimer >= currentBeatInterval)
            {
                // Resetting to zero drops any overshoot past the interval, so at low frame rates
                // beats come slightly slower than currentBeatInterval.
                beatTimer = 0f;
                PlayHeartbeat();
            }
        }
        
        private void PlayHeartbeat()
        {
            // Additional safety check before playing
            if (heartbeatAudioSource == null || heartbeatClip == null) return;
            
            heartbeatAudioSource.PlayOneShot(heartbeatClip);
        }
        
        /// <summary>
        /// maxHealth must be nonzero. The ratio is clamped to 0–1, and Update eases the fill toward
        /// it.
        /// </summary>
        public void SetHealth(float currentHealth, float maxHealth)
        {
            
            // Normalize health to 0-1 range and set as target
            targetFill = Mathf.Clamp01(currentHealth / maxHealth);

        }
    }
}
