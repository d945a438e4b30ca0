using System.Reflection;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Builds each scene in code as the inspector would have set it up: objects named after the field
/// that holds them, plain placeholders for art and sounds.
/// </summary>
public static class Scenes
{
    public static void Register()
    {
        Engine.RegisterScene("menu", BuildMenu);
        Engine.RegisterScene("game", BuildGame);
        Engine.RegisterScene("DropdownSample", BuildDropdownSample);
    }

    static void BuildMenu()
    {
        Transform canvas = CanvasRoot();
        Menu menu = Root<Menu>("Menu");
        menu.sceneToLoad = "game";
        menu.warningPanel = Panel("warningPanel", canvas);
        menu.loadingSlider = NewSlider("loadingSlider", canvas);
        menu.loadingText = Ui<Text>("loadingText", canvas);
        var buttonSound = new AudioClip("buttonSound");
        Button start = NewButton("startButton", canvas, "Начать");
        start.onClick.AddPersistentListener(menu.StartGame);
        Button settings = NewButton("settingsButton", canvas, "Настройки");
        settings.onClick.AddPersistentListener(menu.SettingsGame);
        Button exit = NewButton("exitButton", canvas, "Выход");
        exit.onClick.AddPersistentListener(menu.ExitGame);
        foreach (Button b in new[] { start, settings, exit })
            b.gameObject.AddComponent<ButtonSound>().clickSound = buttonSound;

        menu.settingsPanel = Panel("settingsPanel", canvas);
        menu.settingsPanel.SetActive(false);
        var volume = menu.settingsPanel.AddComponent<MasterVolumeMixer>();
        volume.audioMixer = new AudioMixer("masterMixer", "MasterVolume");
        volume.masterSlider = NewSlider("masterSlider", menu.settingsPanel.transform);
    }

