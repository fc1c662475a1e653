/*
 * Dice that picks its number as soon as it is rolled and then animates: it rises MaxTop above its
 * start, falls back and is turned to show the chosen face. Roll and
 * RollMultipleTimesAndAnimateOnce return the number at once. IsDiceRollFinished stays false until
 * Update has finished the animation and returned to WaitingToRoll. Input is disabled on every
 * rolling frame and enabled again when the roll lands.
 */
using UnityEngine;

public class DiceScript : MonoBehaviour
{
    private const float MaxTop = 0.5f;
    private const int SieveLength = 6;
    private const string AnimRollParam = "Roll";
    private const string AnimBeatParam = "Beat";

    #region Pubbs
    public GameObject diceRawModel;
    public Material[] materials;
    public float upSpeed = 4.0f;
    public float downSpeed = 5.0f;
    #endregion Pubbs

    private enum MovingDirection
    {
        Up,
        Down
    }

    private enum State
    {
        WaitingToRoll,
        Rolling,
        RollFinished
    }

    private string _diceTag;

    private Transform _transform;

    private int _diceNumber;
    /// <summary>
    /// Six random draws made on each Roll; the result is one of them, picked at random.
    /// </summary>
    private int[] _sieve;

    private Vector3 _startPosition;
    private Vector3 _upMaxPosition;
    MovingDirection movDir;
    State _state;

    Animator _animator;

    int _rollHash = Animator.StringToHash(AnimRollParam);
    int _beatHash = Animator.StringToHash(AnimBeatParam);

    public string DiceTag
    {
        get { return _diceTag; }
    }

    void Awake()
    {
        _sieve = new int[SieveLength];

        _startPosition = transform.position;

        _upMaxPosition = new Vector3(transform.position.x,
                            transform.position.y + MaxTop,
                            transform.position.z);

		_animator = diceRawModel.GetComponentInChildren<Animator>();
        _animator.speed = 1.0f;

        _transform = transform;
        _diceTag = _transform.tag;

        _state = State.WaitingToRoll;
        _diceNumber = 2;
    }

    private void InitSieve()
    {
        for (int i = 0; i < SieveLength; i++)
        {
            _sieve[i] = 0;
        }
    }

    void Update()
    {
        if (_state == State.Rolling)
        {
            InputManager.Disable();
            if (movDir == MovingDirection.Up)
            {
                float moveSpeed = (upSpeed) * Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, _upMaxPosition, moveSpeed);

                // MoveTowards never overshoots, so exact equality is reached and the direction
                // flips at the top.
                if (transform.position == _upMaxPosition)
                {
                    movDir = MovingDirection.Down;
                }
            }
            else if (movDir == MovingDirection.Down)
            {
                float moveSpeed = downSpeed * Time.deltaTime;
                transform.position = Vector3.MoveTowards(transform.position, _startPosition, moveSpeed);

                if (transform.position == _startPosition)
                {
                    // Landing also clears the beat flag set by StartBeating.
                    _animator.SetBool(_beatHash, false);
                    _animator.SetBool(_rollHash, false);
                    _state = State.RollFinished;
                }
            }
        }  

        // Runs in the same frame as the landing; the switch turns the model to show _diceNumber,
        // and the dice then accepts the next roll.
        if (_state == State.RollFinished)
        {
            switch (_diceNumber)
            {
                case 1:
                    _transform.localEulerAngles = new Vector3(0, 45, 0);
                    break;
                case 2:
                    _transform.localEulerAngles = new Vector3(0, 45, 90);
                    break;
                case 3:
                    _transform.localEulerAngles = new Vector3(0, 45, 270);
                    break;
                case 4:
                    _transform.localEulerAngles = new Vector3(90, 135, 0);
                    break;
                case 5:
                    _transform.localEulerAngles = new Vector3(270, 135, 0);
                    break;
                case 6:
                    _transform.localEulerAngles = new Vector3(0, 135, 180);
                    break;
            }

            _state = State.WaitingToRoll;
            InputManager.Enable();
        }
    }

    #region Interface

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so each draw is 1 to 6 and the chosen
    /// index is 0 to 5.
    /// </summary>
    public int Roll()
    {
        InitSieve();
        _state = State.Rolling;
        movDir = MovingDirection.Up;
		_animator.SetBool(_rollHash, true);

        for (int i = 0; i < SieveLength; i++)
        {
            _sieve[i] = Random.Range(1, 7);
        }

        int index = Random.Range(0, SieveLength);
        _diceNumber = _sieve[index];

        return _diceNumber;
    }

    /// <summary>
    /// All rollCount draws are made; if any equals designedNumber that number is the result,
    /// otherwise the last draw is. Example with designed 6: draws 2, 6, 4 give 6, and draws 2, 3, 4
    /// give 4.
    /// </summary>
    public int RollMultipleTimesAndAnimateOnce(int rollCount, int designedNumber)
    {
        _diceNumber = 0;
        int rolledNumber = 0;
        for (int i = 0; i < rollCount; i++)
        {
            rolledNumber = Random.Range(1, 7);
            if (rolledNumber == designedNumber)
            {
                _diceNumber = rolledNumber;
            }
        }

        if (_diceNumber == 0)
        {
            _diceNumber = rolledNumber;
        }

        _state = State.Rolling;
        movDir = MovingDirection.Up;
		_animator.SetBool(_rollHash, true);

        return _diceNumber;
    }

    public void SetColorForPlayer(int playerId)
    {
        // materials needs an entry for every player id passed in.
        diceRawModel.renderer.material = materials[playerId];
    }

    public bool IsDiceRollFinished()
    {
        // Turns true only after the landing frame has set the face.
        return _state == State.WaitingToRoll;
    }

    public void StartBeating()
    {
        _animator.SetBool(_beatHash, true);
    }
    #endregion Interface
}
