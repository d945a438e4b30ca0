/*
 * Keeps one persistent set of five trait scores, each 0–100, and turns interview answers and three
 * test results into score changes, a text report and a diagnosis. Awake keeps the first instance
 * across scene loads, resets all state through Initialize and fills the card and inkblot tables
 * when the inspector left them empty. Every score change goes through AddScore, which clamps the
 * value and raises OnCriticalReached whenever the result is at or above criticalThreshold. The
 * card, inkblot and clock methods also record what was chosen or a feedback text, which
 * GetFullReport lists later; GetDiagnosis reads only the scores. The public answer fields must be
 * set before ProcessMemoryAnswers or ProcessFinalQuestions is called, because both read them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

/// <summary>
/// Each value becomes a key in the scores dictionary, and TraitToName gives the display text used
/// in logs, the report and the diagnosis.
/// </summary>
public enum PsychTrait { Predator, Disintegration, Phantom, Obsessive, Mirror }

public class PsychTraitsManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; any later instance destroys its own GameObject, so
    /// this stays pointing at that first one.
    /// </summary>
    public static PsychTraitsManager Instance { get; private set; }

    /// <summary>
    /// Range only limits what the inspector accepts; Initialize clamps these values again, so a
    /// value set from code outside 0–100 is still pulled into range.
    /// </summary>
    [Header("Начальные значения (0-100)")]
    [Range(0, 100)] public int startPredator = 20;
    [Range(0, 100)] public int startDisintegration = 20;
    [Range(0, 100)] public int startPhantom = 20;
    [Range(0, 100)] public int startObsessive = 20;
    [Range(0, 100)] public int startMirror = 20;

    /// <summary>
    /// AddScore, RequiresHospitalisation and GetDiagnosis all use this value with the same
    /// comparison: score greater than or equal to it.
    /// </summary>
    [Header("Порог госпитализации")]
    [Range(0, 100)] public int criticalThreshold = 80;

    /// <summary>
    /// Gets one entry per trait in Initialize; until then it is empty, so GetScore returns 0 and
    /// AddScore ignores every change.
    /// </summary>
    private Dictionary<PsychTrait, int> scores = new Dictionary<PsychTrait, int>();

    // Памяти и дополнительные ответы
    private List<string> selectedCards = new List<string>();
    /// <summary>
    /// Stores ready-made lines such as "Карточка 1: ..." built by SelectRorschachAnswer, in
    /// selection order, for the report.
    /// </summary>
    private List<string> selectedRorschachAnswers = new List<string>();
    /// <summary>
    /// An empty string means no clock evaluation has happened yet; GetFullReport prints a
    /// placeholder in that case.
    /// </summary>
    private string lastClockFeedback = "";
    /// <summary>
    /// Overwritten by every EvaluateClockDrawing call; Initialize does not reset these two fields.
    /// </summary>
    private int lastTargetHour = 11;
    private int lastTargetMinute = 10;

    // ========== ОСНОВНЫЕ ВОПРОСЫ ==========
    public string PlayerName = "";
    /// <summary>
    /// Null means the question was not answered, which the report prints separately from yes and
    /// no.
    /// </summary>
    public bool? SomethingBothers = null;      // «Беспокоит ли что-то?»
    public string YearAnswer = "";             // «Вы знаете какой сейчас год?»
    public string MonthAnswer = "";            // «А какой сейчас месяц?»
    public string PlayerFeeling = "";           // «Как вы себя чувствуете?»
    public string RememberedDoctorName = "";   // «Вы, надеюсь, запомнили, как меня зовут?»

    // Проверки правильности — настраивайте под ваш сценарий
    public bool YearCorrect => YearAnswer.Trim() == "1991";
    public bool MonthCorrect
    {
        get
        {
            // Surrounding whitespace is dropped first, so " Август " still counts as correct.
            string ans = MonthAnswer.Trim();
            // An empty or whitespace-only answer is false before any parsing is tried.
            if (string.IsNullOrEmpty(ans)) return false;
            if (ans.Equals("Август", System.StringComparison.OrdinalIgnoreCase)) return true;
            // Any text that int.TryParse reads as 8 is accepted, for example "08" or "+8", as well
            // as the month name in any letter case.
            return int.TryParse(ans, out int num) && num == 8;
        }
    }
    /// <summary>
    /// True for any integer, whether or not it is a valid or correct month, for example "13" or
    /// "-1"; it says nothing about correctness.
    /// </summary>
    public bool MonthAnsweredAsNumber
    {
        get
        {
            string ans = MonthAnswer.Trim();
            if (string.IsNullOrEmpty(ans)) return false;
            return int.TryParse(ans, out _);
        }
    }

    /// <summary>
    /// Letter case is ignored, but the answer is not trimmed, unlike the year and month checks, so
    /// extra spaces around the name make this false.
    /// </summary>
    public bool DoctorNameCorrect => RememberedDoctorName.Equals("Владислав Геннадьевич", System.StringComparison.OrdinalIgnoreCase);

    // ========== САМОКОНТРОЛЬ ==========
    [Header("Самоконтроль")]
    [Range(0, 100)] public float selfControl = 100f;
    public float selfControlDecayRate = 2f;      // в секунду
    public float suppressionCost = 25f;           // стоимость однократного использования
    public float suppressionDuration = 6f;        // время действия (сек)
    public bool isSuppressed = false;

    /// <summary>
    /// AddScore invokes this on every call that leaves a score at or above the threshold, not only
    /// on the first crossing, so subscribers can get the same trait many times.
    /// </summary>
    public System.Action<PsychTrait> OnCriticalReached;

    // ========== ДАННЫЕ ТЕСТОВ (для редактирования в инспекторе) ==========
    [System.Serializable]
    public struct CardEffect
    {
        /// <summary>
        /// One card choice: SelectCard applies primaryChange and then secondaryChange through
        /// AddScore, and either change may be negative.
        /// </summary>
        public string cardName;
        public PsychTrait primaryTrait;
        public int primaryChange;
        public PsychTrait secondaryTrait;
        public int secondaryChange;
    }
    /// <summary>
    /// Fifteen slots match the indices FillTestData writes; SelectCard checks indices against the
    /// real length, so an inspector-resized array still works there.
    /// </summary>
    public CardEffect[] allCards = new CardEffect[15];

    /// <summary>
    /// scoreChange is passed to AddScore unchanged, so a negative value lowers the trait.
    /// </summary>
    [System.Serializable]
    public struct RorschachAnswer
    {
        public string answerText;
        public PsychTrait affectedTrait;
        public int scoreChange;
    }
    /// <summary>
    /// SelectRorschachAnswer picks an entry from options by the answer index it receives.
    /// </summary>
    [System.Serializable]
    public struct RorschachImage
    {
        public Sprite inkblot;
        public RorschachAnswer[] options;
    }
    /// <summary>
    /// FillTestData replaces this array with a new one whenever it is null or its length is not
    /// exactly 10.
    /// </summary>
    public RorschachImage[] rorschachImages = new RorschachImage[10];

    // ========== ИНИЦИАЛИЗАЦИЯ ==========
    private void Awake()
    {
        // Only the first instance initializes; a duplicate is destroyed together with its
        // inspector values, so scene copies cannot reset the running scores.
        if (Instance == null)
        {
            Instance = this;
            // Keeping the object across scene loads lets scores, answers and test records carry
            // over between scenes.
            DontDestroyOnLoad(gameObject);
            // Initialize sets up scores and clears records; FillTestData only touches the card and
            // inkblot tables, so the two do not depend on each other.
            Initialize();
            FillTestData();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Can be called again to restart: scores go back to the start values, and answers, records and
    /// self-control are reset, while the card tables, inkblot tables and last clock targets are
    /// left as they are.
    /// </summary>
    public void Initialize()
    {
        scores[PsychTrait.Predator] = startPredator;
        scores[PsychTrait.Disintegration] = startDisintegration;
        scores[PsychTrait.Phantom] = startPhantom;
        scores[PsychTrait.Obsessive] = startObsessive;
        scores[PsychTrait.Mirror] = startMirror;
        // Clamps each start value, so startPredator = 120 becomes 100. The keys are copied with
        // ToList first so the loop does not enumerate the dictionary it is writing to.
        foreach (var key in scores.Keys.ToList())
            scores[key] = Mathf.Clamp(scores[key], 0, 100);

        // Clearing the records here keeps a restarted session's report from listing the earlier
        // cards and inkblot answers.
        selectedCards.Clear();
        selectedRorschachAnswers.Clear();
        lastClockFeedback = "";

        PlayerName = "";
        SomethingBothers = null;
        YearAnswer = "";
        MonthAnswer = "";
        PlayerFeeling = "";
        RememberedDoctorName = "";
        selfControl = 100f;
        isSuppressed = false;
    }

    // ========== ОБРАБОТКА ВОПРОСОВ ==========

    /// <summary>
    /// Вызвать после ответов на год и месяц.
    /// Ошибка — Разрыв +10 за каждый неправильный ответ.
    /// </summary>
    public void ProcessMemoryAnswers()
    {
        // Empty answers count as wrong, so two blank answers add 20, taking Disintegration from 20
        // to 40. Each call applies the penalties again.
        if (!YearCorrect)
            AddScore(PsychTrait.Disintegration, 10);
        if (!MonthCorrect)
            AddScore(PsychTrait.Disintegration, 10);
    }

    /// <summary>
    /// Вызвать после ответа на «Вы, надеюсь, запомнили, как меня зовут?»
    /// Правильно — Разрыв -5; Неправильно — Разрыв +15.
    /// </summary>
    public void ProcessFinalQuestions()
    {
        // For example, Disintegration at 40 drops to 35 on a correct name and rises to 55 on a
        // wrong one.
        if (!DoctorNameCorrect)
            AddScore(PsychTrait.Disintegration, 15);
        else
            AddScore(PsychTrait.Disintegration, -5);
    }

    // ========== ЗАПОЛНЕНИЕ ТЕСТОВЫХ ДАННЫХ ==========
    private void FillTestData()
    {
        // Тест 1: Карточки (ровно 15)
        if (allCards == null || allCards.Length == 0) allCards = new CardEffect[15];
        // Whether to fill depends only on slot 0's name. If the inspector set it, all 15 entries
        // are kept; if it is empty, all 15 are overwritten.
        if (allCards.Length > 0 && string.IsNullOrEmpty(allCards[0].cardName))
        {
            // Every default card raises its primary trait by 15 and moves a different secondary
            // trait by 5 up or down.
            allCards[0] = new CardEffect { cardName = "Оскал хищника", primaryTrait = PsychTrait.Predator, primaryChange = 15, secondaryTrait = PsychTrait.Mirror, secondaryChange = -5 };
            allCards[1] = new CardEffect { cardName = "Разбитое отражение", primaryTrait = PsychTrait.Mirror, primaryChange = 15, secondaryTrait = PsychTrait.Disintegration, secondaryChange = 5 };
            allCards[2] = new CardEffect { cardName = "Чужие руки", primaryTrait = PsychTrait.Phantom, primaryChange = 15, secondaryTrait = PsychTrait.Obsessive, secondaryChange = -5 };
            allCards[3] = new CardEffect { cardName = "Идеальный порядок", primaryTrait = PsychTrait.Obsessive, primaryChange = 15, secondaryTrait = PsychTrait.Phantom, secondaryChange = -5 };
            allCards[4] = new CardEffect { cardName = "Стены с глазами", primaryTrait = PsychTrait.Disintegration, primaryChange = 15, secondaryTrait = PsychTrait.Mirror, secondaryChange = 5 };
            allCards[5] = new CardEffect { cardName = "Тень без хозяина", primaryTrait = PsychTrait.Phantom, primaryChange = 15, secondaryTrait = PsychTrait.Disintegration, secondaryChange = 5 };
            allCards[6] = new CardEffect { cardName = "Лабиринт разума", primaryTrait = PsychTrait.Disintegration, primaryChange = 15, secondaryTrait = PsychTrait.Obsessive, secondaryChange = 5 };
            allCards[7] = new CardEffect { cardName = "Двойники", primaryTrait = PsychTrait.Mirror, primaryChange = 15, secondaryTrait = PsychTrait.Phantom, secondaryChange = 5 };
            allCards[8] = new CardEffect { cardName = "Искушение", primaryTrait = PsychTrait.Predator, primaryChange = 15, secondaryTrait = PsychTrait.Obsessive, secondaryChange = -5 };
            allCards[9] = new CardEffect { cardName = "Обратное время", primaryTrait = PsychTrait.Phantom, primaryChange = 15, secondaryTrait = PsychTrait.Predator, secondaryChange = -5 };
            allCards[10] = new CardEffect { cardName = "Многоглазый", primaryTrait = PsychTrait.Disintegration, primaryChange = 15, secondaryTrait = PsychTrait.Predator, secondaryChange = 5 };
            allCards[11] = new CardEffect { cardName = "Скованность", primaryTrait = PsychTrait.Obsessive, primaryChange = 15, secondaryTrait = PsychTrait.Predator, secondaryChange = -5 };
            allCards[12] = new CardEffect { cardName = "Маска", primaryTrait = PsychTrait.Predator, primaryChange = 15, secondaryTrait = PsychTrait.Disintegration, secondaryChange = 5 };
            allCards[13] = new CardEffect { cardName = "Чужое лицо", primaryTrait = PsychTrait.Mirror, primaryChange = 15, secondaryTrait = PsychTrait.Obsessive, secondaryChange = 5 };
            allCards[14] = new CardEffect { cardName = "Зыбкий мир", primaryTrait = PsychTrait.Phantom, primaryChange = 15, secondaryTrait = PsychTrait.Mirror, secondaryChange = 5 };
        }

        // Тест 2: Роршах (10 карточек)
        if (rorschachImages == null || rorschachImages.Length != 10)
            rorschachImages = new RorschachImage[10];

        // The replacement above always leaves exactly 10 entries, so this check always passes
        // here.
        if (rorschachImages.Length > 0)
        {
            // Whether to fill depends only on image 0 having options; when it has none, all ten
            // entries are rebuilt. The entries built here set only options, so inkblot stays
            // unset.
            if (rorschachImages[0].options == null || rorschachImages[0].options.Length == 0)
            {
                // 0 – Бабочка
                rorschachImages[0] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Военная эмблема", affectedTrait = PsychTrait.Predator, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Обрушающие скалы", affectedTrait = PsychTrait.Phantom, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Летучая мышь", affectedTrait = PsychTrait.Disintegration, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Два человека", affectedTrait = PsychTrait.Mirror, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Тазовые кости", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Клешни краба", affectedTrait = PsychTrait.Predator, scoreChange = 10 }
                    }
                };
                // 1 – Клоуны
                rorschachImages[1] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Раздавленное насекомое", affectedTrait = PsychTrait.Disintegration, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Два слона", affectedTrait = PsychTrait.Mirror, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Два клоуна", affectedTrait = PsychTrait.Mirror, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Два медведя", affectedTrait = PsychTrait.Predator, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Взрывающаяся бомба", affectedTrait = PsychTrait.Disintegration, scoreChange = 15 },
                        new RorschachAnswer { answerText = "Черное с красным", affectedTrait = PsychTrait.Predator, scoreChange = 5 }
                    }
                };
                // 2 – Две фигуры
                rorschachImages[2] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Две птицы", affectedTrait = PsychTrait.Phantom, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Два человека", affectedTrait = PsychTrait.Disintegration, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Красочная бабочка", affectedTrait = PsychTrait.Obsessive, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Пятна крови", affectedTrait = PsychTrait.Predator, scoreChange = 15 },
                        new RorschachAnswer { answerText = "Обезьяны", affectedTrait = PsychTrait.Mirror, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Красный галстук-бабочка", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 }
                    }
                };
                // 3 – Буквы
                rorschachImages[3] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Голова животного", affectedTrait = PsychTrait.Predator, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Легкие и грудная клетка", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Грязные разводы", affectedTrait = PsychTrait.Phantom, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Пара ботинок", affectedTrait = PsychTrait.Mirror, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Шкура животного", affectedTrait = PsychTrait.Disintegration, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Человек в шубе", affectedTrait = PsychTrait.Mirror, scoreChange = 5 }
                    }
                };
                // 4 – Кадавр
                rorschachImages[4] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Голова крокодила", affectedTrait = PsychTrait.Predator, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Ноги", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Танцовщица", affectedTrait = PsychTrait.Phantom, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Черные облака", affectedTrait = PsychTrait.Disintegration, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Бабочка", affectedTrait = PsychTrait.Obsessive, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Летучая мышь", affectedTrait = PsychTrait.Phantom, scoreChange = -5 }
                    }
                };
                // 5 – Мох
                rorschachImages[5] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Органы", affectedTrait = PsychTrait.Disintegration, scoreChange = 15 },
                        new RorschachAnswer { answerText = "Меховой ковёр", affectedTrait = PsychTrait.Mirror, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Черепаха", affectedTrait = PsychTrait.Phantom, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Языческий идол", affectedTrait = PsychTrait.Predator, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Серое пятно", affectedTrait = PsychTrait.Phantom, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Две короны", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 }
                    }
                };
                // 6 – Грязный снег
                rorschachImages[6] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Дым", affectedTrait = PsychTrait.Phantom, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Часть тела", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Подставка", affectedTrait = PsychTrait.Mirror, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Две головы", affectedTrait = PsychTrait.Disintegration, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Хвосты ягнят", affectedTrait = PsychTrait.Phantom, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Грязный снег", affectedTrait = PsychTrait.Predator, scoreChange = 10 }
                    }
                };
                // 7 – Цветы и лед
                rorschachImages[7] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Цветы", affectedTrait = PsychTrait.Obsessive, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Краб", affectedTrait = PsychTrait.Predator, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Цветной герб", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Огонь и лед", affectedTrait = PsychTrait.Disintegration, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Два животных", affectedTrait = PsychTrait.Mirror, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Части тела", affectedTrait = PsychTrait.Disintegration, scoreChange = 15 }
                    }
                };
                // 8 – Пятна цветы
                rorschachImages[8] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Человек", affectedTrait = PsychTrait.Mirror, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Ничего", affectedTrait = PsychTrait.Phantom, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Пятна крови", affectedTrait = PsychTrait.Predator, scoreChange = 15 },
                        new RorschachAnswer { answerText = "Два животных", affectedTrait = PsychTrait.Disintegration, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Киты на черепахе", affectedTrait = PsychTrait.Phantom, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Насекомое", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 }
                    }
                };
                // 9 – Цветное
                rorschachImages[9] = new RorschachImage
                {
                    options = new[]
                    {
                        new RorschachAnswer { answerText = "Ничего", affectedTrait = PsychTrait.Phantom, scoreChange = -5 },
                        new RorschachAnswer { answerText = "Динозавр", affectedTrait = PsychTrait.Predator, scoreChange = 10 },
                        new RorschachAnswer { answerText = "Ад", affectedTrait = PsychTrait.Disintegration, scoreChange = 15 },
                        new RorschachAnswer { answerText = "Резня", affectedTrait = PsychTrait.Predator, scoreChange = 15 },
                        new RorschachAnswer { answerText = "Уровень 10", affectedTrait = PsychTrait.Obsessive, scoreChange = 5 },
                        new RorschachAnswer { answerText = "Демоны", affectedTrait = PsychTrait.Disintegration, scoreChange = 15 }
                    }
                };
            }
        }
    }

    // ========== БАЗОВЫЕ МЕТОДЫ ==========
    public void AddScore(PsychTrait trait, int amount)
    {
        // Only happens before Initialize has filled the dictionary; the change is dropped without
        // a log.
        if (!scores.ContainsKey(trait)) return;
        scores[trait] += amount;
        // Keeps every score in 0–100, for example 95 + 15 gives 100 and 3 − 5 gives 0.
        scores[trait] = Mathf.Clamp(scores[trait], 0, 100);
        // The "+" prefix is added for zero and positive amounts; negative amounts already carry
        // their minus sign.
        Debug.Log($"[PsychTraits] {TraitToName(trait)}: {scores[trait]} ({(amount >= 0 ? "+" : "")}{amount})");
        // The clamped value is tested. With a threshold of 80, 75 + 10 → 85 fires the event, and a
        // later 90 − 5 → 85 fires it again.
        if (scores[trait] >= criticalThreshold)
        {
            Debug.LogWarning($"КРИТИЧЕСКИЙ УРОВЕНЬ! {TraitToName(trait)} достиг {scores[trait]}. Госпитализация.");
            OnCriticalReached?.Invoke(trait);
        }
    }

    /// <summary>
    /// Returns 0 for a trait without an entry, which only happens before Initialize.
    /// </summary>
    public int GetScore(PsychTrait trait) => scores.ContainsKey(trait) ? scores[trait] : 0;

    public List<PsychTrait> GetDominantTraits()
    {
        // Ties return every trait sharing the highest score; with all five at 20 the list holds
        // all five.
        int max = scores.Values.Max();
        return scores.Where(pair => pair.Value == max).Select(pair => pair.Key).ToList();
    }

    /// <summary>
    /// Uses the same at-or-above comparison as AddScore, so a score exactly equal to the threshold
    /// counts.
    /// </summary>
    public bool RequiresHospitalisation() => scores.Values.Any(v => v >= criticalThreshold);

    // ========== ТЕСТ 1: КАРТОЧКИ ==========
    public void SelectCard(int cardIndex)
    {
        // An out-of-range index is ignored: nothing is recorded and no score changes.
        if (cardIndex < 0 || cardIndex >= allCards.Length) return;
        var card = allCards[cardIndex];
        // The name is appended on each call, so picking the same card twice lists it twice and
        // applies its effects twice.
        selectedCards.Add(card.cardName);
        AddScore(card.primaryTrait, card.primaryChange);
        // The secondary change is applied after the primary one, and each call can raise
        // OnCriticalReached on its own.
        AddScore(card.secondaryTrait, card.secondaryChange);
    }

    // ========== ТЕСТ 2: РОРШАХ ==========
    public void SelectRorschachAnswer(int imageIndex, int answerIndex)
    {
        // Both indices are checked, and an invalid one leaves records and scores unchanged.
        if (imageIndex < 0 || imageIndex >= rorschachImages.Length) return;
        var img = rorschachImages[imageIndex];
        if (answerIndex < 0 || answerIndex >= img.options.Length) return;
        var ans = img.options[answerIndex];
        // The record numbers images from 1; with the default data, image 0 and answer 2 give
        // "Карточка 1: Летучая мышь" and Disintegration −5.
        selectedRorschachAnswers.Add($"Карточка {imageIndex + 1}: {ans.answerText}");
        AddScore(ans.affectedTrait, ans.scoreChange);
    }

    // ========== ТЕСТ 3: ЧАСЫ ==========
    public void EvaluateClockDrawing(
        float circleDeviation, float digitScatter,
        float hourHandAngle, float minuteHandAngle,
        int targetHour, int targetMinute, int attempts,
        float diameterPercent)
    {
        lastTargetHour = targetHour;
        lastTargetMinute = targetMinute;

        // The hour hand moves 30° per hour plus 0.5° per minute, and the minute hand 6° per
        // minute. For 11:10 that gives 335° and 60°; hours 12 and 0 both map to 0°.
        float correctHourAngle = (targetHour % 12) * 30f + targetMinute * 0.5f;
        float correctMinuteAngle = targetMinute * 6f;

        // The shape measures are scaled and rounded to points, for example circleDeviation 0.37 →
        // 7.4 → 7 and digitScatter 0.6 → 9.
        int penaltyCircle = Mathf.RoundToInt(circleDeviation * 20);
        int penaltyDigits = Mathf.RoundToInt(digitScatter * 15);

        // Folds the difference into 0–180° so it is the shorter way round. A hand at 10° against
        // 335° gives 325, which becomes 35.
        float hourDiff = Mathf.Abs(hourHandAngle - correctHourAngle) % 360;
        if (hourDiff > 180) hourDiff = 360 - hourDiff;
        float minuteDiff = Mathf.Abs(minuteHandAngle - correctMinuteAngle) % 360;
        if (minuteDiff > 180) minuteDiff = 360 - minuteDiff;
        // The summed error earns 5 points per 30°, rounded. For example 35° + 20° = 55° → 1.83 → 2
        // → 10 points.
        int penaltyTime = Mathf.RoundToInt((hourDiff + minuteDiff) / 30f) * 5;

        int penaltyDiameter = 0;
        // Diameters from 40% to 60% inclusive cost nothing. Outside that band it costs 5 points
        // per 5 percentage points, rounded: 30% → 10 points, and 72% → 2.4 → 2 → 10 points.
        if (diameterPercent < 40f) penaltyDiameter = Mathf.RoundToInt((40f - diameterPercent) / 5f) * 5;
        else if (diameterPercent > 60f) penaltyDiameter = Mathf.RoundToInt((diameterPercent - 60f) / 5f) * 5;

        // The first attempt is free and zero or negative counts give 0, so 3 attempts cost 10
        // points.
        int penaltyAttempts = Mathf.Max(0, attempts - 1) * 5;

        // All four calls run even when a penalty is 0. A zero call still raises OnCriticalReached
        // if that trait is already at the threshold.
        AddScore(PsychTrait.Disintegration, penaltyCircle + penaltyDiameter);
        AddScore(PsychTrait.Obsessive, penaltyDigits + penaltyAttempts);
        AddScore(PsychTrait.Phantom, penaltyTime);
        // The Mirror penalty needs scatter above 1.0, while the feedback line about digits appears
        // above 0.1.
        if (digitScatter > 1.0f) AddScore(PsychTrait.Mirror, 10);

        // The feedback uses the same inputs, but its wording bands are separate from the penalty
        // formulas above.
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Результат теста рисования часов:");
        // Circle wording bands: below 0.2, below 0.5, below 0.8, and everything else.
        if (circleDeviation < 0.2f) sb.AppendLine("• Круг почти идеальный – твёрдая рука.");
        else if (circleDeviation < 0.5f) sb.AppendLine("• Круг слегка неровный – допустимая погрешность.");
        else if (circleDeviation < 0.8f) sb.AppendLine("• Круг заметно искажён, возможен тремор.");
        else sb.AppendLine("• Круг крайне деформирован – выраженная моторная нестабильность.");

        if (diameterPercent < 40f) sb.AppendLine($"• Диаметр циферблата ({diameterPercent:F0}%) слишком мал.");
        else if (diameterPercent > 60f) sb.AppendLine($"• Диаметр циферблата ({diameterPercent:F0}%) слишком велик.");
        else sb.AppendLine($"• Диаметр циферблата ({diameterPercent:F0}%) в норме.");

        // Any count other than exactly 1 uses the "attempts needed" wording.
        if (attempts == 1) sb.AppendLine("• Круг замкнут с первой попытки.");
        else sb.AppendLine($"• Потребовалось {attempts} попыток, чтобы замкнуть круг.");

        // The time counts as right only when both hands are within 5°; otherwise each hand that is
        // off by 5° or more gets its own line.
        if (hourDiff < 5f && minuteDiff < 5f)
            sb.AppendLine($"• Стрелки указывают верное время ({targetHour}:{targetMinute:D2}).");
        else
        {
            if (hourDiff >= 5f) sb.AppendLine($"• Часовая стрелка отклонена на {hourDiff:F1}° от {targetHour} часов.");
            if (minuteDiff >= 5f) sb.AppendLine($"• Минутная стрелка отклонена на {minuteDiff:F1}° от {targetMinute} минут.");
        }
        if (digitScatter > 0.1f) sb.AppendLine("• Цифры расставлены с ошибками.");
        // Replaces the previous feedback, so only the latest evaluation reaches the report.
        lastClockFeedback = sb.ToString();
    }

    public string GetClockFeedback() => lastClockFeedback;

    // ========== ИТОГОВЫЙ ОТЧЁТ ==========
    public string GetFullReport()
    {
        // Sections go in a fixed order: interview, three tests, final questions, then scores.
        var sb = new StringBuilder();
        sb.AppendLine("========== ОТЧЁТ ==========");
        sb.AppendLine();
        sb.AppendLine("Первичный опрос:");
        sb.AppendLine($"  Пациент: {(string.IsNullOrEmpty(PlayerName) ? "(не представился)" : PlayerName)}");
        // A null answer is printed as "no answer" rather than as no.
        if (SomethingBothers.HasValue)
            sb.AppendLine($"  Беспокоит ли что-то: {(SomethingBothers.Value ? "Да" : "Нет")}");
        else
            sb.AppendLine("  Беспокоит ли что-то: (нет ответа)");
        // The label asks whether the patient mixes up years, so a correct answer prints "нет" and
        // a wrong one prints "да"; the month line works the same way.
        sb.AppendLine($"  Путает года: \"{YearAnswer}\" ({(YearCorrect ? "нет" : "да")})");
        sb.AppendLine($"  Путает месяца: \"{MonthAnswer}\" ({(MonthCorrect ? "нет" : "да")})");

        sb.AppendLine();
        sb.AppendLine("Тест 1 — Выбор карточек:");
        // Cards are numbered from 1 in the order they were picked, duplicates included.
        if (selectedCards.Count > 0)
            for (int i = 0; i < selectedCards.Count; i++)
                sb.AppendLine($"  {i + 1}. {selectedCards[i]}");
        else
            sb.AppendLine("  (не выбрано)");

        sb.AppendLine();
        sb.AppendLine("Тест 2 — Пятна Роршаха:");
        if (selectedRorschachAnswers.Count > 0)
            foreach (var ans in selectedRorschachAnswers)
                sb.AppendLine($"  • {ans}");
        else
            sb.AppendLine("  (не пройден)");

        sb.AppendLine();
        sb.AppendLine("Тест 3 — Рисунок часов:");
        // Append rather than AppendLine, because the stored feedback already ends with a line
        // break from its last AppendLine.
        if (!string.IsNullOrEmpty(lastClockFeedback))
            sb.Append(lastClockFeedback);
        else
            sb.AppendLine("  (не выполнен)");

        sb.AppendLine();
        sb.AppendLine("Финальные вопросы:");
        sb.AppendLine($"  Самочувствие: \"{PlayerFeeling}\"");
        sb.AppendLine($"  Имя врача: \"{RememberedDoctorName}\" ({(DoctorNameCorrect ? "верно" : "неверно")})");

        sb.AppendLine();
        sb.AppendLine("========== ИТОГОВЫЕ БАЛЛЫ ==========");
        // Enum.GetValues lists every trait in declaration order, and GetScore gives 0 to any trait
        // without an entry.
        foreach (PsychTrait t in System.Enum.GetValues(typeof(PsychTrait)))
            sb.AppendLine($"{TraitToName(t)}: {GetScore(t)}");
        sb.AppendLine();
        return sb.ToString();
    }

    /// <summary>
    /// Checks in order: any critical trait means hospitalisation; otherwise all scores at or below
    /// 30 give the healthy text; otherwise the dominant traits are named.
    /// </summary>
    public string GetDiagnosis()
    {
        if (RequiresHospitalisation())
        {
            // Every trait at or above the threshold is named, joined with " + ".
            var criticalTraits = scores.Where(p => p.Value >= criticalThreshold).Select(p => p.Key).ToList();
            string critNames = string.Join(" + ", criticalTraits.Select(t => TraitToName(t)));
            return $"ГОСПИТАЛИЗАЦИЯ: выраженное {critNames}. Порог {criticalThreshold} превышен.";
        }
        // With all five at the default 20 this returns the healthy text, but a single score of 31
        // moves on to the dominant traits.
        if (scores.Values.All(v => v <= 30))
            return "Диагноз: психически здоров. Примечание: возможна симуляция.";
        // Tied leaders are all named with " и ", so Predator and Mirror both at 45 give two names.
        var dominant = GetDominantTraits();
        string dom = string.Join(" и ", dominant.Select(t => TraitToName(t)));
        return $"Состояние стабильное. Доминирующие черты: {dom}. Рекомендовано амбулаторное наблюдение.";
    }

    /// <summary>
    /// The default arm returns the enum's own text for values outside the five named ones, for
    /// example (PsychTrait)7 gives "7".
    /// </summary>
    public static string TraitToName(PsychTrait trait) => trait switch
    {
        PsychTrait.Predator => "Диссоциальное расстройство личности",
        PsychTrait.Disintegration => "Параноидная шизофрения / когнитивные нарушения",
        PsychTrait.Phantom => "Дереализация / Деперсонализация",
        PsychTrait.Obsessive => "Обсессивно-компульсивное расстройство",
        PsychTrait.Mirror => "Синдром Капгра / Фреголи",
        _ => trait.ToString()
    };
}
