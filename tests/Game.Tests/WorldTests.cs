/*
 * Covers the world around the player: camera bob and hand target, damage overlay, heart fill and
 * monitor, hostage carrying, the door, NPC_AI states, enemy health, zone NPCs, dark zones, the
 * ending camera run and the dropdown sample. Most tests load Level1 and act through the player or
 * singletons. Others build a small scene in LoadBuilt's callback with the builders at the end,
 * placing objects at exact distances so that sight, range and trigger checks fall on known sides
 * of their limits. Private fields are read and written by name, and the two zone NPC types are
 * passed as a Type and handled as Component through reflection.
 */
using System;
using System.Collections.Generic;
using GameJam.PlayerController;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;
using State = NPC_AI.State;

public class WorldTests : GameTest
{
    // ---- HeadBob and HandTargetSimple ----

    [Fact]
    public void CameraBobsWhileWalkingSettlesWhenStoppedAndTheHandFollowsIt()
    {
        // Assigned inside the build callback and read after the load.
        Transform hand = null;
        LoadBuilt(() =>
        {
            MakeFpPlayer(new Vector3(0f, 1f, 0f), 100f);
            hand = Make("Hand", Vector3.zero).transform;
            // The hand follows Camera.main at offset (0.3, -0.2, 0.5) in camera space.
            Scenes.Add<HandTargetSimple>(hand.gameObject, "cameraTransform", Camera.main.transform, "offset", new Vector3(0.3f, -0.2f, 0.5f));
        });
        Transform cam = Camera.main.transform;
        // The camera's local resting position, from which the bob's displacement is measured.
        Vector3 rest = cam.localPosition;
        EngineHost.SetMouseDelta(new Vector2(3f, 2f)); // turns and pitches the camera, so the offset is rotated
        EngineHost.SetKey("w", true);
        float bob = 0f;
        // Samples 30 walking frames and keeps the largest distance from rest, since the bob can be
        // near zero on any single frame.
        for (int i = 0; i < 30; i++)
        {
            Run(Frame);
            bob = Math.Max(bob, Vector3.Distance(cam.localPosition, rest));
        }
        Assert.True(bob > 0.005f);
        // The hand must sit at the rotated offset and share the camera's rotation while the camera
        // turns and bobs.
        Assert.True(Vector3.Distance(hand.position, cam.position + cam.rotation * new Vector3(0.3f, -0.2f, 0.5f)) < 1e-4f);
        Assert.Equal(cam.rotation, hand.rotation);

        EngineHost.SetKey("w", false);
        EngineHost.SetMouseDelta(Vector2.zero);
        // A second of idling must bring the bob back exactly to rest.
        Run(1f);
        Assert.True(cam.localPosition == rest);
    }

    // ---- DamageOverlay ----

    [Fact]
    public void DamageFlashesTheOverlayThenFadesIt()
    {
        Load("Level1");
        CanvasGroup overlay = Find<DamageOverlay>().GetComponent<CanvasGroup>();
        // 40 damage leaves 60%, above the low-health threshold, so the flash must fade to 0 within
        // about 1.6 s.
        Player.GetComponent<PlyerController>().TakeDamage(40f);
        Run(0.1f);
        Assert.True(overlay.alpha > 0.2f);
        Run(1.5f);
        Assert.Equal(0f, overlay.alpha);
    }

