/*
 * Load resets the engine, seeds the random generator and then builds every asset in an order where
 * each step only reads fields set by earlier ones. Layer names come first because Arena looks up
 * the Background Platform layer by name. PuckPrefab precedes the arenas whose spawners hold it,
 * Actions and PlayerPrefab precede the gamepad, and the arenas, scene prefabs, teams and gamepad
 * all precede the start scene that references them. Everything except the start scene hangs under
 * the inactive Prefabs holder through Obj, so those pieces stay dormant templates. The start scene
 * is built inactive under its own root and switched on last, which is the moment its scripts wake.
 */
using System;
using System.Collections.Generic;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.Tilemaps;
using UnityEngine.U2D;
using UnityEngine.UI;

/// <summary>
/// Builds in code, with the engine API only, what the game's scene and prefab files hold: the layer
/// table, teams, easing curves, input actions, the start scene, the three scene prefabs, two arenas
/// and the puck, player and gamepad prefabs. Art is blank placeholders.
/// </summary>
public static class GameAssets
{
    /// <summary>
    /// Index 0 is the blue team and index 1 the red team; the start scene's MatchManager receives a
    /// copy of this array as its available teams.
    /// </summary>
    public static TeamScriptableObject[] Teams;
    /// <summary>
    /// The single input asset shared by the gamepad prefab's PlayerInput and the event system's UI
    /// module; it must exist before either is built.
    /// </summary>
    public static InputActionAsset Actions;
    public static GameObject TitlePrefab, LobbyPrefab, GamePrefab;
    public static GameObject PuckPrefab, PlayerPrefab, GamepadPrefab;
    public static GameObject SmallArena, LargeArena;
    /// <summary>
    /// Root of the managers; it is the only built root not parented under the Prefabs holder, so
    /// activating it is what starts the game.
    /// </summary>
    public static GameObject StartScene;

    /// <summary>
    /// Inactive holder that Obj uses as the parent when none is given; it is set in Load before any
    /// prefab is built, since Obj reads its transform.
    /// </summary>
    private static GameObject s_prefabs;
    /// <summary>
    /// One shared placeholder sprite used by every SpriteRenderer and lobby portrait Image built
    /// here.
    /// </summary>
    private static readonly UnityEngine.Sprite s_blank = UnityEngine.Sprite.Create("Blank");

    /// <summary>Clears the engine, builds everything and wakes the start scene.</summary>
    public static void Load(int seed = 1)
    {
        // Clearing the engine before anything is created lets Load run again without the previous
        // build's objects remaining.
        EngineLoop.Reset();
        // Seeding fixes the random sequence, so two loads with the same seed see the same random
        // values; the default seed is 1.
        UnityEngine.Random.InitState(seed);
        BuildLayers();
        // Palette TEAM_1 goes with team 0 and TEAM_2 with team 1; the secondary colours are
        // derived from these primaries inside Team.
        Teams = new[] { Team("Blue Team", Color.blue, AnimationManager.Palette.TEAM_1), Team("Red Team", Color.red, AnimationManager.Palette.TEAM_2) };
        Actions = BuildActions();
        // The holder is deactivated before anything is parented to it, so no prefab script wakes
        // while its fields are still being filled in.
        s_prefabs = new GameObject("Prefabs");
        s_prefabs.SetActive(false);
        // Order matters from here: the arenas read PuckPrefab, the gamepad reads PlayerPrefab and
        // Actions, and the start scene reads all the scene prefabs and arenas.
        PuckPrefab = BuildPuck();
        PlayerPrefab = BuildPlayer();
        GamepadPrefab = BuildGamepad();
        SmallArena = BuildSmallArena();
        LargeArena = BuildLargeArena();
        TitlePrefab = BuildTitle();
        LobbyPrefab = BuildLobby();
        GamePrefab = BuildGame();
        StartScene = BuildStartScene();
        // Switched on only after every referenced prefab exists, so the managers wake with all
        // their lists and references filled.
        StartScene.SetActive(true);
    }

    private static void BuildLayers()
    {
        // The engine's layer-name array is edited in place; Array.Clear wipes every earlier name
        // first, so a second Load keeps no stale entries.
        var names = LayerMask.LayerNames;
        Array.Clear(names);
        names[0] = "Default";
        names[GameConstants.Layers.Ground] = "Ground";
        // Layer 7 has no constant; Arena and the ignore rule below find it again by this name
        // through NameToLayer, so the string must match exactly.
        names[7] = "Background Platform";
        names[GameConstants.Layers.Player] = "Player";
        names[GameConstants.Layers.FallingPlayer] = "FallingPlayer";
        names[GameConstants.Layers.Puck] = "Puck";
        names[GameConstants.Layers.Bouncer] = "Bouncer";
        names[GameConstants.Layers.RidingPlayer] = "RidingPlayer";
        names[GameConstants.Layers.PlayerTrigger] = "PlayerTrigger";
        names[GameConstants.Layers.Toggle] = "Toggle";
        // Players on the FallingPlayer layer pass through the background platform while other
        // layers still collide with it.
        Physics2D.IgnoreLayerCollision(GameConstants.Layers.FallingPlayer, LayerMask.NameToLayer("Background Platform"));
    }

    private static TeamScriptableObject Team(string name, Color primary, AnimationManager.Palette palette)
    {
        var team = ScriptableObject.CreateInstance<TeamScriptableObject>();
        // The asset name and the team's display Name get the same string.
        team.name = team.Name = name;
        team.PrimaryColor = primary;
        // Halves each channel: Color.red (1,0,0) becomes (0.5,0,0), with alpha 1.
        team.SecondaryColor = new Color(primary.r * 0.5f, primary.g * 0.5f, primary.b * 0.5f);
        team.AccentColor = Color.white;
        team.PaletteNumber = palette;
        return team;
    }

