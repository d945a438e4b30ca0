/*
 * Runs the Rorschach card test. Cards appear one at a time at the holder, and after answerDelay
 * seconds a panel of answer buttons appears, built from PsychTraitsManager for the current card.
 * Each click passes through the active sabotage (repeat clicks, a delay or a shifted answer)
 * before OnAnswerSelected records it, hides the panel and slides the next card in. The last card
 * ends in FinishTest, passing through an empty-card sequence unless the answer is Ничего.
 * isTransitioning blocks answers from acceptance until the next card is in place.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RorschachTestUI : MonoBehaviour
{
    [Header("Доктор")]
    public Animator doctorAnimator;
    public GameObject doctorPen;
    public GameObject doctorNotepad;
    public string isInteraktParam = "isInterakt";

    [Header("3D карточки")]
    public GameObject Cards;
    /// <summary>
    /// Indexed in step with manager.rorschachImages, so it needs at least as many entries as there
    /// are images.
    /// </summary>
    public GameObject[] cardObjects;
    public Transform cardHolder;          // центр для карточек
    /// <summary>
    /// Cards leave by moving from the holder by this offset and enter from it; the default is 1.5
    /// units below.
    /// </summary>
    public Vector3 offscreenOffset = new Vector3(0, -1.5f, 0);

    [Header("Пустая карточка")]
    public GameObject emptyCardObject;

    [Header("Кнопки ответов")]
    public GameObject answersPanel;
    public Button[] answerButtons;

    [Header("Прогресс")]
    public TextMeshProUGUI progressText;

    [Header("Анимация переключения")]
    public float transitionDuration = 0.4f;
    public float answerDelay = 3f;

    [Header("Комментарии врача")]
    public string[] doctorComments = new string[] { "Хорошо", "Дальше", "Пойдёт" };
    [Range(0f, 1f)]
    public float commentChance = 0.4f;

    [Header("Управление камерой")]
    public CameraRotate cameraRotate;

    [Header("GameFlowManager")]
    public bool useGameFlowManager = true;

    private PsychTraitsManager manager;
    private int currentIndex = 0;
    /// <summary>
    /// Set when an answer is accepted and cleared when the next card is in place, so clicks during
    /// a delay or slide are ignored.
    /// </summary>
    private bool isTransitioning = false;
    private Coroutine showButtonsCoroutine;
    /// <summary>
    /// Read once in Start; it stays at the enum's default when no SabotageManager instance exists.
    /// </summary>
    private SabotageType sabotage;
    private bool intensified;
    /// <summary>
    /// Decoys from MirrorEffect, kept so ApplySabotageEffects can destroy any left behind by a
    /// stopped coroutine.
    /// </summary>
    private List<Button> mirrorClones = new List<Button>();
    /// <summary>
    /// Clicks per button toward the Obsessive threshold, cleared whenever effects are reapplied.
    /// </summary>
    private Dictionary<Button, int> obsessiveClicks = new Dictionary<Button, int>();

    private Vector3 holderPosition => cardHolder != null ? cardHolder.position : Vector3.zero;

    void Start()
    {
        manager = PsychTraitsManager.Instance;
        if (manager == null)
        {
            Debug.LogError("PsychTraitsManager не найден!");
            enabled = false;
            return;
        }

        if (SabotageManager.Instance != null)
        {
            sabotage = SabotageManager.Instance.GetCurrentSabotage();
            intensified = SabotageManager.Instance.IsIntensified();
        }

        if (doctorAnimator != null) doctorAnimator.SetBool(isInteraktParam, true);
        if (doctorPen != null) doctorPen.SetActive(false);
        if (doctorNotepad != null) doctorNotepad.SetActive(false);

        Cards.SetActive(true);
        for (int i = 0; i < cardObjects.Length; i++)
            if (cardObjects[i] != null)
                cardObjects[i].SetActive(i == 0);

        if (cardObjects.Length > 0 && cardObjects[0] != null)
            cardObjects[0].transform.position = holderPosition;

        if (answersPanel != null)
            answersPanel.SetActive(false);

        UpdateAnswerButtons(0);
        showButtonsCoroutine = StartCoroutine(ShowButtonsAfterDelay());
    }

    void UpdateAnswerButtons(int index)
    {
        PsychTraitsManager.RorschachImage img = manager.rorschachImages[index];

        for (int i = 0; i < answerButtons.Length; i++)
        {
            if (i < img.options.Length)
            {
                answerButtons[i].gameObject.SetActive(true);
                TextMeshProUGUI btnText = answerButtons[i].GetComponentInChildren<TextMeshProUGUI>();
                if (btnText != null) btnText.text = img.options[i].answerText;
                // Copies i so each listener keeps its own index, because a C# for loop shares one
                // variable across iterations.
                int capturedAnswerIndex = i;
                // Clears the previous card's listener so a click doesn't fire once per card shown.
                answerButtons[i].onClick.RemoveAllListeners();
                answerButtons[i].onClick.AddListener(() => HandleAnswerClick(capturedAnswerIndex));
            }
            else
            {
                // Buttons beyond the card's option count are hidden; with 6 buttons and 4 options,
                // buttons 4 and 5 go.
                answerButtons[i].gameObject.SetActive(false);
            }
        }

        if (progressText != null)
            progressText.text = $"Карточка {index + 1} из {manager.rorschachImages.Length}";

        // This runs while the panel is hidden, so the effect loops end at their first check. The
        // call in ShowButtonsAfterDelay is the one that keeps them running.
        ApplySabotageEffects();
    }

    IEnumerator ShowButtonsAfterDelay()
    {
        if (answersPanel != null) answersPanel.SetActive(false);
        yield return new WaitForSeconds(answerDelay);
        if (answersPanel != null) answersPanel.SetActive(true);
        // Camera rotation is off while answers are on screen and is turned back on in
        // OnAnswerSelected.
        if (cameraRotate != null) cameraRotate.enabled = false;
        ApplySabotageEffects();
    }

    // ---------- САБОТАЖИ ----------
    void ApplySabotageEffects()
    {
        // Stops every coroutine on this component, ending the previous card's effect loops.
        // Callers start their next coroutines after this call, so those survive.
        StopAllCoroutines();
        if (mirrorClones.Count > 0)
        {
            // Clones whose MirrorEffect was stopped before its own cleanup are destroyed here.
            foreach (var btn in mirrorClones)
                Destroy(btn.gameObject);
            mirrorClones.Clear();
        }
        obsessiveClicks.Clear();

        switch (sabotage)
        {
            case SabotageType.Predator:
                StartCoroutine(PredatorEffect());
                break;
            case SabotageType.Disintegration:
                StartCoroutine(DisintegrationEffect());
                break;
            case SabotageType.Phantom:
                StartCoroutine(PhantomEffect());
                break;
            case SabotageType.Mirror:
                StartCoroutine(MirrorEffect());
                break;
            case SabotageType.Obsessive:
                // Obsessive has no coroutine; it works only through the click counts in
                // HandleAnswerClick.
                break;
        }
    }

    void HandleAnswerClick(int answerIndex)
    {
        if (isTransitioning) return;

        if (sabotage == SabotageType.Obsessive)
        {
            Button btn = answerButtons[answerIndex];
            // Each button counts on its own and needs 2 clicks, or 3 when intensified. With 2, the
            // first click returns at count 1, and the second reaches 2, resets and lets the answer
            // through.
            if (!obsessiveClicks.ContainsKey(btn))
                obsessiveClicks[btn] = 0;
            obsessiveClicks[btn]++;
            int needed = intensified ? 3 : 2;
            if (obsessiveClicks[btn] < needed)
                return;
            else
                obsessiveClicks[btn] = 0;
        }

        // One click in five lands on another of the card's answers, shifted 1 to 3 places with
        // wrap-around. With 4 options, index 2 shifted by 3 becomes 1.
        if (sabotage == SabotageType.Predator && Random.value < 0.2f)
        {
            answerIndex = (answerIndex + Random.Range(1, 4)) % manager.rorschachImages[currentIndex].options.Length;
        }

        // Answers go through a coroutine so Phantom can delay them by 1 or 1.5 seconds.
        // OnAnswerSelected still checks isTransitioning because several delayed answers can be
        // queued.
        StartCoroutine(DelayedAnswer(answerIndex));
    }

    IEnumerator DelayedAnswer(int answerIndex)
    {
        if (sabotage == SabotageType.Phantom)
            yield return new WaitForSeconds(intensified ? 1.5f : 1f);
        OnAnswerSelected(answerIndex);
    }

    IEnumerator PredatorEffect()
    {
        // Only waits in 2-second steps while the panel is visible; Predator's effect is the answer
        // shift in HandleAnswerClick.
        while (answersPanel != null && answersPanel.activeSelf)
            yield return new WaitForSeconds(2f);
    }

    IEnumerator DisintegrationEffect()
    {
        // Labels are saved once, when the effect starts, so every swap is undone to the same text.
        string[] originalTexts = new string[answerButtons.Length];
        for (int i = 0; i < answerButtons.Length; i++)
        {
            TextMeshProUGUI txt = answerButtons[i].GetComponentInChildren<TextMeshProUGUI>();
            originalTexts[i] = txt != null ? txt.text : "";
        }

        while (answersPanel != null && answersPanel.activeSelf)
        {
            yield return new WaitForSeconds(Random.Range(1.5f, 2.5f));
            int a = Random.Range(0, answerButtons.Length);
            // b is 1 or 2 places after a, wrapping around; with 4 buttons, a = 3 and a shift of 2
            // give b = 1.
            int b = (a + Random.Range(1, 3)) % answerButtons.Length;
            TextMeshProUGUI txtA = answerButtons[a].GetComponentInChildren<TextMeshProUGUI>();
            TextMeshProUGUI txtB = answerButtons[b].GetComponentInChildren<TextMeshProUGUI>();
            string temp = txtA.text;
            txtA.text = txtB.text;
            txtB.text = temp;
            yield return new WaitForSeconds(0.8f);
            txtA.text = originalTexts[a];
            txtB.text = originalTexts[b];
        }
    }

    IEnumerator PhantomEffect()
    {
        while (answersPanel != null && answersPanel.activeSelf)
        {
            foreach (var btn in answerButtons)
            {
                // Offsets add up rather than resetting, so the buttons drift in a random walk of
                // up to 2 units per axis every 0.2 seconds.
                btn.transform.localPosition += new Vector3(
                    Random.Range(-2f, 2f),
                    Random.Range(-2f, 2f),
                    0f);
            }
            yield return new WaitForSeconds(0.2f);
        }
    }

    IEnumerator MirrorEffect()
    {
        while (answersPanel != null && answersPanel.activeSelf)
        {
            // Every 3 seconds, copies the first answer button into the panel at a random spot, up
            // to 50 units sideways and 30 vertically.
            Button clone = Instantiate(answerButtons[0], answersPanel.transform);
            clone.transform.localPosition = new Vector3(
                Random.Range(-50, 50),
                Random.Range(-30, 30),
                0f);
            TextMeshProUGUI txt = clone.GetComponentInChildren<TextMeshProUGUI>();
            string fakeText;
            do
            {
                // Picks from options 0 to 5, so the current card needs at least six options; the
                // draw repeats while the text is Ничего.
                fakeText = manager.rorschachImages[currentIndex]
                    .options[Random.Range(0, 6)].answerText;
            } while (fakeText == "Ничего");
            txt.text = fakeText;
            clone.onClick.AddListener(() =>
            {
                // A decoy click bypasses HandleAnswerClick and answers with the index of the
                // option whose text matches, with no Obsessive count and no Phantom delay. If
                // nothing matches, the click does nothing.
                int realIndex = System.Array.FindIndex(
                    manager.rorschachImages[currentIndex].options,
                    x => x.answerText == fakeText);
                if (realIndex >= 0) OnAnswerSelected(realIndex);
            });
            mirrorClones.Add(clone);
            yield return new WaitForSeconds(3f);
            Destroy(clone.gameObject);
            mirrorClones.Remove(clone);
        }
    }
    // ------------------------------

    void OnAnswerSelected(int answerIndex)
    {
        if (isTransitioning) return;
        // Set first, so any later answer from a delayed click or a decoy is ignored.
        isTransitioning = true;

        if (cameraRotate != null)
            cameraRotate.enabled = true;

        if (showButtonsCoroutine != null)
            StopCoroutine(showButtonsCoroutine);

        if (answersPanel != null)
            answersPanel.SetActive(false);

        manager.SelectRorschachAnswer(currentIndex, answerIndex);

        bool isLastCard = currentIndex >= manager.rorschachImages.Length - 1;

        // On the last card, any answer other than Ничего (case ignored) first runs the empty-card
        // sequence; Ничего goes straight to FinishTest.
        if (isLastCard && !manager.rorschachImages[currentIndex].options[answerIndex].answerText.Equals("Ничего", System.StringComparison.OrdinalIgnoreCase))
        {
            StartCoroutine(SpecialLastCard());
            return;
        }

        if (isLastCard)
        {
            StartCoroutine(FinishTest());
            return;
        }

        int nextIndex = currentIndex + 1;

        GameObject currentCard = cardObjects[currentIndex];
        GameObject nextCard = cardObjects[nextIndex];

        if (nextCard != null)
        {
            nextCard.SetActive(true);
            // The next card starts offscreen so AnimateCardSwitch can slide it up into the holder.
            nextCard.transform.position = holderPosition + offscreenOffset;
        }

        StartCoroutine(AnimateCardSwitch(currentCard, nextCard, nextIndex));
    }

    IEnumerator SpecialLastCard()
    {
        isTransitioning = true;

        // Комментарий врача
        if (GameFlowManager.Instance != null)
            GameFlowManager.Instance.ShowDoctorComment("Что на ней ничего нет");

        // Даём время на просмотр комментария (1.5 сек)
        yield return new WaitForSeconds(1.5f);

        // Скрываем текущую карточку
        GameObject currentCard = cardObjects[currentIndex];
        if (currentCard != null)
            currentCard.SetActive(false);

        // Показываем пустую карточку
        if (emptyCardObject != null)
        {
            emptyCardObject.SetActive(true);
            emptyCardObject.transform.position = holderPosition;
        }

        // Пауза, чтобы игрок увидел пустую карточку (1.2 сек)
        yield return new WaitForSeconds(1.2f);

        // Анимация улёта пустой карточки вниз
        float elapsed = 0f;
        // The same slide-out as a card switch, after 1.5 s for the comment and 1.2 s on the empty
        // card.
        Vector3 startPos = holderPosition;
        Vector3 targetPos = holderPosition + offscreenOffset;

        while (elapsed < transitionDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / transitionDuration;
            if (emptyCardObject != null)
                emptyCardObject.transform.position = Vector3.Lerp(startPos, targetPos, t);
            yield return null;
        }
        if (emptyCardObject != null)
        {
            emptyCardObject.transform.position = targetPos;
            emptyCardObject.SetActive(false);
        }

        StartCoroutine(FinishTest());
    }

    IEnumerator AnimateCardSwitch(GameObject currentCard, GameObject nextCard, int nextIndex)
    {
        float elapsed = 0f;
        // Both cards move at once: the current one from where it stands to the offset position,
        // and the next from there to the holder.
        Vector3 currentStartPos = currentCard != null ? currentCard.transform.position : holderPosition;
        Vector3 currentTargetPos = holderPosition + offscreenOffset;
        Vector3 nextStartPos = holderPosition + offscreenOffset;
        Vector3 nextTargetPos = holderPosition;

        while (elapsed < transitionDuration)
        {
            elapsed += Time.deltaTime;
            // t runs from 0 to just past 1 over transitionDuration seconds, and Vector3.Lerp
            // clamps the overshoot.
            float t = elapsed / transitionDuration;
            if (currentCard != null)
                currentCard.transform.position = Vector3.Lerp(currentStartPos, currentTargetPos, t);
            if (nextCard != null)
                nextCard.transform.position = Vector3.Lerp(nextStartPos, nextTargetPos, t);
            yield return null;
        }

        if (currentCard != null)
        {
            currentCard.transform.position = currentTargetPos;
            currentCard.SetActive(false);
        }
        if (nextCard != null)
            nextCard.transform.position = nextTargetPos;

        // currentIndex changes before the buttons are rebuilt because the Predator shift and the
        // Mirror decoys read it.
        currentIndex = nextIndex;
        UpdateAnswerButtons(currentIndex);

        if (doctorComments.Length > 0 && Random.value < commentChance && GameFlowManager.Instance != null)
        {
            string randomComment = doctorComments[Random.Range(0, doctorComments.Length)];
            GameFlowManager.Instance.ShowDoctorComment(randomComment);
        }

        // The reveal starts after UpdateAnswerButtons has stopped coroutines, so it isn't
        // cancelled. isTransitioning clears only now that the new card is in place.
        showButtonsCoroutine = StartCoroutine(ShowButtonsAfterDelay());
        isTransitioning = false;
    }

    IEnumerator FinishTest()
    {
        if (cameraRotate != null) cameraRotate.enabled = true;

        if (doctorAnimator != null) doctorAnimator.SetBool(isInteraktParam, false);
        if (doctorPen != null) doctorPen.SetActive(true);
        if (doctorNotepad != null) doctorNotepad.SetActive(true);

        Cards.SetActive(false);
        foreach (GameObject card in cardObjects)
            if (card != null) card.SetActive(false);
        if (emptyCardObject != null) emptyCardObject.SetActive(false);
        if (answersPanel != null) answersPanel.SetActive(false);

        // Both branches deactivate this object, which also stops its coroutines; with the flow
        // manager, the manager is told the test is finished first.
        if (useGameFlowManager && GameFlowManager.Instance != null)
        {
            GameFlowManager.Instance.OnTest2Complete();
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
        yield return null;
    }
}
