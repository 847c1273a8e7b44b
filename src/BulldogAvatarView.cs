/*
 * Drives a UI avatar with a downloaded picture, an optional badge, a border, a loader that spins
 * or fills, a label and an icon. Setting AvatarUrl or BadgeUrl first drops the handlers of any
 * earlier download, then asks SharedCachingManager for the texture; the completion and error
 * handlers then switch between the downloaded texture and the default avatar. Awake pushes the
 * serialized URLs through those setters so loading starts in play mode. SetWithProfileData sets
 * the badge before the picture, because in game-avatar mode a real badge replaces the picture. The
 * Show setters keep each flag and the matching object's active state in step.
 */
using UnityEngine;

using UnityEngine.EventSystems;

using UnityEngine.UI;

using Jalvanor.Thylacine.Commons.Managers;

using Jalvanor.Thylacine.Commons.Util;

using JalvaNor.Cobra.Core.Model;



public class BulldogAvatarView : MonoBehaviour {



    #region Delegates



    /// <summary>
    /// Raised by HandleOnClick with the clicked view as its argument, so one listener shared by
    /// several avatars can tell which one was clicked.
    /// </summary>
    public delegate void OnClickHandler(BulldogAvatarView bav);



    #endregion



    [SerializeField]

    private UnityEngine.UI.RawImage _avatarImage;

    [SerializeField]

    private UnityEngine.UI.Image _defaultAvatarImage;

    [SerializeField]

    private UnityEngine.UI.Mask _mask;

    /// <summary>
    /// Insets read by UpdateLayout: x is left, y is top, z is right and w is bottom.
    /// </summary>
    [SerializeField, HideInInspector]

    private Vector4 _borderPadding = Vector4.zero;

    [SerializeField]

    private RectTransform _badgeContainer;

    [SerializeField]

    private UnityEngine.UI.RawImage _badgeImage;

    [SerializeField]

    private UnityEngine.UI.Image _borderImage;

    [SerializeField, HideInInspector]

    private Vector4 _loaderPadding = Vector4.zero;

    [SerializeField]

    private UnityEngine.UI.Image _loaderImage;



    [SerializeField, HideInInspector]

    private bool _showAvatar = true;

    [SerializeField, HideInInspector]

    private bool _showDefaultAvatar;

    [SerializeField, HideInInspector]

    private bool _showMask = true;

    [SerializeField, HideInInspector]

    private bool _showBadge = true;

    [SerializeField, HideInInspector]

    private bool _showBorder = true;

    [SerializeField, HideInInspector]

    private bool _showLoader;



    [SerializeField, HideInInspector]

    private bool _useAsProgress = false;

    [SerializeField, HideInInspector]

    private float _progress = 0.0f;

    /// <summary>
    /// Loader spin in degrees per second, used by Update; the default of 360 gives one full turn
    /// per second.
    /// </summary>
    [SerializeField, HideInInspector]

    private float _speed = 360.0f;



    /// <summary>
    /// When true, a usable badge URL is loaded into the avatar image instead of the badge image
    /// (see BadgeUrl and SetWithProfileData).
    /// </summary>
    [SerializeField, HideInInspector]

    private bool _isGameAvatar = false;



    [SerializeField, HideInInspector]

    private string _avatarUrl = string.Empty;

    [SerializeField, HideInInspector]

    private string _badgeUrl = string.Empty;



    /// <summary>
    /// Pending requests, kept so that a later URL change can unsubscribe the old handlers before a
    /// stale texture lands; the error and complete handlers reset them to null.
    /// </summary>
    private DownloadObject _avatarDownload;

    private DownloadObject _badgeDownload;





    #region Optional stuff



    [SerializeField, HideInInspector]

    private bool _showLabel;



    public GameObject Label;

    public LocalizedUIText LabelText;



    [SerializeField]

    private GameObject iconObject;

    [SerializeField]

    private UnityEngine.UI.Image iconImage;



    public event OnClickHandler OnClickNumTricks;



