using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace GameJam.PlayerController
{
    /// <summary>
    /// Owns the overlay alpha. A coroutine drives it during a damage flash or fade, and Update
    /// drives it the rest of the time.
    /// </summary>
    public class DamageOverlay : MonoBehaviour
    {
        [SerializeField] private CanvasGroup overlayCanvasGroup;
        [SerializeField] private Image overlayImage;
        
        [SerializeField] private float fadeInSpeed = 5f;
        [SerializeField] private float fadeOutSpeed = 2f;
        [SerializeField] private float maxAlpha = 0.8f;
        [SerializeField] private float minAlpha;
        [SerializeField] private float lowHealthThreshold = 0.3f; // 30% health considered low
        
        private Coroutine currentFadeCoroutine;
        private float currentHealthPercent = 1f;
        private float targetAlpha = 0f;
        private bool isLowHealth = false;
        private float lastDamageTime = 0f;
        
        private void Start()
        {
            // Auto-find components if not assigned
            if (overlayCanvasGroup == null)
            {
                overlayCanvasGroup = GetComponent<CanvasGroup>();
            }
            
            if (overlayImage == null)
            {
                overlayImage = GetComponent<Image>();
            }
            
            // Initialize as invisible
            if (overlayCanvasGroup != null)
            {
                overlayCanvasGroup.alpha = 0f;
                overlayCanvasGroup.blocksRaycasts = false;
            }
        }
        
        private void Update()
        {
            if (overlayCanvasGroup == null) return;
            
            // Skip Update processing if we're in the middle of a damage flash
            if (currentFadeCoroutine != null) return;
            
            // Handle low health pulsing effect only when not damaged
            if (isLowHealth)
            {
                // Full health gives minAlpha and zero health gives maxAlpha. With the defaults of
                // 0.8 and 0, 30% health gives 0.56.
                float pulsingAlpha = Mathf.Lerp(maxAlpha, minAlpha, currentHealthPercent);
                
                // Add pulsing effect for very low health (below 15%)
                if (currentHealthPercent < 0.15f)
                {
                    float pulse = Mathf.Sin(Time.time * 2f) * 0.05f;
                    // The sine adds up to ±0.05 with a period of about 3.1 s. The clamp keeps
                    // alpha at least 0.2 even when minAlpha is lower.
                    pulsingAlpha = Mathf.Clamp(pulsingAlpha + pulse, 0.2f, maxAlpha);
                }
                
                // Eases toward the target at a frame-time rate instead of setting it, so changes
                // in health don't jump.
                overlayCanvasGroup.alpha = Mathf.Lerp(overlayCanvasGroup.alpha, pulsingAlpha, Time.deltaTime * 2f);
            }
            else
            {
                // Fade out when health is not low
                if (overlayCanvasGroup.alpha > 0.01f)
                {
                    overlayCanvasGroup.alpha = Mathf.Lerp(overlayCanvasGroup.alpha, 0f, Time.deltaTime * fadeOutSpeed);
                }
                else
                {
                    // Snapping to zero below 0.01 ends a Lerp that would otherwise only approach
                    // zero. IsOverlayVisible uses the same threshold.
                    overlayCanvasGroup.alpha = 0f;
                }
            }
        }
        
        /// <summary>
        /// Call this method when the player takes damage
        /// </summary>
        /// <param name="currentHealth">Current player health</param>
        /// <param name="maxHealth">Maximum player health</param>
        public void OnTakeDamage(float currentHealth, float maxHealth)
        {
            // Calculate health ratio
            currentHealthPercent = Mathf.Clamp01(currentHealth / maxHealth);
            // The ratio above needs a nonzero maxHealth. Health past either bound clamps to 0 or
            // 1.
            lastDamageTime = Time.time;
            
            // Update low health status
            isLowHealth = currentHealthPercent <= lowHealthThreshold;
            
            // Force stop any existing fade coroutine to ensure responsiveness
            if (currentFadeCoroutine != null)
            {
                // A new hit restarts the flash from whatever alpha is showing, so two coroutines
                // never write alpha at once.
                StopCoroutine(currentFadeCoroutine);
                currentFadeCoroutine = null;
            }
            
            // Start quick flash effect
            currentFadeCoroutine = StartCoroutine(DamageFlashEffect());
        }
        
        /// <summary>
        /// Enhanced flash effect that shows damage then persists appropriately
        /// </summary>
        private IEnumerator DamageFlashEffect()
        {
            if (overlayCanvasGroup == null) yield break;
            
            // Calculate target alpha based on current health
            float baseTargetAlpha = Mathf.Lerp(maxAlpha, minAlpha, currentHealthPercent);
            
            // If health is low, ensure the overlay persists
            if (isLowHealth)
            {
                baseTargetAlpha = Mathf.Max(baseTargetAlpha, 0.4f); // Minimum visibility for low health
            }
            
            // Initial quick strong flash
            float elapsedTime = 0f;
            float startAlpha = overlayCanvasGroup.alpha;
            // With the defaults, 50% health gives baseTargetAlpha 0.4 and flashAlpha 0.6. At 20%
            // health these are 0.64 and 0.8, because the extra 0.2 is capped at maxAlpha.
            float flashAlpha = Mathf.Min(baseTargetAlpha + 0.2f, maxAlpha);
            
            // Quick flash up
            while (elapsedTime < 1f)
            {
                // elapsedTime is both the loop clock and the Lerp fraction, so alpha reaches
                // flashAlpha in about 0.13 s with fadeInSpeed 5.
                elapsedTime += Time.deltaTime * fadeInSpeed * 1.5f;
                overlayCanvasGroup.alpha = Mathf.Lerp(startAlpha, flashAlpha, elapsedTime);
                yield return null;
            }
            
            // Settle to appropriate level
            elapsedTime = 0f;
            startAlpha = overlayCanvasGroup.alpha;
            
            while (elapsedTime < 1f)
            {
                elapsedTime += Time.deltaTime * fadeInSpeed;
                overlayCanvasGroup.alpha = Mathf.Lerp(startAlpha, baseTargetAlpha, elapsedTime);
                yield return null;
            }
            
            // Lerp clamps its fraction at 1, so the settle loop has already reached this level.
            overlayCanvasGroup.alpha = baseTargetAlpha;
            
            // If not low health, start normal fade-out process
            if (!isLowHealth)
            {
                // Keep the damage flash visible briefly
                yield return new WaitForSeconds(0.3f);
                
                // Smooth fade out
                float fadeStartAlpha = overlayCanvasGroup.alpha;
                // With fadeOutSpeed 2 the fade takes about 0.5 s, after the 0.3 s hold.
                elapsedTime = 0f;
                
                while (elapsedTime < 1f)
                {
                    elapsedTime += Time.deltaTime * fadeOutSpeed;
                    overlayCanvasGroup.alpha = Mathf.Lerp(fadeStartAlpha, 0f, elapsedTime);
                    yield return null;
                }
                
                overlayCanvasGroup.alpha = 0f;
            }
            else
            {
                // For low health, maintain persistent overlay
                overlayCanvasGroup.alpha = baseTargetAlpha;
            }
            
            // Clearing the handle hands alpha back to Update, which at low health then eases
            // toward its pulsing level.
            currentFadeCoroutine = null;
        }
        
        /// <summary>
        /// Update overlay based on health changes (for healing or continuous damage)
        /// </summary>
        public void UpdateHealth(float currentHealth, float maxHealth)
        {
            currentHealthPercent = Mathf.Clamp01(currentHealth / maxHealth);
            // Only crossing above lowHealthThreshold or staying at or below it changes the
            // overlay. Health that stays above it leaves alpha alone.
            bool previousIsLowHealth = isLowHealth;
            isLowHealth = currentHealthPercent <= lowHealthThreshold;
            
            // If health recovers above threshold, allow normal fade-out
            if (previousIsLowHealth && !isLowHealth)
            {
                if (currentFadeCoroutine != null)
                {
                    StopCoroutine(currentFadeCoroutine);
                    currentFadeCoroutine = null;
                }
                // SmoothFadeOut takes the handle, so Update stays idle until the fade ends.
                currentFadeCoroutine = StartCoroutine(SmoothFadeOut());
            }
            else if (isLowHealth)
            {
                // Update the persistent overlay for low health
                float targetAlpha = Mathf.Lerp(maxAlpha, minAlpha, currentHealthPercent);
                // Same 0.4 floor as the damage flash.
                overlayCanvasGroup.alpha = Mathf.Max(targetAlpha, 0.4f);
            }
        }
        
        /// <summary>
        /// Smooth fade out from current alpha to 0
        /// </summary>
        private IEnumerator SmoothFadeOut()
        {
            if (overlayCanvasGroup == null) yield break;
            
            float startAlpha = overlayCanvasGroup.alpha;
            float elapsedTime = 0f;
            
            while (elapsedTime < 1f)
            {
                elapsedTime += Time.deltaTime * fadeOutSpeed;
                overlayCanvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, elapsedTime);
                yield return null;
            }
            
            overlayCanvasGroup.alpha = 0f;
            currentFadeCoroutine = null;
        }
        
        /// <summary>
        /// Manually set the overlay alpha (for testing or special effects)
        /// </summary>
        public void SetAlpha(float alpha)
        {
            if (overlayCanvasGroup != null)
            {
                // Update or a running coroutine keeps writing alpha, so a value set here only
                // holds until their easing moves it.
                overlayCanvasGroup.alpha = Mathf.Clamp01(alpha);
            }
        }
        
        /// <summary>
        /// Check if overlay is currently visible
        /// </summary>
        public bool IsOverlayVisible()
        {
            return overlayCanvasGroup != null && overlayCanvasGroup.alpha > 0.01f;
        }
    }
} 
