/*
 * Checks player movement, input, checkpoints, damage and death for both player controllers. The
 * Level1 tests drive PlyerController through held keys and direct calls, then read transforms,
 * PlayerPrefs and the health singleton. The FPCotnroler tests build a bare scene with MakeFpPlayer
 * so that only that controller and its bobs run. StillEnemy turns the level's enemy into a
 * motionless prop, so range and trigger checks depend only on where it is placed. Distances and
 * angles come from whole frames of 1/60 s, which is why the distance checks allow a tolerance of
 * one decimal.
 */
using GameJam.Manager;
using GameJam.PlayerController;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

public class PlayerTests : GameTest
{
    /// <summary>Puts the example's enemy at a spot facing the player, with its AI and agent off.</summary>
    private static GameObject StillEnemy(Vector3 position)
    {
        // Find returns the first EnemyHealth. Its NPC_AI and agent are disabled so it neither
        // walks off the spot nor turns.
        GameObject enemy = Find<EnemyHealth>().gameObject;
        enemy.GetComponent<NPC_AI>().enabled = false;
        enemy.GetComponent<NavMeshAgent>().enabled = false;
        enemy.transform.position = position;
        // Yaw 180 faces it towards negative z, back at the player who starts at the origin.
        enemy.transform.rotation = Quaternion.Euler(0f, 180f, 0f);
        return enemy;
    }

    /// <summary>A walker with 30 health, standing on the ground.</summary>
    private static FPCotnroler LoadWalker()
    {
        // The build callback runs during the load, so fp is set through the closure before it is
        // returned.
        FPCotnroler fp = null;
        LoadBuilt(() => fp = MakeFpPlayer(new Vector3(0f, 1f, 0f), 30f));
        return fp;
    }

    /// <summary>
    /// Pitch lives on the private playerCamera child, because the body carries only yaw.
    /// </summary>
    private static Transform Pitch(FPCotnroler fp) => Field<GameObject>(fp, "playerCamera").transform;

    // ---- Checkpoints ----
    [Fact]
    public void SavePointStoresTheCheckpointAndTheNextSessionStartsThere()
    {
        Load("Level1");
        // Two seconds at about 4 m/s carry the player past the checkpoint near z 8.
        Hold(2f, "w");
        Assert.Equal(8f, PlayerPrefs.GetFloat("SaveZ")); // the checkpoint's position, not the player's
        Assert.Equal(1, PlayerPrefs.GetInt("SaveID"));
        Assert.Equal("Checkpoint 1", PlayerPrefs.GetString("SaveName"));

        // A fresh session must read the checkpoint back from the prefs file.
        Restart();
        Load("Level1");
        // At 0.3 s the player is still at the start, and by 0.6 s it has been moved exactly onto
        // the checkpoint, so the respawn happens a little after the load.
        Run(0.3f);
        Assert.Equal(0f, Player.transform.position.z);
        Run(0.3f);
        Assert.True(new Vector3(0f, 0f, 8f) == Player.transform.position);
    }

    [Fact]
    public void ClearedSaveLeavesTheNextSessionAtTheStart()
    {
        Load("Level1");
        Hold(2f, "w");
        // ClearSave removes the saved keys and resets lastSaveID to -1, so the next session starts
        // at z 0.
        SaveManager.Instance.ClearSave();
        Assert.False(PlayerPrefs.HasKey("SaveX"));
        Assert.Equal(-1, SaveManager.Instance.lastSaveID);

        Restart();
        Load("Level1");
        Run(1f);
        Assert.Equal(0f, Player.transform.position.z);
    }

    [Fact]
    public void SavePointIgnoresOtherColliders()
    {
        Load("Level1");
        // The enemy stands inside the checkpoint's trigger at z 8, but nothing may be saved for
        // it.
        StillEnemy(new Vector3(0f, 0f, 8f));
        Run(Frame);
        Assert.False(PlayerPrefs.HasKey("SaveX"));
    }

    // ---- PlyerController ----
    [Fact]
    public void WKeyWalksThePlayerForward()
    {
        Load("Level1");
        Hold(0.5f, "w");
        Assert.Equal(2.0, Player.transform.position.z, 1); // 4 m/s
    }

    [Fact]
    public void ShiftRunsFaster()
    {
        Load("Level1");
        Hold(0.5f, "w", "leftShift");
        Assert.Equal(3.5, Player.transform.position.z, 1); // 7 m/s
    }

