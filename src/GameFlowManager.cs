/*
 * Runs one scripted session as a chain of coroutines started from Start: intro, instruction
 * screen, question-and-answer dialogue, three tests separated by fades and camera cuts, final
 * questions and a diagnosis panel. Each Ask coroutine shows its widgets and adds button listeners
 * that write into shared result fields and clear a waiting flag. It then polls that flag, and the
 * caller reads the result field straight away and stores it on PsychTraitsManager. Tests and the
 * pen lie outside this flow, which waits on completion flags that are set true only by the public
 * OnTest1Complete, OnTest2Complete, OnTest3Complete and OnPenTaken methods. Cameras change by
 * Cinemachine priority: 10 for the live camera, 0 for the others.
 */
using System.Collections;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

public class GameFlowManager : MonoBehaviour
{
    /// <summary>
    /// Singleton handle assigned in Awake; any second instance is destroyed there.
    /// </summary>
    public static GameFlowManager Instance { get; private set; }

    [Header("Камеры")]
    public CinemachineCamera introCamera;
    public CinemachineCamera playerCamera;
    public CinemachineCamera testCamera;

    [Header("UI панели")]
    public GameObject introPanel;
    public TextMeshProUGUI introText;
    public GameObject instructionPanel;
    public GameObject dialoguePanel;
    public TextMeshProUGUI doctorText;

    public GameObject inputAnswerPanel;
    public TMP_InputField nameInputField;
    public Button nameSubmitButton;

    public GameObject yesNoPanel;
    public Button yesButton;
    public Button noButton;

    public GameObject timedInputPanel;
    public TMP_InputField timedInputField;
    public Button timedSubmitButton;
    public Slider timerSlider;

    [Header("Анимация доктора")]
    public Animator doctorAnimator;
    /// <summary>
    /// Name of the trigger that DoctorWriteNote fires on doctorAnimator; it has to match a trigger
    /// parameter in that animator for the writing animation to play.
    /// </summary>
    public string writeTrigger = "tike1";

    [Header("Короткие реплики во время тестов")]
    public GameObject doctorCommentPanel;
    public TextMeshProUGUI doctorCommentText;

    [Header("Затемнение")]
    public GameObject fadePanel;
    /// <summary>
    /// Seconds per fade. Both fade coroutines divide elapsed time by it; at 0 or below their loops
    /// are skipped and alpha snaps straight to its end value.
    /// </summary>
    public float fadeDuration = 1.5f;

    [Header("Панели тестов")]
    public GameObject cardTestPanel;
    public GameObject rorschachTestPanel;
    public GameObject clockTestPanel;
    public GameObject diagnosisPanel;

    [Header("Ручка")]
    public GameObject penObject;

    [Header("Настройки таймера")]
    public float timeToAnswer = 10f;

    [Header("Скорость печати")]
    public float typeDelay = 0.05f;

    [Header("Паузы")]
    public float introReadTime = 12f;
    public float pauseBetweenLines = 0.5f;
    public float pauseBeforeInput = 0.8f;
    public float pauseAfterAnswer = 0.4f;
    public float pauseAfterWrongAnswer = 1.2f;

    [Header("Панель выбора имени врача")]
    public GameObject doctorNamePanel;
    public Button[] doctorNameButtons;
    public Slider doctorNameTimerSlider; 

    /// <summary>
    /// Each waiting flag is set true by its Ask coroutine and set false by a button listener or a
    /// timer. The coroutine spins on it with WaitWhile.
    /// </summary>
    private bool waitingForName;
    private bool waitingForYesNo;
    private bool waitingForTimedInput;
    /// <summary>
    /// Result slots shared across questions: nameResult is reused by AskForFeeling, and timedResult
    /// is reused by AskDoctorNameTimed. Each caller must read its slot before the next question
    /// overwrites it.
    /// </summary>
    private string nameResult = "";
    private bool? yesNoResult;
    private string timedResult = "";
    private bool timedExpired;

    /// <summary>
    /// Completion signals from outside the flow. MainFlow resets each one just before waiting, so a
    /// call that arrives before that point is discarded.
    /// </summary>
    private bool test1Completed;
    private bool test2Completed;
    private bool test3Completed;
    private bool penTaken;
    /// <summary>
    /// Handle to the running comment timer, kept so ShowDoctorComment can stop it.
    /// </summary>
    private Coroutine commentCoroutine;