    private static InputActionAsset BuildActions()
    {
        var asset = ScriptableObject.CreateInstance<InputActionAsset>();
        asset.name = "Controls";
        // One gamepad control per action; Jump and Submit share the south button, and Start and
        // StartUi share the start button across the two maps.
        var player = asset.AddActionMap("Player");
        player.AddAction("Move", InputActionType.Value, "<Gamepad>/leftStick");
        player.AddAction("Jump", InputActionType.Button, "<Gamepad>/buttonSouth");
        player.AddAction("Action", InputActionType.Button, "<Gamepad>/buttonWest");
        player.AddAction("Start", InputActionType.Button, "<Gamepad>/start");
        // UI map, which the event system's input module reads through the shared asset.
        var ui = asset.AddActionMap("UI");
        ui.AddAction("Navigate", InputActionType.Value, "<Gamepad>/leftStick");
        ui.AddAction("Submit", InputActionType.Button, "<Gamepad>/buttonSouth");
        ui.AddAction("Cancel", InputActionType.Button, "<Gamepad>/buttonEast");
        ui.AddAction("StartUi", InputActionType.Button, "<Gamepad>/start");
        return asset;
    }

    private static List<EasingScriptableObject> BuildEasings()
    {
        // Keyframe arguments are time, value, in-tangent and out-tangent; every curve runs from
        // (0,0) to (1,1). EASE_OUT leaves with slope 2 and arrives flat, EASE_IN mirrors it,
        // EASE_IN_OUT is flat at both ends, and EASE_OUT_BACK passes 1.1 at time 0.7 before
        // settling at 1.
        var curves = new Dictionary<AnimationManager.CurveId, Keyframe[]>
        {
            [AnimationManager.CurveId.LINEAR] = new[] { new Keyframe(0, 0, 1, 1), new Keyframe(1, 1, 1, 1) },
            [AnimationManager.CurveId.EASE_OUT] = new[] { new Keyframe(0, 0, 2, 2), new Keyframe(1, 1, 0, 0) },
            [AnimationManager.CurveId.EASE_IN] = new[] { new Keyframe(0, 0, 0, 0), new Keyframe(1, 1, 2, 2) },
            [AnimationManager.CurveId.EASE_IN_OUT] = new[] { new Keyframe(0, 0), new Keyframe(1, 1) },
            [AnimationManager.CurveId.EASE_IN_OUT_SLOW] = new[] { new Keyframe(0, 0), new Keyframe(0.5f, 0.3f, 0.6f, 0.6f), new Keyframe(1, 1) },
            [AnimationManager.CurveId.EASE_OUT_BACK] = new[] { new Keyframe(0, 0, 3, 3), new Keyframe(0.7f, 1.1f), new Keyframe(1, 1) },
        };
        var easings = new List<EasingScriptableObject>();
        // One asset per curve, named after its CurveId; the list goes to the AnimationManager in
        // BuildStartScene.
        foreach (var pair in curves)
        {
            var easing = ScriptableObject.CreateInstance<EasingScriptableObject>();
            easing.name = pair.Key.ToString();
            easing.Id = pair.Key;
            easing.Curve = new AnimationCurve(pair.Value);
            easings.Add(easing);
        }
        return easings;
    }

    // ---- building blocks ----

    private static GameObject Obj(string name, GameObject parent, float x = 0, float y = 0, int layer = 0)
    {
        var go = new GameObject(name);
        // A null parent falls back to the inactive Prefabs holder. Passing false keeps the local
        // transform, so the position set next is relative to the parent.
        go.transform.SetParent(parent?.transform ?? s_prefabs.transform, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        // Layer defaults to 0, the Default layer; a new object does not take its parent's layer,
        // so each caller that needs one passes it.
        go.layer = layer;
        return go;
    }

    private static BoxCollider2D Box(GameObject go, float width, float height, bool trigger = false)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = new Vector2(width, height);
        box.isTrigger = trigger;
        return box;
    }

    private static SpriteRenderer Sprite(GameObject go, float width = 1, float height = 1)
    {
        var sprite = go.AddComponent<SpriteRenderer>();
        sprite.sprite = s_blank;
        // Size is set in world units, so the same blank sprite renders at whatever footprint the
        // caller asks for.
        sprite.size = new Vector2(width, height);
        return sprite;
    }

    /// <summary>A sprite with a Colorizer and SpriteEffects, as every flashing piece has.</summary>
    private static SpriteEffects Vfx(GameObject go, float width = 1, float height = 1)
    {
        var vfx = go.AddComponent<SpriteEffects>();
        vfx.m_sprite = Sprite(go, width, height);
        vfx.m_colorizer = go.AddComponent<Colorizer>();
        // Every piece built through Vfx is coloured from the ARENA palette.
        vfx.m_colorizer.m_paletteNumber = AnimationManager.Palette.ARENA;
        return vfx;
    }

    private static GameObject Solid(string name, GameObject parent, float x, float y, float width, float height, int layer)
    {
        // Sprite and collider get identical dimensions, so what is drawn matches what collides.
        var go = Obj(name, parent, x, y, layer);
        Sprite(go, width, height);
        Box(go, width, height);
        return go;
    }

    private static TextMeshProUGUI Text(string name, GameObject parent, string text = "")
    {
        var tmp = Obj(name, parent).AddComponent<TextMeshProUGUI>();
        tmp.text = text;
        return tmp;
    }

    private static ParticleSystem Particles(string name, GameObject parent) => Obj(name, parent).AddComponent<ParticleSystem>();

