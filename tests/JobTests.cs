/*
 * Plays each listed job of the game end to end. Each test builds its starting state through the
 * Host helpers (Start, ToLobby or PlayMatch), then feeds pad presses, stick moves and console
 * calls through Host.Do and Tap. It advances time with waits or EngineLoop.Frame and reads the
 * scene back through FindObjectOfType and material floats. All tests share the engine's static
 * state, such as the managers' Get singletons and Time.timeScale, and Host turns off parallel test
 * runs so they cannot interleave. The waits are chosen to land inside or after timed phases, so
 * changing a duration in the game moves these checks.
 */
using System.Linq;
using Cinemachine;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using Xunit;
using static Host;

/// <summary>One test a job of DESIGN.md's list, played through the host's commands.</summary>
public class JobTests
{
    /// <summary>
    /// Loads the assets without Host.Start, so the first checks see the game before any frame has
    /// run: every manager is registered, no TitleScene exists yet and the fade sits at 4. One
    /// second of EngineLoop.Run then loads the title and clears the fade to 0.
    /// </summary>
    [Fact]
    public void Job01_StartUp_RegistersManagersThenLoadsTitleAndFadesIn()
    {
        GameAssets.Load();
        Assert.True(SceneManager.Get() && MatchManager.Get() && StageManager.Get() && PlayerInputManager.Get() && AnimationManager.Get() && MainCamera.Get());
        Assert.Null(Object.FindObjectOfType<TitleScene>());
        Assert.Equal(4f, PostProcess("_FadeAmount"));
        EngineLoop.Run(1);
        Assert.NotNull(Object.FindObjectOfType<TitleScene>());
        Assert.Equal(0f, PostProcess("_FadeAmount"));
    }

    [Fact]
    public void Job02_Joining_ANewPadGetsOneGamepadPairedToIt()
    {
        Start();
        Tap(1, "buttonSouth");
        // Pad 1 presses South twice on the title, and Assert.Single shows that the repeated join
        // adds no second gamepad.
        Tap(1, "buttonSouth");
        var gamepad = Assert.Single(PlayerInputManager.Get().GetActiveGamepads());
        Assert.Equal(new[] { Program.Pad("1").deviceId }, gamepad.DeviceIds);
        // The joined pad's input holds an actions asset that is not the shared GameAssets.Actions.
        Assert.NotSame(GameAssets.Actions, gamepad.GetInput().actions);
        Assert.Equal(1, gamepad.Id);
    }

    [Fact]
    public void Job03_Title_LastPadDrivesMenu_PaletteCycles_StartAndExit()
    {
        Start();
        Tap(1, "buttonSouth");
        Tap(2, "buttonSouth");
        // The UI input module follows whichever pad pressed last. East on pad 2 hands it gamepad
        // index 1, the second pad to join, and West on pad 1 hands it back to index 0.
        var module = EventSystem.current.GetComponent<InputSystemUIInputModule>();
        Tap(2, "buttonEast");
        Assert.Same(PlayerInputManager.Get().GetActiveGamepads()[1].GetInput().actions, module.actionsAsset);
        Tap(1, "buttonWest");
        Assert.Same(PlayerInputManager.Get().GetActiveGamepads()[0].GetInput().actions, module.actionsAsset);
        Do("call TitleScene.TogglePalette");
        Assert.Equal(1f, PostProcess("_PaletteNumber"));
        // ExitGame sets Program.HasQuit, but the host keeps executing commands, so StartGame after
        // it still reaches the lobby.
        Do("call TitleScene.ExitGame");
        Assert.True(Program.HasQuit);
        Do("call TitleScene.StartGame", "wait 1");
        Assert.NotNull(Object.FindObjectOfType<LobbyScene>());
    }

