/*
 * Computer-controlled player that decides on its own, pausing 1.25 seconds of frame time after
 * each turn start and after every roll or move so the dice and figures can be watched. Each
 * MakeAction call first advances the pause, then rolls, moves the single candidate, brings a
 * figure in from home, or scores every candidate and moves the highest. When no action is possible
 * and no pause runs, it lets the base class advance the turn state. Scores are sums of the weights
 * below, with random terms so that equal situations can play out differently.
 */
using UnityEngine;

public class BotPlayer : AbstractPlayer
{
    /// <summary>
    /// The priority weights below are added together per candidate; the highest total wins, and
    /// totals of 0 or less never beat InitialPriority.
    /// </summary>
    private const int InitialPriority = 0;
    private const int LastPadIndex = 39;
    private const int MaxActionPoints = 6;
    private const float MaxWaitTime = 1.25f;
    private const int CanMakeToFinishPriority = 280;
    private const int KickingPriority = 200;
    private const int PutFigureOnStartPriority = 120;
    private const int ClosestToFinishPriority = 80;
    private const int EndangeredFigurePrioirity = 100;
    private const int NotEndangeredFigurePriority = 10;
    private const int FigureHeadingTowardsSafeSpotPriority = 70;
    private const int FigureHeadingTowardsDangerPriority = 50;

    private int[] _priorityList;
    /// <summary>
    /// Player id handed to FigureMap so its lookups skip this player's own figures.
    /// </summary>
    private int _id;
    private float _elapsedWaitTime;
    private bool _isWaiting;

    public BotPlayer(int playerManagerId, Transform[] figures, Transform[] figuresPath,
        string playerName, DiceScript dice)
        : base(figures, figuresPath, playerName, dice)
    {
        _id = playerManagerId;
        _priorityList = new int[FiguresCount];
        InitPriorities();
    }

    private void InitPriorities()
    {
        for (int i = 0; i < FiguresCount; i++)
        {
            _priorityList[i] = InitialPriority;
        }
    }

    public override bool IsPlaying()
    {
        // A running pause counts as playing, so the turn is not seen as over while the bot waits
        // after its last step.
        return _isWaiting || base.IsPlaying();
    }

    #region TurnMethods

    public override void StartTurn()
    {
        base.StartTurn();
        // Delays the first roll of every turn, including additional turns started from
        // TryToChangeState.
        StartWait();
    }

    #region CanMakeActions
    public override bool CanMakeAction()
    {
        // The dice must also have settled, so no roll or move is decided while the previous roll
        // is still animating.
        return !_isWaiting && Dice.IsDiceRollFinished() && base.CanMakeAction();
    }

    #endregion CanMakeActions

    #region MakeActions
    public override void MakeAction()
    {
        UpdateWaitTime();
        if (CanMakeAction())
        {
            if (CanRollDice())
            {
                ActionPoints = RollDice();
                StartWait();
            }
            else if (CanMoveFiguresOnPlayGround())
            {
                if (CanMoveSingleFigureOnPlayground())
                {
                    SelectedFigure = ProvideFirstFigureFromCandidates();
                    MoveFigure(SelectedFigure);
                    StartWait();
                }
                else
                {
                    int figuresOnPlaygroundCount = ProvideMovingCandidatesOnPlaygroundCount();
                    // If no candidate is on the board and a six was rolled, the candidates are
                    // home figures, so the first home figure is taken without scoring.
                    if (figuresOnPlaygroundCount == 0 && ActionPoints == MaxActionPoints)
                    {
                        SelectedFigure = ProvideFirstFigureFromHome();
                        MoveFigure(SelectedFigure);
                        StartWait();
                    }
                    else
                    {
                        InitPriorities();
                        SelectedFigure = SelectFigureWithHighestPriority(figuresOnPlaygroundCount);
                        MoveFigure(SelectedFigure);
                        StartWait();
                    }
                }
            }
        }
        else if (!_isWaiting)
        {
            // Only tried after the pause ends, so each state change follows the visible wait.
            TryToChangeState();
        }
    }

    #region MakeActions

    private void StartWait()
    {
        _isWaiting = true;
        _elapsedWaitTime = 0f;
    }

    private void UpdateWaitTime()
    {
        // Wait ends on the first frame that reaches MaxWaitTime.
        if (_isWaiting && _elapsedWaitTime < MaxWaitTime)
        {
            _elapsedWaitTime += Time.deltaTime;
        }
        else if (_isWaiting && _elapsedWaitTime >= MaxWaitTime)
        {
            _isWaiting = false;
        }
    }
    #endregion MakeActions

