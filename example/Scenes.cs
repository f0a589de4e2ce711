using System;
using System.Collections.Generic;
using System.IO;
using GameJam.Manager;
using GameJam.PlayerController;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

/// <summary>
/// Builds the game's scenes in code as their scene files would: objects, components, serialized
/// references, tags and the buttons' listeners. The level is laid out along +z from the player.
/// </summary>
public static class Scenes
{
    public const string Menu = "Menu";
    /// <summary>The names the code loads the level by: LevelManager's first level, NewGame's and the five level buttons'.</summary>
    public static readonly string[] LevelNames = { "Level1", "SampleScene", "SampleScene 1", "SampleScene 2", "SampleScene 3", "SampleScene 4", "SampleScene 5" };
    private const int IgnoreRaycast = 2;

    /// <summary>Every button built, for the host's clicks.</summary>
    public static readonly List<Button> Buttons = new List<Button>();
    /// <summary>Every slider built, for the host's slides.</summary>
    public static readonly List<Slider> Sliders = new List<Slider>();
    /// <summary>How many scenes have been built, so the host can let one it has just loaded start.</summary>
    public static int Loads;
    /// <summary>The prompts and panels that the scripts show and hide, for the host's status line.</summary>
    public static readonly List<GameObject> Panels = new List<GameObject>();
    public static Door Door;

    public static void Register()
    {
        EngineHost.RegisterScene(Menu, () => { Loads++; BuildMenu(); });
        foreach (string name in LevelNames)
        {
            EngineHost.RegisterScene(name, () => { Loads++; BuildLevel(name); });
        }
    }

    private static void BuildMenu()
    {
        LevelManager levelManager = Make("LevelManager").AddComponent<LevelManager>();
        MakeButton("Play", null, levelManager.Play);
        MakeButton("Exit", null, levelManager.Exit);

        GameObject levels = Make("LevelPanel");
        Button[] levelButtons = new Button[5];
        for (int i = 0; i < levelButtons.Length; i++)
        {
            levelButtons[i] = MakeButton("Level " + (i + 1), levels.transform, null);
        }
        Add<SimpleLevelPanel>(levels, "levelButtons", levelButtons);

        GameObject sound = Make("SoundSettings");
        Slider slider = Make("Volume", sound.transform).AddComponent<Slider>();
        Sliders.Add(slider);
        Button mute = MakeButton("Mute", sound.transform, null);
        Add<SoundSettings>(sound, "mixer", new AudioMixer(), "audioSlider", slider, "muteButton", mute, "toggleSprite", Make("MutedIcon", sound.transform));
    }

