/*
 * Checks the Ludo game through its command-line entry. Play runs a whole game with Program.Run on
 * scripted input and returns the text output. Board only sets up the board with Program.Setup and
 * runs one frame, so a test can move figures itself and then read the scene. Frames and Hop step
 * Host's fixed frame clock, Find, Manager and Figure look up scripts in the scene, and Probe, Call
 * and one reflection setter reach turn logic that is not public. Each test sets LUDO_DATA_DIR to
 * its own temporary folder, resets Host and seeds Random before any game code runs, and parallel
 * runs are off because all three are shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests : IDisposable
{
    /// <summary>
    /// Each path uses a fresh GUID, and xUnit makes a new test class instance for every test, so
    /// settings and scores saved by one test are never read by another.
    /// </summary>
    readonly string _dataDir = Path.Combine(Path.GetTempPath(), "ludo-tests-" + Guid.NewGuid().ToString("N"));

    public GameTests()
    {
        // Set before Host.Reset and any setup, so the game stores its settings and scores under
        // this test's folder; the fixed Random.seed makes runs repeatable.
        Environment.SetEnvironmentVariable("LUDO_DATA_DIR", _dataDir);
        Host.Reset();
        UnityEngine.Random.seed = 7;
    }

    public void Dispose()
    {
        Host.Reset();
        if (Directory.Exists(_dataDir)) Directory.Delete(_dataDir, true);
    }

    static string Play(TextReader input, params string[] args)
    {
        var output = new StringWriter();
        // A finished session must return 0; the menu test checks the failing code 1 on its own.
        Assert.Equal(0, Program.Run(args, input, output));
        return output.ToString();
    }

    static void Board(params string[] args)
    {
        // Output is discarded; one frame is stepped so the new board has started before the test
        // inspects it.
        Assert.Equal(0, Program.Setup(args, TextWriter.Null, new bool[4]));
        Host.Frame(Program.FrameTime);
    }

    static void Frames(float seconds)
    {
        // Counts frames of Program.FrameTime until their sum reaches seconds; rounding in t can
        // add one more frame.
        for (float t = 0f; t < seconds; t += Program.FrameTime) Host.Frame(Program.FrameTime);
    }

    /// <summary>
    /// Returns the first match over all scene objects; First throws if no object carries a T.
    /// </summary>
    static T Find<T>() { return Host.SceneObjects().Select(g => g.GetComponent<T>()).First(c => c != null); }

    static PlayerManagerScript Manager(int seat)
    {
        // Seats are numbered 1 to 4 in these tags, while bars and player settings are indexed from
        // 0; an empty seat has no such object, so this call would throw for it.
        return GameObject.FindGameObjectWithTag("Player" + seat + " Game Manager").GetComponent<PlayerManagerScript>();
    }

    static FigureScript Figure(int seat, int index) { return Manager(seat).Figures[index].GetComponent<FigureScript>(); }

    /// <summary>
    /// The extra second of frames gives the figure time to finish walking: Hop(mine, 10) sets 10
    /// points and runs 11 seconds.
    /// </summary>
    static void Hop(FigureScript figure, int pads)
    {
        figure.SetActionPoints(pads);
        Frames(pads + 1);
    }

    // Exposes the turn steps of the first seat's figures, as Player and BotPlayer use them.
    sealed class Probe : AbstractPlayer
    {
        /// <summary>
        /// Built on the first seat's manager; MakeAction is empty, so nothing moves unless the test
        /// moves figures itself.
        /// </summary>
        public Probe(PlayerManagerScript m) : base(m.Figures, m.FiguresPath, "Probe", Find<DiceScript>()) { }
        public override void MakeAction() { }
        public int Points { get { return ActionPoints; } set { ActionPoints = value; } }
        public int Roll() { return RollDice(); }
        public int Candidates() { return UpdateMovingCandidates(); }
    }

    [Fact]
    public void Menu_takes_seats_and_names_and_refuses_three_empty_seats()
    {
        // One bot with three empty seats is refused with exit code 1, and the menu (level 0) stays
        // loaded.
        var output = new StringWriter();
        Assert.Equal(1, Program.Run(new[] { "bot", "empty", "empty", "empty" }, new StringReader(""), output));
        Assert.Contains("Invalid setup", output.ToString());
        Assert.Equal(0, Host.LoadedLevel);

        Host.Reset();
        // Only three seats are given: the fourth defaults to a human named Frogs, the bot gets the
        // default name Cats-Bot, and the empty seat keeps its type.
        Board("human:Ann", "bot", "empty");
        PlayerSettings[] players = GameControlScript.Control.Players;
        Assert.Equal(1, Host.LoadedLevel);
        Assert.Equal(new[] { "Ann", "Cats-Bot", "Frogs" }, new[] { players[0].Name, players[1].Name, players[3].Name });
        Assert.Equal(new[] { PlayerType.Human, PlayerType.Bot, PlayerType.Empty, PlayerType.Human }, players.Select(p => p.Type));
    }

    [Fact]
    public void Board_gives_each_seat_its_path_figures_and_bar()
    {
        Board("bot", "bot", "empty", "bot");
        var manager = Find<GameManagerScript>();
        // Seat 2's path starts at global pad 10 and wraps around: its index 39 is (10 + 39) mod 40
        // = global pad 9, and four more entries follow, the last named Pad43, for 44 in all.
        Assert.Equal("Pad07", manager.GlobalPath[7].name);
        PlayerManagerScript second = Manager(2);
        Assert.Equal(44, second.FiguresPath.Length);
        Assert.Same(manager.GlobalPath[10], second.FiguresPath[0]);
        Assert.Same(manager.GlobalPath[9], second.FiguresPath[39]);
        Assert.Equal("Pad43", second.FiguresPath[43].name);
        Assert.Equal(4, second.Figures.Length);
        // The third seat is empty, so it has no manager and its bar (index 2) is hidden; the first
        // seat's bar starts highlighted, and the die shows the OrangeFigure material.
        Assert.Null(GameObject.FindGameObjectWithTag("Player3 Game Manager"));
        PlayerInfoScript[] bars = manager.PlayersUI.playerBars;
        Assert.False(bars[2].gameObject.activeSelf);
        Assert.Equal("Cats-Bot", bars[1].GetComponentInChildren<Text>().text);
        Assert.True(bars[0].IsHighlighted);
        Assert.Equal("OrangeFigure", Find<DiceScript>().diceRawModel.renderer.material.name);
    }

    [Fact]
    public void Bots_roll_and_move_until_the_game_is_over()
    {
        // With seed 5, four bots must reach the end inside one Run call without any input.
        string output = Play(new StringReader(""), "--seed", "5", "bot", "bot", "bot", "bot");
        Assert.Matches("Rabbits-Bot rolls [1-6]", output);
        Assert.Matches("Cats-Bot figure [1-4] moves to path index", output);
        Assert.Contains("Game over.", output);
    }

    [Fact]
    public void Human_rolls_and_picks_a_figure_by_clicks()
    {
        // The first line clicks figure 2 before any roll, and that click must not move it; six
        // rounds of rolling and clicking figure 1 follow. With seed 3, Ann rolls a six, enters
        // figure 1 at index 0 and later moves it 6 pads to index 6.
        string input = "2\n" + string.Concat(Enumerable.Repeat("roll\n1\n", 6));
        string output = Play(new StringReader(input), "--seed", "3", "human:Ann", "bot", "empty", "empty");
        Assert.DoesNotMatch("clicks figure 2\\s+Ann figure", output);
        Assert.Contains("Ann rolls 6", output);
        Assert.Contains("4: home (can move)", output);
        Assert.Contains("Ann figure 1 moves to path index 0", output);
        Assert.Contains("Ann figure 1 moves to path index 6", output);
    }

    [Fact]
    public void Seats_not_given_are_played_as_humans()
    {
        // Only two seats are given, so the third seat (Mices) plays as a human; "roll" and then
        // "menu" leave the game.
        string output = Play(new StringReader("roll\nmenu\n"), "--seed", "3", "bot", "bot");
        Assert.Contains("Turn: Mices (human)", output);
        Assert.Contains("Back in the main menu.", output);
    }

    [Fact]
    public void Figures_enter_hop_kick_and_reach_the_finish()
    {
        Board("human", "human", "empty", "empty");
        FigureScript mine = Figure(1, 0), other = Figure(2, 0), runner = Figure(1, 1);
        mine.SetOnStart();
        Hop(mine, 10);
        Assert.Equal(10, mine.PathIndex);
        Assert.True(Vector3.Distance(mine.transform.position, Manager(1).FiguresPath[10].position) < 0.05f);
        // other enters on seat 2's start, global pad 10, where mine stands at its index 10, so
        // mine is sent home.
        other.SetOnStart();
        Assert.True(mine.IsAtHome());

        mine.SetOnStart();
        // mine, now at index 3, is kicked again: other's index 33 is (10 + 33) mod 40 = global pad
        // 3, and mine ends on its home slot Figures[0].
        Hop(mine, 3);
        Hop(other, 33);
        Assert.True(mine.IsAtHome());
        Assert.True(Vector3.Distance(mine.transform.position, Manager(1).Figures[0].position) < 0.01f);

        runner.SetOnStart();
        // Index 41 lies past the 40 lap pads, and the first bar's image then shows sprite "1".
        Hop(runner, 41);
        Assert.Equal(41, runner.PathIndex);
        Assert.Equal("1", Find<PlayersUIScript>().playerBars[0].GetComponentInChildren<Image>().sprite.name);
    }

    [Fact]
    public void Game_over_ranks_players_and_saves_the_score()
    {
        // Three players with seed 11: ranks 1 to 3 are saved in player_sco.dat, the winner has
        // 1000 points, the game-over panel shows and the winner's bar shows sprite "4".
        Play(new StringReader(""), "--seed", "11", "bot", "bot", "empty", "bot");
        ScoreTable score = GameControlScript.Control.LoadLastScore();
        Assert.Equal(new[] { "1", "2", "3" }, score.Rows.Select(r => r.Rank));
        Assert.Equal("1000", score.Rows[0].Points);
        Assert.True(File.Exists(Path.Combine(_dataDir, "player_sco.dat")));
        PlayersUIScript ui = Find<PlayersUIScript>();
        Assert.True(ui.gameOverPanel.activeSelf);
        PlayerInfoScript winner = ui.playerBars.First(b => b.gameObject.activeSelf && b.GetComponentInChildren<Text>().text == score.Rows[0].Name);
        Assert.Equal("4", winner.GetComponentInChildren<Image>().sprite.name);
    }

    [Fact]
    public void Settings_start_at_defaults_and_are_read_back_at_the_next_start()
    {
        Board("bot", "bot");
        GameControlScript control = GameControlScript.Control;
        // Defaults on a first start: Normal speed, music 25, sound 35, camera on.
        Assert.Equal(new object[] { GameSpeed.Normal, 25f, 35f, true }, new object[] { control.GameSpeedType, control.MusicVolume, control.SoundVolume, control.IsCameraEnabled });

        Host.Reset();
        // Options given on one start are saved and come back on the next start without options;
        // Fastest gives Time.timeScale 1.5, and the music volume reaches the AudioSource.
        Board("--speed", "fastest", "--music", "0.2", "--sound", "0.3", "--camera", "off", "bot", "bot");
        Host.Reset();
        Board("bot", "bot");
        control = GameControlScript.Control;
        Assert.Equal(new object[] { GameSpeed.Fastest, 0.2f, 0.3f, false }, new object[] { control.GameSpeedType, control.MusicVolume, control.SoundVolume, control.IsCameraEnabled });
        Assert.Equal(1.5f, Time.timeScale);
        Assert.Equal(0.2f, Find<GameManagerScript>().GetComponent<AudioSource>().volume);

        Host.Reset();
        // A three-byte settings file can't be read back, so the defaults return (music 25).
        File.WriteAllBytes(Path.Combine(_dataDir, "player_set.dat"), new byte[] { 1, 2, 3 });
        Board("bot", "bot");
        Assert.Equal(25f, GameControlScript.Control.MusicVolume);
    }

    [Fact]
    public void In_game_buttons_pause_resume_restart_and_leave()
    {
        Board("human", "human");
        var manager = Find<GameManagerScript>();
        GameControlScript control = GameControlScript.Control;
        // While paused, a second of frames leaves Time.time unchanged and input stays off;
        // resuming gives timeScale 1 again for Normal speed.
        manager.PauseGame();
        float time = Time.time;
        Frames(1f);
        Assert.Equal(time, Time.time);
        Assert.False(InputManager.IsEnabled());
        manager.ResumeGame();
        Assert.Equal(1f, Time.timeScale);
        Assert.True(InputManager.IsEnabled());
        manager.UpdateMusicVolume(0.4f);
        Assert.Equal(0.4f, manager.GetComponent<AudioSource>().volume);

        // After 0.1 seconds the old manager compares equal to null, Unity-style, and a new one is
        // in the scene.
        manager.RestartLevel();
        Frames(0.1f);
        Assert.True(manager == null);
        var restarted = Find<GameManagerScript>();
        // Leaving for the menu loads level 0 and keeps the same GameControlScript instance alive.
        restarted.LoadMainMenu();
        Frames(0.1f);
        Assert.Equal(0, Host.LoadedLevel);
        Assert.Same(control, GameControlScript.Control);
        Assert.NotNull(Find<PlaySetupScript>());
    }

    // Reads human moves until the fourth seat's turn, then notes where the camera looks.
    sealed class UntilFourthSeat : TextReader
    {
        int _lines;
        public float? Yaw { get; private set; }

        public override string ReadLine()
        {
            // Once the fourth bar is highlighted, it records the camera's yaw and returns null,
            // which ends the input; until then it alternates "roll" and figure 1.
            if (Find<PlayersUIScript>().playerBars[3].IsHighlighted)
            {
                Yaw = Find<CameraRotationScript>().transform.eulerAngles.y;
                return null;
            }
            return _lines++ % 2 == 0 ? "roll" : "1";
        }
    }

    [Fact]
    public void Camera_turns_to_the_fourth_seat_unless_it_is_off()
    {
        var input = new UntilFourthSeat();
        Play(input, "--seed", "4", "human", "empty", "empty", "human");
        // Seats 1 and 4 are human: the camera is expected at yaw 270 for the fourth seat, or still
        // at 0 when the camera is off; precision 1 compares to one decimal place.
        Assert.Equal(270f, input.Yaw.Value, 1);

        Host.Reset();
        input = new UntilFourthSeat();
        Play(input, "--seed", "4", "--camera", "off", "human", "empty", "empty", "human");
        Assert.Equal(0f, input.Yaw.Value, 1);
    }

    // Answers each prompt with the die, then each figure in turn.
    sealed class Clicker : TextReader
    {
        int _lines;
        /// <summary>
        /// Cycles through roll, 1, 2, 3, 4: line n is answered with entry n mod 5.
        /// </summary>
        public override string ReadLine() { return new[] { "roll", "1", "2", "3", "4" }[_lines++ % 5]; }
    }

    [Fact]
    public void Humans_play_until_all_but_one_finished()
    {
        // With seed 8, Ann and Bob play until the game ends; the winner gets 1000 points, and both
        // names appear in the score in either order.
        string output = Play(new Clicker(), "--seed", "8", "human:Ann", "empty", "human:Bob", "empty");
        ScoreTable score = GameControlScript.Control.LoadLastScore();
        Assert.Contains("Game over.", output);
        Assert.Equal("1000", score.Rows[0].Points);
        Assert.Equal(new[] { "Ann", "Bob" }, score.Rows.Select(r => r.Name).OrderBy(n => n));
    }

    [Fact]
    public void Fps_counter_is_green_yellow_and_red()
    {
        Board("bot", "bot");
        Text text = Find<HUDFPS>().GetComponentInChildren<Text>();
        // One second at the default frame time reads 32.00 FPS in green; twenty frames of 0.05 s
        // make 20 FPS (yellow), and six frames of 0.2 s make 1 / 0.2 = 5 FPS (red).
        Frames(1f);
        Assert.Equal("32.00 FPS", text.text);
        Assert.Equal(Color.green, text.color);
        for (int i = 0; i < 20; i++) Host.Frame(0.05f);
        Assert.Equal("20.00 FPS", text.text);
        Assert.Equal(Color.yellow, text.color);
        for (int i = 0; i < 6; i++) Host.Frame(0.2f);
        Assert.Equal("5.00 FPS", text.text);
        Assert.Equal(Color.red, text.color);
    }

    [Fact]
    public void Turn_passes_unless_a_six_or_a_kick_and_three_sixes_end_it()
    {
        var turns = new List<List<string>>();
        foreach (string seed in new[] { "1", "2", "6" })
        {
            // Output of three seeded four-bot games is split into turns at each "Turn:" line,
            // keeping only roll and kick lines.
            foreach (string line in Play(new StringReader(""), "--seed", seed, "bot", "bot", "bot", "bot").Split('\n'))
            {
                if (line.StartsWith("Turn:")) turns.Add(new List<string>());
                else if (turns.Count > 0 && (line.Contains(" rolls ") || line.Contains("kicked"))) turns[turns.Count - 1].Add(line);
            }
            Host.Reset();
        }
        int sixes = 0, kicks = 0, forfeits = 0;
        foreach (List<string> turn in turns)
        {
            // The last word of a roll line is the number rolled.
            List<int> rolls = turn.Where(l => l.Contains(" rolls ")).Select(l => int.Parse(l.Trim().Split(' ').Last())).ToList();
            // Every line but the last in a turn must be a six that starts or continues a run of at
            // most two, or be followed by a kick, and a kick resets the run. Rolls 6, 6, 3 pass,
            // while 6, 6, 6 followed by another roll fails with run = 3.
            for (int i = 0, run = 0; i < turn.Count - 1; i++)
            {
                if (!turn[i].Contains(" rolls ")) continue;
                run = turn[i].EndsWith(" 6") ? run + 1 : 0;
                bool kicked = turn[i + 1].Contains("kicked");
                Assert.True(run > 0 && run < 3 || kicked, string.Join(" | ", turn));
                if (kicked) { kicks++; run = 0; } else sixes++;
            }
            // A turn whose last three rolls are all sixes counts as ended by three sixes.
            if (rolls.Count >= 3 && rolls.Skip(rolls.Count - 3).All(r => r == 6)) forfeits++;
        }
        // Each case must appear at least once, so the checks above are never vacuous.
        Assert.True(sixes > 0 && kicks > 0 && forfeits > 0, sixes + " " + kicks + " " + forfeits);
    }

    [Fact]
    public void Candidates_enter_only_on_six_with_a_free_start_and_never_land_on_their_own()
    {
        Board("human", "human", "empty", "empty");
        var probe = new Probe(Manager(1));
        FigureScript first = Figure(1, 0), second = Figure(1, 1);
        // With all figures at home, 5 points allow no move, and 6 lets all four figures enter.
        probe.Points = 5;
        Assert.Equal(0, probe.Candidates());
        probe.Points = 6;
        Assert.Equal(4, probe.Candidates());

        first.SetOnStart();
        Hop(first, 3);
        second.SetOnStart();
        // first stands at index 3 and second on the start. With 3 points, second would land on
        // first and home figures need a six, so 1 candidate; with 6, first goes to 9 and second to
        // 6, and home figures can't enter onto the occupied start, so 2.
        probe.Points = 3;
        Assert.Equal(1, probe.Candidates());
        probe.Points = 6;
        Assert.Equal(2, probe.Candidates());
    }

    [Fact]
    public void All_figures_at_home_get_three_tries_for_a_six()
    {
        Board("human", "human", "empty", "empty");
        var probe = new Probe(Manager(1));
        // With all figures home, three tries give a six with chance 1 − (5/6)³ ≈ 0.42; with one
        // figure out, one try gives 1/6 ≈ 0.17; each range leaves room for the spread of 600
        // samples.
        double home = Enumerable.Range(0, 600).Count(i => probe.Roll() == 6) / 600.0;
        Figure(1, 0).SetOnStart();
        double out_ = Enumerable.Range(0, 600).Count(i => probe.Roll() == 6) / 600.0;
        Assert.InRange(home, 0.35, 0.5);
        Assert.InRange(out_, 0.1, 0.23);
    }

    static object Call(BotPlayer bot, string method, params object[] args)
    {
        // Invokes a non-public instance method by name; an exception thrown inside it arrives
        // wrapped in TargetInvocationException.
        return typeof(BotPlayer).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bot, args);
    }

    [Fact]
    public void Bot_sees_danger_behind_the_lap_start()
    {
        Board("human", "human", "empty", "empty");
        var bot = new BotPlayer(0, Manager(1).Figures, Manager(1).FiguresPath, "Bot", Find<DiceScript>());
        FigureScript mine = Figure(1, 0), enemy = Figure(2, 0);
        enemy.SetOnStart();
        // enemy at index 26 stands on global pad 36, four pads before seat 1's start at global 0;
        // five more pads put it on (10 + 31) mod 40 = global pad 1, past that start, where the
        // same check must report danger.
        Hop(enemy, 26);
        Assert.False((bool)Call(bot, "IsFigureEndangered", mine, 2));
        Hop(enemy, 5);
        Assert.True((bool)Call(bot, "IsFigureEndangered", mine, 2));
    }

    [Fact]
    public void Bot_prefers_finish_then_kick_then_entering()
    {
        Board("human", "human", "empty", "empty");
        var bot = new BotPlayer(0, Manager(1).Figures, Manager(1).FiguresPath, "Bot", Find<DiceScript>());
        // ActionPoints is not public, so 6 points are set through reflection.
        typeof(AbstractPlayer).GetProperty("ActionPoints", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(bot, 6);
        FigureScript finisher = Figure(1, 0), kicker = Figure(1, 1), enemy = Figure(2, 0);
        finisher.SetOnStart();
        Hop(finisher, 35);
        kicker.SetOnStart();
        Hop(kicker, 4);
        enemy.SetOnStart();
        Func<FigureScript, int, int> priority = (f, i) => (int)Call(bot, "ComputePrioirtyForFigure", f, i, 2);
        // With 6 points, finisher goes from 35 to 41, past the lap; kicker goes from 4 to global
        // pad 10, where enemy stands on its start; the third figure can only enter. Priorities
        // must fall in that order, and the entering one must still be at least 120.
        int finish = priority(finisher, 0), kick = priority(kicker, 1), enter = priority(Figure(1, 2), 2);
        Assert.True(finish > kick && kick > enter && enter >= 120, finish + " " + kick + " " + enter);
    }
}
