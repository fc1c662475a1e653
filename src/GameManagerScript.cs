/*
 * Runs a match from setup to game over. In Awake it builds the board path from numbered pad
 * children, spawns the dice and one player manager for each occupied settings slot, and prepares
 * the rank table and the player UI bars. Each frame, Update either shows the game-over screen or,
 * once the current player manager reports its turn finished, hands the turn to the next player who
 * has not finished. Player managers report finished figures back through
 * UpdateFiguresInFinishCount, which ranks finishers, scores them and decides when the game ends.
 * The shared state is the current player, its array index, the rank table and the game-over flag.
 */
using UnityEngine;
using System;

[RequireComponent (typeof (AudioSource))]
public class GameManagerScript : MonoBehaviour {

    public GameObject mainCamera;
    public GameObject[] playerMangerPrefabs;
    public GameObject dicePrefab;
    public Transform globalPlayground;
    [HideInInspector]
    public const string PadName = "Pad";
    [HideInInspector]
    public const int InputId = 0;
    [HideInInspector]
    public const int MaxFigures = 4;
    [HideInInspector]
    public const int MaxPlayers = 4;
    [HideInInspector]
    public const string PlayersUITag = "Players UI";
    [HideInInspector]
    public const string Tag = "Game Manager";
    public int globalPathLength = 40;
    /// <summary>
    /// Board pads indexed by the number in their name. Player managers read this through GlobalPath
    /// during their own Awake.
    /// </summary>
    private Transform[] _globalPath;
    private CameraRotationScript _cameraScript;
    private PlayerManagerScript[] _players;
    /// <summary>
    /// Holds player ids in finishing order, so a slot's index is that player's rank. The value
    /// int.MaxValue marks a slot not yet filled.
    /// </summary>
    private int[] _rankTable;
    private PlayerManagerScript _actualPlayerManager;
    private DiceScript _dice;
    private PlayersUIScript _playersUI;
    private int _playersCount;
    /// <summary>
    /// An index into _players, not a PlayerId. It starts at 0, which matches the player that
    /// InitFirstPlayer picks.
    /// </summary>
    private int _actualPlayerIndex;
    private const float MaxWaitTime = 1.75f;
    private bool _isGameOver;
    private AudioSource _audioSource;

    public PlayersUIScript PlayersUI
    {
        get { return _playersUI; }
    }

    public Transform[] GlobalPath
    {
        get { return _globalPath; }
    }

    private void Awake()
    {
        _isGameOver = false;

        _playersUI = ProvidePlayersUIScript();
        _cameraScript = mainCamera.GetComponentInChildren<CameraRotationScript>();

        // The dice is created before the players because each player manager is handed it when it
        // is set up.
        GameObject diceGO = (GameObject)Instantiate(dicePrefab);
        _dice = diceGO.GetComponentInChildren<DiceScript>();

        // The global path must be resolved before InitPlayers. Instantiating a player manager runs
        // its Awake at once, and that Awake reads GlobalPath.
        _globalPath = ResolveGlobalPathFrom(globalPlayground);
        _players = InitPlayers(_dice);
        InitRankTable();

        _playersUI.InitPlayerBars(_players);
        _audioSource = GetComponent<AudioSource>();
        _audioSource.volume = GameControlScript.Control.MusicVolume;

        // Game speed comes from the saved settings. PauseGame and ResumeGame later change this
        // same value.
        Time.timeScale = GameControlScript.Control.GameSpeedValue;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Application.targetFrameRate = 35;
    }

    private PlayersUIScript ProvidePlayersUIScript()
    {
        // Throws instead of letting the game run without a players UI.
        GameObject playersUIGO = GameObject.FindGameObjectWithTag(PlayersUITag);
        if (playersUIGO == null)
        {
            throw new ArgumentException("Unable to find Game Object with tag " + PlayersUITag);
        }

        PlayersUIScript playersUIScript = playersUIGO.GetComponentInChildren<PlayersUIScript>();
        if (playersUIScript == null)
        {
            throw new ArgumentException("Unable to find PlayersUIScript in " + playersUIGO.name);
        }

        return playersUIScript;
    }

