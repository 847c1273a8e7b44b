using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;

/// <summary>
/// UILegacyGridView
/// </summary>
public class UILegacyGridView : MonoBehaviour {

	/// <summary>
	/// Delegate of Event OnNumberOfRectTransforms
    /// </summary>
    /// <params name="uiGridView">uiGridView</params>
	public delegate int NumberOfRectTransforms(UILegacyGridView uiGridView);
	/// <summary>
	/// Event OnNumberOfRectTransforms, must be added before Init is called. This Event must return the total number of RectTransforms.
	/// </summary>
	public event NumberOfRectTransforms OnNumberOfRectTransforms;

	/// <summary>
	/// Delegate of Event OnRectTransformAtIndex
    /// </summary>
    /// <params name="uiGridView">uiGridView</params>
    /// <params name="rt">rt</params>
    /// <params name="index">index</params>
	public delegate void RectTransformAtIndex (UILegacyGridView uiGridView, RectTransform rt, int index);
	/// <summary>
	/// Event OnRectTransformAtIndex, must be added before Init is called. This Event must provide the customized RectTransform at given index.
	/// </summary>
	public event RectTransformAtIndex OnRectTransformAtIndex;

	/// <summary>
	/// Delegate of Event OnInitDataComplete
    /// </summary>
    /// <params name="uiGridView">uiGridView</params>
	public delegate void InitDataComplete (UILegacyGridView uiGridView);
	/// <summary>
	/// Event OnInitDataComplete. This Event is called after Init has finished.
	/// </summary>
	public event InitDataComplete OnInitDataComplete;

	/// <summary>
	/// Delegate of Event OnRefreshDataComplete
    /// </summary>
    /// <params name="uiGridView">uiGridView</params>
	public delegate void RefreshDataComplete (UILegacyGridView uiGridView);
	/// <summary>
	/// Event OnRefreshDataComplete. This Event is called after RefreshData has finished.
	/// </summary>
	public event RefreshDataComplete OnRefreshDataComplete;

	/// <summary>
	/// SCROLL_DIRECTION
	/// </summary>
	public enum SCROLL_DIRECTION {
		VERTICAL, HORIZONTAL
	}

	[SerializeField]
	private ScrollRect _scrollRect;
	[SerializeField]
	private GridLayoutGroup _gridLayoutGroup;
	[SerializeField]
	private Canvas _canvas;
	[SerializeField, HideInInspector]
	private float _pixelsPerUnit = 100.0f;
	[SerializeField, HideInInspector]
	private bool _useRectTransformAsCanvas = false;
	[SerializeField, HideInInspector]
	private float _width = 1.0f;
	[SerializeField, HideInInspector]
	private float _height = 1.0f;
	[SerializeField, HideInInspector]
	private SCROLL_DIRECTION _scrollDirection = SCROLL_DIRECTION.VERTICAL;
	[SerializeField, HideInInspector]
	private bool _scrollingEnabled = true;
	[SerializeField, HideInInspector]
	private bool _isSquared = false;
	[SerializeField, HideInInspector]
	private float _cellWidth = 1.0f;
	[SerializeField, HideInInspector]
	private float _cellHeight = 1.0f;
	[SerializeField, HideInInspector]
	private int _columns = 1;
	[SerializeField, HideInInspector]
	private int _rows = 1;
	[SerializeField, HideInInspector]
	private int _fitXColumnsInHorizontal;
	[SerializeField, HideInInspector]
	private int _fitXRowsInVertical;
	[SerializeField, HideInInspector]
	private Vector2 _spacing = Vector2.zero;
	[SerializeField]
	private Image _loadingImage;
	[SerializeField, HideInInspector]
	private float _loaderSpeed = 360;
	[SerializeField, HideInInspector]
	private bool _loadAsync = false;
	[SerializeField, HideInInspector]
	private int _loadXItemsSync;
	[SerializeField, HideInInspector]
	private bool _keepInactiveWhileLoading = false;
	[SerializeField, HideInInspector]
	private float _timeBetweenCellLoad;

	protected List<RectTransform> baseRectTransforms = new List<RectTransform>();
	protected List<RectTransform> gridRectTransforms = new List<RectTransform>();

	protected bool _initialized = false;

	protected virtual int BaseOnNumberOfRectTransforms (UILegacyGridView uiGridView) {
		if (OnNumberOfRectTransforms != null) {
			return OnNumberOfRectTransforms (uiGridView);
		}

		return 0;
	}

