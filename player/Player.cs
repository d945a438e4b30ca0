using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Does the host's part: loads a scene, runs frames at a fixed step, hands the typed commands to
/// the game and prints what a player would see or hear change.
/// </summary>
public class Player
{
    static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
    readonly TextWriter output;
    Dictionary<GameObject, (bool visible, GameObject parent)> seen = new Dictionary<GameObject, (bool visible, GameObject parent)>();
    readonly Dictionary<(GameObject, string), string> printed = new Dictionary<(GameObject, string), string>();
    readonly Dictionary<(GameObject, string), (string value, int since)> latest = new Dictionary<(GameObject, string), (string value, int since)>();
    int scenesSeen, soundsHeard;
    string liveCamera;

    public Player(TextWriter output)
    {
        this.output = output;
        Engine.Reset();
        Engine.Out = output;
        Scenes.Register();
    }

    public void Start(string scene)
    {
        Engine.LoadNow(scene);
        Engine.RunFrame();
        Report();
    }

    /// <summary>Runs one command and the frame after it; false once the program should end.</summary>
    public bool Execute(string line)
    {
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        if (words[0] == "quit") return false;
        try
        {
            if (!Command(words, line.Trim())) return !Engine.QuitRequested;
        }
        catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException || e is ArgumentException)
        {
            output.WriteLine($"cannot read: {line.Trim()}");
            return true;
        }
        catch (Exception e)
        {
            // As in the engine, a script's exception is logged and the game goes on.
            output.WriteLine($"Error: {e.Message}");
        }
        if (!Engine.QuitRequested) Engine.RunFrame();
        Report();
        return !Engine.QuitRequested;
    }

    bool Command(string[] words, string line)
    {
        switch (words[0])
        {
            case "wait":
                int frames = (int)Math.Round(Number(words[1]) / Engine.FixedStep);
                for (int i = 1; i < frames && !Engine.QuitRequested; i++)
                {
                    Engine.RunFrame();
                    Report(false);
                }
                return true;
            case "axis":
                Engine.SetAxis(string.Join(" ", words.Skip(1).Take(words.Length - 2)), Number(words[words.Length - 1]));
                return true;
            case "mouse":
                Engine.SetMouseButton(int.Parse(words[1], Invariant), words[2] == "down");
                return true;
            case "load":
                UnityEngine.SceneManagement.SceneManager.LoadScene(words[1]);
                return true;
        }
        if (!new[] { "click", "type", "draw", "slider", "dropdown", "show" }.Contains(words[0]))
        {
            output.WriteLine($"unknown command: {words[0]}");
            return false;
        }
        GameObject go = Find(words[1]);
        if (go == null)
        {
            output.WriteLine($"no object named {words[1]}");
            return false;
        }
        switch (words[0])
        {
            case "click":
                if (go.GetComponent<Button>() is Button button) button.OnPointerClick(new PointerEventData());
                else if (go.activeInHierarchy) go.SendMessage("OnMouseDown");
                return true;
            case "type":
                string rest = line.Substring(line.IndexOf(words[1], 5, StringComparison.Ordinal) + words[1].Length);
                Need<TMP_InputField>(go).text = rest.Length > 0 ? rest.Substring(1) : "";
                return true;
            case "draw":
                Draw(go, words.Skip(2).Select(Point).ToList());
                return true;
            case "slider":
                Need<Slider>(go).value = Number(words[2]);
                return true;
            case "dropdown":
                Need<TMP_Dropdown>(go).value = int.Parse(words[2], Invariant);
                return true;
            case "show":
                Show(go);
                return false;
        }
        return true;
    }

    /// <summary>The object of that name, a shown one first.</summary>
    public static GameObject Find(string name) =>
        Engine.Objects.Where(o => o.name == name).OrderBy(o => o.activeInHierarchy ? 0 : 1).FirstOrDefault();

    static T Need<T>(GameObject go) where T : Component =>
        go.GetComponent<T>() ?? throw new InvalidOperationException($"{go.name} has no {typeof(T).Name}");

    static float Number(string word) => float.Parse(word, Invariant);

    static Vector2 Point(string word)
    {
        string[] xy = word.Split(',');
        return new Vector2(Number(xy[0]), Number(xy[1]));
    }

    static void Draw(GameObject go, List<Vector2> points)
    {
        var at = new PointerEventData { position = points[0] };
        foreach (IPointerDownHandler h in go.GetComponents<IPointerDownHandler>()) h.OnPointerDown(at);
        foreach (Vector2 p in points.Skip(1))
            foreach (IDragHandler h in go.GetComponents<IDragHandler>()) h.OnDrag(new PointerEventData { position = p });
        var end = new PointerEventData { position = points[points.Count - 1] };
        foreach (IPointerUpHandler h in go.GetComponents<IPointerUpHandler>()) h.OnPointerUp(end);
    }

    // ---------- what the player sees ----------

    static string Display(GameObject go) =>
        (go.name == "label" || go.name == "fill") && go.transform.parent != null ? go.transform.parent.name + "/" + go.name : go.name;

    static string Format(float f) => f.ToString("0.##", Invariant);

    /// <summary>Counting a texture's pixels waits for the final report of a command.</summary>
    static IEnumerable<(string key, string value)> Facts(Component c, bool final = true)
    {
        switch (c)
        {
            case TextMeshProUGUI t: yield return ("text", $"\"{t.text}\""); break;
            case Text t: yield return ("text", $"\"{t.text}\""); break;
            case TMP_InputField f: yield return ("text", $"\"{f.text}\""); break;
            case TMP_Dropdown d: yield return ("value", d.value.ToString(Invariant)); break;
            case Slider s: yield return ("value", Format(s.value)); break;
            case RawImage r when final && r.texture is Texture2D tex:
                yield return ("drawn", $"{tex.GetPixels().Count(p => p != Color.white)} pixels not white"); break;
            case Image i: yield return ("colour", i.color.ToString()); break;
            case MasterVolumeMixer m when m.audioMixer != null && m.audioMixer.GetFloat(m.volumeParameter, out float db):
                yield return (m.volumeParameter, Format(db) + " dB"); break;
        }
        if (c is Button b) yield return ("interactable", b.interactable ? "yes" : "no");
    }

    static Dictionary<string, string> Facts(GameObject go, bool final = true)
    {
        var facts = new Dictionary<string, string>();
        foreach (Component c in go.GetComponents<Component>())
            foreach (var (key, value) in Facts(c, final)) facts[key] = value;
        return facts;
    }

    /// <summary>
    /// Prints what changed since the last report. Between the frames of a wait a value is printed
    /// only once it has held for a fifth of a second, so text being typed out shows once, whole.
    /// </summary>
    void Report(bool final = true)
    {
        if (Engine.SceneLoads != scenesSeen)
        {
            scenesSeen = Engine.SceneLoads;
            output.WriteLine($"scene loaded: {Engine.ActiveScene}");
        }
        var now = Engine.Objects.ToDictionary(go => go, go => (visible: go.activeInHierarchy, parent: go.transform.parent?.gameObject));
        foreach (var (go, was) in seen)
            if (!now.ContainsKey(go) && (was.parent is null || now.ContainsKey(was.parent)))
                output.WriteLine($"{Display(go)} destroyed");
        foreach (var (go, state) in now)
        {
            bool known = seen.TryGetValue(go, out var was);
            GameObject parent = state.parent;
            bool parentChanged = parent != null && (!seen.TryGetValue(parent, out var p) || p.visible != now[parent].visible);
            if ((known ? was.visible != state.visible : state.visible) && !parentChanged)
                output.WriteLine($"{Display(go)} {(state.visible ? "shown" : "hidden")}");
            if (!state.visible)
            {
                printed.Remove((go, "text"));
                continue;
            }
            foreach (var (key, value) in Facts(go, final))
            {
                var k = (go, key);
                if (!latest.TryGetValue(k, out var last) || last.value != value) latest[k] = (value, Engine.Frame);
                if (!printed.TryGetValue(k, out string before))
                {
                    if (key != "text") { printed[k] = value; continue; }
                    before = "\"\"";
                }
                if (value == before || !(final || Engine.Frame - latest[k].since >= 10)) continue;
                output.WriteLine($"{Display(go)}: {(key == "text" ? "" : key + " ")}{value}");
                printed[k] = value;
            }
        }
        seen = now;

        string camera = now.Where(o => o.Value.visible).Select(o => o.Key.GetComponent<CinemachineCamera>())
            .Where(c => c != null).OrderByDescending(c => c.Priority).FirstOrDefault()?.name;
        if (camera != liveCamera && camera != null) output.WriteLine($"live camera: {camera}");
        liveCamera = camera;

        for (; soundsHeard < Engine.Sounds.Count; soundsHeard++)
            output.WriteLine($"sound: {Engine.Sounds[soundsHeard]}");
    }

    void Show(GameObject go)
    {
        Transform t = go.transform;
        output.WriteLine($"{Display(go)}: {(go.activeInHierarchy ? "shown" : "hidden")}, position {t.position}, " +
                         $"rotation {t.eulerAngles}, parent {(t.parent != null ? t.parent.name : "none")}");
        foreach (Component c in go.GetComponents<Component>().Where(c => !(c is Transform)))
        {
            string facts = string.Join(", ", Facts(c).Select(f => f.key == "text" ? f.value : f.key + " " + f.value));
            output.WriteLine($"  {c.GetType().Name}{(facts.Length > 0 ? ": " + facts : "")}");
        }
        for (int i = 0; i < t.childCount; i++)
            if (t.GetChild(i).name == "label")
                output.WriteLine($"  label: {Facts(t.GetChild(i).gameObject).GetValueOrDefault("text")}");
    }
}