    private Transform[] ResolveGlobalPathFrom(Transform playground)
    {
        // Any index not named by a pad stays null.
        Transform[] globalPath = new Transform[globalPathLength];

        foreach (Transform child in playground)
        {
            if (child.name.Contains(PadName))
            {
                // The first run of digits in the name becomes the index, so a child named "Pad 12"
                // lands in slot 12. The number must be below globalPathLength or the store throws.
                string number = System.Text.RegularExpressions.Regex.Match(child.name, @"\d+").Value;
                globalPath[int.Parse(number)] = child;
            }
        }

        return globalPath;
    }

    private PlayerManagerScript[] InitPlayers(DiceScript dice)
    {
        // Non-empty slots are packed together. For example, settings of Human, Empty, Bot, Human
        // give a three-element array built from prefabs 0, 2 and 3, so an array index and a
        // PlayerId can differ.
        _playersCount = ResolvePLayersCount(GameControlScript.Control.Players);

        PlayerManagerScript[] players = new PlayerManagerScript[_playersCount];
        int playerIndex = 0;
        for (int i = 0; i < MaxPlayers; i++)
        {
            if (GameControlScript.Control.Players[i].Type != PlayerType.Empty)
            {
                players[playerIndex] = InitPlayerManager(playerMangerPrefabs[i], GameControlScript.Control.Players[i], dice);
                playerIndex++;
            }
        }

        return players;
    }

    private int ResolvePLayersCount(PlayerSettings[] playerSettings)
    {
        int playersCount = 0;
        for (int i = 0; i < MaxPlayers; i++)
        {
            if (playerSettings[i].Type != PlayerType.Empty)
            {
                playersCount++;
            }
        }

        return playersCount;
    }

    private PlayerManagerScript InitPlayerManager(GameObject playerManagerPrefab, PlayerSettings playerSettings, DiceScript dice)
    {
        GameObject playerManagerGO = (GameObject)Instantiate(playerManagerPrefab);
        PlayerManagerScript playerManagerScript = playerManagerGO.GetComponentInChildren<PlayerManagerScript>();
        if (playerManagerScript == null)
        {
            throw new ArgumentException("Unable to resolve Player Manager Script from Player Manager Instance!");
        }

        // Figures was already filled by the manager's own Awake during Instantiate, so the count
        // can be checked here.
        if (playerManagerScript.Figures.Length < MaxFigures)
        {
            throw new ArgumentException("Player figures are not set correctly. Each player MUST have 4 figures!");
        }

        // A type other than Human or Bot leaves the manager without a player object.
        if (playerSettings.Type == PlayerType.Human)
        {
            playerManagerScript.NewHumanPlayer(playerSettings.Name, dice);
        } 
        else if (playerSettings.Type == PlayerType.Bot)
        {
            playerManagerScript.NewAIPlayer(playerSettings.Name, dice);
        }

        return playerManagerScript;
    }

    // Necessary to know the order of players which finished the game
    private void InitRankTable()
    {
        _rankTable = new int[_playersCount];
        for (int i = 0; i < _playersCount; i++)
        {
            _rankTable[i] = int.MaxValue;
        }
    }

    private void Start()
    {
        // Input is enabled here, then switched off again in InitFirstPlayer if the first player is
        // a bot.
        InputManager.Enable();

        InitFirstPlayer();
    }

    private void InitFirstPlayer()
    {
        _actualPlayerManager = _players[0];
        if (_actualPlayerManager.IsHuman())
        {
            InputManager.Enable();
        }
        else
        {
            InputManager.Disable();
        }

        // Changes the color of dice (to make more readable)
        _dice.SetColorForPlayer(_actualPlayerManager.PlayerId);
        InitCameraForFirstHumanPlayer();
        _playersUI.HighlightPlayer(_actualPlayerManager.PlayerId);

        _actualPlayerManager.StartTurn();
    }

