/*
 * Checks the rules one piece at a time without playing the scenes, mostly on a PsychTraitsManager
 * built alone by NewTraits or a DrawingCanvas built alone by NewCanvas. Each trait starts at 20,
 * and 80 is the threshold that raises OnCriticalReached and gives the hospital verdict. Canvas
 * tests feed pointer down, drag and up events straight to the canvas through Draw. Sabotage tests
 * start a game Session, activate one trait's sabotage and open the panel it should disturb.
 */
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>The rules that the jobs rest on: scoring, answers, the clock, the verdicts, the drawing and the sabotages.</summary>
public class RulesTests
{
    /// <summary>
    /// Engine is one static world, so it is reset first and its printing discarded before a lone
    /// PsychTraitsManager is created.
    /// </summary>
    static PsychTraitsManager NewTraits()
    {
        Engine.Reset();
        Engine.Out = TextWriter.Null;
        return new GameObject("PsychTraitsManager").AddComponent<PsychTraitsManager>();
    }

    [Fact]
    public void ScoresStayWithin0To100AndTheThresholdIsAnnounced()
    {
        var traits = NewTraits();
        var critical = new List<PsychTrait>();
        traits.OnCriticalReached += critical.Add;
        // 20 + 59 = 79 stays below the threshold; the next point reaches 80 and fires
        // OnCriticalReached once.
        traits.AddScore(PsychTrait.Predator, 59);
        Assert.Empty(critical);
        traits.AddScore(PsychTrait.Predator, 1);
        Assert.Equal(new[] { PsychTrait.Predator }, critical);
        // 80 + 50 would be 130, but scores clamp at 100.
        traits.AddScore(PsychTrait.Predator, 50);
        Assert.Equal(100, traits.GetScore(PsychTrait.Predator));
        // 20 − 50 clamps at 0.
        traits.AddScore(PsychTrait.Phantom, -50);
        Assert.Equal(0, traits.GetScore(PsychTrait.Phantom));
    }

    [Theory]
    [InlineData("1991", "Август", true, true, false, 20)]
    [InlineData(" 1991 ", "8", true, true, true, 20)]
    [InlineData("1991", "08", true, true, true, 20)]
    [InlineData("1990", "8.0", false, false, false, 40)]
    [InlineData("", "", false, false, false, 40)]
    public void YearAndMonthAnswersAreJudgedAndWrongOnesCost(string year, string month, bool yearRight, bool monthRight, bool asNumber, int disintegration)
    {
        // The year is trimmed, so " 1991 " counts, but must otherwise match; the month counts as
        // the name Август or as the number 8 with or without a leading zero, while 8.0 is wrong.
        // Two right answers leave Disintegration at 20, and two wrong or empty ones raise it to
        // 40.
        var traits = NewTraits();
        traits.YearAnswer = year;
        traits.MonthAnswer = month;
        traits.ProcessMemoryAnswers();
        Assert.Equal(yearRight, traits.YearCorrect);
        Assert.Equal(monthRight, traits.MonthCorrect);
        Assert.Equal(asNumber, traits.MonthAnsweredAsNumber);
        Assert.Equal(disintegration, traits.GetScore(PsychTrait.Disintegration));
    }

    [Theory]
    [InlineData("Владислав Геннадьевич", 15)]
    [InlineData("Владимир Геннадьевич", 35)]
    [InlineData(" Владислав Геннадьевич", 35)]
    public void TheDoctorsNameIsRightOnlyExactly(string name, int disintegration)
    {
        // The doctor's name must match exactly with no trimming: the right name lowers
        // Disintegration from 20 to 15, and a wrong one or one with a leading space raises it to
        // 35.
        var traits = NewTraits();
        traits.RememberedDoctorName = name;
        traits.ProcessFinalQuestions();
        Assert.Equal(disintegration, traits.GetScore(PsychTrait.Disintegration));
    }

    [Fact]
    public void ACardAddsItsTwoChangesAndAnInkblotAnswerItsOne()
    {
        // Two cards and two answers for inkblot 0 together give Predator +15, Mirror −5 and
        // Phantom +5 over the base 20.
        var traits = NewTraits();
        traits.SelectCard(0);
        traits.SelectCard(15);
        traits.SelectRorschachAnswer(0, 1);
        traits.SelectRorschachAnswer(0, 6);
        Assert.Equal(35, traits.GetScore(PsychTrait.Predator));
        Assert.Equal(15, traits.GetScore(PsychTrait.Mirror));
        Assert.Equal(25, traits.GetScore(PsychTrait.Phantom));
        string report = traits.GetFullReport();
        // The report lists the first chosen card as item 1, has no item 2, and names the answer
        // recorded for inkblot 1.
        Assert.Contains("1. Оскал хищника", report);
        Assert.DoesNotContain("2. ", report);
        Assert.Contains("Карточка 1: Обрушающие скалы", report);
    }

