/*
 * Human player driven by taps. A tap on the dice collider rolls, a single candidate moves by
 * itself, and with several candidates their pointers are shown until a tap hits one of this
 * player's figures. When no action remains, the base state is advanced. Once it reaches Idle,
 * input is disabled and a one-second pause keeps IsPlaying true before the turn is seen as over.
 */
using UnityEngine;

public class Player : AbstractPlayer
{
    private const float MaxWaitTime = 1.0f;

    private float _elapsedWaitTime;
    private bool _isWaiting;
    /// <summary>
    /// Set when Idle is reached, so the state change and pause start only once per turn; cleared in
    /// StartTurn.
    /// </summary>
    private bool _isWaitingForEndOfTurn;

    public Player(Transform[] figures, Transform[] path, string name, DiceScript dice)
        : base(figures, path, name, dice) { }

    #region TurnMethods
    public override void StartTurn()
    {
        // Starts the dice beat animation as a prompt to roll.
        Dice.StartBeating();
        base.StartTurn();
        InputManager.Enable();
        _isWaiting = false;
        _isWaitingForEndOfTurn = false;
    }

    public override bool IsPlaying()
    {
        return _isWaiting || base.IsPlaying();
    }

    #region MakeActions

    public override void MakeAction()
    {
        if (_isWaiting)
        {
            UpdateWaitTime();
        }
        if (CanRollDice() && InputManager.IsInputPressed(0))
        {
            // The raycast reaches 10 units, and only a hit on a collider tagged like the dice
            // rolls it.
            RaycastHit hit = InputManager.DoRaycastFromInputToWorld(0, 10f);
            Collider hitCollider = hit.collider;
            if (CompareColliderWithTag(hitCollider, Dice.DiceTag))
            {
                ActionPoints = RollDice();
            }
        }
        else if (CanMoveFiguresOnPlayGround())
        {
            if (CanMoveSingleFigureOnPlayground())
            {
                SelectedFigure = ProvideFirstFigureFromCandidates();
                MoveFigure(SelectedFigure);
            }
            else
            {
                MarkAllMovingCandidates(true);
                if (InputManager.IsInputPressed(0))
                {
                    // Every hit along the ray is checked, so a figure behind another collider can
                    // still be picked; the first hit with this player's figure tag is used.
                    RaycastHit[] hits = InputManager.DoRaycastAllFromInputToWorld(0, 10f);
                    for (int i = 0; i < hits.Length; i++)
                    {
                        Collider hitCollider = hits[i].collider;
                        if (CompareColliderWithTag(hitCollider, PlayerFigureTag))
                        {
                            // A tapped own figure that is not a candidate yields null, which
                            // MoveFigure ignores; the candidate count stays, so the pointers are
                            // shown again on the next call.
                            SelectedFigure = ProvideFigureFromCandidates(hitCollider);
                            MarkAllMovingCandidates(false);
                            MoveFigure(SelectedFigure);
                            break;
                        }
                    }
                }
            }
        }
        else if (!_isWaiting && !_isWaitingForEndOfTurn)
        {
            TryToChangeState();
            if (State == PlayerState.Idle)
            {
                InputManager.Disable();
                StartWait();
                _isWaitingForEndOfTurn = true;
            }
            else if (State == PlayerState.DiceRolling)
            {
                // After a six the state is DiceRolling again, so the dice is prompted to beat.
                Dice.StartBeating();
            }
        }
    }

    private void StartWait()
    {
        _isWaiting = true;
        _elapsedWaitTime = 0f;
    }

    private void UpdateWaitTime()
    {
        if (_isWaiting && _elapsedWaitTime < MaxWaitTime)
        {
            _elapsedWaitTime += Time.deltaTime;
        }
        else if (_isWaiting && _elapsedWaitTime >= MaxWaitTime)
        {
            _isWaiting = false;
        }
    }

    #region MakeActions

    private bool CompareColliderWithTag(Collider hitCollider, string tag)
    {
        if (hitCollider != null)
        {
            Transform hit = hitCollider.transform;
            return hit.CompareTag(tag);
        }
        return false;
    }

    private FigureScript ProvideFigureFromCandidates(Collider rayHitCollider)
    {
        // Figures are matched to the hit by the collider transform's name.
        string name = rayHitCollider.transform.name;
        for (int i = 0; i < FiguresCount; i++)
        {
            FigureScript figure = MovingCandidates[i];
            if (figure != null && figure.Name.Equals(name))
            {
                return figure;
            }
        }
        return null;
    }

    private void MarkAllMovingCandidates(bool isActive)
    {
        for (int i = 0; i < MovingCandidates.Length; i++)
        {
            FigureScript figure = MovingCandidates[i];
            if (figure != null)
            {
                figure.pointer.SetActive(isActive);
            }
        }
    }

    #endregion MakeActions
    #endregion MakeActions
    #endregion TurnMethods
}