    static void BuildGame()
    {
        Root<PsychTraitsManager>("PsychTraitsManager");

        SabotageManager sabotage = Root<SabotageManager>("SabotageManager");
        sabotage.effectSong = Source(Obj("effectSong", sabotage.transform), "effectSong");
        sabotage.predatorEffect = Obj("predatorEffect", sabotage.transform);
        sabotage.disintegrationEffect = Obj("disintegrationEffect", sabotage.transform);
        sabotage.phantomEffect = Obj("phantomEffect", sabotage.transform);
        sabotage.obsessiveEffect = Obj("obsessiveEffect", sabotage.transform);
        sabotage.mirrorEffect = Obj("mirrorEffect", sabotage.transform);
        var disturbing = Obj("DisturbingObject", sabotage.disintegrationEffect.transform).AddComponent<DisturbingObject>();
        disturbing.gameObject.AddComponent<BoxCollider>();
        disturbing.clickSound = new AudioClip("disturbingClick");
        disturbing.destroySound = new AudioClip("disturbingDestroy");

        // Created before the panels' scripts, so its Start switches them off before theirs can run.
        GameFlowManager flow = Root<GameFlowManager>("GameFlowManager");
        flow.introCamera = Root<CinemachineCamera>("introCamera");
        flow.playerCamera = Root<CinemachineCamera>("playerCamera");
        flow.testCamera = Root<CinemachineCamera>("testCamera");
        flow.doctorAnimator = Root<Animator>("doctorAnimator");

        var cameraRotate = Root<CameraRotate>("cameraRotate");
        cameraRotate.gameObject.AddComponent<Camera>();
        cameraRotate.transform.position = new Vector3(0, 1.5f, 0);

        Transform canvas = CanvasRoot();
        flow.introPanel = Panel("introPanel", canvas);
        flow.introText = Label("introText", flow.introPanel.transform);
        flow.instructionPanel = Panel("instructionPanel", canvas);
        flow.dialoguePanel = Panel("dialoguePanel", canvas);
        flow.doctorText = Label("doctorText", flow.dialoguePanel.transform);

        flow.inputAnswerPanel = Panel("inputAnswerPanel", canvas);
        flow.nameInputField = Ui<TMP_InputField>("nameInputField", flow.inputAnswerPanel.transform);
        flow.nameSubmitButton = NewButton("nameSubmitButton", flow.inputAnswerPanel.transform, "OK");

        flow.yesNoPanel = Panel("yesNoPanel", canvas);
        flow.yesButton = NewButton("yesButton", flow.yesNoPanel.transform, "Да");
        flow.noButton = NewButton("noButton", flow.yesNoPanel.transform, "Нет");

        flow.timedInputPanel = Panel("timedInputPanel", canvas);
        flow.timedInputField = Ui<TMP_InputField>("timedInputField", flow.timedInputPanel.transform);
        flow.timedSubmitButton = NewButton("timedSubmitButton", flow.timedInputPanel.transform, "OK");
        flow.timerSlider = NewSlider("timerSlider", flow.timedInputPanel.transform);

        flow.doctorCommentPanel = Panel("doctorCommentPanel", canvas);
        flow.doctorCommentText = Label("doctorCommentText", flow.doctorCommentPanel.transform);

        flow.doctorNamePanel = Panel("doctorNamePanel", canvas);
        flow.doctorNameButtons = NewButtons("doctorNameButtons", 4, flow.doctorNamePanel.transform, i => "");
        flow.doctorNameTimerSlider = NewSlider("doctorNameTimerSlider", flow.doctorNamePanel.transform);

        flow.cardTestPanel = Panel("cardTestPanel", canvas);
        var cards = flow.cardTestPanel.AddComponent<CardSelectionUI>();
        cards.cardButtons = NewButtons("cardButtons", 15, flow.cardTestPanel.transform, i => $"{i + 1}");
        cards.confirmButton = NewButton("confirmButton", flow.cardTestPanel.transform, "Подтвердить");
        cards.selectionCounter = Label("selectionCounter", flow.cardTestPanel.transform);

        flow.rorschachTestPanel = Panel("rorschachTestPanel", canvas);
        var inkblots = flow.rorschachTestPanel.AddComponent<RorschachTestUI>();
        inkblots.doctorAnimator = flow.doctorAnimator;
        inkblots.cameraRotate = cameraRotate;
        inkblots.Cards = Obj("Cards");
        inkblots.Cards.SetActive(false);
        inkblots.cardObjects = new GameObject[10];
        for (int i = 0; i < 10; i++)
            inkblots.cardObjects[i] = Obj($"cardObjects[{i}]", inkblots.Cards.transform);
        inkblots.cardHolder = Obj("cardHolder").transform;
        inkblots.cardHolder.position = new Vector3(0, 1.2f, 0.7f);
        inkblots.emptyCardObject = Obj("emptyCardObject");
        inkblots.emptyCardObject.SetActive(false);
        inkblots.answersPanel = Panel("answersPanel", flow.rorschachTestPanel.transform);
        inkblots.answerButtons = NewButtons("answerButtons", 6, inkblots.answersPanel.transform, i => "");
        inkblots.progressText = Label("progressText", flow.rorschachTestPanel.transform);

        flow.clockTestPanel = Panel("clockTestPanel", canvas);
        var clock = flow.clockTestPanel.AddComponent<ClockDrawingUI>();
        clock.drawingCanvas = Ui<DrawingCanvas>("drawingCanvas", flow.clockTestPanel.transform);
        clock.drawingCanvas.transform.position = new Vector3(225, 300, 0);
        clock.instructionText = Label("instructionText", flow.clockTestPanel.transform);
        clock.finishButton = NewButton("finishButton", flow.clockTestPanel.transform, "Завершить");

        flow.diagnosisPanel = Panel("diagnosisPanel", canvas);
        var diagnosis = flow.diagnosisPanel.AddComponent<DiagnosisUI>();
        diagnosis.diagnosisText = Label("diagnosisText", flow.diagnosisPanel.transform);
        diagnosis.detailsText = Label("detailsText", flow.diagnosisPanel.transform);
        Button menuButton = NewButton("menuButton", flow.diagnosisPanel.transform, "В меню");
        menuButton.onClick.AddPersistentListener(menuButton.gameObject.AddComponent<GoMenu>().gMenu);

        var sliders = Panel("TraitSlidersUI", canvas).AddComponent<TraitSlidersUI>();
        sliders.predatorSlider = NewSlider("predatorSlider", sliders.transform);
        sliders.disintegrationSlider = NewSlider("disintegrationSlider", sliders.transform);
        sliders.phantomSlider = NewSlider("phantomSlider", sliders.transform);
        sliders.obsessiveSlider = NewSlider("obsessiveSlider", sliders.transform);
        sliders.mirrorSlider = NewSlider("mirrorSlider", sliders.transform);

        // Drawn last, over every panel.
        flow.fadePanel = Panel("fadePanel", canvas);
        flow.fadePanel.AddComponent<Image>().color = Color.black;

        GameObject hand = Obj("hand");
        hand.tag = "Hand";
        hand.AddComponent<HandController>();
        Trigger(hand, new Vector3(0, 1, 0.2f));
        flow.penObject = Obj("penObject");
        flow.penObject.AddComponent<Pen>();
        Trigger(flow.penObject, new Vector3(0.3f, 1, 0.8f));
        GameObject cup = Obj("cup");
        cup.AddComponent<CupTouchSound>().kruzkazong = Source(cup, "cupSound");
        Trigger(cup, new Vector3(-0.3f, 1, 0.8f));

        var clicks = Root<ButtonClickSound>("ButtonClickSound");
        clicks.clickSound = new AudioClip("click");
        clicks.excludedButtons = new[] { menuButton };
    }

