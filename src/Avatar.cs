using UnityEngine;
using JalvaNor.Cobra.Core.Model;

using TMPro;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

/// <summary>
/// Bulldog missions avatar class, containing methods for avatar actions and
/// bubble management.
/// </summary>
[RequireComponent(typeof(BulldogAvatarView))]
public class Avatar : MonoBehaviour
{
    public GameObject quickChat;

    [SerializeField]
    private GameObject _upperRightMessageBox;
    [SerializeField]
    private GameObject _lowerLeftMessageBox;
    [SerializeField]
    private LocalizedUIText _upperRightMessage;
    [SerializeField]
    private LocalizedUIText _lowerLeftMessage;

    /// <summary>
    /// -1 marks "no countdown running"; Update compares against exactly -1f, so any other negative
    /// value keeps the timer counting.
    /// </summary>
    private float _totalCountDown = -1f;
    private float _countDownTimer = -1f;
    /// <summary>
    /// Seconds left at which the looping tick starts; 0 or less never starts it.
    /// </summary>
    private float _tickingSound = 0;
    /// <summary>
    /// Default time in seconds that a chat message should be visible on the GUI if no other amount of time is given.
    /// </summary>
    public float DefaultDisplayTime = 4f;

    public TextMeshProUGUI nicknameTextMesh;
    private string nickname;
    private bool quickChatEnabled = true;
    private bool quickChatIsShowing = false;

    /// <summary>
    /// Whether chat bubbles can be used.
    /// </summary>
    public bool CanTalk = true;


    private CobraPlayer cobraPlayer;

    /// <summary>
    /// Defines where speech bubbles (also called message boxes) spawn/stay.
    /// </summary>
    public enum MESSAGE_BOX_ANCHOR
    {
        /// <summary>
        /// Speech bubble is located at upper right corner relative to this Avatar.
        /// </summary>
        UPPER_RIGHT = 1,
        /// <summary>
        /// Speech bubble is located at lower left corner relative to this Avatar.
        /// </summary>
        LOWER_LEFT = 2
    };
    [SerializeField]
    private MESSAGE_BOX_ANCHOR defaultAnchor = MESSAGE_BOX_ANCHOR.UPPER_RIGHT;

    private void Awake()
    {
        // Reapplies the stored nickname so the text mesh is filled even before SetPlayer runs; a
        // null nickname shows as empty text.
        SetNickname(nickname);

        // Bubbles start at zero scale and inactive so IsTalking reports false and Say can grow
        // them from nothing.
        _upperRightMessageBox.transform.localScale = Vector3.zero;
        _upperRightMessageBox.SetActive(false);
        _lowerLeftMessageBox.transform.localScale = Vector3.zero;
        _lowerLeftMessageBox.SetActive(false);

        avatarView.ShowLoader = false;

        SetAnchor(defaultAnchor);

        // Without a quick-chat object, ToggleQuickChat must stay a no-op, since it dereferences
        // quickChat.
        if (quickChat == null)
            quickChatEnabled = false;

    }

    /// <summary>
    /// Only affects the next Say call; a bubble already showing keeps its side.
    /// </summary>
    public void SetAnchor(MESSAGE_BOX_ANCHOR anchor)
    {
        defaultAnchor = anchor;
    }

    private AudioTrack _audioTickTrack;
    private AudioClaimObject _audioTickClaimObject;
    /// <summary>
    /// Stops and releases the looping tick so it does not keep playing after this avatar is gone.
    /// </summary>
    private void OnDestroy()
    {
        if (_audioTickTrack != null)
        {
            _audioTickTrack.Stop();
            if (_audioTickClaimObject != null)
                _audioTickTrack.Release(ref _audioTickClaimObject);
            _audioTickTrack = null;
        }
    }

    /// <summary>
    /// This method counts down from the specified remaining time to 0.
    /// The remaining time will be displayed (maybe for the player itself, or to the other players).
    /// </summary>
    /// <param name="seconds">Amount of seconds to count down to.</param>
    public void CountDown(float seconds, float tickingSound = 0)
    {
        // Progress is refreshed each frame from remaining/total, e.g. 3 s left of 12 s gives 0.25.
        avatarView.Progress = 0f;
        avatarView.ShowLoader = true;

        avatarView.UseAsProgress = true;
        // Passing 0 seconds makes Update divide by zero, giving negative infinity progress after
        // the first frame.
        _totalCountDown = seconds;
        _countDownTimer = seconds;
        this._tickingSound = tickingSound;
    }

