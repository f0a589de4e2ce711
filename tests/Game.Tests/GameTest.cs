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
        Restart();
        PlayerPrefs.DeleteAll();
        UnityEngine.Random.InitState(1);
    }

    /// <summary>Starts the game anew: the engine forgets everything but the prefs saved to disk.</summary>
    protected static void Restart()
    {
        EngineHost.Reset();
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

    /// <summary>Loads a scene that build makes.</summary>
    protected static void LoadBuilt(Action build)
    {
        EngineHost.RegisterScene("Test", build);
        Load("Test");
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

    protected static GameObject Panel(string name) => Scenes.Panels.Find(p => p != null && p.name == name);

    protected static void Click(string name) => Scenes.Buttons.Find(b => b != null && b.name == name && b.gameObject.activeInHierarchy).onClick.Invoke();

    /// <summary>Reads a private field of a script.</summary>
    protected static T Field<T>(Component target, string name) => (T)EngineHost.GetField(target, name);

    /// <summary>An FPCotnroler player: its body the pivot, a main camera child with the arms under it, both bobs, two step sounds.</summary>
    protected static FPCotnroler MakeFpPlayer(Vector3 position, float health)
    {
        GameObject player = Scenes.Make("FPPlayer", null, position);
        player.tag = "Player";
        CharacterController body = player.AddComponent<CharacterController>();
        GameObject cam = Scenes.Make("Camera", player.transform, new Vector3(0f, 0.6f, 0f));
        cam.tag = "MainCamera";
        cam.AddComponent<Camera>();
        GameObject arms = Scenes.Make("Arms", cam.transform);
        GameObject diePanel = Scenes.Make("DiePanel");
        diePanel.SetActive(false);
        FPCotnroler fp = Scenes.Add<FPCotnroler>(player, "playerCamera", cam, "pivot", player.transform);
        fp.characterController = body;
        fp.canMove = true;
        fp.health = health;
        fp.DiePanel = diePanel;
        fp.audioSource = player.AddComponent<AudioSource>();
        fp.stepSound = new AudioClip { name = "step1" };
        fp.stepSound2 = new AudioClip { name = "step2" };
        fp.headBob = Scenes.Add<HeadBob>(cam, "cameraTransform", cam.transform);
        fp.armsBob = Scenes.Add<HeadBob>(arms, "cameraTransform", arms.transform);
        fp.headBob.characterController = fp.armsBob.characterController = body;
        return fp;
    }
}
