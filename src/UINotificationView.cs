/*
 * Drives a notification bubble with an optional arrow and warning icon. Open can set a text key
 * first and then, after a 0.1-second Invoke, activates the GameObject and fires the animator's
 * slideIn trigger. Close fires slideOut but leaves the object active; in the shown code,
 * UINotificationViewAnimationController.CloseAnimationComplete is what deactivates it.
 * UpdateLayout applies the height mode, the arrow direction, the warning icon and the spacing to
 * the serialized layout components. Clicking the bubble's own button closes it.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.View;
using TMPro;

public class UINotificationView : MonoBehaviour
{
    /// <summary>
    /// Scene references set in the inspector; Awake, UpdateLayout and the Open/Close paths
    /// dereference them without null checks, apart from the animator.
    /// </summary>
    [SerializeField]
    private RectTransform _mainPanel;
    [SerializeField]
    private Button _button;
    [SerializeField]
    private HorizontalLayoutGroup _mainPanelHorizontalLayoutGroup;
    [SerializeField]
    private VerticalLayoutGroup _mainPanelVerticalLayoutGroup;
    [SerializeField]
    private ContentSizeFitter _mainPanelContentSizeFitter;
    [SerializeField]
    private RectTransform _imageArrowHorizontal;
    [SerializeField]
    private RectTransform _imageArrowVertical;
    [SerializeField]
    private RectTransform _panel;
    [SerializeField]
    private HorizontalLayoutGroup _panelLayoutGroup;
    [SerializeField]
    private RectTransform _imageWarning;
    [SerializeField]
    private LocalizedUIText _text;
    [SerializeField]
    private Animator _animator;

    /// <summary>
    /// Hidden from the default inspector; these settings are read through the public properties
    /// when UpdateLayout runs.
    /// </summary>
    [SerializeField, HideInInspector]
    private bool _enableDynamicHeight = true;
    [SerializeField, HideInInspector]
    private float _minHeight = 1;
    [SerializeField, HideInInspector]
    private float _spacing = 0;
    [SerializeField, HideInInspector]
    private ARROW_DIRECTION _arrowDirection;
    [SerializeField, HideInInspector]
    private bool _showWarningIcon = true;

    /// <summary>
    /// Cast to int for the animator's arrowDirection parameter, so the member order (NONE = 0
    /// through DOWN = 4) must match the animator's states.
    /// </summary>
    public enum ARROW_DIRECTION
    {
        NONE,
        LEFT,
        RIGHT,
        UP,
        DOWN
    }

    protected bool _initialized = false;

    /// <summary>
    /// Needs _button to be assigned; otherwise Awake throws when it adds the listener.
    /// </summary>
    protected virtual void Awake()
    {
        this.Button.onClick.AddListener(() => {
            Close();
        });
    }

    /// <summary>
    /// Only sets the flag once; a repeated call logs a message and changes nothing.
    /// </summary>
    public virtual void Init()
    {
        if (!this._initialized)
        {
            this._initialized = true;
        }
        else
        {
            Debug.Log("Failed to initialize, because Init() has already been called.");
        }
    }

    #region Show / Close

    public void Open()
    {
        this.Open(null);
    }

    /// <summary>
    /// A null key keeps the current text. InternalOpen is invoked by its name as a string, so
    /// renaming that method would stop the bubble from ever opening.
    /// </summary>
    public void Open(string key)
    {
        if (key != null)
        {
            this.Text.Key = key;
        }

        Invoke("InternalOpen", 0.1f);
    }
    /// <summary>
    /// Acts only while the object is inactive, so opening a bubble that is already visible just
    /// updates its text. Without an animator, nothing is shown at all.
    /// </summary>
    void InternalOpen()
    {
        if (this._animator != null && !this.gameObject.activeSelf)
        {
            this.gameObject.SetActive(true);
            this._animator.SetBool("isActive", true);
            this._animator.SetInteger("arrowDirection", (int)this.ArrowDirection);
            this._animator.SetTrigger("slideIn");
        }
    }

    /// <summary>
    /// Skipped when the bubble is already inactive. The arrow direction is sent again so the
    /// slide-out matches the side it came in from.
    /// </summary>
    public void Close()
    {
        if (this._animator != null && this.gameObject.activeSelf)
        {
            this._animator.SetBool("isActive", false);
            this._animator.SetInteger("arrowDirection", (int)this.ArrowDirection);
            this._animator.SetTrigger("slideOut");
        }
    }
    
    #endregion

    #region Layout

    /// <summary>
    /// This method should only be called if the text has already been set on Text!
    /// </summary>
    public void UpdateLayout()
    {
        // The main panel's RectTransform, whose height drives both layout modes and is then copied
        // onto this view.
        RectTransform customAnchor = this.MainPanel.GetComponent<RectTransform>();
        // Dynamic mode lets the text overflow and the fitter size the panel to its preferred
        // height. Fixed mode cuts the text with an ellipsis and sets the height to at least
        // MinHeight; for example, a view 40 high with MinHeight 60 gives 60.
        if (this.EnableDynamicHeight)
        {
            this.Text.Textmesh.OverflowMode = TMPro.TextOverflowModes.Overflow;
            this.MainPanelContentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.PreferredSize;
            customAnchor.sizeDelta = new Vector2(customAnchor.sizeDelta.x, customAnchor.sizeDelta.y);
        }
        else
        {
            this.Text.Textmesh.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
            this.MainPanelContentSizeFitter.verticalFit = UnityEngine.UI.ContentSizeFitter.FitMode.Unconstrained;
            customAnchor.sizeDelta = new Vector2(customAnchor.sizeDelta.x, Mathf.Max(this.GetComponent<RectTransform>().rect.height, this.MinHeight));
        }

        // This view's height is set to the main panel's current rect height, so outer layouts size
        // around the bubble.
        this.GetComponent<RectTransform>().sizeDelta = new Vector2(this.GetComponent<RectTransform>().sizeDelta.x, customAnchor.GetComponent<RectTransform>().rect.height);
        // Panel must carry a LayoutElement, or this line throws.
        this.Panel.GetComponent<UnityEngine.UI.LayoutElement>().minHeight = this.MinHeight;

        // Each arrow case below sets both arrows' visibility itself, and NONE hides both.
        this.ImageArrowHorizontal.gameObject.SetActive(true);

        switch (this.ArrowDirection)
        {
            // Horizontal layouts place children in sibling order, so the arrow is placed first to
            // sit on the left, pointing unrotated.
            case ARROW_DIRECTION.LEFT:
                this.MainPanelVerticalLayoutGroup.enabled = false;
                this.MainPanelHorizontalLayoutGroup.enabled = true;
                this.MainPanelHorizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
                // Horizontal Arrow/Panel
                this.ImageArrowHorizontal.gameObject.SetActive(true);
                this.ImageArrowHorizontal.localEulerAngles = new Vector3(0, 0, 0);
                this.ImageArrowHorizontal.SetSiblingIndex(0);
                this.Panel.SetSiblingIndex(1);
                // Deactivate Vertical
                this.ImageArrowVertical.gameObject.SetActive(false);
                break;

            // The arrow is rotated 180 degrees and placed after the panel, so it sits on the
            // right.
            case ARROW_DIRECTION.RIGHT:
                this.MainPanelVerticalLayoutGroup.enabled = false;
                this.MainPanelHorizontalLayoutGroup.enabled = true;
                this.MainPanelHorizontalLayoutGroup.childAlignment = TextAnchor.MiddleRight;
                // Horizontal Arrow/Panel
                this.ImageArrowHorizontal.gameObject.SetActive(true);
                this.ImageArrowHorizontal.localEulerAngles = new Vector3(0, 0, 180);
                this.Panel.SetSiblingIndex(0);
                this.ImageArrowHorizontal.SetSiblingIndex(1);
                // Deactivate Vertical
                this.ImageArrowVertical.gameObject.SetActive(false);
                break;

            // Same scheme on the vertical group: the arrow goes first for UP and last, rotated 180
            // degrees, for DOWN.
            case ARROW_DIRECTION.UP:
                this.MainPanelHorizontalLayoutGroup.enabled = false;
                this.MainPanelVerticalLayoutGroup.enabled = true;
                this.MainPanelVerticalLayoutGroup.childAlignment = TextAnchor.UpperCenter;
                // Vertical Arrow/Panel
                this.ImageArrowVertical.gameObject.SetActive(true);
                this.ImageArrowVertical.localEulerAngles = new Vector3(0, 0, 0);
                this.ImageArrowVertical.SetSiblingIndex(0);
                this.Panel.SetSiblingIndex(1);
                // Deactivate Horizontal
                this.ImageArrowHorizontal.gameObject.SetActive(false);
                break;

            case ARROW_DIRECTION.DOWN:
                this.MainPanelHorizontalLayoutGroup.enabled = false;
                this.MainPanelVerticalLayoutGroup.enabled = true;
                this.MainPanelVerticalLayoutGroup.childAlignment = TextAnchor.LowerCenter;
                // Vertical Arrow/Panel
                this.ImageArrowVertical.gameObject.SetActive(true);
                this.ImageArrowVertical.localEulerAngles = new Vector3(0, 0, 180);
                this.Panel.SetSiblingIndex(0);
                this.ImageArrowVertical.SetSiblingIndex(1);
                // Deactivate Horizontal
                this.ImageArrowHorizontal.gameObject.SetActive(false);
                break;

            // NONE and any unlisted value use the horizontal group with no arrows and leave
            // childAlignment as it was.
            case ARROW_DIRECTION.NONE:
            default:
                this.MainPanelVerticalLayoutGroup.enabled = false;
                this.MainPanelHorizontalLayoutGroup.enabled = true;
                this.ImageArrowHorizontal.gameObject.SetActive(false);
                this.ImageArrowVertical.gameObject.SetActive(false);
                break;
        }

        // The icon follows the stored flag at each layout pass, so changing ShowWarningIcon has no
        // effect until UpdateLayout runs again.
        this.ImageWarning.gameObject.SetActive(this._showWarningIcon);

        this._panelLayoutGroup.spacing = this.Spacing;

        this.Update();
    }

    void Update()
    {
        RectTransform customAnchor = this.MainPanel.GetComponent<RectTransform>();
    }
    #endregion

    #region Properties

    public RectTransform MainPanel
    {
        get { return this._mainPanel; }
        set { this._mainPanel = value; }
    }

    public Button Button
    {
        get { return this._button; }
        set { this._button = value; }
    }

    public HorizontalLayoutGroup MainPanelHorizontalLayoutGroup
    {
        get { return this._mainPanelHorizontalLayoutGroup; }
        set { this._mainPanelHorizontalLayoutGroup = value; }
    }

    public VerticalLayoutGroup MainPanelVerticalLayoutGroup
    {
        get { return this._mainPanelVerticalLayoutGroup; }
        set { this._mainPanelVerticalLayoutGroup = value; }
    }

    public ContentSizeFitter MainPanelContentSizeFitter
    {
        get { return this._mainPanelContentSizeFitter; }
        set { this._mainPanelContentSizeFitter = value; }
    }

    public RectTransform ImageArrowHorizontal
    {
        get { return this._imageArrowHorizontal; }
        set { this._imageArrowHorizontal = value; }
    }

    public RectTransform ImageArrowVertical
    {
        get { return this._imageArrowVertical; }
        set { this._imageArrowVertical = value; }
    }

    public RectTransform Panel
    {
        get { return this._panel; }
        set { this._panel = value; }
    }

    public HorizontalLayoutGroup PanelLayoutGroup
    {
        get { return this._panelLayoutGroup; }
        set { this._panelLayoutGroup = value; }
    }

    public RectTransform ImageWarning
    {
        get { return this._imageWarning; }
        set { this._imageWarning = value; }
    }

    public LocalizedUIText Text
    {
        get { return this._text; }
        set { this._text = value; }
    }

    public Animator Animator
    {
        get { return this._animator; }
        set { this._animator = value; }
    }

    public float MinHeight
    {
        get { return this._minHeight; }
        set { this._minHeight = value; }
    }

    /// <summary>
    /// Only an alias for MinHeight; no unit conversion happens.
    /// </summary>
    public float MinHeightInPixels
    {
        get { return this.MinHeight; }
        set { this.MinHeight = value; }
    }

    public bool EnableDynamicHeight
    {
        get { return this._enableDynamicHeight; }
        set { this._enableDynamicHeight = value; }
    }

    public float Spacing
    {
        get { return this._spacing; }
        set { this._spacing = value; }
    }

    public ARROW_DIRECTION ArrowDirection
    {
        get { return this._arrowDirection; }
        set { this._arrowDirection = value; }
    }

    public bool ShowWarningIcon
    {
        get { return this._showWarningIcon; }
        set { this._showWarningIcon = value; }
    }

    #endregion
}
