// The start: does the engine's part for the game. It builds the scenes through Scenes, passes the command
// line to the main menu's handlers, runs frames on simulated time, prints what the screen would show and
// plays human seats from console lines, clicking through the stand-in's mouse.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each run goes from the main menu, through the setup handlers, to frame-by-frame play. Run
/// returns the process exit code: 2 for a bad command line, 1 for a setup the menu rejects, 3 when
/// the game runs past MaxGameTime, and 0 otherwise.
/// </summary>
public static class Program
{
    /// <summary>
    /// One frame is 1/32 of a second of simulated time, so SettleFrames (48) is a second and a half
    /// of unchanged board.
    /// </summary>
    public const float FrameTime = 1f / 32f;
    // Frames without change before a human seat is asked for its move.
    const int SettleFrames = 48;
    /// <summary>
    /// Ten hours of game time. Time.time grows by the frame time scaled by Time.timeScale, so time
    /// spent paused does not count towards it.
    /// </summary>
    const float MaxGameTime = 36000f;
    const string Usage = "usage: Start [--speed normal|fastest] [--music V] [--sound V] [--camera on|off] [--seed N] "
        + "<seat> ... (up to four seats, each human[:Name], bot or empty)";
    /// <summary>
    /// Euler rotations of the die, one per face: entry k is face k + 1. Report matches the die's
    /// local rotation against them. A rotation that matches none gives FindIndex -1 and prints a
    /// roll of 0.
    /// </summary>
    static readonly Vector3[] DiceFaces =
    {
        new Vector3(0, 45, 0), new Vector3(0, 45, 90), new Vector3(0, 45, 270),
        new Vector3(90, 135, 0), new Vector3(270, 135, 0), new Vector3(0, 135, 180)
    };

    public static int Main(string[] args)
    {
        return Run(args, Console.In, Console.Out);
    }

    public static int Run(string[] args, TextReader input, TextWriter output)
    {
        // Every seat starts marked human. Setup overwrites only the seats named on the command
        // line.
        var humans = Enumerable.Repeat(true, GameControlScript.MaxPlayersCount).ToArray();
        // Play is reached only when Setup returns 0.
        int code = Setup(args, output, humans);
        return code != 0 ? code : Play(input, output, humans);
    }

    /// Builds the main menu and passes the command line to its handlers; 0 when the level is on its way.
    public static int Setup(string[] args, TextWriter output, bool[] humans)
    {
        // The scenes must be registered before the load. Host.LoadLevel builds the menu at once,
        // so its PlaySetupScript can be found on the next line.
        Scenes.Register();
        Host.LoadLevel(GameControlScript.MainMenuIndex);
        var menu = Host.SceneObjects().Select(go => go.GetComponent<PlaySetupScript>()).First(m => m != null);
        GameControlScript control = GameControlScript.Control;
        int seat = 0;
        bool options = false;
        for (int i = 0; i < args.Length; i++)
        {
            // Splits only at the first colon, so "human:Ann:B" gives the name "Ann:B".
            string[] parts = args[i].Split(new[] { ':' }, 2);
            // The word after an option is its value, or null at the end of the line. Each option
            // that uses it skips it with i++.
            string value = i + 1 < args.Length ? args[i + 1] : null;
            bool isSeat = !parts[0].StartsWith("--");
            // A fifth seat word is a usage error (code 2), even though options may still follow
            // it.
            if (isSeat && seat == GameControlScript.MaxPlayersCount) { output.WriteLine(Usage); return 2; }
            switch (parts[0].ToLowerInvariant())
            {
                // Any value other than "fastest", including a missing one, sets speed 1f.
                case "--speed": control.SetGameSpeed(value == "fastest" ? 2f : 1f); options = true; i++; break;
                case "--music": control.SetMusicVolume(float.Parse(value)); options = true; i++; break;
                case "--sound": control.SetSoundVolume(float.Parse(value)); options = true; i++; break;
                case "--camera": control.SetCameraEnabled(value == "on"); options = true; i++; break;
                // The seed is not a setting, so it does not set options and is not saved.
                case "--seed": UnityEngine.Random.seed = int.Parse(value); i++; break;
                case "human": menu.SetPlayerHuman(seat); break;
                case "bot": menu.SetPlayerBot(seat); break;
                case "empty": menu.SetPlayerEmpty(seat); break;
                // Unknown words, such as "--foo", "humans" or a misspelt option, print the usage
                // and give exit code 2.
                default: output.WriteLine(Usage); return 2;
            }
            if (isSeat)
            {
                // A name after the colon is used whatever the seat type, "bot:X" included. It is
                // written into the seat's name field, and that field is passed to SetPlayerName,
                // as typing in the menu would.
                if (parts.Length > 1)
                {
                    // Seat n's field is the object "Player{n} Name" that Scenes.BuildMainMenu
                    // creates under the menu.
                    var field = Host.SceneObjects().First(go => go.name == "Player" + (seat + 1) + " Name").GetComponent<InputField>();
                    field.text = parts[1];
                    menu.SetPlayerName(field);
                }
                // This is recorded for seats by the order of the seat words. The first seat word
                // is seat 0.
                humans[seat++] = parts[0].ToLowerInvariant() == "human";
            }
        }
        // Settings are saved only when an option changed one of them.
        if (options) control.SaveSettings();
        menu.LoadLevel();
        // The menu turns on its invalid dialog instead of loading when the setup is refused.
        // Program reads that as exit code 1.
        if (menu.invalidDialog.activeSelf)
        {
            output.WriteLine("Invalid setup: at least two seats must be taken.");
            return 1;
        }
        return 0;
    }

