/*
 * Animates a heart-monitor strip inside this RectTransform. Pulse Images are laid across the
 * container, scrolled left without end by the MovePulses coroutine, and respawned at the right
 * edge. health is read from healthSystem.Instance in Start and can be changed through the public
 * SetHealth. Its band (above 50, up to 50, up to 25) picks the sprite, height and scroll speed.
 * Update compares health with lastHealth: a drop starts a temporary speed boost and a burst of
 * tall spikes, a rise re-skins the existing pulses, and zero clears everything and lays a
 * flatline.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeartMonitor : MonoBehaviour
{
    [SerializeField]
    private Sprite calmPulse;
    [SerializeField]
    private Sprite mediumPulse;
    [SerializeField]
    private Sprite highPulse;
    [SerializeField]
    private Sprite nonePulse;
    [SerializeField]
    private Sprite flatline;

    [SerializeField]
    private float baseSpeed = 150f;
    [SerializeField]
    private float pulseWidth = 40f;
    [SerializeField]
    private float pulseHeight = 80f;
    [SerializeField]
    private float damageSpeedMultiplier = 2.5f;
    [SerializeField]
    private float speedUpDuration = 1.5f;

    private RectTransform container;
    private List<Image> pulses = new();
    private float containerWidth;
    /// <summary>
    /// Set to the starting health in Start, so the first Update sees no change and shows no damage
    /// effect.
    /// </summary>
    private float lastHealth = 100f;
    private bool isDead;
    private Coroutine moveRoutine;

    private float spawnInterval = 0.05f;
    private float spawnTimer;
    private bool isSpawningSpikes;

    private float currentSpeedMultiplier = 1f;
    private float speedUpTimer;
    private bool isSpeedUp;

    [SerializeField]
    private float health = 100f;
    private healthSystem healthSystem;

    void Start()
    {
        healthSystem = healthSystem.Instance;
        SetHealth(healthSystem.health);
        container = GetComponent<RectTransform>();
        containerWidth = container.rect.width;
        lastHealth = health;
        FillScreen();
        StartMoving();
    }

    void Update()
    {
        if (isSpeedUp)
        {
            // After speedUpDuration seconds the boost ends, and the multiplier drops to the calm
            // value below in the same frame.
            speedUpTimer -= Time.deltaTime;
            if (speedUpTimer <= 0f)
            {
                isSpeedUp = false;
                currentSpeedMultiplier = 1f;
                speedUpTimer = 0f;
            }
        }

        // Calm scroll rate by band: health 60 keeps 1, 40 gives 1.4 and 20 gives 1.8.
        float calmSpeed = 1f;
        if (health <= 25f)
            calmSpeed = 1.8f;
        else if (health <= 50f)
            calmSpeed = 1.4f;

        if (!isSpeedUp)
            currentSpeedMultiplier = calmSpeed;

        if (health != lastHealth)
        {
            if (health <= 0f)
            {
                isDead = true;
                ClearPulses();
                SpawnFlatline();
            }
            else if (health < lastHealth)
            {
                TriggerSpeedUp();
                // A new spike burst is skipped if one is still running, but the speed boost
                // restarts either way.
                StartCoroutine(SpawnDamageSpikes());
            }
            else
            {
                UpdatePulseSprites();
            }
            lastHealth = health;
        }
    }

    void TriggerSpeedUp()
    {
        isSpeedUp = true;
        speedUpTimer = speedUpDuration;
        currentSpeedMultiplier = damageSpeedMultiplier;

    }

    public void SetHealth(float newHealth)
    {
        // Clamped to 0 to 100, so a value of -10 becomes 0 and Update then shows the flatline.
        health = Mathf.Clamp(newHealth, 0f, 100f);

    }

    void FillScreen()
    {
        ClearPulses();
        isDead = false;

        // Pulses are placed left to right at pulseWidth steps: a 400-wide container with width 40
        // gets ten of them, at -200, -160 and so on up to 160.
        float startX = -containerWidth / 2f;
        float endX = containerWidth / 2f;
        float x = startX;

        Sprite sprite = GetCurrentSprite();
        float heightMult = GetCurrentMultiplier();

        while (x < endX)
        {
            CreatePulse(sprite, heightMult, x);
            x += pulseWidth;
        }
    }

    void UpdatePulseSprites()
    {
        isDead = false;

        Sprite newSprite = GetCurrentSprite();
        float newMultiplier = GetCurrentMultiplier();
        float newHeight = pulseHeight * newMultiplier;

        foreach (Image pulse in pulses)
        {
            if (pulse != null)
            {
                pulse.sprite = newSprite;
                pulse.rectTransform.sizeDelta = new Vector2(pulseWidth, newHeight);
            }
        }
    }

 

    IEnumerator SpawnDamageSpikes()
    {
        if (isSpawningSpikes) yield break;
        isSpawningSpikes = true;

        // The integer Random.Range excludes its upper bound, so a burst has 3 to 5 spikes.
        int spikeCount = Random.Range(3, 6);
        float heightMult = GetCurrentMultiplier() * 1.8f;
        Sprite sprite = GetCurrentSprite();

        float lastX = containerWidth / 2f;
        if (pulses.Count > 0)
        {
            lastX = pulses[pulses.Count - 1].rectTransform.anchoredPosition.x;
        }

        for (int i = 0; i < spikeCount; i++)
        {
            if (isDead) break;

            // Positions count from the rightmost pulse at the moment the burst began: with width
            // 40 the offsets are 38, 70, 102 and so on, one every 0.08 s.
            float x = lastX + pulseWidth * 0.95f + i * pulseWidth * 0.8f;

            CreatePulse(sprite, heightMult, x);

            yield return new WaitForSeconds(0.08f);
        }

        isSpawningSpikes = false;
    }

    Sprite GetCurrentSprite()
    {
        if (health <= 0f) return nonePulse;
        if (health <= 25f) return highPulse;
        if (health <= 50f) return mediumPulse;
        return calmPulse;
    }

    float GetCurrentMultiplier()
    {
        if (health <= 25f) return 1.5f;
        if (health <= 50f) return 1.25f;
        return 1f;
    }

    void CreatePulse(Sprite sprite, float heightMult, float xPos)
    {
        GameObject pulseObj = new GameObject("Pulse", typeof(RectTransform), typeof(Image));
        pulseObj.transform.SetParent(container, false);

        Image img = pulseObj.GetComponent<Image>();
        img.sprite = sprite;

        RectTransform rect = img.rectTransform;
        // A left-middle pivot makes anchoredPosition.x the pulse's left edge, which the spacing
        // and off-screen checks rely on.
        rect.pivot = new Vector2(0, 0.5f);

        float visualHeight = pulseHeight * heightMult;
        rect.sizeDelta = new Vector2(pulseWidth, visualHeight);

        rect.anchoredPosition = new Vector2(xPos, 0f);
        // Appended last, so the final entry is normally the rightmost one and serves as the spawn
        // reference.
        pulses.Add(img);
    }

    void SpawnFlatline()
    {
        GameObject flatObj = new GameObject("Flatline", typeof(RectTransform), typeof(Image));
        flatObj.transform.SetParent(container, false);

        Image img = flatObj.GetComponent<Image>();
        img.sprite = flatline;

        RectTransform rect = img.rectTransform;
        rect.pivot = new Vector2(0, 0.5f);
        // A bar 4 units high and 100 wider than the container, starting at its left edge.
        rect.sizeDelta = new Vector2(containerWidth + 100f, 4f);
        rect.anchoredPosition = new Vector2(-containerWidth / 2f, 0f);

        pulses.Add(img);
    }

    void ClearPulses()
    {
        foreach (Image pulse in pulses)
        {
            if (pulse != null)
                Destroy(pulse.gameObject);
        }
        pulses.Clear();
    }

    void StartMoving()
    {
        if (moveRoutine != null)
            StopCoroutine(moveRoutine);
        moveRoutine = StartCoroutine(MovePulses());
    }

    IEnumerator MovePulses()
    {
        spawnTimer = 0f;

        while (true)
        {
            float effectiveSpeed = baseSpeed * currentSpeedMultiplier;

            // The loop runs backward so RemoveAt does not skip the next item; entries already
            // destroyed elsewhere are dropped.
            for (int i = pulses.Count - 1; i >= 0; i--)
            {
                if (pulses[i] == null)
                {
                    pulses.RemoveAt(i);
                    continue;
                }

                Vector2 pos = pulses[i].rectTransform.anchoredPosition;
                pos.x -= effectiveSpeed * Time.deltaTime;
                pulses[i].rectTransform.anchoredPosition = pos;

                // A pulse is removed once its left edge is a full pulseWidth past the container's
                // left edge, which puts it entirely out of view.
                if (pos.x < -containerWidth / 2f - pulseWidth)
                {
                    Destroy(pulses[i].gameObject);
                    pulses.RemoveAt(i);
                }
            }

            // Faster scrolling spawns proportionally more often: every 0.05 s at a multiplier of
            // 1, and every 0.02 s at 2.5.
            float effectiveSpawnInterval = spawnInterval / currentSpeedMultiplier;

            if (!isDead)
            {
                spawnTimer += Time.deltaTime;
                // Catches up when a frame spans several intervals, spawning one pulse per
                // interval.
                while (spawnTimer >= effectiveSpawnInterval)
                {
                    spawnTimer -= effectiveSpawnInterval;

                    if (pulses.Count > 0)
                    {
                        float lastX = pulses[pulses.Count - 1].rectTransform.anchoredPosition.x;
                        float rightEdge = containerWidth / 2f;

                        if (lastX < rightEdge)
                        {
                            Sprite sprite = GetCurrentSprite();
                            float heightMult = GetCurrentMultiplier();
                            // A new pulse is added only while the last one has not reached the
                            // right edge, and it overlaps the previous pulse by 5% of its width.
                            float nextX = lastX + pulseWidth * 0.95f;

                            CreatePulse(sprite, heightMult, nextX);
                        }
                    }
                    else
                    {
                        // An empty strip is rebuilt across the whole width.
                        FillScreen();
                    }
                }
            }
            else
            {
                // In the dead state nothing spawns; the first entry is shifted a second time this
                // frame, and its x resets to the right edge once it passes one container width
                // beyond the left edge.
                if (pulses.Count > 0 && pulses[0] != null)
                {
                    Vector2 pos = pulses[0].rectTransform.anchoredPosition;
                    pos.x -= effectiveSpeed * Time.deltaTime;

                    if (pos.x < -containerWidth / 2f - containerWidth)
                    {
                        pos.x = containerWidth / 2f;
                    }

                    pulses[0].rectTransform.anchoredPosition = pos;
                }
            }

            yield return null;
        }
    }
}