    private static UnityEngine.Sprite[] Sprites(string name, int count)
    {
        var sprites = new UnityEngine.Sprite[count];
        // Each frame is a separate blank sprite with its index in the name, e.g. Idle 0, Idle 1
        // and Idle 2 for a count of 3.
        for (int i = 0; i < count; i++) { sprites[i] = UnityEngine.Sprite.Create(name + " " + i); }
        return sprites;
    }

    private static UV AddUv(GameObject go, float value)
    {
        var uv = go.AddComponent<UV>();
        uv.Value = value;
        return uv;
    }

    // ---- prefabs ----

    private static GameObject BuildPuck()
    {
        // Root sits on the Puck layer; its solid circle has radius 0.5 while the ride trigger
        // below has 0.7, so riders are detected 0.2 units beyond the puck's edge.
        var root = Obj("Puck", null, 0, 0, GameConstants.Layers.Puck);
        var rb = root.AddComponent<Rigidbody2D>();
        // Linear drag of 0.5 slows a moving puck without any other force.
        rb.drag = 0.5f;
        root.AddComponent<CircleCollider2D>().radius = 0.5f;
        Vfx(root);
        var puck = root.AddComponent<Puck>();
        // A separate child carries the visible body sprite, apart from the root's own Vfx sprite.
        puck.m_root = Obj("Root", root);
        Sprite(puck.m_root);
        puck.m_maxRidingSpeed = 8;
        puck.m_movingPlatformDamp = 2;
        // The trigger shares the Puck layer and carries the PuckTrigger tag, which is what sets it
        // apart from the solid puck collider.
        var ride = Obj("Ride Trigger", root, 0, 0, GameConstants.Layers.Puck);
        ride.tag = GameConstants.Tags.PuckTrigger;
        puck.m_rideTrigger = ride.AddComponent<CircleCollider2D>();
        puck.m_rideTrigger.radius = 0.7f;
        puck.m_rideTrigger.isTrigger = true;
        puck.m_trailEmitter = Particles("Trail", root);
        puck.m_ambientEmitter = Particles("Ambient", root);
        puck.m_blastEmitter = Particles("Blast", root);
        puck.m_rippleEmitter = Particles("Ripple", root);
        puck.m_explodeEmitter = Particles("Explode", root);
        puck.m_animator = root.AddComponent<Animator>();
        puck.m_isRideableAnimatorParam = "IsRideable";
        puck.m_isRiddenAnimatorParam = "IsRidden";
        // Two tiers with MinumumMagnitude 0.5 and then 2; only the stronger one sets
        // ShouldTriggerParticles, and it doubles flash and hitstop length and triples screen-shake
        // intensity, 5 to 15.
        puck.m_blastLevels = new List<Puck.BlastLevel>
        {
            new Puck.BlastLevel { MinumumMagnitude = 0.5f, VelModifier = 1.5f, FlashLength = 0.1f, HitstopLength = 0.05f, ScreenShakeIntensity = 5, ScreenShakeDuration = 0.2f },
            new Puck.BlastLevel { MinumumMagnitude = 2, VelModifier = 2, FlashLength = 0.2f, HitstopLength = 0.1f, ShouldTriggerParticles = true, ScreenShakeIntensity = 15, ScreenShakeDuration = 0.3f },
        };
        return root;
    }

