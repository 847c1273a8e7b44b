/*
 * Drives a notification view made of a panel with localized text, an optional warning icon and an
 * arrow that can point left, right, up, down or nowhere. Layout settings sit in serialized fields
 * behind plain properties, and UpdateLayout applies them by choosing a horizontal or vertical
 * layout group, ordering the arrow and panel siblings and moving the canvas pivot, then copying
 * the main panel size onto the canvas. Open activates the object after a 0.1 second delay and
 * triggers the slide-in animation. Close, which Awake also wires to the button, only triggers the
 * slide-out and leaves the object active.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UILegacyNotificationView : MonoBehaviour
{
	[SerializeField]
	private Canvas _canvas;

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
	/// The size and spacing fields are stored unconverted and written straight into sizeDelta and
	/// layout spacing; the InPixels properties scale them by this factor.
	/// </summary>
	[SerializeField, HideInInspector]
	private float _pixelsPerUnit = 100f;

	[SerializeField, HideInInspector]
	private float _width = 1f;

	[SerializeField, HideInInspector]
	private float _height = 1f;

	[SerializeField, HideInInspector]
	private bool _enableDynamicHeight = true;

	[SerializeField, HideInInspector]
	private float _minHeight = 1f;

	[SerializeField, HideInInspector]
	private float _spacing = 0;

	[SerializeField, HideInInspector]
	private ARROW_DIRECTION _arrowDirection;

	[SerializeField, HideInInspector]
	private bool _showWarningIcon = true;

	/// <summary>
	/// Only Init reads or sets this flag; nothing else in the class checks it.
	/// </summary>
	protected bool _initialized = false;

	/// <summary>
	/// The numeric values matter, because Open and Close pass the cast int to the animator's
	/// arrowDirection parameter.
	/// </summary>
	public enum ARROW_DIRECTION
	{
		NONE = 0,
		LEFT = 1,
		RIGHT = 2,
		UP = 3,
		DOWN = 4,
	}

	protected virtual void Awake()
	{
		Button.onClick.AddListener(() => {
			Close();
		});
	}

	/// <summary>
	/// A second call only logs a message; the flag is never reset.
	/// </summary>
	public virtual void Init()
	{
		if (_initialized == false)
		{
			_initialized = true;
		}
		else
		{
			Debug.Log("Failed to initialize, because Init() has already been called.");
		}
	}

	/// <summary>
	/// Invoke looks up the method by its name string after 0.1 seconds, so renaming InternalOpen
	/// stops Open from working without a compile error.
	/// </summary>
	public void Open()
	{
		Invoke("InternalOpen", 0.1f);
	}

	private void InternalOpen()
	{
		// A view that is already active is skipped, so a repeated Open does not retrigger slideIn.
		if (_animator != null && gameObject.activeSelf == false)
		{
			gameObject.SetActive(true);
			_animator.SetBool("isActive", true);
			_animator.SetInteger("arrowDirection", (int)ArrowDirection);
			_animator.SetTrigger("slideIn");
		}
	}

	/// <summary>
	/// The GameObject stays active here; CloseAnimationComplete in
	/// UILegacyNotificationViewAnimationController is the shown code that deactivates it.
	/// </summary>
	public void Close()
	{
		if (_animator != null && gameObject.activeSelf == true)
		{
			_animator.SetBool("isActive", false);
			_animator.SetInteger("arrowDirection", (int)ArrowDirection);
			_animator.SetTrigger("slideOut");
		}
	}

	/// <summary>
	/// Call after changing any layout property; nothing else applies them to the UI.
	/// </summary>
	public void UpdateLayout()
	{
		var rectTransformCanvas = Canvas.GetComponent<RectTransform>();
		var rectTransformMainPanel = MainPanel.GetComponent<RectTransform>();

		// With dynamic height, the text overflows and the size fitter sets the height, so only the
		// width is assigned. With a fixed height, the text is cut with an ellipsis and the height
		// is clamped, e.g. Height 0.5 and MinHeight 1 give a height of 1.
		if (EnableDynamicHeight == true)
		{
			Text.Textmesh.OverflowMode = TMPro.TextOverflowModes.Overflow;
			MainPanelContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
			rectTransformMainPanel.sizeDelta = new Vector2(Width, rectTransformMainPanel.sizeDelta.y);
		}
		else
		{
			Text.Textmesh.OverflowMode = TMPro.TextOverflowModes.Ellipsis;
			MainPanelContentSizeFitter.verticalFit = ContentSizeFitter.FitMode.Unconstrained;
			rectTransformMainPanel.sizeDelta = new Vector2(Width, Mathf.Max(Height, MinHeight));
		} 

		// Panel must carry a LayoutElement; the minimum height applies in both height modes.
		Panel.GetComponent<LayoutElement>().minHeight = MinHeight;

		ImageArrowHorizontal.gameObject.SetActive(true);
		// The pivot is placed on the arrow side, so when the size changes the edge with the arrow
		// stays put. Sibling order puts the arrow before or after the panel inside the active
		// layout group.
		switch (ArrowDirection)
		{
			case ARROW_DIRECTION.LEFT:
				{
					rectTransformCanvas.pivot = new Vector2(0f, 0.5f);
					MainPanelVerticalLayoutGroup.enabled = false;
					MainPanelHorizontalLayoutGroup.enabled = true;
					MainPanelHorizontalLayoutGroup.childAlignment = TextAnchor.MiddleLeft;
					ImageArrowHorizontal.gameObject.SetActive(true);
					ImageArrowHorizontal.localEulerAngles = new Vector3(0f, 0f, 0f);
					ImageArrowHorizontal.SetSiblingIndex(0);
					Panel.SetSiblingIndex(1);
					ImageArrowVertical.gameObject.SetActive(false);
				}
				break;

			case ARROW_DIRECTION.RIGHT:
				{
					rectTransformCanvas.pivot = new Vector2(1f, 0.5f);
					MainPanelVerticalLayoutGroup.enabled = false;
					MainPanelHorizontalLayoutGroup.enabled = true;
					MainPanelHorizontalLayoutGroup.childAlignment = TextAnchor.MiddleRight;
					ImageArrowHorizontal.gameObject.SetActive(true);
					// The same arrow image is rotated 180 degrees to point the other way; DOWN
					// does the same with the vertical arrow.
					ImageArrowHorizontal.localEulerAngles = new Vector3(0f, 0f, 180f);
					Panel.SetSiblingIndex(0);
					ImageArrowHorizontal.SetSiblingIndex(1);
					ImageArrowVertical.gameObject.SetActive(false);
				}
				break;

			case ARROW_DIRECTION.UP:
				{
					rectTransformCanvas.pivot = new Vector2(0.5f, 1f);
					MainPanelHorizontalLayoutGroup.enabled = false;
					MainPanelVerticalLayoutGroup.enabled = true;
					MainPanelVerticalLayoutGroup.childAlignment = TextAnchor.UpperCenter;
					ImageArrowVertical.gameObject.SetActive(true);
					ImageArrowVertical.localEulerAngles = new Vector3(0f, 0f, 0f);
					ImageArrowVertical.SetSiblingIndex(0);
					Panel.SetSiblingIndex(1);
					ImageArrowHorizontal.gameObject.SetActive(false);
				}
				break;

			case ARROW_DIRECTION.DOWN:
				{
					rectTransformCanvas.pivot = new Vector2(0.5f, 0f);
					MainPanelHorizontalLayoutGroup.enabled = false;
					MainPanelVerticalLayoutGroup.enabled = true;
					MainPanelVerticalLayoutGroup.childAlignment = TextAnchor.LowerCenter;
					ImageArrowVertical.gameObject.SetActive(true);
					ImageArrowVertical.localEulerAngles = new Vector3(0f, 0f, 180f);
					Panel.SetSiblingIndex(0);
					ImageArrowVertical.SetSiblingIndex(1);
					ImageArrowHorizontal.gameObject.SetActive(false);
				}
				break;

			// Values outside the enum fall through to NONE, which hides both arrows and leaves the
			// horizontal group's alignment unchanged.
			default:
			case ARROW_DIRECTION.NONE:
				{
					rectTransformCanvas.pivot = new Vector2(0.5f, 0.5f);
					MainPanelVerticalLayoutGroup.enabled = false;
					MainPanelHorizontalLayoutGroup.enabled = true;
					ImageArrowHorizontal.gameObject.SetActive(false);
					ImageArrowVertical.gameObject.SetActive(false);
				}
				break;
		}

		ImageWarning.gameObject.SetActive(_showWarningIcon);

		// The raw Spacing value is used here, not SpacingInPixels.
		_panelLayoutGroup.spacing = Spacing;

		// Syncs the canvas size right away instead of waiting for the next frame.
		Update();
	}

	/// <summary>
	/// Unity also calls this every frame while the component is enabled, so the canvas keeps
	/// following the main panel's size.
	/// </summary>
	private void Update()
	{
		var rectTransformCanvas = Canvas.GetComponent<RectTransform>();
		var rectTransformMainPanel = MainPanel.GetComponent<RectTransform>();
		rectTransformCanvas.sizeDelta = rectTransformMainPanel.sizeDelta;
	}

	public Canvas Canvas
	{
		get
		{
			return _canvas;
		}
		set
		{
			_canvas = value;
		}
	}

	public RectTransform MainPanel
	{
		get
		{
			return _mainPanel;
		}
		set
		{
			_mainPanel = value;
		}
	}

	public Button Button
	{
		get
		{
			return _button;
		}
		set
		{
			_button = value;
		}
	}

	public HorizontalLayoutGroup MainPanelHorizontalLayoutGroup
	{
		get
		{
			return _mainPanelHorizontalLayoutGroup;
		}
		set
		{
			_mainPanelHorizontalLayoutGroup = value;
		}
	}

	public VerticalLayoutGroup MainPanelVerticalLayoutGroup
	{
		get
		{
			return _mainPanelVerticalLayoutGroup;
		}
		set
		{
			_mainPanelVerticalLayoutGroup = value;
		}
	}

	public ContentSizeFitter MainPanelContentSizeFitter
	{
		get
		{
			return _mainPanelContentSizeFitter;
		}
		set
		{
			_mainPanelContentSizeFitter = value;
		}
	}

	public RectTransform ImageArrowHorizontal
	{
		get
		{
			return _imageArrowHorizontal;
		}
		set
		{
			_imageArrowHorizontal = value;
		}
	}

	public RectTransform ImageArrowVertical
	{
		get
		{
			return _imageArrowVertical;
		}
		set
		{
			_imageArrowVertical = value;
		}
	}

	public RectTransform Panel
	{
		get
		{
			return _panel;
		}
		set
		{
			_panel = value;
		}
	}

	public HorizontalLayoutGroup PanelLayoutGroup
	{
		get
		{
			return _panelLayoutGroup;
		}
		set
		{
			_panelLayoutGroup = value;
		}
	}

	public RectTransform ImageWarning
	{
		get
		{
			return _imageWarning;
		}
		set
		{
			_imageWarning = value;
		}
	}

	public LocalizedUIText Text
	{
		get
		{
			return _text;
		}
		set
		{
			_text = value;
		}
	}

	public Animator Animator
	{
		get
		{
			return _animator;
		}
		set
		{
			_animator = value;
		}
	}

	public float PixelsPerUnit
	{
		get
		{
			return _pixelsPerUnit;
		}
		set
		{
			_pixelsPerUnit = value;
		}
	}

	public float Width
	{
		get
		{
			return _width;
		}
		set
		{
			_width = value;
		}
	}

	/// <summary>
	/// With PixelsPerUnit 100 and Width 2.5 this reads 250; assigning 300 stores a Width of 3. The
	/// other InPixels properties convert the same way, and PixelsPerUnit must be nonzero for the
	/// setters to give finite values.
	/// </summary>
	public float WidthInPixels
	{
		get
		{
			return (Width * PixelsPerUnit);
		}
		set
		{
			Width = value / PixelsPerUnit;
		}
	}

	public float Height
	{
		get
		{
			return _height;
		}
		set
		{
			_height = value;
		}
	}

	public float HeightInPixels
	{
		get
		{
			return (Height * PixelsPerUnit);
		}
		set
		{
			Height = value / PixelsPerUnit;
		}
	}

	public float MinHeight
	{
		get
		{
			return _minHeight;
		}
		set
		{
			_minHeight = value;
		}
	}

	public float MinHeightInPixels
	{
		get
		{
			return (MinHeight * PixelsPerUnit);
		}
		set
		{
			MinHeight = value / PixelsPerUnit;
		}
	}

	public bool EnableDynamicHeight
	{
		get
		{
			return _enableDynamicHeight;
		}
		set
		{
			_enableDynamicHeight = value;
		}
	}

	public float Spacing
	{
		get
		{
			return _spacing;
		}
		set
		{
			_spacing = value;
		}
	}

	public float SpacingInPixels
	{
		get
		{
			// Reads the backing field directly, which gives the same value as Spacing.
			return (_spacing * PixelsPerUnit);
		}
		set
		{
			Spacing = value / PixelsPerUnit;
		}
	}

	public ARROW_DIRECTION ArrowDirection
	{
		get
		{
			return _arrowDirection;
		}
		set
		{
			_arrowDirection = value;
		}
	}

	public bool ShowWarningIcon
	{
		get
		{
			return _showWarningIcon;
		}
		set
		{
			_showWarningIcon = value;
		}
	}
}