    /// <summary>
    /// The first instance becomes Instance and survives scene loads; any later duplicate destroys
    /// its whole GameObject and returns before touching Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Hides every panel and widget so each flow step shows only what it needs. The fade panel is
    /// the exception: it stays active with alpha 0, so the fade coroutines only need to change its
    /// colour.
    /// </summary>
    private void Start()
    {
        introPanel.SetActive(false);
        instructionPanel.SetActive(false);
        dialoguePanel.SetActive(false);
        inputAnswerPanel.SetActive(false);
        nameInputField.gameObject.SetActive(false);
        nameSubmitButton.gameObject.SetActive(false);
        yesNoPanel.SetActive(false);
        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        timedInputPanel.SetActive(false);
        timedInputField.gameObject.SetActive(false);
        timedSubmitButton.gameObject.SetActive(false);
        timerSlider.gameObject.SetActive(false);
        cardTestPanel.SetActive(false);
        rorschachTestPanel.SetActive(false);
        clockTestPanel.SetActive(false);
        diagnosisPanel.SetActive(false);

        if (penObject != null) penObject.SetActive(false);

        if (doctorNamePanel != null)
            doctorNamePanel.SetActive(false);
        if (doctorNameTimerSlider != null)
            doctorNameTimerSlider.gameObject.SetActive(false);

        if (fadePanel != null)
        {
            Image fadeImg = fadePanel.GetComponent<Image>();
            if (fadeImg != null)
            {
                Color c = fadeImg.color;
                c.a = 0f;
                fadeImg.color = c;
                fadePanel.SetActive(true);
            }
        }

        if (doctorCommentPanel != null) doctorCommentPanel.SetActive(false);

        StartCoroutine(MainFlow());
    }

    /// <summary>
    /// Every step is yielded through StartCoroutine, so it finishes before the next one begins and
    /// the whole session runs strictly in order.
    /// </summary>
    private IEnumerator MainFlow()
    {
        yield return StartCoroutine(ShowIntro());
        yield return StartCoroutine(ShowInstruction());
        yield return StartCoroutine(DoctorDialogue());

        yield return StartCoroutine(FadeToBlack());

        // The camera switch and the panel swap happen while the screen is fully black, which hides
        // the cut.
        SwitchCamera(testCamera, playerCamera);
        cardTestPanel.SetActive(true);
        yield return StartCoroutine(FadeFromBlack());

        test1Completed = false;
        yield return new WaitUntil(() => test1Completed);
        // Sabotage starts only after the first test and only when both singletons exist. The
        // dominant traits come from PsychTraitsManager at this moment.
        if (SabotageManager.Instance != null && PsychTraitsManager.Instance != null)
        {
            var dominant = PsychTraitsManager.Instance.GetDominantTraits();
            SabotageManager.Instance.ActivateSabotage(dominant);
        }

        yield return StartCoroutine(FadeToBlack());
        cardTestPanel.SetActive(false);
        SwitchCamera(playerCamera, testCamera);


        yield return StartCoroutine(FadeFromBlack());

        dialoguePanel.SetActive(true);
        yield return StartCoroutine(Say("Теперь я покажу вам пару картиноки. Расскажите, что вы на них видите."));
        dialoguePanel.SetActive(false);
        rorschachTestPanel.SetActive(true);

        test2Completed = false;
        yield return new WaitUntil(() => test2Completed);
        rorschachTestPanel.SetActive(false);

        // After the second test the sabotage is only flagged as intensified; the null check lets
        // the flow continue without a SabotageManager.
        if (SabotageManager.Instance != null)
            SabotageManager.Instance.IntensifySabotage();

        dialoguePanel.SetActive(true);
        yield return StartCoroutine(Say("Возьмите ручку со стола."));
        dialoguePanel.SetActive(false);

        if (penObject != null)
            penObject.SetActive(true);

        // The pen object is shown first and the flow then blocks until OnPenTaken is called.
        penTaken = false;
        yield return new WaitUntil(() => penTaken);


        yield return StartCoroutine(FadeToBlack());
        SwitchCamera(testCamera, playerCamera);

        clockTestPanel.SetActive(true);
        yield return StartCoroutine(FadeFromBlack());

        test3Completed = false;
        yield return new WaitUntil(() => test3Completed);
        yield return StartCoroutine(FadeToBlack());
        clockTestPanel.SetActive(false);
        SwitchCamera(playerCamera, testCamera);
        yield return StartCoroutine(FadeFromBlack());

        yield return StartCoroutine(FinalQuestions());
    }
    /// <summary>
    /// Unlike MainFlow, this reads PsychTraitsManager.Instance without null checks, so it needs
    /// that singleton to exist.
    /// </summary>
    private IEnumerator FinalQuestions()
    {
        dialoguePanel.SetActive(true);

        yield return StartCoroutine(Say("Как вы себя чувствуете?"));
        yield return StartCoroutine(AskForFeeling());
        // AskForFeeling uses the same name input widgets, so the typed answer arrives in
        // nameResult.
        PsychTraitsManager.Instance.PlayerFeeling = nameResult;
        yield return StartCoroutine(DoctorWriteNote());
        yield return new WaitForSeconds(pauseAfterAnswer);

        yield return StartCoroutine(Say("Вы, надеюсь, запомнили, как меня зовут?"));
        yield return StartCoroutine(AskDoctorNameTimed());
        PsychTraitsManager.Instance.RememberedDoctorName = timedResult;
        yield return StartCoroutine(DoctorWriteNote());
        // Called after both final answers are stored and before DoctorNameCorrect is read just
        // below.
        PsychTraitsManager.Instance.ProcessFinalQuestions();

        if (PsychTraitsManager.Instance.DoctorNameCorrect)
        {
            yield return StartCoroutine(Say("Верно, с памятью у вас хорошо."));
        }
        else
        {
            yield return StartCoroutine(Say("Как так, вы меня забыли. Владислав Геннадьевич."));
        }
        yield return new WaitForSeconds(pauseAfterAnswer);

        yield return StartCoroutine(Say("На этом наш приём окончен. Сейчас я выпишу заключение."));
        dialoguePanel.SetActive(false);

        // The screen stays black after this fade and no FadeFromBlack follows; the diagnosis panel
        // is then activated and asked to show its result.
        yield return StartCoroutine(FadeToBlack());
        yield return new WaitForSeconds(1.2f);
        diagnosisPanel.SetActive(true);
        diagnosisPanel.GetComponent<DiagnosisUI>()?.ShowResult();
    }

