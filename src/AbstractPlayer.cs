/*
 * Holds one player's figures, path and dice, and runs each turn as a three-state machine.
 * StartTurn moves the player from Idle to DiceRolling, a roll stores action points, and
 * TryToChangeState moves to Playing and fills the move candidates. MoveFigure then hands the
 * points to one figure, and a later TryToChangeState grants another roll or turn, or returns to
 * Idle. Subclasses decide inside MakeAction when to roll and which figure to move, using the
 * protected checks and helpers. The candidate array runs parallel to the figure array, so slot i
 * is either figure i or null, and _actionPoints, _diceSixCount and _movingCandidatesCount are
 * shared by all these steps and reset at the start and end of each turn.
 */
using UnityEngine;
using System;

public abstract class AbstractPlayer : IPlayer
{
    protected enum PlayerState
    {
        Idle,
        DiceRolling,
        Playing
    }

    private string _name;

    /// <summary>
    /// Figure components in the same order as the transforms passed to the constructor; an index
    /// here is the same index in _movingCandidates.
    /// </summary>
    private FigureScript[] _figures;
    private FigureScript[] _movingCandidates;
    private FigureScript _selectedFigure;
    private int _movingCandidatesCount;
    private int _figuresCount;
    private Transform[] _figuresPath;
    private DiceScript _dice;
    /// <summary>
    /// Number of sixes rolled in the current turn; a third six ends the turn without any move.
    /// </summary>
    private int _diceSixCount;
    /// <summary>
    /// Points of the last roll; 0 means no roll is stored in the current roll phase, which is the
    /// condition CanRollDice needs to allow a roll.
    /// </summary>
    private int _actionPoints;
    private PlayerState _state;
    private string _playerFigureTag;

    public abstract void MakeAction();

    public AbstractPlayer(Transform[] figures, Transform[] path, string name, DiceScript dice)
    {
        _state = PlayerState.Idle;

        // Runs before figures.Length is read; figures must also hold at least one transform, since
        // the tag is read from figures[0].
        CheckPreconditions(figures, path, name);

        _figuresCount = figures.Length;
        _movingCandidates = new FigureScript[_figuresCount];
        _name = name;
        _figures = InitFigures(figures);
        _figuresPath = path;

        _dice = dice;

        // Tag of the first figure, used by subclasses to recognise their own figures when
        // raycasting.
        _playerFigureTag = figures[0].tag;
    }

    private void CheckPreconditions(Transform[] figures, Transform[] path, string name)
    {
        if (figures == null) { throw new System.ArgumentException("Player Figures can't be null!"); }
        if (path == null) { throw new System.ArgumentException("Path for player figures can't be null!"); }
        if (name == null) { throw new System.ArgumentException("Players name can't be null!"); }
    }

    private FigureScript[] InitFigures(Transform[] figures)
    {
        FigureScript[] resultFigures = new FigureScript[_figuresCount];
        for (int i = 0; i < _figuresCount; i++)
        {
            // Searches each transform and its children, so the component may sit on a child
            // object.
            resultFigures[i] = figures[i].GetComponentInChildren<FigureScript>();
        }
        return resultFigures;
    }

    private int[] InitFigurePathIndices()
    {
        int[] resultIndices = new int[_figuresCount];
        for (int i = 0; i < _figuresCount; i++)
        {
            resultIndices[i] = -1;
        }
        return resultIndices;
    }

    #region Getters

    public string Name
    {
        get { return _name; }
    }

    public FigureScript[] Figures
    {
        get { return _figures; }
    }

    public Transform[] FiguresPath
    {
        get { return _figuresPath; }
    }

    public DiceScript Dice
    {
        get { return _dice; }
    }

    protected int FiguresCount
    {
        get { return _figuresCount; }
    }

    protected FigureScript[] MovingCandidates
    {
        get { return _movingCandidates; }
    }

    protected FigureScript SelectedFigure
    {
        get { return _selectedFigure; }
        set { _selectedFigure = value; }
    }

    protected int ActionPoints
    {
        get { return _actionPoints; }
        set { _actionPoints = value; }
    }

