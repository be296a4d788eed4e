using System.Linq;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using Xunit;
using static Host;

/// <summary>One test a job of DESIGN.md's list, played through the host's commands.</summary>
public class JobTests
{
    private static string Texts() => string.Join("|", Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => t.text));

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
        Tap(1, "buttonSouth");
        var gamepad = Assert.Single(PlayerInputManager.Get().GetActiveGamepads());
        Assert.Equal(new[] { Program.Pad("1").deviceId }, gamepad.DeviceIds);
        Assert.NotSame(GameAssets.Actions, gamepad.GetInput().actions);
        Assert.Equal(1, gamepad.Id);
    }

    [Fact]
    public void Job03_Title_LastPadDrivesMenu_PaletteCycles_StartAndExit()
    {
        Start();
        Tap(1, "buttonSouth");
        Tap(2, "buttonSouth");
        var module = EventSystem.current.GetComponent<InputSystemUIInputModule>();
        Tap(2, "buttonEast");
        Assert.Same(PlayerInputManager.Get().GetActiveGamepads()[1].GetInput().actions, module.actionsAsset);
        Tap(1, "buttonEast");
        Assert.Same(PlayerInputManager.Get().GetActiveGamepads()[0].GetInput().actions, module.actionsAsset);
        Do("call TitleScene.TogglePalette");
        Assert.Equal(1f, PostProcess("_PaletteNumber"));
        Do("call TitleScene.ExitGame");
        Assert.True(Program.HasQuit);
        Do("call TitleScene.StartGame", "wait 1");
        Assert.NotNull(Object.FindObjectOfType<LobbyScene>());
    }

    [Fact]
    public void Job04_Lobby_SlotsClaimedAndLeft_EmptyCancelGoesBackToTitle()
    {
        Start();
        Tap(1, "buttonSouth");
        Tap(2, "buttonSouth");
        Do("call TitleScene.StartGame", "wait 1");
        var lobby = Object.FindObjectOfType<LobbyScene>();
        Tap(1, "buttonSouth");
        Assert.Equal("Press to join", lobby.m_startPrompt.text);
        Tap(2, "buttonSouth");
        Assert.Equal(("Player 1", "Blue Team"), (lobby.m_slots[0].m_title.text, lobby.m_slots[0].m_subtitle.text));
        Assert.Equal(("Player 2", "Red Team"), (lobby.m_slots[1].m_title.text, lobby.m_slots[1].m_subtitle.text));
        Assert.Equal(Color.red, lobby.m_slots[1].m_title.color);
        Assert.Equal("Hit START to begin!", lobby.m_startPrompt.text);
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
        Start();
        Tap(1, "buttonSouth");
        Do("call TitleScene.StartGame", "wait 1");
        Tap(1, "buttonSouth");
        Tap(1, "start");
        Do("wait 3.5");
        var gamepad = PlayerInputManager.Get().GetActiveGamepads()[0];
        Assert.Equal(0, gamepad.Team.Id);
        Assert.Contains(gamepad.Id, MatchManager.Get().GetTeam(1).PlayerIds);
        Assert.Equal(new[] { 0, 1 }, Object.FindObjectsOfType<Player>().Select(p => p.GetTeam().Id).OrderBy(t => t));
    }

    [Fact]
    public void Job05_MatchStart_KickoffThenPlayersAtSpawnsAndCameraForArenaSize()
    {
        Start();
        Tap(1, "buttonSouth");
        Tap(2, "buttonSouth");
        Do("call TitleScene.StartGame", "wait 1");
        Tap(1, "buttonSouth");
        Tap(2, "buttonSouth");
        Tap(1, "start");
        Do("wait 1");
        Assert.Contains("Ready", Texts());
        Assert.False(MatchManager.Get().IsMatchActive);
        Do("wait 2.5");
        Assert.True(MatchManager.Get().IsMatchActive);
        Assert.Equal(Stage.StageSize.SMALL, StageManager.Get().GetCurrentStage().Size);
        Assert.NotNull(LivePuck());
        Assert.Equal(-6, At(PlayerOf(0)).x, 2);
        Assert.Equal(6, At(PlayerOf(1)).x, 2);
        var camera = Object.FindObjectOfType<StageCamera>();
        var small = camera.m_confinersBySize.First(d => d.Size == Stage.StageSize.SMALL);
        Assert.Same(small.Confiner, camera.m_camera.GetComponent<CinemachineConfiner2D>().m_BoundingShape2D);
        Assert.True(small.Mask.enabled);
        Assert.False(camera.m_confinersBySize.First(d => d.Size == Stage.StageSize.LARGE).Mask.enabled);
    }
}