    static int Play(TextReader input, TextWriter output, bool[] humans)
    {
        var screen = new BoardScreen(humans);
        while (true)
        {
            // The level the menu asked for is built at the start of the first frame.
            Host.Frame(FrameTime);
            if (Time.time > MaxGameTime)
            {
                output.WriteLine("The game did not end.");
                return 3;
            }
            // Reached through the "menu" command, or when the game itself loads the main menu.
            if (Host.LoadedLevel == GameControlScript.MainMenuIndex)
            {
                output.WriteLine("Back in the main menu.");
                return 0;
            }
            // Report runs before the game-over check, so the moves of the last frame are still
            // printed.
            screen.Report(output);
            if (screen.IsGameOver)
            {
                // The table PlayersUIScript.GameOver saved when the panel opened. It is read back
                // from storage, not from the scene.
                ScoreTable score = GameControlScript.Control.LoadLastScore();
                output.WriteLine("Game over.");
                foreach (PlayerScore row in score.Rows)
                    output.WriteLine("  " + row.Rank + ". " + row.Name + " " + row.Points);
                output.WriteLine("Last score saved to " + Path.Combine(Application.persistentDataPath, "player_sco.dat"));
                return 0;
            }
            // Prompts only on a human seat's turn, after the board has stayed unchanged long
            // enough (or while paused).
            if (!screen.IsWaitingForHuman(SettleFrames)) continue;
            output.WriteLine(screen.Describe());
            output.Write("> ");
            string line = input.ReadLine();
            // The end of input stops the run with code 0, even mid-game.
            if (line == null)
            {
                output.WriteLine("Input ended.");
                return 0;
            }
            // Commands are trimmed and lower-cased before parsing, so "ROLL " works.
            output.WriteLine(screen.Command(line.Trim().ToLowerInvariant()));
        }
    }

    /// What the board shows, read off the scene each frame; prints what changed.
    class BoardScreen
    {
        /// <summary>
        /// Set to null after a restart, so that Resolve finds the objects of the new board again.
        /// </summary>
        GameManagerScript _manager;
        PlayersUIScript _ui;
        PlayerManagerScript[] _players;
        DiceScript _dice;
        /// <summary>
        /// _turn is the player id whose bar is highlighted, -1 before any. _quietFrames counts
        /// frames whose state string matched _lastState.
        /// </summary>
        int _turn = -1, _quietFrames;
        bool _rolling;
        /// <summary>
        /// _pathIndices has slot playerId * 4 + figure for up to four players. int.MaxValue stands
        /// for home. _finished holds the last finish count printed, per player id.
        /// </summary>
        int[] _pathIndices, _finished;
        string _lastState;
        readonly bool[] _humans;

        public BoardScreen(bool[] humans) { _humans = humans; }

        public bool IsGameOver { get { return _ui != null && _ui.gameOverPanel.activeSelf; } }

        void Resolve()
        {
            // Lazy lookup: the board objects exist only after the level load on the first frame.
            if (_manager != null) return;
            _manager = GameObject.FindGameObjectWithTag(GameManagerScript.Tag).GetComponent<GameManagerScript>();
            _ui = _manager.PlayersUI;
            // Only the tags of seats that have a player manager in the scene are found, so
            // _players may hold fewer than four.
            _players = Enumerable.Range(1, 4).Select(i => GameObject.FindGameObjectWithTag("Player" + i + " Game Manager"))
                .Where(go => go != null).Select(go => go.GetComponent<PlayerManagerScript>()).ToArray();
            _dice = GameObject.FindGameObjectWithTag("Dice").GetComponent<DiceScript>();
            _turn = -1;
            _rolling = false;
            _pathIndices = new int[16];
            _finished = new int[4];
            // Every slot starts at home, so figures still at home at the start print nothing.
            for (int i = 0; i < _pathIndices.Length; i++) _pathIndices[i] = int.MaxValue;
        }

        FigureScript Figure(PlayerManagerScript player, int index) { return player.Figures[index].GetComponent<FigureScript>(); }

        /// <summary>
        /// Null when no bar is highlighted yet, or when the highlighted id has no manager.
        /// </summary>
        PlayerManagerScript Current { get { return _players.FirstOrDefault(p => p.PlayerId == _turn); } }

