/*
 * Links a slider to an AudioMixer volume parameter, converting between the slider's linear value
 * and decibels.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

public class MasterVolumeMixer : MonoBehaviour
{
    [Header("Микшер и параметр")]
    public AudioMixer audioMixer;
    public string volumeParameter = "MasterVolume"; // имя параметра из микшера
    public Slider masterSlider;

    void Start()
    {
        float currentVolume;
        audioMixer.GetFloat(volumeParameter, out currentVolume);
        // Decibels to linear: -20 dB gives 0.1 and 0 dB gives 1. This runs before the listener is
        // added, so it doesn't call SetVolume.
        masterSlider.value = Mathf.Pow(10, currentVolume / 20);
        masterSlider.onValueChanged.AddListener(SetVolume);
    }

    public void SetVolume(float sliderValue)
    {
        // Linear to decibels: 0.5 gives about -6 dB, while 0 gives negative infinity, which the
        // clamp turns into -80.
        float volumeDb = Mathf.Clamp(Mathf.Log10(sliderValue) * 20, -80, 0);
        audioMixer.SetFloat(volumeParameter, volumeDb);
        PlayerPrefs.SetFloat("MasterVolume", sliderValue);
    }
}