    [Fact]
    public void Job04_Lobby_SlotsClaimedAndLeft_EmptyCancelGoesBackToTitle()
    {
        var lobby = ToLobby(2);
        // ToLobby's taps only join the pads on the title. Here pad 1's South claims slot 0 (Blue
        // Team) and pad 2's claims slot 1 (Red Team). With one slot held the prompt still asks for
        // joiners; with two held it asks for START.
        Tap(1, "buttonSouth");
        Assert.Equal("Press to join", lobby.m_startPrompt.text);
        Tap(2, "buttonSouth");
        Assert.Equal(("Player 1", "Blue Team"), (lobby.m_slots[0].m_title.text, lobby.m_slots[0].m_subtitle.text));
        Assert.Equal(("Player 2", "Red Team"), (lobby.m_slots[1].m_title.text, lobby.m_slots[1].m_subtitle.text));
        Assert.Equal(Color.red, lobby.m_slots[1].m_title.color);
        Assert.Equal("Hit START to begin!", lobby.m_startPrompt.text);
        // East leaves a claimed slot: pad 2 empties slot 1, which leaves team 1 with no player
        // ids, and pad 1 leaves slot 0. Pad 1's next East, made with no slot held, goes back to
        // the title once the one-second wait lets the scene change.
        Tap(2, "buttonEast");
        Tap(1, "buttonEast");
        Assert.Equal("", lobby.m_slots[1].m_title.text);
        Assert.Empty(MatchManager.Get().GetTeam(1).PlayerIds);
        Tap(1, "buttonEast");
        Do("wait 1");
        Assert.NotNull(Object.FindObjectOfType<TitleScene>());
    }

    [Fact]
    public void Job04_Lobby_StartAlonePutsThePadInTeamOneToo()
    {
        // A single pad that claims a slot and presses START plays both sides. After the 3.5 s
        // kickoff there are players for teams 0 and 1, the gamepad's own team is 0 while its id is
        // also listed in team 1, and AddPlayerToTeam refuses team 2.
        ToLobby(1);
        Tap(1, "buttonSouth");
        Tap(1, "start");
        Do("wait 3.5");
        var gamepad = PlayerInputManager.Get().GetActiveGamepads()[0];
        Assert.Equal(0, gamepad.Team.Id);
        Assert.Contains(gamepad.Id, MatchManager.Get().GetTeam(1).PlayerIds);
        Assert.Equal(new[] { 0, 1 }, Object.FindObjectsOfType<Player>().Select(p => p.GetTeam().Id).OrderBy(t => t));
        Assert.False(MatchManager.Get().AddPlayerToTeam(2, gamepad));
    }

    [Fact]
    public void Job05_MatchStart_KickoffThenPlayersAtSpawnsAndCameraForArenaSize()
    {
        // Stops at one second, inside the kickoff, where "Ready" is shown and the match is not yet
        // active. The further 2.5 s bring the total to PlayMatch's default of 3.5 s, when play is
        // live on a SMALL stage with the players spawned at x = -6 and x = 6.
        PlayMatch(seconds: 1);
        Assert.Contains("Ready", Texts());
        Assert.False(MatchManager.Get().IsMatchActive);
        Do("wait 2.5");
        Assert.True(MatchManager.Get().IsMatchActive);
        Assert.Equal(Stage.StageSize.SMALL, StageManager.Get().GetCurrentStage().Size);
        Assert.NotNull(LivePuck());
        Assert.Equal(-6, At(PlayerOf(0)).x, 2);
        Assert.Equal(6, At(PlayerOf(1)).x, 2);
        // The camera's confiner follows the stage size: the SMALL entry's shape is set on the
        // CinemachineConfiner2D, and only the SMALL mask is enabled.
        var camera = Object.FindObjectOfType<StageCamera>();
        var small = camera.m_confinersBySize.First(d => d.Size == Stage.StageSize.SMALL);
        Assert.Same(small.Confiner, camera.m_camera.GetComponent<CinemachineConfiner2D>().m_BoundingShape2D);
        Assert.True(small.Mask.enabled);
        Assert.False(camera.m_confinersBySize.First(d => d.Size == Stage.StageSize.LARGE).Mask.enabled);
    }
}

/// <summary>
/// Tests of a player's own moves. Each starts from PlayMatch's default wait, so play is already
/// live.
/// </summary>
public class PlayJobTests
{
    /// <summary>Highest point of the player over the next seconds, sampled each frame.</summary>
    private static float Apex(Player player, float seconds)
    {
        // Starts at float.MinValue so the first sample always replaces it. Seconds are counted as
        // 60 frames each, so Apex(player, 1) runs 60 frames, and a zero or negative time returns
        // float.MinValue.
        float top = float.MinValue;
        for (int i = 0; i < seconds * 60; i++)
        {
            EngineLoop.Frame();
            top = Mathf.Max(top, At(player).y);
        }
        return top;
    }

