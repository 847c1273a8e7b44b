using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using UnityEngine.UI;

using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using System;


public class BulldogLegacyAvatarView : MonoBehaviour
{
    public delegate void OnClickHandler(BulldogLegacyAvatarView bav);
    public event OnClickHandler OnClickNumTricks;

    [SerializeField]
    private Canvas _canvas;          // Canvas that holds all the other UI elements
    [SerializeField]
    private RawImage _avatarImage;   // Avatar Image

    [SerializeField]
    private Image _defaultAvatarImage; // Avatar on Default situations
    [SerializeField]
    private Mask _mask;              // Avatar Mask
    [SerializeField]
    private RectTransform _badgeContainer; // Badge Container.
    [SerializeField]
    private RawImage _badgeImage;    // Badge Image
    [SerializeField]
    private Image _borderImage;      // Border for our profile
    [SerializeField]
    private Image _loaderImage;      // Loader sprite
    [SerializeField, HideInInspector]
    private float _pixelsPerUnit = 100.0f;                   // How many pixels fit in a World unit
    [SerializeField, HideInInspector]
    private float _width = 1.0f;                             // Width for our widget
    [SerializeField, HideInInspector]
    private float _height = 1.0f;                            // Height for our widget
    [SerializeField, HideInInspector]
    private Vector4 _borderPadding = Vector4.zero;           // Border container size
    [SerializeField, HideInInspector]
    private Vector4 _loaderPadding = Vector4.zero;           // Loader container size
    [SerializeField, HideInInspector]
    private bool _showAvatar = true;                             // Show Avatar Image
    [SerializeField, HideInInspector]
    private bool _showDefaultAvatar = false;                     // Show Default Avatar Image
    [SerializeField, HideInInspector]
    private bool _showLoader = false;                            // Show Loader Image
    [SerializeField, HideInInspector]
    private bool _showMask = true;                               // Show Avatar Mask
    [SerializeField, HideInInspector]
    private bool _showBadge = true;                              // Show Badge Image
    [SerializeField, HideInInspector]
    private bool _showBorder = true;                             // Show Border Image
    [SerializeField, HideInInspector]
    private bool _useAsProgress = false;                         // Define if the fill behavior should be used as progress
    [SerializeField, HideInInspector]
    private float _progress = 0.0f;                              // Progress value for downloads

    [SerializeField, HideInInspector]
    private float _speed = 360.0f;                           // Loader Speed
    [SerializeField, HideInInspector]
    private bool _isGameAvatar = false;                      // Is Game Avatar (user has fb)
    [SerializeField, HideInInspector]
    private string _avatarUrl = String.Empty;
    [SerializeField, HideInInspector]
    private string _badgeUrl = String.Empty;

    private DownloadObject _avatarDownload;                  // Avatar Image Download
    private DownloadObject _badgeDownload;                   // Badge Image Download

    [SerializeField, HideInInspector]
    private bool _showLabel = false;
    public GameObject Label;
    public LocalizedUIText LabelText;

    [SerializeField]
    GameObject iconObject;

    [SerializeField]
    Image iconImage;

    /// <summary>
    /// Sizes the canvas from Width and Height as stored, in world units; the pixel conversion is
    /// not applied here. Then insets the border and loader from their parent's edges by their
    /// paddings.
    /// </summary>
    public void UpdateLayout()
    {
        if (Canvas != null)
        {
            Canvas.GetComponent<RectTransform>().sizeDelta = new Vector2(Width, Height);
        } else
        {
            DebugConsole.LogWarning(name + " :: Canvas is null: " + gameObject);
        }

        if (BorderImage != null)
        {
            RectTransform t = BorderImage.GetComponent<RectTransform>();

            // Padding components map as x = left, y = top, z = right, w = bottom. offsetMin takes
            // (left, bottom) and offsetMax takes (-right, -top), so padding (4, 2, 6, 8) gives
            // offsetMin (4, 8) and offsetMax (-6, -2).
            t.offsetMin = new Vector2(BorderPadding.x, BorderPadding.w);
            t.offsetMax = new Vector2(-BorderPadding.z, -BorderPadding.y);
        }

        if (LoaderImage != null)
        {
            // 60 - Center = 30, 30
            // 120 - Center = 60,60
            // Size / 2, Size / 2
            // pixels - Center = padding(left - right), padding(top - bottom)
            RectTransform t = LoaderImage.GetComponent<RectTransform>();

            // Same mapping as the border: x = left, y = top, z = right, w = bottom.
            t.offsetMin = new Vector2(LoaderPadding.x, LoaderPadding.w);
            t.offsetMax = new Vector2(-LoaderPadding.z, -LoaderPadding.y);
        }
    }

