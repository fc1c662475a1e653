/*
 * Turns a pivot around the vertical axis so the camera faces the active player, using four
 * rotations that Awake builds a quarter turn apart from the pivot's starting angles.
 * RotateTowardsPlayer only records the target and disables input. Update starts the interpolation,
 * and FixedUpdate advances it and enables input again once it completes. All of this is skipped
 * while the game control has the camera disabled.
 */
using UnityEngine;

public class CameraRotationScript : MonoBehaviour
{
    public Transform mainCamera;
    private Transform _transform;

    public float timeTakenDuringLerp = 0.4f;
    private bool _isCameraMoving;
    private int _destPlayerIndex;

    private Quaternion _startRotation;
    private Quaternion _endRotation;
    private float _timeStartedLerping;
    private bool _isLerping;

    private Quaternion[] _toRotations = new Quaternion[GameManagerScript.MaxPlayers];
    private float[] _toAngles = new float[GameManagerScript.MaxPlayers] { 0.0f, 90.0f, 180.0f, 270.0f };

    void Awake()
    {
        _transform = transform;
        for (int i = 0; i < GameManagerScript.MaxPlayers; i++)
        {
            // Example: index 2 gives the starting orientation turned 180 degrees about the up
            // axis.
            _toRotations[i] = Quaternion.Euler(_transform.eulerAngles + (Vector3.up * _toAngles[i]));
        }
    }
    public void InitForPlayer(int playerId)
    {
        _destPlayerIndex = playerId;
        // Snaps without interpolation, for the initial view.
        _transform.rotation = _toRotations[_destPlayerIndex];
        mainCamera.LookAt(_transform);
    }

    void Update()
    {
        if (GameControlScript.Control.IsCameraEnabled)
        {
            if (_isCameraMoving && !_isLerping)
            {
                StartLerping();
            }
        }
    }

    private void StartLerping()
    {
        _isLerping = true;
        _timeStartedLerping = Time.time;
        _startRotation = _transform.rotation;
        _endRotation = _toRotations[_destPlayerIndex];
    }

    void FixedUpdate()
    {
        if (GameControlScript.Control.IsCameraEnabled)
        {
            if (_isCameraMoving && _isLerping)
            {
                float timeSinceStarted = Time.time - _timeStartedLerping;
                // Example: 0.2 seconds after the start with the default 0.4 gives 0.5;
                // Quaternion.Lerp clamps values above 1, so the last step lands exactly on the
                // target.
                float percentageComplete = timeSinceStarted / timeTakenDuringLerp;

                _transform.rotation = Quaternion.Lerp(_startRotation, _endRotation, percentageComplete);

                if (percentageComplete >= 1.0f)
                {
                    _isLerping = false;
                    _isCameraMoving = false;
                    InputManager.Enable();
                }
            }
        }
    }

    #region Interface
    public void RotateTowardsPlayer(int destPlayerId)
    {
        if (GameControlScript.Control.IsCameraEnabled)
        {
            InputManager.Disable();
            _isCameraMoving = true;
            _destPlayerIndex = destPlayerId;
        }
    }

    public bool IsCameraMoving()
    {
        return _isCameraMoving;
    }

    public bool IsEnabled()
    {
        return GameControlScript.Control.IsCameraEnabled;
    }
    #endregion Interface
}