    #endregion





    /// <summary>
    /// Assigning each property to itself runs its setter, which starts loading the URLs
    /// deserialized from the scene; the backing fields alone load nothing. The avatar goes first so
    /// that, in game-avatar mode, the badge setter's AvatarUrl override wins.
    /// </summary>
    private void Awake() {

        AvatarUrl = AvatarUrl;

        BadgeUrl = BadgeUrl;

    }



    void Update() {

        // Rotate loader

        if(LoaderImage != null) {

            // In progress mode the loader is held at zero rotation so the fill starts from a fixed
            // point. Otherwise it turns about -Z by LoaderSpeed times the frame time, e.g. 360 ×
            // 0.016 s ≈ 5.76 degrees per frame at 60 fps.
            if(_useAsProgress) {

                LoaderImage.transform.localEulerAngles = Vector3.zero;

            }
            else {

                LoaderImage.transform.Rotate(Vector3.back, LoaderSpeed * Time.deltaTime);

            }

        }

    }



    /// <summary>
    /// Applies BorderPadding and LoaderPadding to the rect offsets; nothing calls it automatically,
    /// so call it after changing either padding. Example: padding (2,4,6,8) gives offsetMin (2,8)
    /// and offsetMax (-6,-4).
    /// </summary>
    public void UpdateLayout() {

        if(BorderImage != null) {

            RectTransform rt = BorderImage.GetComponent<RectTransform>();

            rt.offsetMin = new Vector2(BorderPadding.x, BorderPadding.w);

            rt.offsetMax = new Vector2(-BorderPadding.z, -BorderPadding.y);

        }

        if(LoaderImage != null) {

            RectTransform rt = LoaderImage.GetComponent<RectTransform>();

            rt.offsetMin = new Vector2(LoaderPadding.x, LoaderPadding.w);

            rt.offsetMax = new Vector2(-LoaderPadding.z, -LoaderPadding.y);

        }

    }



    /// <summary>
    /// The badge is set first because, with IsGameAvatar and a real badge, the BadgeUrl setter has
    /// already loaded the badge into the avatar. The picture is then skipped. Example: badge
    /// "x.png" in game mode shows x.png as the avatar; badge "NoBadge" removes the badge and loads
    /// "picture". A missing key or a null profile clears the URL, which shows the default avatar
    /// and hides the badge.
    /// </summary>
    public void SetWithProfileData(ProfileData profileData) {

        if(profileData != null) {

            if(profileData.ContainsKey("badge")) {

                BadgeUrl = profileData.GetString("badge");

            }
            else {

                BadgeUrl = string.Empty;

            }



            if(!_isGameAvatar || string.IsNullOrEmpty(_badgeUrl) || _badgeUrl == "NoBadge") {

                if(profileData.ContainsKey("picture")) {

                    AvatarUrl = profileData.GetString("picture");

                }
                else {

                    AvatarUrl = string.Empty;

                }

            }

        }
        else {

            AvatarUrl = string.Empty;

            BadgeUrl = string.Empty;

        }





    }



    #region Plumbing



    public UnityEngine.UI.RawImage AvatarImage {

        get { return _avatarImage; }

        set { _avatarImage = value; }

    }



    public UnityEngine.UI.Image DefaultAvatarImage {

        get { return _defaultAvatarImage; }

        set { _defaultAvatarImage = value; }

    }



    public UnityEngine.UI.Mask Mask {

        get { return _mask; }

        set { _mask = value; }

    }



    public RectTransform BadgeContainer {

        get { return _badgeContainer; }

        set { _badgeContainer = value; }

    }



    public UnityEngine.UI.RawImage BadgeImage {

        get { return _badgeImage; }

        set { _badgeImage = value; }

    }



    public UnityEngine.UI.Image BorderImage {

        get { return _borderImage; }

        set { _borderImage = value; }

    }



    public UnityEngine.UI.Image LoaderImage {

        get { return _loaderImage; }

        set { _loaderImage = value; }

    }