    /// <summary>
    /// Priorities are set directly rather than through SwitchCamera, so the intro camera is live
    /// whatever values the inspector holds. The player camera is switched in while the screen is
    /// black.
    /// </summary>
    private IEnumerator ShowIntro()
    {
        introCamera.Priority = 10;
        playerCamera.Priority = 0;
        testCamera.Priority = 0;

        introPanel.SetActive(true);
        yield return StartCoroutine(TypeText(introText,
            "Пациент 35-ти лет. Попал к нам в больницу 2 дня назад."));

        yield return new WaitForSeconds(introReadTime);

        yield return StartCoroutine(FadeToBlack());

        introPanel.SetActive(false);
        SwitchCamera(playerCamera, introCamera);

        yield return StartCoroutine(FadeFromBlack());
    }

    /// <summary>
    /// Changes only the two cameras passed in, and the third keeps its value. For example, at the
    /// first test testCamera becomes 10, playerCamera 0, and introCamera stays at the 0 set by
    /// ShowIntro.
    /// </summary>
    private void SwitchCamera(CinemachineCamera on, CinemachineCamera off)
    {
        on.Priority = 10;
        off.Priority = 0;
    }

    /// <summary>
    /// The instruction panel stays up for a fixed 5 seconds, which no field controls.
    /// </summary>
    private IEnumerator ShowInstruction()
    {
        instructionPanel.SetActive(true);
        yield return new WaitForSeconds(5f);
        instructionPanel.SetActive(false);
        yield return new WaitForSeconds(pauseBetweenLines);
    }

