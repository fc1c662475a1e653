// The game's two scenes, built in code as the engine would load them from the editor:
// scene 0 is the main menu, scene 1 the board. Art and sound are blank placeholders.
using UnityEngine;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Forty ring pads, ten per seat. Seat s's pads start at index s * 10.
    /// </summary>
    public const int PadCount = 40;
    // One hop lasts a second at hopSpeed, so neighbouring pads lie hopSpeed apart.
    public const float PadSpacing = 0.3707f;
    public const float FigureRadius = 0.15f, DiceRadius = 0.2f;
    public static readonly string[] FigureTags = { "OrangeFigure", "BlueFigure", "GreenFigure", "YellowFigure" };
    /// <summary>
    /// Makes the chord between neighbouring pads equal PadSpacing: chord = 2r·sin(π/40). That gives
    /// r = 0.3707 / 0.1569 ≈ 2.36.
    /// </summary>
    public static readonly float Radius = PadSpacing / (2f * (float)System.Math.Sin(System.Math.PI / PadCount));

    public static void Register()
    {
        // The indices must match what PlaySetupScript and GameManagerScript load through
        // GameControlScript.
        Host.RegisterScene(GameControlScript.MainMenuIndex, BuildMainMenu);
        Host.RegisterScene(GameControlScript.LevelIndex, BuildBoard);
    }

    static GameObject Make(string name, Transform parent = null, string tag = null)
    {
        var go = new GameObject(name);
        if (tag != null) go.tag = tag;
        if (parent != null) go.transform.parent = parent;
        return go;
    }

    static GameObject Hidden(GameObject go)
    {
        go.SetActive(false);
        return go;
    }

    static Vector3 OnCircle(float degrees, float radius)
    {
        // 0 degrees gives (0, 0, -radius). Larger angles turn the point about the vertical axis.
        return Quaternion.Euler(0f, degrees, 0f) * new Vector3(0f, 0f, -radius);
    }

    static void BuildMainMenu()
    {
        Make("Game Control").AddComponent<GameControlScript>();
        var setup = Make("Play Setup").AddComponent<PlaySetupScript>();
        // Both start hidden. The menu shows one of them when the setup is refused or loading
        // begins.
        setup.invalidDialog = Hidden(Make("Invalid Dialog", setup.transform));
        setup.loadingImage = Hidden(Make("Loading Image", setup.transform));
        for (int i = 1; i <= GameControlScript.MaxPlayersCount; i++)
            Make("Player" + i + " Name", setup.transform).AddComponent<InputField>();
    }

    static void BuildBoard()
    {
        Make("Game Setup").AddComponent<GameSetupScript>();

        var pivot = Make("Camera Pivot");
        var rotation = pivot.AddComponent<CameraRotationScript>();
        var camera = Make("Main Camera", pivot.transform, "MainCamera");
        // The camera is a child of the pivot, so CameraRotationScript turning the pivot swings the
        // camera around the board.
        camera.transform.localPosition = new Vector3(0f, 3f, -3f);
        camera.AddComponent<Camera>();
        rotation.mainCamera = camera.transform;

        var fps = Make("HUD FPS");
        Make("FPS Text", fps.transform).AddComponent<Text>();
        fps.AddComponent<HUDFPS>();

        var ui = Make("Players UI", null, GameManagerScript.PlayersUITag).AddComponent<PlayersUIScript>();
        ui.figuresInFinishSprites = new Sprite[5];
        for (int i = 0; i < ui.figuresInFinishSprites.Length; i++)
            ui.figuresInFinishSprites[i] = new Sprite { name = i.ToString() };
        // One bar per possible seat, indexed by player id. InitPlayerBars hides the bars of absent
        // seats.
        ui.playerBars = new PlayerInfoScript[GameManagerScript.MaxPlayers];
        for (int i = 0; i < ui.playerBars.Length; i++)
        {
            var bar = Make("Player" + (i + 1) + " Info", ui.transform);
            bar.AddComponent<Animator>();
            Make("Name", bar.transform).AddComponent<Text>();
            // The Image Program reads the finish sprite from.
            Make("FiguresInFinish", bar.transform).AddComponent<Image>();
            ui.playerBars[i] = bar.AddComponent<PlayerInfoScript>();
        }
        ui.gameOverPanel = Hidden(Make("Game Over", ui.transform));

        var playground = Make("Playground");
        for (int i = 0; i < PadCount; i++)
            Make(GameManagerScript.PadName + i.ToString("00"), playground.transform).transform.position = OnCircle(i * 360f / PadCount, Radius);

        var manager = Make("Game Manager", null, GameManagerScript.Tag).AddComponent<GameManagerScript>();
        manager.mainCamera = pivot;
        manager.globalPlayground = playground.transform;
        // Dice and player managers are kept out of the scene as prefabs. GameManagerScript
        // instantiates them.
        manager.dicePrefab = Dice();
        manager.playerMangerPrefabs = new GameObject[GameManagerScript.MaxPlayers];
        for (int i = 0; i < GameManagerScript.MaxPlayers; i++)
            manager.playerMangerPrefabs[i] = PlayerManager(i);
    }

    static GameObject Dice()
    {
        var dice = Make("Dice", null, "Dice");
        dice.transform.position = new Vector3(0f, 0.3f, 0f);
        dice.AddComponent<Collider>().radius = DiceRadius;
        var model = Make("Dice Model", dice.transform);
        model.AddComponent<Animator>();
        model.AddComponent<Renderer>();
        var script = dice.AddComponent<DiceScript>();
        script.diceRawModel = model;
        script.materials = new Material[GameManagerScript.MaxPlayers];
        for (int i = 0; i < script.materials.Length; i++)
            script.materials[i] = new Material { name = FigureTags[i] };
        return Host.Asset(dice);
    }

    static GameObject PlayerManager(int seat)
    {
        var manager = Make("Player" + (seat + 1) + " Manager", null, "Player" + (seat + 1) + " Game Manager");
        var figures = Make("Figures", manager.transform);
        var sound = new AudioClip();
        // Each seat's home lies 0.6 outside the ring, 45 degrees before its start pad. Seat 0 is
        // at -45 degrees.
        Vector3 home = OnCircle(seat * 90f - 45f, Radius + 0.6f);
        for (int i = 0; i < 4; i++)
        {
            var figure = Make("Figure" + (i + 1), figures.transform, FigureTags[seat]);
            // A 2×2 grid 0.4 apart: figure 1 sits at (-0.2, -0.2) from home, figure 4 at (0.2,
            // 0.2).
            figure.transform.position = home + new Vector3(i % 2 * 0.4f - 0.2f, 0f, i / 2 * 0.4f - 0.2f);
            figure.AddComponent<Collider>().radius = FigureRadius;
            var script = figure.AddComponent<FigureScript>();
            script.pointer = Hidden(Make("Pointer", figure.transform));
            // One silent clip is shared by all three sounds and by all of the seat's figures.
            script.jumpSound = script.laughSound = script.finishSound = sound;
        }
        // The finish runs from the player's last pad (the one before its start pad) towards the middle.
        Vector3 last = OnCircle((seat * 10 - 1) * 360f / PadCount, Radius);
        var finish = Make("Finish", manager.transform);
        for (int i = 0; i < 4; i++)
            Make(GameManagerScript.PadName + (PadCount + i), finish.transform).transform.position = last.normalized * (Radius - PadSpacing * (i + 1));
        manager.AddComponent<PlayerManagerScript>();
        return Host.Asset(manager);
    }
}
