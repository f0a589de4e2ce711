using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part of starting the game: registers the scenes, loads the menu and plays frames
/// of 1/60 s. Each input line is a step: "KEY... SECONDS" holds those keys that long, "click NAME"
/// presses the button of that name, "slide NAME VALUE" sets that slider. A status line follows each
/// step; a scene loaded by the step runs its starting frame first, as Unity starts a scene before the
/// player can act on it.
/// </summary>
public static class Program
{
    private const float Frame = 1f / 60f;

    public static void Main()
    {
        UnityEngine.Random.InitState(1);
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Menu);
        RunFrame();
        Status();
        string line;
        while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            bool endsInNumber = float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float number);
            if (words[0] == "click")
            {
                Click(line.Trim().Substring(5).Trim());
            }
            else if (words[0] == "slide" && words.Length > 2 && endsInNumber)
            {
                Slide(string.Join(" ", words[1..^1]), number);
            }
            else if (endsInNumber)
            {
                Hold(words[..^1], number);
            }
            else
            {
                Console.WriteLine("Input: KEY... SECONDS (e.g. w leftShift 1.5), click NAME, or slide NAME VALUE");
                continue;
            }
            Status();
        }
    }

    /// <summary>Holds the keys for the given seconds, then releases them and runs one more frame.</summary>
    public static void Hold(string[] keys, float seconds)
    {
        foreach (string key in keys) EngineHost.SetKey(key, true);
        int frames = Math.Max(1, (int)Math.Round(seconds / Frame));
        for (int i = 0; i < frames && !EngineHost.HasQuit; i++) EngineHost.RunFrame(Frame);
        foreach (string key in keys) EngineHost.SetKey(key, false);
        RunFrame();
    }

    /// <summary>Presses the active button of that name, as a click would.</summary>
    public static void Click(string name)
    {
        Button button = Scenes.Buttons.Find(b => b != null && b.name == name && b.gameObject.activeInHierarchy);
        if (button == null || !button.interactable)
        {
            Console.WriteLine($"No active button '{name}'");
            return;
        }
        button.onClick.Invoke();
        RunFrame();
    }

    /// <summary>Sets the active slider of that name, as dragging it would.</summary>
    public static void Slide(string name, float value)
    {
        Slider slider = Scenes.Sliders.Find(s => s != null && s.name == name && s.gameObject.activeInHierarchy);
        if (slider == null)
        {
            Console.WriteLine($"No active slider '{name}'");
            return;
        }
        slider.value = value;
        RunFrame();
    }

    /// <summary>Runs one frame, then the starting frame of a scene that it loaded.</summary>
    private static void RunFrame()
    {
        int loads = Scenes.Loads;
        EngineHost.RunFrame(Frame);
        if (Scenes.Loads != loads) EngineHost.RunFrame(Frame);
    }

    private static void Status()
    {
        GameObject player = GameObject.FindGameObjectWithTag("Player");
        string position = player != null ? player.transform.position.ToString() : "-";
        string health = healthSystem.Instance != null ? healthSystem.Instance.health.ToString(CultureInfo.InvariantCulture) : "-";
        string karma = KarmaSystem.Instance != null ? KarmaSystem.Instance.GetKarma().ToString(CultureInfo.InvariantCulture) : "-";
        string shown = string.Join(" ", Scenes.Panels.FindAll(p => p != null && p.activeInHierarchy).ConvertAll(p => p.name));
        string door = Scenes.Door != null && Scenes.Door.isOpen ? " door open" : "";
        Console.WriteLine($"[{SceneManager.GetActiveScene().name}] player {position} health {health} karma {karma} timeScale {Time.timeScale}{door} {shown}".TrimEnd());
    }
}