    [Fact]
    public void TheClockScoresEachFaultAndReportsIt()
    {
        var traits = NewTraits();
        // Arguments are the circle deviation, a second value left at 0, the hour and minute
        // angles, the target 11:10, the attempts and the diameter percent; at 11:10 the hour hand
        // sits at 330 + 10/60·30 = 335°, so 335° and 60° are exact.
        traits.EvaluateClockDrawing(0.1f, 0f, 335f, 60f, 11, 10, 1, 50f);
        // A near-round first try at 50% adds only 2 to Disintegration and nothing to Phantom.
        Assert.Equal(22, traits.GetScore(PsychTrait.Disintegration));
        Assert.Equal(20, traits.GetScore(PsychTrait.Phantom));
        Assert.Contains("Круг почти идеальный", traits.GetClockFeedback());
        Assert.Contains("Стрелки указывают верное время (11:10)", traits.GetClockFeedback());

        traits = NewTraits();
        // Deviation 0.6, a 30% face, three attempts and two misplaced hands add 22 to
        // Disintegration and 10 each to Obsessive and Phantom.
        traits.EvaluateClockDrawing(0.6f, 0f, 0f, 90f, 11, 10, 3, 30f);
        Assert.Equal(20 + 12 + 10, traits.GetScore(PsychTrait.Disintegration));
        Assert.Equal(20 + 10, traits.GetScore(PsychTrait.Obsessive));
        Assert.Equal(20 + 10, traits.GetScore(PsychTrait.Phantom));
        string feedback = traits.GetClockFeedback();
        Assert.Contains("Круг заметно искажён", feedback);
        Assert.Contains("Диаметр циферблата (30%) слишком мал.", feedback);
        Assert.Contains("Потребовалось 3 попыток", feedback);
        // An hour hand at 0° is 25° from 335°, going round past 360; a minute hand at 90° is 30°
        // from 60°.
        Assert.Contains("Часовая стрелка отклонена на 25.0° от 11 часов.", feedback);
        Assert.Contains("Минутная стрелка отклонена на 30.0° от 10 минут.", feedback);
        // The clock feedback is part of the full report.
        Assert.Contains(feedback, traits.GetFullReport());
    }

    [Fact]
    public void TheDiagnosisIsHospitalHealthyOrStableWithTiedDominantTraits()
    {
        var traits = NewTraits();
        // With every trait at the base 20 the verdict is healthy.
        Assert.StartsWith("Диагноз: психически здоров", traits.GetDiagnosis());
        traits.AddScore(PsychTrait.Mirror, 20);
        traits.AddScore(PsychTrait.Phantom, 20);
        // Mirror and Phantom tie at 40 and both count as dominant, listed Phantom first.
        Assert.Equal(new[] { PsychTrait.Phantom, PsychTrait.Mirror }, traits.GetDominantTraits());
        Assert.Equal("Состояние стабильное. Доминирующие черты: Дереализация / Деперсонализация и Синдром Капгра / Фреголи. Рекомендовано амбулаторное наблюдение.",
            traits.GetDiagnosis());
        // Obsessive reaches exactly 80, which already counts as passing the threshold, while two
        // other traits stay at 40.
        traits.AddScore(PsychTrait.Obsessive, 60);
        Assert.Equal("ГОСПИТАЛИЗАЦИЯ: выраженное Обсессивно-компульсивное расстройство. Порог 80 превышен.", traits.GetDiagnosis());
    }

    // ---------- the drawing canvas ----------

    static DrawingCanvas NewCanvas(List<string> events)
    {
        Engine.Reset();
        Engine.Out = TextWriter.Null;
        // The drawing canvas sits under a Canvas root with its centre at (225,300), the same
        // centre Session.Circle draws around; one frame runs before the handlers are attached.
        var root = new GameObject("Canvas", typeof(RectTransform)).AddComponent<Canvas>();
        var canvas = new GameObject("drawingCanvas", typeof(RectTransform)).AddComponent<DrawingCanvas>();
        canvas.transform.SetParent(root.transform);
        canvas.transform.position = new Vector3(225, 300, 0);
        Engine.RunFrame();
        // Failures and finished modes are added to the events list in the order they happen.
        canvas.OnCircleFailed += () => events.Add("failed");
        canvas.OnModeFinished += mode => events.Add(mode.ToString());
        return canvas;
    }

