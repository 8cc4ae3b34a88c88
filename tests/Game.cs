// Drives the game as the player does, on save data and a ranking store of its own.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Game : IDisposable
{
    public readonly string Dir;
    public Host Host;
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    // the game's static state as a fresh start of the app has it
    static readonly (FieldInfo field, object value)[] statics = typeof(GameManager).Assembly.GetTypes()
        .Where(t => !t.ContainsGenericParameters)
        .SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
        .Where(f => !f.IsLiteral && !f.IsInitOnly).Select(f => (f, f.GetValue(null))).ToArray();

    public Game(Action seed = null, string lang = "en_US.UTF-8", string dir = null)
    {
        foreach (var (field, value) in statics)
            field.SetValue(null, value is System.Collections.IList ? Activator.CreateInstance(value.GetType()) : value);
        // Each game gets its own temporary folder for saves unless a folder is passed in.
        Dir = dir ?? Directory.CreateTempSubdirectory("poppinballz").FullName;
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Dir);
        Environment.SetEnvironmentVariable("LANG", lang);
        Console.SetOut(output);
        PlayerLoop.Reset();
        // The seed runs before the Host exists and is saved, so the app starts on the seeded
        // prefs.
        seed?.Invoke();
        PlayerPrefs.Save();
        // Errors are cleared so that Run's check sees only this game's errors.
        Debug.errorCount = 0;
        Host = new Host();
    }

    /// <summary>Runs the player's commands; what they printed.</summary>
    public string Run(params string[] commands)
    {
        // Run returns only the text printed during this call.
        int start = output.GetStringBuilder().Length;
        foreach (var c in commands) Host.Execute(c);
        Assert.Equal(0, Debug.errorCount);
        return output.ToString().Substring(start);
    }

    /// <summary>Quits and starts the player again on the same saves.</summary>
    public void Restart()
    {
        // The app quits first, so it can save before the next Host starts on the same folder.
        Host.Execute("quit");
        PlayerLoop.Reset();
        Host = new Host();
    }

    public void ToStage() => Run("wait 4", "click btnStart", "wait 6");

    public static T Find<T>(string name = null) where T : Component =>
        PlayerLoop.Objects().SelectMany(o => o.GetComponents<T>()).FirstOrDefault(c => name == null || c.name == name);

    public static Text Text(string name) => Find<Text>(name);

    public static T Field<T>(object obj, string name) =>
        (T)obj.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(obj);

    /// <summary>An obstacle on the stage, made the given kind through its own SetUp.</summary>
    public static Obstacle Obstacle(ObstacleParameter.Name name, int hp = 5)
    {
        // This takes the first live obstacle in a Row that still has hit points. It throws if
        // there is none. It can return the same obstacle again while that obstacle stays alive.
        var obstacle = PlayerLoop.Objects().Where(o => o.activeInHierarchy).Select(o => o.GetComponent<Obstacle>())
            .First(o => o != null && o.hitPoint > 0 && o.transform.parent.GetComponent<Row>() != null);
        var data = GameManager.Instance.obstacleParameter.DataList[(int)name];
        obstacle.SetUp(hp, name, data.Type, data.Sprite);
        return obstacle;
    }

    /// <summary>The player's Tag#N name of an object.</summary>
    public static string Spec(Component c) =>
        $"{c.tag}#{PlayerLoop.Objects().Where(o => o.activeInHierarchy && o.tag == c.tag).ToList().IndexOf(c.gameObject) + 1}";

    public string Hit(Component a, Component b) => Run($"contact {Spec(a)} {Spec(b)}");

    /// <summary>Game over at the danger line, then the continue screen after 2 s.</summary>
    public string GameOver() => Run($"contact {Spec(Obstacle(ObstacleParameter.Name.Square))} DangerLine#1", "wait 3");

    /// <summary>Game over, the continue skipped, then the result (or the rank-in first).</summary>
    public void SkipToResult()
    {
        GameOver();
        Run("wait 3", "click btnSkip", "wait 5");
    }

    /// <summary>
    /// n counts from 1.
    /// </summary>
    public static Ball Ball(int n = 1) => StageController.Instance.ballList[n - 1];

    public void Dispose()
    {
        Console.SetOut(console);
        PlayerLoop.Reset();
    }
}