        public void Report(TextWriter output)
        {
            Resolve();
            // Bars are indexed by player id, so the index of the highlighted active bar is the id
            // whose turn it is.
            int turn = Array.FindIndex(_ui.playerBars, b => b.gameObject.activeSelf && b.IsHighlighted);
            if (turn >= 0 && turn != _turn)
            {
                _turn = turn;
                output.WriteLine("Turn: " + Current.PlayerName + (_humans[_turn] ? " (human)" : " (bot)"));
            }
            bool rolling = !_dice.IsDiceRollFinished();
            // A roll is printed once, on the frame the die goes from rolling to finished.
            if (_rolling && !rolling) output.WriteLine("  " + Current.PlayerName + " rolls " + (Array.FindIndex(DiceFaces, f => Quaternion.Euler(f) == _dice.transform.localRotation) + 1));
            _rolling = rolling;
            foreach (PlayerManagerScript player in _players)
            {
                for (int i = 0; i < 4; i++)
                {
                    FigureScript figure = Figure(player, i);
                    // Example: player 2's third figure uses slot 2 * 4 + 2 = 10.
                    int slot = player.PlayerId * 4 + i, pathIndex = figure.IsAtHome() ? int.MaxValue : figure.PathIndex;
                    // A figure in motion is skipped, so only where it lands is printed. A change
                    // that returns to the recorded value prints nothing.
                    if (figure.IsMoving() || pathIndex == _pathIndices[slot]) continue;
                    if (pathIndex == int.MaxValue) output.WriteLine("  " + player.PlayerName + " figure " + (i + 1) + " is kicked home");
                    else output.WriteLine("  " + player.PlayerName + " figure " + (i + 1) + " moves to path index " + pathIndex);
                    _pathIndices[slot] = pathIndex;
                }
                // The finish count is read from the name of the sprite on the bar's Image. Scenes
                // names those sprites "0" to "4".
                int finished = int.Parse(_ui.playerBars[player.PlayerId].GetComponentInChildren<Image>().sprite.name);
                if (finished != _finished[player.PlayerId]) output.WriteLine("  " + player.PlayerName + " has " + finished + " in finish");
                _finished[player.PlayerId] = finished;
            }
        }

        public bool IsWaitingForHuman(int settleFrames)
        {
            // Never waits on a bot's turn or before the turn is known.
            if (Current == null || !_humans[_turn]) return false;
            // While paused the board cannot settle, so the prompt comes at once and "resume" can
            // be typed.
            if (Time.timeScale == 0f) return true;
            // Any figure move, turn change, roll change or figure in motion changes this string
            // and restarts the quiet count.
            string state = string.Join(",", _pathIndices) + _turn + _rolling + _players.Sum(p => p.Figures.Count(f => f.GetComponent<FigureScript>().IsMoving()));
            _quietFrames = state == _lastState ? _quietFrames + 1 : 0;
            _lastState = state;
            // 48 quiet frames with input enabled. The first 47 only count up.
            return InputManager.IsEnabled() && _quietFrames >= settleFrames;
        }

        public string Describe()
        {
            PlayerManagerScript player = Current;
            var figures = Enumerable.Range(0, 4).Select(i =>
            {
                FigureScript f = Figure(player, i);
                string place = f.IsAtHome() ? "home" : "path " + f.PathIndex;
                // The figure's pointer shows only when the current roll lets that figure move.
                return (i + 1) + ": " + place + (f.pointer.activeSelf ? " (can move)" : "");
            });
            return player.PlayerName + (Time.timeScale == 0f ? " (paused)" : "") + " - " + string.Join(", ", figures)
                + "\n  roll | 1-4 | pause | resume | restart | menu | music N";
        }

        public string Command(string line)
        {
            // After a command the screen waits a full settle again, so the board can react before
            // the next prompt.
            _quietFrames = 0;
            string[] words = line.Split(' ');
            int figure;
            switch (words[0])
            {
                case "roll": Click(_dice.transform.position); return "  clicks the die";
                case "pause": _manager.PauseGame(); return "  paused";
                case "resume": _manager.ResumeGame(); return "  resumed";
                // The restarted level is found again through Resolve on the next Report.
                case "restart": _manager.RestartLevel(); _manager = null; return "  restarting";
                case "menu": _manager.LoadMainMenu(); return "  to the main menu";
                case "music":
                    float volume;
                    // A missing or non-numeric volume falls through to "unknown command".
                    if (words.Length < 2 || !float.TryParse(words[1], out volume)) break;
                    _manager.UpdateMusicVolume(volume);
                    return "  music volume " + volume;
                default:
                    // Only 1 to 4 are accepted. Figure n is index n - 1 of the current player's
                    // figures.
                    if (!int.TryParse(words[0], out figure) || figure < 1 || figure > 4) break;
                    Click(Current.Figures[figure - 1].position);
                    return "  clicks figure " + figure;
            }
            return "  unknown command: " + line;
        }

        static void Click(Vector3 world)
        {
            // Projects the world point through the main camera. Host.Click presses on the next
            // frame and releases on the one after.
            Host.Click(Camera.main.WorldToScreenPoint(world));
        }
    }
}