    static void Draw(DrawingCanvas canvas, string points)
    {
        var at = new List<Vector2>();
        foreach (string p in points.Split(' '))
            at.Add(new Vector2(float.Parse(p.Split(',')[0]), float.Parse(p.Split(',')[1])));
        // Points come as "x,y" pairs split by spaces; the first point is pressed, every point
        // including the first is dragged through, and the last is released.
        canvas.OnPointerDown(new PointerEventData { position = at[0] });
        foreach (Vector2 p in at) canvas.OnDrag(new PointerEventData { position = p });
        canvas.OnPointerUp(new PointerEventData { position = at[at.Count - 1] });
    }

    [Fact]
    public void TheCanvasRefusesOpenOrSmallStrokesAndFitsARoundCircle()
    {
        var events = new List<string>();
        DrawingCanvas canvas = NewCanvas(events);
        // An open arc and a closed circle of radius 20 are both refused, and the attempt counter
        // then stands at 3 for the next try.
        Draw(canvas, "225,400 300,300 225,200");
        Draw(canvas, Session.Circle(20));
        Assert.Equal(new[] { "failed", "failed" }, events);
        Assert.Equal(3, canvas.CircleAttempts);

        // A radius-100 circle is accepted: its fitted centre lies within 2 units of (225,300), its
        // 200-unit width reads as 43–46%, and its centre pixel is red.
        Draw(canvas, Session.Circle(100));
        Assert.Equal("Circle", events[2]);
        Assert.True(canvas.CircleDeviation < 0.05f);
        Assert.True(Vector2.Distance(canvas.CenterPoint, new Vector2(225, 300)) < 2);
        Assert.InRange(canvas.GetCircleDiameterPercent(), 43f, 46f);
        Assert.Equal(Color.red, ((Texture2D)canvas.GetComponent<RawImage>().texture).GetPixel(225, 300));

        canvas.SetMode(DrawingCanvas.Mode.HourHand);
        // The angle runs from the fitted centre to the stroke's end: (325,300) is 100 right of
        // (225,300), 90° clockwise from 12, whatever the start at (10,10).
        Draw(canvas, "10,10 325,300");
        Assert.Equal(90f, canvas.HourHandAngle, 1);
        Assert.True(canvas.HourHandDrawn);
    }

    // ---------- the sabotages ----------

    static Session UnderSabotage(PsychTrait trait, string panel)
    {
        // Activates a single trait's sabotage on a fresh game and opens the given panel by hand,
        // so its timers start now.
        var session = new Session("game");
        SabotageManager.Instance.ActivateSabotage(new List<PsychTrait> { trait });
        Session.Find(panel).SetActive(true);
        return session;
    }

    [Fact]
    public void ObsessiveAsksTwoClicksPerAnswerAndARounderCircle()
    {
        var session = UnderSabotage(PsychTrait.Obsessive, "rorschachTestPanel");
        // After 3.2 s the answers are up; under Obsessive the first click on an answer stays on
        // card 1, and the second moves on.
        session.Run("wait 3.2", "click answerButtons[0]", "wait 1");
        Assert.Equal("Карточка 1 из 10", Session.Get<TextMeshProUGUI>("progressText").text);
        session.Run("click answerButtons[0]", "wait 1");
        Assert.Equal("Карточка 2 из 10", Session.Get<TextMeshProUGUI>("progressText").text);

        Session.Find("clockTestPanel").SetActive(true);
        // This circle's radius alternates between 112 and 88 every 10°; it is refused under this
        // sabotage, while the true circle still passes.
        string output = session.Run("wait 0.1", "draw drawingCanvas " + Session.Circle(100, 12));
        Assert.Contains("Круг не замкнут или слишком мал", output);
        output = session.Run("draw drawingCanvas " + Session.Circle(100));
        Assert.Contains("Нарисуйте часовую стрелку", output);
    }

    [Fact]
    public void PredatorMovesAnAnswerOnlyAmongTheCardsOwn()
    {
        var session = UnderSabotage(PsychTrait.Predator, "rorschachTestPanel");
        // Card 1 is cut to three options, so a moved click must land among them.
        PsychTraitsManager.RorschachAnswer[] options = Session.Traits.rorschachImages[0].options[..3];
        Session.Traits.rorschachImages[0].options = options;
        session.Run("wait 3.2");
        Random.InitState(16);  // the click is moved, by two places
        // Option 2 moved two places wraps past the third option to option 1, since (2 + 2) mod 3 =
        // 1, so the report names options[1].
        session.Run("click answerButtons[2]", "wait 0.5");
        Assert.Contains("Карточка 1: " + options[1].answerText, Session.Traits.GetFullReport());
    }

