/*
 * Drives one player's bar in the players UI. Initialize binds the bar to a player id, writes the
 * name into the "Name" child and shows the first counter sprite in the "FiguresInFinish" child.
 * HighlightInfo and UnhighlightInfo fire Animator triggers and track the highlighted state.
 * UpdateScore swaps the counter sprite to match a finished-figures count.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerInfoScript : MonoBehaviour {

    public int PlayerId
    {
        get { return _playerId; }
    }

    public bool IsHighlighted
    {
        get { return _isHighlighted; }
    }

    private Animator _animator;
    private Transform _transform;
    private Sprite[] _counterSprites;
    private Image _figuresCountImage;
    private int _playerId;

    private bool _isHighlighted = false;

    /// <summary>
    /// Trigger hashes are computed once per instance from the parameter names below, so SetTrigger
    /// avoids a string lookup each call.
    /// </summary>
    private int _highlightHash = Animator.StringToHash(AnimHighlightParam);
    private int _UnhighlightHash = Animator.StringToHash(AnimUnhighlightParam);
    private const string AnimHighlightParam = "Highlight";
    private const string AnimUnhighlightParam = "Unhighlight";

    private void Awake()
    {
        TryInitAnimator();
    }

    public void Initialize(int playerId, string playerName, Sprite[] playerCounterSprites)
    {
        // Initialize must run before UpdateScore, because it resolves the image and the sprite set
        // that UpdateScore uses.
        _transform = transform;
        _playerId = playerId;
        Text nameText = ResolveTextName();
        _figuresCountImage = ResolveFiguresInFinishImage();

        nameText.text = playerName;
        _counterSprites = playerCounterSprites;
        // The sprite set is indexed by finished-figure count, starting at zero.
        _figuresCountImage.sprite = _counterSprites[0];

        _isHighlighted = false;
    }

    private Text ResolveTextName()
    {
        // Only direct children are searched by name. The first match's Text, found on it or its
        // children, is used.
        foreach (Transform child in _transform)
        {
            if (child.name.Equals("Name"))
            {
                return child.GetComponentInChildren<Text>();
            }
        }

        throw new System.ArgumentException("Unable to Resolve UI Text element \"Name\" from " + _transform.name);
    }

    private Image ResolveFiguresInFinishImage()
    {
        foreach (Transform child in _transform)
        {
            if (child.name.Equals("FiguresInFinish"))
            {
                return child.GetComponentInChildren<Image>();
            }
        }

        throw new System.ArgumentException("Unable to Resolve UI Image element \"FiguresInFinish\" from " + _transform.name);
    }

    public void HighlightInfo()
    {
        // Retries the Animator lookup in case Awake found none. The highlighted flag changes only
        // when an Animator exists.
        TryInitAnimator();
        if (_animator)
        {
            _animator.SetTrigger(_highlightHash);
            _isHighlighted = true;
        }
    }

    private void TryInitAnimator()
    {
        if (!_animator)
        {
            _animator = GetComponentInChildren<Animator>();
            if (!_animator)
            {
                Debug.Log("Unable to resolve Animator component from " + transform.name);
            }
        }
    }

    public void UnhighlightInfo()
    {
        // There is no lookup retry here, so without an Animator this does nothing.
        if (_animator)
        {
            _animator.SetTrigger(_UnhighlightHash);
            _isHighlighted = false;
        }
    }

    public void UpdateScore(int figuresInFinishCount)
    {
        // figuresInFinishCount indexes the sprite set directly and must lie within it.
        _figuresCountImage.sprite = _counterSprites[figuresInFinishCount];
    }
}
