// The host's part of Unity: loads scene 0, runs the frame loop and turns commands into touches,
// clicks, physics contacts and the application's pause and quit.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Keeps simulated fingers between commands and moves the game forward only in fixed frames of 1/60
/// s.
/// </summary>
public class Host
{
    public const float FrameTime = 1f / 60f;
    readonly List<Touch> fingers = new List<Touch>();
    /// <summary>
    /// Finger ids only increase, so a released finger's id is never reused.
    /// </summary>
    int nextFinger;

    public Host()
    {
        // Scenes are registered before scene 0 is loaded, and one frame runs before any command is
        // read.
        PlayerLoop.Reset();
        Scenes.Register();
        PlayerLoop.LoadFirstScene(0);
        Frame();
    }

    /// <summary>Runs one command; false once the player quits.</summary>
    public bool Execute(string line)
    {
        // Runs of spaces are dropped, so words may be separated by any number of spaces.
        var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines that start with # are skipped without ending the session.
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        switch (words[0])
        {
            case "wait":
                Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                break;
            case "click":
                // An optional second word picks the k-th clickable button with that name; without
                // it, the first is used.
                Click(words[1], words.Length > 2 ? int.Parse(words[2]) : 1);
                break;
            case "type":
                var field = Find<InputField>(words[1]).FirstOrDefault(f => f.gameObject.activeInHierarchy);
                if (field == null) { Console.WriteLine($"no input field: {words[1]}"); break; }
                // The remaining words are rejoined with single spaces, so repeated spaces in the
                // typed text collapse.
                field.text = string.Join(" ", words.Skip(2));
                Console.WriteLine($"typed {words[1]}");
                break;
            case "touch":
                // A new finger is published as Began for exactly one frame and then turns
                // Stationary until it is released.
                fingers.Add(new Touch { fingerId = nextFinger++, phase = TouchPhase.Began,
                    position = new Vector2(float.Parse(words[1], CultureInfo.InvariantCulture), float.Parse(words[2], CultureInfo.InvariantCulture)) });
                Frame();
                break;
            case "release":
                // Every held finger is marked Ended with its id and position kept; Frame delivers
                // that phase once and then drops it.
                for (int i = 0; i < fingers.Count; i++) fingers[i] = new Touch { fingerId = fingers[i].fingerId, position = fingers[i].position, phase = TouchPhase.Ended };
                Frame();
                break;
            case "contact":
                var a = Tagged(words[1]);
                var b = Tagged(words[2]);
                // If either tag spec finds no object, PlayerLoop.Contact is not called and the
                // miss is printed.
                Console.WriteLine(a != null && b != null && PlayerLoop.Contact(a, b) ? $"contact {words[1]} {words[2]}" : $"no contact: {words[1]} {words[2]}");
                break;
            case "pause":
            case "resume":
                PlayerLoop.ApplicationPause(words[0] == "pause");
                Console.WriteLine(words[0] == "pause" ? "paused" : "resumed");
                break;
            case "show":
                Show();
                break;
            case "quit":
                // Returning false ends the read loop in Program.
                PlayerLoop.ApplicationQuit();
                return false;
            default:
                Console.WriteLine($"unknown command: {words[0]}");
                break;
        }
        return true;
    }

    public void Wait(float seconds)
    {
        // Seconds are rounded to whole frames: 0.5 s is 30 frames, while 0.005 s rounds to 0 and
        // runs none.
        for (int n = (int)Math.Round(seconds / FrameTime); n > 0; n--) Frame();
    }

    void Frame()
    {
        // Touches can be seen in Input.touches only during PlayerLoop.Frame and are cleared
        // afterwards.
        Input.touches = fingers.ToArray();
        PlayerLoop.Frame(FrameTime);
        fingers.RemoveAll(f => f.phase == TouchPhase.Ended);
        for (int i = 0; i < fingers.Count; i++) fingers[i] = new Touch { fingerId = fingers[i].fingerId, position = fingers[i].position, phase = TouchPhase.Stationary };
        Input.touches = new Touch[0];
    }

    /// <summary>
    /// Instantiated copies carry a (Clone) suffix, so both spellings match; inactive objects are
    /// included here and callers filter them.
    /// </summary>
    static IEnumerable<T> Find<T>(string name) where T : Component =>
        PlayerLoop.Objects().Where(o => o.name == name || o.name == name + "(Clone)").SelectMany(o => o.GetComponents<T>());

    void Click(string name, int k)
    {
        // For click btnShop 2, Skip(1) gives the second clickable btnShop; a k of 0 or less acts
        // like 1.
        var button = Find<Button>(name).Where(PlayerLoop.Clickable).Skip(k - 1).FirstOrDefault();
        Console.WriteLine(button != null && PlayerLoop.Click(button) ? $"clicked {name}" : $"not clickable: {name}");
    }

    /// <summary>Tag#N: the N-th active object with that tag.</summary>
    public static GameObject Tagged(string spec)
    {
        // For Ball#3, the parts are Ball and 3 and the third active Ball is returned; a bare tag
        // means the first.
        var parts = spec.Split('#');
        int n = parts.Length > 1 ? int.Parse(parts[1]) : 1;
        return PlayerLoop.Objects().Where(o => o.activeInHierarchy && o.tag == parts[0]).Skip(n - 1).FirstOrDefault();
    }

    static bool Visible(Component c)
    {
        if (!c.gameObject.activeInHierarchy) return false;
        // The walk starts at the component's own transform and goes through every ancestor, so a
        // zero-scaled parent or a CanvasGroup at alpha 0 anywhere above hides it.
        for (var t = c.transform; t != null; t = t.parent)
        {
            if (t.localScale.x == 0 || t.localScale.y == 0) return false;
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha <= 0f) return false;
        }
        return true;
    }

    /// <summary>
    /// Builds a slash-separated path from the root, such as Canvas/ResultUI/textScore.
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    void Show()
    {
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        Console.WriteLine($"scene {scene.buildIndex} {scene.name}");
        var objects = PlayerLoop.Objects();
        // Only visible, non-transparent, non-empty texts are listed, each on one line with
        // newlines turned into spaces.
        foreach (var text in objects.SelectMany(o => o.GetComponents<Text>()))
            if (Visible(text) && text.color.a > 0f && !string.IsNullOrEmpty(text.text)) Console.WriteLine($"{Path(text.transform)}: {text.text.Replace("\n", " ")}");
        foreach (var button in objects.SelectMany(o => o.GetComponents<Button>()).Where(PlayerLoop.Clickable))
            Console.WriteLine($"button {button.name.Replace("(Clone)", "")} [{button.image?.sprite?.name}]");
        foreach (var tag in new[] { "Ball", "Obstacle" })
        {
            int n = 0;
            // Numbering starts at 1 in the order Tagged uses, so a printed Ball#2 can be passed
            // straight to contact.
            foreach (var o in objects.Where(o => o.activeInHierarchy && o.tag == tag)) Console.WriteLine($"{tag}#{++n} {o.name}");
        }
    }
}
