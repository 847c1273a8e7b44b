/*
 * Builds a selectable list of Toggle rows inside a grid layout and reports which rows are on.
 * Toggles already under the grid serve as templates: they are collected, hidden and cloned once
 * per item, cycling through them, while two delegates inherited from the base grid view supply the
 * item count and bind data to each clone. The data comes either from a JSON text asset read in
 * Awake or from a list passed in code. Building and refreshing run at once or as a coroutine on a
 * shared manager that spreads rows over time, and a refresh reuses existing rows, trims extras and
 * adds missing ones. Every clone's value change goes through OnValueChanged, which gathers the
 * selected toggles, raises OnSelectedValueChanged and can close the view, while helper methods
 * select or look up rows by the values of their bound data.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.Managers;


public class UILegacyPickerView : UILegacyGridView
{
    // -------------------------------------------------
    // Delegates / Events / Actions
    // -------------------------------------------------
    public delegate void SelectedValueChanged(UILegacyPickerView uiPickerView, List<Toggle> activeToggleList);
    /// <summary>
    /// Raised by OnValueChanged with the picker and the toggles found on at that moment; the list
    /// is built fresh for each raise.
    /// </summary>
    public event SelectedValueChanged OnSelectedValueChanged;

    // -------------------------------------------------
    // Variables
    // -------------------------------------------------
    // private
    [SerializeField] private TextAsset _dataFromFile;
    /// <summary>
    /// Serialized but hidden from the default inspector, like the two flags below; when true, the
    /// first row is turned on when the grid is built, or when a refresh leaves nothing selected.
    /// </summary>
    [SerializeField, HideInInspector] private bool _setFirstAsDefault;
    /// <summary>
    /// When true, rows are kept out of the ToggleGroup so any number can be on; the
    /// MultipleSelection setter applies it to existing rows, and Awake runs that setter once.
    /// </summary>
    [SerializeField, HideInInspector] private bool _multipleSelection;
    /// <summary>
    /// When true, every notification from OnValueChanged is followed by Close.
    /// </summary>
    [SerializeField, HideInInspector] private bool _closeOnValueChanged;
    /// <summary>
    /// Tracks only the calls to this class's Open and Close overrides; starts false.
    /// </summary>
    private bool _isOpen;
    /// <summary>
    /// Item data bound by index: the row built for index i gets element i. InitDataFromFile appends
    /// to it, while InitDataFromList replaces the reference with the caller's list, so later
    /// changes the caller makes to that list show up on the next refresh.
    /// </summary>
    private List<UILegacyPickerViewItemData> _dataList = new List<UILegacyPickerViewItemData>();

    // public
    public Type TypeOfToggle;

    // -------------------------------------------------
    // Delegates / Events / Actions
    // -------------------------------------------------
    protected virtual void BaseOnSelectedValueChanged(UILegacyPickerView uiPickerView, List<Toggle> activeToggleList)
    {
        // Workaround to check if no subscribers exist.
        SelectedValueChanged handler = OnSelectedValueChanged;

        // Copying the delegate to a local first means the null check and the call see the same
        // invocation list, even if a handler unsubscribes in between.
        if (handler != null)
        {
            handler(uiPickerView, activeToggleList);
        }
    } // BaseOnSelectedValueChanged()

    /// <summary>
    /// Lets OnValueChanged skip raising the event when nobody listens; uses the same local-copy
    /// pattern as above.
    /// </summary>
    protected virtual bool BaseOnSelectedValueChangedExist()
    {
        // Workaround to check if no subscribers exist.
        SelectedValueChanged handler = OnSelectedValueChanged;

        return handler != null;
    } // BaseOnSelectedValueChangedExist()

    // -------------------------------------------------
    // Lifecycle
    // -------------------------------------------------
    protected override void Awake()
    {
        base.Awake();

        // Assigning the property to itself runs its setter, which puts the toggles already under
        // the grid into or out of the ToggleGroup according to the serialized flag.
        MultipleSelection = MultipleSelection;
        // With a text asset assigned this parses it and calls Init, so the grid is built during
        // Awake; a later Init only logs a message and InitDataFromList does nothing.
        InitDataFromFile();
    } // Awake()

    // -------------------------------------------------
    // Functions
    // -------------------------------------------------

    // Init
    public override void Init()
    {
        // Initialization runs once: _initialized is set before building, so a second call only
        // logs, even while the async build is still running.
        if (!_initialized)
        {
            _initialized = true;

            if (LoadAsync)
            {
                // The coroutine runs on the shared CoroutineManager instance rather than on this
                // component, so it keeps going if this object is disabled; the async builders
                // check for destruction after each wait.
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
    } // Init()

    /// <summary>
    /// Builds every row in one pass: templates are gathered and hidden, then one clone per item is
    /// made, placed in the grid, bound by index and wired to OnValueChanged. Needs subscribers on
    /// both OnNumberOfRectTransforms and OnRectTransformAtIndex; without them nothing is built, but
    /// the completion steps at the end still run.
    /// </summary>
    protected override void InitDataSync()
    {
        // Passing true includes inactive objects, so templates that are already hidden are still
        // found.
        Toggle[] toggles = GridLayoutGroup.GetComponentsInChildren<Toggle>(true);

        foreach(Toggle toggle in toggles)
        {
            // Each toggle that passes the filter becomes a template; its RectTransform goes into
            // baseRectTransforms, which the refresh methods reuse to create rows.
            if (TypeOfToggle == null || toggle.gameObject.GetComponent(TypeOfToggle) != null)
            {
                // Add to base rect transform list, so we can reuse it when we are refreshing our data.
                baseRectTransforms.Add(toggle.GetComponent<RectTransform>());

                // Turn off scroll item, incase it gets copied.
                toggle.gameObject.SetActive(false);
            }
        }

        if (BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);

            // A count of zero or no templates builds nothing; the warning is logged and the
            // completion steps still run.
            if (baseRectTransforms.Count > 0 && numberOfRectTransforms > 0)
            {
                for (int i = 0; i < numberOfRectTransforms; i++)
                {
                    // Templates are used in turn by index modulo their number: with 2 templates
                    // and 5 items, rows 0 to 4 come from templates 0, 1, 0, 1, 0.
                    GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                    Toggle newToggle = go.GetComponent<Toggle>();
                    RectTransform rt = go.GetComponent<RectTransform>();

                    // Templates are the Toggles' own objects, so each clone carries a Toggle and
                    // passes this check.
                    if (newToggle != null)
                    {
                        gridRectTransforms.Add(newToggle.GetComponent<RectTransform>());

                        // The template was hidden before cloning, so the clone starts inactive and
                        // is turned on here.
                        newToggle.gameObject.SetActive(true);
                        // SetParent keeps the world position by default, so the local position and
                        // scale are reset afterwards to give the row the grid's origin and unit
                        // scale.
                        newToggle.transform.SetParent(GridLayoutGroup.transform);
                        newToggle.transform.localPosition = Vector3.zero;
                        newToggle.transform.localScale = Vector3.one;

                        // Hideable content starts hidden on every new row.
                        UILegacyGridViewHideableContent legacyGridViewHideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);

                        if (legacyGridViewHideableContent != null)
                        {
                            legacyGridViewHideableContent.gameObject.SetActive(false);
                        }

                        // The bind delegate runs after the row is parented and active, and before
                        // the listener is added, so any isOn it sets does not reach
                        // OnValueChanged.
                        BaseOnRectTransformAtIndex(this, newToggle.GetComponent<RectTransform>(), i);
                        newToggle.onValueChanged.AddListener((bool value) => OnValueChanged(value));

                        // The first row is turned on after the listener is attached, so this goes
                        // through OnValueChanged and subscribers are told of the default
                        // selection.
                        if (SetFirstAsDefault && i == 0)
                        {
                            newToggle.isOn = true;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning("No items available for grid!", gameObject);
            }
        }
        else
        {
            Debug.LogError("Please make sure OnNumberOfToggles and OnToggleDelegate events are added before calling Init.");
        }

        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(false);
        }

        // Turning the active object off and on again reruns OnDisable and OnEnable on it and its
        // children after the grid has changed; this is skipped when the object is inactive, where
        // it would activate the object instead.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        BaseOnInitDataComplete(this);
        CheckHideableContent();
    }

    /// <summary>
    /// Same build as InitDataSync, but only the first LoadXItemsSync rows are made at once, and
    /// each later row is followed by a wait of TimeBetweenCellLoad seconds. Example with
    /// LoadXItemsSync 3 and 6 items: rows 0 to 2 appear in the first frame with their hideable
    /// content loaded; row 3 is built and the wait starts, after which the loading image goes away;
    /// then rows 4 and 5 each follow with their own wait.
    /// </summary>
    protected override IEnumerator InitDataAsync()
    {
        if (LoadingImage != null)
        {
            LoadingImage.gameObject.SetActive(true);
        }

        Toggle[] toggles = GridLayoutGroup.GetComponentsInChildren<Toggle>(true);

        foreach (Toggle toggle in toggles)
        {
            if (TypeOfToggle == null || toggle.gameObject.GetComponent(TypeOfToggle) != null)
            {
                // Add to base rect transform list, so we can reuse it when we are refreshing our data.
                baseRectTransforms.Add(toggle.GetComponent<RectTransform>());

                // Turn off scroll item, incase it gets copied.
                toggle.gameObject.SetActive(false);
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
                    Toggle newToggle = go.GetComponent<Toggle>();
                    RectTransform rt = go.GetComponent<RectTransform>();

                    if (newToggle != null)
                    {
                        gridRectTransforms.Add(newToggle.GetComponent<RectTransform>());

                        // Rows past the first batch stay hidden until the loop ends when
                        // KeepInactiveWhileLoading is set.
                        if (i < LoadXItemsSync)
                        {
                            newToggle.gameObject.SetActive(true);
                        }
                        else
                        {
                            newToggle.gameObject.SetActive(!KeepInactiveWhileLoading);
                        }

                        newToggle.transform.SetParent(GridLayoutGroup.transform);
                        newToggle.transform.localPosition = Vector3.zero;
                        newToggle.transform.localScale = Vector3.one;

                        UILegacyGridViewHideableContent legacyGridViewHideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);
                        BaseOnRectTransformAtIndex(this, newToggle.GetComponent<RectTransform>(), i);

                        if (legacyGridViewHideableContent != null)
                        {
                            // Only rows in the first batch show their hideable content and call
                            // Load on it; later rows leave it hidden.
                            legacyGridViewHideableContent.gameObject.SetActive(i >= LoadXItemsSync ? false : true);

                            if (i < LoadXItemsSync)
                            {
                                legacyGridViewHideableContent.Load();
                            }
                        }

                        newToggle.onValueChanged.AddListener((bool value) => OnValueChanged(value));

                        if (SetFirstAsDefault && i == 0)
                        {
                            // The default selection goes through the listener just attached, as in
                            // InitDataSync.
                            newToggle.isOn = true;
                        }
                    }

                    // No wait happens for the first batch; if the item count is at most
                    // LoadXItemsSync, the whole loop finishes in one frame.
                    if (i >= LoadXItemsSync)
                    {
                        yield return new WaitForSeconds(TimeBetweenCellLoad);
                        // A destroyed Unity object compares equal to null, so this ends the
                        // coroutine when the picker was destroyed during the wait; the manager
                        // running it would otherwise continue.
                        if (this == null) yield break;

                        // Runs once, after the first delayed row, so the loading image is hidden
                        // as soon as the first batch and one more row are in place.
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

                // Rows held inactive while loading are all shown at the end.
                foreach (RectTransform go in gridRectTransforms)
                {
                    go.gameObject.SetActive(true);
                }
            }
            else
            {
                Debug.LogWarning("No items available for grid!");
            }
        }
        else
        {
            Debug.LogError("Please make sure OnNumberOfToggles and OnToggleDelegate events are added before calling Init.");
        }

        // Hidden here as well, covering grids whose rows all fit in the first batch and the paths
        // that built nothing.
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
    /// Uses the given list as the item source and builds the grid. Does nothing once the picker is
    /// initialized, including when Awake already built it from a text asset. The count handler
    /// reads _dataList when it is called, so a refresh after the list changes picks up the new
    /// length.
    /// </summary>
    public virtual void InitDataFromList(List<UILegacyPickerViewItemData> dataList)
    {
        if (!_initialized)
        {
            _dataList = dataList;
            // Subscribing with += adds to any handlers already present rather than replacing them.
            OnNumberOfRectTransforms += (UILegacyGridView uiGridView) =>
            {
                return _dataList.Count;
            };

            OnRectTransformAtIndex += (UILegacyGridView uiGridView, RectTransform rt, int index) =>
            {
                UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

                // Rows without a UILegacyPickerViewItem get no data.
                if (uiPickerViewItem != null)
                {
                    uiPickerViewItem.SetData(_dataList[index]);
                }
            };

            Init();
        }
    }

    /// <summary>
    /// Parses the text asset into item data and builds the grid; skipped when there is no asset or
    /// after initialization. Expects a top-level "items" array whose entries may carry title,
    /// stringvalue, intvalue, floatvalue and boolvalue; any missing key leaves that property as the
    /// new data object has it.
    /// </summary>
    public virtual void InitDataFromFile()
    {
        if (_dataFromFile != null && !_initialized)
        {
            JSONObject jsonObject = new JSONObject(_dataFromFile.text);
            List<JSONObject> items = jsonObject.GetField("items").list;

            foreach (JSONObject item in items)
            {
                UILegacyPickerViewItemData legacyPickerViewItemData = new UILegacyPickerViewItemData();

                if (item.HasField("title"))
                {
                    legacyPickerViewItemData.Title = item.GetField("title").str;
                }

                if (item.HasField("stringvalue"))
                {
                    legacyPickerViewItemData.StringValue = item.GetField("stringvalue").str;
                }

                if (item.HasField("intvalue"))
                {
                    // The numeric value is cast to int, which truncates toward zero: 2.9 becomes 2
                    // and -2.9 becomes -2.
                    legacyPickerViewItemData.IntValue = (int)item.GetField("intvalue").n;
                }

                if (item.HasField("floatvalue"))
                {
                    legacyPickerViewItemData.FloatValue = item.GetField("floatvalue").f;
                }

                if (item.HasField("boolvalue"))
                {
                    legacyPickerViewItemData.BoolValue = item.GetField("boolvalue").b;
                }

                // Entries are appended in file order, which becomes row order.
                _dataList.Add(legacyPickerViewItemData);
            }

            // Same handlers as InitDataFromList; both methods stop once initialized and each calls
            // Init, so only one of them ever subscribes.
            OnNumberOfRectTransforms += (UILegacyGridView uiGridView) =>
            {
                return _dataList.Count;
            };

            OnRectTransformAtIndex += (UILegacyGridView uiGridView, RectTransform rt, int index) =>
            {
                UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

                if (uiPickerViewItem != null)
                {
                    uiPickerViewItem.SetData(_dataList[index]);
                }
            };

            Init();
        }
    }

    // RefreshData
    public override void RefreshData()
    {
        if (LoadAsync)
        {
            MonoSingleton<CoroutineManager>.Instance.StartCoroutine(RefreshDataAsync());
        }
        else
        {
            RefreshDataSync();
        }
    } // RefreshData()

    /// <summary>
    /// Reuses rows: extras at the end are destroyed, existing rows are rebound in place, and
    /// missing rows are cloned from the templates as in InitDataSync. A count of zero is accepted
    /// here and clears every row.
    /// </summary>
    protected override void RefreshDataSync()
    {
        {
            if (_initialized && BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
            {
                int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);

                if (baseRectTransforms.Count > 0 && numberOfRectTransforms >= 0)
                {
                    // Captured before trimming, so the default-selection rule below can tell
                    // whether the selection was lost.
                    int previousActiveTogglesCount = ActiveToggles.Count;
                    int previousTogglesCount = gridRectTransforms.Count;

                    // Removing from the end keeps lower indices valid: with 5 rows and a new count
                    // of 3, rows 4 and then 3 are destroyed. Removing them from the list right
                    // away matters because Destroy only takes effect at the end of the frame, and
                    // ActiveToggles reads this list.
                    for (int i = gridRectTransforms.Count - 1; i >= numberOfRectTransforms; i--)
                    {
                        Destroy(gridRectTransforms[i].gameObject);
                        gridRectTransforms.RemoveAt(i);
                    }

                    for (int i = 0; i < numberOfRectTransforms; i++)
                    {
                        // Reused rows keep their toggle state and their existing listener, so no
                        // second listener is added.
                        if (i < gridRectTransforms.Count)
                        {
                            RectTransform rt = gridRectTransforms[i];

                            UILegacyGridViewHideableContent legacyGridViewHideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);

                            if (legacyGridViewHideableContent != null)
                            {
                                legacyGridViewHideableContent.gameObject.SetActive(false);
                            }

                            BaseOnRectTransformAtIndex(this, rt, i);
                        }
                        else
                        {
                            GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                            Toggle newToggle = go.GetComponent<Toggle>();
                            RectTransform rt = go.GetComponent<RectTransform>();

                            if (newToggle != null)
                            {
                                gridRectTransforms.Add(newToggle.GetComponent<RectTransform>());

                                newToggle.gameObject.SetActive(true);
                                newToggle.transform.SetParent(GridLayoutGroup.transform);
                                newToggle.transform.localPosition = Vector3.zero;
                                newToggle.transform.localScale = Vector3.one;

                                UILegacyGridViewHideableContent legacyGridViewHideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);

                                if (legacyGridViewHideableContent != null)
                                {
                                    legacyGridViewHideableContent.gameObject.SetActive(false);
                                }

                                BaseOnRectTransformAtIndex(this, newToggle.GetComponent<RectTransform>(), i);
                                newToggle.onValueChanged.AddListener((bool value) => OnValueChanged(value));
                            }
                        }
                    }

                    // The first row is turned on only if nothing is on now, and either something
                    // was on before the refresh or the grid was empty before. Example: 5 rows with
                    // row 4 on, refreshed to 3, gives a previous active count of 1 and none now,
                    // so row 0 is turned on. If nothing was on before and rows existed, the picker
                    // stays empty.
                    if (SetFirstAsDefault && gridRectTransforms.Count > 0 && ActiveToggles.Count == 0 && (previousActiveTogglesCount != 0 || previousTogglesCount == 0))
                    {
                        gridRectTransforms[0].GetComponent<Toggle>().isOn = true;
                    }
                }
            }

            // These completion steps run even when the refresh was skipped for not being
            // initialized or for lacking the delegates.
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
    } // RefreshDataSync()

    /// <summary>
    /// Spreads the refresh over frames like InitDataAsync. Reused rows count toward the batch too,
    /// so any row index at or past LoadXItemsSync waits TimeBetweenCellLoad after it is rebound or
    /// built.
    /// </summary>
    protected override IEnumerator RefreshDataAsync()
    {
        if (_initialized && BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);

            if (baseRectTransforms.Count > 0 && numberOfRectTransforms >= 0)
            {
                int previousActiveTogglesCount = ActiveToggles.Count;
                int previousTogglesCount = gridRectTransforms.Count;

                // The loading image is shown only when the refresh actually proceeds.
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
                        GameObject go = rt.gameObject;

                        // Reused rows are hidden during loading when KeepInactiveWhileLoading is
                        // set, and the loop at the end shows them again. Their hideable content is
                        // hidden but, unlike new first-batch rows, not loaded.
                        go.SetActive(!KeepInactiveWhileLoading);


                        UILegacyGridViewHideableContent legacyGridViewHideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);

                        if (legacyGridViewHideableContent != null)
                        {
                            legacyGridViewHideableContent.gameObject.SetActive(false);
                        }

                        BaseOnRectTransformAtIndex(this, rt, i);
                    }
                    else
                    {
                        GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                        Toggle newToggle = go.GetComponent<Toggle>();
                        RectTransform rt = go.GetComponent<RectTransform>();

                        if (newToggle != null)
                        {
                            gridRectTransforms.Add(newToggle.GetComponent<RectTransform>());

                            if (i < LoadXItemsSync)
                            {
                                newToggle.gameObject.SetActive(true);
                            }
                            else
                            {
                                newToggle.gameObject.SetActive(!KeepInactiveWhileLoading);
                            }

                            newToggle.transform.SetParent(GridLayoutGroup.transform);
                            newToggle.transform.localPosition = Vector3.zero;
                            newToggle.transform.localScale = Vector3.one;

                            UILegacyGridViewHideableContent legacyGridViewHideableContent = rt.GetComponentInChildren<UILegacyGridViewHideableContent>(true);
                            BaseOnRectTransformAtIndex(this, newToggle.GetComponent<RectTransform>(), i);

                            if (legacyGridViewHideableContent != null)
                            {
                                legacyGridViewHideableContent.gameObject.SetActive(i >= LoadXItemsSync ? false : true);

                                if (i < LoadXItemsSync)
                                {
                                    legacyGridViewHideableContent.Load();
                                }
                            }

                            // New rows get a listener but no default selection here; the rule
                            // after the loop handles that.
                            newToggle.onValueChanged.AddListener((bool value) => OnValueChanged(value));
                        }
                    }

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

                foreach (RectTransform go in gridRectTransforms)
                {
                    go.gameObject.SetActive(true);
                }

                // Same default-selection rule as the sync refresh, applied after all rows exist
                // and are active.
                if (SetFirstAsDefault && gridRectTransforms.Count > 0 && ActiveToggles.Count == 0 && (previousActiveTogglesCount != 0 || previousTogglesCount == 0))
                {
                    gridRectTransforms[0].GetComponent<Toggle>().isOn = true;
                }

                if (LoadingImage != null)
                {
                    LoadingImage.gameObject.SetActive(false);
                }
            }
        }

        // Runs even when the refresh was skipped, so completion is reported whether or not rows
        // were rebuilt.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        BaseOnRefreshDataComplete(this);
        CheckHideableContent();

        yield return null;
    } // RefreshDataAsync()

    // -------------------------------------------------
    // Read, Write, Update, and Delete Helper Methods
    // -------------------------------------------------
    public void SetAllActive(bool active)
    {
        // Sets every row's isOn, which fires OnValueChanged for each row whose state changes.
        // Under a ToggleGroup with single selection, turning rows on one after another leaves only
        // the last one on.
        foreach (RectTransform rt in gridRectTransforms)
        {
            Toggle toggle = rt.GetComponent<Toggle>();

            if (toggle != null)
            {
                toggle.isOn = active;
            }
        }
    } // SetAllActive()

    /// <summary>
    /// Returns only rows that carry a UILegacyPickerViewItem, in grid order.
    /// </summary>
    public List<RectTransform> GetAllItems()
    {
        List<RectTransform> returnList = new List<RectTransform>();

        foreach (RectTransform rt in gridRectTransforms)
        {
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (uiPickerViewItem != null)
            {
                returnList.Add(rt);
            }
        }

        return returnList;
    } // GetAllItems()

    /// <summary>
    /// Turns on rows whose StringValue matches. Rows already on are skipped, so this never turns a
    /// row off directly, and a non-matching row that is off just gets false again. In single
    /// selection, the ToggleGroup switches the previous row off when a match turns on. Equals is
    /// called on each row's StringValue, so those values must not be null.
    /// </summary>
    public void SetActiveByStringValue(string value)
    {
        foreach (RectTransform rt in gridRectTransforms)
        {
            Toggle toggle = rt.GetComponent<Toggle>();
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (toggle != null && !toggle.isOn && uiPickerViewItem != null)
            {
                toggle.isOn = uiPickerViewItem.GetData().StringValue.Equals(value);
            }
        }
    } // SetActiveByStringValue()

    /// <summary>
    /// Matches with ==, which compares string contents and treats two nulls as equal.
    /// </summary>
    public List<RectTransform> GetItemsByStringValue(string value)
    {
        List<RectTransform> returnList = new List<RectTransform>();

        foreach (RectTransform rt in gridRectTransforms)
        {
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (uiPickerViewItem != null)
            {
                if (uiPickerViewItem.GetData().StringValue == value)
                {
                    returnList.Add(rt);
                }
            }
        }

        return returnList;
    } // GetItemsByStringValue()

    /// <summary>
    /// Same rule as SetActiveByStringValue, comparing IntValue.
    /// </summary>
    public void SetActiveByIntValue(int value)
    {
        foreach (RectTransform rt in gridRectTransforms)
        {
            Toggle toggle = rt.GetComponent<Toggle>();
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (toggle != null && !toggle.isOn && uiPickerViewItem != null)
            {
                toggle.isOn = uiPickerViewItem.GetData().IntValue == value;
            }
        }
    } // SetActiveByIntValue()

    /// <summary>
    /// Returns matching rows in grid order, or an empty list when none match.
    /// </summary>
    public List<RectTransform> GetItemsByIntValue(int value)
    {
        List<RectTransform> returnList = new List<RectTransform>();

        foreach (RectTransform rt in gridRectTransforms)
        {
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (uiPickerViewItem != null)
            {
                if (uiPickerViewItem.GetData().IntValue == value)
                {
                    returnList.Add(rt);
                }
            }
        }

        return returnList;
    } // GetItemsByIntValue()

    /// <summary>
    /// Exact float comparison with no tolerance, so only values that are equal to the last bit
    /// match.
    /// </summary>
    public void SetActiveByFloatValue(float value)
    {
        foreach (RectTransform rt in gridRectTransforms)
        {
            Toggle toggle = rt.GetComponent<Toggle>();
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (toggle != null && !toggle.isOn && uiPickerViewItem != null)
            {
                toggle.isOn = uiPickerViewItem.GetData().FloatValue == value;
            }
        }
    } // SetActiveByFloatValue()

    public List<RectTransform> GetItemsByFloatValue(float value)
    {
        List<RectTransform> returnList = new List<RectTransform>();

        foreach (RectTransform rt in gridRectTransforms)
        {
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (uiPickerViewItem != null)
            {
                if (uiPickerViewItem.GetData().FloatValue == value)
                {
                    returnList.Add(rt);
                }
            }
        }

        return returnList;
    } // GetItemsByFloatValue()

    /// <summary>
    /// Every row's bool equals one of the two values, so in multiple selection this turns on every
    /// row with the matching flag.
    /// </summary>
    public void SetActiveByBoolValue(bool value)
    {
        foreach (RectTransform rt in gridRectTransforms)
        {
            Toggle toggle = rt.GetComponent<Toggle>();
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (toggle != null && !toggle.isOn && uiPickerViewItem != null)
            {
                toggle.isOn = uiPickerViewItem.GetData().BoolValue == value;
            }
        }
    } // SetActiveByBoolValue()

    public List<RectTransform> GetItemsByBoolValue(bool value)
    {
        List<RectTransform> returnList = new List<RectTransform>();

        foreach (RectTransform rt in gridRectTransforms)
        {
            UILegacyPickerViewItem uiPickerViewItem = rt.GetComponent<UILegacyPickerViewItem>();

            if (uiPickerViewItem != null)
            {
                if (uiPickerViewItem.GetData().BoolValue == value)
                {
                    returnList.Add(rt);
                }
            }
        }

        return returnList;
    } // GetItemsByBoolValue()

    // -------------------------------------------------
    // Properties
    // -------------------------------------------------
    public bool SetFirstAsDefault
    {
        get { return _setFirstAsDefault; }
        set { _setFirstAsDefault = value; }
    }

    /// <summary>
    /// The setter walks only the direct children of the grid. With multiple selection on, each
    /// toggle leaves its group; otherwise each joins the ToggleGroup on this object, or gets null
    /// if there is none. Rows cloned after an assignment start with the group their template had.
    /// </summary>
    public bool MultipleSelection
    {
        get { return _multipleSelection; }
        set
        {
            _multipleSelection = value;

            foreach (Transform child in GridLayoutGroup.transform)
            {
                var toggle = child.GetComponent<Toggle>();

                if (toggle != null)
                {
                    if (_multipleSelection)
                    {
                        toggle.group = null;
                    }
                    else
                    {
                        toggle.group = GetComponent<ToggleGroup>();
                    }
                }
            }
        }
    }

    public bool CloseOnValueChanged
    {
        get { return _closeOnValueChanged; }
        set { _closeOnValueChanged = value; }
    }

    /// <summary>
    /// Called for every value change of every row. The condition lets the call through unless all
    /// of these hold: a ToggleGroup exists, it disallows switching off, multiple selection is off,
    /// and this change turned a toggle off. Selecting a new row in such a group fires an off event
    /// for the old row and an on event for the new one, so only the on event notifies; with
    /// allowSwitchOff, both events notify.
    /// </summary>
    public void OnValueChanged(bool changed)
    {
        List<Toggle> activeToggleList = new List<Toggle>();
        ToggleGroup toggleGroup = GetComponent<ToggleGroup>();

        if (_multipleSelection || toggleGroup == null || (toggleGroup != null && toggleGroup.allowSwitchOff || (toggleGroup != null && !toggleGroup.allowSwitchOff && !_multipleSelection && changed == true)))
        {
            foreach (Transform child in GridLayoutGroup.transform)
            {
                // Inactive children count too when LoadAsync is set, since rows can be held
                // inactive while they load.
                if (child.gameObject.activeSelf || (!child.gameObject.activeSelf && LoadAsync))
                {
                    var toggle = child.GetComponent<Toggle>();

                    if (toggle != null && toggle.isOn)
                    {
                        activeToggleList.Add(toggle);
                    }
                }
            }

            if (BaseOnSelectedValueChangedExist())
            {
                BaseOnSelectedValueChanged(this, activeToggleList);
            }

            // Closing follows the notification, so listeners see the selection before Close runs.
            if (_closeOnValueChanged)
            {
                Close();
            }
        }
    }

    /// <summary>
    /// Built fresh on each read from gridRectTransforms, so it covers only cloned rows, inactive
    /// ones included, in grid order; the refresh logic compares its count before and after
    /// trimming.
    /// </summary>
    public List<Toggle> ActiveToggles
    {
        get
        {
            List<Toggle> toggles = new List<Toggle>();

            foreach (RectTransform rt in gridRectTransforms)
            {
                Toggle toggle = rt.GetComponent<Toggle>();

                if (toggle != null && toggle.isOn)
                {
                    toggles.Add(toggle);
                }
            }

            return toggles;
        }
    } // ActiveToggles

    /// <summary>
    /// The flag is set after base.Open returns.
    /// </summary>
    public override void Open()
    {
        base.Open();

        _isOpen = true;
    }

    public override void Close()
    {
        base.Close();

        _isOpen = false;
    }

    /// <summary>
    /// Reflects the last Open or Close call on this class; false before either one.
    /// </summary>
    public bool IsOpen
    {
        get { return _isOpen; }
    }
}
