/*
 * Runs the game without a window from text commands: Main calls Start, which loads the assets and
 * advances one second, then feeds each non-blank, non-comment line to Execute until input ends or
 * the application quits. Execute turns each command into input-system presses, stick values,
 * reflected method calls or time advances, and Show prints a snapshot of the scene, texts, match,
 * pause menu and every player and puck. Gamepads are created lazily by number and remembered in
 * s_pads, which PadNumber uses to map a device back to the number a script typed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;

/// <summary>
/// The console host: loads the game's start scene, runs the engine loop and reads typed commands
/// from standard input or from a file named as the first argument.
/// </summary>
public static class Program
{
    /// <summary>
    /// Maps a typed gamepad number to its device; cleared by Start and filled by Pad.
    /// </summary>
    private static readonly Dictionary<int, Gamepad> s_pads = new Dictionary<int, Gamepad>();
    /// <summary>
    /// Set by OnQuit when the application quits; Main's loop checks it before each read.
    /// </summary>
    private static bool s_quit;

    public static int Main(string[] args)
    {
        var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
        Start();
        string line;
        // The loop ends on the quit flag or end of input, whichever comes first; Main returns 0
        // either way.
        while (!s_quit && (line = input.ReadLine()) != null)
        {
            line = line.Trim();
            // Blank lines and lines starting with # are skipped without echo; others are echoed
            // with a > prefix before running.
            if (line.Length == 0 || line.StartsWith("#")) { continue; }
            Console.WriteLine("> " + line);
            Execute(line);
        }
        return 0;
    }

    /// <summary>Loads the start scene and runs the first second, in which the title fades in.</summary>
    public static void Start()
    {
        s_pads.Clear();
        s_quit = false;
        // Unsubscribing first keeps exactly one OnQuit handler however many times Start runs.
        Application.quitting -= OnQuit;
        Application.quitting += OnQuit;
        GameAssets.Load();
        // Advances one second of engine time before the first command.
        EngineLoop.Run(1f);
    }

    private static void OnQuit()
    {
        Console.WriteLine("Application quit.");
        s_quit = true;
    }

    public static bool HasQuit => s_quit;

    /// <summary>Runs one command; a wrong one prints why.</summary>
    public static void Execute(string line)
    {
        // Empty entries are dropped, so repeated spaces still give "wait 2" two words.
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words[0])
            {
                case "press": Need(words, 3); InputSystem.Press(Button(words)); break;
                case "release": Need(words, 3); InputSystem.Release(Button(words)); break;
                case "stick": Need(words, 4); InputSystem.Set(Pad(words[1]).leftStick, new Vector2(Number(words[2]), Number(words[3]))); break;
                case "call": Need(words, 2); Call(words[1]); break;
                case "wait": Need(words, 2); EngineLoop.Run(Number(words[1])); break;
                case "show": Console.Write(Show()); break;
                default: throw new ArgumentException("unknown command '" + words[0] + "' (press, release, stick, call, wait, show)");
            }
        }
        catch (ArgumentException e)
        {
            Console.WriteLine("? " + e.Message);
        }
    }

    private static void Need(string[] words, int count)
    {
        // The count includes the command word: "press 1 buttonSouth" is 3 words, which the message
        // reports as 2 arguments.
        if (words.Length != count) { throw new ArgumentException(words[0] + " takes " + (count - 1) + " argument(s)"); }
    }

    /// <summary>
    /// Invariant culture makes "0.5" parse the same under any system locale.
    /// </summary>
    private static float Number(string word) =>
        float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : throw new ArgumentException("not a number: " + word);

    /// <summary>Gamepad N, added to the input system on first use.</summary>
    public static Gamepad Pad(string number)
    {
        // Numbers start at 1; "0", "-1" or "a" are rejected.
        if (!int.TryParse(number, out int n) || n < 1) { throw new ArgumentException("not a gamepad number: " + number); }
        // The first use of a number adds a new Gamepad device; later uses return that same device.
        if (!s_pads.TryGetValue(n, out var pad)) { s_pads[n] = pad = InputSystem.AddDevice<Gamepad>(); }
        return pad;
    }

    private static InputControl Button(string[] words)
    {
        var pad = Pad(words[1]);
        switch (words[2])
        {
            case "buttonSouth": return pad.buttonSouth;
            case "buttonEast": return pad.buttonEast;
            case "buttonWest": return pad.buttonWest;
            case "start": return pad.startButton;
            default: throw new ArgumentException("unknown control '" + words[2] + "' (buttonSouth, buttonEast, buttonWest, start)");
        }
    }

    /// <summary>What a UI button's OnClick or an inspector button does: METHOD on the live TYPE.</summary>
    private static void Call(string target)
    {
        // Splitting at the last dot means "A.B.Run" looks for type A.B; dot < 1 rejects a target
        // with no dot or one starting with a dot.
        int dot = target.LastIndexOf('.');
        if (dot < 1) { throw new ArgumentException("call takes TYPE.METHOD"); }
        // The type is searched for in the assembly that defines Player.
        var type = typeof(Player).Assembly.GetType(target.Substring(0, dot)) ?? throw new ArgumentException("no type " + target.Substring(0, dot));
        // Only a parameterless instance method matches, public or not; it runs on the first live
        // object FindObjectOfType returns.
        var method = type.GetMethod(target.Substring(dot + 1), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
            ?? throw new ArgumentException("no method " + target);
        var live = UnityEngine.Object.FindObjectOfType(type) ?? throw new ArgumentException("no live " + type.Name);
        method.Invoke(live, null);
    }

    private static int PadNumber(PlayerGamepad gamepad)
    {
        // Takes the gamepad's first device and looks up its number; a device not created by Pad
        // yields the default key 0.
        var device = gamepad.GetInput().devices.FirstOrDefault();
        return s_pads.FirstOrDefault(p => p.Value == device).Key;
    }

    /// <summary>The state a person would see.</summary>
    public static string Show()
    {
        var o = new StringWriter();
        // GAME outranks LOBBY, which outranks TITLE, when more than one scene object is live.
        string scene = UnityEngine.Object.FindObjectOfType<GameScene>() ? "GAME" : UnityEngine.Object.FindObjectOfType<LobbyScene>() ? "LOBBY"
            : UnityEngine.Object.FindObjectOfType<TitleScene>() ? "TITLE" : "none";
        o.WriteLine("scene: " + scene);
        // Empty texts are left out, and the rest joined with " | ".
        o.WriteLine("texts: " + string.Join(" | ", UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().Where(t => t.text != "").Select(t => t.text)));
        var module = EventSystem.current?.GetComponent<InputSystemUIInputModule>();
        // The menu pad is the first active gamepad whose actions are the same asset the event
        // system's UI module uses; none if there is no module or no match.
        var menuPad = PlayerInputManager.Get().GetActiveGamepads().FirstOrDefault(g => g.GetInput().actions == module?.actionsAsset);
        o.WriteLine("menu pad: " + (menuPad != null ? PadNumber(menuPad).ToString() : "none") + ", gamepads: " + PlayerInputManager.Get().GetActiveGamepads().Count);
        var match = MatchManager.Get();
        var stage = StageManager.Get().GetCurrentStage();
        o.WriteLine($"match active: {match.IsMatchActive}, arena: {(stage ? stage.m_displayName : "none")}, score {match.GetScoreForTeam(0)}-{match.GetScoreForTeam(1)}, stages won {match.GetStagesForTeam(0)}-{match.GetStagesForTeam(1)}");
        var material = AnimationManager.Get().m_postProcessMaterial;
        // Palette and fade are read back from the post-process material's shader properties.
        o.WriteLine($"pause menu: {(PauseMenu.Get().container.activeSelf ? "shown" : "hidden")}, time scale {Time.timeScale}, palette {material.GetFloat("_PaletteNumber")}, fade {material.GetFloat("_FadeAmount"):0.00}");
        foreach (var player in UnityEngine.Object.FindObjectsOfType<Player>())
        {
            // Positions are cast to Vector2, dropping z; the layer is reported by name from the
            // engine's layer table.
            o.WriteLine($"{player.name}: team {player.GetTeam().Id}, at {(Vector2)player.transform.position}, velocity {player.m_rb.velocity}, riding {player.IsRidingPuck}, sliding {player.IsSliding}, layer {LayerMask.LayerNames[player.gameObject.layer]}");
        }
        foreach (var puck in UnityEngine.Object.FindObjectsOfType<Puck>())
        {
            o.WriteLine($"puck: at {(Vector2)puck.transform.position}, velocity {puck.GetComponent<Rigidbody2D>().velocity}, ridden {puck.ContainsPlayer()}");
        }
        return o.ToString();
    }
}
