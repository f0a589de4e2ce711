using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part of starting the game: registers the scenes, loads the menu and plays frames
/// of 1/60 s. Each input line is a step: "KEY... SECONDS" holds those keys that long, "click NAME"
/// presses the button of that name. A status line follows each step.
/// </summary>
public static class Program
{
    private const float Frame = 1f / 60f;

    public static void Main()
    {
        UnityEngine.Random.InitState(1);
        Scenes.Register();
        SceneManager.LoadScene(Scenes.Menu);
        EngineHost.RunFrame(Frame);
        Status();
        string line;
        while (!EngineHost.HasQuit && (line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "click")
            {
                Click(line.Trim().Substring(5).Trim());
            }
            else if (float.TryParse(words[words.Length - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
            {
                Hold(words[..^1], seconds);
            }
            else
            {
                Console.WriteLine("Input: KEY... SECONDS (e.g. w leftShift 1.5), or click NAME");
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
        EngineHost.RunFrame(Frame);
    }

    private static void Click(string name)
    {
        Button button = Scenes.Buttons.Find(b => b != null && b.name == name && b.gameObject.activeInHierarchy);
        if (button == null || !button.interactable)
        {
            Console.WriteLine($"No active button '{name}'");
            return;
        }
        button.onClick.Invoke();
        EngineHost.RunFrame(Frame);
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