    [Fact]
    public void ArrowsTurnTheBodyAndPitchTheCameraWithinTheLimit()
    {
        Load("Level1");
        Hold(0.25f, "rightArrow"); // 2° a frame for 15 frames
        Assert.True(Quaternion.Euler(0f, 30f, 0f) == Player.transform.rotation);
        Hold(1f, "upArrow"); // 120° asked, 80° allowed
        // The pitch is held at the 80° upward limit, which reads as -80° about x.
        Assert.True(Quaternion.Euler(-80f, 0f, 0f) == Camera.main.transform.localRotation);
    }

    [Fact]
    public void AttackOutOfRangeMissesTheEnemy()
    {
        Load("Level1");
        // 4.5 m ahead is beyond the attack's reach, so the enemy keeps its full 30 health.
        GameObject enemy = StillEnemy(new Vector3(0f, 0f, 4.5f));
        Hold(Frame, "leftButton");
        Assert.Equal(30f, enemy.GetComponent<EnemyHealth>().GetHealth());
    }

    [Fact]
    public void EnemyAttackColliderHurtsThePlayerAndTheHudFollows()
    {
        Load("Level1");
        // The enemy's attack collider is enabled by hand with 40 damage while the enemy stands 1.5
        // m from the player.
        AttackColider attack = StillEnemy(new Vector3(0f, 0f, 1.5f)).GetComponent<NPC_AI>().attackCol;
        attack.curDamage = 40f;
        attack.gameObject.SetActive(true);
        Run(0.1f);
        // After 0.1 s health is 100 - 40 = 60; the overlay shows, and the heart monitor's private
        // health matches.
        Assert.Equal(60f, healthSystem.Instance.health);
        Assert.True(Find<DamageOverlay>().IsOverlayVisible());
        Assert.Equal(60f, Field<float>(Find<HeartMonitor>(), "health"));
        Run(1f);
        // Over the following second the heart fill eases towards 60/100 = 0.6.
        Assert.Equal(0.6, Find<HeartFill>().GetComponent<Image>().fillAmount, 1);
    }

