using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test on a fresh engine with the example's scenes registered, PlayerPrefs in a file of
/// the test run's own (emptied) and a fixed random seed.
/// </summary>
public abstract class GameTest : IDisposable
{
    protected const float Frame = 1f / 60f;

    protected GameTest()
    {
        Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", Path.Combine(Path.GetTempPath(), $"game-tests-{Environment.ProcessId}.prefs"));
        EngineHost.Reset();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(1);
        Scenes.Register();
    }

    public void Dispose() => EngineHost.Reset();

    /// <summary>Loads a scene and runs the frame that starts it.</summary>
    protected static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        Run(Frame);
        Run(Frame);
    }

    /// <summary>Runs frames of 1/60 s for the given seconds.</summary>
    protected static void Run(float seconds)
    {
        for (int i = 0; i < Math.Max(1, (int)Math.Round(seconds / Frame)); i++) EngineHost.RunFrame(Frame);
    }

    /// <summary>Holds the keys for the given seconds, then releases them and runs one more frame.</summary>
    protected static void Hold(float seconds, params string[] keys) => Program.Hold(keys, seconds);

    protected static T Find<T>() where T : Object => Object.FindFirstObjectByType<T>();

    protected static GameObject Player => GameObject.FindGameObjectWithTag("Player");

    protected static void Click(string name) => Scenes.Buttons.Find(b => b != null && b.name == name && b.gameObject.activeInHierarchy).onClick.Invoke();

    /// <summary>Reads a private field of a script.</summary>
    protected static T Field<T>(Component target, string name) => (T)EngineHost.GetField(target, name);
}
