using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent (typeof(Animator))]
public class FigureScript : MonoBehaviour
{
    public GameObject pointer;
    public int actionPoints;

	public float hopSpeed = 0.3707f;
	public float animationSpeed = 1f;
    public float roatationSpeed = 800f;

	const string AnimRemainingHopsParam = "Remaining Hops";
	const string AnimIdleStateIdParam = "Idle State Id";
	int _RemainingHopsHash = Animator.StringToHash (AnimRemainingHopsParam);
	int _IdleStateIdHash = Animator.StringToHash (AnimIdleStateIdParam);

	Animator _animator; // Animation system
	Transform _transform; // Transformation component
    AudioSource _audioSource;

    const int FigureStartPadIndex = 0;
    const int LastPadOnPathIndex = 39;
    const string PlayGroundTagName = "PlayGround";

    string _name; // Figure parent object name
    string _tag; // Figure parent object tag
    PlayerManagerScript _playerManager;
	Transform[] _path; // Path related array of host figures
    /// <summary>
    /// int.MaxValue marks a figure that is not on the path. Any comparison that adds hops to it
    /// overflows, so callers check IsOnPlayGround first.
    /// </summary>
    int _pathIndex = int.MaxValue; // Path index value for undefined state
	int _remainingHops; // Remaining hops for whole step
    int _idleStateId; // Modify this number to choose a substate animation from available waiting states (parameter in idle mode)

	int _animationStartEventCount; // Used to perform single hop effect
	int _animationEndEventCount; // Used to perform single hop end effect

    Vector3 _startPosition;
    Quaternion _startRotation;
    Quaternion _lookRotation; // Rotation target

    Emplacement _emplacement; // Figure location
	State _state; // Figure internal state

    Transform _currentOccupiedPad; // Transform of the pad the figures is currently standing on.

    FigureScript _figureToKick; // Marks a figure found as a potential kick candidate

    public AudioClip jumpSound;
    public AudioClip laughSound;
    bool _canLaugh;
    public AudioClip finishSound;

    float _volLowRange = .5f;
    float _volHighRange = 1f;

    bool _isInFinishForFirstTime = true;
    bool _playSubstate = true;

    public Transform CurrentOccupiedPad
    {
        get
        {
            return _currentOccupiedPad;
        }
    }

    // Called from PlayerManager.Create()
    public void Create (PlayerManagerScript parent)
	{
        _playerManager = parent;

		// Get path to follow
		_path = _playerManager.FiguresPath;
        _pathIndex = int.MaxValue; // Path index value for undefined state
	}

    void TryToInitializeAnimatorComponent()
    {
        if (_animator == null)
        {
            Debug.Log("Animator not found during Awake. Second attempt...");
            _animator = GetComponentInChildren<Animator>();

            if (_animator == null)
            {
                Debug.Log("Unable to find Animator in second attempt!");
            }
            else
            {
                AnimatorStateInfo animationState = _animator.GetCurrentAnimatorStateInfo(0);

                if (animationState.nameHash == Animator.StringToHash("Base Layer.Idle Clean"))
                {
                    Debug.Log("Animator resolved after second attempt, Idle state is playing");
                }
                else
                {
                    Debug.Log("Animator resolved, but Idle state is not playing, current AnimatorStateInfo = " + animationState);
                }
            }
        }
    }

    // Called right after ctor
    void Awake ()
    {
        _animator = GetComponentInChildren<Animator>();

        if (_animator == null)
        {
            Debug.Log("Unable to resolve Animator from Component children during Awake phase!");
        }

        _audioSource = GetComponentInChildren<AudioSource>();

        if (_audioSource == null)
        {
            Debug.Log("Unable to resolve AudioSource from Component children during Awake phase!");
        }

        _transform = transform;
        _name = transform.name;
        _tag = transform.tag;

        _startPosition = _transform.position;
        _startRotation = _transform.rotation;

        _state = State.Idle;
        _emplacement = Emplacement.Home;
    }