    [Fact]
    public void Job06_Moving_WalkFaceJumpHigherWhenHeldDoubleJumpAndDropThrough()
    {
        PlayMatch();
        var player = PlayerOf(0);
        float x = At(player).x, floor = At(player).y;
        // Walking for 0.5 s must cover 2.5 to 3.5 units, and a left stick turns the body to 180
        // degrees about y.
        Do("stick 1 1 0", "wait 0.5");
        Assert.InRange(At(player).x - x, 2.5f, 3.5f);
        Assert.True(player.m_lookIndicator.activeSelf);
        Do("stick 1 -1 0", "wait 0.1");
        Assert.Equal(180, player.transform.eulerAngles.y);
        Do("stick 1 0 0", "wait 0.2");
        // The tapped jump releases at once, while the held one keeps South down through the
        // sampled second; the held apex must beat the tapped one by over half a unit. A second tap
        // 0.2 s after the first, a double jump, must also beat the single tap.
        Tap(1, "buttonSouth");
        float tapped = Apex(player, 1) - floor;
        Do("press 1 buttonSouth");
        float held = Apex(player, 1) - floor;
        Do("release 1 buttonSouth");
        Assert.True(held > tapped + 0.5f, $"held {held} tapped {tapped}");
        Tap(1, "buttonSouth");
        Do("wait 0.2");
        Tap(1, "buttonSouth");
        Assert.True(Apex(player, 1) - floor > tapped + 0.5f);

        // Placed above the platform at x = -1.6, the player settles near y = -0.75. Down on the
        // stick plus a jump moves it to the FallingPlayer layer to drop through. After 0.5 s it is
        // back at the starting floor height and on the Player layer.
        player.m_rb.position = new Vector2(-1.6f, 0);
        Do("wait 0.5");
        Assert.Equal(-0.75f, At(player).y, 1);
        Do("stick 1 0 -1", "wait 0.05");
        Tap(1, "buttonSouth");
        Assert.Equal(GameConstants.Layers.FallingPlayer, player.gameObject.layer);
        Do("stick 1 0 0", "wait 0.5");
        Assert.Equal(floor, At(player).y, 1);
        Assert.Equal(GameConstants.Layers.Player, player.gameObject.layer);
    }

    [Fact]
    public void Job07_Sliding_LookDirectionShieldOnePerAirtimeAndPlayerHit()
    {
        PlayMatch();
        var player = PlayerOf(0);
        var other = PlayerOf(1);
        // The other player stands 2.2 units ahead. A 0.05 s right stick only sets the look
        // direction before the stick is centred, yet the slide still goes right at 14 units/s, on
        // the FallingPlayer layer, with shield and trail on.
        other.m_rb.position = At(player) + new Vector2(2.2f, 0);
        Do("stick 1 1 0", "wait 0.05", "stick 1 0 0", "press 1 buttonWest", "wait 0.05");
        Assert.True(player.IsSliding);
        Assert.Equal(14, player.m_rb.velocity.x, 1);
        Assert.Equal(GameConstants.Layers.FallingPlayer, player.gameObject.layer);
        Assert.True(player.m_shield.activeSelf);
        Assert.True(player.m_trailParticleSystem.emission.enabled);
        // Within 0.15 s the slide hits the other player, stunning it and pushing it right. The
        // slide then ends and the shield bouncer is shown.
        Do("wait 0.15");
        Assert.True(Field<bool>(other, "m_isStunned"));
        Assert.True(other.m_rb.velocity.x > 0);
        Assert.False(player.IsSliding);
        Assert.True(player.m_shieldBouncer.activeSelf);
        Do("release 1 buttonWest", "wait 1");

        // Checks one slide per airtime. After 0.15 s of held jump a slide starts; a second one
        // 0.25 s later, while still above the floor, does not. After landing (the 1 s wait),
        // sliding works again.
        float floor = At(player).y;
        Do("press 1 buttonSouth", "wait 0.15");
        Tap(1, "buttonWest");
        Assert.True(player.IsSliding);
        Do("release 1 buttonSouth", "wait 0.25");
        Tap(1, "buttonWest");
        Assert.True(At(player).y > floor + 0.5f);
        Assert.False(player.IsSliding);
        Do("wait 1");
        Tap(1, "buttonWest");
        Assert.True(player.IsSliding);
    }

