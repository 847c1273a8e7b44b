/*
 * Builds a scrollable grid of UI cells by cloning the template children of a GridLayoutGroup. The
 * cell count and the setup of each cell come from two events, which must be subscribed before
 * Init. Init and RefreshData either build every cell in one call or, when LoadAsync is set, run a
 * coroutine on the CoroutineManager singleton. That coroutine creates the first LoadXItemsSync
 * cells at once and spaces the rest by TimeBetweenCellLoad, while a loading image spins in Update.
 * Cells live in gridRectTransforms, which a refresh reuses, trims or extends. After each build and
 * each scroll change, a deferred pass shows and loads each cell's UIGridViewHideableContent only
 * while it overlaps the ScrollRect's Mask, and UpdateLayout sizes the cells from the view's size,
 * count and spacing.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine.Events;

/// <summary>
/// Fields hidden from the inspector are reached through the public properties near the end; only
/// the ScrollRect, the GridLayoutGroup and the loading image are shown directly.
/// </summary>
public class UIGridView : MonoBehaviour
{
    /// <summary>
    /// Its onValueChanged drives the visibility pass, its Mask component defines the visible
    /// region, and UpdateLayout sets its vertical and horizontal flags.
    /// </summary>
    [SerializeField]
    private ScrollRect _scrollRect;
    /// <summary>
    /// Children present under this group when Init runs become templates; every clone is parented
    /// back under it.
    /// </summary>
    [SerializeField]
    private GridLayoutGroup _gridLayoutGroup;
    [SerializeField, HideInInspector]
    private SCROLL_DIRECTION _scrollDirection;
    [SerializeField, HideInInspector]
    private bool _isSquared;
    [SerializeField, HideInInspector]
    private int _fitXColumnsInHorizontal;
    [SerializeField, HideInInspector]
    private int _fitXRowsInVertical;

    [SerializeField, HideInInspector]
    private bool _scrollingEnabled = true;

    [SerializeField, HideInInspector]
    private float _cellWidth = 1.0f;
    [SerializeField, HideInInspector]
    private float _cellHeight = 1.0f;
    [SerializeField, HideInInspector]
    private int _columns = 1;
    [SerializeField, HideInInspector]
    private int _rows = 1;
    [SerializeField, HideInInspector]
    private Vector2 _spacing = Vector2.zero;

    [SerializeField]
    private Image _loadingImage;
    [SerializeField, HideInInspector]
    private bool _loadAsync;
    [SerializeField, HideInInspector]
    private int _loadXItemsSync;
    [SerializeField, HideInInspector]
    private bool _keepInactiveWhileLoading;
    [SerializeField, HideInInspector]
    private float _timeBetweenCellLoad;
    [SerializeField, HideInInspector]
    private float _loaderSpeed = 360.0f;

    /// <summary>
    /// Set at the start of Init, before any asynchronous build finishes; it blocks a second Init
    /// and gates both refresh paths.
    /// </summary>
    protected bool _initialized;

    /// <summary>
    /// Template cells, deactivated and cloned round-robin by index modulo their count.
    /// </summary>
    protected List<RectTransform> baseRectTransforms = new List<RectTransform>();
    /// <summary>
    /// Clones in index order, so a cell's position in this list equals the index passed to
    /// OnRectTransformAtIndex.
    /// </summary>
    protected List<RectTransform> gridRectTransforms = new List<RectTransform>();

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private NumberOfRectTransforms _OnNumberOfRectTransforms;
    /// <summary>
    /// Add and remove retry a compare-exchange: each pass builds a combined delegate from the value
    /// read, and stores it only if the field still holds that value. A concurrent change makes the
    /// loop rebuild from the newer value, so no subscription is lost.
    /// </summary>
    public event NumberOfRectTransforms OnNumberOfRectTransforms
    {
        add
        {
            NumberOfRectTransforms tempOn;
            NumberOfRectTransforms tempCombine;
            tempOn = _OnNumberOfRectTransforms;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnNumberOfRectTransforms, (NumberOfRectTransforms)System.Delegate.Combine(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
        remove
        {
            NumberOfRectTransforms tempOn;
            NumberOfRectTransforms tempCombine;
            tempOn = _OnNumberOfRectTransforms;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnNumberOfRectTransforms, (NumberOfRectTransforms)System.Delegate.Remove(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
    }

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private RectTransformAtIndex _OnRectTransformAtIndex;
    /// <summary>
    /// Same compare-exchange add and remove pattern as OnNumberOfRectTransforms.
    /// </summary>
    public event RectTransformAtIndex OnRectTransformAtIndex
    {
        add
        {
            RectTransformAtIndex tempOn;
            RectTransformAtIndex tempCombine;
            tempOn = _OnRectTransformAtIndex;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnRectTransformAtIndex, (RectTransformAtIndex)System.Delegate.Combine(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
        remove
        {
            RectTransformAtIndex tempOn;
            RectTransformAtIndex tempCombine;
            tempOn = _OnRectTransformAtIndex;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnRectTransformAtIndex, (RectTransformAtIndex)System.Delegate.Remove(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
    }

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private InitDataComplete _OnInitDataComplete;
    /// <summary>
    /// Same compare-exchange pattern; raised at the end of each Init path.
    /// </summary>
    public event InitDataComplete OnInitDataComplete
    {
        add
        {
            InitDataComplete tempOn;
            InitDataComplete tempCombine;
            tempOn = _OnInitDataComplete;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnInitDataComplete, (InitDataComplete)System.Delegate.Combine(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
        remove
        {
            InitDataComplete tempOn;
            InitDataComplete tempCombine;
            tempOn = _OnInitDataComplete;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnInitDataComplete, (InitDataComplete)System.Delegate.Remove(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
    }

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private RefreshDataComplete _OnRefreshDataComplete;
    /// <summary>
    /// Same compare-exchange pattern; raised at the end of each refresh path.
    /// </summary>
    public event RefreshDataComplete OnRefreshDataComplete
    {
        add
        {
            RefreshDataComplete tempOn;
            RefreshDataComplete tempCombine;
            tempOn = _OnRefreshDataComplete;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnRefreshDataComplete, (RefreshDataComplete)System.Delegate.Combine(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
        remove
        {
            RefreshDataComplete tempOn;
            RefreshDataComplete tempCombine;
            tempOn = _OnRefreshDataComplete;
            do
            {
                tempCombine = tempOn;
                tempOn = System.Threading.Interlocked.CompareExchange(ref _OnRefreshDataComplete, (RefreshDataComplete)System.Delegate.Remove(tempCombine, value), tempOn);
            } while (tempOn != tempCombine);
        }
    }

    #region BaseEvents
    /// <summary>
    /// Copies the delegate to a local so a concurrent unsubscribe cannot null it between the check
    /// and the call. With several subscribers, the multicast call returns the last one's result,
    /// and with none it returns 0.
    /// </summary>
    protected virtual int BaseOnNumberOfRectTransforms(UIGridView uiGridView)
    {
        NumberOfRectTransforms tempOn = _OnNumberOfRectTransforms;
        if (tempOn != null)
        {
            return tempOn(uiGridView);
        }
        return 0;
    }
    /// <summary>
    /// The build methods require both this and the per-index event before they create any cell.
    /// </summary>
    protected virtual bool BaseOnNumberOfRectTransformsExist()
    {
        NumberOfRectTransforms tempOn = _OnNumberOfRectTransforms;
        return tempOn != null;
    }

    /// <summary>
    /// Raised for every cell, new or reused, with its RectTransform and index, so subscribers can
    /// fill in the content.
    /// </summary>
    protected virtual void BaseOnRectTransformAtIndex(UIGridView uiGridView, RectTransform rt, int index)
    {
        RectTransformAtIndex tempOn = _OnRectTransformAtIndex;
        if (tempOn != null)
        {
            tempOn(uiGridView, rt, index);
        }
    }
    protected virtual bool BaseOnRectTransformAtIndexExist()
    {
        RectTransformAtIndex tempOn = _OnRectTransformAtIndex;
        return tempOn != null;
    }

    /// <summary>
    /// Raised at the end of Init even when nothing was built because an event was missing or the
    /// count was zero.
    /// </summary>
    protected virtual void BaseOnInitDataComplete(UIGridView uiGridView)
    {
        InitDataComplete tempOn = _OnInitDataComplete;
        if (tempOn != null)
        {
            tempOn(uiGridView);
        }
    }
    protected virtual bool BaseOnInitDataCompleteExist()
    {
        InitDataComplete tempOn = _OnInitDataComplete;
        return tempOn != null;
    }

    /// <summary>
    /// Raised at the end of a refresh even when _initialized is false and no cell changed.
    /// </summary>
    protected virtual void BaseOnRefreshDataComplete(UIGridView uiGridView)
    {
        RefreshDataComplete tempOn = _OnRefreshDataComplete;
        if (tempOn != null)
        {
            tempOn(uiGridView);
        }
    }
    protected virtual bool BaseOnRefreshDataCompleteExist()
    {
        RefreshDataComplete tempOn = _OnRefreshDataComplete;
        return tempOn != null;
    }
    #endregion

    /// <summary>
    /// Empty virtual hook for subclasses.
    /// </summary>
    protected virtual void Awake()
    {
    }

    /// <summary>
    /// Removes every listener on the ScrollRect's onValueChanged, including any added by other
    /// components.
    /// </summary>
    protected virtual void OnDestroy()
    {
        ScrollRect.onValueChanged.RemoveAllListeners();
    }

    /// <summary>
    /// Pairs with OnDisable so one listener exists per enable; the SetActive(false)/SetActive(true)
    /// toggles in the build methods pass through both.
    /// </summary>
    protected virtual void OnEnable()
    {
        ScrollRect.onValueChanged.AddListener(OnScrollRectValueChanged);
    }
    protected virtual void OnDisable()
    {
        ScrollRect.onValueChanged.RemoveListener(OnScrollRectValueChanged);
    }

    /// <summary>
    /// Call once, after subscribing OnNumberOfRectTransforms and OnRectTransformAtIndex. The
    /// coroutine is hosted on the CoroutineManager, so disabling this grid does not stop it; the
    /// `this == null` checks after each wait end it once this component is destroyed.
    /// </summary>
    public virtual void Init()
    {
        if (!_initialized)
        {
            _initialized = true;
            if (LoadAsync)
            {
                MonoSingleton<CoroutineManager>.Instance.StartCoroutine(InitDataAsync());
            }
            else
            {
                InitDataSync();
            }
        }
        else
        {
            Debug.Log("Failed to initialize, because initialized has already been called.");
        }
    }

    /// <summary>
    /// Templates are gathered here only; later refreshes reuse this list without rereading the
    /// children.
    /// </summary>
    protected virtual void InitDataSync()
    {
        // Get base rect transforms from previous layout group
        for (int i = 0; i < _gridLayoutGroup.transform.childCount; i++)
        {
            // Each template is deactivated so that only clones appear in the grid.
            foreach (RectTransform rt in _gridLayoutGroup.transform.GetChild(i).GetComponents<RectTransform>())
            {
                baseRectTransforms.Add(rt);
                rt.gameObject.SetActive(false);
            }
        }

        // Without both events, an error is logged but the completion event and the visibility pass
        // still run.
        if (BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);
            // With no templates or a count of 0 or less, nothing is created and only a warning is
            // logged.
            if (baseRectTransforms.Count > 0 && numberOfRectTransforms > 0)
            {
                for (int i = 0; i < numberOfRectTransforms; i++)
                {
                    // Round-robin choice of template: with 2 templates and 5 cells, indices 0 to 4
                    // clone templates 0, 1, 0, 1, 0.
                    GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                    RectTransform rt = go.GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        gridRectTransforms.Add(rt);
                        // Clones copy the template's inactive state, so each clone is switched on
                        // explicitly.
                        rt.gameObject.SetActive(true);
                        // Parenting keeps the world position by default, so scale and local
                        // position are then reset to let the GridLayoutGroup place the cell.
                        rt.transform.SetParent(_gridLayoutGroup.transform);
                        rt.transform.localScale = Vector3.one;
                        rt.transform.localPosition = Vector3.zero;

                        // Passing true finds the content even when inactive; it starts hidden and
                        // the visibility pass later shows the pieces that are in view.
                        UIGridViewHideableContent hideableContent = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                        if (hideableContent != null)
                        {
                            hideableContent.gameObject.SetActive(false);
                        }
                        // Raised after parenting, so subscribers see the cell in its final
                        // hierarchy.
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

        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(false);
        }

        // Cycling the active state runs OnDisable and OnEnable on this object and its active
        // children; it is skipped when this object is itself inactive.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        // Subscribers run before the visibility pass, which itself waits one frame, so hideable
        // content is not yet in its final state when they are called.
        BaseOnInitDataComplete(this);
        // Starts a coroutine on this component, so it needs this object to be active.
        CheckHideableContent();
    }
    /// <summary>
    /// Same outcome as InitDataSync, but spread over frames, with the loader visible while it
    /// works.
    /// </summary>
    protected virtual IEnumerator InitDataAsync()
    {
        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(true);
        }

        // Get base rect transforms from previous layout group
        for (int i = 0; i < _gridLayoutGroup.transform.childCount; i++)
        {
            foreach (RectTransform rt in _gridLayoutGroup.transform.GetChild(i).GetComponents<RectTransform>())
            {
                baseRectTransforms.Add(rt);
                rt.gameObject.SetActive(false);
            }
        }

        if (BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);
            if (baseRectTransforms.Count > 0 && numberOfRectTransforms > 0)
            {
                for (int i = 0; i < numberOfRectTransforms; i++)
                {
                    GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                    RectTransform rt = go.GetComponent<RectTransform>();
                    if (rt != null)
                    {
                        gridRectTransforms.Add(rt);
                        // Example: with LoadXItemsSync 4 and KeepInactiveWhileLoading true, cells
                        // 0 to 3 start active and later cells stay inactive until the final loop.
                        rt.gameObject.SetActive(i < LoadXItemsSync || !KeepInactiveWhileLoading);
                        rt.transform.SetParent(_gridLayoutGroup.transform);
                        rt.transform.localScale = Vector3.one;
                        rt.transform.localPosition = Vector3.zero;

                        UIGridViewHideableContent hideableContent = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                        // Unlike the sync path, the event is raised before the content state is
                        // set; only the first LoadXItemsSync cells get their content shown and
                        // Load called here.
                        BaseOnRectTransformAtIndex(this, rt, i);
                        if (hideableContent != null)
                        {
                            hideableContent.gameObject.SetActive(i < LoadXItemsSync);
                            if (i < LoadXItemsSync)
                            {
                                hideableContent.Load();
                            }
                        }
                    }

                    // Example: with LoadXItemsSync 3, a wait of 0.1 s and 10 cells, cells 0 to 2
                    // appear at once and indices 3 to 9 each add a wait, about 0.7 s in total.
                    if (i >= LoadXItemsSync)
                    {
                        yield return new WaitForSeconds(TimeBetweenCellLoad);
                        // Unity's overloaded == reports a destroyed component as null, which ends
                        // the externally hosted coroutine.
                        if (this == null) yield break;
                        // After the first delayed wait, the visible cells are checked and the
                        // loader is hidden, so the first cells show while the rest keep loading.
                        // If LoadXItemsSync is at least the count, this never fires, and the
                        // loader is hidden after the loop.
                        if (i == LoadXItemsSync)
                        {
                            CheckHideableContent();
                            if (LoadingImage != null)
                            {
                                LoadingImage.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                // Switches on every cell, including those kept inactive while loading.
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
    /// Counts created clones; during an asynchronous build it grows over several frames.
    /// </summary>
    public int CellCount
    {
        get
        {
            return gridRectTransforms.Count;
        }
    }
    /// <summary>
    /// Returns null for any index outside the current cell list.
    /// </summary>
    public RectTransform GetCellAtIndex(int index)
    {
        if (index >= 0 && index < gridRectTransforms.Count)
        {
            return gridRectTransforms[index];
        }
        return null;
    }

    /// <summary>
    /// Does not check _initialized itself; both refresh paths skip the rebuild when it is false but
    /// still raise OnRefreshDataComplete.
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
    /// Reuses, trims or extends the existing cells so that their count matches the new count from
    /// OnNumberOfRectTransforms.
    /// </summary>
    protected virtual void RefreshDataSync()
    {
        if (_initialized && BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);
            if (baseRectTransforms.Count > 0)
            {
                // Removes from the end so each RemoveAt index stays valid; for example, 8 cells
                // and a new count of 5 destroy indices 7, 6 and 5.
                for (int i = gridRectTransforms.Count - 1; i >= numberOfRectTransforms; i--)
                {
                    Destroy(gridRectTransforms[i].gameObject);
                    gridRectTransforms.RemoveAt(i);
                }

                for (int i = 0; i < numberOfRectTransforms; i++)
                {
                    // A reused cell has its hideable content hidden and is passed to the event
                    // again with its new data.
                    if (i < gridRectTransforms.Count)
                    {
                        RectTransform rt = gridRectTransforms[i];

                        UIGridViewHideableContent hideableContent = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                        if (hideableContent != null)
                        {
                            hideableContent.gameObject.SetActive(false);
                        }

                        BaseOnRectTransformAtIndex(this, rt, i);
                    }
                    else
                    {
                        // Extra cells are cloned from the templates captured at Init, the same way
                        // as in InitDataSync.
                        GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                        RectTransform rt = go.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            gridRectTransforms.Add(rt);
                            rt.gameObject.SetActive(true);
                            rt.transform.SetParent(_gridLayoutGroup.transform);
                            rt.transform.localScale = Vector3.one;
                            rt.transform.localPosition = Vector3.zero;

                            UIGridViewHideableContent hideableContent = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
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

        // Hidden even though the sync refresh never shows the loader.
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
    /// Asynchronous counterpart of RefreshDataSync, paced by LoadXItemsSync and
    /// TimeBetweenCellLoad.
    /// </summary>
    protected virtual IEnumerator RefreshDataAsync()
    {
        if (_initialized && BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);
            // As in the sync refresh, a count of 0 is allowed and every cell is destroyed.
            if (baseRectTransforms.Count > 0)
            {
                if (LoadingImage != null)
                {
                    LoadingImage.gameObject.SetActive(true);
                }

                for (int i = gridRectTransforms.Count - 1; i >= numberOfRectTransforms; i--)
                {
                    Destroy(gridRectTransforms[i].gameObject);
                    gridRectTransforms.RemoveAt(i);
                }

                for (int i = 0; i < numberOfRectTransforms; i++)
                {
                    if (i < gridRectTransforms.Count)
                    {
                        RectTransform rt = gridRectTransforms[i];

                        // Reused cells are hidden while loading whenever KeepInactiveWhileLoading
                        // is set, with no exemption below LoadXItemsSync, and their content waits
                        // for the visibility pass.
                        rt.gameObject.SetActive(!KeepInactiveWhileLoading);

                        UIGridViewHideableContent hideableContent = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                        if (hideableContent != null)
                        {
                            hideableContent.gameObject.SetActive(false);
                        }

                        BaseOnRectTransformAtIndex(this, rt, i);
                    }
                    else
                    {
                        GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                        RectTransform rt = go.GetComponent<RectTransform>();
                        if (rt != null)
                        {
                            gridRectTransforms.Add(rt);
                            rt.gameObject.SetActive(i < LoadXItemsSync || !KeepInactiveWhileLoading);
                            rt.transform.SetParent(_gridLayoutGroup.transform);
                            rt.transform.localScale = Vector3.one;
                            rt.transform.localPosition = Vector3.zero;

                            UIGridViewHideableContent hideableContent = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                            BaseOnRectTransformAtIndex(this, rt, i);
                            if (hideableContent != null)
                            {
                                hideableContent.gameObject.SetActive(i < LoadXItemsSync);
                                if (i < LoadXItemsSync)
                                {
                                    hideableContent.Load();
                                }
                            }
                        }
                    }

                    // The wait applies to every index at or above LoadXItemsSync, whether the cell
                    // was reused or newly created.
                    if (i >= LoadXItemsSync)
                    {
                        yield return new WaitForSeconds(TimeBetweenCellLoad);
                        if (this == null) yield break;
                        if (i == LoadXItemsSync)
                        {
                            CheckHideableContent();
                            if (LoadingImage != null)
                            {
                                LoadingImage.gameObject.SetActive(false);
                            }
                        }
                    }
                }

                // Switches on every cell once the loop ends, undoing any inactivity used while
                // loading.
                foreach (RectTransform rt in gridRectTransforms)
                {
                    rt.gameObject.SetActive(true);
                }

                if (LoadingImage != null)
                {
                    LoadingImage.gameObject.SetActive(false);
                }

            }
        }

        // Reached without any rebuild when _initialized is false or an event is missing, so only
        // the toggle and the completion event happen.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        BaseOnRefreshDataComplete(this);
        CheckHideableContent();
        yield return null;
    }

    /// <summary>
    /// Invoke finds the method by its name string, so renaming InternalOpen requires changing this
    /// string.
    /// </summary>
    public virtual void Open()
    {
        Invoke("InternalOpen", 0.1f);
    }
    void InternalOpen()
    {
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Deactivation runs OnDisable, which removes the scroll listener until the grid is enabled
    /// again.
    /// </summary>
    public virtual void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Rotates about -Z at LoaderSpeed degrees per second, scaled by the frame time, whether or not
    /// the loader is active.
    /// </summary>
    void Update()
    {
        if (LoadingImage != null)
        {
            LoadingImage.transform.Rotate(Vector3.back, LoaderSpeed * Time.deltaTime);
        }
    }

    #region Layout Methods
    /// <summary>
    /// In vertical mode with FitXRowsInVertical above 0, sets this object's height to rows times
    /// CellHeight without spacing; for example, 3 rows of 120 give 360. It then runs UpdateLayout,
    /// which recomputes the row height from that new height.
    /// </summary>
    public void FitToContent()
    {
        if (ScrollDirection == SCROLL_DIRECTION.VERTICAL)
        {
            if (FitXRowsInVertical > 0)
            {
                if (_cellHeight == 1.0f)
                {
                    throw new System.Exception("CellHeight is mandatory for FitToContent wit FitXRowsInVertical set.");
                }
                Vector2 oldSize = GetComponent<RectTransform>().sizeDelta;
                GetComponent<RectTransform>().sizeDelta = new Vector2(oldSize.x, FitXRowsInVertical * CellHeight);
            }
        }

        UpdateLayout();
    }

    /// <summary>
    /// Reads this object's current rect, so it must be called again after that rect changes size.
    /// </summary>
    public void UpdateLayout()
    {
        ScrollRect.vertical = ScrollDirection == SCROLL_DIRECTION.VERTICAL && ScrollingEnabled;
        ScrollRect.horizontal = ScrollDirection == SCROLL_DIRECTION.HORIZONTAL && ScrollingEnabled;

        if (ScrollDirection == SCROLL_DIRECTION.VERTICAL)
        {
            // Fills each row left to right before wrapping to the next row.
            GridLayoutGroup.startAxis = GridLayoutGroup.Axis.Horizontal;
            GridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            GridLayoutGroup.constraintCount = Columns;

            // Example: width 1000, 4 columns and spacing.x 20 give (1000 - 60) / 4 = 235.
            float cellWidth = (GetComponent<RectTransform>().rect.width - (Columns - 1) * Spacing.x) / Columns;
            float cellHeight = 0.0f;

            // Square cells
            if (IsSquared)
            {
                cellHeight = cellWidth;
            }
            else
            {
                // Fit CellHeight in the vertical
                if (FitXRowsInVertical > 0)
                {
                    // Example: height 600, 2 rows and spacing.y 20 give (600 - 20) / 2 = 290.
                    cellHeight = (GetComponent<RectTransform>().rect.height - (FitXRowsInVertical - 1) * Spacing.y) / FitXRowsInVertical;
                }
                // Fit CellHeight
                else
                {
                    cellHeight = CellHeight;
                }

            }

            GridLayoutGroup.cellSize = new Vector2(cellWidth, cellHeight);
            GridLayoutGroup.spacing = Spacing;
        }
        else if (ScrollDirection == SCROLL_DIRECTION.HORIZONTAL)
        {
            // Mirror of the vertical case: fills each column top to bottom with a fixed row count.
            GridLayoutGroup.startAxis = GridLayoutGroup.Axis.Vertical;
            GridLayoutGroup.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            GridLayoutGroup.constraintCount = Rows;

            // Example: height 500, 3 rows and spacing.y 10 give (500 - 20) / 3 = 160.
            float cellHeight = (GetComponent<RectTransform>().rect.height - (Rows - 1) * Spacing.y) / Rows;
            float cellWidth = 0.0f;

            // Square cells
            if (IsSquared)
            {
                cellWidth = cellHeight;
            }
            else
            {
                // Fit CellWidth in the horizontal
                if (FitXColumnsInHorizontal > 0)
                {
                    // Same formula as the vertical row fit, applied to width and spacing.x.
                    cellWidth = (GetComponent<RectTransform>().rect.width - (FitXColumnsInHorizontal - 1) * Spacing.x) / FitXColumnsInHorizontal;
                }
                // Fit CellWidth
                else
                {
                    cellWidth = CellWidth;
                }
            }

            GridLayoutGroup.cellSize = new Vector2(cellWidth, cellHeight);
            GridLayoutGroup.spacing = Spacing;
        }
    }
    #endregion

    #region HideableContent Methods
    /// <summary>
    /// Every scroll change starts a new visibility pass.
    /// </summary>
    protected virtual void OnScrollRectValueChanged(Vector2 value)
    {
        CheckHideableContent();
    }
    protected void CheckHideableContent()
    {
        StartCoroutine(CheckHideableContent_Routine());
    }
    /// <summary>
    /// The one-frame wait lets the layout place new or moved cells before their positions are read.
    /// </summary>
    protected IEnumerator CheckHideableContent_Routine()
    {
        yield return null;
        foreach (RectTransform rt in gridRectTransforms)
        {
            UIGridViewHideableContent[] hideableContents = rt.GetComponentsInChildren<UIGridViewHideableContent>(true);
            if (hideableContents.Length > 0)
            {
                // Only the first hideable content found in each cell is managed.
                UIGridViewHideableContent hideableContent = hideableContents[0];
                // Without a Mask on the ScrollRect's object, the pass changes nothing; the parent
                // Canvas supplies the scale factor.
                Mask viewMask = ScrollRect.GetComponent<Mask>();
                Canvas canvas = GetComponentInParent<Canvas>();
                if (hideableContent != null && viewMask != null)
                {
                    RectTransform hideableContentRT = hideableContent.GetComponent<RectTransform>();

                    Rect hideableContentRange = new Rect();
                    // World-space rect: local size times the canvas X scale on both axes, so an
                    // 800 by 600 viewport at scale 0.5 becomes 400 by 300. It is centred on the
                    // pivot's world position, so it matches the drawn area when the pivot is
                    // centred.
                    hideableContentRange.size = viewMask.rectTransform.rect.size * canvas.transform.localScale.x;
                    hideableContentRange.center = viewMask.rectTransform.position;

                    Rect hideableContentRect = new Rect();
                    hideableContentRect.size = hideableContentRT.rect.size * canvas.transform.localScale.x;
                    hideableContentRect.center = hideableContentRT.position;

                    // Allowing inverse rects handles negative sizes. Load and Unload run only on
                    // state changes as seen through activeInHierarchy.
                    if (!hideableContentRange.Overlaps(hideableContentRect, true))
                    {
                        if (hideableContent.gameObject.activeInHierarchy)
                        {
                            hideableContent.gameObject.SetActive(false);
                            hideableContent.Unload();
                        }
                    }
                    else if (!hideableContent.gameObject.activeInHierarchy)
                    {
                        hideableContent.gameObject.SetActive(true);
                        hideableContent.Load();
                    }
                }
            }


        }
    }
    #endregion

    #region Gizmos
    /// <summary>
    /// Draws the viewport rect in red and each cell's content rect in yellow when outside it or
    /// green when overlapping, using the same rect math as the visibility pass.
    /// </summary>
    void OnDrawGizmos()
    {
        Canvas canvas = GetComponentInParent<Canvas>();
        Mask viewMask = ScrollRect.GetComponent<Mask>();
        Rect hideableContentRange = new Rect();
        hideableContentRange.size = viewMask.rectTransform.rect.size * canvas.transform.localScale.x;
        hideableContentRange.center = viewMask.rectTransform.position;

        foreach (RectTransform rt in gridRectTransforms)
        {
            UIGridViewHideableContent[] hideableContents = rt.GetComponentsInChildren<UIGridViewHideableContent>(true);
            if (hideableContents.Length > 0)
            {
                UIGridViewHideableContent hideableContent = hideableContents[0];
                RectTransform hideableContentRT = hideableContent.GetComponent<RectTransform>();
                Rect hideableContentRect = new Rect();
                hideableContentRect.size = hideableContentRT.rect.size * canvas.transform.localScale.x;
                hideableContentRect.center = hideableContentRT.position;
                if (!hideableContentRange.Overlaps(hideableContentRect, true))
                {
                    Gizmos.color = Color.yellow;
                }
                else
                {
                    Gizmos.color = Color.green;
                }
                Gizmos.DrawWireCube(hideableContentRect.center, hideableContentRect.size);
            }
        }
        Gizmos.color = Color.red;
        Gizmos.DrawWireCube(hideableContentRange.center, hideableContentRange.size);
    }
    #endregion

    #region Properties
    #region Set Methodss
    /// <summary>
    /// Replacing the ScrollRect does not move the onValueChanged listener that OnEnable added to
    /// the previous one.
    /// </summary>
    public ScrollRect ScrollRect
    {
        get { return _scrollRect; }
        set { _scrollRect = value; }
    }
    public GridLayoutGroup GridLayoutGroup
    {
        get { return _gridLayoutGroup; }
        set { _gridLayoutGroup = value; }
    }
    /// <summary>
    /// Changes to this and the other layout settings take effect on the next UpdateLayout call.
    /// </summary>
    public bool IsSquared
    {
        get { return _isSquared; }
        set { _isSquared = value; }
    }

    public float CellWidth
    {
        get { return _cellWidth; }
        set { _cellWidth = value; }
    }
    public float CellHeight
    {
        get { return _cellHeight; }
        set { _cellHeight = value; }
    }
    /// <summary>
    /// Values below 1 are refused with an error that names this object, and the old value is kept.
    /// </summary>
    public int Columns
    {
        get { return _columns; }
        set
        {
            if (value > 0)
            {
                _columns = value;
            }
            else
            {
                Debug.LogError("Columns should have a minimum of 1.", gameObject);
            }
        }
    }
    public int Rows
    {
        get { return _rows; }
        set
        {
            if (value > 0)
            {
                _rows = value;
            }
            else
            {
                Debug.LogError("Rows should have a minimum of 1.", gameObject);
            }
        }
    }
    /// <summary>
    /// Not validated; 0 or less selects the fixed CellWidth.
    /// </summary>
    public int FitXColumnsInHorizontal
    {
        get { return _fitXColumnsInHorizontal; }
        set { _fitXColumnsInHorizontal = value; }
    }
    /// <summary>
    /// Not validated; 0 or less selects the fixed CellHeight and makes FitToContent leave the
    /// height alone.
    /// </summary>
    public int FitXRowsInVertical
    {
        get { return _fitXRowsInVertical; }
        set { _fitXRowsInVertical = value; }
    }
    public Vector2 Spacing
    {
        get { return _spacing; }
        set { _spacing = value; }
    }

    public SCROLL_DIRECTION ScrollDirection
    {
        get { return _scrollDirection; }
        set { _scrollDirection = value; }
    }
    public bool ScrollingEnabled
    {
        get { return _scrollingEnabled; }
        set { _scrollingEnabled = value; }
    }

    public Image LoadingImage
    {
        get { return _loadingImage; }
        set { _loadingImage = value; }
    }
    public bool LoadAsync
    {
        get { return _loadAsync; }
        set { _loadAsync = value; }
    }
    /// <summary>
    /// Also decides which indices pause and at which index the loader is hidden early.
    /// </summary>
    public int LoadXItemsSync
    {
        get { return _loadXItemsSync; }
        set { _loadXItemsSync = value; }
    }
    /// <summary>
    /// Affects only asynchronous builds and refreshes.
    /// </summary>
    public bool KeepInactiveWhileLoading
    {
        get { return _keepInactiveWhileLoading; }
        set { _keepInactiveWhileLoading = value; }
    }
    public float TimeBetweenCellLoad
    {
        get { return _timeBetweenCellLoad; }
        set { _timeBetweenCellLoad = value; }
    }
    public float LoaderSpeed
    {
        get { return _loaderSpeed; }
        set { _loaderSpeed = value; }
    }
    #endregion

    #region Get Methods
    /// <summary>
    /// True from the moment Init is called, not when loading ends; OnInitDataComplete signals the
    /// end.
    /// </summary>
    public bool Initialized
    {
        get { return _initialized; }
    }
    #endregion
    #endregion

    #region Enums/Types
    /// <summary>
    /// VERTICAL fixes the column count, and HORIZONTAL fixes the row count.
    /// </summary>
    public enum SCROLL_DIRECTION
    {
        VERTICAL = 0,
        HORIZONTAL = 1
    }
    #endregion

    #region Delegates/Events
    
    /// <summary>
    /// Returns the number of cells to build; values of 0 or less mean no cells.
    /// </summary>
    public delegate int NumberOfRectTransforms(UIGridView uiGridView);
    
    /// <summary>
    /// Called once per cell index on every build and refresh.
    /// </summary>
    public delegate void RectTransformAtIndex(UIGridView uiGridView, RectTransform rt, int index);
    
    public delegate void InitDataComplete(UIGridView uiGridView);
    
    public delegate void RefreshDataComplete(UIGridView uiGridView);
    #endregion
}
