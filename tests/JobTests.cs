/*
 * Plays whole stretches of the menu and the game through Session, which types commands such as
 * click, type, wait, axis, draw and mouse into the Player and returns only the lines printed for
 * them. Most checks therefore look for printed lines such as "x shown", "name: \"text\"" or
 * "sound: y", and the rest read components or PsychTraitsManager.Instance after the commands ran.
 * Each test builds its own Session, which seeds Random with 7 and starts the scene afresh. Many
 * tests open a panel by hand with SetActive to try it alone, so its timers count from that moment.
 * Trait scores count from a base of 20, so expected values are that base plus what the steps
 * added.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>One short test a job, played through the player's scenes and commands.</summary>
public class JobTests
{
    [Fact]
    public void TheAppointmentRunsFromTheNameToTheDiagnosis()
    {
        // A null year lets the year question time out, so the report later quotes an empty year
        // answer and marks it as confused.
        var session = new Session("game");
        string output = session.ToCards(year: null);
        Assert.Contains("doctorText: \"Понятно.\"", output);
        Assert.Contains("doctorText: \"Действительно.\"", output);
        // These five cards are the set that, in the sabotage test below, makes Disintegration
        // dominant and starts its sabotage.
        session.ChooseCards(4, 6, 10, 1, 5);
        session.AnswerInkblots();
        output = session.TakePen();
        Assert.Contains("clockTestPanel shown", output);
        // A radius-100 circle around (225,300), then hands ending 45 left and 90 up of the centre
        // (about 333°) and 45 right and 30 up (about 56°), near 11:10; the mood answer is typed,
        // and the second doctor-name button is picked.
        session.Run("draw drawingCanvas " + Session.Circle(100), "draw drawingCanvas 225,300 180,390",
            "draw drawingCanvas 225,300 270,330", "click finishButton", "wait 8", "type nameInputField Спокойно",
            "click nameSubmitButton", "wait 6", "click doctorNameButtons[1]");
        output = session.Run("wait 15");
        // The doctor states the right name after the wrong pick, and the diagnosis panel opens
        // within these 15 s.
        Assert.Contains("doctorText: \"Как так, вы меня забыли. Владислав Геннадьевич.\"", output);
        Assert.Contains("diagnosisPanel shown", output);
        string report = Session.Get<TextMeshProUGUI>("detailsText").text;
        Assert.Contains("Пациент: Иван", report);
        // The year was never typed, so the quoted answer is empty and flagged.
        Assert.Contains("Путает года: \"\" (да)", report);
        Assert.Contains("5. Тень без хозяина", report);
        // One report line per inkblot: AnswerInkblots answers all ten.
        Assert.Equal(10, report.Split('\n').Count(l => l.Contains("• Карточка")));
        // The radius-100 circle is 200 screen units across and is reported as 44%; RulesTests
        // accepts 43–46% for the same circle.
        Assert.Contains("Диаметр циферблата (44%) в норме.", report);
        Assert.Contains("Самочувствие: \"Спокойно\"", report);
        // doctorNameButtons[1] gives the name and patronymic swapped, which the report marks as
        // wrong.
        Assert.Contains("Имя врача: \"Геннадий Владиславович\" (неверно)", report);
        // The panel must show the same verdict that GetDiagnosis computes from the final scores.
        Assert.Equal(Session.Traits.GetDiagnosis(), Session.Get<TextMeshProUGUI>("diagnosisText").text);
    }

    [Fact]
    public void CardsToggleUpToFiveAndConfirmingScoresThemAndMovesOn()
    {
        var session = new Session("game");
        session.ToCards();
        // Two clicks on one card select it (green) and then deselect it (white).
        string output = session.Run("click cardButtons[0]", "click cardButtons[0]");
        Assert.Contains("cardButtons[0]: colour RGBA(0, 1, 0, 1)", output);
        Assert.Contains("cardButtons[0]: colour RGBA(1, 1, 1, 1)", output);
        // Only four cards are chosen when confirm is clicked, and a Button that is not
        // interactable ignores clicks, so nothing is scored yet.
        session.Run("click cardButtons[0]", "click cardButtons[2]", "click cardButtons[3]", "click cardButtons[8]",
            "click confirmButton");
        Assert.False(Session.Get<Button>("confirmButton").interactable);
        // Cards 11 and 14 bring the count to five, which enables confirm.
        output = session.Run("click cardButtons[11]", "click cardButtons[14]");
        Assert.Contains("Выбрано: 5/5", output);
        Assert.Contains("confirmButton: interactable yes", output);
        // A sixth card is refused without a colour change; Predator ends at the base 20 plus 15,
        // 15 and −5 from the five chosen cards.
        output = session.Run("click cardButtons[12]", "click confirmButton");
        Assert.DoesNotContain("cardButtons[12]: colour", output);
        Assert.Equal(20 + 15 + 15 - 5, Session.Traits.GetScore(PsychTrait.Predator));
        // The inkblot panel follows within 12 s of confirming.
        Assert.Contains("rorschachTestPanel shown", session.Run("wait 12"));
    }

    [Fact]
    public void InkblotsComeInTurnAndTheLastAnswerShowsTheEmptyCard()
    {
        var session = new Session("game");
        // Opening the panel by hand starts its timing here.
        Session.Find("rorschachTestPanel").SetActive(true);
        // At 2.9 s the inkblots are up but the answers are not; by 3.1 s the answers are shown
        // with their labels.
        string output = session.Run("wait 2.9");
        Assert.Contains("Cards shown", output);
        Assert.DoesNotContain("answersPanel shown", output);
        output = session.Run("wait 0.2");
        Assert.Contains("answerButtons[0]/label: \"Военная эмблема\"", output);
        // The next card follows within 4 s of an answer and hides the first; answer 0 of card 1
        // moves Predator from 20 to 30.
        output = session.Run("click answerButtons[0]", "wait 4");
        Assert.Contains("progressText: \"Карточка 2 из 10\"", output);
        Assert.Contains("cardObjects[0] hidden", output);
        Assert.Equal(30, Session.Traits.GetScore(PsychTrait.Predator));
        // Cards 2 to 9 get the first option; the tenth card gets option 1, the answer that the
        // card is empty.
        for (int i = 1; i < 9; i++) session.Run("click answerButtons[0]", "wait 4");
        output = session.Run("click answerButtons[1]", "wait 4");
        Assert.Contains("doctorCommentText: \"Что на ней ничего нет\"", output);
        Assert.Contains("emptyCardObject shown", output);
        Assert.Contains("rorschachTestPanel hidden", output);
        // Every one of the ten answers is listed in the full report.
        Assert.Equal(10, Session.Traits.GetFullReport().Split('\n').Count(l => l.Contains("• Карточка")));
    }

    [Fact]
    public void TheDominantTraitsSabotageShowsItsEffectAndDisturbsTheClock()
    {
        var session = new Session("game");
        session.ToCards();
        // These cards make Disintegration dominant, so confirming starts its sabotage with its
        // effect object and its sound.
        string output = session.ChooseCards(4, 6, 10, 1, 5);
        Assert.Contains("[Sabotage] Activated: Disintegration", output);
        Assert.Contains("disintegrationEffect shown", output);
        Assert.Contains("sound: effectSong", output);
        session.AnswerInkblots();
        // After all ten inkblots the running sabotage is intensified.
        Assert.True(SabotageManager.Instance.IsIntensified());
        session.TakePen();
        // Drawn counts non-white canvas pixels; nothing is drawn by the player, yet more appear
        // within 4 s.
        int before = Session.Drawn();
        session.Run("wait 4");
        Assert.True(Session.Drawn() > before);
    }

    [Fact]
    public void TheClockIsRefusedThenDrawnAndScored()
    {
        var session = new Session("game");
        Session.Find("clockTestPanel").SetActive(true);
        // The 0.1 s wait lets the panel open before the first stroke; the open three-point stroke
        // is refused and leaves no pixels.
        string output = session.Run("wait 0.1", "draw drawingCanvas 225,400 320,300 225,200");
        Assert.Contains("instructionText: \"Круг не замкнут или слишком мал. Попробуйте ещё раз.\"", output);
        Assert.Equal(0, Session.Drawn());
        // The accepted circle marks its centre (225,300) in red.
        output = session.Run("draw drawingCanvas " + Session.Circle(100));
        Assert.Contains("instructionText: \"Нарисуйте часовую стрелку (на 11 часов)\"", output);
        Assert.Equal(Color.red, ((Texture2D)Session.Get<RawImage>("drawingCanvas").texture).GetPixel(225, 300));
        // Hand angles run from the centre to each stroke's end, so the start at 0,0 does not
        // count: (180,390) is 45 left and 90 up, about 333°, near the 335° of an hour hand at
        // 11:10, and (300,343) gives about 60°, the 10-minute mark.
        session.Run("draw drawingCanvas 0,0 180,390", "draw drawingCanvas 0,0 300,343");
        Assert.True(Session.Get<Button>("finishButton").interactable);
        session.Run("click finishButton");
        string feedback = Session.Traits.GetClockFeedback();
        // The refused stroke counts as the first of two attempts.
        Assert.Contains("Потребовалось 2 попыток, чтобы замкнуть круг.", feedback);
        Assert.Contains("Диаметр циферблата (44%) в норме.", feedback);
        Assert.Contains("Стрелки указывают верное время (11:10).", feedback);
    }

    [Fact]
    public void TheDiagnosisPanelShowsTheVerdictAndReport()
    {
        var session = new Session("game");
        // Mirror goes from 20 to 90, past the threshold of 80, so the verdict is hospitalization.
        Session.Traits.AddScore(PsychTrait.Mirror, 70);
        Session.Find("diagnosisPanel").SetActive(true);
        // ShowResult is called by hand; the texts are checked after one short wait.
        Session.Get<DiagnosisUI>("diagnosisPanel").ShowResult();
        string output = session.Run("wait 0.02");
        Assert.Contains("diagnosisText: \"ГОСПИТАЛИЗАЦИЯ: выраженное Синдром Капгра / Фреголи. Порог 80 превышен.\"", output);
        Assert.Contains("Синдром Капгра / Фреголи: 90", Session.Get<TextMeshProUGUI>("detailsText").text);
    }

    [Fact]
    public void ThePenIsPickedUpByTheHandWithTheButtonHeldAndStartsTheClockTest()
    {
        var session = new Session("game");
        session.ToCards();
        session.ChooseCards(4, 6, 10, 1, 5);
        session.AnswerInkblots();
        // Moves the hand right for 0.6 s and forward for 1.2 s, then stops; the pen has no parent
        // yet.
        session.Run("axis Horizontal 1", "wait 0.6", "axis Horizontal 0", "axis Vertical 1", "wait 1.2", "axis Vertical 0", "wait 1");
        Assert.Null(Session.Find("penObject").transform.parent);
        // Pressing mouse button 0 for 0.1 s puts the pen under the hand.
        session.Run("mouse 0 down", "wait 0.1", "mouse 0 up");
        Assert.Equal("hand", Session.Find("penObject").transform.parent.name);
        // The clock panel opens between 2.8 and 4.8 s after the button is released.
        Assert.DoesNotContain("clockTestPanel shown", session.Run("wait 2.8"));
        Assert.Contains("clockTestPanel shown", session.Run("wait 2"));
    }

    [Fact]
    public void TheHandMovesWithinItsLimitsAtAFixedHeight()
    {
        var session = new Session("game");
        // Half a second of input takes x to 0.27, while z already rests at its lower limit 0.2; y
        // stays at 1 throughout.
        session.Run("axis Horizontal 1", "axis Vertical -1", "wait 0.5");
        Vector3 p = Session.Find("hand").transform.position;
        Assert.Equal(new Vector3(0.27f, 1f, 0.2f), p);
        session.Run("wait 2");
        // Two more seconds bring x to its upper limit 0.5.
        Assert.Equal(new Vector3(0.5f, 1f, 0.2f), Session.Find("hand").transform.position);
        session.Run("axis Horizontal 0", "axis Vertical 0");
        // The axes are released first so input does not move the hand away again; the reset
        // reaches (0, 1, 0.6) within 0.5 s.
        Session.Get<HandController>("hand").ResetToCenter();
        session.Run("wait 0.5");
        Assert.Equal(new Vector3(0f, 1f, 0.6f), Session.Find("hand").transform.position);
    }

    [Fact]
    public void TheMouseTurnsTheCameraWithinItsLimits()
    {
        var session = new Session("game");
        // Full mouse input for 1 s reaches the limits of pitch 320 (that is −40) and yaw 60; the
        // reverse for 2 s reaches pitch 40 and yaw 300 (−60), as Euler angles within 0–360.
        Assert.Contains("rotation (320, 60, 0)", session.Run("axis Mouse X 1", "axis Mouse Y 1", "wait 1", "show cameraRotate"));
        Assert.Contains("rotation (40, 300, 0)", session.Run("axis Mouse X -1", "axis Mouse Y -1", "wait 2", "show cameraRotate"));
    }

    [Fact]
    public void TheCupSoundsWhenTheHandTouchesIt()
    {
        var session = new Session("game");
        // The pen is placed ahead and to the left of the hand; nothing touches it during the first
        // 0.2 s, so no sound plays.
        Session.Find("penObject").SetActive(true);
        Session.Find("penObject").transform.position = new Vector3(-0.3f, 1f, 0.8f);
        Assert.DoesNotContain("sound: cupSound", session.Run("wait 0.2"));
        string output = session.Run("axis Horizontal -1", "wait 0.6", "axis Horizontal 0", "axis Vertical 1", "wait 1.2");
        // The touch lasts through the forward move, yet the sound is printed only once.
        Assert.Single(output.Split('\n'), l => l == "sound: cupSound");
    }

    [Fact]
    public void TheDisturbingObjectRaisesItsTraitUntilClickedFiveTimes()
    {
        var session = new Session("game");
        Session.Find("disintegrationEffect").SetActive(true);
        // Over 3.1 s the open effect raises Disintegration from 20 to 26.
        session.Run("wait 3.1");
        Assert.Equal(26, Session.Traits.GetScore(PsychTrait.Disintegration));
        // Five clicks destroy the object with one sound each, and afterwards the score stays at
        // 26.
        string output = session.Run(Enumerable.Repeat("click DisturbingObject", 5).Append("wait 0.2").ToArray());
        Assert.Contains("DisturbingObject destroyed", output);
        Assert.Equal(5, output.Split('\n').Count(l => l == "sound: disturbingClick"));
        session.Run("wait 3");
        Assert.Equal(26, Session.Traits.GetScore(PsychTrait.Disintegration));
    }

    [Fact]
    public void TheSlidersShowTheScoresAndTheDominantOnesInRed()
    {
        var session = new Session("game");
        // Mirror and Predator both go from 20 to 50 and tie as dominant, so their fills turn red
        // while Phantom's stays white.
        Session.Traits.AddScore(PsychTrait.Mirror, 30);
        Session.Traits.AddScore(PsychTrait.Predator, 30);
        string output = session.Run("wait 0.02");
        Assert.Contains("mirrorSlider: value 50", output);
        Assert.Contains("phantomSlider/fill: colour RGBA(1, 1, 1, 1)", output);
        Assert.Equal(Color.red, Session.Find("mirrorSlider").GetComponent<Slider>().fillRect.GetComponent<Image>().color);
        Assert.Equal(Color.red, Session.Find("predatorSlider").GetComponent<Slider>().fillRect.GetComponent<Image>().color);
    }

    [Fact]
    public void TheMenuShowsSettingsAndStartsTheGameOrExits()
    {
        var session = new Session("menu");
        Assert.Contains("settingsPanel shown", session.Run("click settingsButton"));
        Assert.Contains("settingsPanel hidden", session.Run("click settingsButton"));
        // Start shows a warning first; the loading slider and text follow after 3 s, and the game
        // scene loads in the next second.
        string output = session.Run("click startButton");
        Assert.Contains("warningPanel shown", output);
        output = session.Run("wait 3");
        Assert.Contains("loadingSlider shown", output);
        Assert.Contains("loadingText: \"", output);
        Assert.Contains("scene loaded: game", session.Run("wait 1"));
        // On a fresh menu, Execute answers false for the exit click.
        Assert.False(new Session("menu").Player.Execute("click exitButton"));
    }

    [Fact]
    public void TheMasterSliderSetsTheMixerInDecibelsAndSavesIt()
    {
        var session = new Session("menu");
        // The slider value becomes decibels as 20·log10(0.5) ≈ −6.02, while PlayerPrefs keeps the
        // raw 0.5.
        Assert.Contains("settingsPanel: MasterVolume -6.02 dB", session.Run("click settingsButton", "slider masterSlider 0.5"));
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterVolume"));
        // Zero has no finite logarithm and maps to the floor of −80 dB.
        Assert.Contains("settingsPanel: MasterVolume -80 dB", session.Run("slider masterSlider 0"));
    }

    [Fact]
    public void ButtonsClickExceptTheExcludedOne()
    {
        // Menu buttons play buttonSound and game buttons play click, but the diagnosis panel's
        // menu button plays no click.
        Assert.Contains("sound: buttonSound", new Session("menu").Run("click settingsButton"));
        var session = new Session("game");
        Session.Find("cardTestPanel").SetActive(true);
        Assert.Contains("sound: click", session.Run("click cardButtons[3]"));
        Session.Find("diagnosisPanel").SetActive(true);
        string output = session.Run("click menuButton");
        Assert.Contains("scene loaded: menu", output);
        Assert.DoesNotContain("sound: click", output);
    }

    [Fact]
    public void BackToTheMenuANewGameStartsFromFreshScores()
    {
        var session = new Session("game");
        Session.Traits.AddScore(PsychTrait.Phantom, 40);
        Session.Find("diagnosisPanel").SetActive(true);
        // Returning to the menu clears both singleton instances.
        session.Run("click menuButton");
        Assert.Equal("menu", Engine.ActiveScene);
        Assert.True(PsychTraitsManager.Instance == null);
        Assert.True(GameFlowManager.Instance == null);
        Assert.Contains("scene loaded: game", session.Run("click startButton", "wait 4"));
        // The new game's Phantom is back at the base 20 despite the earlier +40.
        Assert.Equal(20, Session.Traits.GetScore(PsychTrait.Phantom));
        // After the second load, exactly two objects carry a CameraRotate or a GameFlowManager.
        Assert.Equal(2, Engine.Objects.Count(o => o.GetComponent<CameraRotate>() != null || o.GetComponent<GameFlowManager>() != null));
    }

    [Fact]
    public void TheDropdownSampleShowsBothValuesOrAsksForAChoice()
    {
        var session = new Session("DropdownSample");
        // With the placeholder showing (value −1), submitting asks for a choice.
        Assert.Contains("text: \"Error: Please make a selection\"", session.Run("click submitButton"));
        // Once 1 is chosen, the text lists both dropdowns' values, joined by a dash.
        Assert.Contains("text: \"Selected values:\n0 - 1\"", session.Run("dropdown dropdownWithPlaceholder 1", "click submitButton"));
    }
}