    void InitFigurePosition ()
    {
        // Only the orange and blue "Figure1" pieces are placed on the board. Orange goes to pad 31
        // facing pad 32; all other pieces keep their home position.
        if (_transform.CompareTag("OrangeFigure") && transform.name.Equals("Figure1"))
        {
            _pathIndex = 31;
            _transform.position = _path[_pathIndex].position;

            var lookTarget = (_path[_pathIndex + 1].position - _transform.position).normalized;
            _transform.rotation = Quaternion.LookRotation(lookTarget);

            _currentOccupiedPad = _path[_pathIndex];
            _emplacement = Emplacement.PlayGround;
        }
        else if (_transform.CompareTag("BlueFigure") && transform.name.Equals("Figure1"))
        {
            SetOnStart();
        }
    }

    public string Name
    {
        get { return _name; }
    }

    public string Tag
    {
        get { return _tag; }
    }

    public int PathIndex
    {
        get
        {
            return _pathIndex;
        }
    }

    public bool IsAtHome()
    {
        return _emplacement == Emplacement.Home;
    }

    public bool IsOnPlayGround()
    {
        return _emplacement == Emplacement.PlayGround;
    }

    public bool IsInFinish()
    {
        return _emplacement == Emplacement.Finish;
    }

    public bool IsOnStartPad()
    {
        return _pathIndex == FigureStartPadIndex;
    }
    