    protected PlayerState State
    {
        get { return _state; }
        set { _state = value; }
    }

    protected string PlayerFigureTag
    {
        get { return _playerFigureTag; }
    }

    #endregion Getters

    public virtual bool IsPlaying()
    {
        return _state != PlayerState.Idle;
    }

    #region Turn methods

    public virtual void StartTurn()
    {
        // Passing false stops the figures' idle substates while this player is active; EndTurn
        // passes true again.
        PlayIdleSubstateForAllFigures(false);

        _state = PlayerState.DiceRolling;
        _diceSixCount = 0;
        _actionPoints = 0;
        _movingCandidatesCount = 0;
        _selectedFigure = null;
    }

    protected void PlayIdleSubstateForAllFigures(bool play)
    {
        for (int i = 0; i < _figuresCount; i++)
        {
            _figures[i].PlayIdleSubstates(play);
        }
    }

    public virtual bool CanMakeAction()
    {
        if (_state == PlayerState.DiceRolling)
        {
            return CanRollDice();
        }
        else if (_state == PlayerState.Playing)
        {
            return CanMoveFiguresOnPlayGround();
        }
        return false;
    }

    #region Can functions + helpers
    protected bool CanRollDice()
    {
        // Once RollDice's result is stored in ActionPoints, further rolls are blocked until
        // TryToChangeState clears the points after a six.
        if (_state == PlayerState.DiceRolling && _actionPoints == 0) { return true; }
        return false;
    }

    protected bool CanMoveFiguresOnPlayGround()
    {
        // MoveFigure sets the candidate count to 0, so this turns false after a move and
        // subclasses fall through to TryToChangeState.
        if (_state == PlayerState.Playing && !IsSelectedFigureMoving() && _movingCandidatesCount > 0) { return true; }
        return false;
    }

    protected bool IsSelectedFigureMoving()
    {
        return _selectedFigure != null && _selectedFigure.IsMoving();
    }

    protected bool CanMoveSingleFigureOnPlayground()
    {
        return _state == PlayerState.Playing && !IsSelectedFigureMoving() && _movingCandidatesCount == 1;
    }

    #endregion Can functions + helpers

    #region Actions
    protected int RollDice()
    {
        int actionPoints = 0;
        // With no figure on the board the dice gets three tries at a six:
        // RollMultipleTimesAndAnimateOnce(3, 6) returns 6 if any of the three draws was 6,
        // otherwise the last draw.
        if (AllFiguresAtHome())
        {
            actionPoints = _dice.RollMultipleTimesAndAnimateOnce(3, 6);
        }
        else
        {
            actionPoints = _dice.Roll();
        }
        if (actionPoints == 6) { _diceSixCount += 1; }

        return actionPoints;
    }

    protected bool AllFiguresAtHome()
    {
        for (int i = 0; i < _figuresCount; i++)
        {
            if (_figures[i].IsOnPlayGround()) { return false; }
        }
        return true;
    }

    protected FigureScript ProvideFirstFigureFromCandidates()
    {
        for (int i = 0; i < _figuresCount; i++)
        {
            FigureScript figure = _movingCandidates[i];
            if (figure != null)
            {
                return figure;
            }
        }
        return null;
    }

    /// <summary>
    /// A home figure with exactly six points is placed on the start pad; any other figure receives
    /// the points to walk. A null figure is ignored and leaves the candidate count unchanged, so
    /// the move can be retried.
    /// </summary>
    public void MoveFigure(FigureScript figure)
    {
        if (figure != null)
        {
            if (figure.IsAtHome() && _actionPoints == 6)
            {
                figure.SetOnStart();
            }
            else
            {
                figure.SetActionPoints(_actionPoints);
            }
            _movingCandidatesCount = 0;
        }
    }