    #region MakeTurnDecision
    /// <summary>
    /// Counts candidates that are on the board with a PathIndex below 40; home candidates are not
    /// counted.
    /// </summary>
    private int ProvideMovingCandidatesOnPlaygroundCount()
    {
        int figuresOnPlaygroundCount = 0;
        for (int i = 0; i < MovingCandidates.Length; i++)
        {
            if (MovingCandidates[i] != null && MovingCandidates[i].IsOnPlayGround() &&
                MovingCandidates[i].PathIndex < 40)
            {
                figuresOnPlaygroundCount++;
            }
        }
        return figuresOnPlaygroundCount;
    }

    private FigureScript ProvideFirstFigureFromHome()
    {
        for (int i = 0; i < FiguresCount; i++)
        {
            if (Figures[i].IsAtHome())
            {
                return Figures[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The strict comparison means a tie keeps the earlier figure. If no candidate scores above 0,
    /// the last non-null candidate scanned is returned and an error is logged.
    /// </summary>
    private FigureScript SelectFigureWithHighestPriority(int figuresOnPlaygroundCount)
    {
        FigureScript figure = null;
        FigureScript figureWithHighestPriority = null;
        int highestPriority = InitialPriority;

        for (int i = 0; i < FiguresCount; i++)
        {
            if (MovingCandidates[i] != null)
            {
                figure = MovingCandidates[i];
                int priority = ComputePrioirtyForFigure(figure, i, figuresOnPlaygroundCount);

                if (highestPriority < priority)
                {
                    highestPriority = priority;
                    figureWithHighestPriority = figure;
                }
            }
        }

        if (figureWithHighestPriority == null)
        {
            Debug.LogError("Unable to resolve figure with highest priority! Returning last moving candidate " + figure.Name);
            return figure;
        }

        return figureWithHighestPriority;
    }

    /// <summary>
    /// Example for a home figure on a six, with one figure already on the board, no enemy on the
    /// first path pad and none behind: 120 + random 30..49 + 10 gives 160 to 179. A board figure at
    /// PathIndex 37 with 3 points reaches 40, past LastPadIndex, and gets 280 before the remaining
    /// terms.
    /// </summary>
    private int ComputePrioirtyForFigure(FigureScript figure, int figureIndex, int figuresOnPlaygroundCount)
    {
        int priority = 0;
        bool figureCandidateIsAtHome = false;
        // A PathIndex of int.MaxValue is replaced by 0 for the danger checks below.
        int figurePathIndex = figure.PathIndex != int.MaxValue ? figure.PathIndex : 0;

        //can move beyond the finish
        if (figure.PathIndex + ActionPoints > LastPadIndex && figure.PathIndex < 40)
        {
            priority += CanMakeToFinishPriority;
        }

        if (IsInKickingPosition(figure))
        {
            priority += KickingPriority;
        }

        // Bonus for entering when a figure is already on the board and a six was rolled.
        if (!figure.IsOnPlayGround() && figuresOnPlaygroundCount >= 1 && ActionPoints == MaxActionPoints)
        {
            priority += PutFigureOnStartPriority;
            figureCandidateIsAtHome = true;
        }

        if (IsFigureClosestToFinish(figure, figureIndex))
        {
            priority += ClosestToFinishPriority;
        }

        if (figureCandidateIsAtHome)
        {
            if (IsFigureEndangered(figure, figurePathIndex))
            {
                // Random.Range(0, 100) is below 25 in a quarter of draws, giving +50, and
                // otherwise -50.
                int randomInt = Random.Range(0, EndangeredFigurePrioirity);
                if (randomInt < 25)
                {
                    priority += FigureHeadingTowardsDangerPriority;
                }
                else
                {
                    priority -= FigureHeadingTowardsDangerPriority;
                }
            }
            else
            {
                if (figuresOnPlaygroundCount >= 1)
                {
                    if (figuresOnPlaygroundCount == 1)
                    {
                        // Random.Range with int bounds excludes the upper bound, so this adds 30
                        // to 49, and the branch below adds 10 to 44.
                        priority += Random.Range(30, FigureHeadingTowardsDangerPriority);
                    }
                    else
                    {
                        priority += Random.Range(NotEndangeredFigurePriority, 45);
                    }
                }
                priority += NotEndangeredFigurePriority;
            }
        }
        else
        {
            if (IsFigureEndangered(figure, figurePathIndex))
            {
                // A board figure with an enemy on the five pads behind it gets a bonus, which
                // favours moving it away.
                priority += EndangeredFigurePrioirity;
            }
            else
            {
                priority += NotEndangeredFigurePriority;
            }

            // If the landing area is endangered, the same one-in-four draw as above decides
            // between +50 and -50.
            if (IsFigureHeadingTowardsSafeSpot(figure, figurePathIndex))
            {
                priority += FigureHeadingTowardsSafeSpotPriority;
            }
            else
            {
                int randomInt = Random.Range(0, EndangeredFigurePrioirity);
                if (randomInt < 25)
                {
                    priority += FigureHeadingTowardsDangerPriority;
                }
                else
                {
                    priority -= FigureHeadingTowardsDangerPriority;
                }
            }
        }
        return priority;
    }

    /// <summary>
    /// For a home figure on a six the first pad of the path is checked, otherwise the pad at
    /// PathIndex plus the points; any other player's figure found there counts.
    /// </summary>
    private bool IsInKickingPosition(FigureScript figure)
    {
        FigureScript kickingFigure = null;
        if (figure.IsAtHome() && ActionPoints == MaxActionPoints)
        {
            kickingFigure = FigureMap.ProvideFigureOccupyingPad(_id, FiguresPath[0]);
            if (kickingFigure != null) { return true; }
        }
        else
        {
            kickingFigure = FigureMap.ProvideFigureOccupyingPad(_id, FiguresPath[figure.PathIndex + ActionPoints]);
            if (kickingFigure != null) { return true; }
        }
        return false;
    }

    /// <summary>
    /// True when no other on-board candidate with PathIndex below 40 is further along; equal
    /// PathIndex values do not disqualify, and home figures never count as closest.
    /// </summary>
    private bool IsFigureClosestToFinish(FigureScript figure, int figureIndex)
    {
        if (figure.IsAtHome()) { return false; }
        for (int i = 0; i < FiguresCount; i++)
        {
            if (figureIndex != i && MovingCandidates[i] != null && MovingCandidates[i].IsOnPlayGround() &&
                MovingCandidates[i].PathIndex < 40 && MovingCandidates[i].PathIndex > figure.PathIndex)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Looks for another player's figure on the five pads directly behind the given index. Example:
    /// index 10 checks pads 5 to 9.
    /// </summary>
    private bool IsFigureEndangered(FigureScript figure, int actualFigurePathIndex)
    {
        //computing figure pathIndex based on danger zones
        int dangerZonesStartIndex = actualFigurePathIndex - 5;
        if (dangerZonesStartIndex < 0)
        {
            // Example: index 2 gives a start of -3, wrapped to 37; pads 37..39 are checked, then
            // pads from 0 up to the index minus 1.
            dangerZonesStartIndex += LastPadIndex + 1;
            for (int i = dangerZonesStartIndex; i <= LastPadIndex; i++)
            {
                FigureScript enemyFigure = FigureMap.ProvideFigureOccupyingPad(_id, FiguresPath[i]);
                if (enemyFigure != null && !enemyFigure.CompareTag(figure.tag))
                {
                    return true;
                }
            }
            for (int j = 0; j < actualFigurePathIndex; j++)
            {
                FigureScript enemyFigure = FigureMap.ProvideFigureOccupyingPad(_id, FiguresPath[j]);
                if (enemyFigure != null && !enemyFigure.CompareTag(figure.tag))
                {
                    return true;
                }
            }
        }
        else
        {
            for (int i = dangerZonesStartIndex; i < actualFigurePathIndex; i++)
            {
                FigureScript enemyFigure = FigureMap.ProvideFigureOccupyingPad(_id, FiguresPath[i]);
                if (enemyFigure != null)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private bool IsFigureHeadingTowardsSafeSpot(FigureScript figure, int figurePathIndex)
    {
        int moveingFigureNextPathIndex = figurePathIndex + (ActionPoints - 1);
        // Example: PathIndex 20 with 4 points gives 23, so pads 18 to 22 are scanned; an index
        // past LastPadIndex counts as not endangered without a scan.
        return moveingFigureNextPathIndex > LastPadIndex || !IsFigureEndangered(figure, moveingFigureNextPathIndex);
    }
    #endregion MakeTurnDecision
    #endregion MakeActions
    #endregion TurnMethods
}
