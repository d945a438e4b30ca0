using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// The engine is one static world: tests run one at a time, each from a fresh one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A player on a scene, handed commands as a person would type them.</summary>
public class Session
{
    readonly StringWriter output = new StringWriter();
    public readonly Player Player;

    public Session(string scene)
    {
        Player = new Player(output);
        Random.InitState(7);
        Player.Start(scene);
    }

    /// <summary>Runs the commands and returns what the player printed for them.</summary>
    public string Run(params string[] commands)
    {
        int start = output.GetStringBuilder().Length;
        foreach (string c in commands) Player.Execute(c);
        return output.ToString().Substring(start);
    }

    public static GameObject Find(string name) => Player.Find(name);
    public static T Get<T>(string name) => Find(name).GetComponent<T>();
    public static PsychTraitsManager Traits => PsychTraitsManager.Instance;

    public static int Drawn() =>
        ((Texture2D)Get<UnityEngine.UI.RawImage>("drawingCanvas").texture).GetPixels().Count(p => p != Color.white);

    /// <summary>Screen points of a circle around the drawing canvas's centre, closed where it began.</summary>
    public static string Circle(float radius, float wobble = 0)
    {
        var points = new List<string>();
        for (int a = 0; a <= 360; a += 10)
        {
            float r = radius + (a % 20 == 0 ? wobble : -wobble);
            if (a == 360) r = radius + wobble;
            points.Add($"{225 + r * System.Math.Sin(a * System.Math.PI / 180):0},{300 + r * System.Math.Cos(a * System.Math.PI / 180):0}");
        }
        return string.Join(" ", points);
    }

    // ---------- the appointment, step by step ----------

    /// <summary>A year of null leaves the question unanswered until its timer runs out.</summary>
    public string ToCards(string year = "1991") => Run("wait 30", "type nameInputField Иван", "click nameSubmitButton",
        "wait 5", "click yesButton", "wait 5", year == null ? "wait 10" : "type timedInputField " + year,
        year == null ? "wait 0.5" : "click timedSubmitButton", "wait 4",
        "type timedInputField Август", "click timedSubmitButton", "wait 20");

    public string ChooseCards(params int[] cards) =>
        Run(cards.Select(c => $"click cardButtons[{c}]").Append("click confirmButton").Append("wait 12").ToArray());

    public string AnswerInkblots() =>
        Run(Enumerable.Range(0, 10).SelectMany(i => new[] { "click answerButtons[1]", "wait 4.5" }).Append("wait 8").ToArray());

    public string TakePen() => Run("axis Horizontal 1", "wait 0.6", "axis Horizontal 0", "axis Vertical 1", "wait 1.2",
        "axis Vertical 0", "mouse 0 down", "wait 1", "mouse 0 up", "wait 8");
}