    // Set the number of hops 
    public void SetActionPoints(int actionPoints)
	{
		this.actionPoints = actionPoints;
		_remainingHops = actionPoints;

        // Look ahead for figure to kick
        if (actionPoints > 0 && _pathIndex + _remainingHops < _path.Length)
        {
            // The kick candidate is the figure on the landing pad, found before hopping starts.
            // Intermediate pads are not checked.
            var figureToKick = FigureMap.ProvideFigureOccupyingPad(_playerManager.PlayerId, _path[_pathIndex + actionPoints]);

            // A previous candidate is kept when no figure is found. It is only cleared by
            // TryProvideAdditionalTurn.
            if (figureToKick != null)
            {
                _figureToKick = figureToKick;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (_state == State.Idle && CanStartHopping())
        {
            StartHopping();
        }
        else if (_state == State.Kicked)
        {
            MoveDown();
        }
        else if (_state == State.Hopping)
        {
            UpdatePosition();
        }
    }

    #region Move Functionality

    // Triggers hopping if there are legal steps and the figure is on the playground.
    bool CanStartHopping()
    {
        if (IsOnPlayGround() && _remainingHops > 0 && _pathIndex + _remainingHops < _path.Length)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // START Hope
    void StartHopping()
    {
        _state = State.Hopping;

        // Update (Remaining Hops) parameter
        _animator.SetInteger(_RemainingHopsHash, _remainingHops);

        if (_playerManager.IsHuman())
        {
            // Input stays off until the move ends in AnimationEnd.
            InputManager.Disable(); // Needed because this object is reused from one player state to another.
        }
    }

    // START: Kicked Figure related functionality
    void MoveDown()
    {
        // The figure sinks until y drops below -0.25 and then jumps home. At hopSpeed 0.3707 it
        // falls about 1.48 units per second.
        if (_transform.position.y > -0.25f)
        {
            _transform.Translate(-Vector3.up * 4f * hopSpeed * Time.deltaTime);
        }
        else
        {
            ReturnHome();
        }
    }
    // END: Kicked Figure related functionality

    // Make the actual transform/position change & rotation for each jump
    void UpdatePosition()
	{
		// Interpolate rotation till it has reached the target
		if (_transform.rotation != _lookRotation)
		{
			float step = roatationSpeed * Time.deltaTime;
			_transform.rotation = Quaternion.RotateTowards(transform.rotation, _lookRotation, step);
		}

		// Move forward on hop transition
		Vector3 position = _transform.position + (_transform.forward * hopSpeed * Time.deltaTime);
		_transform.position = position;
	}

	void StopHopping()
	{
		_state = State.Idle;
    }

    // Resume hopping with the next skip if exists
    // The starting animation is triggereted when hopping is initialized
    // It is also triggered by the end hopping event
    void AnimationStart()
	{
	    // Condition - there are remaining hops, continue hopping, but count time intervals
	    // One single hop happens in the time between the first and second AnimationStart event
		if (_remainingHops > 0)
		{
			// AnimationStart also fires at the end of each hop, so the counter lets only the first
			// event in a chain advance the figure; AnimationEnd resets it to zero.
			_animationStartEventCount++;
			if (_animationStartEventCount == 1)
			{
				_state = State.Hopping;

				// Decrease Hop counter
				_remainingHops--;
				_pathIndex++;

				// Update (Remaining Hops) parameter
			    if (_remainingHops > 0)
			    {
			        _animator.SetInteger(_RemainingHopsHash, _remainingHops);
                }

				// Turn to look in the movement direction
				var lookTarget = (_path[_pathIndex].position - _transform.position).normalized;

				// Save preferred rotation angle
				_lookRotation = Quaternion.LookRotation(lookTarget);

				// Reset AnimationEnd events counter
				_animationEndEventCount = 0;

                // Create unpredictable volume offset in the the path given interval. Then Adjuests level based on current settings.
                float volume = UnityEngine.Random.Range(_volLowRange, _volHighRange);
                volume *= GameControlScript.Control.SoundVolume;

                _audioSource.PlayOneShot(jumpSound, volume);
            }
        }
    }

	// START Kick Detection & Processing
    void StartStamping()
    {
      // Condition: A possible kick is detected and no steps are left
      if (_figureToKick != null && _remainingHops == 0)
      {
          _figureToKick.StartKickedAnimation();
          // The laugh sound waits for AnimationEnd so it plays after the landing.
          _canLaugh = true;
      }
    }

    // START Kick Animation - Executed when the figure has to reach ground level after it has been kicked 
    void StartKickedAnimation()
    {
        _state = State.Kicked;
    }
    
    void AnimationEnd()
	{
	    // Count appearance and execute end phase only at first time.
		_animationEndEventCount++;
		// Only the first end event in a chain does the work, so the finish count, the laugh and
		// the input enable each happen once per move.
		if (_animationEndEventCount == 1)
		{
	        // Restart AnimationStart event counter for the next animation chain
			_animationStartEventCount = 0;

			// END HOP if there is no more steps (called only once on last transition)
			if (_remainingHops == 0)
			{
                _animator.SetInteger(_RemainingHopsHash, _remainingHops);

				_state = State.Idle;

				// Update the map and start the next turn and mark figure as on the last pad we hopped. 
				_currentOccupiedPad = _path[_pathIndex];

                // When die hopping is over and a marker for kiking triggered the audio matches.
                if (_canLaugh)
                {
                    _audioSource.PlayOneShot(laughSound, GameControlScript.Control.SoundVolume);
                    _canLaugh = false;
                }

                // Condition: Entered on the finish end phase for the figure at frist time
                if (_pathIndex > LastPadOnPathIndex && _isInFinishForFirstTime)
                {
                    _isInFinishForFirstTime = false;

                    _audioSource.PlayOneShot(finishSound, GameControlScript.Control.SoundVolume);

                    // Mark figures in finish for HUD
                    _playerManager.IncrementFiguresInFinishCount();
                }

                if (_playerManager.IsHuman())
				{
					InputManager.Enable();
				}
			}
		}
	}

    void PlayIdleSubstate()
    {
        // The animator value is set to 0 whenever the draw lands outside 1 to 3. The stored id
        // only changes for values 1 to 3, so repeat avoidance compares against the last shown
        // substate.
        if (_playSubstate)
        {
            var previousIdleStateId = _idleStateId;
            var newIdleStateId = GenerateNonRepetitiveIdleStateId(previousIdleStateId, 0, 10);

            if (newIdleStateId > 0 && newIdleStateId < 4)
            {
                _idleStateId = newIdleStateId;
            }
            else
            {
                newIdleStateId = 0;
            }

            _animator.SetInteger(_IdleStateIdHash, newIdleStateId);
        }
    }

    int GenerateNonRepetitiveIdleStateId(int previousIdleStetId, int minRange, int maxRange)
    {
        // The maximum value is exclusive, so draws run from 0 to 9. Values 0 and 4 to 9 pass
        // through unchanged and PlayIdleSubstate maps them to 0, which shows a substate roughly 3
        // times in 10.
        var idleStateId = UnityEngine.Random.Range(minRange, maxRange);

        // Condition: In valid range (Idle3 state not included in this count)
        if (idleStateId > 0 && idleStateId < 4)
        {
            // Condition: Value is repeating
            if (previousIdleStetId == idleStateId)
            {
                // Loop in a sepparete range to find a differnt combination.
                switch (previousIdleStetId)
                {
                    case 1:
                        idleStateId = UnityEngine.Random.Range(2, 4); // Try between 2 and 3.
                        break;
                    case 2:
                        int random = UnityEngine.Random.Range(0, 100);

                        if (random < 50)
                            idleStateId = 1;
                        else
                            idleStateId = 3;

                        break;
                    case 3:
                        idleStateId = UnityEngine.Random.Range(1, 3);
                        break;
                    default:
                        break;
                }
            }
        }

        return idleStateId;
    }

    #endregion

    public void PlayIdleSubstates(bool play)
    {
        _playSubstate = play;
    }

    public void ReturnHome()
    {
        _transform.position = _startPosition;
        _transform.rotation = _startRotation;

        // Reset controling variables.
        _pathIndex = int.MaxValue; // Path index value for undefined state
        _currentOccupiedPad = null;

        _emplacement = Emplacement.Home;
        _state = State.Idle;
    }

    public void SetOnStart()
    {
        _transform.position = _path[0].position;

        // Turn to look in the movement direction
        var lookTarget = (_path[1].position - _transform.position).normalized;

        _transform.rotation = Quaternion.LookRotation(lookTarget);
        
        _pathIndex = 0; // Mark the starting pad's index.

        _currentOccupiedPad = _path[_pathIndex];
        _emplacement = Emplacement.PlayGround;

        // Check for figures on the starting point and send back home if there is.
        _figureToKick = FigureMap.ProvideFigureOccupyingPad(_playerManager.PlayerId, _path[_pathIndex]);
        if (_figureToKick != null)
        {
            _figureToKick.ReturnHome();
            _audioSource.PlayOneShot(laughSound, GameControlScript.Control.SoundVolume);
        }
    }

    public void SetFinished()
    {
       _emplacement = Emplacement.Finish; // Set Emplacement state
    }

    public bool IsMoving()
    {
        // Kicked also counts as moving, so callers wait until the figure has reached home.
        return (_state == State.Idle) ? false : true;
    }

    /// <summary>
    /// Returns true only once per kick, because the candidate is cleared here.
    /// </summary>
    internal bool TryProvideAdditionalTurn()
    {
        if (_figureToKick != null)
        {
            _figureToKick = null;
            return true;
        }
        else
        {
            return false;
        }
    }

    Transform[] ProvideSubPath(int actPosIndex, int newPathIndex)
    {
      // The sub-path covers pads after actPosIndex up to and including newPathIndex. For example,
      // 5 to 8 gives pads 6, 7 and 8. The newPathIndex value must be greater than or equal to
      // actPosIndex.
      var subPath = new Transform[newPathIndex - actPosIndex];
      var index = 0;

      for (int i = actPosIndex + 1; i < newPathIndex + 1; i++)
      {
        subPath[index] = _path[i];
        index++;
      }

      return subPath;
  }

    enum Emplacement
    {
        Home,
        PlayGround,
        Finish
    };

    enum State
    {
        Idle,        // No action
        Hopping,     // Activate hopping from one pad to the nexst one
        Kicked       // State for figure bumped during move from his current spot to the home pad.
    };
}
