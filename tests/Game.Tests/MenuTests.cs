/*
 * Drives the menu, level select, saved progress, sound settings, pause, level exit and karma popup
 * through the shared GameTest base. Each test loads a scene and acts through clicks, held keys,
 * direct calls or PlayerPrefs set beforehand. It then checks the active scene, PlayerPrefs keys,
 * time scale, cursor and UI state. Prefs start empty and the random seed is 1 in every test, so
 * prefs written before Load act as a saved game. A click that changes scene is checked only after
 * one more Run(Frame), because the tests expect the new scene to become active on the following
 * frame.
 */
using GameJam.Manager;
using GameJam.PlayerController;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    /// <summary>
    /// Name of the active scene; tests read it only after the extra frame that a requested load
    /// needs.
    /// </summary>
    private static string Scene => SceneManager.GetActiveScene().name;

    /// <summary>
    /// Finds a level-select button by its name "Level n". Unlike Click it does not require the
    /// button to be active, so locked buttons can be inspected too. If no button matches it returns
    /// null, and the member access that follows would throw.
    /// </summary>
    private static Button LevelButton(int n) => Scenes.Buttons.Find(b => b != null && b.name == "Level " + n);

    /// <summary>
    /// The object held in SoundSettings' private toggleSprite field; the sound tests treat it being
    /// active as the muted icon showing.
    /// </summary>
    private static GameObject MutedIcon => Field<GameObject>(Find<SoundSettings>(), "toggleSprite");

    private static float Decibels()
    {
        // Reads the MasterVolume parameter exposed by the private mixer. The tests compare it with
        // 20·log10 of the slider value: 0.5 gives about -6.02 dB, and muted gives -60 dB.
        Field<AudioMixer>(Find<SoundSettings>(), "mixer").GetFloat("MasterVolume", out float db);
        return db;
    }

    /// <summary>Walks the player from just before the exit into it.</summary>
    private static void WalkIntoExit()
    {
        // z 28 puts the player just short of the exit. Half a second of w at about 4 m/s walks it
        // about 2 m in, to z 30, the spot that OnlyThePlayerTriggersTheExit uses.
        Player.GetComponent<PlyerController>().TeleportTo(new Vector3(0f, 0f, 28f));
        Hold(0.5f, "w");
    }

    // ---- Menu ----
    [Fact]
    public void PlayResumesTheLastLevelLoadSceneLoadsAndExitQuits()
    {
        // With a saved LastLevel, Play resumes that level instead of the Level1 that SmokeTest
        // expects with no save.
        PlayerPrefs.SetString("LastLevel", "SampleScene 1");
        Load(Scenes.Menu);
        Click("Play");
        // The click only requests the load; the active scene changes one frame later.
        Run(Frame);
        Assert.Equal("SampleScene 1", Scene);

        Load(Scenes.Menu);
        // LevelManager.LoadScene can also be called directly with any registered scene name.
        Find<LevelManager>().LoadScene("SampleScene");
        Run(Frame);
        Assert.Equal("SampleScene", Scene);

        Load(Scenes.Menu);
        // No frame is run, so the quit flag has to be set by the click itself.
        Click("Exit");
        Assert.True(EngineHost.HasQuit);
    }

    // ---- Level select ----
    [Fact]
    public void LevelButtonsFollowSavedProgressAndLoadTheirScene()
    {
        // With UnlockedLevel 2, levels 1 and 2 must be interactable and white, and levels 3 to 5
        // locked and gray.
        PlayerPrefs.SetInt("UnlockedLevel", 2);
        Load(Scenes.Menu);
        for (int n = 1; n <= 5; n++)
        {
            Assert.Equal(n <= 2, LevelButton(n).interactable);
            Assert.Equal(n <= 2 ? Color.white : Color.gray, LevelButton(n).GetComponent<Image>().color);
        }
        Program.Click("Level 2"); // the example's click: the level it loads has started after it
        Assert.Equal("SampleScene 2", Scene);
        // Loading a level records it as LastLevel, the key that Play resumes from.
        Assert.Equal("SampleScene 2", PlayerPrefs.GetString("LastLevel"));
    }

    [Fact]
    public void CompletingLevelsUnlocksTheNextUpToTheLastAndSurvivesARestart()
    {
        Load(Scenes.Menu);
        SimpleLevelPanel panel = Find<SimpleLevelPanel>();
        // With no UnlockedLevel saved, one completion unlocks level 2 only, and the buttons update
        // without the menu being reloaded.
        panel.CompleteLevel();
        Assert.True(LevelButton(2).interactable);
        Assert.False(LevelButton(3).interactable);
        // Six more completions would reach level 8 without a cap; the saved value must stop at 5.
        for (int i = 0; i < 6; i++) panel.CompleteLevel();
        Assert.Equal(5, PlayerPrefs.GetInt("UnlockedLevel")); // capped at maxLevel

        // Restart clears the engine but keeps the prefs file, so level 5 must come back unlocked
        // from disk.
        Restart();
        Load(Scenes.Menu);
        Assert.True(LevelButton(5).interactable);
    }

    [Fact]
    public void ResettingLocksEveryLevelButTheFirst()
    {
        PlayerPrefs.SetInt("UnlockedLevel", 4);
        Load(Scenes.Menu);
        SimpleLevelPanel panel = Find<SimpleLevelPanel>();
        // ResetAllLevels keeps the key and sets it back to 1, while ResetAllProgress deletes the
        // key. Both must lock level 2 again.
        panel.ResetAllLevels();
        Assert.Equal(1, PlayerPrefs.GetInt("UnlockedLevel"));
        Assert.False(LevelButton(2).interactable);

        // Completing a level first unlocks level 2, so the later check shows that ResetAllProgress
        // really locks it.
        panel.CompleteLevel();
        panel.ResetAllProgress();
        Assert.False(PlayerPrefs.HasKey("UnlockedLevel"));
        Assert.False(LevelButton(2).interactable);
    }

    // ---- SaveSceneManager ----
    [Fact]
    public void LevelIsRecordedAndRestartResetsKarmaHealthCursorAndTime()
    {
        Load("SampleScene 1");
        Assert.Equal("SampleScene 1", PlayerPrefs.GetString("LastLevel"));
        // Lowers karma so that the check after Restart shows it was put back to 0.
        KarmaSystem.Instance.OnPlayerDontHelp();
        Player.GetComponent<PlyerController>().TakeDamage(100f); // dies: frees the cursor, stops time
        // The Restart button on the death panel must restore karma, health, cursor and time scale
        // at once; only the reload waits for the next frame.
        Click("Restart");
        Assert.Equal(0f, KarmaSystem.Instance.GetKarma());
        Assert.False(KarmaSystem.Instance.isShowPopup);
        Assert.Equal(100f, healthSystem.Instance.health);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        Assert.Equal(1f, Time.timeScale);
        Run(Frame);
        Assert.Equal("SampleScene 1", Scene);
    }

    [Fact]
    public void NewGameForgetsTheLastLevelAndLoadsSampleScene()
    {
        Load("Level1");
        Player.GetComponent<PlyerController>().TakeDamage(100f);
        // NewGame must delete LastLevel and restore time scale, then load SampleScene on the next
        // frame.
        Click("NewGame");
        Assert.False(PlayerPrefs.HasKey("LastLevel"));
        Assert.Equal(1f, Time.timeScale);
        Run(Frame);
        Assert.Equal("SampleScene", Scene);
    }

    // ---- Sound settings ----
    [Fact]
    public void VolumeSliderSetsTheMixerInDecibelsAndMuteKeepsTheLevel()
    {
        Load(Scenes.Menu);
        // Find returns the first Slider, which these tests use as the volume slider.
        Slider slider = Find<Slider>();
        Program.Slide("Volume", 0.5f);
        Assert.Equal(-6.02, Decibels(), 2); // 20·log10(0.5)
        // The linear slider value is saved, not the decibels.
        Assert.Equal(0.5f, PlayerPrefs.GetFloat("MasterVolume"));

        // Mute sets the mixer to -60 dB and the slider to 0, but keeps 0.5 so that the second
        // click can restore it.
        Click("Mute");
        Assert.Equal(-60.0, Decibels(), 3);
        Assert.Equal(0f, slider.value);
        Assert.True(MutedIcon.activeSelf);

        Click("Mute");
        Assert.Equal(0.5f, slider.value);
        Assert.Equal(-6.02, Decibels(), 2);
        Assert.False(MutedIcon.activeSelf);
    }

    [Fact]
    public void NearZeroSliderMutesWithoutForgettingTheLevel()
    {
        Load(Scenes.Menu);
        Slider slider = Find<Slider>();
        // Setting the value from code still has to mute: 0.005 counts as silence, just as the
        // button does.
        slider.value = 0.005f;
        Assert.True(MutedIcon.activeSelf);
        Assert.Equal(-60.0, Decibels(), 3);
        Assert.Equal(1, PlayerPrefs.GetInt("IsMuted"));
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("MasterVolume")); // the audible level is kept

        // An audible value again unmutes and writes IsMuted 0.
        slider.value = 0.3f;
        Assert.False(MutedIcon.activeSelf);
        Assert.Equal(0, PlayerPrefs.GetInt("IsMuted"));
    }

    [Fact]
    public void SavedMuteIsLoadedAndUnmuteReturnsTheSavedLevel()
    {
        // Prefs saved before the menu loads: it must start muted and remember 0.2 as the level to
        // return to.
        PlayerPrefs.SetFloat("MasterVolume", 0.2f);
        PlayerPrefs.SetInt("IsMuted", 1);
        Load(Scenes.Menu);
        Assert.True(MutedIcon.activeSelf);
        Assert.Equal(-60.0, Decibels(), 3);

        Click("Mute");
        Assert.Equal(0.2f, Find<Slider>().value);
        // 20·log10(0.2) ≈ -13.98 dB.
        Assert.Equal(-13.98, Decibels(), 2);
    }

    [Fact]
    public void ResetToDefaultUnmutesAtThreeQuartersAndApplyReappliesIt()
    {
        Load(Scenes.Menu);
        SoundSettings sound = Find<SoundSettings>();
        // Sets volume 0.4 and then mutes, so the reset has both a non-default level and a mute to
        // undo.
        Find<Slider>().value = 0.4f;
        Click("Mute");
        sound.ResetToDefault();
        Assert.False(MutedIcon.activeSelf);
        Assert.Equal(0.75f, Find<Slider>().value);
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("MasterVolume"));
        Assert.Equal(0, PlayerPrefs.GetInt("IsMuted"));

        // Zeroing the mixer directly shows that ApplySettings pushes the saved 0.75 again rather
        // than keeping whatever the mixer holds.
        Field<AudioMixer>(sound, "mixer").SetFloat("MasterVolume", 0f);
        sound.ApplySettings();
        Assert.Equal(-2.5, Decibels(), 1); // 20·log10(0.75)
    }

    // ---- Pause ----
    [Fact]
    public void EscapePausesAndResumeButtonContinues()
    {
        Load("Level1");
        // One frame of escape opens the pause: time stops, the panel shows and the cursor is
        // freed.
        Hold(Frame, "escape");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Panel("PausePanel").activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);

        Click("Resume");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Panel("PausePanel").activeSelf);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
    }

    [Fact]
    public void SecondEscapeUnpausesAndClearsThePauseInput()
    {
        Load("Level1");
        Hold(Frame, "escape");
        // A second escape closes the pause, and InputManager's Pause flag must not stay set
        // afterwards.
        Hold(Frame, "escape");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Panel("PausePanel").activeSelf);
        Assert.False(Find<InputManager>().Pause);
    }

    [Fact]
    public void MenuButtonLeavesThePauseWithTimeRunning()
    {
        Load("Level1");
        Hold(Frame, "escape");
        // Menu restores the time scale before leaving and keeps the cursor visible; the scene
        // changes a frame later.
        Click("Menu");
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Cursor.visible);
        Run(Frame);
        Assert.Equal(Scenes.Menu, Scene);
    }

    [Fact]
    public void QuitGameFromThePauseRestoresTimeAndQuits()
    {
        Load("Level1");
        Hold(Frame, "escape");
        // Called directly on the pause script, with time still stopped.
        Find<puaseScript>().QuitGame();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(EngineHost.HasQuit);
    }

    // ---- Level exit ----
    [Fact]
    public void ExitCompletesTheLevelChargesForTheHostageAndReturnsToMenu()
    {
        Load("Level1");
        // With the hostage left behind, the exit costs 10 karma and raises the popup flag; the
        // level also counts as completed, so level 2 unlocks.
        WalkIntoExit();
        Assert.Equal(Scenes.Menu, Scene);
        Assert.Equal(2, PlayerPrefs.GetInt("UnlockedLevel"));
        Assert.Equal(-10f, KarmaSystem.Instance.GetKarma());
        Assert.True(KarmaSystem.Instance.isShowPopup);
    }

    [Fact]
    public void SavedHostageCostsNoKarmaAtTheExit()
    {
        Load("Level1");
        // Marking the hostage saved is enough to avoid the karma charge.
        Find<Hostage>().isSaved = true;
        WalkIntoExit();
        Assert.Equal(Scenes.Menu, Scene);
        Assert.Equal(0f, KarmaSystem.Instance.GetKarma());
        Assert.False(KarmaSystem.Instance.isShowPopup);
    }

    [Fact]
    public void OnlyThePlayerTriggersTheExit()
    {
        Load("Level1");
        // Puts the enemy on the exit spot. One frame is enough for a trigger, yet the level must
        // not end.
        Find<EnemyHealth>().transform.position = new Vector3(0f, 0f, 30f);
        Run(Frame);
        Assert.Equal("Level1", Scene);
        Assert.False(PlayerPrefs.HasKey("UnlockedLevel"));
    }

    [Fact]
    public void CompleteLevelTriggerUnlocksTheNextLevelOnce()
    {
        // A scene built only for this test: a trigger goal at z 3, a stone starting at the origin
        // and a player-tagged runner starting at z -4, both moving forward at 4 m/s.
        LoadBuilt(() =>
        {
            SimpleLevelPanel panel = new GameObject("Panel").AddComponent<SimpleLevelPanel>();
            GameObject goal = new GameObject("Goal");
            goal.transform.position = new Vector3(0f, 0f, 3f);
            goal.AddComponent<BoxCollider>().isTrigger = true;
            goal.AddComponent<CompleteLevel>().levelPanel = panel;
            GameObject stone = new GameObject("Stone");
            stone.AddComponent<SphereCollider>();
            stone.AddComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 4f);
            GameObject runner = new GameObject("Runner") { tag = "Player" };
            runner.transform.position = new Vector3(0f, 0f, -4f);
            runner.AddComponent<SphereCollider>();
            runner.AddComponent<Rigidbody>().velocity = new Vector3(0f, 0f, 4f);
        });
        // After 1 s the stone has gone 4 m, through the goal near 0.75 s, while the runner is
        // still at z 0.
        Run(1f); // a stone passes through the goal first
        Assert.False(PlayerPrefs.HasKey("UnlockedLevel"));
        // By 2.5 s the runner has crossed the goal, around 1.75 s. The single crossing must leave
        // UnlockedLevel at exactly 2.
        Run(1.5f); // then the player
        Assert.Equal(2, PlayerPrefs.GetInt("UnlockedLevel"));
    }

    // ---- Karma popup ----
    [Fact]
    public void KarmaPopupShowsHalfASecondIntoTheLevelAfterLeavingTheHostage()
    {
        Load("Level1");
        Run(1f);
        Assert.False(Panel("KarmaPopup").activeSelf); // nothing to report yet

        // Leaving without the hostage queues the popup, which must only show on the next visit to
        // a level.
        WalkIntoExit();
        Click("Play");
        Run(Frame);
        Assert.Equal("Level1", Scene);
        // Hidden at 0.4 s and shown by 0.6 s, so the popup appears about half a second after the
        // level starts.
        Run(0.4f);
        Assert.False(Panel("KarmaPopup").activeSelf);
        Run(0.2f);
        Assert.True(Panel("KarmaPopup").activeSelf);
    }
}