    [Fact]
    public void Job07_Sliding_IntoARiddenPuckBlastsItAndStunsTheRider()
    {
        PlayMatch();
        var rider = PlayerOf(1);
        // Pad 2 walks left for 1.2 s onto the puck. The slider is put 2.5 units behind the puck
        // and holds West, and the loop stops on the frame the rider is knocked off, at most 30
        // frames later.
        Do("stick 2 -1 0", "wait 1.2");
        Assert.True(rider.IsRidingPuck);
        var puck = LivePuck();
        Do("stick 1 1 0", "wait 0.3", "stick 1 0 0");
        var slider = PlayerOf(0);
        slider.m_rb.position = At(puck) - new Vector2(2.5f, 0);
        Do("press 1 buttonWest");
        for (int i = 0; i < 30 && rider.IsRidingPuck; i++) { EngineLoop.Frame(); }
        // Time.timeScale is read at once because the freeze on impact is over by the end of the
        // later 1 s wait, where the scale is back to 1.
        bool frozen = Time.timeScale == 0;
        Assert.False(rider.IsRidingPuck);
        Assert.True(frozen);
        Assert.True(Field<bool>(rider, "m_isStunned"));
        Assert.True(Object.FindObjectOfType<StageCamera>().m_camera.GetComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain > 0);
        Assert.True(Field<bool>(puck.GetComponent<SpriteEffects>(), "m_isFlashing"));
        Do("release 1 buttonWest", "wait 1");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void Job08_RidingAndShooting_RideScootThenShootWithRecoil()
    {
        PlayMatch();
        var player = PlayerOf(0);
        // Walking right for one second brings player 0 onto the puck. It rides on the RidingPlayer
        // layer with a look-indicator scale of 1.2, and the puck takes TEAM_1's palette. Holding
        // the stick for 0.3 s more speeds the puck up.
        Do("stick 1 1 0", "wait 1");
        var puck = LivePuck();
        Assert.True(player.IsRidingPuck);
        Assert.True(puck.ContainsPlayer());
        Assert.Equal(GameConstants.Layers.RidingPlayer, player.gameObject.layer);
        Assert.Equal(1.2f, player.m_lookIndicator.transform.localScale.x, 2);
        Assert.Equal(AnimationManager.Palette.TEAM_1, puck.GetComponent<Colorizer>().m_paletteNumber);
        float before = puck.GetComponent<Rigidbody2D>().velocity.x;
        Do("wait 0.3");
        Assert.True(puck.GetComponent<Rigidbody2D>().velocity.x > before);
        // With the stick centred, West shoots: the puck leaves at 16 units/s to the right and the
        // player recoils at -8, half that speed backwards. The player is no longer riding and is
        // back on the Player layer 0.05 s later.
        Do("stick 1 0 0");
        Tap(1, "buttonWest");
        Assert.Equal(16, puck.GetComponent<Rigidbody2D>().velocity.x, 1);
        Assert.Equal(-8, player.m_rb.velocity.x, 1);
        Assert.False(player.IsRidingPuck);
        Do("wait 0.05");
        Assert.Equal(GameConstants.Layers.Player, player.gameObject.layer);
    }

    [Fact]
    public void Job09_PlayerAgainstPlayer_PushAndShortStun()
    {
        PlayMatch();
        var walker = PlayerOf(0);
        var other = PlayerOf(1);
        // The other player starts 1.5 units away. After 0.1 s to settle, 0.15 s of walking into it
        // stuns it and pushes it right. The stun is over 0.2 s after the stick is centred, so it
        // lasts less than the 0.35 s between the start of the walk and the last check.
        other.m_rb.position = At(walker) + new Vector2(1.5f, 0);
        Do("wait 0.1", "stick 1 1 0", "wait 0.15");
        Assert.True(Field<bool>(other, "m_isStunned"));
        Assert.True(other.m_rb.velocity.x > 0);
        Do("stick 1 0 0", "wait 0.2");
        Assert.False(Field<bool>(other, "m_isStunned"));
    }
}

/// <summary>
/// Tests of scoring, stage and match wins, and pausing.
/// </summary>
public class MatchJobTests
{
    private static void NextPuck()
    {
        // Runs frames until some puck's root is active again, at most 300 of them. If none shows,
        // it returns without failing and leaves the next step to fail.
        for (int i = 0; i < 300 && !Object.FindObjectsOfType<Puck>().Any(p => p.m_root.activeSelf); i++) { EngineLoop.Frame(); }
    }

