/*
 * Tests that drive the game through the static Host helpers and then check manager state. Each
 * test first calls a setup helper such as PlayMatch, Start or ToLobby, then reads singletons
 * through their Get methods. State is changed either by calling the game's methods directly or by
 * passing scripted steps like "wait 0.5" or "press 1 buttonSouth" to Do. Assertions run only after
 * the waits or frames that let the engine loop apply the change.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;
using static Host;

/// <summary>The rules the jobs rest on: match and stage rules, singletons, posters.</summary>
public class MatchRuleTests
{
    /// <summary>
    /// Starts a match and returns its manager; the first test calls it twice so its second half
    /// runs on a new match.
    /// </summary>
    private static MatchManager Match()
    {
        PlayMatch();
        return MatchManager.Get();
    }

    [Fact]
    public void LeadOfScoreToWinEndsTheStage_UnlessScoringByReachingIt()
    {
        // Under scoring by difference, 3-1 is a lead of two and awards no stage, while 4-1 is a
        // lead of three and does; winning the stage also leaves the match inactive.
        var match = Match();
        match.ModifyScoreForTeam(0, 2);
        match.ModifyScoreForTeam(1, 1);
        match.ModifyScoreForTeam(0, 1);
        Assert.Equal(0, match.GetStagesForTeam(0));
        match.ModifyScoreForTeam(0, 1);
        Assert.Equal(1, match.GetStagesForTeam(0));
        Assert.False(match.IsMatchActive);

        match = Match();
        // With difference scoring off, reaching three wins: 2-2 awards nothing, and 3-2 gives team
        // 1 the stage.
        match.m_scoreByDiff = false;
        match.ModifyScoreForTeam(0, 2);
        match.ModifyScoreForTeam(1, 2);
        Assert.Equal(0, match.GetStagesForTeam(1));
        match.ModifyScoreForTeam(1, 1);
        Assert.Equal(1, match.GetStagesForTeam(1));
    }

    [Fact]
    public void StagePointAtOneGoalShort_MatchPointOnlyForATeamOneStageShort()
    {
        // A stage point starts at two goals, one short of three, and it is not yet a match point
        // for a team with no stages.
        var match = Match();
        match.ModifyScoreForTeam(0, 1);
        Assert.False(match.IsStagePoint());
        match.ModifyScoreForTeam(0, 1);
        Assert.True(match.IsStagePoint());
        Assert.False(match.IsMatchPointForTeam(match.GetTeam(0)));
        // Team 0 takes this stage at 3-0, and the wait lets the next stage begin; in that stage,
        // team 1 reaching two is a stage point, but only team 0, already holding a stage, is at
        // match point.
        match.ModifyScoreForTeam(0, 1);
        Do("wait 7.5");
        match.ModifyScoreForTeam(1, 2);
        Assert.True(match.IsStagePoint());
        Assert.False(match.IsMatchPointForTeam(match.GetTeam(1)));
        Assert.True(match.IsMatchPointForTeam(match.GetTeam(0)));
    }

    [Fact]
    public void MultipuckOnlyWhileActiveAndNotAtStagePoint()
    {
        // At 2-0 the stage-point rule blocks multipuck; at 2-1 team 0 leads by only one, so
        // multipuck is allowed again.
        var match = Match();
        match.ModifyScoreForTeam(0, 1);
        Assert.Equal(2, StageManager.Get().GetMaxPuckCount());
        match.ModifyScoreForTeam(0, 1);
        Assert.Equal(2, StageManager.Get().GetMaxPuckCount());
        Assert.False(match.WillTriggerMultipuck());
        match.ModifyScoreForTeam(1, 1);
        Assert.True(match.WillTriggerMultipuck());
        // 4-1 ends the stage, and after that no score, even 4-4, turns multipuck back on.
        match.ModifyScoreForTeam(0, 2);
        Assert.False(match.IsMatchActive);
        match.ModifyScoreForTeam(1, 3);
        Assert.False(match.WillTriggerMultipuck());
    }

    [Fact]
    public void ArenaPickNeverRepeatsTheCurrentOne()
    {
        PlayMatch();
        var stages = StageManager.Get();
        for (int i = 0; i < 6; i++)
        {
            // Reads the private current prefab before each pick, then enters the picked stage, so
            // every round compares against a new current stage.
            var current = Field<GameObject>(stages, "m_currentStagePrefab");
            var next = stages.GetRandomStage();
            Assert.NotSame(current, next);
            stages.StartCoroutine(stages.EnterStageCoroutine(next));
            Do("wait 0.1");
        }
    }

    [Fact]
    public void SecondSingletonIsRefusedAndDestroyed()
    {
        Start();
        var first = MatchManager.Get();
        var second = new GameObject("Second Match Manager");
        var refused = second.AddComponent<MatchManager>();
        Do("wait 0.1");
        Assert.Same(first, MatchManager.Get());
        // Destroyed Unity objects convert to false, so these show that both the extra component
        // and its GameObject were removed.
        Assert.False(refused);
        Assert.False(second);
    }

    [Fact]
    public void PosterShowsScoreMinusOneThenScore_AndPinsPastTheLastSprite()
    {
        PlayMatch();
        var poster = Object.FindObjectOfType<GameScene>().m_scoreboardPosters[1];
        // Score 2 shows sprite 1 as current and sprite 2 as next; after a second the mask sits at
        // its ending bone.
        poster.ShowNextForScore(2);
        Assert.Equal((poster.m_sprites[1], poster.m_sprites[2]), (poster.m_currentPoster.sprite, poster.m_nextPoster.sprite));
        Do("wait 1");
        Assert.Equal(poster.m_maskEndingBone.localPosition, poster.m_mask.transform.localPosition);
        // A score equal to the sprite count is past the last index, and both posters then show the
        // last sprite.
        poster.ShowNextForScore(poster.m_sprites.Length);
        var last = poster.m_sprites[poster.m_sprites.Length - 1];
        Assert.Equal((last, last), (poster.m_currentPoster.sprite, poster.m_nextPoster.sprite));
    }
}

/// <summary>Contacts, the ground check, boosters and buttons, through the physics of the loop.</summary>
public class PhysicsRuleTests
{
    [Fact]
    public void PuckInAGoalScoresOnceAgainstThatGoalsTeam_EvenWithTwoContacts()
    {
        PlayMatch();
        var goal = Object.FindObjectsOfType<Goal>().First(g => g.m_owningTeams[0] == 1);
        // The added collider gives the goal a second contact area; the score must still rise only
        // once, for team 0.
        goal.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1, 3);
        ScoreAgainst(1);
        Assert.Equal((1, 0), (MatchManager.Get().GetScoreForTeam(0), MatchManager.Get().GetScoreForTeam(1)));
    }

    [Fact]
    public void GroundedOnlyOverAGroundColliderAndWhileActive()
    {
        GameAssets.Load();
        var floor = new GameObject("Floor") { layer = GameConstants.Layers.Ground };
        // The default 1x1 box puts the floor top at -0.05, the same height as the bottom of the
        // 0.1-high probe, so a 0.1 check distance reaches it.
        floor.transform.position = new Vector3(100, -0.55f, 0);
        floor.AddComponent<BoxCollider2D>();
        var feet = new GameObject("Feet");
        feet.transform.position = new Vector3(100, 0, 0);
        var probe = feet.AddComponent<BoxCollider2D>();
        probe.size = new Vector2(0.5f, 0.1f);
        Assert.True(GroundCheck.IsGrounded(probe, 0.1f));
        floor.layer = GameConstants.Layers.Player;
        Assert.False(GroundCheck.IsGrounded(probe, 0.1f));
        floor.layer = GameConstants.Layers.Ground;
        feet.SetActive(false);
        Assert.False(GroundCheck.IsGrounded(probe, 0.1f));
    }

    [Fact]
    public void BoosterOffPushesNothing_OnPushesAlongItsRightAxis()
    {
        PlayMatch(largeArena: true);
        var pad = Object.FindObjectOfType<Booster>();
        var player = PlayerOf(1);
        player.m_rb.position = At(pad);
        Do("wait 0.3");
        // With the booster off, the player settles at about -5.5, checked to one decimal place.
        Assert.Equal(-5.5f, At(player).y, 1);
        // The player is moved off the pad while the booster toggles, then placed back on it, so
        // only the two frames that follow measure the push.
        player.m_rb.position = At(pad) + new Vector2(3, 0);
        Do("call Booster.ToggleActive", "wait 0.3");
        player.m_rb.position = At(pad);
        EngineLoop.Frame();
        EngineLoop.Frame();
        Assert.True(player.m_rb.velocity.y > 5);
        Assert.Equal(0, player.m_rb.velocity.x, 1);
    }

    [Fact]
    public void WalkingOrJumpingIntoAButtonPressesNothing_PucksDo()
    {
        PlayMatch();
        var button = Object.FindObjectsOfType<UV>().First(u => u.name == "Button Left");
        // Player 1 jumps for half a second, and the button must stay at 0.
        Do("press 1 buttonSouth", "wait 0.5", "release 1 buttonSouth");
        Assert.Equal(0f, button.Value);
        var puck = LivePuck();
        puck.GetComponent<Rigidbody2D>().position = At(button) + new Vector2(0, -1.5f);
        puck.SetVelocity(new Vector2(0, 10));
        Do("wait 0.3");
        Assert.Equal(1f, button.Value);
    }
}

/// <summary>Gamepads, action maps and pairing, through presses on devices.</summary>
public class InputRuleTests
{
    [Fact]
    public void UiMapDecidesWhetherSouthFiresJumpOrSubmit_AndEachPadHearsOnlyItself()
    {
        Start();
        // Tapping both pads first makes them active, so the list read below holds two pads.
        Tap(1, "buttonSouth");
        Tap(2, "buttonSouth");
        var pads = PlayerInputManager.Get().GetActiveGamepads();
        int jumps = 0, submits = 0, otherSubmits = 0;
        pads[0].Jump.performed += _ => jumps++;
        pads[0].Submit.performed += _ => submits++;
        pads[1].Submit.performed += _ => otherSubmits++;
        pads[0].ToggleUiActionMap(true);
        pads[1].ToggleUiActionMap(true);
        Tap(1, "buttonSouth");
        // While the UI map is on, south fires Submit and not Jump, and pad 2 hears nothing.
        Assert.Equal((0, 1, 0), (jumps, submits, otherSubmits));
        pads[0].ToggleUiActionMap(false);
        Tap(1, "buttonSouth");
        Assert.Equal((1, 1, 0), (jumps, submits, otherSubmits));
        Tap(2, "buttonSouth");
        Assert.Equal((1, 1, 1), (jumps, submits, otherSubmits));
    }
}

/// <summary>Lobby and scene-change branches.</summary>
public class SceneRuleTests
{
    [Fact]
    public void LobbyPadHoldsOneSlotOnly_StartFromANewPadJoinsIt()
    {
        var lobby = ToLobby(2);
        // Two confirms from pad 1 leave slot 1 empty, but start on a new pad fills it, and the
        // lobby stays open.
        Tap(1, "buttonSouth");
        Tap(1, "buttonSouth");
        Assert.Equal("", lobby.m_slots[1].m_title.text);
        Tap(2, "start");
        Assert.Equal("Player 2", lobby.m_slots[1].m_title.text);
        Assert.NotNull(Object.FindObjectOfType<LobbyScene>());
    }

    [Fact]
    public void UnknownSceneTypeLeavesTheCurrentSceneRunning()
    {
        Start();
        var title = Object.FindObjectOfType<TitleScene>();
        // After an unknown scene type and a wait, the title scene object still exists.
        SceneManager.Get().StartScene(SceneManager.SceneType.INVALID);
        Do("wait 0.5");
        Assert.True(title);
    }
}