    private static GameObject BuildPlayer()
    {
        // Body is 0.8 wide and 1 tall on the Player layer; the Colorizer gets no palette here.
        var root = Obj("Player", null, 0, 0, GameConstants.Layers.Player);
        var rb = root.AddComponent<Rigidbody2D>();
        Box(root, 0.8f, 1);
        Sprite(root);
        root.AddComponent<Colorizer>();
        var player = root.AddComponent<Player>();
        player.m_rb = rb;
        player.m_animator = root.AddComponent<Animator>();
        // Ground check sits at y -0.5, the bottom edge of the 1-tall body, and is 0.7 wide, 0.1
        // narrower than the body; it is a trigger, so it never pushes against the floor.
        var ground = Obj("Ground Check", root, 0, -0.5f);
        player.m_groundCollider = Box(ground, 0.7f, 0.1f, true);
        player.m_shield = Obj("Shield", root);
        Sprite(player.m_shield);
        // Same 0.8 by 1 box as the body but on the FallingPlayer layer, which BuildLayers sets to
        // ignore the Background Platform.
        player.m_shieldBouncer = Obj("Shield Bouncer", root, 0, 0, GameConstants.Layers.FallingPlayer);
        Box(player.m_shieldBouncer, 0.8f, 1);
        player.m_lookIndicator = Obj("Look Indicator", root);
        // Sits one unit above the indicator's pivot; as a child it follows any rotation of the
        // indicator.
        player.m_lookArrow = Obj("Look Arrow", player.m_lookIndicator, 0, 1);
        Sprite(player.m_lookArrow);
        player.m_groundParticleSystem = Particles("Ground Particles", root);
        player.m_rippleParticleSystem = Particles("Ripple Particles", root);
        player.m_trailParticleSystem = Particles("Trail Particles", root);

        var outlines = Obj("Outlines", root);
        player.m_outlines = outlines.AddComponent<CMYKOutlines>();
        player.m_outlines.m_teamPalette = AnimationManager.Palette.ARENA;
        player.m_outlines.m_fanNoise = 0.1f;
        player.m_outlines.m_centeringSpeed = 0.2f;
        // Local helper: each outline gets its own Animator and a blank sprite; the four built
        // below are the C, M, Y and white layers.
        SpriteRenderer Outline(string name)
        {
            var go = Obj(name, outlines);
            go.AddComponent<Animator>();
            return Sprite(go);
        }
        player.m_outlines.m_cOutline = Outline("C Outline");
        player.m_outlines.m_mOutline = Outline("M Outline");
        player.m_outlines.m_yOutline = Outline("Y Outline");
        player.m_outlines.m_whiteOutline = Outline("White Outline");

        var nearby = Obj("Nearby Trigger", root);
        player.m_nearbyTrigger = nearby.AddComponent<ChildTrigger>();
        // The nearby trigger stays on the Default layer with radius 1.5, while the touch trigger
        // below matches the body box on the PlayerTrigger layer.
        nearby.AddComponent<CircleCollider2D>().radius = 1.5f;
        nearby.GetComponent<CircleCollider2D>().isTrigger = true;
        var touch = Obj("Player Trigger", root, 0, 0, GameConstants.Layers.PlayerTrigger);
        player.m_playerTrigger = touch.AddComponent<ChildTrigger>();
        Box(touch, 0.8f, 1, true);

        // Jump hold runs between 0.1 and 0.25 seconds, a slide between 0.2 and 0.35, and firing
        // charges for up to 0.5 seconds.
        player.m_jumpSpeed = 10;
        player.m_jumpLengthMin = 0.1f;
        player.m_jumpLengthMax = 0.25f;
        player.m_groundCheckDistance = 0.1f;
        // Friction 1 when grounded against 0 in the air; the sliding and aftertouch materials
        // below differ in bounciness, 0.5 against 1.
        player.m_groundedMaterial = new PhysicsMaterial2D("Grounded") { friction = 1 };
        player.m_ungroundedMaterial = new PhysicsMaterial2D("Ungrounded") { friction = 0 };
        player.m_moveSpeed = 6;
        player.m_maxSpeed = 15;
        player.m_slidingMaterial = new PhysicsMaterial2D("Sliding") { bounciness = 0.5f };
        player.m_afterTouchMaterial = new PhysicsMaterial2D("Aftertouch") { bounciness = 1 };
        player.m_slideSpeed = 14;
        player.m_slideLength = 0.2f;
        player.m_slideLengthMax = 0.35f;
        player.m_aftertouchLength = 0.3f;
        player.m_aftertouchLengthGroundedOffset = 0.1f;
        player.m_aftertouchForce = 20;
        player.m_ridingCenteringSpeed = 10;
        player.m_ridingDrag = 5;
        player.m_fireSpeed = 10;
        player.m_fireMaxSpeed = 16;
        player.m_fireMaxChargeTime = 0.5f;
        player.m_maxArrowScaleDelta = 0.5f;
        player.m_otherPlayerPush = 200;
        player.m_otherPlayerBounce = 400;
        // Animator parameter names; each must match a parameter in the controller the Animator
        // uses.
        player.m_speedParameter = "Speed";
        player.m_isJumpingParameter = "IsJumping";
        player.m_isFallingParameter = "IsFalling";
        player.m_isSlidingParameter = "IsSliding";
        player.m_isStunnedParameter = "IsStunned";
        player.m_isLookingParameter = "IsLooking";
        return root;
    }

    private static GameObject BuildGamepad()
    {
        var root = Obj("Gamepad", null);
        // The gamepad prefab shares the single Actions asset and holds PlayerPrefab, so both must
        // be built before this.
        root.AddComponent<PlayerInput>().actions = Actions;
        root.AddComponent<PlayerGamepad>().PlayerPrefab = PlayerPrefab;
        return root;
    }

    // ---- arenas ----

    /// <summary>Ground, walls, ceiling, a Background Platform, spawns, a puck spawner, goals and a tilemap.</summary>
    private static Stage Arena(string name, Stage.StageSize size, float halfWidth, float halfHeight, out GameObject platform)
    {
        // The stage root is a template under the holder; StageManager receives it in
        // BuildStartScene.
        var root = Obj(name, null);
        var stage = root.AddComponent<Stage>();
        stage.Size = size;
        stage.m_displayName = name;
        stage.m_scoreToWin = 3;
        stage.m_defaultPucksActive = 1;
        int ground = GameConstants.Layers.Ground;
        // Ground, ceiling and walls are 1 unit thick just outside the play area, each 2 units
        // longer so the corners overlap. With halfWidth 10 and halfHeight 6: ground centre y -5.5
        // (top face -5), ceiling y 6.5, walls at x ±10.5 and 14 tall.
        Solid("Ground", root, 0, -halfHeight + 0.5f, halfWidth * 2 + 2, 1, ground);
        Solid("Ceiling", root, 0, halfHeight + 0.5f, halfWidth * 2 + 2, 1, ground);
        Solid("Left Wall", root, -halfWidth - 0.5f, 0, 1, halfHeight * 2 + 2, ground);
        Solid("Right Wall", root, halfWidth + 0.5f, 0, 1, halfHeight * 2 + 2, ground);
        // Centre is 4.5 above the bottom edge; for halfHeight 6 that is y -1.5.
        platform = Solid("Background Platform", root, 0, -halfHeight + 4.5f, 4, 0.5f, LayerMask.NameToLayer("Background Platform"));
        // Top face of the ground; the spawns, goals and spawner are placed relative to it.
        float floor = -halfHeight + 1;
        for (int team = 0; team < 2; team++)
        {
            float side = team == 0 ? -1 : 1;
            for (int mate = 0; mate < 2; mate++)
            {
                // Team 0 stands on the left and team 1 on the right. For halfWidth 10 the mates
                // stand 6 and 8 units from centre at floor + 0.5, where a 1-tall player's base
                // rests on the ground.
                var spawn = Obj("Spawn " + team + "." + mate, root, side * (halfWidth - 4 + 2 * mate), floor + 0.5f).AddComponent<SpawnPoint>();
                spawn.TeamIndex = team;
                spawn.TeammateIndex = mate;
            }
            // Goals sit 1 unit in from the walls, centred 1.5 above the floor so the 3-tall
            // trigger rests on it; for halfWidth 10 they are at x ±9. Each goal lists its own team
            // index as owner.
            var goal = Obj("Goal " + team, root, side * (halfWidth - 1), floor + 1.5f);
            Vfx(goal, 1, 3);
            Box(goal, 1, 3, true);
            goal.AddComponent<Goal>().m_owningTeams = new[] { team };
        }
        // Spawner centred on x 0, one unit above the floor, with a cap of 3 active pucks.
        var spawner = Obj("Puck Spawner", root, 0, floor + 1).AddComponent<PuckSpawner>();
        spawner.m_puckPrefab = PuckPrefab;
        spawner.m_spawnTime = 1;
        spawner.m_spawnCoolDown = 1;
        spawner.m_maxActivePucks = 3;
        spawner.m_spawnSpeedMax = 2;
        spawner.m_animator = spawner.gameObject.AddComponent<Animator>();
        spawner.m_spawningParameter = "IsSpawning";
        var tilemap = Obj("Tilemap", root);
        tilemap.AddComponent<TilemapRenderer>().sharedMaterial = Resources.Load<Material>("SplitColorizeMaterial");
        var split = tilemap.AddComponent<SplitColorizer>();
        // The cast truncates, so a fractional half width such as 10.5 would give 10.
        split.m_halfWidthInTiles = (int)halfWidth;
        split.m_paletteNumber = AnimationManager.Palette.ARENA;
        return stage;
    }