    [Fact]
    public void PlayerDiesAtZeroHealthAndStopsMoving()
    {
        Load("Level1");
        PlyerController controller = Player.GetComponent<PlyerController>();
        // Two hits of 60: the first leaves 40 with no death panel, the second would reach -20 and
        // is floored at 0.
        controller.TakeDamage(60f);
        Assert.False(Panel("DiePanel").activeSelf);
        controller.TakeDamage(60f);
        Assert.Equal(0f, healthSystem.Instance.health); // floored at 0
        Assert.True(Panel("DiePanel").activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Assert.Equal(0f, Time.timeScale);

        Time.timeScale = 1f; // the dead body must not move even with time running
        Hold(0.5f, "w");
        Assert.Equal(0f, Player.transform.position.z);
    }

    [Fact]
    public void PausedPlayerStopsAndIgnoresInput()
    {
        Load("Level1");
        PlyerController controller = Player.GetComponent<PlyerController>();
        // w stays held for the whole test, so only the pause decides whether the player moves.
        EngineHost.SetKey("w", true);
        Run(0.25f);
        controller.SetPaused(true);
        float z = Player.transform.position.z;
        Run(0.5f);
        Assert.Equal(z, Player.transform.position.z);

        controller.SetPaused(false);
        Run(0.25f);
        // About 0.25 s unpaused at roughly 4 m/s adds about 1 m, well over the 0.5 required.
        Assert.True(Player.transform.position.z > z + 0.5f);
    }

    // ---- InputManager ----
    [Fact]
    public void InputManagerMirrorsActionsAndRaisesAttackEvents()
    {
        Load("Level1");
        InputManager input = Find<InputManager>();
        int pressed = 0, released = 0;
        input.OnAttackPressed += () => pressed++;
        input.OnAttackReleased += () => released++;
        // d moves right, leftArrow looks left, leftShift runs, e interacts and leftButton attacks;
        // all are pressed in one frame.
        string[] keys = { "d", "leftArrow", "leftShift", "e", "leftButton" };
        foreach (string key in keys) EngineHost.SetKey(key, true);
        Run(Frame);
        Assert.True(new Vector2(1f, 0f) == input.Move);
        Assert.True(new Vector2(-1f, 0f) == input.Look);
        Assert.True(input.Run && input.Interact && input.Attack);
        // The press raises OnAttackPressed once; the release raises OnAttackReleased once and
        // leaves the press count at 1.
        Assert.Equal((1, 0), (pressed, released));

        foreach (string key in keys) EngineHost.SetKey(key, false);
        Run(Frame);
        Assert.True(Vector2.zero == input.Move && Vector2.zero == input.Look);
        Assert.False(input.Run || input.Interact || input.Attack);
        Assert.Equal((1, 1), (pressed, released));
    }

    [Fact]
    public void AttackIsIgnoredWhilePausedUntilResumed()
    {
        Load("Level1");
        InputManager input = Find<InputManager>();
        int pressed = 0;
        input.OnAttackPressed += () => pressed++;
        // While paused, a click must not raise OnAttackPressed, and Pause stays set.
        Hold(Frame, "escape");
        Hold(Frame, "leftButton");
        Assert.Equal(0, pressed);
        Assert.True(input.Pause);

        Click("Resume"); // ResetPause clears Pause
        Assert.False(input.Pause);
        Hold(Frame, "leftButton");
        Assert.Equal(1, pressed);

        EngineHost.SetKey("leftButton", true); // an attack held into the pause, released during it
        Run(Frame);
        Hold(Frame, "escape");
        EngineHost.SetKey("leftButton", false);
        Run(Frame);
        Click("Resume");
        // The release that happened during the pause must still clear Attack, and the attack
        // animation layer must be back at weight 0 after resuming.
        Assert.False(input.Attack);
        Assert.Equal(0f, Player.GetComponent<Animator>().GetLayerWeight(1));
    }

    // ---- FPCotnroler ----
    [Fact]
    public void FPControllerWalksForwardWithW()
    {
        FPCotnroler fp = LoadWalker();
        // The FPCotnroler walk covers about 7.5 m in one second.
        Hold(1f, "w");
        Assert.Equal(7.5, fp.transform.position.z, 1);
    }

    [Fact]
    public void FPControllerSprintsWithShift()
    {
        FPCotnroler fp = LoadWalker();
        // Sprinting covers about 11.5 m in the same second.
        Hold(1f, "w", "leftShift");
        Assert.Equal(11.5, fp.transform.position.z, 1);
    }

    [Fact]
    public void SpaceJumpsOffTheGroundAndGravityBringsItBack()
    {
        FPCotnroler fp = LoadWalker();
        // One frame of space starts the jump. After 0.2 s the body is over half a metre above y 1,
        // and a second later gravity has it back at y 1.
        Hold(Frame, "space");
        Run(0.2f);
        Assert.True(fp.transform.position.y > 1.5f);
        Run(1f);
        Assert.Equal(1f, fp.transform.position.y, 3);
    }

    [Fact]
    public void HoldingLeftCtrlCrouchesLowerSlowerAndWithoutJumping()
    {
        FPCotnroler fp = LoadWalker();
        // Turning crouchToggle off switches to hold-to-crouch, so the crouch lasts only while
        // leftCtrl is down.
        EngineHost.SetField(fp, "crouchToggle", false);
        EngineHost.SetKey("leftCtrl", true);
        Run(0.3f);
        Assert.True(fp.crouching);
        // Crouching halves the controller height from 2 to 1.
        Assert.Equal(1f, fp.characterController.height);
        // Space is held too, yet y stays at 1, so there is no jump while crouched; the crouched
        // walk reaches about 3.5 m.
        Hold(1f, "w", "space");
        Assert.Equal(3.5, fp.transform.position.z, 1); // crouch walk speed
        Assert.Equal(1f, fp.transform.position.y, 3);

        EngineHost.SetKey("leftCtrl", false);
        Run(0.3f);
        Assert.False(fp.crouching);
        Assert.Equal(2f, fp.characterController.height);
    }

    [Fact]
    public void TapsOfLeftCtrlToggleTheCrouchAndStandingWaitsForHeadroom()
    {
        FPCotnroler fp = LoadWalker(); // toggle mode is the default
        // A mask of 1 selects the Default layer, where the ceiling created below sits, so the
        // headroom check can hit it.
        fp.obstructionMask = 1;
        Hold(Frame, "leftCtrl");
        Run(1f);
        Assert.True(fp.crouching);
        Assert.Equal(1f, fp.characterController.height);
        Hold(1f, "w");
        Assert.Equal(3.5, fp.transform.position.z, 1); // crouch walk speed

        // A 0.2 m thick slab at y 2.5, spanning z 2.5 to 4.5 over the crouched player standing at
        // z 3.5.
        GameObject ceiling = new GameObject("Ceiling");
        ceiling.transform.position = new Vector3(0f, 2.5f, 3.5f);
        ceiling.AddComponent<BoxCollider>().size = new Vector3(2f, 0.2f, 2f);
        Hold(Frame, "leftCtrl"); // asks to stand under the ceiling
        Run(0.5f);
        // The request to stand is kept, but it is not carried out while the ceiling is overhead.
        Assert.True(fp.crouching);
        Assert.Equal(1f, fp.characterController.height);

        Hold(1f, "w"); // out from under it
        // Once the player is clear of the ceiling, the pending stand completes without another
        // tap.
        Run(0.3f);
        Assert.False(fp.crouching);
        Assert.Equal(2f, fp.characterController.height);

        // Two more taps crouch and stand again in the open.
        Hold(Frame, "leftCtrl");
        Run(0.5f);
        Assert.True(fp.crouching);
        Hold(Frame, "leftCtrl");
        Run(0.5f);
        Assert.False(fp.crouching);
        Assert.Equal(2f, fp.characterController.height);
    }

    [Fact]
    public void MouseTurnsThePivotAndPitchesTheCameraWithinTheLimit()
    {
        FPCotnroler fp = LoadWalker();
        EngineHost.SetMouseDelta(new Vector2(3f, 4f));
        Run(10 * Frame); // 6° of yaw and 8° of pitch a frame; pitch stops at 45°
        EngineHost.SetMouseDelta(Vector2.zero);
        Run(Frame);
        // Ten frames of 6° give the body 60° of yaw. Pitch would reach 80° but stops at 45°, which
        // reads as -45° about x.
        Assert.True(Quaternion.Euler(0f, 60f, 0f) == fp.transform.rotation);
        Assert.True(Quaternion.Euler(-45f, 0f, 0f) == Pitch(fp).localRotation);
    }

    [Fact]
    public void WithoutCanMoveTheBodyStaysAndBobsAreOffButTheCameraStillPitches()
    {
        FPCotnroler fp = LoadWalker();
        // With canMove false, w and mouse yaw must neither move nor turn the body, while pitch
        // still changes and both bobs are disabled.
        fp.canMove = false;
        EngineHost.SetMouseDelta(new Vector2(3f, 1f));
        Hold(0.5f, "w");
        Assert.Equal(0f, fp.transform.position.z);
        Assert.True(Quaternion.identity == fp.transform.rotation);
        Assert.False(Quaternion.identity == Pitch(fp).localRotation);
        Assert.False(fp.headBob.enabled || fp.armsBob.enabled);
    }

    [Fact]
    public void FootstepsAlternateWhileWalkingAndStopWithIt()
    {
        FPCotnroler fp = LoadWalker();
        Hold(2f, "w");
        // Two seconds of walking must play at least three steps, alternating step1, step2, step1.
        int steps = fp.audioSource.playedClips.Count;
        Assert.True(steps >= 3);
        Assert.Equal(new[] { fp.stepSound, fp.stepSound2, fp.stepSound }, new[] { fp.audioSource.playedClips[0], fp.audioSource.playedClips[1], fp.audioSource.playedClips[2] });
        // Once walking stops, a further second must add no steps.
        Run(1f);
        Assert.Equal(steps, fp.audioSource.playedClips.Count);
    }

    [Fact]
    public void DamageKillsAtZeroHealthShowingThePanelAndFreezingTheBody()
    {
        FPCotnroler fp = LoadWalker();
        // With 30 health, two hits of 10 leave 10 and the player alive; the third reaches 0 and
        // kills.
        fp.Damage(10f);
        fp.Damage(10f);
        Assert.False(fp.isDie);
        fp.Damage(10f);
        Assert.True(fp.isDie);
        Assert.True(fp.DiePanel.activeSelf);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
        Hold(0.5f, "w");
        Assert.Equal(0f, fp.transform.position.z);
    }
}