    [Fact]
    public void LowHealthKeepsTheOverlayUntilHealthRecovers()
    {
        Load("Level1");
        DamageOverlay overlay = Find<DamageOverlay>();
        CanvasGroup group = overlay.GetComponent<CanvasGroup>();
        Player.GetComponent<PlyerController>().TakeDamage(70f); // exactly the 30% threshold counts as low
        Run(3f);
        // After 3 s at 30% the overlay still holds at least 0.4 alpha; UpdateHealth with 60 of 100
        // lifts health above the threshold and lets it fade to 0.
        Assert.True(group.alpha >= 0.4f);
        overlay.UpdateHealth(60f, 100f);
        Run(1f);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void EnteringALevelAtLowHealthShowsTheOverlayWithoutAHit()
    {
        Load("Level1");
        // Health set on the singleton carries into the next scene, where the overlay must show
        // from the start.
        healthSystem.Instance.health = 10f;
        Load("SampleScene");
        Assert.True(Find<DamageOverlay>().GetComponent<CanvasGroup>().alpha >= 0.4f);
    }

    // ---- HeartFill and HeartMonitor ----

    [Fact]
    public void HeartFillAndMonitorFollowHealth()
    {
        Load("Level1");
        // At half health the fill settles near 0.5 after 2.5 s, and every pulse uses the medium
        // sprite.
        Player.GetComponent<PlyerController>().TakeDamage(50f);
        Run(2.5f);
        Assert.InRange(Find<HeartFill>().GetComponent<Image>().fillAmount, 0.48f, 0.52f);
        AssertPulses("mediumPulse");
    }

    /// <summary>
    /// 51 lies just above half and takes the calm band; 25 takes the high band.
    /// </summary>
    [Theory]
    [InlineData(51f, "calmPulse")]
    [InlineData(25f, "highPulse")]
    public void MonitorPulsesUseTheSpriteOfTheHealthBand(float health, string sprite)
    {
        Load("Level1");
        Find<HeartMonitor>().SetHealth(health);
        Run(2.5f); // the pulses drawn before scroll off
        AssertPulses(sprite);
    }

    [Fact]
    public void HitSpeedsTheMonitorUpWithTallerSpikesARiseRedrawsItAndDeathFlatlinesIt()
    {
        Load("Level1");
        HeartMonitor monitor = Find<HeartMonitor>();
        // A hit of 10 speeds the monitor up 2.5 times and draws a spike 1.8 times the 80 base
        // height; by 1.6 s the speed is back to 1.
        Player.GetComponent<PlyerController>().TakeDamage(10f);
        Run(0.5f);
        Assert.Equal(2.5f, Field<float>(monitor, "currentSpeedMultiplier"));
        Assert.Contains(monitor.GetComponentsInChildren<Image>(), p => p.rectTransform.sizeDelta.y == 80f * 1.8f);
        Run(1.1f);
        Assert.Equal(1f, Field<float>(monitor, "currentSpeedMultiplier"));

        // 40 then 45 makes a rise; afterwards every pulse is medium and 1.25 times the base
        // height.
        monitor.SetHealth(40f);
        Run(0.5f);
        monitor.SetHealth(45f); // a rise redraws every pulse in its band at once
        Run(Frame);
        AssertPulses("mediumPulse");
        Assert.All(monitor.GetComponentsInChildren<Image>(), p => Assert.Equal(80f * 1.25f, p.rectTransform.sizeDelta.y));

        // A lethal hit replaces all pulses with a single flatline image.
        Player.GetComponent<PlyerController>().TakeDamage(100f);
        Run(Frame);
        AssertPulses("flatline");
        Assert.Single(monitor.GetComponentsInChildren<Image>());
    }

    [Fact]
    public void HeartbeatQuickensAtLowHealth()
    {
        Load("Level1");
        AudioSource audio = Find<HeartFill>().GetComponent<AudioSource>();
        Run(2f); // the fill first eases up from empty to full
        // Counts heartbeat clips over 4 s at full health, then again over 4 s after 90 damage
        // leaves 10.
        int calm = BeatsIn(audio, 4f);
        Player.GetComponent<PlyerController>().TakeDamage(90f);
        Run(1f);
        int low = BeatsIn(audio, 4f);
        Assert.InRange(calm, 2, 3); // one beat each 1.5 s at full health
        // At 10 health the beat rate must more than double.
        Assert.True(low > 2 * calm);
    }

    // ---- PlayerInteractions and Hostage ----

    [Fact]
    public void CarryingTheHostageIntoTheLightSavesIt()
    {
        Load("Level1");
        Hostage hostage = Find<Hostage>();
        // The first NPC in the hostage's allNPCs list shows whether carrying the hostage is
        // reported to the AI.
        NPC_AI enemy = hostage.allNPCs[0];
        Renderer look = hostage.GetComponent<Renderer>();
        Assert.Equal(hostage.darkColor, look.material.color);

        // z 13.5 puts the player within reach of the hostage. Holding e for 2.2 s outlasts the
        // pickup fill, which is about half full after 1 s.
        Player.transform.position = new Vector3(0f, 0f, 13.5f);
        Hold(2.2f, "e");
        Assert.Equal(Hostage.HostageState.PickedUp, hostage.state);
        Assert.False(hostage.gameObject.activeSelf);
        Assert.True(enemy.playerHasHostage);

        GameObject floor = Make("Floor", new Vector3(0f, -0.45f, 24f)); // ground with its top just above y 0
        floor.AddComponent<BoxCollider>().size = new Vector3(10f, 1f, 10f);
        // Dropping at z 24 puts the hostage on the floor 2 m ahead at z 26; it is saved for 20
        // karma and turns its light colour.
        Player.transform.position = new Vector3(0f, 0f, 24f);
        Hold(Frame, "e");
        Assert.True(Vector3.Distance(hostage.transform.position, new Vector3(0f, 0f, 26f)) < 0.1f); // on the ground 2 m ahead
        Assert.Equal(Hostage.HostageState.IsNPC, hostage.state);
        Assert.True(hostage.isSaved && hostage.gameObject.activeSelf);
        Assert.Equal(20f, KarmaSystem.Instance.GetKarma());
        Assert.Equal(hostage.lightColor, look.material.color);
        Assert.False(enemy.playerHasHostage);
    }

    [Fact]
    public void ReleasingEEarlyResetsThePickupAndADarkDropLeavesTheHostageWaiting()
    {
        Load("Level1");
        Hostage hostage = Find<Hostage>();
        Image icon = Player.GetComponent<PlayerInteractions>().pickUpIcon;
        Player.transform.position = new Vector3(0f, 0f, 13.5f);
        // Holding e for 1 s fills the pickup icon about halfway.
        EngineHost.SetKey("e", true);
        Run(1f);
        Assert.InRange(icon.fillAmount, 0.4f, 0.6f);
        EngineHost.SetKey("e", false);
        Run(Frame);
        Assert.Equal(0f, icon.fillAmount);
        Hold(1.5f, "e"); // 1 s + 1.5 s would complete a fill that wasn't reset
        Assert.Equal(Hostage.HostageState.Waiting, hostage.state);

        // A full pickup and then a drop where the player stands: the hostage goes back to Waiting,
        // active, unsaved and dark, with no karma gained.
        Hold(2.2f, "e");
        Hold(Frame, "e");
        Assert.Equal(Hostage.HostageState.Waiting, hostage.state);
        Assert.True(hostage.gameObject.activeSelf);
        Assert.False(hostage.isSaved);
        Assert.Equal(0f, KarmaSystem.Instance.GetKarma());
        Assert.Equal(hostage.darkColor, hostage.GetComponent<Renderer>().material.color);
    }

    [Fact]
    public void AHostageWithAVisualHidesOnlyTheVisualWhileCarried()
    {
        Load("Level1");
        Hostage hostage = Find<Hostage>();
        // With a child visual set, carrying hides only that child and the hostage object stays
        // active.
        hostage.visualObject = Make("Body", Vector3.zero, hostage.transform);
        Player.transform.position = new Vector3(0f, 0f, 13.5f);
        Hold(2.2f, "e");
        Assert.Equal(Hostage.HostageState.PickedUp, hostage.state);
        Assert.True(hostage.gameObject.activeSelf);
        Assert.False(hostage.visualObject.activeSelf);
        Hold(Frame, "e");
        Assert.True(hostage.visualObject.activeSelf);
    }

    // ---- Door ----

    [Fact]
    public void EWithinRangeOpensTheDoor()
    {
        Load("Level1");
        Door door = Scenes.Door;
        Assert.False(door.pickUpPrompt.activeSelf);
        Player.transform.position = new Vector3(0f, 0f, 1f); // exactly 3 m away
        Run(Frame);
        // At exactly 3 m the prompt shows, so the range check includes its limit.
        Assert.True(door.pickUpPrompt.activeSelf);
        Hold(Frame, "e");
        Assert.True(door.isOpen);
        // Opening plays only the open sound, on the door's private audio source.
        Assert.Equal(new[] { Field<AudioClip>(door, "openSound") }, Field<AudioSource>(door, "auidoSource").playedClips);
        Run(2f);
        // The leaf turns by the door's angle, -90° about z.
        Assert.True(Quaternion.Angle(Field<GameObject>(door, "door").transform.rotation, Quaternion.Euler(0f, 0f, -90f)) < 3f);
    }

    [Fact]
    public void EOutOfRangeDoesNothingAndThePromptHidesAgain()
    {
        Load("Level1");
        Door door = Scenes.Door;
        // The prompt is shown first at 3 m; at z 0.9, 0.1 m beyond that limit, it must hide and e
        // must do nothing.
        Player.transform.position = new Vector3(0f, 0f, 1f);
        Run(Frame);
        Player.transform.position = new Vector3(0f, 0f, 0.9f);
        Hold(Frame, "e");
        Assert.False(door.pickUpPrompt.activeSelf);
        Assert.False(door.isOpen);
        Assert.Empty(Field<AudioSource>(door, "auidoSource").playedClips);
        Assert.True(Field<GameObject>(door, "door").transform.rotation == Quaternion.identity);
    }

    // ---- NPC_AI ----

    [Fact]
    public void NormalNpcThatKeepsSeeingThePlayerTurnsHostile()
    {
        NPC_AI[] npcs = LoadNpcs();
        // Starting at 69, about 0.9 a second for 1.5 s brings the civilian, which sees the player
        // 3 m ahead, to about 70.4 and makes it Hostile. The lurker 10 m off sees nothing.
        foreach (NPC_AI npc in npcs) npc.suspicion = 69f;
        Run(1.5f); // about 0.9 a second while seen at karma 0
        Assert.Equal(State.Hostile, npcs[0].state);
        Assert.Equal(State.Normal, npcs[1].state); // 10 m away, out of its sight
        // Unseen, the lurker's suspicion decays below its start.
        Assert.True(npcs[1].suspicion < 69f);
    }

    [Fact]
    public void LowKarmaTurnsACivilianHostileUntilKarmaRecovers()
    {
        NPC_AI civilian = LoadNpcs()[0];
        // Moves the player 13 m from the civilian, so karma rather than a close sighting drives
        // the change.
        Player.transform.position = new Vector3(0f, 0f, -10f);
        // Below 35, Hostile() hands it back to Normal in the same frame.
        civilian.suspicion = 40f;
        KarmaSystem.Instance.OnPlayerKillNPC(); // -20, the hostile threshold itself
        Run(2 * Frame);
        Assert.Equal(State.Hostile, civilian.state);
        // Each enemy kill adds 10. Three kills bring karma from -20 to 10, which is still not
        // friendly; a fourth reaches 20 and returns the civilian to Normal.
        for (int i = 0; i < 3; i++) KarmaSystem.Instance.OnPlayerKillEnemy();
        Run(Frame);
        Assert.Equal(State.Hostile, civilian.state); // 10 is not yet friendly
        KarmaSystem.Instance.OnPlayerKillEnemy();
        Run(Frame);
        Assert.Equal(20f, KarmaSystem.Instance.GetKarma());
        Assert.Equal(State.Normal, civilian.state);
    }

    /// <summary>
    /// A Normal NPC hit for 5 becomes Scared and gains 7.5 suspicion; an Enemy stays an Enemy and
    /// gains 10.
    /// </summary>
    [Theory]
    [InlineData(State.Normal, State.Scared, 7.5f)]
    [InlineData(State.Enemy, State.Enemy, 10f)]
    public void DamageScaresANormalNpcButOnlyAngersAnEnemy(State before, State after, float suspicionGain)
    {
        NPC_AI npc = LoadNpcs()[0];
        npc.state = before;
        float suspicion = npc.suspicion;
        npc.TakeDamage(5f);
        Assert.Equal(after, npc.state);
        Assert.Equal(suspicion + suspicionGain, npc.suspicion, 3);
    }

    [Fact]
    public void AHitStopsTheEnemyOnlyForAMoment()
    {
        Load("Level1");
        NPC_AI enemy = Find<EnemyHealth>().GetComponent<NPC_AI>();
        Player.transform.position = new Vector3(0f, 0f, 26f); // behind it, out of its sight
        // The hit stops the agent at once, and 0.6 s later it moves again.
        enemy.GetComponent<EnemyHealth>().TakeDamage(5f);
        Assert.True(enemy.GetComponent<NavMeshAgent>().isStopped);
        Run(0.6f);
        Assert.False(enemy.GetComponent<NavMeshAgent>().isStopped);
    }

    [Fact]
    public void TakingTheHostageTurnsNpcsInTheDarkIntoEnemiesUntilItIsReleased()
    {
        NPC_AI[] npcs = LoadNpcs();
        // Every NPC is told the hostage is taken, but only the one in the dark zone becomes an
        // Enemy.
        foreach (NPC_AI npc in npcs) npc.TakeHostage();
        Assert.Equal(State.Normal, npcs[0].state); // in the light and not suspicious
        Assert.Equal(State.Enemy, npcs[1].state);
        // Release returns it to Normal and clears playerHasHostage.
        foreach (NPC_AI npc in npcs) npc.HostageReleased();
        Assert.Equal(State.Normal, npcs[1].state);
        Assert.False(npcs[1].playerHasHostage);
    }

    [Fact]
    public void EnemyNextToThePlayerHitsItThroughItsAttackCollider()
    {
        Load("Level1");
        NPC_AI enemy = Find<EnemyHealth>().GetComponent<NPC_AI>();
        // 1.2 m in front of the enemy, within its reach.
        Player.transform.position = enemy.transform.position + enemy.transform.forward * 1.2f;
        Run(1.1f); // its attack cooldown counts from the level's start
        Assert.True(enemy.attackCol.gameObject.activeSelf);
        // One enemy hit costs 5 of the 100 health.
        Assert.Equal(95f, healthSystem.Instance.health);
        Player.transform.position = enemy.transform.position + enemy.transform.forward * 4f; // out of reach, in sight
        Run(0.8f); // the attack ends
        Assert.False(enemy.attackCol.gameObject.activeSelf);
    }

    // ---- EnemyHealth ----

    [Fact]
    public void ThreeHitsKillTheEnemyForKarmaAndItGoesTwoSecondsLater()
    {
        Load("Level1");
        EnemyHealth enemy = Find<EnemyHealth>();
        // 2 m short of the enemy, inside the reach that 4.5 m exceeds.
        Player.transform.position = enemy.transform.position - new Vector3(0f, 0f, 2f);
        Hold(Frame, "leftButton");
        // Each hit takes 10 of the enemy's 30. The third kills it, disables its agent and AI, and
        // adds 10 karma.
        Assert.Equal(20f, enemy.GetHealth());
        Hold(Frame, "leftButton");
        Hold(Frame, "leftButton");
        Assert.Equal(0f, enemy.GetHealth());
        Assert.False(enemy.GetComponent<NavMeshAgent>().enabled);
        Assert.False(enemy.GetComponent<NPC_AI>().enabled);
        Assert.Equal(10f, KarmaSystem.Instance.GetKarma());
        // The body is destroyed 2 s after death: it is still there at 1.8 s and gone at 2.0 s,
        // when Unity's == null reports it as destroyed.
        Run(1.8f);
        Assert.True(enemy != null);
        Run(0.2f);
        Assert.True(enemy == null);
    }

    [Fact]
    public void KillingANonEnemyCostsKarmaOnce()
    {
        Load("Level1");
        EnemyHealth npc = Find<EnemyHealth>();
        // As a Normal NPC its death costs karma. The second hit of 30 lands on a dead NPC and must
        // not charge -20 again.
        npc.GetComponent<NPC_AI>().state = State.Normal;
        npc.TakeDamage(30f);
        npc.TakeDamage(30f); // the dead take no more hits
        Assert.Equal(-20f, KarmaSystem.Instance.GetKarma());
        Assert.Equal(0f, npc.GetHealth());
    }

    // ---- NPCcontroller and SimpleNPC ----

    [Theory]
    [InlineData(typeof(NPCcontroller), true)]
    [InlineData(typeof(SimpleNPC), true)]
    [InlineData(typeof(NPCcontroller), false)] // the NPC, a root object, is its own head
    [InlineData(typeof(SimpleNPC), false)]
    public void ZoneNpcWakesWhenThePlayerComesNearAndAttacksInItsZone(Type type, bool head)
    {
        // The player starts 8 m from the zone centre, outside activationRadius 5.
        Component npc = LoadZone(type, head);
        FPCotnroler player = Find<FPCotnroler>();
        Run(1f);
        Assert.True(npc.transform.position == Vector3.zero); // asleep while the player is 8 m off
        player.transform.position = new Vector3(0f, 1f, -4.5f); // within activationRadius 5 and the zone
        Run(3f);
        // currentHealth is FPCotnroler's private health; any drop shows that an attack landed.
        Assert.True(Field<float>(player, "currentHealth") < 100f);
    }

    [Theory]
    [InlineData(typeof(NPCcontroller))]
    [InlineData(typeof(SimpleNPC))]
    public void ZoneNpcPatrolsInsideItsZone(Type type)
    {
        Component npc = LoadZone(type);
        Transform player = Find<FPCotnroler>().transform;
        // One frame within range wakes the NPC; the player then moves far outside the 6 m zone so
        // the NPC cannot chase it.
        player.position = new Vector3(0f, 1f, -4.5f);
        Run(Frame);
        player.position = new Vector3(0f, 1f, -30f); // woken, the player leaves the zone
        HashSet<Vector3> targets = new HashSet<Vector3>();
        float farthest = 0f;
        // 1200 frames make 20 s. Every target and the NPC's own position must stay within 6 m of
        // the centre at the origin.
        for (int i = 0; i < 1200; i++)
        {
            Run(Frame);
            Vector3 target = Field<Vector3>(npc, "currentTarget");
            targets.Add(target);
            farthest = Math.Max(farthest, Math.Max(target.magnitude, npc.transform.position.magnitude));
        }
        Assert.True(targets.Count >= 3); // none yet, then at least two patrol points in 20 s
        Assert.True(farthest <= 6f);
    }

    [Theory]
    [InlineData(typeof(NPCcontroller))]
    [InlineData(typeof(SimpleNPC))]
    public void HostilityIsClampedAndZeroNeverAttacks(Type type)
    {
        Component npc = LoadZone(type);
        FPCotnroler player = Find<FPCotnroler>();
        // SetHostility must clamp to 0..100. At 0, a player 1.5 m off, inside attackRange 2, must
        // lose no health over 3 s.
        SetHostility(npc, 150f);
        Assert.Equal(100f, Field<float>(npc, "hostility"));
        SetHostility(npc, -5f);
        Assert.Equal(0f, Field<float>(npc, "hostility"));
        player.transform.position = new Vector3(0f, 1f, -1.5f); // within attackRange 2
        Run(3f);
        Assert.Equal(100f, Field<float>(player, "currentHealth"));
    }

    // ---- DarkZone ----

    [Fact]
    public void OnlyADarkTaggedColliderMakesAPlaceDark()
    {
        Load("Level1");
        // IsDark is a static query by position; z 16 lies in the level's dark-tagged zone.
        Assert.True(DarkZone.IsDark(new Vector3(0f, 0f, 16f)));
        Assert.False(DarkZone.IsDark(new Vector3(0f, 0f, 8f))); // inside the save point's untagged trigger
    }

    // ---- CameraAnimator ----

    [Fact]
    public void PlayerEnteringTheEndingPausesItFliesTheCameraAndEndsTheGame()
    {
        Load("Level1");
        GameObject player = Player;
        Transform cam = Camera.main.transform;
        GameObject heart = Find<HeartFill>().gameObject;
        // The ending is added after the load, so its Start runs on the next frame.
        GameObject endScreen = AddEnding(out Transform[] waypoints);
        // Entering the trigger at z -10 must freeze the player, move it to the stand at z -13 and
        // hide the heart, all within one frame.
        player.transform.position = new Vector3(0f, 0f, -10f);
        Run(Frame);
        Assert.False(player.GetComponent<PlyerController>().enabled);
        Assert.True(player.GetComponent<Rigidbody>().isKinematic);
        Assert.Equal(0f, player.GetComponent<Animator>().speed);
        Assert.True(player.transform.position == new Vector3(0f, 0f, -13f));
        Assert.False(heart.activeSelf);

        // The run starts at waypoint 1, waits 2 s at each and ends when it wraps to waypoint 0.
        Run(2f);
        // After 2 s the camera has reached waypoint 1.
        Assert.True(Vector3.Distance(cam.position, waypoints[1].position) < 0.1f);
        // By 5.5 s it has waited at waypoint 1 and reached waypoint 2.
        Run(3.5f);
        Assert.True(Vector3.Distance(cam.position, waypoints[2].position) < 0.1f);
        Assert.False(endScreen.activeSelf);
        Run(2.5f);
        // By 8 s it has turned back towards waypoint 0; the end screen shows, time stops and the
        // cursor is freed.
        Assert.True(endScreen.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void OnlyThePlayerStartsTheEnding()
    {
        Load("Level1");
        AddEnding(out _);
        // The hostage is not player-tagged, so putting it inside the ending trigger must start
        // nothing.
        Find<Hostage>().transform.position = new Vector3(0f, 0f, -10f);
        Run(0.5f);
        Assert.True(Player.GetComponent<PlyerController>().enabled);
        Assert.True(Player.transform.position == Vector3.zero);
    }

    // ---- DropdownSample ----

    [Theory]
    [InlineData(0, "Selected values:\n3 - 0")]
    [InlineData(-1, "Error: Please make a selection")]
    public void DropdownButtonReportsTheSelection(int placeholderValue, string expected)
    {
        Button button = null;
        TMP_Dropdown plain = null, withPlaceholder = null;
        TextMeshProUGUI text = null;
        LoadBuilt(() =>
        {
            GameObject go = Make("Sample", Vector3.zero);
            text = go.AddComponent<TextMeshProUGUI>();
            plain = Make("Plain", Vector3.zero, go.transform).AddComponent<TMP_Dropdown>();
            withPlaceholder = Make("Placeholder", Vector3.zero, go.transform).AddComponent<TMP_Dropdown>();
            // Scenes.Add sets DropdownSample's fields by name: the text and the dropdowns without
            // and with a placeholder.
            DropdownSample sample = Scenes.Add<DropdownSample>(go, "text", text, "dropdownWithoutPlaceholder", plain, "dropdownWithPlaceholder", withPlaceholder);
            button = Make("Submit", Vector3.zero, go.transform).AddComponent<Button>();
            // Wired by hand, so the test clicks by invoking onClick.
            button.onClick.AddListener(sample.OnButtonClick);
        });
        plain.value = 3;
        withPlaceholder.value = placeholderValue;
        button.onClick.Invoke();
        Assert.Equal(expected, text.text);
    }

    // ---- Builders ----

    private static GameObject Make(string name, Vector3 localPosition, Transform parent = null) => Scenes.Make(name, parent, localPosition);

    /// <summary>A civilian 3 m in front of the player facing it, and one 10 m off inside a dark zone.</summary>
    private static NPC_AI[] LoadNpcs()
    {
        // Filled inside the build callback.
        NPC_AI[] npcs = new NPC_AI[2];
        LoadBuilt(() =>
        {
            Make("KarmaSystem", Vector3.zero).AddComponent<KarmaSystem>();
            GameObject player = Make("Player", Vector3.zero);
            player.tag = "Player";
            // The collider is centred 1 m up, so a sight line from eye height can hit it.
            player.AddComponent<CapsuleCollider>().center = new Vector3(0f, 1f, 0f);
            GameObject dark = Make("Dark", new Vector3(10f, 0f, 0f));
            dark.tag = "Dark";
            // Layer 2 is Ignore Raycast, so default raycasts pass through this 6 m dark trigger
            // centred at x 10.
            dark.layer = 2;
            BoxCollider box = dark.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = new Vector3(6f, 4f, 6f);
            // The civilian at z 3 is turned 180° to face the player at the origin; the lurker at x
            // 10, inside the dark zone, faces +z, sideways to the player.
            npcs[0] = MakeNpc("Civilian", new Vector3(0f, 0f, 3f), 180f, player.transform);
            npcs[1] = MakeNpc("Lurker", new Vector3(10f, 0f, 0f), 0f, player.transform);
        });
        return npcs;
    }

    private static NPC_AI MakeNpc(string name, Vector3 position, float yaw, Transform player)
    {
        GameObject go = Make(name, position);
        go.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        go.AddComponent<NavMeshAgent>().isStopped = true; // held still, so each keeps its place and facing
        NPC_AI npc = go.AddComponent<NPC_AI>();
        npc.player = player;
        // Eyes at a height of 1.7 m.
        npc.eyes = Make("Eyes", new Vector3(0f, 1.7f, 0f), go.transform);
        GameObject attack = Make("Attack", Vector3.zero, go.transform);
        npc.attackCol = attack.AddComponent<AttackColider>();
        // The attack collider starts inactive; tests either enable it or wait for an attack.
        attack.SetActive(false);
        return npc;
    }

    /// <summary>A zone NPC (hostility 50, seeing all round, with a head child or none) at the zone's centre, radius 6; the player 8 m off.</summary>
    private static Component LoadZone(Type type, bool head = true)
    {
        Component npc = null;
        LoadBuilt(() =>
        {
            MakeFpPlayer(new Vector3(0f, 1f, -8f), 100f);
            GameObject go = Make("ZoneNpc", Vector3.zero);
            go.AddComponent<NavMeshAgent>();
            npc = go.AddComponent(type);
            // Name and value pairs set two at a time by reflection; when head is false,
            // headTransform is null.
            object[] fields = { "zoneCenter", Make("Zone", Vector3.zero).transform, "zoneRadius", 6f, "hostility", 50f,
                "viewAngle", 360f, "headTransform", head ? Make("Head", new Vector3(0f, 1.6f, 0f), go.transform).transform : null };
            for (int i = 0; i < fields.Length; i += 2) EngineHost.SetField(npc, (string)fields[i], fields[i + 1]);
        });
        return npc;
    }

    /// <summary>
    /// Invokes the public SetHostility by reflection, because the NPC is held only as a Component.
    /// </summary>
    private static void SetHostility(Component npc, float value) => npc.GetType().GetMethod("SetHostility").Invoke(npc, new object[] { value });

    /// <summary>Adds the ending at runtime: its trigger at z -10, the player's stand at z -13, three waypoints.</summary>
    private static GameObject AddEnding(out Transform[] waypoints)
    {
        GameObject player = Player;
        GameObject ending = Make("Ending", new Vector3(0f, 0f, -10f));
        // Layer 2 keeps the trigger out of default raycasts.
        ending.layer = 2;
        BoxCollider box = ending.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.center = new Vector3(0f, 1f, 0f);
        box.size = new Vector3(4f, 4f, 1f);
        CameraAnimator anim = ending.AddComponent<CameraAnimator>(); // awake now, Start next frame
        waypoints = new[] { Make("Waypoint0", new Vector3(0f, 3f, -12f)).transform, Make("Waypoint1", new Vector3(4f, 3f, -16f)).transform,
            Make("Waypoint2", new Vector3(-4f, 3f, -16f)).transform };
        GameObject endScreen = Make("EndScreen", Vector3.zero);
        EngineHost.SetField(anim, "waypoints", waypoints);
        // One look target at the stand; the player is placed there facing the gaze point at z -20.
        EngineHost.SetField(anim, "lookTargets", new[] { Make("Look", new Vector3(0f, 1f, -13f)).transform });
        EngineHost.SetField(anim, "objectToShow", endScreen);
        anim.controller = player.GetComponent<PlyerController>();
        anim.playerAnimator = player.GetComponent<Animator>();
        anim.heartSound = Find<HeartFill>().gameObject;
        anim.camera = Camera.main.transform;
        anim.playerGameObject = player;
        anim.playerPosition = Make("Stand", new Vector3(0f, 0f, -13f)).transform;
        anim.playerLookTarget = Make("Gaze", new Vector3(0f, 0f, -20f)).transform;
        return endScreen;
    }

    private static void AssertPulses(string spriteField)
    {
        HeartMonitor monitor = Find<HeartMonitor>();
        Image[] pulses = monitor.GetComponentsInChildren<Image>();
        Assert.NotEmpty(pulses);
        // Every pulse image must use the very sprite object held in the named private field.
        Assert.All(pulses, p => Assert.Same(Field<Sprite>(monitor, spriteField), p.sprite));
    }

    private static int BeatsIn(AudioSource audio, float seconds)
    {
        // Counts the clips the heart's audio source plays during the run.
        int before = audio.playedClips.Count;
        Run(seconds);
        return audio.playedClips.Count - before;
    }
}