    private void Update()
    {
        // The timer is never clamped at zero, so it keeps decreasing below 0 until SetSelected
        // resets it.
        if (_countDownTimer != -1f)
        {
            _countDownTimer -= Time.deltaTime;
            avatarView.Progress = _countDownTimer / _totalCountDown;

            // The claim object is the guard against starting a second looping track on later
            // frames; Claim must set it for this to hold.
            if (_audioTickClaimObject == null && _countDownTimer < _tickingSound && _tickingSound > 0)
            {
                var trackSettings = new AudioTrackSettings();
                trackSettings.Loop = true;
                _audioTickTrack = AudioManager.Instance.ChannelGameInterface.Play("Sounds/buddies/button_click", trackSettings);
                _audioTickTrack.Claim(ref _audioTickClaimObject);
            }
        }
    }

    /// <summary>
    /// Keeps on spinning the loading border encircling the avatar's image, until StopSpinning() is called.
    /// </summary>
    /// <param name="speed">speed multiplier for playing the loading frames.</param>
    public void StartSpinning(float speed = 60f)
    {
        // Fixed partial ring shown while spinning, since progress mode is off.
        avatarView.Progress = 0.66f;
        avatarView.UseAsProgress = false;
        avatarView.LoaderSpeed = speed;
        avatarView.ShowLoader = true;
    }

    /// <summary>
    /// Stops spinning the loading border encircling the avatar's image.
    /// </summary>
    public void StopSpinning()
    {
        avatarView.ShowLoader = false;
    }

    public void SetSelected(bool selected)
    {
        StopSpinning();
        // Setting -1 halts Update's countdown before the tick sound is stopped below.
        _countDownTimer = -1f;
        avatarView.Progress = 0;

        if (_audioTickClaimObject != null && _audioTickTrack != null)
        {
            _audioTickTrack.Stop();
            // The track is dropped only if Release reports success; otherwise it is kept for
            // another release attempt.
            if (_audioTickTrack.Release(ref _audioTickClaimObject))
                _audioTickTrack = null;
        }

        if (selected)
        {
            avatarView.Progress = 1;
            avatarView.UseAsProgress = true;
            avatarView.ShowLoader = true;
        }
        else
        {
            avatarView.ShowLoader = false;
        }
    }

    public void SetAvatarVisible(bool visibility)
    {
        avatarView.ShowAvatar = visibility;
    }

    /// <summary>
    /// Sets avatar 
    /// </summary>
    public void SetPlayer(CobraPlayer player)
    {
        SetNickname(player.Name());

        // AI players, and players with no User, carry picture and badge as string variables rather
        // than profile data.
        if (player.IsAI() || player.User == null)
        {
            avatarView.AvatarUrl = player.GetStringVariable("picture");
            avatarView.BadgeUrl = player.GetStringVariable("badge");
        }
        else
        {
            avatarView.SetWithProfileData(player.User.ProfileData);
        }

        // Stored last, after the view has been updated from this player.
        cobraPlayer = player;
    }

    public CobraPlayer GetPlayer()
    {
        return cobraPlayer;
    }

    private void SetNickname(string nickname)
    {
        // The full name is kept for GetNickname; only the displayed text is shortened.
        this.nickname = nickname;
        if (nickname == null)
        {
            nickname = string.Empty;
        }

        // Names over 10 characters become 7 characters plus "...", so at most 10 are displayed.
        if (nickname.Length > 10)
        {
            nickname = nickname.Substring(0, 7) + "...";
        }

        if (nicknameTextMesh != null)
            nicknameTextMesh.text = nickname;
    }

    public string GetNickname()
    {
        return this.nickname;
    }

    public void AvatarClick()
    {
        // Clicking while a bubble is showing does not open quick chat over it.
        if (IsTalking())
            return;

        ToggleQuickChat();
    }

    /// <summary>
    /// Returns a boolean whether avatar is currently speaking.
    /// </summary>
    /// <returns>boolean whether avatar is currently speaking.</returns>
    public bool IsTalking()
    {
        // A box counts as talking from Say until HideMessageBoxComplete deactivates it, including
        // during the shrink animation.
        return _upperRightMessageBox.activeSelf || _lowerLeftMessageBox.activeSelf;
    }

    /// <summary>
    /// Let the avatar say something.
    /// </summary>
    /// <param name="Message">Message to be shown.</param>
    public void Say(string message, params string[] args)
    {
        Say(message, DefaultDisplayTime, args);
    }

