using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start: plays the host. Registers the scenes, loads SplashScene, then reads one command a
/// line from standard input until its end or Application.Quit().
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Console.OutputEncoding = Encoding.UTF8;
        int data = Array.IndexOf(args, "--data");
        Host.Start(data >= 0 && data + 1 < args.Length ? args[data + 1] : "save");
        string line;
        while (!Engine.QuitRequested && (line = Console.ReadLine()) != null) Host.Execute(line);
        return 0;
    }
}

public static class Host
{
    /// <summary>Starts the engine afresh with its data in dataDir and loads the given scene.</summary>
    public static void Start(string dataDir, string scene = Scenes.Splash)
    {
        Engine.Reset();
        Directory.CreateDirectory(dataDir);
        Application.persistentDataPath = Path.GetFullPath(dataDir);
        Scenes.Register();
        SceneManager.LoadScene(scene);
        Engine.Frame();
    }

    public static void Execute(string line)
    {
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0) return;
        string rest = line.Trim().Substring(w[0].Length).Trim();
        switch (w[0])
        {
            case "wait": Engine.Run(F(w[1])); break;
            case "key": Key(Enum.Parse<KeyCode>(w[1]), Engine.FrameSeconds); break;
            case "hold": Key(Enum.Parse<KeyCode>(w[1]), F(w[2])); break;
            case "drag": Drag(new Vector2(F(w[1]), F(w[2])), new Vector2(F(w[3]), F(w[4]))); break;
            case "click": Click(rest); break;
            case "photo":
                UnityEngine.Object.FindAnyObjectByType<PhotoLoader>()?.LoadPhoto(rest);
                Engine.Frame();
                break;
            case "show": Show(); break;
            case "where": Where(rest); break;
            default: Console.WriteLine("unknown command: " + w[0]); break;
        }
    }

    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Key(KeyCode key, float seconds)
    {
        Input.SetKey(key, true);
        Engine.Run(seconds);
        Input.SetKey(key, false);
        Engine.Frame();
    }

    public static void Drag(Vector2 from, Vector2 to)
    {
        Input.mousePosition = from;
        Input.SetMouseButton(true);
        Engine.Frame();
        for (int i = 1; i <= 10; i++)
        {
            Input.mousePosition = from + (to - from) * (i / 10f);
            Engine.Frame();
        }
        Input.SetMouseButton(false);
        Engine.Frame();
    }

    public static void Click(string name)
    {
        Button button = Find(name)?.GetComponent<Button>();
        if (button == null) Console.WriteLine("no button " + name);
        else button.onClick.Invoke();
        Engine.Frame();
    }

    /// <summary>The first active object of that name, in hierarchy order.</summary>
    public static GameObject Find(string name) => Active().FirstOrDefault(go => go.name == name);

    static IEnumerable<GameObject> Active()
    {
        var stack = new Stack<Transform>(Engine.Roots.Reverse().Select(go => go.transform));
        while (stack.Count > 0)
        {
            Transform t = stack.Pop();
            if (!t.gameObject.activeInHierarchy) continue;
            yield return t.gameObject;
            for (int i = t.childCount - 1; i >= 0; i--) stack.Push(t.GetChild(i));
        }
    }

    static void Show()
    {
        Console.WriteLine("scene: " + SceneManager.GetActiveScene().name);
        foreach (GameObject go in Active())
        {
            string text = go.GetComponent<Text>()?.text ?? go.GetComponent<TextMeshProUGUI>()?.text;
            if (text != null) Console.WriteLine($"text {go.name}: {text}");
            if (go.GetComponent<Button>() != null) Console.WriteLine("button " + go.name);
        }
    }

    static void Where(string name)
    {
        GameObject go = Find(name);
        if (go == null)
        {
            Console.WriteLine("nothing named " + name);
            return;
        }
        Vector3 p = go.transform.position;
        float angle = go.transform.eulerAngles.z;
        if (angle > 180f) angle -= 360f;
        string size = go.GetComponent<Camera>() is Camera c ? string.Format(CultureInfo.InvariantCulture, " size {0:F2}", c.orthographicSize) : "";
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} at ({1:F2}, {2:F2}) angle {3:F1}{4}", name, p.x, p.y, angle, size));
    }
}