    [Fact]
    public void Job10_Scoring_RiddenShotScoresOnceAndTheStageFollows()
    {
        PlayMatch();
        // Riding right for a second and then shooting puts the puck in the goal team 1 defends
        // within 0.8 s. Team 0 scores, the puck's root is hidden and its explosion plays, and the
        // stage switches to two pucks ("Multipuck!").
        Do("stick 1 1 0", "wait 1", "stick 1 0 0");
        var puck = LivePuck();
        Tap(1, "buttonWest");
        Do("wait 0.8");
        Assert.Equal((1, 0), (MatchManager.Get().GetScoreForTeam(0), MatchManager.Get().GetScoreForTeam(1)));
        Assert.False(puck.m_root.activeSelf);
        Assert.True(puck.m_explodeEmitter.isPlaying);
        Assert.Contains("Multipuck!", Texts());
        Assert.Equal(2, StageManager.Get().GetMaxPuckCount());
        // Three seconds later the scored puck's object is destroyed, so it tests false, and two
        // new pucks exist.
        Do("wait 3");
        Assert.False(puck);
        Assert.Equal(2, Object.FindObjectsOfType<Puck>().Length);
        // The score bar sits at -4 + 8 * (1/3 / 2 + 0.5). One goal is a third of a stage, halved
        // and offset from the middle, which gives -4 + 8 * 0.667 = 1.33.
        var bar = Object.FindObjectOfType<ScoreBar>();
        Assert.Equal(-4 + 8 * (1 / 3f / 2 + 0.5f), bar.m_root.transform.localPosition.x, 2);
        var tilemap = Object.FindObjectOfType<SplitColorizer>().GetComponent<UnityEngine.Tilemaps.TilemapRenderer>();
        Assert.Equal(1f, tilemap.material.GetFloat("_ScoreDiff"));
        Assert.Equal(1, Object.FindObjectOfType<ScoreExpandable>().m_expander.GetComponent<SpriteRenderer>().size.y, 2);
        // The second goal brings "Stage point!". The spawner is then unavailable, and switching it
        // off and on makes it available again.
        ScoreAgainst(1);
        Assert.Contains("Stage point!", Texts());
        var spawner = Object.FindObjectOfType<PuckSpawner>();
        Assert.False(spawner.IsAvailable);
        spawner.enabled = false;
        spawner.enabled = true;
        Assert.True(spawner.IsAvailable);
    }

    [Fact]
    public void Job11And12_StageWinThenMatchWin_OverlaysPostersArenasAndBackToTitle()
    {
        PlayMatch();
        var first = StageManager.Get().GetCurrentStage().m_displayName;
        // Three goals in the goal team 1 defends, each made after NextPuck waits for a live puck,
        // win the stage for team 0. After 3.5 s the scoreboard camera shows the first poster going
        // from sprite 0 to sprite 1. Four seconds after that, a different stage is live with the
        // scores back at 0.
        for (int goal = 0; goal < 3; goal++) { NextPuck(); ScoreAgainst(1); }
        Assert.Contains("Stage won!", Texts());
        Assert.Equal(1, MatchManager.Get().GetStagesForTeam(0));
        Do("wait 3.5");
        var poster = Object.FindObjectOfType<GameScene>().m_scoreboardPosters[0];
        Assert.True(Object.FindObjectOfType<GameScene>().m_scoreboardCamera.gameObject.activeSelf);
        Assert.Equal((poster.m_sprites[0], poster.m_sprites[1]), (poster.m_currentPoster.sprite, poster.m_nextPoster.sprite));
        Do("wait 4");
        Assert.True(MatchManager.Get().IsMatchActive);
        Assert.NotEqual(first, StageManager.Get().GetCurrentStage().m_displayName);
        Assert.Equal(0, MatchManager.Get().GetScoreForTeam(0));

        // With one stage won, the second goal of the next stage is a match point and the third
        // wins the match. 6.5 s later "Winner!" is followed directly by "Blue Team" among the
        // joined texts, and 5 s after that the title is back with no players left.
        for (int goal = 0; goal < 2; goal++) { NextPuck(); ScoreAgainst(1); }
        Assert.Contains("MATCH point!!", Texts());
        NextPuck();
        ScoreAgainst(1);
        Assert.Contains("Match won!", Texts());
        Do("wait 6.5");
        Assert.Contains("Winner!|Blue Team", Texts());
        Do("wait 5");
        Assert.NotNull(Object.FindObjectOfType<TitleScene>());
        Assert.Null(Object.FindObjectOfType<Player>());
    }