    public Vector4 BorderPadding {

        get { return _borderPadding; }

        set { _borderPadding = value; }

    }



    public Vector4 LoaderPadding {

        get { return _loaderPadding; }

        set { _loaderPadding = value; }

    }



    /// <summary>
    /// Like the other Show setters, this stores the flag even when the target is unassigned and
    /// only logs a warning in that case.
    /// </summary>
    public bool ShowAvatar {

        get { return _showAvatar; }

        set {

            _showAvatar = value;

            if(AvatarImage != null) {

                AvatarImage.gameObject.SetActive(_showAvatar);

            }
            else {

                DebugConsole.LogWarning(this.name + " :: AvatarImage is null", this.gameObject);

            }

        }

    }



    public bool ShowDefaultAvatar {

        get { return _showDefaultAvatar; }

        set {

            _showDefaultAvatar = value;

            if(DefaultAvatarImage != null) {

                DefaultAvatarImage.gameObject.SetActive(_showDefaultAvatar);

            }
            else {

                DebugConsole.LogWarning(this.name + " :: DefaultAvatarImage is null", this.gameObject);

            }

        }

    }



    /// <summary>
    /// Turns off both the Mask and the Image on the same GameObject, so the mask object is expected
    /// to carry an Image.
    /// </summary>
    public bool ShowMask {

        get { return _showMask; }

        set {

            _showMask = value;

            if(Mask != null) {

                Mask.enabled = _showMask;

                Mask.GetComponent<Image>().enabled = _showMask;

            }
            else {

                DebugConsole.LogWarning(this.name + " :: Mask is null", this.gameObject);

            }

        }

    }



    /// <summary>
    /// Toggles the badge image and its container together so that an empty container frame is not
    /// left visible.
    /// </summary>
    public bool ShowBadge {

        get { return _showBadge; }

        set {

            _showBadge = value;

            if(BadgeImage != null) {

                BadgeImage.gameObject.SetActive(_showBadge);

            }
            else {

                DebugConsole.LogWarning(this.name + " :: BadgeImage is null", this.gameObject);

            }

            if(BadgeContainer != null) {

                BadgeContainer.gameObject.SetActive(_showBadge);

            }
            else {

                DebugConsole.LogWarning(this.name + " :: BadgeContainer is null", this.gameObject);

            }

        }

    }



    public bool ShowBorder {

        get { return _showBorder; }

        set {

            _showBorder = value;

            if(BorderImage != null) {

                BorderImage.gameObject.SetActive(_showBorder);

            }
            else {

                DebugConsole.LogWarning(this.name + " :: BorderImage is null", this.gameObject);

            }

        }

    }



    public bool ShowLoader {

        get { return _showLoader; }

        set {

            _showLoader = value;

            if(LoaderImage != null) {

                LoaderImage.gameObject.SetActive(_showLoader);

            }
            else {

                DebugConsole.LogWarning(this.name + " :: LoaderImage is null", this.gameObject);

            }

        }

    }



    public bool UseAsProgress {

        get { return _useAsProgress; }

        set { _useAsProgress = value; }

    }



    /// <summary>
    /// The value is always stored, but it reaches fillAmount only while UseAsProgress is on and a
    /// loader exists; turning UseAsProgress on later does not reapply it, so set Progress again
    /// after that.
    /// </summary>
    public float Progress {

        get { return _progress; }

        set {

            _progress = value;

            if(LoaderImage != null && UseAsProgress) {

                LoaderImage.fillAmount = _progress;

            }

        }

    }



    public float LoaderSpeed {

        get { return _speed; }

        set { _speed = value; }

    }



    public bool IsGameAvatar {

        get { return _isGameAvatar; }

        set { _isGameAvatar = value; }

    }