	protected virtual bool BaseOnNumberOfRectTransformsExist () {
		return OnNumberOfRectTransforms != null;
	}

	protected virtual void BaseOnRectTransformAtIndex (UILegacyGridView uiGridView, RectTransform rt, int index) {
		if (OnRectTransformAtIndex != null) {
			OnRectTransformAtIndex (uiGridView, rt, index);
		}
	}

	protected virtual bool BaseOnRectTransformAtIndexExist () {
		return OnRectTransformAtIndex != null;
	}

	protected virtual void BaseOnInitDataComplete (UILegacyGridView uiGridView) {
		if (OnInitDataComplete != null) {
			OnInitDataComplete (uiGridView);
		}
	}

	protected virtual bool BaseOnInitDataCompleteExist () {
		return OnInitDataComplete != null;
	}

	protected virtual void BaseOnRefreshDataComplete(UILegacyGridView uiGridView) {
		if (OnRefreshDataComplete != null) {
			OnRefreshDataComplete (uiGridView);
		}
	}

	protected virtual bool BaseOnRefreshDataCompleteExist() {
		return OnRefreshDataComplete != null;
	}

	protected virtual void Awake () {
		
	}

	protected virtual void OnDestroy () {
		ScrollRect.onValueChanged.RemoveAllListeners ();
	}

	/// <summary>
	/// Adds listener for scroll rect onValueChanged event. Be sure to call Init before calling OnEnable.
	/// </summary>
	protected virtual void OnEnable () {
		ScrollRect.onValueChanged.AddListener (OnScrollRectValueChanged);
	}

	/// <summary>
	/// Removes listener for scroll rect onValueChanged event.
	/// </summary>
	protected virtual void OnDisable () {
		ScrollRect.onValueChanged.RemoveListener (OnScrollRectValueChanged);
	}

    /// <summary>
    /// Init this instance.
    /// </summary>
    public virtual void Init()
    {
        if (!_initialized)
        {
            _initialized = true;

            if (LoadAsync)
            {
                // The coroutine runs on the CoroutineManager singleton, not on this component.
                // Deactivating this grid therefore does not stop a load that is still in
                // progress; a destroyed grid ends the load at its next step.
                MonoSingleton<CoroutineManager>.Instance.StartCoroutine(InitDataAsync());
            }
            else
            {
                InitDataSync();
            }
        }
        else
        {
			Debug.Log ("Failed to initialize, because initialized has already been called.");
        }
    }

