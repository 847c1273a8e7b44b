/*
 * Drives three linked pickers that let the user choose a year, month and day, and reports the
 * choice as a DateTime. Init builds the item lists and wires each picker's count, item and
 * selection callbacks. The year and month handlers refresh the day picker so its length follows
 * the chosen month. Every selection change updates the matching button label and closes the
 * notification view. OnInitComplete fires once all three pickers report their data loaded, and the
 * Selected properties read and set choices through each picker's active toggles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;

public class UIPickerViewDate : MonoBehaviour
{
    /// <summary>
    /// Signature of OnInitComplete; the handler receives this component.
    /// </summary>
    public delegate void InitComplete(UIPickerViewDate uiPickerViewDate);
    public event InitComplete OnInitComplete;

    public LocalizedUIButton dayButton;
    public LocalizedUIButton monthButton;
    public LocalizedUIButton yearButton;

    public UIPickerView day;
    public UIPickerView month;
    public UIPickerView year;
	public UINotificationView _uiNotificationView;

    private bool _initialized = false;

    /// <summary>
    /// Each flag is set by its picker's OnInitDataComplete handler, and OnInitComplete waits until
    /// all three are true.
    /// </summary>
    private bool _dayInitComplete;
    private bool _monthInitComplete;
    private bool _yearInitComplete;

    /// <summary>
    /// Changed only by the three click methods and Close, so it does not follow a picker closed any
    /// other way.
    /// </summary>
    private bool _isOpen = false;

    /// <summary>
    /// Always holds 1 to 31; the day picker shows only as many of these as the count callback
    /// returns.
    /// </summary>
    private List<UIPickerViewItemData> _dayList = new List<UIPickerViewItemData>();
    private List<UIPickerViewItemData> _monthList = new List<UIPickerViewItemData>();
    private List<UIPickerViewItemData> _yearsList = new List<UIPickerViewItemData>();        
    
	public void Init(DateTime fromDate, DateTime toDate)
    {
		// A second call does nothing, so items and handlers are never added twice.
		if (!_initialized) 
		{
			// Years run from fromDate toward toDate in either direction: 2020 to 2018 gives 2020,
			// 2019, 2018, and equal years give a single entry.
			if (fromDate < toDate) 
			{
				for (int i = fromDate.Year; i <= toDate.Year; i++) 
				{
					_yearsList.Add (new UIPickerViewItemData (i.ToString (), i));
				}
			} 
			else 
			{
				for (int i = fromDate.Year; i >= toDate.Year; i--) 
				{
					_yearsList.Add (new UIPickerViewItemData (i.ToString (), i));
				}
			}

			for (int i = 1; i <= 12; i++) 
			{
				_monthList.Add (new UIPickerViewItemData (i.ToString (), i));
			}

			for (int i = 1; i <= 31; i++) 
			{
				_dayList.Add (new UIPickerViewItemData (i.ToString (), i));
			}

			// Each picker asks for its item count and fills each row through these callbacks,
			// which read the lists built above.
			year.OnNumberOfRectTransforms += delegate(UIGridView uiPickerView) {
                return (_yearsList.Count);
            };

			year.OnRectTransformAtIndex += delegate(UIGridView uiPickerView, RectTransform toggle, int index) {
                UIPickerViewItem item = toggle.GetComponent<UIPickerViewItem>();
                if (item != null) {
                    item.SetData(_yearsList[index]);
                }
            };

			year.OnSelectedValueChanged += delegate(UIPickerView uiPickerView, List<Toggle> activeToggleList)
            {
                if (activeToggleList.Count > 0)
                {
                    // The day picker is refreshed because its count depends on the year, since
                    // February has 28 or 29 days.
                    yearButton.UIText.Key = SelectedYear.ToString();
					day.RefreshData ();

					if (UINotificationView != null) 
					{
						UINotificationView.Close ();
					}

					// Restores the label text to full opacity, but only while the button is
					// interactable.
					if (yearButton.Interactable)
					{
						Color c = yearButton.UIText.Textmesh.color;
						c.a = 1f;
						yearButton.UIText.Textmesh.color = c;
					}
                }
                else
                {
                    // Placeholder label while no year is selected.
                    yearButton.UIText.Key = "----";
                }
            };

			// Year and month are initialised before day, whose count callback reads their
			// selections.
			year.Init();

			month.OnNumberOfRectTransforms += delegate(UIGridView uiPickerView) {
                return (_monthList.Count);
            };

			month.OnRectTransformAtIndex += delegate(UIGridView uiPickerView, RectTransform toggle, int index) {
                UIPickerViewItem item = toggle.GetComponent<UIPickerViewItem>();
                if (item != null) {
                    item.SetData(_monthList[index]);
                }
            };

			month.OnSelectedValueChanged += delegate(UIPickerView uiPickerView, List<Toggle> activeToggleList)
			{
				if (activeToggleList.Count > 0)
				{
					monthButton.UIText.Key = SelectedMonth.ToString();
					day.RefreshData ();

					if (UINotificationView != null) 
					{
						UINotificationView.Close ();
					}

					if (monthButton.Interactable)
					{
						Color c = monthButton.UIText.Textmesh.color;
						c.a = 1f;
						monthButton.UIText.Textmesh.color = c;
					}
				}
				else
				{
					monthButton.UIText.Key = "--";
				}
			};

			month.Init();

			day.OnNumberOfRectTransforms += delegate(UIGridView uiPickerView) {
				// Falls back to 31 while year or month is unselected, because the getters then
				// return 0; otherwise, for example, year 2023 with month 2 gives 28.
				if (SelectedYear < 1 || SelectedMonth < 1 || SelectedMonth > 12) 
				{
					return 31;
				}
				return (DateTime.DaysInMonth (SelectedYear, SelectedMonth));
            };

			day.OnRectTransformAtIndex += delegate(UIGridView uiPickerView, RectTransform toggle, int index) {
                UIPickerViewItem item = toggle.GetComponent<UIPickerViewItem>();
                if (item != null) {
					// The count above never exceeds 31, which is the size of _dayList.
					item.SetData(_dayList[index]);
                }
            };

			day.OnSelectedValueChanged += delegate(UIPickerView uiPickerView, List<Toggle> activeToggleList)
			{
				if (activeToggleList.Count > 0)
				{
					dayButton.UIText.Key = SelectedDay.ToString();

					if (UINotificationView != null) 
					{
						UINotificationView.Close ();
					}

					if (dayButton.Interactable)
					{
						Color c = dayButton.UIText.Textmesh.color;
						c.a = 1f;
						dayButton.UIText.Textmesh.color = c;
					}
				}
				else
				{
					dayButton.UIText.Key = "--";
				}
			};

			day.Init ();

			// Each of these three handlers sets its own flag and raises OnInitComplete once all
			// three flags are true, and again on any later OnInitDataComplete.
			year.OnInitDataComplete += delegate(UIGridView uiGridView) 
            {
				_yearInitComplete = true;
				if (_dayInitComplete && _monthInitComplete && _yearInitComplete)
				{
					if (OnInitComplete != null) {
						OnInitComplete (this);
					}
				}
			};
			month.OnInitDataComplete += delegate(UIGridView uiGridView) 
            {
				_monthInitComplete = true;
				if (_dayInitComplete && _monthInitComplete && _yearInitComplete)
				{
					if (OnInitComplete != null) {
						OnInitComplete (this);
					}
				}
			};
			day.OnInitDataComplete += delegate(UIGridView uiGridView) 
            {
				_dayInitComplete = true;
				if (_dayInitComplete && _monthInitComplete && _yearInitComplete)
				{
					if (OnInitComplete != null) {
						OnInitComplete (this);
					}
				}
			};

			_initialized = true;
		}
	}

    /// <summary>
    /// Opens the day picker, closes the on-screen keyboard and plays the drop-down sound;
    /// MonthClick and YearClick do the same for their own pickers.
    /// </summary>
    public void DayClick()
    {
        day.Open();
        Keyboard.Singleton.CloseKeyboard();
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
        _isOpen = true;
    }

    public void MonthClick()
    {
        month.Open();
        Keyboard.Singleton.CloseKeyboard();
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
        _isOpen = true;
    }

    public void YearClick()
    {
        year.Open();
        Keyboard.Singleton.CloseKeyboard();
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
        _isOpen = true;
    }

    public void Close()
    {
        // Closes all three pickers, whichever one was opened.
        day.Close();
        month.Close();
        year.Close();
        _isOpen = false;
    }

    public int SelectedDay
    {
        get
        {
            // Reads the IntValue of the first active toggle's item, and returns 0 when nothing is
            // selected or the item has no data.
            if (day.ActiveToggles.Count > 0)
            {
                UIPickerViewItem item = day.ActiveToggles[0].GetComponent<UIPickerViewItem>();
                if (item != null && item.GetData() != null)
                {
					return item.GetData().IntValue;
                }
            }
            return 0;
        }
        set
        {
            // Every toggle is cleared first, so only the toggle whose value matches stays active.
            day.SetAllActive(false);
            day.SetActiveByIntValue(value);
        }
    }

    public int SelectedMonth
    {
        get
        {
            if (month.ActiveToggles.Count > 0)
            {
                UIPickerViewItem item = month.ActiveToggles[0].GetComponent<UIPickerViewItem>();
                if (item != null && item.GetData() != null)
                {
                    return item.GetData().IntValue;
                }
            }
            return 0;
        }
        set
        {
            month.SetAllActive(false);
            month.SetActiveByIntValue(value);
        }
    }

    public int SelectedYear
    {
        get
        {
            if (year.ActiveToggles.Count > 0)
            {
                UIPickerViewItem item = year.ActiveToggles[0].GetComponent<UIPickerViewItem>();
                if (item != null && item.GetData() != null)
                {
                    return item.GetData().IntValue;
                }
            }
            return 0;
        }
        set
        {
            year.SetAllActive(false);
            year.SetActiveByIntValue(value);
        }
    }

    public DateTime SelectedDate
    {
        get
        {
            // Yields DateTime.MinValue unless all three parts are selected; otherwise builds the
            // date from the selected year, month and day.
            if (SelectedDay != 0 && SelectedMonth != 0 && SelectedYear != 0)
            {              
                return new DateTime(SelectedYear, SelectedMonth, SelectedDay);
            }
            return DateTime.MinValue;
        }
        set
        {
			// DateTime.MinValue means no date and passes 0 to every part; otherwise year and month
			// are set before day, because the day count is computed from them.
			if (value == System.DateTime.MinValue) 
			{
				SelectedYear = 0;
				SelectedMonth = 0;
				SelectedDay = 0;
			} 
			else 
			{
				SelectedYear = value.Year;
				SelectedMonth = value.Month;
				SelectedDay = value.Day;
			}
        }
    }

	/// <summary>
	/// Closed on every selection change; it may be null, and the handlers check for that.
	/// </summary>
	public UINotificationView UINotificationView 
	{
		get 
		{
			return _uiNotificationView;
		} 
		set 
		{
			_uiNotificationView = value;
		}
	}

    /// <summary>
    /// Reflects only the most recent of the click methods and Close.
    /// </summary>
    public bool IsOpen
    {
        get
        {
            return _isOpen;
        }
    }
}