    static void BuildDropdownSample()
    {
        Transform canvas = CanvasRoot();
        DropdownSample sample = Root<DropdownSample>("DropdownSample");
        var plain = Ui<TMP_Dropdown>("dropdownWithoutPlaceholder", canvas);
        var withPlaceholder = Ui<TMP_Dropdown>("dropdownWithPlaceholder", canvas);
        withPlaceholder.placeholder = Label("placeholder", withPlaceholder.transform, "Выберите...");
        foreach (TMP_Dropdown d in new[] { plain, withPlaceholder })
            foreach (string option in new[] { "Option A", "Option B", "Option C" })
                d.options.Add(new TMP_Dropdown.OptionData(option));
        withPlaceholder.value = -1;
        SetPrivate(sample, "text", Label("text", canvas));
        SetPrivate(sample, "dropdownWithoutPlaceholder", plain);
        SetPrivate(sample, "dropdownWithPlaceholder", withPlaceholder);
        NewButton("submitButton", canvas, "Submit").onClick.AddPersistentListener(sample.OnButtonClick);
    }

    // ---------- building blocks ----------

    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    static GameObject Obj(string name, Transform parent = null, bool ui = false)
    {
        var go = ui ? new GameObject(name, typeof(RectTransform)) : new GameObject(name);
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    static T Root<T>(string name) where T : Component => Obj(name).AddComponent<T>();
    static GameObject Panel(string name, Transform parent) => Obj(name, parent, true);
    static T Ui<T>(string name, Transform parent) where T : Component => Obj(name, parent, true).AddComponent<T>();

    static Transform CanvasRoot()
    {
        Canvas canvas = Ui<Canvas>("Canvas", null);
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        return canvas.transform;
    }

    static TextMeshProUGUI Label(string name, Transform parent, string text = "")
    {
        var label = Ui<TextMeshProUGUI>(name, parent);
        label.text = text;
        return label;
    }

    static Button NewButton(string name, Transform parent, string text)
    {
        var button = Ui<Button>(name, parent);
        button.gameObject.AddComponent<Image>();
        Label("label", button.transform, text);
        return button;
    }

    /// <summary>An array field's buttons, each named after the field with its index.</summary>
    static Button[] NewButtons(string field, int count, Transform parent, System.Func<int, string> text)
    {
        var buttons = new Button[count];
        for (int i = 0; i < count; i++)
            buttons[i] = NewButton($"{field}[{i}]", parent, text(i));
        return buttons;
    }

    static Slider NewSlider(string name, Transform parent)
    {
        var slider = Ui<Slider>(name, parent);
        slider.fillRect = (RectTransform)Ui<Image>("fill", slider.transform).transform;
        return slider;
    }

    static AudioSource Source(GameObject go, string clip)
    {
        var source = go.AddComponent<AudioSource>();
        source.clip = new AudioClip(clip);
        return source;
    }

    static void Trigger(GameObject go, Vector3 position)
    {
        var box = go.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(0.1f, 0.1f, 0.1f);
        go.transform.position = position;
    }
}
