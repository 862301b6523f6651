using System;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The engine's state is static: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test gets its own persistentDataPath, a clean engine and the game's printed lines.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        Console.SetOut(output);
        typeof(LiteLocalization).GetField("inited", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        LiteLocalization.SetLang(LiteLocalization.Lang.RU);
    }

    /// <summary>All the game printed so far.</summary>
    protected string Output => output.ToString();

    /// <summary>How many printed lines are this line, spaces trimmed.</summary>
    protected int Count(string line) => Output.Split('\n').Count(l => l.Trim() == line);

    protected static string Scene => SceneManager.GetActiveScene().name;
    protected static string Label(string name) => Find(name).GetComponent<TextMeshProUGUI>().text;

    protected void Start(string scene = Scenes.Splash) => Host.Start(Dir, scene);

    /// <summary>Through LoadingScene (which keeps the GameManager) into the given scene.</summary>
    protected void StartIn(string scene)
    {
        Start(TagManager.TAG_LOADING_SCENE);
        Engine.Run(0.2f);
        SceneManager.LoadScene(scene);
        Engine.Frame();
        Engine.Frame();
    }

    protected static GameObject Find(string name) => Host.Find(name);
    protected static void Run(string commands)
    {
        foreach (string line in commands.Split('\n')) Host.Execute(line);
    }

    protected static T Field<T>(object target, string name)
    {
        for (Type t = target.GetType(); t != null; t = t.BaseType)
        {
            FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            if (f != null) return (T)f.GetValue(target);
        }
        throw new MissingFieldException(target.GetType().Name, name);
    }

    public void Dispose()
    {
        Engine.Reset();
        Console.SetOut(console);
        try { Directory.Delete(Dir, true); } catch (IOException) { }
    }
}