    /// <summary>
    /// Badge is assigned before the picture on purpose. For a game avatar with a real badge, the
    /// BadgeUrl setter already routes the badge URL into AvatarUrl. A null profile clears both
    /// URLs.
    /// </summary>
    public void SetWithProfileData(ProfileData profileData)
    {
        if (profileData != null)
        {
            if (profileData.ContainsKey("badge"))
            {
                BadgeUrl = profileData.GetString("badge");
            }
            else
            {
                BadgeUrl = String.Empty;
            }

            // this way settings a "game avatar" does not replace the Badge image by the avatar image
            if (!_isGameAvatar || String.IsNullOrEmpty(_badgeUrl) || _badgeUrl == "NoBadge")
            {
                if (profileData.ContainsKey("picture"))
                {
                    AvatarUrl = profileData.GetString("picture");
                }
                else
                {
                    AvatarUrl = String.Empty;
                }
            }
        }
        else
        {
            AvatarUrl = String.Empty;
            BadgeUrl = String.Empty;
        }
    }

    #region interesting 

    /// <summary>
    /// Assigning each URL to itself runs the setters. Values serialized from the scene then start
    /// their downloads, or fall back to the default picture, as soon as the object wakes.
    /// </summary>
    void Awake()
    {
        // make sure all images and text are updated once used
        AvatarUrl = AvatarUrl;
        BadgeUrl = BadgeUrl;
    }

    #region Animation Methods

    /// <summary>
    /// In progress mode the loader is held at zero rotation so the fill reads upright. Otherwise it
    /// spins clockwise (around Vector3.back) at LoaderSpeed degrees per second. The default 360 is
    /// one turn per second.
    /// </summary>
    void Update()
    {
        if (LoaderImage != null)
        {
            if (_useAsProgress)
            {
                LoaderImage.transform.localEulerAngles = Vector3.zero;
            }
            else
            {
                LoaderImage.transform.Rotate(Vector3.back, LoaderSpeed * Time.deltaTime);
            }
        }
    }

    #endregion

    /// <summary>
    /// Holds a reference to our UI Canvas
    /// </summary>
    public Canvas Canvas
    {
        get { return _canvas; }
        set { _canvas = value; }
    }

    /// <summary>
    /// Holds a reference to the UI RawImage Widget
    /// </summary>
    public RawImage AvatarImage
    {
        get { return _avatarImage; }
        set { _avatarImage = value; }
    }

    /// <summary>
    /// Holds a reference to the UI Image Widget
    /// </summary>
    public Image DefaultAvatarImage
    {
        get { return _defaultAvatarImage; }
        set { _defaultAvatarImage = value; }
    }

    /// <summary>
    /// Holds a reference to the UI Mask Widget
    /// </summary>
    public Mask Mask
    {
        get { return _mask; }
        set { _mask = value; }
    }

    /// <summary>
    /// Holds a reference to the UI Rect Transform
    /// </summary>
    public RectTransform BadgeContainer
    {
        get { return _badgeContainer; }
        set { _badgeContainer = value; }
    }

    /// <summary>
    /// Holds a reference to the UI RawImage Widget
    /// </summary>
    public RawImage BadgeImage
    {
        get { return _badgeImage; }
        set { _badgeImage = value; }
    }