    /// <summary>
    /// The current picture stays on screen while a new download runs; visuals change only in the
    /// handlers or on an empty URL. The field is stored before any check, so outside play mode the
    /// URL is kept and loaded by Awake once play mode starts. Exceptions are logged and swallowed,
    /// which leaves the new URL stored with no download attached.
    /// </summary>
    public string AvatarUrl {

        get { return _avatarUrl; }

        set {

            _avatarUrl = value;



            // Unsubscribing first stops a slower earlier download from overwriting the texture of
            // this newer URL.
            if(_avatarDownload != null) {

                _avatarDownload.Unsubscribe

                               (null, AvatarDownloadCancelledHandler, AvatarDownloadErrorSimpleHandler, AvatarDownloadCompleteSimpleHandler);

            }

            try {

                if(Application.isPlaying && AvatarImage != null) {

                    if(GeneralUtil.IsNotNullOrEmpty(_avatarUrl)) {

                        _avatarDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(_avatarUrl, 1, SharedCachingType.TEXTURE);

                        _avatarDownload.Subscribe

                                      (null, AvatarDownloadCancelledHandler, AvatarDownloadErrorSimpleHandler, AvatarDownloadCompleteSimpleHandler);

                    }
                    else {

                        // Invalid url

                        ShowDefaultAvatar = true;

                        // The RawImage is disabled rather than left with a null texture, which
                        // would draw as a plain rectangle over the default avatar.
                        AvatarImage.texture = null;

                        AvatarImage.enabled = false;

                    }



                }
                else if(AvatarImage == null) {

                    DebugConsole.LogWarning(this.name + " :: AvatarImage is null: " + this.gameObject);

                }
                else {

                    DebugConsole.LogWarning(this.name + " :: Loading images will only work while in playmode: " + this.gameObject);

                }

            }
            catch(System.Exception e) {

                Debug.LogException(e);

            }



        }

    }



    void AvatarDownloadCancelledHandler() {

    }



    /// <summary>
    /// On failure the view falls back to the default avatar and forgets the request, so the next
    /// URL change has nothing to unsubscribe.
    /// </summary>
    void AvatarDownloadErrorSimpleHandler(string error) {

        ShowDefaultAvatar = true;

        if(AvatarImage != null) {

            AvatarImage.texture = null;

            AvatarImage.enabled = false;

        }

        DebugConsole.LogError(error);

        _avatarDownload = null;

    }



    /// <summary>
    /// A null www leaves the current visuals unchanged, but the request reference is cleared in
    /// either case.
    /// </summary>
    void AvatarDownloadCompleteSimpleHandler(WWW www) {

        if(AvatarImage != null && www != null) {

            AvatarImage.texture = www.texture;

            ShowDefaultAvatar = false;

            AvatarImage.enabled = true;

        }

        _avatarDownload = null;

    }



    /// <summary>
    /// "NoBadge" is treated like an empty URL and removes the badge. In game-avatar mode, a usable
    /// URL is sent to AvatarUrl and no badge download starts, so the badge image keeps whatever it
    /// already shows.
    /// </summary>
    public string BadgeUrl {

        get { return _badgeUrl; }

        set {

            _badgeUrl = value;

            if(_badgeDownload != null) {

                _badgeDownload.Unsubscribe

                              (null, BadgeDownloadCancelledHandler, BadgeDownloadErrorSimpleHandler, BadgeDownloadCompleteSimpleHandler);

            }

            try {

                if(Application.isPlaying && BadgeImage != null) {

                    // The edit-mode branch below also fires the null warnings when only
                    // BadgeContainer is missing; the play-mode path needs only BadgeImage.
                    if(GeneralUtil.IsNotNullOrEmpty(_badgeUrl) && _badgeUrl != "NoBadge") {

                        if(_isGameAvatar) {

                            AvatarUrl = _badgeUrl;

                        }
                        else {

                            _badgeDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(_badgeUrl, 1, SharedCachingType.TEXTURE);

                            _badgeDownload.Subscribe

                                         (null, BadgeDownloadCancelledHandler, BadgeDownloadErrorSimpleHandler, BadgeDownloadCompleteSimpleHandler);

                        }

                    }
                    else {

                        // Remove badge

                        BadgeImage.texture = null;

                        BadgeImage.enabled = false;

                        if(BadgeContainer != null) {

                            BadgeContainer.gameObject.SetActive(false);

                        }

                    }



                }
                else if(BadgeImage == null || BadgeContainer == null) {

                    DebugConsole.LogWarning(this.name + " :: BadgeImage is (" + BadgeImage + "): " + this.gameObject);

                    DebugConsole.LogWarning(this.name + " :: BadgeContainer is (" + BadgeContainer + "): " + this.gameObject);

                }
                else {

                    DebugConsole.LogWarning(this.name + " :: Loading badges will only work while in playmode: " + this.gameObject);

                }

            }
            catch(System.Exception e) {

                Debug.LogException(e);

            }



        }

    }