    private static void BuildLevel(string sceneName)
    {
        Make("KarmaSystem").AddComponent<KarmaSystem>();
        Make("HealthSystem").AddComponent<healthSystem>();
        SaveSceneManager saveScene = Make("SaveSceneManager").AddComponent<SaveSceneManager>();

        // HUD
        GameObject hud = Make("HUD");
        GameObject heart = Make("Heart", hud.transform);
        heart.AddComponent<Image>();
        heart.AddComponent<AudioSource>();
        HeartFill heartFill = Add<HeartFill>(heart, "heartbeatClip", new AudioClip { name = "heartbeat" });
        GameObject monitor = new GameObject("HeartMonitor", typeof(RectTransform));
        monitor.transform.SetParent(hud.transform, false);
        ((RectTransform)monitor.transform).sizeDelta = new Vector2(200f, 80f);
        HeartMonitor heartMonitor = Add<HeartMonitor>(monitor, "calmPulse", new Sprite(), "mediumPulse", new Sprite(), "highPulse", new Sprite(), "nonePulse", new Sprite(), "flatline", new Sprite());
        GameObject overlay = Make("DamageOverlay", hud.transform);
        overlay.AddComponent<CanvasGroup>();
        overlay.AddComponent<Image>();
        DamageOverlay damageOverlay = overlay.AddComponent<DamageOverlay>();

        puaseScript pause = hud.AddComponent<puaseScript>();
        pause.pausePanel = Make("PausePanel", hud.transform);
        MakeButton("Resume", pause.pausePanel.transform, pause.Resume);
        MakeButton("Menu", pause.pausePanel.transform, () => pause.GoToMenu(Menu));

        GameObject diePanel = Make("DiePanel", hud.transform);
        MakeButton("Restart", diePanel.transform, () => saveScene.LoadScene(sceneName));
        MakeButton("NewGame", diePanel.transform, saveScene.NewGame);

        ShowPopup popup = hud.AddComponent<ShowPopup>();
        popup.popupPanel = Make("KarmaPopup", hud.transform);

        GameObject pickUpPrompt = Make("PickUpPrompt", hud.transform);
        GameObject pickUpIcon = Make("PickUpIcon", hud.transform);
        GameObject doorPrompt = Make("DoorPrompt", hud.transform);
        Panels.Clear();
        Panels.AddRange(new[] { doorPrompt, pickUpPrompt, pickUpIcon, pause.pausePanel, diePanel, popup.popupPanel });
        Panels.ForEach(panel => panel.SetActive(false));

        // Player, after the HUD, so the HUD has started when the player hands it the starting health.
        GameObject player = Make("Player");
        player.tag = "Player";
        Add<SaveManager>(Make("SaveManager"), "player", player);
        player.AddComponent<Rigidbody>();
        player.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        Add<Animator>(player, "layerNames", new[] { "Base Layer", "Attack" });
        PlayerInput playerInput = player.AddComponent<PlayerInput>();
        playerInput.actions = InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "PlayerControls.inputactions")));
        Add<InputManager>(player, "PlayerInput", playerInput);
        GameObject cameraObject = Make("Camera", player.transform, new Vector3(0f, 1.6f, 0f));
        cameraObject.tag = "MainCamera";
        cameraObject.AddComponent<Camera>();
        PlyerController controller = Add<PlyerController>(player, "cameraTransform", cameraObject.transform, "damageOverlay", damageOverlay,
            "heartFill", heartFill, "heartMonitor", heartMonitor, "diePanel", diePanel);
        PlayerInteractions interactions = player.AddComponent<PlayerInteractions>();
        interactions.holdPoint = Make("HoldPoint", cameraObject.transform, new Vector3(0.3f, -0.4f, 0.8f)).transform;
        interactions.pickUpPrompt = pickUpPrompt;
        interactions.pickUpTextP = pickUpPrompt.AddComponent<TextMeshProUGUI>();
        interactions.pickUpIconOB = pickUpIcon;
        interactions.pickUpIcon = pickUpIcon.AddComponent<Image>();

        // Door at z 4: its prompt shows within 3 m.
        GameObject doorObject = Make("Door", null, new Vector3(0f, 0f, 4f));
        Door door = Add<Door>(doorObject, "door", Make("DoorLeaf", doorObject.transform, new Vector3(-1f, 0f, 0f)),
            "auidoSource", doorObject.AddComponent<AudioSource>(), "openSound", new AudioClip { name = "door" });
        Door = door;
        door.pickUpPrompt = doorPrompt;
        door.pickUpTextP = doorPrompt.AddComponent<TextMeshProUGUI>();

        // Save point at z 8.
        GameObject savePoint = Make("SavePoint", null, new Vector3(0f, 0f, 8f));
        savePoint.layer = IgnoreRaycast;
        SphereCollider saveTrigger = savePoint.AddComponent<SphereCollider>();
        saveTrigger.isTrigger = true;
        saveTrigger.radius = 1f;
        Add<SavePoint>(savePoint, "savePointID", 1, "savePointName", "Checkpoint 1");

        // Dark zone from z 12 to 20, with a hostage at z 14 and an enemy at z 18 facing the player.
        GameObject dark = Make("DarkZone", null, new Vector3(0f, 0f, 16f));
        dark.tag = "Dark";
        dark.layer = IgnoreRaycast;
        BoxCollider darkBox = dark.AddComponent<BoxCollider>();
        darkBox.isTrigger = true;
        darkBox.center = new Vector3(0f, 1f, 0f);
        darkBox.size = new Vector3(10f, 4f, 8f);
        dark.AddComponent<DarkZone>();

        GameObject hostageObject = Make("Hostage", null, new Vector3(1.5f, 0f, 14f));
        hostageObject.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        hostageObject.AddComponent<MeshRenderer>();
        Hostage hostage = hostageObject.AddComponent<Hostage>();

        GameObject enemy = Make("Enemy", null, new Vector3(0f, 0f, 18f));
        enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        enemy.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
        enemy.AddComponent<NavMeshAgent>();
        Add<Animator>(enemy, "layerNames", new[] { "Base Layer", "Damage" });
        NPC_AI npc = enemy.AddComponent<NPC_AI>();
        npc.player = player.transform;
        npc.hostage = hostageObject.transform;
        npc.npcType = NPC_AI.NPCType.NaturalEnemy;
        npc.state = NPC_AI.State.Enemy;
        npc.eyes = Make("Eyes", enemy.transform, new Vector3(0f, 1.7f, 0f));
        GameObject attack = Make("AttackCollider", enemy.transform, new Vector3(0f, 0f, 0f));
        attack.layer = IgnoreRaycast;
        SphereCollider attackTrigger = attack.AddComponent<SphereCollider>();
        attackTrigger.isTrigger = true;
        attackTrigger.center = new Vector3(0f, 1f, 0.9f);
        attackTrigger.radius = 0.6f;
        npc.attackCol = attack.AddComponent<AttackColider>();
        attack.SetActive(false);
        enemy.AddComponent<EnemyHealth>();
        hostage.allNPCs = new[] { npc };

        // Exit at z 30, back to the menu.
        GameObject exit = Make("Exit", null, new Vector3(0f, 0f, 30f));
        exit.layer = IgnoreRaycast;
        BoxCollider exitBox = exit.AddComponent<BoxCollider>();
        exitBox.isTrigger = true;
        exitBox.center = new Vector3(0f, 1f, 0f);
        exitBox.size = new Vector3(6f, 4f, 1f);
        LevelDoorTrigger levelDoor = Add<LevelDoorTrigger>(exit, "SceneName", Menu);
        levelDoor.hostages = new[] { hostage };
        levelDoor.controller = controller;
        levelDoor.levelPanel = Make("LevelProgress").AddComponent<SimpleLevelPanel>();
    }

    public static GameObject Make(string name, Transform parent = null, Vector3 localPosition = default(Vector3))
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        go.transform.localPosition = localPosition;
        return go;
    }

    /// <summary>Adds a component and sets its serialized fields, given as name and value pairs.</summary>
    public static T Add<T>(GameObject go, params object[] fields) where T : Component
    {
        T component = go.AddComponent<T>();
        for (int i = 0; i < fields.Length; i += 2)
        {
            EngineHost.SetField(component, (string)fields[i], fields[i + 1]);
        }
        return component;
    }

    private static Button MakeButton(string name, Transform parent, UnityAction onClick)
    {
        GameObject go = Make(name, parent);
        go.AddComponent<Image>();
        Button button = go.AddComponent<Button>();
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        Buttons.Add(button);
        return button;
    }
}