    /// <summary>
    /// Buttons above both teams' first spawns feed a UV that turns a spinner and drives a booster
    /// that pushes a handle, which a follower tracks; a switch on the floor, a team expander and a
    /// score expander.
    /// </summary>
    private static GameObject BuildSmallArena()
    {
        // The platform out value is discarded; only the large arena uses it.
        var stage = Arena("Small Arena", Stage.StageSize.SMALL, 10, 6, out _);
        var root = stage.gameObject;
        // The target UV starts at 0.5; RadioButtonsToUv combines the two button UVs into it, and
        // both the spinner's Rotation and the booster's toggle read it.
        var target = AddUv(Obj("Radio UV", root, 0, 3), 0.5f);
        var spinner = Obj("Spinner", root, 0, 3);
        Sprite(spinner, 2, 0.3f);
        var spinnerBody = spinner.AddComponent<Rigidbody2D>();
        // Kinematic, so gravity and collisions do not move the spinner.
        spinnerBody.isKinematic = true;
        var rotation = spinner.AddComponent<Rotation>();
        rotation.m_uv = target;
        rotation.m_maxRotationSpeed = 90;
        rotation.m_rb = spinnerBody;

        Button MakeButton(string name, float x)
        {
            // Buttons sit on the Toggle layer at y -2, each starting with a UV of 0.
            var go = Obj(name, root, x, -2, GameConstants.Layers.Toggle);
            Vfx(go, 1, 0.4f);
            Box(go, 1, 0.4f);
            AddUv(go, 0);
            var button = go.AddComponent<Button>();
            button.m_animator = go.AddComponent<Animator>();
            button.m_activeParameter = "IsActive";
            return button;
        }
        var left = MakeButton("Button Left", -6);
        var right = MakeButton("Button Right", 6);
        // Each button lists the other's UV as its radio partner, pairing them.
        left.m_radioButtons = new List<UV> { right.GetComponent<UV>() };
        right.m_radioButtons = new List<UV> { left.GetComponent<UV>() };
        var radios = root.AddComponent<RadioButtonsToUv>();
        radios.m_radioUv1 = left.GetComponent<UV>();
        radios.m_radioUv2 = right.GetComponent<UV>();
        radios.m_targetUv = target;

        var handle = Obj("Handle", root, -6, 3);
        Vfx(handle, 0.5f, 0.5f);
        Box(handle, 0.5f, 0.5f);
        // Zero gravity keeps the handle at its height until pushed; its movement is capped at 1.
        handle.AddComponent<Rigidbody2D>().gravityScale = 0;
        handle.AddComponent<Handle>().m_maximumMovement = 1;
        // The booster is a trigger box at the handle's position, so the handle starts inside its
        // area.
        var booster = Obj("Booster", root, -6, 3);
        Vfx(booster, 2, 1);
        Box(booster, 2, 1, true);
        booster.AddComponent<Animator>();
        var boost = booster.AddComponent<Booster>();
        boost.m_boostPower = 100;
        boost.m_toggle = target;
        boost.m_activeParameter = "IsActive";
        var follower = Obj("Follower", root, -6, 4.5f);
        Sprite(follower, 1, 0.3f);
        // The follower starts 1.5 units above the handle and follows its transform at speed 3;
        // being kinematic, physics forces do not move it.
        follower.AddComponent<Rigidbody2D>().isKinematic = true;
        var move = follower.AddComponent<MoveWithTarget>();
        move.m_targetTransform = handle.transform;
        move.m_followSpeed = 3;

        // Centred at y -5.1 and 0.2 tall, the switch spans -5.2 to -5.0, so its top is level with
        // the ground's top face at -5.
        var toggle = Obj("Switch", root, -2, -5.1f, GameConstants.Layers.Toggle);
        Vfx(toggle, 1, 0.2f);
        Box(toggle, 1, 0.2f);
        var @switch = toggle.AddComponent<Switch>();
        @switch.m_animator = toggle.AddComponent<Animator>();
        @switch.m_stateParamter = "State";
        // The gate hangs at y 5.5, so its 1-tall expander reaches up to 6, the ceiling's
        // underside. The switch controls it, it belongs to team 0, and its size ranges from 1 to 3
        // starting at 1.
        var gate = Obj("Team Gate", root, -4, 5.5f);
        var gateExpander = Obj("Expander", gate);
        Sprite(gateExpander, 1, 1);
        Box(gateExpander, 1, 1);
        gateExpander.AddComponent<Colorizer>();
        var teamExpandable = gate.AddComponent<TeamToggleExpandable>();
        teamExpandable.m_expander = gateExpander;
        teamExpandable.m_controllingToggle = @switch;
        teamExpandable.m_owningTeamId = 0;
        teamExpandable.m_minSize = 1;
        teamExpandable.m_maxSize = 3;
        teamExpandable.m_baseSize = 1;

        // The score pillar listens to team 0's score and starts at base size 2 within the same 1
        // to 3 range.
        var scorePiece = Obj("Score Pillar", root, 4, 5.5f);
        var scoreExpander = Obj("Expander", scorePiece);
        Sprite(scoreExpander, 1, 2);
        Box(scoreExpander, 1, 2);
        scorePiece.AddComponent<ScoreListener>().m_owningTeamId = 0;
        var scoreExpandable = scorePiece.AddComponent<ScoreExpandable>();
        scoreExpandable.m_expander = scoreExpander;
        scoreExpandable.m_minSize = 1;
        scoreExpandable.m_maxSize = 3;
        scoreExpandable.m_baseSize = 2;
        return root;
    }