    /// <summary>
    /// Holds a reference to the UI Image Widget
    /// </summary>
    public Image BorderImage
    {
        get { return _borderImage; }
        set { _borderImage = value; }
    }

    /// <summary>
    /// Holds a reference to the UI Image Widget
    /// </summary>
    public Image LoaderImage
    {
        get { return _loaderImage; }
        set { _loaderImage = value; }
    }

    /// <summary>
    /// Specifies how many pixels fit in a World Unit
    /// </summary>
    public float PixelsPerUnit
    {
        get { return _pixelsPerUnit; }
        set { _pixelsPerUnit = value; }
    }

    /// <summary>
    /// Specifies the width that the BulldogLayoutView will occupy, in World Units
    /// </summary>
    public float Width
    {
        get { return _width; }
        set { _width = value; }
    }

    /// <summary>
    /// Specifies the width that the BulldogLayoutView will occupy, in Pixels
    /// </summary>
    public float WidthInPixels
    {
        // Pixels = world units × PixelsPerUnit. With Width 1 and 100 pixels per unit this gives
        // 100; setting 60 stores Width 0.6. A PixelsPerUnit of zero makes the setter divide by
        // zero.
        get { return Width * PixelsPerUnit; }
        set { Width = value / PixelsPerUnit; }
    }

    /// <summary>
    /// Specifies the height that the BulldogLayoutView will occupy, in World Units
    /// </summary>
    public float Height
    {
        get { return _height; }
        set { _height = value; }
    }

    /// <summary>
    /// Specifies the height that the BulldogLayoutView will occupy, in Pixels
    /// </summary>
    public float HeightInPixels
    {
        // Same conversion as WidthInPixels: Height 1 at 100 pixels per unit is 100 pixels.
        get { return Height * PixelsPerUnit; }
        set { Height = value / PixelsPerUnit; }
    }

    /// <summary>
    /// Specifies the Border padding in world units
    /// </summary>
    public Vector4 BorderPadding
    {
        get { return _borderPadding; }
        set { _borderPadding = value; }
    }

    /// <summary>
    /// Specifies the Border padding in Pixels
    /// </summary>
    public Vector4 BorderPaddingInPixels
    {
        // Each component is scaled separately by PixelsPerUnit. (0.04, 0.02, 0.06, 0.08) at 100
        // gives (4, 2, 6, 8).
        get { return new Vector4(BorderPadding.x * PixelsPerUnit, BorderPadding.y * PixelsPerUnit, BorderPadding.z * PixelsPerUnit, BorderPadding.w * PixelsPerUnit); }
        set { BorderPadding = new Vector4(value.x / PixelsPerUnit, value.y / PixelsPerUnit, value.z / PixelsPerUnit, value.w / PixelsPerUnit); }
    }

    /// <summary>
    /// Specifies the Loader padding in world units
    /// </summary>
    public Vector4 LoaderPadding
    {
        get { return _loaderPadding; }
        set { _loaderPadding = value; }
    }

    /// <summary>
    /// Specifies the Loader padding in Pixels
    /// </summary>
    public Vector4 LoaderPaddingInPixels
    {
        get { return new Vector4(LoaderPadding.x * PixelsPerUnit, LoaderPadding.y * PixelsPerUnit, LoaderPadding.z * PixelsPerUnit, LoaderPadding.w * PixelsPerUnit); }
        set { LoaderPadding = new Vector4(value.x / PixelsPerUnit, value.y / PixelsPerUnit, value.z / PixelsPerUnit, value.w / PixelsPerUnit); }
    }

    /// <summary>
    /// Specifies if we will SHOW or HIDE the avatar image on the UI
    /// </summary>
    public bool ShowAvatar
    {
        get { return _showAvatar; }
        // The setter both stores the flag and applies it at once. A missing image only logs a
        // warning; the flag is still stored.
        set { _showAvatar = value; if (AvatarImage != null) { AvatarImage.gameObject.SetActive(_showAvatar); } else { DebugConsole.LogWarning(name + " :: AvatarImage is null", gameObject); } }
    }