    [Fact]
    public void Job13_Pause_StartFreezesAndHandsTheMenuToThatPad()
    {
        PlayMatch();
        // Pad 2 pauses: the menu opens, time stops, and the UI module takes pad 2's actions with
        // Resume selected. Pad 1's jump does nothing while paused, so player 0 stays at its floor
        // height of -4.5.
        Tap(2, "start");
        Assert.True(PauseMenu.Get().container.activeSelf);
        Assert.Equal(0f, Time.timeScale);
        var module = EventSystem.current.GetComponent<InputSystemUIInputModule>();
        Assert.Same(PlayerInputManager.Get().GetActiveGamepads()[1].GetInput().actions, module.actionsAsset);
        Assert.Same(PauseMenu.Get().m_resumeButton, EventSystem.current.currentSelectedGameObject);
        Tap(1, "buttonSouth");
        Do("wait 0.5");
        Assert.Equal(-4.5f, At(PlayerOf(0)).y, 2);
        Do("call PauseMenu.CyclePalette");
        Assert.Equal(1f, PostProcess("_PaletteNumber"));
        // Hide resumes at full speed. Pad 1 then pauses again so that ExitToTitle runs from an
        // open menu.
        Do("call PauseMenu.Hide");
        Assert.Equal(1f, Time.timeScale);
        Assert.False(PauseMenu.Get().container.activeSelf);
        Tap(1, "start");
        Do("call PauseMenu.ExitToTitle", "wait 1");
        Assert.NotNull(Object.FindObjectOfType<TitleScene>());
    }
}

public class WorldJobTests
{
    /// <summary>
    /// Returns the first component whose GameObject has this name; LINQ's First throws if there is
    /// none.
    /// </summary>
    private static T Named<T>(string name) where T : Component => Object.FindObjectsOfType<T>().First(c => c.name == name);

    [Fact]
    public void Job14_Gadgets_ButtonsRadiosUvRotationBoosterHandleFollowerSwitchGate()
    {
        PlayMatch();
        var left = Named<UV>("Button Left");
        var right = Named<UV>("Button Right");
        var spinner = Object.FindObjectOfType<Rotation>();
        // Pad 1's West presses the left button, setting its value to 1 and turning the spinner at
        // 90. Pad 2's West then presses the right button, which clears the left one, sets the
        // spinner's value to 1 and reverses it to -90. After this the booster's collider is on,
        // and the follower trails the handle at x = -5 by at most 0.3.
        Tap(1, "buttonWest");
        Do("wait 0.3");
        Assert.Equal((1f, 0f), (left.Value, spinner.m_uv.Value));
        Assert.Equal(90, spinner.m_rb.angularVelocity);
        Tap(2, "buttonWest");
        Do("wait 1");
        Assert.Equal((0f, 1f, 1f), (left.Value, right.Value, spinner.m_uv.Value));
        Assert.Equal(-90, spinner.m_rb.angularVelocity);
        Assert.True(Named<Booster>("Booster").GetComponent<BoxCollider2D>().enabled);
        Assert.Equal(-5, At(Object.FindObjectOfType<Handle>()).x, 2);
        Assert.InRange(At(Object.FindObjectOfType<MoveWithTarget>()).x, -5.3f, -5f);

        // Walking right for 0.8 s and then waiting 0.6 s turns the switch to state -1, which grows
        // the team gate from height 1 to 3.
        var gate = Object.FindObjectOfType<TeamToggleExpandable>();
        Assert.Equal(1, gate.m_expander.GetComponent<SpriteRenderer>().size.y, 2);
        Do("stick 1 1 0", "wait 0.8", "stick 1 0 0", "wait 0.6");
        Assert.Equal(-1, Object.FindObjectOfType<Switch>().m_state);
        Assert.Equal(3, gate.m_expander.GetComponent<SpriteRenderer>().size.y, 2);
    }