    /// <summary>
    /// An elevator (Patrol, MovingPlatform) at team 0's first spawn rising into a camera zone, a
    /// gear, a grid-snapped lamp, a platform shadow (SpriteCopy), a Bouncer block and a free booster.
    /// </summary>
    private static GameObject BuildLargeArena()
    {
        // halfWidth 14 and halfHeight 7 put the floor's top face at y -6 and the background
        // platform at y -2.5; that platform is kept for the shadow and colorizer below.
        var stage = Arena("Large Arena", Stage.StageSize.LARGE, 14, 7, out var platform);
        var root = stage.gameObject;
        // x -10 is team 0's first spawn (14 - 4); at y -6.25 the 0.5-thick elevator spans -6.5 to
        // -6.
        var elevator = Solid("Elevator", root, -10, -6.25f, 2, 0.5f, GameConstants.Layers.Ground);
        elevator.tag = GameConstants.Tags.MovingPlatform;
        elevator.AddComponent<MovingPlatform>();
        // Patrol moves it vertically between the two bone objects, from y -6.25 up to -3.
        var patrol = elevator.AddComponent<Patrol>();
        patrol.m_moveVertical = true;
        patrol.m_startBone = Obj("Elevator Bottom", root, -10, -6.25f).transform;
        patrol.m_endBone = Obj("Elevator Top", root, -10, -3).transform;

        var zone = Obj("Camera Zone", root, -10, -1);
        Box(zone, 3, 3, true);
        var cameraZone = zone.AddComponent<CameraZone>();
        // m_useCamera is off, and the confiner is an empty polygon on a child object.
        cameraZone.m_useCamera = false;
        cameraZone.m_confiner = Obj("Zone Confiner", zone).AddComponent<PolygonCollider2D>();

        var gear = Obj("Gear", root, 6, 4);
        Sprite(gear);
        gear.AddComponent<Rotate>().speed = 2;
        var lamp = Obj("Lamp", root, 3.03f, 4.01f);
        Sprite(lamp);
        lamp.AddComponent<SnapToGrid>();
        // Only this arena's background platform gets a Colorizer, on the ARENA palette.
        platform.AddComponent<Colorizer>().m_paletteNumber = AnimationManager.Palette.ARENA;
        // y -2.75 is the platform's bottom edge (-2.5 minus half of 0.5); SpriteCopy copies the
        // platform's SpriteRenderer, and the shadow uses ColorizeMaterial.
        var shadow = Obj("Platform Shadow", root, 0, -2.75f);
        Sprite(shadow).sharedMaterial = Resources.Load<Material>("ColorizeMaterial");
        shadow.AddComponent<SpriteCopy>().m_spriteToCopy = platform.GetComponent<SpriteRenderer>();
        // A 1 by 1 solid block on the Bouncer layer.
        Solid("Bouncer", root, 2.5f, -1.75f, 1, 1, GameConstants.Layers.Bouncer);

        var booster = Obj("Launch Pad", root, -5, -5.5f);
        Vfx(booster, 1.5f, 1);
        Box(booster, 1.5f, 1, true);
        // Rotated 90 degrees about z; unlike the small arena's booster it has no toggle UV and
        // uses boost power 800 instead of 100.
        booster.transform.eulerAngles = new Vector3(0, 0, 90);
        booster.AddComponent<Animator>();
        var boost = booster.AddComponent<Booster>();
        boost.m_boostPower = 800;
        boost.m_activeParameter = "IsActive";
        return root;
    }

    // ---- scenes ----

    private static GameObject BuildTitle()
    {
        // Holds only the scene script and four TextMeshPro labels, with no button components.
        var root = Obj("Title Scene", null);
        root.AddComponent<TitleScene>();
        var ui = Obj("Title UI", root);
        Text("Title", ui, "ARENA");
        Text("Start Button", ui, "Start");
        Text("Palette Button", ui, "Palette");
        Text("Exit Button", ui, "Exit");
        return root;
    }