    [Fact]
    public void PhantomHoldsTheAnswerForASecond()
    {
        var session = UnderSabotage(PsychTrait.Phantom, "rorschachTestPanel");
        // Answer 3 is held back: at 0.5 s Mirror is still at 20, and it reaches 30 only by 1.1 s.
        session.Run("wait 3.2", "click answerButtons[3]", "wait 0.5");
        Assert.Equal(20, Session.Traits.GetScore(PsychTrait.Mirror));
        session.Run("wait 0.6");
        Assert.Equal(30, Session.Traits.GetScore(PsychTrait.Mirror));
    }

    [Fact]
    public void MirrorShowsAForeignAnswerThatCountsAsTheOneItNames()
    {
        var session = UnderSabotage(PsychTrait.Mirror, "rorschachTestPanel");
        session.Run("wait 3.2");
        // The sabotage adds a clone of the first answer button under answersPanel, with a label
        // other than Ничего.
        GameObject phantom = Session.Find("answerButtons[0](Clone)");
        Assert.True(phantom.activeInHierarchy);
        Assert.Equal(Session.Find("answersPanel").transform, phantom.transform.parent);
        string label = phantom.GetComponentInChildren<TextMeshProUGUI>().text;
        Assert.NotEqual("Ничего", label);
        // Clicking the clone records the answer its label names, and the clone is gone afterwards.
        session.Run("click answerButtons[0](Clone)", "wait 0.5");
        Assert.Contains("Карточка 1: " + label, Session.Traits.GetFullReport());
        Assert.Null(Session.Find("answerButtons[0](Clone)"));
    }

    [Fact]
    public void DisintegrationSwapsTwoAnswerLabelsForAMoment()
    {
        var session = UnderSabotage(PsychTrait.Disintegration, "rorschachTestPanel");
        session.Run("wait 3.2");
        string[] Labels() => System.Array.ConvertAll(Session.Get<RorschachTestUI>("rorschachTestPanel").answerButtons,
            b => b.GetComponentInChildren<TextMeshProUGUI>().text);
        string[] original = Labels();
        bool swapped = false;
        // Polls every 0.02 s for up to 3 s until any label differs from the first order.
        for (int i = 0; i < 150 && !swapped; i++)
        {
            session.Run("wait 0.02");
            swapped = !System.Linq.Enumerable.SequenceEqual(Labels(), original);
        }
        Assert.True(swapped);
        // 0.8 s later the labels are back in their first order.
        session.Run("wait 0.8");
        Assert.Equal(original, Labels());
    }

    [Theory]
    [InlineData(PsychTrait.Disintegration)]
    [InlineData(PsychTrait.Mirror)]
    public void TheClockCanvasIsDisturbedFromTheMomentItOpens(PsychTrait trait)
    {
        // Right after opening (0.1 s) the canvas is blank; within the next 5 s the sabotage draws
        // on it.
        var session = UnderSabotage(trait, "clockTestPanel");
        session.Run("wait 0.1");
        Assert.Equal(0, Session.Drawn());
        session.Run("wait 5");
        Assert.True(Session.Drawn() > 0);
    }

    [Fact]
    public void SuppressionHidesTheCurrentEffectForAWhileAndIgnoresAnOverlap()
    {
        var session = UnderSabotage(PsychTrait.Predator, "rorschachTestPanel");
        GameObject effect = Session.Find("predatorEffect");
        // A 10 s suppression requested while a 2 s one runs is ignored: the effect returns after 2
        // s, and the manager's isSuppressed is cleared.
        SabotageManager.Instance.SuppressSabotage(2f);
        SabotageManager.Instance.SuppressSabotage(10f);
        Assert.False(effect.activeSelf);
        session.Run("wait 2");
        Assert.True(effect.activeSelf);
        Assert.False(Session.Traits.isSuppressed);

        // A new suppression after the last one ended works again.
        SabotageManager.Instance.SuppressSabotage(2f);
        Assert.False(effect.activeSelf);
        session.Run("wait 2");
        Assert.True(effect.activeSelf);

        // Activating Phantom during a suppression replaces Predator, so when the 2 s end
        // Predator's effect stays off and Phantom's is on.
        SabotageManager.Instance.SuppressSabotage(2f);
        SabotageManager.Instance.ActivateSabotage(new List<PsychTrait> { PsychTrait.Phantom });
        session.Run("wait 2");
        Assert.False(effect.activeSelf);
        Assert.True(Session.Find("phantomEffect").activeSelf);
    }
}
