/*
 * Builds a pickable list of Toggle cells in a grid. It clones template Toggles found under the
 * GridLayoutGroup and binds each clone to one UIPickerViewItemData entry. Data comes from a JSON
 * TextAsset during Awake, from InitDataFromList, or later from RefreshData. Each data path
 * registers the base grid's count and bind delegates and then runs Init, which builds cells at
 * once or in a coroutine paced by LoadXItemsSync and TimeBetweenCellLoad. Every cell's
 * onValueChanged calls OnValueChanged, which gathers the selected Toggles and raises
 * OnSelectedValueChanged. Open and Close pair the picker with a lazily built full-screen blocker
 * that closes it when clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cells live in two inherited lists. baseRectTransforms holds the hidden template Toggles, and
/// gridRectTransforms holds the visible clones in display order. When this class's data delegates
/// are used, clone i is bound to _dataList[i].
/// </summary>
public class UIPickerView : UIGridView
{
    #region Private Variables
    /// <summary>
    /// Read once in Awake. When it is set, the picker initializes itself there, so a later
    /// InitDataFromList call does nothing because _initialized is already true.
    /// </summary>
    [SerializeField] private TextAsset _dataFromFile;
    /// <summary>
    /// When true, the first cell is switched on after Init. After a refresh it is switched on only
    /// under the rule checked in RefreshDataSync and RefreshDataAsync.
    /// </summary>
    [SerializeField, HideInInspector] private bool _setFirstAsDefault;
    /// <summary>
    /// Changed through MultipleSelection, whose setter also detaches Toggles from the ToggleGroup
    /// or reattaches them.
    /// </summary>
    [SerializeField, HideInInspector] private bool _multipleSelection;
    /// <summary>
    /// When true, OnValueChanged calls Close after raising the event.
    /// </summary>
    [SerializeField, HideInInspector] private bool _closeOnValueChanged;
    /// <summary>
    /// Read by index inside the bind delegate each time a cell is bound, not captured. Replacing
    /// it, as RefreshData(list) does, changes what later binds show without registering new
    /// delegates.
    /// </summary>
    private List<UIPickerViewItemData> _dataList = new List<UIPickerViewItemData>();
    private bool _isOpen;
    /// <summary>
    /// Built on first access to Blocker and parented under the enclosing Canvas rather than under
    /// the picker. It therefore outlives the picker unless OnDestroy removes it.
    /// </summary>
    private GameObject _blocker;
    /// <summary>
    /// Number of Toggles that were on just before RefreshData(list) switched them all off. The
    /// refresh counts it as an earlier selection. It is reset to 0 once that call returns.
    /// </summary>
    private int _selectionCountBeforeRefresh;
    /// <summary>
    /// Incremented by every RefreshDataAsync run. A run that finds a different value after a wait
    /// stops, so only the newest refresh finishes.
    /// </summary>
    private int _refreshVersion;
    #endregion

    #region Public Events
    /// <summary>
    /// Delegate for OnSelectedValueChanged event
    /// </summary>
    /// <param name="uiPickerView"></param> The UIPickerView that calls the delegate
    /// <param name="activeToggleList"></param> The currently active Toggle list
    public delegate void SelectedValueChanged(UIPickerView uiPickerView, List<Toggle> activeToggleList);

    /// <summary>
    /// The UIPickerView calls this event when any Toggle changes its state
    /// </summary>
    public event SelectedValueChanged OnSelectedValueChanged;

    /// <summary>
    /// Function for calling OnSelectedValueChanged event from child classes
    /// </summary>
    /// <param name="uiPickerView"></param>
    /// <param name="activeToggleList"></param>
    protected virtual void BaseOnSelectedValueChanged(UIPickerView uiPickerView, List<Toggle> activeToggleList)
    {
        if (OnSelectedValueChanged != null)
        {
            OnSelectedValueChanged(uiPickerView, activeToggleList);
        }
    }

    /// <summary>
    /// Distinguish if any subscribers exist for OnSelectedValueChanged from child classes
    /// </summary>
    /// <returns> If exist returns true if not returns false</returns>
    protected virtual bool BaseOnSelectedValueChangedExist()
    {
        return OnSelectedValueChanged != null;
    }
    #endregion

    #region Public Properties
    /// <summary>
    /// When null, every Toggle under the grid becomes a template. Otherwise only Toggles whose
    /// GameObject also has a component of this type are used.
    /// </summary>
    public Type TypeOfToggle;
    #endregion

    #region Unity Functions
    protected override void Awake()
    {
        base.Awake();
        // The self-assignment exists to run the setter, which attaches the existing child Toggles
        // to the ToggleGroup or detaches them according to the serialized flag. Clones made later
        // by Instantiate copy their template, group setting included.
        MultipleSelection = MultipleSelection;
        // Runs after the group setup so that templates already carry the right group when
        // InitDataFromFile triggers cloning through Init.
        InitDataFromFile();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (_blocker != null)
        {
            // The blocker is not a child of the picker, so its listener and object are removed
            // here; otherwise it would stay on screen and call Close on a destroyed picker.
            _blocker.GetComponent<Button>().onClick.RemoveListener(HandleOnBlockerClick);
            Destroy(_blocker);
        }
    }
    #endregion

    #region Public Functions
    public override void Init()
    {
        // Building happens only once. Later data changes must go through RefreshData, which reuses
        // the cells built here.
        if (!_initialized)
        {
            _initialized = true;
            if (LoadAsync)
            {
                // The coroutine runs on the CoroutineManager singleton, not on this object, so it
                // keeps going while the picker is inactive. For that reason the async loops check
                // this == null after each wait.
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
    /// The synced way to create the UIPickerView
    /// </summary>
    protected override void InitDataSync()
    {
        // Passing true includes inactive children, so templates hidden by an earlier run or in the
        // scene are still found.
        Toggle[] tempToggles = GridLayoutGroup.GetComponentsInChildren<Toggle>(true);

        foreach (var toggle in tempToggles)
        {
            if (TypeOfToggle == null || toggle.gameObject.GetComponent(TypeOfToggle) != null)
            {
                baseRectTransforms.Add(toggle.GetComponent<RectTransform>());
                // Templates are hidden and only serve as sources for Instantiate.
                toggle.gameObject.SetActive(false);
            }
        }

        // Both the count delegate and the bind delegate must be registered before Init, for
        // example by InitDataFromList or InitDataFromFile.
        if (BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int num = BaseOnNumberOfRectTransforms(this);
            if (baseRectTransforms.Count > 0 && num > 0)
            {
                for (int i = 0; i < num; i++)
                {
                    // Templates are used in turn. With 2 templates and 5 items, cells 0 to 4 clone
                    // templates 0, 1, 0, 1, 0.
                    GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);

                    Toggle temp = go.GetComponent<Toggle>();
                    RectTransform rt = go.GetComponent<RectTransform>();

                    // A clone without a Toggle is instantiated but never added to
                    // gridRectTransforms or parented.
                    if (temp != null)
                    {
                        gridRectTransforms.Add(temp.GetComponent<RectTransform>());
                        temp.gameObject.SetActive(true);
                        temp.transform.SetParent(GridLayoutGroup.transform);
                        temp.transform.localPosition = Vector3.zero;
                        temp.transform.localScale = Vector3.one;
                        

                        UIGridViewHideableContent hc = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                        if (hc != null)
                        {
                            // Hideable content starts hidden here; it is left to
                            // CheckHideableContent after building.
                            hc.gameObject.SetActive(false);
                        }

                        BaseOnRectTransformAtIndex(this, temp.GetComponent<RectTransform>(), i);

                        // The listener is attached before the default isOn below, so selecting the
                        // first cell already reaches OnValueChanged and raises
                        // OnSelectedValueChanged.
                        temp.onValueChanged.AddListener(value =>
                            {
                                OnValueChanged(value);
                            }
                        );

                        if (SetFirstAsDefault && i == 0)
                        {
                            temp.isOn = true;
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
        // Switching the object off and on again reruns OnDisable and OnEnable on it and its
        // children after all cells are in place.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        // The completion callback is raised on every path, including when no cells were built.
        BaseOnInitDataComplete(this);
        CheckHideableContent();
    }

    /// <summary>
    /// The asynced way to create the UIPickerView
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator InitDataAsync()
    {
        if (LoadingImage != null)
        {
            // The loading image stays up until the first paced cell, or until the end when there
            // are no paced cells.
            LoadingImage.gameObject.SetActive(true);
        }

        Toggle[] tempToggles = GridLayoutGroup.GetComponentsInChildren<Toggle>(true);
        foreach (var toggle in tempToggles)
        {
            if (TypeOfToggle == null || toggle.gameObject.GetComponent(TypeOfToggle) != null)
            {
                baseRectTransforms.Add(toggle.GetComponent<RectTransform>());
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
                    // Same round-robin template choice as InitDataSync.
                    GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                    Toggle newToggle = go.GetComponent<Toggle>();
                    RectTransform rt = go.GetComponent<RectTransform>();

                    if (newToggle != null)
                    {
                        gridRectTransforms.Add(newToggle.GetComponent<RectTransform>());

                        // The expression reduces to i < LoadXItemsSync ||
                        // !KeepInactiveWhileLoading. Cells past the synchronous count start hidden
                        // only when KeepInactiveWhileLoading is set.
                        newToggle.gameObject.SetActive(i < LoadXItemsSync || (i >= LoadXItemsSync && !KeepInactiveWhileLoading) ? true : false);
                        newToggle.transform.SetParent(GridLayoutGroup.transform);
                        newToggle.transform.localPosition = Vector3.zero;
                        newToggle.transform.localScale = Vector3.one;

                        // The hideable content is looked up before the bind delegate runs and
                        // shown and loaded only for the first LoadXItemsSync cells.
                        var hcLoadable = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                        BaseOnRectTransformAtIndex(this, newToggle.GetComponent<RectTransform>(), i);
                        if (hcLoadable != null)
                        {
                            hcLoadable.gameObject.SetActive((i >= LoadXItemsSync ? false : true));
                            if (i < LoadXItemsSync)
                                hcLoadable.Load();
                        }

                        newToggle.onValueChanged.AddListener(value =>
                            {
                                OnValueChanged(value);
                            }
                        );

                        if (SetFirstAsDefault && i == 0)
                        {
                            newToggle.isOn = true;
                        }
                    }

                    // The wait follows the creation of every cell from index LoadXItemsSync on.
                    // With LoadXItemsSync = 3 and 5 items, cells 0 to 2 appear in one frame, and
                    // cells 3 and 4 are each followed by a TimeBetweenCellLoad delay.
                    if (i >= LoadXItemsSync)
                    {
                        yield return new WaitForSeconds(TimeBetweenCellLoad);
                        if (this == null) yield break;
                        // This runs once, after the wait that follows the first paced cell. That
                        // is when the loading image is removed.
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

                // Cells kept hidden by KeepInactiveWhileLoading are shown together once the loop
                // ends.
                foreach (var temp in gridRectTransforms)
                {
                    temp.gameObject.SetActive(true);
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
    /// Initializes UIPickerView from list
    /// </summary>
    /// <param name="dataList"></param>
    public virtual void InitDataFromList(List<UIPickerViewItemData> dataList)
    {
        if (!_initialized)
        {
            // The list is stored by reference, so later changes made by the caller to the same
            // list show on the next bind.
            _dataList = dataList;

            // The delegates read the _dataList field when they run, so replacing the field later
            // changes the count and the bound data.
            OnNumberOfRectTransforms += (uiGridView) =>
            {
                return _dataList.Count;
            };

            OnRectTransformAtIndex += (uiGridView, rt, index) =>
            {
                // Cells whose clone lacks UIPickerViewItem stay unbound.
                UIPickerViewItem pickerViewItem = rt.GetComponent<UIPickerViewItem>();
                if (pickerViewItem != null)
                {
                    pickerViewItem.SetData(_dataList[index]);
                }
            };

            Init();
        }
    }

    /// <summary>
    /// Initializes UIPickerView from file
    /// </summary>
    public virtual void InitDataFromFile()
    {
        if (_dataFromFile != null && !_initialized)
        {
            // Expects an object with an "items" array. Each entry may carry "title",
            // "stringvalue", "intvalue", "floatvalue" and "boolvalue", and missing fields keep the
            // defaults of UIPickerViewItemData.
            JSONObject j = new JSONObject(_dataFromFile.text);
            foreach (var item in j.GetField("items").list)
            {
                UIPickerViewItemData data = new UIPickerViewItemData();

                if (item.HasField("title"))
                {
                    data.Title = item.GetField("title").str;
                }
                if (item.HasField("stringvalue"))
                {
                    data.StringValue = item.GetField("stringvalue").str;
                }
                if (item.HasField("intvalue"))
                {
                    // The cast truncates toward zero, so an intvalue of 2.9 becomes 2.
                    data.IntValue = (int)item.GetField("intvalue").n;
                }
                if (item.HasField("floatvalue"))
                {
                    data.FloatValue = item.GetField("floatvalue").f;
                }
                if (item.HasField("boolvalue"))
                {
                    data.BoolValue = item.GetField("boolvalue").b;
                }

                // Entries are appended to the existing list, which starts empty.
                _dataList.Add(data);
            }

            OnNumberOfRectTransforms += (uiGridView) =>
            {
                return _dataList.Count;
            };

            OnRectTransformAtIndex += (uiGridView, rt, index) =>
            {
                UIPickerViewItem pickerViewItem = rt.GetComponent<UIPickerViewItem>();
                if (pickerViewItem != null)
                {
                    pickerViewItem.SetData(_dataList[index]);
                }
            };

            Init();
        }
    }

    /// <summary>
    /// Refreshes the items of UIPickerView with a new list
    /// </summary>
    /// <param name="dataList"></param>
    public void RefreshData(List<UIPickerViewItemData> dataList)
    {
        // Taken before clearing, because once SetAllActive(false) has run ActiveToggles would
        // always count 0.
        _selectionCountBeforeRefresh = ActiveToggles.Count;
        // Each Toggle that actually changes fires its onValueChanged, so OnValueChanged may run
        // during the clear.
        SetAllActive(false);
        _dataList = dataList;
        RefreshData();
        // Safe to reset right away even when LoadAsync is set: StartCoroutine runs
        // RefreshDataAsync synchronously up to its first yield, and the count is read before that
        // point.
        _selectionCountBeforeRefresh = 0;
    }

    /// <summary>
    /// Refreshes the items of UIPickerView
    /// </summary>
    public override void RefreshData()
    {
        // Unlike Init, refreshes may run any number of times.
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
    /// Refreshes the UIPickerView synced
    /// </summary>
    protected override void RefreshDataSync()
    {
        if (_initialized && BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);
            // Zero items is allowed here, unlike in Init, so a refresh with an empty list removes
            // every cell.
            if (baseRectTransforms.Count > 0 && numberOfRectTransforms >= 0)
            {
                // An example of the earlier selection: one cell was on and RefreshData(list)
                // cleared it, so the count is 0 + 1 = 1.
                int previousActiveTogglesCount = ActiveToggles.Count + _selectionCountBeforeRefresh;
                int previousTogglesCount = gridRectTransforms.Count;

                // Surplus cells are removed from the end. Going from 5 cells to 3 items destroys
                // indices 4 and 3, then rebinds 0 to 2.
                for (int i = gridRectTransforms.Count - 1; i >= numberOfRectTransforms; i--)
                {
                    Destroy(gridRectTransforms[i].gameObject);
                    gridRectTransforms.RemoveAt(i);
                }

                for (int i = 0; i < numberOfRectTransforms; i++)
                {
                    // Existing cells are reused in place and keep their Toggle state and
                    // listeners; only their data is rebound.
                    if (i < gridRectTransforms.Count)
                    {
                        RectTransform temp = gridRectTransforms[i];
                        UIGridViewHideableContent hcLoadable = temp.GetComponentInChildren<UIGridViewHideableContent>(true);
                        if (hcLoadable != null)
                        {
                            hcLoadable.gameObject.SetActive(false);
                        }

                        BaseOnRectTransformAtIndex(this, temp, i);
                    }
                    else
                    {
                        // Cells beyond the current count are created as in InitDataSync. Going
                        // from 2 cells to 4 items rebinds 0 and 1 and clones 2 and 3.
                        GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                        Toggle tempToggle = go.GetComponent<Toggle>();
                        RectTransform rt = go.GetComponent<RectTransform>();

                        if (tempToggle != null)
                        {
                            gridRectTransforms.Add(tempToggle.GetComponent<RectTransform>());
                            tempToggle.gameObject.SetActive(true);
                            tempToggle.transform.SetParent(GridLayoutGroup.transform);
                            tempToggle.transform.localPosition = Vector3.zero;
                            tempToggle.transform.localScale = Vector3.one;


                            UIGridViewHideableContent hc = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                            if (hc != null)
                            {
                                hc.gameObject.SetActive(false);
                            }

                            BaseOnRectTransformAtIndex(this, tempToggle.GetComponent<RectTransform>(), i);

                            tempToggle.onValueChanged.AddListener(value =>
                                {
                                    OnValueChanged(value);
                                }
                            );
                        }
                    }
                }

                // With an empty list no cell remains, so a cell at index 0 is required. Any cell
                // at index 0 without a Toggle was never added, so index 0 exists whenever any
                // cell was created.
                if (SetFirstAsDefault && ActiveToggles.Count == 0 && gridRectTransforms.Count > 0)
                {
                    // The first cell is selected only if something was selected before the
                    // refresh, or if the grid had no cells before it. A selection the user removed
                    // by hand is therefore not restored, but one cleared by RefreshData(list) is.
                    if (previousActiveTogglesCount != 0 || previousTogglesCount == 0)
                    {
                        gridRectTransforms[0].GetComponent<Toggle>().isOn = true;
                    }
                }
            }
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

        BaseOnRefreshDataComplete(this);
        CheckHideableContent();
    }

    /// <summary>
    /// Refreshes the UIPickerView asynced
    /// </summary>
    /// <returns></returns>
    protected override IEnumerator RefreshDataAsync()
    {
        // Claims a new version at once, so a refresh still waiting from an earlier call detects it
        // after its next delay.
        int refreshVersion = ++_refreshVersion;
        if (_initialized && BaseOnNumberOfRectTransformsExist() && BaseOnRectTransformAtIndexExist())
        {
            int numberOfRectTransforms = BaseOnNumberOfRectTransforms(this);
            if (baseRectTransforms.Count > 0 && numberOfRectTransforms >= 0)
            {
                // Read before the first yield, while the value from RefreshData(list) is still
                // set.
                int previousActiveTogglesCount = ActiveToggles.Count + _selectionCountBeforeRefresh;
                int previousTogglesCount = gridRectTransforms.Count;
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
                        RectTransform temp = gridRectTransforms[i];
                        // With KeepInactiveWhileLoading, reused cells are hidden and only shown
                        // again by the loop after all cells are built.
                        temp.gameObject.SetActive(KeepInactiveWhileLoading ? false : true);

                        UIGridViewHideableContent hcLoadable = temp.GetComponentInChildren<UIGridViewHideableContent>(true);
                        if (hcLoadable != null)
                        {
                            hcLoadable.gameObject.SetActive(false);
                        }

                        BaseOnRectTransformAtIndex(this, temp, i);
                    }
                    else
                    {
                        GameObject go = Instantiate(baseRectTransforms[i % baseRectTransforms.Count].gameObject);
                        Toggle tempToggle = go.GetComponent<Toggle>();
                        RectTransform rt = go.GetComponent<RectTransform>();

                        if (tempToggle != null)
                        {
                            gridRectTransforms.Add(tempToggle.GetComponent<RectTransform>());

                            // Same visibility rule as InitDataAsync: i < LoadXItemsSync ||
                            // !KeepInactiveWhileLoading.
                            tempToggle.gameObject.SetActive(i < LoadXItemsSync || (i >= LoadXItemsSync && !KeepInactiveWhileLoading) ? true : false);
                            tempToggle.transform.SetParent(GridLayoutGroup.transform);
                            tempToggle.transform.localPosition = Vector3.zero;
                            tempToggle.transform.localScale = Vector3.one;


                            var hcLoadable = rt.GetComponentInChildren<UIGridViewHideableContent>(true);
                            BaseOnRectTransformAtIndex(this, tempToggle.GetComponent<RectTransform>(), i);
                            if (hcLoadable != null)
                            {
                                hcLoadable.gameObject.SetActive((i >= LoadXItemsSync ? false : true));
                                if (i < LoadXItemsSync)
                                    hcLoadable.Load();
                            }

                            tempToggle.onValueChanged.AddListener(value =>
                                {
                                    OnValueChanged(value);
                                }
                            );
                        }
                    }
                    if (i >= LoadXItemsSync)
                    {
                        yield return new WaitForSeconds(TimeBetweenCellLoad);
                        // A run superseded by a newer refresh stops here without raising the
                        // completion callback; the newer run raises it instead.
                        if (refreshVersion != _refreshVersion || this == null)
                            yield break;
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

                // Reached only by a run that was not superseded, so hidden cells become visible
                // only once a refresh finishes.
                foreach (var temp in gridRectTransforms)
                {
                    temp.gameObject.SetActive(true);
                }

                // Same selection rule as RefreshDataSync, applied after the last cell is shown.
                if (SetFirstAsDefault && ActiveToggles.Count == 0 && gridRectTransforms.Count > 0)
                {
                    if (previousActiveTogglesCount != 0 || previousTogglesCount == 0)
                    {
                        gridRectTransforms[0].GetComponent<Toggle>().isOn = true;
                    }
                }

                if (LoadingImage != null)
                {
                    LoadingImage.gameObject.SetActive(false);
                }
            }
        }

        // When the grid had no templates or no delegates, the refresh still reruns OnDisable and
        // OnEnable and raises the completion callback.
        if (gameObject.activeSelf)
        {
            gameObject.SetActive(false);
            gameObject.SetActive(true);
        }

        BaseOnRefreshDataComplete(this);
        CheckHideableContent();

        yield return null;
    }
    #endregion

    #region UIPickerView Functions
    /// <summary>
    /// Sets the active state of all Toggles
    /// </summary>
    /// <param name="active"></param>
    public void SetAllActive(bool active)
    {
        // Only clones are affected, not templates. Every Toggle that changes state fires its
        // onValueChanged and therefore OnValueChanged.
        foreach (var t in gridRectTransforms)
        {
            Toggle toggle = t.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = active;
            }
        }
    }
    #endregion

    #region Get/Set Value Functions
    /// <summary>
    /// Returns every item of the UIPickerView
    /// </summary>
    /// <returns></returns>
    public List<RectTransform> GetAllItems()
    {
        List<RectTransform> items = new List<RectTransform>();

        foreach (var t in gridRectTransforms)
        {
            // Only cells carrying UIPickerViewItem are returned, in display order.
            var temp = t.GetComponent<UIPickerViewItem>();
            if (temp != null)
            {
                items.Add(t);
            }
        }

        return items;
    }

    /// <summary>
    /// Sets the item active which StringValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    public void SetActiveByStringValue(string value)
    {
        foreach (var t in gridRectTransforms)
        {
            Toggle toggle = t.GetComponent<Toggle>();
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();
            // Toggles that are already on are skipped, so matches are added to the current
            // selection rather than replacing it. Off Toggles get isOn set to whether they match,
            // which changes only the matching ones. With values a, b, a and b selected, passing
            // "a" also switches on cells 0 and 2 when MultipleSelection is on.
            if (toggle != null && !toggle.isOn && temp != null)
            {
                toggle.isOn = temp.GetData().StringValue.Equals(value);
            }
        }
    }

    /// <summary>
    /// Returns every items which StringValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public List<RectTransform> GetItemsByStringValue(string value)
    {
        List<RectTransform> items = new List<RectTransform>();

        foreach (var t in gridRectTransforms)
        {
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();
            if (temp != null)
            {
                // All matching cells are returned, so duplicate values give more than one entry.
                if (temp.GetData().StringValue == value)
                {
                    items.Add(t);
                }
            }
        }
        return items;
    }

    /// <summary>
    /// Sets the item active which IntValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    public void SetActiveByIntValue(int value)
    {
        foreach (var t in gridRectTransforms)
        {
            Toggle toggle = t.GetComponent<Toggle>();
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();
            // Same add-only rule as SetActiveByStringValue.
            if (toggle != null && !toggle.isOn && temp != null)
            {
                toggle.isOn = temp.GetData().IntValue == value;
            }
        }
    }

    /// <summary>
    /// Returns every items which IntValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public List<RectTransform> GetItemsByIntValue(int value)
    {
        List<RectTransform> items = new List<RectTransform>();

        foreach (var t in gridRectTransforms)
        {
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();
            if (temp != null)
            {
                if (temp.GetData().IntValue == value)
                {
                    items.Add(t);
                }
            }
        }
        return items;
    }

    /// <summary>
    /// Sets the item active which FloatValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    public void SetActiveByFloatValue(float value)
    {
        foreach (var t in gridRectTransforms)
        {
            Toggle toggle = t.GetComponent<Toggle>();
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();
            if (toggle != null && !toggle.isOn && temp != null)
            {
                // The comparison uses exact float equality, so the value must match the stored
                // FloatValue exactly.
                toggle.isOn = temp.GetData().FloatValue == value;
            }
        }
    }

    /// <summary>
    /// Returns every items which FloatValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public List<RectTransform> GetItemsByFloatValue(float value)
    {
        List<RectTransform> items = new List<RectTransform>();

        foreach (var t in gridRectTransforms)
        {
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();

            // Exact float equality, as in SetActiveByFloatValue.
            if (temp != null && temp.GetData().FloatValue == value)
            {
                items.Add(t);
            }
        }
        return items;
    }

    /// <summary>
    /// Sets the item active which BoolValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    public void SetActiveByBoolValue(bool value)
    {
        foreach (var t in gridRectTransforms)
        {
            Toggle toggle = t.GetComponent<Toggle>();
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();
            // Same add-only rule as SetActiveByStringValue. Passing false can switch on every cell
            // whose BoolValue is false.
            if (toggle != null && !toggle.isOn && temp != null)
            {
                toggle.isOn = temp.GetData().BoolValue == value;
            }
        }
    }

    /// <summary>
    /// Returns every items which BoolValue equals with the delegated parameter
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public List<RectTransform> GetItemsByBoolValue(bool value)
    {
        List<RectTransform> items = new List<RectTransform>();

        foreach (var t in gridRectTransforms)
        {
            UIPickerViewItem temp = t.GetComponent<UIPickerViewItem>();
            if (temp != null)
            {
                if (temp.GetData().BoolValue == value)
                {
                    items.Add(t);
                }
            }
        }
        return items;
    }
    #endregion

    #region Get/Set Property Functions
    /// <summary>
    /// Property of _setFirstAsDefault value
    /// </summary>
    public bool SetFirstAsDefault
    {
        get { return _setFirstAsDefault; }
        set
        {
            _setFirstAsDefault = value;
        }
    }

    /// <summary>
    /// Property of _multipleSelection value
    /// </summary>
    public bool MultipleSelection
    {
        get { return _multipleSelection; }
        set
        {
            _multipleSelection = value;
            // Walks the direct children of the grid, templates included, not just
            // gridRectTransforms.
            foreach (Transform t in GridLayoutGroup.transform)
            {
                Toggle tempToggle = t.GetComponent<Toggle>();
                if (tempToggle != null)
                {
                    if (_multipleSelection)
                    {
                        tempToggle.group = null;
                    }
                    else
                    {
                        // When this object has no ToggleGroup, GetComponent returns null, and the
                        // Toggles end up ungrouped as in multiple selection.
                        tempToggle.group = GetComponent<ToggleGroup>();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Property of _closeOnValueChanged value
    /// </summary>
    public bool CloseOnValueChanged
    {
        get { return _closeOnValueChanged; }
        set
        {
            _closeOnValueChanged = value;
        }
    }
    #endregion

    #region Value Change Functions
    /// <summary>
    /// Call this function when any of the Toggles connected to the UIPickerView changed its value
    /// </summary>
    /// <param name="changed"></param>
    public void OnValueChanged(bool changed)
    {
        List<Toggle> activeToggleList = new List<Toggle>();
        ToggleGroup group = GetComponent<ToggleGroup>();

        // Reports on every change with multiple selection or with a group that allows switching
        // off. With a strict group, only changes where a Toggle turns on are reported, so
        // switching from A to B reports once, with B. Without a group and without multiple
        // selection, nothing is reported.
        if (_multipleSelection || (group != null && group.allowSwitchOff || (group != null && !group.allowSwitchOff && !_multipleSelection && changed)))
        {
            foreach (Transform t in GridLayoutGroup.transform)
            {
                // Inactive children count only when LoadAsync is set, so cells still hidden by
                // staged loading are included.
                if (t.gameObject.activeSelf || (!t.gameObject.activeSelf && LoadAsync))
                {
                    Toggle temp = t.GetComponent<Toggle>();
                    if (temp != null && temp.isOn)
                    {
                        activeToggleList.Add(temp);
                    }
                }
            }

            if (BaseOnSelectedValueChangedExist())
            {
                BaseOnSelectedValueChanged(this, activeToggleList);
            }

            // Closing follows the event, so subscribers run while the picker is still open.
            if (_closeOnValueChanged)
            {
                Close();
            }

        }
    }

    /// <summary>
    /// Returns every currently active Toggle
    /// </summary>
    public List<Toggle> ActiveToggles
    {
        get
        {
            List<Toggle> list = new List<Toggle>();

            // Counts only clones in gridRectTransforms, unlike OnValueChanged, which walks all
            // children of the grid.
            foreach (var t in gridRectTransforms)
            {
                Toggle tempToggle = t.GetComponent<Toggle>();
                if (tempToggle != null)
                {
                    if (tempToggle.isOn)
                    {
                        list.Add(tempToggle);
                    }
                }
            }

            return list;
        }
    }
    #endregion

    #region Open/Close Functions
    public override void Open()
    {
        base.Open();
        _isOpen = true;
        // The first Open creates the blocker. This requires a Canvas on the picker or one of its
        // parents.
        Blocker.SetActive(true);
    }

    public override void Close()
    {
        base.Close();
        _isOpen = false;
        // The blocker is created even on a Close that comes before any Open.
        Blocker.SetActive(false);
    }

    public bool IsOpen
    {
        get { return _isOpen; }
    }

    private GameObject Blocker
    {
        get
        {
            if (_blocker == null)
            {
                // A nested Canvas is added together with a GraphicRaycaster so that the blocker
                // sorts and receives clicks on its own, separate from the parent Canvas.
                _blocker = new GameObject("Blocker");
                RectTransform rt = _blocker.AddComponent<RectTransform>();
                Canvas canvas = _blocker.AddComponent<Canvas>();
                GraphicRaycaster raycaster = _blocker.AddComponent<GraphicRaycaster>();
                Image image = _blocker.AddComponent<Image>();
                Button button = _blocker.AddComponent<Button>();

                // The blocker is parented to the nearest Canvas, and its anchors and offsets
                // stretch it over that whole Canvas.
                rt.SetParent(GetComponentInParent<Canvas>().transform);
                rt.localScale = Vector3.one;
                rt.anchorMax = Vector2.one;
                rt.anchorMin = Vector2.zero;
                rt.offsetMax = Vector2.zero;
                rt.offsetMin = Vector2.zero;

                canvas.overrideSorting = true;
                // overrideSorting lets this Canvas use its own sortingOrder, so the blocker draws
                // and catches clicks above canvases with a lower order.
                canvas.sortingOrder = 29999;
                raycaster.ignoreReversedGraphics = true;
                raycaster.blockingObjects = GraphicRaycaster.BlockingObjects.None;

                // A fully transparent Image is still a raycast target, so the blocker is invisible
                // yet takes the clicks the Button needs.
                image.color = new Color(1, 1, 1, 0);

                // Any click on the blocker calls Close, which hides the blocker again.
                button.onClick.AddListener(HandleOnBlockerClick);
            }
            return _blocker;
        }
    }

    private void HandleOnBlockerClick()
    {
        Close();
    }
    #endregion
}