    [Fact]
    public void Job14_Gadgets_ElevatorIntoCameraZoneGearLampShadowBouncer()
    {
        PlayMatch(largeArena: true);
        var player = PlayerOf(0);
        var camera = Object.FindObjectOfType<StageCamera>();
        var zone = Object.FindObjectOfType<CameraZone>().m_confiner;
        float top = float.MinValue, gear = Object.FindObjectOfType<Rotate>().transform.eulerAngles.z;
        bool zoned = false;
        // Runs 7 * 60 frames on the large arena. It keeps the player's highest y and whether the
        // camera's confiner was ever the camera zone's shape at any frame. The highest point must
        // pass -3, and the gear must turn by over 100 degrees.
        for (int i = 0; i < 7 * 60; i++)
        {
            EngineLoop.Frame();
            top = Mathf.Max(top, At(player).y);
            zoned |= camera.m_camera.GetComponent<CinemachineConfiner2D>().m_BoundingShape2D == zone;
        }
        Assert.True(top > -3, "rode to " + top);
        Assert.True(zoned);
        Assert.True(Object.FindObjectOfType<Rotate>().transform.eulerAngles.z > gear + 100);
        Assert.Equal(new Vector3(3, 4, 0), Object.FindObjectOfType<SnapToGrid>().transform.localPosition);
        Assert.Equal(new Vector2(4, 0.5f), Object.FindObjectOfType<SpriteCopy>().GetComponent<SpriteRenderer>().size);
        Assert.Equal((float)AnimationManager.Palette.ARENA, Palette(Object.FindObjectOfType<SpriteCopy>().GetComponent<SpriteRenderer>()));

        // Placed at (1, -1.75) and walking right, the player runs into the shadow bouncer and is
        // stunned.
        player.m_rb.position = new Vector2(1, -1.75f);
        Do("wait 0.3", "stick 1 1 0", "wait 0.3");
        Assert.True(Field<bool>(player, "m_isStunned"));
    }

    [Fact]
    public void Job15_Effects_PortraitAnimationColorizersOutlinesAndGoalFlash()
    {
        // Claiming slot 0 gives the portrait TEAM_1's palette and plays its activate animation.
        // 0.15 s later the sprite is a frame of that animation, and after another second it is a
        // frame of the idle animation.
        var lobby = ToLobby(2);
        Tap(1, "buttonSouth");
        var portrait = lobby.m_slots[0].m_playerImage;
        var image = portrait.GetComponent<UnityEngine.UI.Image>();
        Assert.Equal((float)AnimationManager.Palette.TEAM_1, image.material.GetFloat("_PaletteNumber"));
        var frame = image.sprite;
        Do("wait 0.15");
        Assert.NotSame(frame, image.sprite);
        Assert.Contains(image.sprite, portrait.m_activateAnimation.m_spriteArray);
        Do("wait 1");
        Assert.Contains(image.sprite, portrait.m_idleAnimation.m_spriteArray);
        Tap(2, "buttonSouth");
        Tap(1, "start");
        Do("wait 3.5");

        var player = PlayerOf(0);
        // In play, player 0's sprite palette is 0 and player 1's is 1. A 0.1 s stun sets the
        // coloured outline to palette 3 and the white one to 7; a second later the outline is back
        // at 0 and at its resting position. FlashCMYK(0.5) shows palette 3 at 0.1 s and 0 again by
        // 0.6 s.
        Assert.Equal(0f, Palette(player.GetComponent<SpriteRenderer>()));
        Assert.Equal(1f, Palette(PlayerOf(1).GetComponent<SpriteRenderer>()));
        var outlines = player.m_outlines;
        var rest = outlines.m_cOutline.transform.localPosition;
        player.Stun(0.1f);
        Assert.Equal(3f, Palette(outlines.m_cOutline));
        Assert.Equal(7f, Palette(outlines.m_whiteOutline));
        Do("wait 1");
        Assert.Equal(0f, Palette(outlines.m_cOutline));
        Assert.Equal(rest, outlines.m_cOutline.transform.localPosition);
        outlines.FlashCMYK(0.5f);
        Do("wait 0.1");
        Assert.Equal(3f, Palette(outlines.m_cOutline));
        Do("wait 0.5");
        Assert.Equal(0f, Palette(outlines.m_cOutline));

        // A puck is sent at 15 units/s from (7, -4.5) into the goal team 1 defends. On the frame
        // its root goes, the goal turns GRAYSCALE, and 0.2 s later it shows TEAM_2.
        var goal = Object.FindObjectsOfType<Goal>().First(g => g.m_owningTeams[0] == 1).GetComponent<Colorizer>();
        var puck = LivePuck();
        puck.GetComponent<Rigidbody2D>().position = new Vector2(7, -4.5f);
        puck.SetVelocity(new Vector2(15, 0));
        for (int i = 0; i < 30 && puck.m_root.activeSelf; i++) { EngineLoop.Frame(); }
        Assert.Equal(AnimationManager.Palette.GRAYSCALE, goal.m_paletteNumber);
        Do("wait 0.2");
        Assert.Equal(AnimationManager.Palette.TEAM_2, goal.m_paletteNumber);
    }

