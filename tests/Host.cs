using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays the game through the console host's own commands, as a person at it would.</summary>
public static class Host
{
    public static void Start() => Program.Start();

    public static void Do(params string[] commands)
    {
        foreach (var command in commands) { Program.Execute(command); }
    }

    public static void Tap(int pad, string control) => Do($"press {pad} {control}", $"release {pad} {control}");

    /// <summary>Pads 1 to N join on the title, then Start leads to the lobby.</summary>
    public static LobbyScene ToLobby(int pads)
    {
        Start();
        for (int pad = 1; pad <= pads; pad++) { Tap(pad, "buttonSouth"); }
        Do("call TitleScene.StartGame", "wait 1");
        return Object.FindObjectOfType<LobbyScene>();
    }

    /// <summary>
    /// Two pads join on the title, claim slots in the lobby and start; after the default wait the
    /// match is live. The large arena, when asked for, is the StageManager's debug stage, which it
    /// then always picks.
    /// </summary>
    public static void PlayMatch(bool largeArena = false, float seconds = 3.5f)
    {
        ToLobby(2);
        StageManager.Get().m_debugStage = largeArena ? GameAssets.LargeArena : null;
        Tap(1, "buttonSouth");
        Tap(2, "buttonSouth");
        Tap(1, "start");
        EngineLoop.Run(seconds);
    }

    /// <summary>Every text on screen, joined by "|".</summary>
    public static string Texts() => string.Join("|", Object.FindObjectsOfType<TextMeshProUGUI>().Select(t => t.text));

    public static Player PlayerOf(int team) => Object.FindObjectsOfType<Player>().First(p => p.GetTeam().Id == team);

    public static Puck LivePuck() => Object.FindObjectsOfType<Puck>().First(p => p.m_root.activeSelf);

    public static Vector2 At(Component c) => c.transform.position;

    /// <summary>Sends a live puck into the goal that the team defends, through the physics contacts.</summary>
    public static void ScoreAgainst(int team)
    {
        var goal = Object.FindObjectsOfType<Goal>().First(g => g.m_owningTeams[0] == team);
        var puck = LivePuck();
        puck.GetComponent<Rigidbody2D>().position = (Vector2)goal.transform.position + new Vector2(team == 0 ? 2 : -2, 0);
        puck.SetVelocity(new Vector2(team == 0 ? -15 : 15, 0));
        Do("wait 0.3");
    }

    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    public static float Palette(Renderer renderer) => renderer.material.GetFloat("_PaletteNumber");

    public static float PostProcess(string property) => AnimationManager.Get().m_postProcessMaterial.GetFloat(property);
}