    /// <summary>
    /// Alpha always starts from 0, whatever it was before, and rises by elapsed frame time. With
    /// fadeDuration 1.5 it reaches 0.5 at 0.75 s. Lerp clamps the overshoot on the last frame, and
    /// the final assignment pins it to exactly 1. The colour's RGB is kept.
    /// </summary>
    private IEnumerator FadeToBlack()
    {
        if (fadePanel == null) yield break;
        Image img = fadePanel.GetComponent<Image>();
        Color c = img.color;
        float timer = 0f;
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            c.a = Mathf.Lerp(0f, 1f, timer / fadeDuration);
            img.color = c;
            yield return null;
        }
        c.a = 1f;
        img.color = c;
    }

    /// <summary>
    /// Mirror of FadeToBlack: alpha goes from 1 to 0 over fadeDuration and ends at exactly 0.
    /// </summary>
    private IEnumerator FadeFromBlack()
    {
        if (fadePanel == null) yield break;
        Image img = fadePanel.GetComponent<Image>();
        Color c = img.color;
        float timer = 0f;
        while (timer < fadeDuration)
        {
            timer += Time.deltaTime;
            c.a = Mathf.Lerp(1f, 0f, timer / fadeDuration);
            img.color = c;
            yield return null;
        }
        c.a = 0f;
        img.color = c;
    }

    /// <summary>
    /// Rebuilds the string one character per typeDelay, so total time is the message length times
    /// typeDelay. The text is cleared first, so the previous line disappears at once.
    /// </summary>
    private IEnumerator TypeText(TextMeshProUGUI textUI, string message)
    {
        textUI.text = "";
        foreach (char letter in message)
        {
            textUI.text += letter;
            yield return new WaitForSeconds(typeDelay);
        }
    }

    /// <summary>
    /// The 1.2-second wait is fixed and does not depend on the length of the animation.
    /// </summary>
    private IEnumerator DoctorWriteNote()
    {
        if (doctorAnimator != null)
            doctorAnimator.SetTrigger(writeTrigger);
        yield return new WaitForSeconds(1.2f);
    }

    public void ShowDoctorComment(string message)
    {
        // A later call cancels the earlier comment's timer, so it cannot hide the newer comment
        // before its 2.5 seconds are up.
        if (commentCoroutine != null) StopCoroutine(commentCoroutine);
        commentCoroutine = StartCoroutine(ShowCommentCoroutine(message));
    }

    /// <summary>
    /// Returns without showing anything when the panel or its text field is unassigned; otherwise
    /// the comment stays visible for 2.5 seconds.
    /// </summary>
    private IEnumerator ShowCommentCoroutine(string message)
    {
        if (doctorCommentPanel == null || doctorCommentText == null) yield break;
        doctorCommentText.text = message;
        doctorCommentPanel.SetActive(true);
        yield return new WaitForSeconds(2.5f);
        doctorCommentPanel.SetActive(false);
    }

    /// <summary>
    /// Each answer is stored on PsychTraitsManager right after its question. ProcessMemoryAnswers
    /// runs only once both timed answers are stored, and before YearCorrect and MonthCorrect are
    /// read.
    /// </summary>
    private IEnumerator DoctorDialogue()
    {
        dialoguePanel.SetActive(true);

        yield return StartCoroutine(Say("Добрый вечер, я ваш лечащий врач Владислав Геннадьевич. Представьтесь как вас зовут."));
        yield return StartCoroutine(AskForName());
        PsychTraitsManager.Instance.PlayerName = nameResult;
        yield return StartCoroutine(DoctorWriteNote());
        yield return new WaitForSeconds(pauseAfterAnswer);

        yield return StartCoroutine(Say("Вас что-то беспокоит?"));
        yield return StartCoroutine(AskYesNo());
        PsychTraitsManager.Instance.SomethingBothers = yesNoResult;
        yield return StartCoroutine(DoctorWriteNote());
        yield return new WaitForSeconds(pauseAfterAnswer);

        yield return StartCoroutine(Say("Вы знаете какой сейчас год?"));
        yield return StartCoroutine(AskTimedInput("1991"));
        PsychTraitsManager.Instance.YearAnswer = timedResult;
        yield return StartCoroutine(DoctorWriteNote());

        yield return StartCoroutine(Say("А какой сейчас месяц?"));
        yield return StartCoroutine(AskTimedInput("Август"));
        PsychTraitsManager.Instance.MonthAnswer = timedResult;
        yield return StartCoroutine(DoctorWriteNote());

        PsychTraitsManager.Instance.ProcessMemoryAnswers();

        // A wrong answer adds an extra pauseAfterWrongAnswer after the reply; a correct one goes
        // straight on.
        if (PsychTraitsManager.Instance.YearCorrect)
        {
            yield return StartCoroutine(Say("Верно."));
        }
        else
        {
            yield return StartCoroutine(Say("Понятно."));
            yield return new WaitForSeconds(pauseAfterWrongAnswer);
        }

        if (PsychTraitsManager.Instance.MonthCorrect)
        {
            // When the month was correct, the reply depends on whether PsychTraitsManager marked
            // it as given as a number.
            if (PsychTraitsManager.Instance.MonthAnsweredAsNumber)
                yield return StartCoroutine(Say("Да, август — 8-й месяц, правильно."));
            else
                yield return StartCoroutine(Say("Действительно."));
        }
        else
        {
            yield return StartCoroutine(Say("Ладно..."));
            yield return new WaitForSeconds(pauseAfterWrongAnswer);
        }

        yield return StartCoroutine(Say("Сейчас я разложу на стол 15 карточек. Ваша задача — выбрать 5 карт, которые вызывают у вас тревожные чувства."));
        dialoguePanel.SetActive(false);
    }

    /// <summary>
    /// Does not toggle dialoguePanel; each caller shows and hides it around its run of lines.
    /// </summary>
    private IEnumerator Say(string message)
    {
        yield return StartCoroutine(TypeText(doctorText, message));
        yield return new WaitForSeconds(pauseBeforeInput);
    }

    /// <summary>
    /// Listeners are cleared first because AskForFeeling uses the same button, so earlier lambdas
    /// would otherwise also fire. An empty submission is accepted: nameResult stays "" and the flow
    /// continues.
    /// </summary>
    private IEnumerator AskForName()
    {
        inputAnswerPanel.SetActive(true);
        nameInputField.gameObject.SetActive(true);
        nameSubmitButton.gameObject.SetActive(true);
        nameInputField.text = "";
        waitingForName = true;
        nameResult = "";

        nameSubmitButton.onClick.RemoveAllListeners();
        nameSubmitButton.onClick.AddListener(() =>
        {
            nameResult = nameInputField.text;
            waitingForName = false;
        });

        yield return new WaitWhile(() => waitingForName);

        nameInputField.text = "";
        nameInputField.gameObject.SetActive(false);
        nameSubmitButton.gameObject.SetActive(false);
        inputAnswerPanel.SetActive(false);
    }

    /// <summary>
    /// yesNoResult is reset to null, so it stays null until a button is pressed. Either button ends
    /// the wait.
    /// </summary>
    private IEnumerator AskYesNo()
    {
        yesNoPanel.SetActive(true);
        yesButton.gameObject.SetActive(true);
        noButton.gameObject.SetActive(true);
        waitingForYesNo = true;
        yesNoResult = null;

        yesButton.onClick.RemoveAllListeners();
        noButton.onClick.RemoveAllListeners();

        yesButton.onClick.AddListener(() => { yesNoResult = true; waitingForYesNo = false; });
        noButton.onClick.AddListener(() => { yesNoResult = false; waitingForYesNo = false; });

        yield return new WaitWhile(() => waitingForYesNo);

        yesButton.gameObject.SetActive(false);
        noButton.gameObject.SetActive(false);
        yesNoPanel.SetActive(false);
    }

    /// <summary>
    /// TimerCoroutine runs alongside this coroutine, and whichever clears waitingForTimedInput
    /// first decides the result. A submit keeps the typed text; a timeout leaves timedResult empty.
    /// </summary>
    private IEnumerator AskTimedInput(string correctAnswer)
    {
        timedInputPanel.SetActive(true);
        timedInputField.gameObject.SetActive(true);
        timedSubmitButton.gameObject.SetActive(true);
        timerSlider.gameObject.SetActive(true);
        timedInputField.text = "";
        timerSlider.maxValue = timeToAnswer;
        timerSlider.value = timeToAnswer;
        timedExpired = false;
        waitingForTimedInput = true;
        timedResult = "";

        timedSubmitButton.onClick.RemoveAllListeners();
        timedSubmitButton.onClick.AddListener(() =>
        {
            timedResult = timedInputField.text;
            waitingForTimedInput = false;
        });

        // Started without yielding, so the countdown runs while the WaitWhile below polls the
        // flag.
        StartCoroutine(TimerCoroutine());

        yield return new WaitWhile(() => waitingForTimedInput);

        timedInputField.text = "";
        timedInputField.gameObject.SetActive(false);
        timedSubmitButton.gameObject.SetActive(false);
        timerSlider.gameObject.SetActive(false);
        timedInputPanel.SetActive(false);
    }

    /// <summary>
    /// Counts down once per frame from timeToAnswer and drives the slider. It stops early once a
    /// submit clears the flag, which leaves that answer untouched; only a real expiry blanks
    /// timedResult and marks timedExpired.
    /// </summary>
    private IEnumerator TimerCoroutine()
    {
        float timer = timeToAnswer;
        while (timer > 0 && waitingForTimedInput)
        {
            timer -= Time.deltaTime;
            timerSlider.value = timer;
            yield return null;
        }
        if (waitingForTimedInput)
        {
            timedResult = "";
            waitingForTimedInput = false;
            timedExpired = true;
        }
    }

    /// <summary>
    /// Same sequence as AskForName on the same input field and button, so the answer comes back in
    /// nameResult.
    /// </summary>
    private IEnumerator AskForFeeling()
    {
        inputAnswerPanel.SetActive(true);
        nameInputField.gameObject.SetActive(true);
        nameSubmitButton.gameObject.SetActive(true);
        nameInputField.text = "";
        waitingForName = true;
        nameResult = "";

        nameSubmitButton.onClick.RemoveAllListeners();
        nameSubmitButton.onClick.AddListener(() =>
        {
            nameResult = nameInputField.text;
            waitingForName = false;
        });

        yield return new WaitWhile(() => waitingForName);

        nameInputField.text = "";
        nameInputField.gameObject.SetActive(false);
        nameSubmitButton.gameObject.SetActive(false);
        inputAnswerPanel.SetActive(false);
    }

    /// <summary>
    /// Labels and wires as many buttons as there are both buttons and variants, which is at most
    /// four. It reuses waitingForTimedInput and timedResult, so the caller reads the choice from
    /// timedResult. The countdown is a fixed 5 seconds, separate from timeToAnswer, and a timeout
    /// leaves timedResult empty.
    /// </summary>
    private IEnumerator AskDoctorNameTimed()
    {
        doctorNamePanel.SetActive(true);
        if (doctorNameTimerSlider != null)
            doctorNameTimerSlider.gameObject.SetActive(true);

        string[] variants = { "Владислав Геннадьевич", "Геннадий Владиславович", "Владимир Геннадьевич", "Валерий Геннадьевич" };

        for (int i = 0; i < doctorNameButtons.Length && i < variants.Length; i++)
        {
            doctorNameButtons[i].gameObject.SetActive(true);
            var txt = doctorNameButtons[i].GetComponentInChildren<TextMeshProUGUI>();
            if (txt != null) txt.text = variants[i];

            // Copy of the loop index so each lambda keeps its own index. Capturing i directly
            // would share the one loop variable, and every button would then see its final value.
            int capturedIndex = i;
            doctorNameButtons[i].onClick.RemoveAllListeners();
            doctorNameButtons[i].onClick.AddListener(() =>
            {
                timedResult = variants[capturedIndex];
                waitingForTimedInput = false;
            });
        }

        waitingForTimedInput = true;
        timedResult = "";

        float timer = 5f;
        if (doctorNameTimerSlider != null)
        {
            doctorNameTimerSlider.maxValue = timer;
            doctorNameTimerSlider.value = timer;
        }

        while (timer > 0 && waitingForTimedInput)
        {
            timer -= Time.deltaTime;
            if (doctorNameTimerSlider != null)
                doctorNameTimerSlider.value = timer;
            yield return null;
        }

        if (waitingForTimedInput)
        {
            timedResult = "";
            waitingForTimedInput = false;
        }

        doctorNamePanel.SetActive(false);
        if (doctorNameTimerSlider != null)
            doctorNameTimerSlider.gameObject.SetActive(false);
    }

    /// <summary>
    /// Public signals for code outside this flow. Each sets the flag that the matching WaitUntil in
    /// MainFlow is polling.
    /// </summary>
    public void OnTest1Complete()
    {
        test1Completed = true;
    }

    public void OnTest2Complete()
    {
        test2Completed = true;
    }

    public void OnTest3Complete()
    {
        test3Completed = true;
    }

    public void OnPenTaken()
    {
        penTaken = true;
    }
}