    /// <summary>
    /// Specifies if we will SHOW or HIDE the default avatar image on the UI
    /// </summary>
    public bool ShowDefaultAvatar
    {
        get { return _showDefaultAvatar; }
        set { _showDefaultAvatar = value; if (DefaultAvatarImage != null) { DefaultAvatarImage.gameObject.SetActive(_showDefaultAvatar); } else { DebugConsole.LogWarning(name + " :: DefaultAvatarImage is null", gameObject); } }
    }

    /// <summary>
    /// Specifies if we will SHOW or HIDE the avatar mask on the UI
    /// </summary>
    public bool ShowMask
    {
        get { return _showMask; }
        // Turns off both the Mask and the Image on the same object, so the mask object must carry
        // an Image component.
        set { _showMask = value; if (Mask != null) { Mask.enabled = _showMask; Mask.GetComponent<Image>().enabled = _showMask; } else { DebugConsole.LogWarning(name + " :: Mask is null", gameObject); } }
    }

    /// <summary>
    /// Specifies if we will SHOW or HIDE the badge image on the UI
    /// </summary>
    public bool ShowBadge
    {
        get { return _showBadge; }
        // Badge image and container are toggled together so an empty container frame does not show
        // without its badge.
        set { _showBadge = value; if (BadgeImage != null) { BadgeImage.gameObject.SetActive(_showBadge); } else { DebugConsole.LogWarning(name + " :: BadgeImage is null", gameObject); } if (BadgeContainer != null) { BadgeContainer.gameObject.SetActive(_showBadge); } else { DebugConsole.LogWarning(name + " :: BadgeContainer is null", gameObject); } }
    }

    /// <summary>
    /// Specifies if we will SHOW or HIDE the border image on the UI
    /// </summary>
    public bool ShowBorder
    {
        get { return _showBorder; }
        set { _showBorder = value; if (BorderImage != null) { BorderImage.gameObject.SetActive(_showBorder); } else { DebugConsole.LogWarning(name + " :: BorderImage is null", gameObject); } }
    }

    /// <summary>
    /// Specifies if we will SHOW or HIDE the loader image on the UI
    /// </summary>
    public bool ShowLoader
    {
        get { return _showLoader; }
        set { _showLoader = value; if (LoaderImage != null) { LoaderImage.gameObject.SetActive(_showLoader); } else { DebugConsole.LogWarning(name + " :: LoaderImage is null", gameObject); } }
    }

    /// <summary>
    /// Specify if we should use the fill behavior or not
    /// </summary>
    public bool UseAsProgress
    {
        get { return _useAsProgress; }
        set { _useAsProgress = value; }
    }

    /// <summary>
    /// Handles the progress for our loader image
    /// </summary>
    public float Progress
    {
        get { return _progress; }
        // The fill is only pushed while UseAsProgress is on. Switching UseAsProgress on later does
        // not reapply a value set earlier; set Progress again afterwards.
        set { _progress = value; if (LoaderImage != null && UseAsProgress) { LoaderImage.fillAmount = _progress; } }
    }

    /// <summary>
    /// Handles the speed for our loader  image
    /// </summary>
    public float LoaderSpeed
    {
        get { return _speed; }
        set { _speed = value; }
    }

    /// <summary>
    /// Define if the avatar image being used is the one for the game user
    /// </summary>
    public bool IsGameAvatar
    {
        get { return _isGameAvatar; }
        set { _isGameAvatar = value; }
    }