    [Fact]
    public void Job16_InspectorButtons_ScenesDebugEffectsZoomColorizerBooster()
    {
        PlayMatch(largeArena: true);
        // DebugPPSettings sets the GRP combo and a fade of 2. A DebugFade left to run for a second
        // ends at 0. A second call is caught 0.1 s in, and a third call with m_debugFadeDuration
        // at 0 still ends at 0 a second later.
        Do("call AnimationManager.DebugPPSettings");
        Assert.Equal(((float)AnimationManager.ColorCombo.GRP, 2f), (PostProcess("_PaletteNumber"), PostProcess("_FadeAmount")));
        Do("call AnimationManager.DebugFade", "wait 1");
        Assert.Equal(0f, PostProcess("_FadeAmount"));
        Do("call AnimationManager.DebugFade", "wait 0.1");
        AnimationManager.Get().m_debugFadeDuration = 0;
        Do("call AnimationManager.DebugFade", "wait 1");
        Assert.Equal(0f, PostProcess("_FadeAmount"));
        // DebugShake sets the noise gain to 10. ZoomIn sets the pixel-perfect reference to 480 by
        // 270, and ZoomOut sets the width back to 960.
        Do("call AnimationManager.DebugShake");
        Assert.Equal(10f, Object.FindObjectOfType<StageCamera>().m_camera.GetComponent<CinemachineBasicMultiChannelPerlin>().m_AmplitudeGain);
        Do("call MainCamera.ZoomIn");
        var pixels = MainCamera.Get().GetComponent<UnityEngine.U2D.PixelPerfectCamera>();
        Assert.Equal((480, 270), (pixels.refResolutionX, pixels.refResolutionY));
        Do("call MainCamera.ZoomOut");
        Assert.Equal(960, pixels.refResolutionX);

        var colorizer = Object.FindObjectOfType<Colorizer>();
        // The colorizer's material is overwritten with palette 6, and ColorizeWithAssignedPalette
        // puts the colorizer's own m_paletteNumber back.
        colorizer.GetComponent<SpriteRenderer>().material.SetFloat("_PaletteNumber", 6);
        Do("call Colorizer.ColorizeWithAssignedPalette");
        Assert.Equal((float)colorizer.m_paletteNumber, Palette(colorizer.GetComponent<SpriteRenderer>()));

        var player = PlayerOf(1);
        // Player 1 is put at (-3, -5.5), the booster is toggled, and the player walks left for 0.4
        // s; the booster must have launched it above y = -4.
        player.m_rb.position = new Vector2(-3, -5.5f);
        Do("call Booster.ToggleActive", "wait 0.2", "stick 2 -1 0", "wait 0.4", "stick 2 0 0");
        Assert.True(At(player).y > -4, "launched to " + At(player).y);

        // Each scene call needs a one-second wait before its scene can be found; the default scene
        // here is the title.
        Do("call SceneManager.GoToTitleScene", "wait 1");
        Assert.NotNull(Object.FindObjectOfType<TitleScene>());
        Do("call SceneManager.GoToGameScene", "wait 1");
        Assert.NotNull(Object.FindObjectOfType<GameScene>());
        Do("call SceneManager.GoToDefaultScene", "wait 1");
        Assert.NotNull(Object.FindObjectOfType<TitleScene>());
    }

    [Fact]
    public void Job17_SharedUi_LobbyUiMovesIntoTheSharedCanvasAndGoesWithItsScene()
    {
        // In the lobby, the start prompt's container is a child of the SharedUi canvas, with one
        // camera and no "Lobby Canvas". Pad 1 then cancels with no slot held, and after the return
        // to the title the container has been destroyed along with the lobby.
        var lobby = ToLobby(1);
        var container = lobby.m_startPrompt.transform.parent;
        Assert.Same(SharedUi.Get().m_canvas.transform, container.parent);
        Assert.Single(Object.FindObjectsOfType<Camera>());
        Assert.Null(Object.FindObjectsOfType<Canvas>().FirstOrDefault(c => c.name == "Lobby Canvas"));
        Tap(1, "buttonEast");
        Do("wait 1");
        Assert.False(container);
        Assert.Null(Object.FindObjectOfType<PlayerSlotUi>());
    }
}