    private void InitCameraForFirstHumanPlayer()
    {
        if (_actualPlayerManager.IsHuman())
        {
            _cameraScript.InitForPlayer(_actualPlayerManager.PlayerId);
        }
        else
        {
            // Determines if there is a human player in game, and rotate the camera to it.
            int humanPlayerId = 0;
            // With no human in the game, the camera falls back to player id 0.
            for (int i = 0; i < _playersCount; i++)
            {
                if (_players[i].IsHuman())
                {
                    humanPlayerId = _players[i].PlayerId;
                    break;
                }
            }
            _cameraScript.InitForPlayer(humanPlayerId);
        }
    }

    // Update is called once per frame
    private void Update ()
    {
        // Once the game is over, GameOver is called on the UI every frame.
        if (IsGameOver())
        {
            _playersUI.GameOver(_players, _rankTable);
        } 
        else if (_actualPlayerManager.IsTurnFinished())
        {
            SetNextActivePlayer();
        }
    }

    private bool IsGameOver()
    {
        return _isGameOver;
    }

    private void SetNextActivePlayer()
    {
        // The loop ends only when it reaches a player who has not finished, so at least one such
        // player must remain when this runs.
        PlayerManagerScript nextPlayerManager;
        // Iterates throughout Players and ignores players which its game is already finished
        do
        {
            nextPlayerManager = ProvideNextPlayer();
        } while (nextPlayerManager.IsGameFinished());

        _actualPlayerManager = nextPlayerManager;
        UpdateUI();

        _dice.SetColorForPlayer(_actualPlayerManager.PlayerId);
        _actualPlayerManager.StartTurn();
    }

    private PlayerManagerScript ProvideNextPlayer()
    {
        IncrementActualPlayerIndex();
        return _players[_actualPlayerIndex];
    }

    private void UpdateUI()
    {
        _playersUI.HighlightPlayer(_actualPlayerManager.PlayerId);
        // Rotate Camera towards Player only if is Human and is Enabled
        if (_actualPlayerManager.IsHuman() && _cameraScript.IsEnabled())
        {
            _cameraScript.RotateTowardsPlayer(_actualPlayerManager.PlayerId);
        }
    }

    private int IncrementActualPlayerIndex()
    {
        // Wraps around to the start. With three players, index 1 becomes 2 and index 2 becomes 0.
        _actualPlayerIndex = _actualPlayerIndex < _playersCount - 1 ? ++_actualPlayerIndex : 0;
        return _actualPlayerIndex;
    }

    public void PauseGame()
    {
        InputManager.Disable();
        // A time scale of 0 stops time-driven updates until ResumeGame restores the configured
        // speed.
        Time.timeScale = 0;
    }

    public void ResumeGame()
    {
        InputManager.Enable();
        Time.timeScale = GameControlScript.Control.GameSpeedValue;
    }

    public void RestartLevel()
    {
        InputManager.Enable();
        Application.LoadLevel(GameControlScript.LevelIndex);
    }

    public void LoadMainMenu()
    {
        // Resets the time scale so that a paused game does not carry a frozen clock into the menu.
        Time.timeScale = 1;
        InputManager.Enable();
        Application.LoadLevel(GameControlScript.MainMenuIndex);
    }

    internal void UpdateFiguresInFinishCount(int playerId, int figuresInFinishCount)
    {
        // Only the current player may report finished figures. Any other id throws.
        if (_actualPlayerManager.PlayerId == playerId)
        {
            _playersUI.IncrementFiguresInFinishCount(playerId, figuresInFinishCount);
            if (_actualPlayerManager.IsGameFinished())
            {
                // The order matters. The rank is recorded first, then the game-over check counts
                // this player as finished, then the score for the rank just taken is added.
                int rankNumber = UpdatePlayersRankTable(_actualPlayerManager);
                TryToUpdateGameOverCondition();
                _actualPlayerManager.UpdateScore(ComputeScoreForRank(rankNumber));
            }
        }
        else
        {
            throw new InvalidOperationException("Mismatch in Player Ids! Actual Player Manager Id[" + _actualPlayerManager.PlayerId
                                                + "] does not match with PlayerId [" + playerId + "] sent from owner of invocation!");
        }
    }

