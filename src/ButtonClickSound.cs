/*
 * Plays one shared click sound for UI buttons and keeps its object alive across scene loads. Start
 * runs once and adds PlayClick to every Button found at that moment, active or not, except those
 * in excludedButtons, so buttons loaded later get no listener.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonClickSound : MonoBehaviour
{
    [Header("Звук нажатия")]
    public AudioClip clickSound;
    [Header("Источник (если не назначен, создастся автоматически)")]
    public AudioSource audioSource;

    [Header("Исключения: кнопки, на которых звук НЕ проигрывается")]
    public Button[] excludedButtons; // можно перетащить кнопки в инспекторе

    void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        // With no AudioSource assigned, one is added here so PlayOneShot has a source.
        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();

        // Найти все кнопки в сцене (включая неактивные)
        Button[] allButtons = FindObjectsOfType<Button>(true);
        foreach (Button btn in allButtons)
        {
            // Проверяем, не является ли эта кнопка исключением
            bool isExcluded = System.Array.Exists(excludedButtons, b => b == btn);
            if (!isExcluded)
            {
                btn.onClick.AddListener(PlayClick);
            }
        }
    }

    void PlayClick()
    {
        if (clickSound != null && audioSource != null)
            audioSource.PlayOneShot(clickSound);
    }
}
