/*
 * Shows one screen-effect sabotage chosen from the player's dominant traits and allows it to be
 * hidden for a while. ActivateSabotage picks one trait at random, maps it to a SabotageType, shows
 * the matching effect object and plays effectSong. IntensifySabotage only sets a flag, which is
 * read back through IsIntensified. Suppression hides all effects for a duration, using
 * PsychTraitsManager.isSuppressed as a shared busy flag, and then reactivates the remembered
 * effect. Each activation first disables all five effects, so at most one is shown.
 */
using System.Collections.Generic;
using UnityEngine;

public class SabotageManager : MonoBehaviour
{
    public static SabotageManager Instance { get; private set; }

    [Header("Текущее состояние")]
    private SabotageType currentSabotage = SabotageType.None;
    
    private bool intensified = false;
    
    public AudioSource effectSong;

    [Header("Экранные эффекты (назначить в инспекторе)")]
    public GameObject predatorEffect;
    public GameObject disintegrationEffect;
    public GameObject phantomEffect;
    public GameObject obsessiveEffect;
    public GameObject mirrorEffect;

    [Header("Настройки усиления")]
    public float intensifiedIntensityMultiplier = 1.5f;

    /// <summary>
    /// The effect that is currently shown and that suppression restores afterwards. It is null when
    /// the sabotage is None or its effect field is unassigned.
    /// </summary>
    private GameObject activeEffectObject = null;

    /// <summary>
    /// The singleton works as in GameFlowManager. Effects are switched off here so none shows
    /// before a sabotage is activated.
    /// </summary>
    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject); 
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject); 
        DisableAllEffects();
        
    }

    /// <summary>
    /// An empty list returns without changing any state or playing the sound.
    /// </summary>
    public void ActivateSabotage(List<PsychTrait> dominantTraits)
    {
        if (dominantTraits.Count == 0) return;

        // The integer overload of Random.Range excludes its upper bound; with 3 traits the index
        // is 0, 1 or 2.
        PsychTrait selectedTrait = dominantTraits[Random.Range(0, dominantTraits.Count)];
        currentSabotage = TraitToSabotage(selectedTrait);
        // Each new activation starts unintensified.
        intensified = false;

        Debug.Log($"[Sabotage] Activated: {currentSabotage}");
        ApplyScreenEffect();
        effectSong.Play();
    }

    /// <summary>
    /// Only raises the flag; the active effect object is left unchanged. It also works when no
    /// sabotage has been activated, in which case the log shows None.
    /// </summary>
    public void IntensifySabotage()
    {
        intensified = true;
        Debug.Log($"[Sabotage] Intensified: {currentSabotage}");
    }


    public SabotageType GetCurrentSabotage()
    {
        return currentSabotage;
    }


    public bool IsIntensified()
    {
        return intensified;
    }

    /// <summary>
    /// While a suppression is already running, the shared flag makes further calls return, so
    /// durations do not stack.
    /// </summary>
    public void SuppressSabotage(float duration)
    {
        if (PsychTraitsManager.Instance != null && PsychTraitsManager.Instance.isSuppressed)
            return;
        StartCoroutine(SuppressCoroutine(duration));
    }

    private System.Collections.IEnumerator SuppressCoroutine(float duration)
    {
        if (PsychTraitsManager.Instance != null)
            PsychTraitsManager.Instance.isSuppressed = true;

        // DisableAllEffects clears activeEffectObject, so it is put back for the restore below and
        // for a later suppression; a sabotage activated meanwhile replaces it.
        GameObject previousEffect = activeEffectObject;
        DisableAllEffects();
        activeEffectObject = previousEffect;
        // Effects stay hidden for duration seconds.
        yield return new WaitForSeconds(duration);

        if (PsychTraitsManager.Instance != null)
            PsychTraitsManager.Instance.isSuppressed = false;

        // Возвращаем последний эффект
        if (activeEffectObject != null)
            activeEffectObject.SetActive(true);
    }

    /// <summary>
    /// Turns everything off and then shows only the effect that matches currentSabotage. With None
    /// or an unassigned field, nothing shows and activeEffectObject stays null.
    /// </summary>
    private void ApplyScreenEffect()
    {
        DisableAllEffects();

        switch (currentSabotage)
        {
            case SabotageType.Predator:
                if (predatorEffect != null)
                {
                    predatorEffect.SetActive(true);
                    activeEffectObject = predatorEffect;
                }
                break;

            case SabotageType.Disintegration:
                if (disintegrationEffect != null)
                {
                    disintegrationEffect.SetActive(true);
                    activeEffectObject = disintegrationEffect;
                }
                break;

            case SabotageType.Phantom:
                if (phantomEffect != null)
                {
                    phantomEffect.SetActive(true);
                    activeEffectObject = phantomEffect;
                }
                break;

            case SabotageType.Obsessive:
                if (obsessiveEffect != null)
                {
                    obsessiveEffect.SetActive(true);
                    activeEffectObject = obsessiveEffect;
                }
                break;

            case SabotageType.Mirror:
                if (mirrorEffect != null)
                {
                    mirrorEffect.SetActive(true);
                    activeEffectObject = mirrorEffect;
                }
                break;
        }
    }

    /// <summary>
    /// Besides hiding the effects, this clears activeEffectObject, so callers that need the
    /// previous effect must save it first.
    /// </summary>
    private void DisableAllEffects()
    {
        if (predatorEffect != null) predatorEffect.SetActive(false);
        if (disintegrationEffect != null) disintegrationEffect.SetActive(false);
        if (phantomEffect != null) phantomEffect.SetActive(false);
        if (obsessiveEffect != null) obsessiveEffect.SetActive(false);
        if (mirrorEffect != null) mirrorEffect.SetActive(false);
        activeEffectObject = null;
    }

    /// <summary>
    /// Each trait maps to the SabotageType of the same name. Any other value gives None, for which
    /// ApplyScreenEffect shows nothing.
    /// </summary>
    private SabotageType TraitToSabotage(PsychTrait trait)
    {
        switch (trait)
        {
            case PsychTrait.Predator: return SabotageType.Predator;
            case PsychTrait.Disintegration: return SabotageType.Disintegration;
            case PsychTrait.Phantom: return SabotageType.Phantom;
            case PsychTrait.Obsessive: return SabotageType.Obsessive;
            case PsychTrait.Mirror: return SabotageType.Mirror;
            default: return SabotageType.None;
        }
    }
}