    /// <summary>
    /// Let the avatar say something.
    /// </summary>
    /// <param name="Message">Message to be shown.</param>
    /// <param name="displayTime">Amount of seconds the message should be visible.</param>
    public void Say(string message, float displayTime, params string[] args)
    {
        if (!gameObject.activeSelf || !CanTalk)
        {
            return;
        }
        // Cancels any pending HideMessage so a new message gets its full display time.
        CancelInvoke();

        if (quickChatIsShowing)
        {
            ToggleQuickChat();
        }

        // Both bubbles get the text so switching the anchor later does not show stale text.
        _upperRightMessage.SetKey(message, args);
        _lowerLeftMessage.SetKey(message, args);

        if (defaultAnchor == MESSAGE_BOX_ANCHOR.UPPER_RIGHT)
        {
            _upperRightMessageBox.SetActive(true);
            _upperRightMessageBox.transform.localScale = Vector3.zero;
            iTween.ScaleTo(_upperRightMessageBox, iTween.Hash("time", 1f, "scale", Vector3.one, "easetype", iTween.EaseType.easeOutElastic));
        }
        else if (defaultAnchor == MESSAGE_BOX_ANCHOR.LOWER_LEFT)
        {
            _lowerLeftMessageBox.SetActive(true);
            _lowerLeftMessageBox.transform.localScale = Vector3.zero;
            iTween.ScaleTo(_lowerLeftMessageBox, iTween.Hash("time", 1f, "scale", Vector3.one, "easetype", iTween.EaseType.easeOutElastic));
        }

        // displayTime counts from the start of the 1 s grow animation, so values under 1 s cut it
        // short.
        Invoke("HideMessage", displayTime);
    }

    public void ShutUp()
    {
        // Stops any grow animation before the shrink starts so the two tweens do not fight.
        iTween.Stop(_upperRightMessageBox);
        iTween.Stop(_lowerLeftMessageBox);
        HideMessage();
    }

    public void DisableQuickChat()
    {
        if (quickChat != null)
        {
            quickChat.transform.localScale = Vector3.zero;
            quickChat.SetActive(false);
        }

        quickChatIsShowing = false;
        quickChatEnabled = false;
    }

    public void EnableQuickChat()
    {
        quickChatEnabled = true;
    }

    public void ToggleQuickChat()
    {
        if (!quickChatEnabled)
            return;

        // Activated even when closing so the shrink tween can run; it is never deactivated here,
        // only scaled to zero.
        quickChat.SetActive(true);
        if (!quickChatIsShowing)
        {
            quickChat.transform.localScale = Vector3.zero;
            iTween.ScaleTo(quickChat, iTween.Hash("time", 0.4f, "scale", Vector3.one, "easetype", iTween.EaseType.easeOutElastic));
        }
        else
        {
            iTween.ScaleTo(quickChat, iTween.Hash("time", 0.4f, "scale", Vector3.zero, "easetype", iTween.EaseType.easeInBack));
        }

        AudioManager.Instance.ChannelGameInterface.Play("Sounds/game/suit_click", null);
        quickChatIsShowing = !quickChatIsShowing;
    }	

    private void HideMessage()
    {
        // Both boxes are shrunk regardless of anchor; each completion deactivates both.
        iTween.ScaleTo(_upperRightMessageBox, iTween.Hash("time", 0.5f, "scale", Vector3.zero, "easetype", iTween.EaseType.easeInBounce, "oncompletetarget", gameObject, "oncomplete", "HideMessageBoxComplete"));
        iTween.ScaleTo(_lowerLeftMessageBox, iTween.Hash("time", 0.5f, "scale", Vector3.zero, "easetype", iTween.EaseType.easeInBounce, "oncompletetarget", gameObject, "oncomplete", "HideMessageBoxComplete"));
    }

    private void HideMessageBoxComplete()
    {
        _upperRightMessageBox.SetActive(false);
        _lowerLeftMessageBox.SetActive(false);
    }

    /// <summary>
    /// Gets the avatar view attached to this GameObject.
    /// </summary>
    public BulldogAvatarView avatarView
    {
        // Looked up on every access; RequireComponent keeps the component present.
        get { return GetComponent<BulldogAvatarView>(); }
    }

    /// <summary>
    /// Gets the total configured timer (like turntime remaining).
    /// </summary>
    public float GetTotalTime()
    {
        return _totalCountDown;
    }

    /// <summary>
    /// Gets the currently still remaining time of the timer (like turntime remaining).
    /// </summary>
    public float GetRemainingTime()
    {
        return _countDownTimer;
    }
}