    private static GameObject BuildLobby()
    {
        var root = Obj("Lobby Scene", null);
        var lobby = root.AddComponent<LobbyScene>();
        var copy = root.AddComponent<CopyToSharedCanvas>();
        // The lobby brings its own camera and canvas; CopyToSharedCanvas is given the UI container
        // inside that canvas.
        Obj("Lobby Camera", root).AddComponent<Camera>();
        var canvas = Obj("Lobby Canvas", root);
        canvas.AddComponent<Canvas>();
        var ui = Obj("Lobby UI", canvas);
        copy.m_uiContainer = ui;
        lobby.m_startPrompt = Text("Start Prompt", ui);
        lobby.m_titleStartColor = Color.green;
        lobby.m_titleJoinColor = Color.white;
        // At least two players to start, though single-player is allowed.
        lobby.m_minPlayersToStart = 2;
        lobby.m_allowSinglePlayer = true;
        lobby.m_slots = new List<PlayerSlotUi>();
        // Four slots 4 units apart, at x -6, -2, 2 and 6.
        for (int i = 0; i < 4; i++)
        {
            var slotObject = Obj("Slot " + i, ui, -6 + 4 * i, 0);
            var slot = slotObject.AddComponent<PlayerSlotUi>();
            var portrait = Obj("Portrait", slotObject);
            var image = portrait.AddComponent<Image>();
            image.sprite = s_blank;
            var colorizer = portrait.AddComponent<Colorizer>();
            // Portraits use the GRAYSCALE palette.
            colorizer.m_paletteNumber = AnimationManager.Palette.GRAYSCALE;
            // Local helper capturing this slot's portrait and image, so each slot's two animations
            // drive its own Image; each has three frames at speed 0.1.
            UiSpriteAnimation Animation(string name)
            {
                var animation = portrait.AddComponent<UiSpriteAnimation>();
                animation.m_image = image;
                animation.m_spriteArray = Sprites(name, 3);
                animation.m_speed = 0.1f;
                return animation;
            }
            var uiImage = portrait.AddComponent<PlayerUiImage>();
            uiImage.m_idleAnimation = Animation("Idle");
            uiImage.m_activateAnimation = Animation("Activate");
            slot.m_playerImage = uiImage;
            slot.m_title = Text("Title", slotObject);
            slot.m_subtitle = Text("Subtitle", slotObject);
            lobby.m_slots.Add(slot);
        }
        return root;
    }

    private static GameObject BuildGame()
    {
        var root = Obj("Game Scene", null);
        var game = root.AddComponent<GameScene>();

        // The stage camera holds a Cinemachine virtual camera with confiner, framing transposer
        // and noise components, plus a target group.
        var cameraRoot = Obj("Stage Camera", root);
        var stageCamera = cameraRoot.AddComponent<StageCamera>();
        var virtualCamera = Obj("Virtual Camera", cameraRoot);
        stageCamera.m_camera = virtualCamera.AddComponent<CinemachineVirtualCamera>();
        virtualCamera.AddComponent<CinemachineConfiner2D>();
        virtualCamera.AddComponent<CinemachineFramingTransposer>();
        virtualCamera.AddComponent<CinemachineBasicMultiChannelPerlin>();
        stageCamera.m_targetGroup = Obj("Target Group", cameraRoot).AddComponent<CinemachineTargetGroup>();
        stageCamera.m_defaultConfiner = Obj("Default Confiner", cameraRoot).AddComponent<PolygonCollider2D>();
        stageCamera.m_shakeFrequencyGain = 1;
        stageCamera.m_confinersBySize = new List<StageCamera.StageSizeDefinition>();
        // One confiner and sprite mask per stage size, matching the two sizes the arenas use.
        foreach (var size in new[] { Stage.StageSize.SMALL, Stage.StageSize.LARGE })
        {
            stageCamera.m_confinersBySize.Add(new StageCamera.StageSizeDefinition
            {
                Size = size,
                Confiner = Obj("Confiner " + size, cameraRoot).AddComponent<PolygonCollider2D>(),
                Mask = Obj("Mask " + size, cameraRoot).AddComponent<SpriteMask>(),
            });
        }
        game.m_stageCamera = stageCamera;

        var bar = Obj("Score Bar", root);
        game.m_scoreBar = bar.AddComponent<ScoreBar>();
        bar.AddComponent<TrackWithCamera>();
        // Edge bones at x -4 and 4 and a 0.5-second move duration; the bar also carries
        // TrackWithCamera.
        game.m_scoreBar.m_leftEdgeBone = Obj("Left Edge", bar, -4, 0).transform;
        game.m_scoreBar.m_rightEdgeBone = Obj("Right Edge", bar, 4, 0).transform;
        game.m_scoreBar.m_root = Obj("Marker", bar);
        Sprite(game.m_scoreBar.m_root);
        game.m_scoreBar.m_moveDuration = 0.5f;

        var uiRoot = Obj("Match UI", root);
        var ui = game.m_matchUi = uiRoot.AddComponent<MatchUi>();
        var canvas = Obj("Canvas", uiRoot);
        ui.m_canvas = canvas.AddComponent<Canvas>();
        ui.m_popupContainer = Obj("Popup", canvas);
        ui.m_popupTitle = Text("Popup Title", ui.m_popupContainer);
        ui.m_popupTeamName = Text("Popup Team", ui.m_popupContainer);
        ui.m_noticeContainer = Obj("Notice", canvas);
        ui.m_noticeTitle = Text("Notice Title", ui.m_noticeContainer);
        ui.m_noticeTeamContainer = Obj("Notice Team", ui.m_noticeContainer);
        ui.m_noticeTeamName = Text("Notice Team Name", ui.m_noticeTeamContainer);
        // The countdown and win overlays keep their GameObjects, not the text components.
        ui.m_readyText = Text("Ready", canvas, "Ready").gameObject;
        ui.m_setText = Text("Set", canvas, "Set").gameObject;
        ui.m_goText = Text("Go", canvas, "Go!").gameObject;
        ui.m_stageWonOverlay = Text("Stage Won", canvas, "Stage won!").gameObject;
        ui.m_matchWonOverlay = Text("Match Won", canvas, "Match won!").gameObject;

        // The scoreboard sits 40 units above the scene origin, away from the arena, with its own
        // confiner and virtual camera.
        game.m_scoreboard = Obj("Scoreboard", root, 0, 40);
        game.m_scoreboardConfiner = Obj("Scoreboard Confiner", game.m_scoreboard).AddComponent<PolygonCollider2D>();
        game.m_scoreboardCamera = Obj("Scoreboard Camera", game.m_scoreboard).AddComponent<CinemachineVirtualCamera>();
        game.m_scoreboardPosters = new List<Poster>();
        for (int team = 0; team < 2; team++)
        {
            // Team 0's poster at x -4 and team 1's at 4; each has four sprites, current and next
            // renderers, and a mask whose bones run from y -2 to 2.
            var posterObject = Obj("Poster " + team, game.m_scoreboard, team == 0 ? -4 : 4, 0);
            var poster = posterObject.AddComponent<Poster>();
            poster.m_sprites = Sprites("Poster " + team, 4);
            poster.m_currentPoster = Sprite(Obj("Current", posterObject));
            poster.m_nextPoster = Sprite(Obj("Next", posterObject));
            poster.m_mask = Obj("Mask", posterObject).AddComponent<SpriteMask>();
            poster.m_maskStartingBone = Obj("Mask Start", posterObject, 0, -2).transform;
            poster.m_maskEndingBone = Obj("Mask End", posterObject, 0, 2).transform;
            poster.m_maskMoveDuration = 0.5f;
            game.m_scoreboardPosters.Add(poster);
        }
        return root;
    }

