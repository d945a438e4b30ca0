/*
 * Shows the five trait scores from PsychTraitsManager on sliders with a range of 0 to 100. It
 * refreshes them every frame and tints each dominant trait's fill with dominantColor and the
 * others with normalColor.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class TraitSlidersUI : MonoBehaviour
{
    [Header("Цвета")]
    public Color normalColor = Color.white;
    public Color dominantColor = Color.red;

    [Header("Ссылки на слайдеры (перетащить в инспекторе)")]
    public Slider predatorSlider;
    public Slider disintegrationSlider;
    public Slider phantomSlider;
    public Slider obsessiveSlider;
    public Slider mirrorSlider;

    private PsychTraitsManager manager;

    void Start()
    {
        manager = PsychTraitsManager.Instance;
        if (manager == null)
        {
            Debug.LogError("PsychTraitsManager не найден в сцене.");
            // Without the manager the component disables itself, which also stops Update.
            enabled = false;
            return;
        }

        predatorSlider.maxValue = 100;
        disintegrationSlider.maxValue = 100;
        phantomSlider.maxValue = 100;
        obsessiveSlider.maxValue = 100;
        mirrorSlider.maxValue = 100;

        UpdateSliders();
    }

    void Update()
    {
        // Polling every frame picks up score changes without any event from the manager.
        UpdateSliders();
    }

    void UpdateSliders()
    {
        if (manager == null) return;

        predatorSlider.value = manager.GetScore(PsychTrait.Predator);
        disintegrationSlider.value = manager.GetScore(PsychTrait.Disintegration);
        phantomSlider.value = manager.GetScore(PsychTrait.Phantom);
        obsessiveSlider.value = manager.GetScore(PsychTrait.Obsessive);
        mirrorSlider.value = manager.GetScore(PsychTrait.Mirror);

        List<PsychTrait> dominant = manager.GetDominantTraits();
        // Each trait in the returned list is tinted with dominantColor, so several sliders can be
        // tinted at once.
        SetSliderColor(predatorSlider, dominant.Contains(PsychTrait.Predator));
        SetSliderColor(disintegrationSlider, dominant.Contains(PsychTrait.Disintegration));
        SetSliderColor(phantomSlider, dominant.Contains(PsychTrait.Phantom));
        SetSliderColor(obsessiveSlider, dominant.Contains(PsychTrait.Obsessive));
        SetSliderColor(mirrorSlider, dominant.Contains(PsychTrait.Mirror));
    }

    void SetSliderColor(Slider slider, bool isDominant)
    {
        if (slider == null) return;
        // The tint goes on the Image of the slider's fill area; a slider without one is left
        // unchanged.
        Image fillImage = slider.fillRect?.GetComponent<Image>();
        if (fillImage != null)
            fillImage.color = isDominant ? dominantColor : normalColor;
    }
}