    /// <summary>
    /// Inits the data sync.
    /// </summary>
    protected virtual void InitDataSync()
    {
        //fill base RectTransforms list
        for (int i = 0; i < _gridLayoutGroup.transform.childCount; i++)
        {
            // Every RectTransform on each direct child becomes a template and is hidden, so the
            // templates are never shown as cells themselves. Calling Init again after this runs is
            // blocked by _initialized, which keeps the templates from being collected twice.
            RectTransform[] rts = _gridLayoutGroup.transform.GetChild(i).GetComponents<RectTransform>();
            for (int j = 0; j < rts.Length; j++)
            {
                RectTransform rt = rts[j];
                baseRectTransforms.Add(rt);
                rt.gameObject.SetActive(false);
            }
        }

        //fill gridRectTransforms list with customized ones. Use the customized base RectTransform (baseRectTransforms) to generate the customized ones.
        if (BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist() != false)
        {
            int numOfRects = BaseOnNumberOfRectTransforms(this);
            if (baseRectTransforms.Count > 0 && numOfRects > 0)
            {
                for (int i = 0; i < numOfRects; i++)
                {
                    // Templates are used in turn by index modulo the template count. With 3
                    // templates and 7 cells, the templates used are 0,1,2,0,1,2,0.
                    GameObject go = GameObject.Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);

                    RectTransform rt = go.GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        gridRectTransforms.Add(rt);
                        rt.gameObject.SetActive(true);
                        rt.transform.SetParent(_gridLayoutGroup.transform);
                        rt.transform.localScale = Vector3.one;
                        rt.transform.localPosition = Vector3.zero;

                        //disable the content may overlap from the beginning to ensure only one hideablecontent is activated on initializing.
                        UILegacyGridViewHideableContent hideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);

                        if (hideableContent != null)
                        {
                            // Hideable content starts out inactive. CheckHideableContent at the
                            // end of Init then turns on only the content that overlaps the scroll
                            // rect mask, and calls Load for it.
                            hideableContent.gameObject.SetActive(false);
                        }

                        
                        // The callback runs after the cell is parented and reset. Code in the
                        // callback that reads the cell's hierarchy or layout sees it already
                        // inside the grid.
                        BaseOnRectTransformAtIndex(this, rt, i);
                    }
                }
            }
            else
            {
                Debug.LogWarning("No items available for grid!");
            }
        }
        else
        {
            Debug.LogError("Please make sure OnNumberOfRectTransforms and OnRectTransformAtIndex events are added before calling Init.");
        }

        //disable loading images
        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(false);
        }


        if (gameObject.activeSelf)
        {
            // Toggling an active object off and on runs OnDisable and then OnEnable. This removes
            // and re-adds the scroll listener, so it is registered exactly once after Init. An
            // inactive object is left untouched.
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        BaseOnInitDataComplete(this);
        // This runs after the completion callback, so cell content changed inside the callback is
        // still checked for visibility.
        CheckHideableContent();
    }

    /// <summary>
    /// Inits the data async.
    /// </summary>
    /// <returns>The data async.</returns>
    protected virtual IEnumerator InitDataAsync()
    {
        //activate loading images
        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(true);
        }

        //fill base RectTransforms list
        for (int i = 0; i < _gridLayoutGroup.transform.childCount; i++)
        {
            RectTransform[] rts = _gridLayoutGroup.transform.GetChild(i).GetComponents<RectTransform>();
            for (int j = 0; j < rts.Length; j++)
            {
                RectTransform rt = rts[j];
                baseRectTransforms.Add(rt);
                rt.gameObject.SetActive(false);
            }
        }

        //fill gridRectTransforms list with customized ones. Use the customized base RectTransform (baseRectTransforms) to generate the customized ones.
        if (BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist() != false)
        {
            int numOfRects = BaseOnNumberOfRectTransforms(this);
            if (baseRectTransforms.Count > 0 && numOfRects > 0)
            {
                for (int i = 0; i < numOfRects; i++)
                {
                    GameObject go = GameObject.Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);

                    RectTransform rt = go.GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        gridRectTransforms.Add(rt);

                        //show first X items of the grid instantly
                        rt.gameObject.SetActive(i < LoadXItemsSync || !KeepInactiveWhileLoading);
                        rt.transform.SetParent(_gridLayoutGroup.transform);
                        rt.transform.localScale = Vector3.one;
                        rt.transform.localPosition = Vector3.zero;

                        //disable the content may overlap from the beginning to ensure only one hideablecontent is activated on initializing.
                        UILegacyGridViewHideableContent hideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);

                        // Here the callback runs before the hideable content is shown or hidden.
                        // This is the reverse of the sync path, so the activation below overrides
                        // anything the callback set on that content.
                        BaseOnRectTransformAtIndex(this, rt, i);

                        if (hideableContent != null)
                        {
                            // Only the first LoadXItemsSync cells get their content shown and
                            // loaded immediately. The rest stay hidden until CheckHideableContent
                            // reaches them.
                            hideableContent.gameObject.SetActive(i < LoadXItemsSync ? true : false);

                            if (i < LoadXItemsSync)
                            {
                                hideableContent.Load();
                            }
                        }
                    }

                    //async continues after X items
                    if (i >= LoadXItemsSync)
                    {
                        yield return new WaitForSeconds(TimeBetweenCellLoad);
                        if (this == null) yield break;

                        // Visibility is checked and the spinner hidden once, after the first
                        // delayed cell. The remaining cells keep loading with the spinner off.
                        if (i == LoadXItemsSync)
                        {
                            CheckHideableContent();

                            //disable loading images
                            if (LoadingImage != null)
                            {
                                LoadingImage.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                //activate the remaining items
                foreach (RectTransform rt in gridRectTransforms)
                {
                    rt.gameObject.SetActive(true);
                }
            }
            else
            {
                Debug.LogWarning("No items available for grid!");
            }
        }
        else
        {
            Debug.LogError("Please make sure OnNumberOfRectTransforms and OnRectTransformAtIndex events are added before calling Init.");
        }

        //disable loading images
        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(false);
        }

        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        BaseOnInitDataComplete(this);
        CheckHideableContent();

        yield return null;
    }

    /// <summary>
    /// Gets the cell count.
    /// </summary>
    /// <value>The cell count.</value>
    public int CellCount
    {
        get
        {
            return gridRectTransforms.Count;
        }
    }

    /// <summary>
    /// Gets the cell at index.
    /// </summary>
    /// <returns>The cell at index.</returns>
    /// <param name="index">Index.</param>
    public RectTransform GetCellAtIndex(int index)
    {
        if (index >= 0 && index < gridRectTransforms.Count)
        {
            return gridRectTransforms[index];
        }

        return null;
    }

    /// <summary>
    /// Refresh this instance.
    /// </summary>
    public virtual void RefreshData()
    {
        if (LoadAsync)
        {
            MonoSingleton<CoroutineManager>.Instance.StartCoroutine(RefreshDataAsync());
        }
        else
        {
            RefreshDataSync();
        }
    }

    /// <summary>
    /// Refreshs the data sync.
    /// </summary>
    protected virtual void RefreshDataSync()
    {
        //fill gridRectTransforms list with customized ones. Use the customized base RectTransform (baseRectTransforms) to generate the customized ones.
        //only if InitDataSync or InitDataAsync are called without error
        if (_initialized && BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numOfRects = BaseOnNumberOfRectTransforms(this);
            // Unlike Init, a count of zero is allowed here. The trim loop then destroys every cell
            // and the grid is left empty.
            if (baseRectTransforms.Count > 0)
            {
                //destroy cell beyond the new length of cells
                for (int i = gridRectTransforms.Count - 1; i >= numOfRects; i--)
                {
                    Destroy(gridRectTransforms[i].gameObject);
                    gridRectTransforms.RemoveAt(i);
                }

                for (int i = 0; i < numOfRects; i++)
                {
                    if (i < gridRectTransforms.Count)
                    {
                        //if the cell exists, update data (triggering OnRectTransformAtIndex)
                        RectTransform rt = gridRectTransforms[i];

                        //disable the content may overlap since it might get updated with new data during refresh
                        UILegacyGridViewHideableContent hideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);
                        if (hideableContent != null)
                        {
                            // Reused cells hide their hideable content before the callback refills
                            // them. CheckHideableContent at the end shows and loads again only the
                            // content that is visible.
                            hideableContent.gameObject.SetActive(false);
                        }

                        BaseOnRectTransformAtIndex(this, rt, i);
                    }
                    else
                    {
                        //if the cell doesn't exist, instantiate it and add it to list (triggering OnRectTransformAtIndex)
                        GameObject go = GameObject.Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);

                        RectTransform rt = go.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            gridRectTransforms.Add(rt);
                            rt.gameObject.SetActive(true);
                            rt.transform.SetParent(_gridLayoutGroup.transform);
                            rt.transform.localScale = Vector3.one;
                            rt.transform.localPosition = Vector3.zero;

                            //disable the content may overlap from the beginning to ensure only one hideablecontent is activated on initializing.
                            UILegacyGridViewHideableContent hideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);

                            if (hideableContent != null)
                            {
                                hideableContent.gameObject.SetActive(false);
                            }

                            BaseOnRectTransformAtIndex(this, rt, i);
                        }
                    }
                }
            }
        }

        //disable loading images
        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(false);
        }

        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        BaseOnRefreshDataComplete(this);
        CheckHideableContent();
    }

    /// <summary>
    /// Refreshs the data async.
    /// </summary>
    /// <returns>The data async.</returns>
    protected virtual IEnumerator RefreshDataAsync () {
        //fill gridRectTransforms list with customized ones. Use the customized base RectTransform (baseRectTransforms) to generate the customized ones.
        //only if InitDataSync or InitDataAsync are called without error
        if (_initialized && BaseOnNumberOfRectTransformsExist () && BaseOnRectTransformAtIndexExist ()) {
			int numOfRects = BaseOnNumberOfRectTransforms (this);
			// As in the sync refresh, a count of zero is allowed. The trim loop then destroys
			// every cell and the grid is left empty.
			if (baseRectTransforms.Count > 0) {
                //activate loading images
                if (LoadingImage != null)
                {
                    LoadingImage.gameObject.SetActive(true);
                }

				//destroy cell beyond the new length of cells
				for (int i = gridRectTransforms.Count - 1; i >= numOfRects; i--) {
					Destroy (gridRectTransforms [i].gameObject);
					gridRectTransforms.RemoveAt (i);
				}

				for (int i = 0; i < numOfRects; i++) {
					if (i < gridRectTransforms.Count) {
						//if the cell exists, update data (triggering OnRectTransformAtIndex)
						RectTransform rt = gridRectTransforms [i];

						//keep the cell inactive while loading if requested
                        rt.gameObject.SetActive(!KeepInactiveWhileLoading);

                        //disable the content may overlap since it might get updated with new data during refresh
                        UILegacyGridViewHideableContent hideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);
						if (hideableContent != null) {
                            hideableContent.gameObject.SetActive(false);
						}

						BaseOnRectTransformAtIndex (this, rt, i);
					} else {
				        //if the cell doesn't exist, instantiate it and add it to list (triggering OnRectTransformAtIndex)
                        GameObject go = GameObject.Instantiate (baseRectTransforms [i % baseRectTransforms.Count].gameObject);

						RectTransform rt = go.GetComponent<RectTransform> ();
						if (rt != null) {
							gridRectTransforms.Add (rt);

							//show first X items of the grid instantly
                            rt.gameObject.SetActive(i < LoadXItemsSync || !KeepInactiveWhileLoading);
                            rt.transform.SetParent (_gridLayoutGroup.transform);
							rt.transform.localScale = Vector3.one;
							rt.transform.localPosition = Vector3.zero;

							//disable the content may overlap from the beginning to ensure only one hideablecontent is activated on initializing.
							UILegacyGridViewHideableContent hideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent> (true);

							BaseOnRectTransformAtIndex (this, rt, i);

							if (hideableContent != null) {
								hideableContent.gameObject.SetActive (i < LoadXItemsSync ? true : false);

								if (i < LoadXItemsSync) {
									hideableContent.Load ();
								}
							}
						}
					}

					//async continues after X items
					if (i >= LoadXItemsSync) {
						yield return new WaitForSeconds (TimeBetweenCellLoad);
						if (this == null) yield break;

						if (i == LoadXItemsSync) {
							CheckHideableContent ();

							//disable loading images
							if (LoadingImage != null) {
								LoadingImage.gameObject.SetActive (false);
							}
						}
					}
				}

                //activate the remaining items
                foreach (RectTransform rt in gridRectTransforms)
                {
                    rt.gameObject.SetActive(true);
                }

                //disable loading images
                if (LoadingImage != null)
                {
                    LoadingImage.gameObject.SetActive(false);
                }
            }
		}
		
		if (gameObject.activeSelf) {
			gameObject.SetActive (false);
			gameObject.SetActive (true);
		}

		BaseOnRefreshDataComplete (this);
		CheckHideableContent ();

		yield return null;
	}

	public virtual void Open () {
		// Activation is delayed by 0.1 seconds using Invoke with a method name. Renaming
		// InternalOpen breaks this call without a compile error.
		Invoke ("InternalOpen", 0.1f);
	}

	private void InternalOpen () {
		gameObject.SetActive (true);
	}

	public virtual void Close () {
		gameObject.SetActive (false);
	}

	public ScrollRect ScrollRect {
		get {
			return _scrollRect;
		}
		set {
			_scrollRect = value;
		}
	}

	public GridLayoutGroup GridLayoutGroup {
		get {
			return _gridLayoutGroup;
		}
		set {
			_gridLayoutGroup = value;
		}
	}

	public Canvas Canvas {
		get {
			return _canvas;
		}
		set {
			_canvas = value;
		}
	}

	public bool UseRectTransformAsCanvas {
		get {
			return _useRectTransformAsCanvas;
		}
		set {
			_useRectTransformAsCanvas = value;
		}
	}

	public float PixelsPerUnit {
		get {
			return _pixelsPerUnit;
		}
		set {
			_pixelsPerUnit = value;
		}
	}

	public float Width {
		get {
			if (UseRectTransformAsCanvas) {
				// With UseRectTransformAsCanvas set, the size comes from the ScrollRect's own rect
				// and the setter value is ignored. The Pixels variants then scale that rect size
				// by PixelsPerUnit.
				return ScrollRect.GetComponent<RectTransform> ().rect.width;
			}
			return _width;
		}
		set {
			_width = value;
		}
	}

	public float WidthInPixels {
		get {
			return Width * PixelsPerUnit;
		}
		set {
			// The value is divided by PixelsPerUnit, so a PixelsPerUnit of 0 yields infinity. With
			// the default of 100, 250 pixels becomes 2.5.
			Width = value / PixelsPerUnit;
		}
	}

	public float Height {
		get {
			if (UseRectTransformAsCanvas) {
				return ScrollRect.GetComponent<RectTransform> ().rect.height;
			}
			return _height;
		}
		set {
			_height = value;
		}
	}

	public float HeightInPixels {
		get {
			return Height * PixelsPerUnit;
		}
		set {
			Height = value / PixelsPerUnit;
		}
	}

	public bool IsSquared {
		get {
			return _isSquared;
		}
		set {
			_isSquared = value;
		}
	}

	public float CellWidth {
		get {
			return _cellWidth;
		}
		set {
			_cellWidth = value;
		}
	}

	public float CellWidthInPixels {
		get {
			return CellWidth * PixelsPerUnit;
		}
		set {
			CellWidth = value / PixelsPerUnit;
		}
	}

	public float CellHeight {
		get {
			return _cellHeight;
		}
		set {
			_cellHeight = value;
		}
	}

	public float CellHeightInPixels {
		get {
			return CellHeight * PixelsPerUnit;
		}
		set {
			CellHeight = value / PixelsPerUnit;
		}
	}

	public int Columns {
		get {
			return _columns;
		}
		set {
			// Values of 0 or less are logged and ignored, which keeps the last valid value.
			// UpdateLayout divides by this count, so it must stay at least 1.
			if (value > 0) {
				_columns = value;
			} else {
				Debug.LogError ("Columns should have a minimum of 1.", this.gameObject);
			}
		}
	}

	public int Rows {
		get {
			return _rows;
		}
		set {
			if (value > 0) {
				_rows = value;
			} else {
				Debug.LogError ("Rows should have a minimum of 1.", this.gameObject);
			}
		}
	}

	public int FitXColumnsInHorizontal {
		get {
			return _fitXColumnsInHorizontal;
		}
		set {
			_fitXColumnsInHorizontal = value;
		}
	}

	public int FitXRowsInVertical {
		get {
			return _fitXRowsInVertical;
		}
		set {
			_fitXRowsInVertical = value;
		}
	}

	public Vector2 Spacing {
		get {
			return _spacing;
		}
		set {
			_spacing = value;
		}
	}

	public Vector2 SpacingInPixels {
		get {
			return new Vector2 (Spacing.x * PixelsPerUnit, Spacing.y * PixelsPerUnit);
		}
		set {
			Spacing = new Vector2 (value.x / PixelsPerUnit, value.y / PixelsPerUnit);
		}
	}

	public SCROLL_DIRECTION ScrollDirection {
		get {
			return _scrollDirection;
		}
		set {
			_scrollDirection = value;
		}
	}

	public bool ScrollingEnabled {
		get {
			return _scrollingEnabled;
		}
		set {
			_scrollingEnabled = value;
		}
	}

	public Image LoadingImage {
		get {
			return _loadingImage;
		}
		set {
			_loadingImage = value;
		}
	}

	public bool LoadAsync {
		get {
			return _loadAsync;
		}
		set {
			_loadAsync = value;
		}
	}

	public int LoadXItemsSync {
		get {
			return _loadXItemsSync;
		}
		set {
			_loadXItemsSync = value;
		}
	}

	public bool KeepInactiveWhileLoading {
		get {
			return _keepInactiveWhileLoading;
		}
		set {
			_keepInactiveWhileLoading = value;
		}
	}

	public float TimeBetweenCellLoad {
		get {
			return _timeBetweenCellLoad;
		}
		set {
			_timeBetweenCellLoad = value;
		}
	}

	public float LoaderSpeed {
		get {
			return _loaderSpeed;
		}
		set {
			_loaderSpeed = value;
		}
	}

	public bool Initialized {
		get {
			return _initialized;
		}
	}

	private void Update () {
		if (LoadingImage != null) {
			// The spinner turns LoaderSpeed degrees per second around the back axis, which is
			// clockwise on screen. The default of 360 gives one turn per second.
			LoadingImage.transform.Rotate (Vector3.back, LoaderSpeed * Time.deltaTime);
		}
	}

	public void UpdateLayout () {
		if (!UseRectTransformAsCanvas && Canvas != null) {
			// The canvas is sized only when it is not itself the source of Width and Height.
			// Otherwise it would be resizing the same rect it reads from.
			Canvas.GetComponent<RectTransform> ().sizeDelta = new Vector2(Width, Height);
		}

		ScrollRect.vertical = ScrollDirection == SCROLL_DIRECTION.VERTICAL && ScrollingEnabled;
		ScrollRect.horizontal = ScrollDirection == SCROLL_DIRECTION.HORIZONTAL && ScrollingEnabled;

		if (ScrollDirection == SCROLL_DIRECTION.VERTICAL) {
			GridLayoutGroup.startAxis = GridLayoutGroup.Axis.Horizontal;
			GridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
			GridLayoutGroup.constraintCount = Columns;

			// Cells fill the width minus the gaps between columns. For example, Width 10, 3
			// columns and spacing 0.5 give (10 - 2*0.5)/3 = 3 per cell.
			float width = (Width - (Columns-1) * Spacing.x) / Columns;
			float height = 0;
			// Squared cells take precedence over FitXRowsInVertical. A fit count of 0 or less
			// falls back to the fixed CellHeight.
			if (IsSquared) {
				height = width;
			} else if (FitXRowsInVertical > 0) {
				height = (Height - (FitXRowsInVertical-1) * Spacing.y) / FitXRowsInVertical;
			} else {
				height = CellHeight;
			}

			GridLayoutGroup.cellSize = new Vector2 (width, height);
			GridLayoutGroup.spacing = Spacing;
		} else if (ScrollDirection == SCROLL_DIRECTION.HORIZONTAL) {
			GridLayoutGroup.startAxis = GridLayoutGroup.Axis.Vertical;
			GridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
			GridLayoutGroup.constraintCount = Rows;

			// This mirrors the vertical case with rows. For example, Height 6, 2 rows and spacing
			// 1 give (6 - 1)/2 = 2.5 per cell.
			float height = (Height - (Rows-1) * Spacing.y) / Rows;
			float width = 0;
			if (IsSquared) {
				width = height;
			} else if (FitXColumnsInHorizontal > 0) {
				width = (Width - (FitXColumnsInHorizontal-1) * Spacing.x) / FitXColumnsInHorizontal;
			} else {
				width = CellWidth;
			}

			GridLayoutGroup.cellSize = new Vector2 (width, height);
			GridLayoutGroup.spacing = Spacing;
		}
	}

	protected virtual void OnScrollRectValueChanged (Vector2 value) {
		CheckHideableContent ();
	}

    /// <summary>
    /// Calls Load and Unload on hideable content and shows or hides it based on whether or not it overlaps with the scroll rect.
    /// </summary>
    protected void CheckHideableContent () {
		foreach (RectTransform rt in gridRectTransforms) {
			UILegacyGridViewHideableContent[] hideableContents = rt.GetComponentsInChildren<UILegacyGridViewHideableContent> (true);

			if (hideableContents.Length > 0) {
				UILegacyGridViewHideableContent hideableContent = hideableContents [0];

				// Visibility is only checked when the ScrollRect has a Mask component. Without
				// one, hideable content keeps whatever state it was last set to.
				Mask scrollRectMask = ScrollRect.GetComponent<Mask> ();

				if (hideableContent != null && scrollRectMask != null) {
					RectTransform hcrt = hideableContent.GetComponent<RectTransform> ();

					Rect rect1 = new Rect ();
					Rect rect1Raw = scrollRectMask.rectTransform.rect;
					rect1.size = rect1Raw.size;
					// Both rects are rebuilt centred on their world positions but keep their local
					// sizes. The overlap test is therefore only accurate while the two share the
					// same scale and neither is rotated.
					rect1.center = scrollRectMask.rectTransform.position;

					Rect rect2 = new Rect ();
					Rect rect2Raw = hcrt.rect;
					rect2.size = rect2Raw.size;
					rect2.center = hcrt.position;

					// Unload and Load fire only when the active state actually changes. Content
					// that is already hidden or already shown is not reloaded on every scroll
					// event.
					if (!rect1.Overlaps(rect2, true)) {

						if (hideableContent.gameObject.activeInHierarchy) {
							hideableContent.gameObject.SetActive (false);
							hideableContent.Unload ();
						}
					} else if (rect1.Overlaps(rect2, true) && !hideableContent.gameObject.activeInHierarchy) {
						hideableContent.gameObject.SetActive (true);
						hideableContent.Load ();
					}
				}
			}
		}
	}
}
