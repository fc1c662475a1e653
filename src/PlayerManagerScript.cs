/*
 * Manages one player's figures and turns. In Awake it derives the player id and start pad from its
 * own tag. It then builds a player-specific path by rotating the game manager's global path and
 * adding its finish pads, and collects and registers its figures. The game manager then attaches a
 * human or bot IPlayer, starts turns through StartTurn and polls IsTurnFinished. While a turn
 * runs, Update keeps calling MakeAction until the player stops playing. Finished figures are
 * counted here and reported back to the game manager, which ranks and scores the player.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class PlayerManagerScript : MonoBehaviour {

    private const string FiguresContainerName = "Figures";
    private const string FinishContainerName = "Finish";
    
    private const int FiguresCount = 4;
    /// <summary>
    /// Forty board pads followed by the finish pads, which are placed by their pad number.
    /// </summary>
    private const int PathLength = 44;

    /// <summary>
    /// Each player starts ten pads further around the forty-pad board.
    /// </summary>
    private const int Player1StartIndex = 0;
    private const int Player2StartIndex = 10;
    private const int Player3StartIndex = 20;
    private const int Player4StartIndex = 30;


    [HideInInspector]
    public const string Player1GameManager = "Player1 Game Manager";
    [HideInInspector]
    public const string Player2GameManager = "Player2 Game Manager";
    [HideInInspector]
    public const string Player3GameManager = "Player3 Game Manager";
    [HideInInspector]
    public const string Player4GameManager = "Player4 Game Manager";
    [HideInInspector]
    public Transform[] Figures;
    [HideInInspector]
    public Transform[] FiguresPath;

    /// <summary>
    /// Stays at int.MinValue until Awake reads the tag.
    /// </summary>
    private int _id = int.MinValue;
    private bool _isHuman = true;
    private string _playerName;

    private Transform _transform;
    private GameManagerScript _gameManager;
    private IPlayer _player;
    private bool _isPlayingTurn;
    private bool _isGameFinished;
    private int _figuresInFinishCount;
    private int _scorePoints;

    public int PlayerId
    {
        get { return _id; }
    }

    public string PlayerName
    {
        get { return _playerName; }
    }

    public int ScorePoints
    {
        get { return _scorePoints; }
    }

    private void Awake()
    {
        _transform = transform;
        _id = ResolveId();

        _figuresInFinishCount = 0;
        _scorePoints = 0;

        GameObject gameManagerGO = GameObject.FindGameObjectWithTag(GameManagerScript.Tag);
        // This runs while GameManagerScript is still inside its own Awake. That Awake resolves the
        // global path before it instantiates player managers, so GlobalPath is already filled
        // here.
        _gameManager = gameManagerGO.GetComponentInChildren<GameManagerScript>();

        FiguresPath = ResolvePathForFigures(_gameManager.GlobalPath);
        Transform figuresTransform = ResolveContainerFromHierarchy(FiguresContainerName);
        Figures = ResolveFigures(figuresTransform);

        // All figures must share the first figure's tag, or Awake throws.
        ValidateTagForAllPlayerFigures();
    }

    private int ResolveId()
    {
        string tag = _transform.tag;
        // Maps the four known tags to ids 0 to 3. Any other tag throws.
        if (tag != null)
        {
            Dictionary<string, int> responses = new Dictionary<string, int>(GameManagerScript.MaxPlayers)
            {
                {Player1GameManager, 0},
                {Player2GameManager, 1},
                {Player3GameManager, 2},
                {Player4GameManager, 3}
            };
            int result;
            if (responses.TryGetValue(tag, out result))
            {
                switch (result)
                {
                    case 0:
                        return 0;
                    case 1:
                        return 1;
                    case 2:
                        return 2;
                    case 3:
                        return 3;
                }
            }
        }

        throw new InvalidOperationException("Invalid Player Manager Tag!");
    }

    // Determines the path for player figures
    private Transform[] ResolvePathForFigures(Transform[] globalPath)
    {
        // Determines start pad index
        int startPadIndex = ResolveStartPadIndex();

        Transform[] playerPath = new Transform[PathLength];
        int playerPathIndex = 0;

        // Global Path 0 ... Max Global Path Length -1
        int globalPathEndIndex = 40;
        // Copies from the start pad to the end of the board. Player 2, starting at pad 10, gets
        // pads 10 to 39 in slots 0 to 29.
        for (int i = startPadIndex; i < globalPathEndIndex; i++)
        {
            playerPath[playerPathIndex] = globalPath[i];
            playerPathIndex++;
        }

        // Playground paths
        int partialPlaygroundPathEndIndex = globalPathEndIndex - playerPathIndex;
        for (int i = 0; i < partialPlaygroundPathEndIndex; i++)
        {
            playerPath[playerPathIndex] = globalPath[i];
            playerPathIndex++;
        }

        // The Finish container must be a direct child of this object.
        Transform finishTransform = ResolveContainerFromHierarchy(FinishContainerName);
        AppendFinishPath(playerPath, finishTransform);

        return playerPath;
    }

    private int ResolveStartPadIndex()
    {
        string tag = _transform.tag;
        if (tag != null)
        {
            Dictionary<string, int> responses = new Dictionary<string, int>(GameManagerScript.MaxPlayers)
            {
                {Player1GameManager, 0},
                {Player2GameManager, 1},
                {Player3GameManager, 2},
                {Player4GameManager, 3}
            };

            int result;
            if (responses.TryGetValue(tag, out result))
            {
                switch (result)
                {
                    case 0: 
                        return Player1StartIndex;
                    case 1: 
                        return Player2StartIndex; 
                    case 2:
                        return Player3StartIndex;
                    case 3: 
                        return Player4StartIndex;
                }
            }
        }

        throw new InvalidOperationException("Invalid Player Manager Tag!");
    }

    private Transform ResolveContainerFromHierarchy(string containerName)
    {
        foreach (Transform child in gameObject.transform)
        {
            if (containerName.Equals(child.name))
            {
                return child;
            }
        }

        throw new InvalidOperationException("Unable to resolve child game object " + containerName + " from hierarchy");
    }

    private void AppendFinishPath(Transform[] playerPath, Transform finishContainer)
    {
        foreach (Transform finishChild in finishContainer.transform)
        {
            if (finishChild.name.Contains(GameManagerScript.PadName))
            {
                // The first run of digits picks the slot, so a pad named "Pad 41" lands at
                // playerPath[41]. The number must be below PathLength.
                string number = System.Text.RegularExpressions.Regex.Match(finishChild.name, @"\d+").Value;
                int padNumber = int.Parse(number);
                playerPath[padNumber] = finishChild;
            }
        }
    }

    private Transform[] ResolveFigures(Transform figuresContainer)
    {
        Transform[] figuresTransform = new Transform[FiguresCount];
        int figureIndex = 0;
        foreach (Transform figureTransform in figuresContainer.transform)
        {
            // Each figure is told its owner and registered under this player's id and its position
            // among the container's children.
            FigureScript figureScript = figureTransform.GetComponentInChildren<FigureScript>();
            figureScript.Create(this);
            // Children fill slots in hierarchy order, so the container must hold no more than
            // FiguresCount of them.
            figuresTransform[figureIndex] = figureTransform;
            FigureMap.Put(_id, figureIndex, figureScript);
            figureIndex++;
        }
        return figuresTransform;
    }

    private void ValidateTagForAllPlayerFigures()
    {
        string tag = Figures[0].tag;
        for (int i = 1; i < FiguresCount; i++)
        {
            if (!tag.Equals(Figures[i].tag))
            {
                throw new InvalidOperationException("Inconsistent Player Figures tag! Expected figure tag is " + tag);
            }
        }
    }

    
    // Update is called once per frames
    private void Update ()
    {
        // Update does nothing until NewHumanPlayer or NewAIPlayer sets _player.
        if (_player != null && _isPlayingTurn)
        {
            if (_player.IsPlaying())
            {
                _player.MakeAction();
            }
            //Else Player finished to play
            else
            {
                // Clearing the flag makes IsTurnFinished true, which the game manager's Update
                // uses to pass the turn on.
                _isPlayingTurn = false;
                _player.EndTurn();
            }
        }
    }

    public IPlayer NewHumanPlayer(String playerName, DiceScript dice)
    {
        _isHuman = true;
        _playerName = playerName;
        // Both player kinds share this manager's figures and path. The bot variant in NewAIPlayer
        // also receives the player id.
        _player = new Player(Figures, FiguresPath, playerName, dice);
        return _player;
    }

    public IPlayer NewAIPlayer(string playerName, DiceScript dice)
    {
        _isHuman = false;
        _playerName = playerName;
        _player = new BotPlayer(_id, Figures, FiguresPath, playerName, dice);
        return _player;
    }

    internal void StartTurn()
    {
        // A finished player's turn is skipped and _isPlayingTurn stays false, so the game manager
        // moves on in the next frame.
        if (!IsGameFinished())
        {
            _isPlayingTurn = true;
            _player.StartTurn();
        }
    }

    internal void IncrementFiguresInFinishCount()
    {
        _figuresInFinishCount++;
        // When every figure is home, the turn ends at once. The finished flag is set before the
        // game manager is notified, so its IsGameFinished check already sees it.
        if (_figuresInFinishCount == Figures.Length)
        {
            _isGameFinished = true;
            _isPlayingTurn = false;
            _player.EndTurn();
        }
        // The game manager throws if this player is not the current one.
        _gameManager.UpdateFiguresInFinishCount(_id, _figuresInFinishCount);
    }

    internal bool IsHuman()
    {
        return _isHuman;
    }

    internal bool IsTurnFinished()
    {
        return !_isPlayingTurn;
    }

    internal bool IsGameFinished()
    {
        return _isGameFinished;
    }

    internal void UpdateScore(int scorePoints)
    {
        // Adds to the running total rather than replacing it.
        _scorePoints += scorePoints;
    }
}