    protected void TryToChangeState()
    {
        // Waits until the moved figure has stopped; _selectedFigure is expected to have been set
        // by a prior MoveFigure.
        if (_state == PlayerState.Playing && !IsSelectedFigureMoving())
        {
            if (_selectedFigure.TryProvideAdditionalTurn())
            {
                // An additional turn restarts the turn fully, which also resets the six counter.
                StartTurn();
            }
            else if (_actionPoints == 6 && _diceSixCount >= 1 && _diceSixCount < 3 && _dice.IsDiceRollFinished())
            {
                // Reached with a six and one or two sixes so far, once the dice animation has
                // settled; clearing the points re-enables CanRollDice. Example: rolls 6, 6 keep
                // rolling, and a third 6 is caught in the DiceRolling branch below.
                _actionPoints = 0;
                _state = PlayerState.DiceRolling;
            }
            else
            {
                _state = PlayerState.Idle;
            }
        }
        else if (_state == PlayerState.DiceRolling && _dice.IsDiceRollFinished() && _actionPoints > 0)
        {
            // Leaves DiceRolling only after the dice animation finished and a roll was stored; a
            // third six in one turn goes straight to Idle, and a roll with no legal move also ends
            // the turn.
            _state = PlayerState.Playing;
            if (_diceSixCount == 3)
            {
                _state = PlayerState.Idle;
            }
            else
            {
                _movingCandidatesCount = UpdateMovingCandidates();
                if (_movingCandidatesCount == 0)
                {
                    _state = PlayerState.Idle;
                }
            }
        }
    }

    #region Update moving candidates + helpers

    /// <summary>
    /// Rebuilds the candidate array from scratch and returns how many slots hold a figure; the
    /// caller keeps that count in _movingCandidatesCount.
    /// </summary>
    protected int UpdateMovingCandidates()
    {
        int movingCandidatesCount = 0;
        ClearMovingCandidates();

        for (int figureIndex = 0; figureIndex < _figuresCount; figureIndex++)
        {
            FigureScript figure = _figures[figureIndex];
            if (IsFigureMovingCandidate(figure, figureIndex))
            {
                _movingCandidates[figureIndex] = figure;
                movingCandidatesCount++;
            }
            else
            {
                _movingCandidates[figureIndex] = null;
            }
        }
        return movingCandidatesCount;
    }

    protected void ClearMovingCandidates()
    {
        for (int i = 0; i < _figuresCount; i++)
        {
            _movingCandidates[i] = null;
        }
    }

    /// <summary>
    /// Example on the board: PathIndex 37 with 4 points targets 41, which fails when the path has
    /// 41 pads or fewer. The target also fails when another own figure on the board already has
    /// that PathIndex; figures at home are skipped in that comparison.
    /// </summary>
    protected bool IsFigureMovingCandidate(FigureScript figure, int figureIndex)
    {
        if (figure.IsOnPlayGround())
        {
            int actualFigurePath = figure.PathIndex + _actionPoints;
            if (actualFigurePath >= _figuresPath.Length) { return false; }

            //check, if there is some other friendly figure
            for (int i = 0; i < _figuresCount; i++)
            {
                FigureScript anotherFigure = _figures[i];
                if (figureIndex == i || anotherFigure.IsAtHome()) { continue; }
                if (actualFigurePath == anotherFigure.PathIndex) { return false; }
            }
            return true;
        }
        else if (_actionPoints == 6 && figure.IsAtHome()) //and not on play ground
        {
            //check if no friendly figures is on start pad
            for (int i = 0; i < _figuresCount; i++)
            {
                // A home figure may enter only on a six, and only if no other own figure on the
                // board is still on the start pad.
                FigureScript anotherFigure = _figures[i];
                if (figureIndex != i && anotherFigure.IsOnPlayGround() && anotherFigure.IsOnStartPad())
                { return false; }
            }
            return true;
        }
        return false;
    }

    #endregion Update moving candidates + helpers

    /// <summary>
    /// Restarts the figures' idle substates and clears the turn counters; _selectedFigure keeps its
    /// value until the next StartTurn.
    /// </summary>
    public void EndTurn()
    {
        PlayIdleSubstateForAllFigures(true);
        _state = PlayerState.Idle;
        _diceSixCount = 0;
        _actionPoints = 0;
        _movingCandidatesCount = 0;
    }
    #endregion Actions
    #endregion Turn methods
}
