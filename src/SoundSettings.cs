/*
 * Connects a volume slider and a mute button to an AudioMixer parameter and keeps volume and mute
 * state in PlayerPrefs. LastVolume holds the last audible slider value, so muting drives the mixer
 * to silence while unmuting restores that level. Each handler updates isMuted and LastVolume, then
 * calls UpdateUI, ApplyVolume and SaveSettings. Settings are saved on every change and again on
 * destroy, pause and quit.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class SoundSettings : MonoBehaviour
{
    [Header("Audio Settings")]
    [SerializeField] private AudioMixer mixer;
    [SerializeField] private Slider audioSlider;
    [SerializeField] private Button muteButton;
    [SerializeField] private GameObject toggleSprite;

    [Header("Save Settings")]
    [SerializeField] private string volumeParameter = "MasterVolume";
    [SerializeField] private string saveKey = "MasterVolume";
    [SerializeField] private string muteKey = "IsMuted";
    [SerializeField] private bool loadOnStart = true;

    private float LastVolume = 0.75f;
    private bool isMuted = false;

    private void Start()
    {
        if (loadOnStart)
        {
            LoadSettings();
        }

        // Listeners are attached after LoadSettings, so setting the slider below, when its value
        // changes, runs through SetVolume and saves.
        audioSlider.onValueChanged.AddListener(SetVolume);
        muteButton.onClick.AddListener(ToggleMute);

        // Apply initial volume
        ApplyVolume(isMuted ? 0f : LastVolume);
        audioSlider.value = isMuted ? 0f : LastVolume;

        UpdateUI();
    }

    private void OnDestroy()
    {
        SaveSettings();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SaveSettings();
        }
    }

    private void OnApplicationQuit()
    {
        SaveSettings();
    }

    public void SetVolume(float Volume)
    {
        // Values at or below 0.01 count as mute and leave LastVolume alone, so the earlier audible
        // level can be restored; any higher value becomes the new LastVolume and unmutes.
        if (Volume <= 0.01f && !isMuted)
        {
            isMuted = true;
        }
        else if (Volume > 0.01f)
        {
            LastVolume = Volume;
            if (isMuted)
            {
                isMuted = false;
            }
        }

        UpdateUI();
        ApplyVolume(isMuted ? 0f : LastVolume);
        SaveSettings();
    }

    public void ToggleMute()
    {
        isMuted = !isMuted;

        if (isMuted)
        {
            // Remembers the slider position before it is forced to 0, so the next unmute returns
            // to it.
            LastVolume = audioSlider.value;
        }

        // Assigning the slider value also raises onValueChanged when the value changes, so
        // SetVolume runs here as well.
        audioSlider.value = isMuted ? 0f : LastVolume;
        UpdateUI();
        ApplyVolume(isMuted ? 0f : LastVolume);
        SaveSettings();
    }

    private void ApplyVolume(float Value)
    {
        // Converts the linear value to decibels: 1 gives 0 dB, 0.75 about -2.5 dB, and 0 is
        // clamped to 0.001, giving -60 dB.
        float Result = Mathf.Log10(Mathf.Clamp(Value, 0.001f, 100f)) * 20;
        mixer.SetFloat(volumeParameter, Result);
    }

    public float GetVolume()
    {
        mixer.GetFloat(volumeParameter, out float volume);
        // Inverse of the decibel conversion, so a muted mixer at -60 dB reads back as 0.001.
        return Mathf.Pow(10, volume / 20);
    }

    private void UpdateUI()
    {
        if (toggleSprite != null)
        {
            toggleSprite.SetActive(isMuted);
        }
    }

    public void SaveSettings()
    {
        PlayerPrefs.SetFloat(saveKey, LastVolume);
        PlayerPrefs.SetInt(muteKey, isMuted ? 1 : 0);
        PlayerPrefs.Save();
        Debug.Log($"Settings saved: Volume = {LastVolume}, Muted = {isMuted}");
    }

    public void LoadSettings()
    {
        if (PlayerPrefs.HasKey(saveKey))
        {
            LastVolume = PlayerPrefs.GetFloat(saveKey);
        }
        else
        {
            LastVolume = 0.75f;
        }

        if (PlayerPrefs.HasKey(muteKey))
        {
            isMuted = PlayerPrefs.GetInt(muteKey) == 1;
        }
        else
        {
            isMuted = false;
        }

        Debug.Log($"Settings loaded: Volume = {LastVolume}, Muted = {isMuted}");
    }

    public void ResetToDefault()
    {
        LastVolume = 0.75f;
        isMuted = false;
        audioSlider.value = LastVolume;
        ApplyVolume(LastVolume);
        UpdateUI();
        SaveSettings();
        Debug.Log("Settings reset to default");
    }

    public void ApplySettings()
    {
        ApplyVolume(isMuted ? 0f : LastVolume);
        audioSlider.value = isMuted ? 0f : LastVolume;
        UpdateUI();
    }
}