    /// <summary>Managers, pause menu, shared canvas, event system and main camera, in a waking order the scripts allow.</summary>
    private static GameObject BuildStartScene()
    {
        // Built with new GameObject rather than Obj, so this root is not under the inactive
        // Prefabs holder; deactivating it at once keeps anything from waking before Load turns it
        // on.
        var root = new GameObject("Start Scene");
        root.SetActive(false);

        var cameraObject = Obj("Main Camera", root, 0, 0);
        // Obj sets z to 0, so the camera is moved back to -10 afterwards, behind the z 0 plane the
        // scene is built on.
        cameraObject.transform.localPosition = new Vector3(0, 0, -10);
        cameraObject.AddComponent<Camera>();
        cameraObject.AddComponent<PixelPerfectCamera>();
        cameraObject.AddComponent<MainCamera>();
        cameraObject.AddComponent<RenderThroughAnimationManager>();

        var animation = Obj("Animation Manager", root).AddComponent<AnimationManager>();
        animation.m_easings = BuildEasings();
        // Team combinations (0,1) and (1,0), both orderings of the two teams.
        animation.m_palettesByTeamCombinations = new List<Tuple<int, int>> { Tuple.Create(0, 1), Tuple.Create(1, 0) };
        animation.m_enablePostProcessing = true;
        animation.m_postProcessMaterial = Resources.Load<Material>("PostProcessMaterial");
        animation.m_noPostProcessingMaterial = Resources.Load<Material>("NoPostProcessMaterial");
        animation.m_debugColors = AnimationManager.ColorCombo.GRP;
        animation.m_debugFadeAmount = 2;
        animation.m_debugFadeDuration = 0.5f;

        var match = Obj("Match Manager", root).AddComponent<MatchManager>();
        // A new list copied from the Teams array, so the manager's list and the static array are
        // separate collections.
        match.m_availableTeams = new List<TeamScriptableObject>(Teams);
        match.m_maxPlayersPerTeam = 2;
        match.m_stagesToWinMatch = 2;

        // Index 0 is the small arena and index 1 the large one.
        Obj("Stage Manager", root).AddComponent<StageManager>().m_stages = new List<GameObject> { SmallArena, LargeArena };

        var shared = Obj("Shared UI", root).AddComponent<SharedUi>();
        shared.m_canvas = Obj("Shared Canvas", shared.gameObject).AddComponent<Canvas>();

        var events = Obj("Event System", root);
        events.AddComponent<EventSystem>();
        // The UI module reads the same Actions asset as the gamepad's PlayerInput; Program.Show
        // compares these to find the pad driving menus.
        events.AddComponent<InputSystemUIInputModule>().actionsAsset = Actions;

        var pause = Obj("Pause Menu", root).AddComponent<PauseMenu>();
        // container is a child of the pause menu; only the Resume text is stored, while the Exit
        // and Palette texts are plain labels.
        pause.container = Obj("Pause Container", pause.gameObject);
        Text("Paused", pause.container, "Paused");
        pause.m_resumeButton = Text("Resume Button", pause.container, "Resume").gameObject;
        Text("Exit Button", pause.container, "Exit");
        Text("Palette Button", pause.container, "Palette");

        var input = Obj("Player Input Manager", root);
        // Two components share the name PlayerInputManager: the input system's, given
        // GamepadPrefab as its player prefab, and the game's own one in the global namespace.
        input.AddComponent<UnityEngine.InputSystem.PlayerInputManager>().playerPrefab = GamepadPrefab;
        input.AddComponent<PlayerInputManager>();

        var scenes = Obj("Scene Manager", root).AddComponent<SceneManager>();
        scenes.m_shouldLogSceneChanges = true;
        scenes.m_sceneTransitionFade = 0.5f;
        // One prefab per scene type; the title, lobby and game prefabs are built before this in
        // Load.
        scenes.m_scenes = new List<SceneManager.NamedScene>
        {
            new SceneManager.NamedScene { Type = SceneManager.SceneType.TITLE, Prefab = TitlePrefab },
            new SceneManager.NamedScene { Type = SceneManager.SceneType.LOBBY, Prefab = LobbyPrefab },
            new SceneManager.NamedScene { Type = SceneManager.SceneType.GAME, Prefab = GamePrefab },
        };
        // The default scene type is set by reflection on the non-public field m_defaultSceneType,
        // making TITLE the first scene.
        typeof(SceneManager).GetField("m_defaultSceneType", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(scenes, SceneManager.SceneType.TITLE);
        return root;
    }
}