    private int UpdatePlayersRankTable(PlayerManagerScript player)
    {
        for (int i = 0; i < _playersCount; i++)
        {
            // The first free slot wins, so ranks follow call order. With two earlier finishers
            // this returns 2, which ComputeScoreForRank turns into 250 points.
            if (_rankTable[i] == int.MaxValue)
            {
                _rankTable[i] = player.PlayerId;
                return i;
            }
        }

        throw new ArgumentException("Unable to add player into rank table since rank table is already full!");
    }

    private void TryToUpdateGameOverCondition()
    {
        int gameFinishedPlayersCount = 0;
        // Receives the PlayerId of the last unfinished player seen in the loop. That id is later
        // written into the rank table.
        int lastPlayerWithoutFinishedGameIndex = -1;

        for (int i = 0; i < _playersCount; i++)
        {
            if (_players[i].IsGameFinished())
            {
                gameFinishedPlayersCount++;  
            }
            else
            {
                lastPlayerWithoutFinishedGameIndex = _players[i].PlayerId;
            }
        }

        // Example: with four players and three finished, one remains. That player goes into the
        // last rank slot and the game ends.
        if (gameFinishedPlayersCount == _playersCount - 1)
        {
            _isGameOver = true;

            // Add last player (Loser) who had not finished the game
            if (lastPlayerWithoutFinishedGameIndex != -1)
            {
                int lastIndex = _rankTable.Length - 1;
                _rankTable[lastIndex] = lastPlayerWithoutFinishedGameIndex;
            }
        }
        else if (AllHumansFinishedGame())
        {
            _isGameOver = true;
            // Add bots into rank table (in no particular order)
            for (int i = 0; i < _playersCount; i++)
            {
                if (!_players[i].IsHuman() && !IsPlayerInRankTable(_players[i].PlayerId))
                {
                    AppendIntoRankTable(_players[i].PlayerId);
                }
            }
        }
    }

    private bool AllHumansFinishedGame()
    {
        // Verifies if all human players had finished the game
        for (int i = 0; i < _playersCount; i++)
        {
            // With no human players in the game, this returns true.
            if (_players[i].IsHuman() && !_players[i].IsGameFinished())
            {
                return false;
            }
        }

        return true;
    }

    private bool IsPlayerInRankTable(int playerId)
    {
        for (int i = 0; i < _playersCount; i++)
        {
            if (_rankTable[i] == playerId)
            {
                return true;
            }
        }

        return false;
    }

    private void AppendIntoRankTable(int playerId)
    {
        int i = 0;
        // Scans for the first slot still holding int.MaxValue. Callers only append players who are
        // not yet ranked.
        while (_rankTable[i] != int.MaxValue)
        {
            i++;
        }

        _rankTable[i] = playerId;
    }

    private int ComputeScoreForRank(int rankNumber)
    {
        int scorePoints = 0;
        // Ranks 0, 1 and 2 earn 1000, 500 and 250 points. Rank 3 and any higher rank earn nothing.
        switch (rankNumber)
        {
            case 0:
                scorePoints = 1000;
                break;
            case 1:
                scorePoints = 500;
                break;
            case 2:
                scorePoints = 250;
                break;
            case 3:
                scorePoints = 0;
                break;
            default:
                scorePoints = 0;
                break;
        }

        return scorePoints;
    }

    public void UpdateMusicVolume(float volume)
    {
        // Changes only the volume of this object's AudioSource.
        _audioSource.volume = volume;
    }
}