    /// <summary>
    /// Sets the Avatar Image URL
    /// </summary>
    public string AvatarUrl
    {
        get { return _avatarUrl; }
        // Every assignment restarts loading, even with an unchanged URL. Exceptions are logged
        // rather than thrown, so a failure here does not escape Awake or SetWithProfileData.
        set
        {
            _avatarUrl = value;

            // Detach from the previous download first. Otherwise a late completion for an old URL
            // could replace the picture of the new one.
            if (_avatarDownload != null)
            {
                _avatarDownload.Unsubscribe(null, AvatarDownloadCancelledHandler, AvatarDownloadErrorSimpleHandler, AvatarDownloadCompleteSimpleHandler);
            }

            try
            {
                // Outside play mode nothing is downloaded; only a warning is logged.
                if (Application.isPlaying && AvatarImage != null)
                {
                    if (GeneralUtil.IsNotNullOrEmpty(_avatarUrl))
                    {
                        // A new download object replaces the tracked one. The default picture
                        // stays as it is until the download completes or fails.
                        _avatarDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(_avatarUrl, 1, SharedCachingType.TEXTURE);
                        _avatarDownload.Subscribe(null, AvatarDownloadCancelledHandler, AvatarDownloadErrorSimpleHandler, AvatarDownloadCompleteSimpleHandler);
                    } else
                    {
                        // An empty or null URL shows the default picture and blanks the raw image
                        // so no previous texture remains.
                        ShowDefaultAvatar = true;
                        AvatarImage.texture = null;
                        AvatarImage.enabled = false;
                    }
                }
                else
                {
                    if (AvatarImage == null)
                    {
                        DebugConsole.LogWarning(name + " :: AvatarImage is null: " + gameObject);
                    }
                    else
                    {
                        DebugConsole.LogWarning(name + " :: Loading images will only work while in playmode: " + gameObject);
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Handle the case where the downloader was canceled
    /// </summary>
    private void AvatarDownloadCancelledHandler()
    {
        // Nothing to do here
    }

    /// <summary>
    /// Handle the case where the downloader couldn't download for some reason
    /// </summary>
    /// <param name="error"></param>
    private void AvatarDownloadErrorSimpleHandler(string error)
    {
        // On failure the default picture is shown and the download reference is dropped, so the
        // next URL change does not unsubscribe from it.
        ShowDefaultAvatar = true;
        if (AvatarImage != null)
        {
            AvatarImage.texture = null;
            AvatarImage.enabled = false;
        }
        DebugConsole.LogError(error);
        _avatarDownload = null;
    }

    /// <summary>
    /// Handle the case where our download was completed.
    /// </summary>
    /// <param name="www">The www to download</param>
    private void AvatarDownloadCompleteSimpleHandler(WWW www)
    {
        // A null result leaves the current display unchanged; the reference is still cleared
        // below.
        if (AvatarImage != null && www != null)
        {
            AvatarImage.texture = www.texture;
            // The default picture is hidden only once a real texture is in place.
            ShowDefaultAvatar = false;
            AvatarImage.enabled = true;
        }
        _avatarDownload = null;
    }

    /// <summary>
    /// Sets the Badge Image URL
    /// </summary>
    public string BadgeUrl
    {
        get { return _badgeUrl; }
        // Like AvatarUrl, every assignment restarts loading and logs exceptions instead of
        // throwing.
        set
        {
            _badgeUrl = value;

            if (_badgeDownload != null)
            {
                _badgeDownload.Unsubscribe(null, BadgeDownloadCancelledHandler, BadgeDownloadErrorSimpleHandler, BadgeDownloadCompleteSimpleHandler);
            }

            try
            {
                if (Application.isPlaying && BadgeImage != null)
                {
                    // "NoBadge" is treated the same as an empty URL: the badge and its container
                    // are hidden.
                    if (GeneralUtil.IsNotNullOrEmpty(_badgeUrl) && _badgeUrl != "NoBadge")
                    {
                        // For a game avatar the badge is not drawn in the badge slot. Its URL
                        // becomes the avatar picture instead, which also restarts the avatar
                        // download.
                        if (_isGameAvatar)
                        {
                            AvatarUrl = _badgeUrl;
                        } else
                        {
                            _badgeDownload = SharedCachingManager.Singleton.LoadFromCacheOrDownload(_badgeUrl, 1, SharedCachingType.TEXTURE);
                            _badgeDownload.Subscribe(null, BadgeDownloadCancelledHandler, BadgeDownloadErrorSimpleHandler, BadgeDownloadCompleteSimpleHandler);
                        }
                    }
                    else
                    {
                        BadgeImage.texture = null;
                        BadgeImage.enabled = false;
                        if (BadgeContainer != null)
                            BadgeContainer.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Both references are logged together because either one can be the missing
                    // one.
                    if (BadgeImage == null || BadgeContainer == null)
                    {
                        DebugConsole.LogWarning(name + " :: BadgeImage is (" + BadgeImage + "): " + gameObject);
                        DebugConsole.LogWarning(name + " :: BadgeContainer is (" + BadgeContainer + "): " + gameObject);
                    }
                    else
                    {
                        DebugConsole.LogWarning(name + " :: Loading badges will only work while in playmode: " + gameObject);
                    }
                }
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Handle the case where the downloader was canceled
    /// </summary>
    private void BadgeDownloadCancelledHandler()
    {
        // Nothing to do here
    }

    /// <summary>
    /// Handle the case where the downloader couldn't download for some reason
    /// </summary>
    /// <param name="error"></param>
    private void BadgeDownloadErrorSimpleHandler(string error)
    {
        // On failure the badge keeps whatever it showed before; only the reference is cleared.
        DebugConsole.LogError(error);
        _badgeDownload = null;
    }

    /// <summary>
    /// Handle the case where our download was completed.
    /// </summary>
    /// <param name="www">The completed download</param>
    private void BadgeDownloadCompleteSimpleHandler(WWW www)
    {
        // The completed download is used without a null check here, unlike the avatar handler.
        if (BadgeImage != null)
        {
            BadgeImage.texture = www.texture;
            BadgeImage.enabled = true;
        }
        if (BadgeContainer != null)
            BadgeContainer.gameObject.SetActive(true);
        _badgeDownload = null;
    }

    #endregion

    public bool ShowLabel
    {
        get
        {
            return _showLabel;
        }
        set
        {
            _showLabel = value;
            if (Label != null) {
                Label.SetActive(value);
            } 
        }
    }

    public bool ShowIcon
    {
        get
        {
            // Reads and writes iconObject directly, so iconObject must be assigned in the
            // inspector.
            return iconObject.activeSelf;
        }
        set
        {
            iconObject.SetActive(value);
        }
    }

    public void SetIcon(Sprite icon)
    {
        // Defaults to the SECONDARY color type, so the icon takes the skin's tint.
        SetIcon(icon, SkinnableItem.ColorType.SECONDARY);
    }

    public void SetIcon(Sprite icon, SkinnableItem.ColorType colorType)
    {
        // The icon image must carry a SkinnableItem component. A null sprite hides the icon rather
        // than showing an empty image.
        iconImage.sprite = icon;
        iconImage.GetComponent<SkinnableItem>().Type = colorType;
        ShowIcon = icon != null;
    }

    public void SetIcon(string iconSpriteName)
    {
        Sprite sprite = SpriteDictionary.GameIcons.Get(iconSpriteName);
        SkinnableItem.ColorType colorType = SkinnableItem.ColorType.SECONDARY;
        // Suit names get color type NONE so the skin does not tint their sprites. Any other name
        // keeps SECONDARY. Names not found in the dictionary give whatever Get returns for them,
        // and a null sprite hides the icon.
        switch (iconSpriteName)
        {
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
                colorType = SkinnableItem.ColorType.NONE;
                break;
        }
        SetIcon(sprite, colorType);
    }

    private void HandleOnClick()
    {
        // Checked because the event is null while nothing has subscribed.
        if (OnClickNumTricks != null)
            OnClickNumTricks(this);
    }
}