    void BadgeDownloadCancelledHandler() {

    }



    /// <summary>
    /// A failed badge only logs an error; the previous badge texture and visibility stay as they
    /// were.
    /// </summary>
    void BadgeDownloadErrorSimpleHandler(string error) {

        DebugConsole.LogError(error);

        _badgeDownload = null;

    }



    /// <summary>
    /// Activates the container whatever the ShowBadge flag says, so a finished download makes the
    /// badge visible again even after ShowBadge was set to false.
    /// </summary>
    void BadgeDownloadCompleteSimpleHandler(WWW www) {

        if(BadgeImage != null) {

            BadgeImage.texture = www.texture;

            BadgeImage.enabled = true;

        }

        if(BadgeContainer != null) {

            BadgeContainer.gameObject.SetActive(true);

        }

        _badgeDownload = null;

    }



    /// <summary>
    /// Unlike the other Show setters, a missing Label is ignored silently.
    /// </summary>
    public bool ShowLabel {

        get { return _showLabel; }

        set {

            _showLabel = value;

            if(Label != null) {

                Label.SetActive(value);

            }

        }

    }



    /// <summary>
    /// Reads the object's live active state instead of a stored flag; iconObject must be assigned
    /// for either accessor.
    /// </summary>
    public bool ShowIcon {

        get { return iconObject.activeSelf; }

        set { iconObject.SetActive(value); }

    }



    public void SetIcon(Sprite icon) {

        SetIcon(icon, SkinnableItem.ColorType.SECONDARY);

    }



    /// <summary>
    /// iconImage must carry a SkinnableItem component. A null sprite hides the icon object, and any
    /// other sprite shows it.
    /// </summary>
    public void SetIcon(Sprite icon, SkinnableItem.ColorType colorType) {

        iconImage.sprite = icon;

        iconImage.GetComponent<SkinnableItem>().Type = colorType;



        ShowIcon = icon != null;

    }



    /// <summary>

    /// Sets this.iconImage to an image in SpriteDictionary.GameIcons.

    /// </summary>

    public void SetIcon(string iconSpriteName) {

        // Looks the sprite up by name; the result, even if missing, goes to SetIcon, where a null
        // sprite hides the icon.
        Sprite icon = SpriteDictionary.GameIcons.Get(iconSpriteName);



        SkinnableItem.ColorType colorType = SkinnableItem.ColorType.SECONDARY;

        // The listed card-suit names get ColorType.NONE and any other name keeps SECONDARY.
        // Example: "hearts" gives NONE, while "trophy" gives SECONDARY.
        switch(iconSpriteName) {

            case "grand":

            case "spades":

            case "hearts":

            case "diamonds":

            case "clubs":

            case "batons":

            case "sword":

            case "cups":

            case "coins":

            case "schilden":

            case "rosen":

            case "eickel":

            case "schellen":

                {

                    colorType = SkinnableItem.ColorType.NONE;

                    break;
                }

        }



        SetIcon(icon, colorType);

    }



    /// <summary>
    /// Raises OnClickNumTricks with this view, only when at least one listener is attached.
    /// </summary>
    void HandleOnClick() {

        if(OnClickNumTricks != null) {

            OnClickNumTricks(this);

        }

    }



    #endregion

}
