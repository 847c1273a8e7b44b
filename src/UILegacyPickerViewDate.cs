/*
 * Builds a three-wheel date picker for day, month and year on top of three UILegacyPickerView
 * components. Init fills the item lists once, attaches a count callback, a row-binding callback
 * and a selection callback to each picker, and raises OnInitComplete once all three pickers have
 * reported their data complete. A year or month change refreshes the day picker, so its row count
 * follows DateTime.DaysInMonth. Each selection writes the chosen number into the matching button's
 * Key, closes the assigned notification and restores full text alpha. The Selected* properties
 * read the first active toggle's item data and use 0 to mean "nothing selected"; SelectedDate
 * combines them, with DateTime.MinValue standing for "no date".
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;
using Jalvanor.Thylacine.Commons.Managers;
using TMPro;

public class UILegacyPickerViewDate : MonoBehaviour
{
    /// <summary>
    /// Each button shows its picker's current value as text, or a dash placeholder once the
    /// selection is cleared.
    /// </summary>
    public LocalizedTextMeshProButton dayButton;
    public LocalizedTextMeshProButton monthButton;
    public LocalizedTextMeshProButton yearButton;

    public UILegacyPickerView day;
    public UILegacyPickerView month;
    public UILegacyPickerView year;
    /// <summary>
    /// Closed whenever any of the three pickers gets a selection; it may be null, and every use
    /// checks for that.
    /// </summary>
    public UILegacyNotificationView _uiNotificationView;

    /// <summary>
    /// Built once in Init and never changed afterwards; the day list always holds 31 entries, and
    /// the day picker shows only the first DaysInMonth of them.
    /// </summary>
    private List<UILegacyPickerViewItemData> _dayList = new List<UILegacyPickerViewItemData>();
    private List<UILegacyPickerViewItemData> _monthList = new List<UILegacyPickerViewItemData>();
    private List<UILegacyPickerViewItemData> _yearsList = new List<UILegacyPickerViewItemData>();

    /// <summary>
    /// Guards Init so that a second call neither appends duplicate list entries nor attaches the
    /// picker callbacks a second time.
    /// </summary>
    private bool _initialized;
    /// <summary>
    /// Set by each picker's OnInitDataComplete handler and never reset, so all three stay true
    /// after the first full round.
    /// </summary>
    private bool _dayInitComplete;
    private bool _monthInitComplete;
    private bool _yearInitComplete;

    /// <summary>
    /// Set only by the three click methods and cleared only by Close.
    /// </summary>
    private bool _isOpen;

    public delegate void InitComplete(UILegacyPickerViewDate uiPickerViewDate);
    public event InitComplete OnInitComplete;

    /// <summary>
    /// Only the Year parts of the two dates are used. Going from year A to a later year B yields B
    /// − A + 1 entries rising from A; swapping the two dates yields the same years falling from B.
    /// Months and days are always 1–12 and 1–31.
    /// </summary>
    public void Init(DateTime fromDate, DateTime toDate)
    {
        if (!_initialized)
        {
            // Compares full DateTime values, so two dates in the same year take either branch and
            // still produce one entry. Equal dates fall into the descending branch.
            if (fromDate < toDate)
            {
                for (int i = fromDate.Year; i <= toDate.Year; i++)
                {
                    this._yearsList.Add(new UILegacyPickerViewItemData(i.ToString(), i));
                }
            }
            else
            {
                for (int i = fromDate.Year; i >= toDate.Year; i--)
                {
                    this._yearsList.Add(new UILegacyPickerViewItemData(i.ToString(), i));
                }
            }

            // Month entries carry their number as both the title and the IntValue, so
            // SetActiveByIntValue(month) matches them directly.
            for (int i = 1; i <= 12; i++)
            {
                 this._monthList.Add(new UILegacyPickerViewItemData(i.ToString(), i));
            }

            // All 31 days are listed here; the day picker's count callback limits how many of them
            // are shown.
            for (int i = 1; i <= 31; i++)
            {
                this._dayList.Add(new UILegacyPickerViewItemData(i.ToString(), i));
            }

            // Years
            this.year.OnNumberOfRectTransforms += (UILegacyGridView uiPickerView) =>
            {
                // The year picker sizes itself from the full list of years.
                return _yearsList.Count;
            };

            // Binds row index to list entry one to one; a row without a UILegacyPickerViewItem
            // component is skipped and shows no data.
            this.year.OnRectTransformAtIndex += (UILegacyGridView uiPickerView, RectTransform toggle, int index) =>
            {
                UILegacyPickerViewItem item = toggle.GetComponent<UILegacyPickerViewItem>();
                if (item != null)
                {
                    item.SetData(_yearsList[index]);
                }
            };

            this.year.OnSelectedValueChanged += (UILegacyPickerView uiPickerView, List<Toggle> activeToggleList) =>
            {
                if (activeToggleList.Count > 0)
                {
                    this.yearButton.Key = this.SelectedYear.ToString();
                    // The year decides the length of month 2 (29 days in a leap year, 28
                    // otherwise), so the day picker re-reads its count.
                    this.day.RefreshData();

                    if (this.UINotificationView != null)
                        this.UINotificationView.Close();

                    // Full alpha is restored only while the button is enabled, so a disabled
                    // button keeps its faded text.
                    if (this.yearButton.Enabled)
                    {
                        var color = yearButton.TextMesh.color;
                        color.a = 1;
                        yearButton.TextMesh.color = color;
                    }
                }
                else
                {
                    // An empty selection shows a four-dash placeholder instead of a year.
                    this.yearButton.Key = "----";
                }
            };
            this.year.Init();

            // Months
            this.month.OnNumberOfRectTransforms += (UILegacyGridView uiPickerView) =>
            {
                return _monthList.Count;
            };

            this.month.OnRectTransformAtIndex += (UILegacyGridView uiPickerView, RectTransform toggle, int index) =>
            {
                UILegacyPickerViewItem item = toggle.GetComponent<UILegacyPickerViewItem>();
                if (item != null)
                {
                    item.SetData(_monthList[index]);
                }
            };

            this.month.OnSelectedValueChanged += (UILegacyPickerView uiPickerView, List<Toggle> activeToggleList) =>
            {
                if (activeToggleList.Count > 0)
                {
                    this.monthButton.Key = this.SelectedMonth.ToString();
                    // Switching month changes the day count, for example from 31 to 30, so the day
                    // picker is refreshed.
                    this.day.RefreshData();

                    if (this.UINotificationView != null)
                        this.UINotificationView.Close();

                    if (this.monthButton.Enabled)
                    {
                        var color = monthButton.TextMesh.color;
                        color.a = 1;
                        monthButton.TextMesh.color = color;
                    }
                }
                else
                {
                    this.monthButton.Key = "--";
                }
            };
            this.month.Init();

            // Days
            this.day.OnNumberOfRectTransforms += (UILegacyGridView uiPickerView) =>
            {
                // Falls back to 31 while year or month is unselected (the getters return 0), which
                // also keeps invalid arguments away from DaysInMonth. Example: month 2 in a
                // non-leap year gives 28, so only indexes 0–27 are bound, showing days 1–28.
                return this.SelectedYear < 1 || this.SelectedMonth < 1 || this.SelectedMonth > 12 ? 31 : DateTime.DaysInMonth(this.SelectedYear, this.SelectedMonth);
            };

            // The index never exceeds 30 because the count above is at most 31, which is the size
            // of _dayList.
            this.day.OnRectTransformAtIndex += (UILegacyGridView uiPickerView, RectTransform toggle, int index) =>
            {
                UILegacyPickerViewItem item = toggle.GetComponent<UILegacyPickerViewItem>();
                if (item != null)
                {
                    item.SetData(_dayList[index]);
                }
            };

            this.day.OnSelectedValueChanged += (UILegacyPickerView uiPickerView, List<Toggle> activeToggleList) =>
            {
                if (activeToggleList.Count > 0)
                {
                    // Unlike year and month, a day change leaves the other pickers untouched.
                    this.dayButton.Key = this.SelectedDay.ToString();

                    if (this.UINotificationView != null)
                        this.UINotificationView.Close();

                    if (this.dayButton.Enabled)
                    {
                        var color = dayButton.TextMesh.color;
                        color.a = 1;
                        dayButton.TextMesh.color = color;
                    }

                }
                else
                {
                    this.dayButton.Key = "--";
                }
            };

            this.day.Init();

            // Each completion handler sets its own flag and raises OnInitComplete only when all
            // three flags are set, so the last picker to finish triggers it. Because the flags are
            // never reset, any later completion raises the event again.
            this.year.OnInitDataComplete += (UILegacyGridView uiGridView) =>
            {
                _yearInitComplete = true;
                if (_dayInitComplete && _monthInitComplete && _yearInitComplete && OnInitComplete != null)
                {
                    OnInitComplete(this);
                }
            };

            this.month.OnInitDataComplete += (UILegacyGridView uiGridView) =>
            {
                _monthInitComplete = true;
                if (_dayInitComplete && _monthInitComplete && _yearInitComplete && OnInitComplete != null)
                {
                    OnInitComplete(this);
                }
            };

            this.day.OnInitDataComplete += (UILegacyGridView uiGridView) =>
            {
                _dayInitComplete = true;
                if (_dayInitComplete && _monthInitComplete && _yearInitComplete && OnInitComplete != null)
                {
                    OnInitComplete(this);
                }
            };

            _initialized = true;
        }
    }

    /// <summary>
    /// Opens the day picker, closes the on-screen keyboard, plays the drop-down sound and marks the
    /// control as open; MonthClick and YearClick do the same for their pickers.
    /// </summary>
    private void DayClick()
    {
        this.day.Open();
        Jalvanor.Thylacine.Commons.View.Keyboard.Singleton.CloseKeyboard();
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
        this._isOpen = true;
    }

    private void MonthClick()
    {
        this.month.Open();
        Jalvanor.Thylacine.Commons.View.Keyboard.Singleton.CloseKeyboard();
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
        this._isOpen = true;
    }

    private void YearClick()
    {
        this.year.Open();
        Jalvanor.Thylacine.Commons.View.Keyboard.Singleton.CloseKeyboard();
        MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
        this._isOpen = true;
    }

    /// <summary>
    /// Closes all three pickers regardless of which one was opened.
    /// </summary>
    public void Close()
    {
        this.day.Close();
        this.month.Close();
        this.year.Close();
        this._isOpen = false;
    }

    /// <summary>
    /// The setter clears the picker and then activates the item whose IntValue matches. A value of
    /// 0 has no entry, since the lists start at 1, which is how SelectedDate clears a wheel. The
    /// getter returns 0 when nothing is active or the first active row has no item data.
    /// </summary>
    public int SelectedDay
    {
        set
        {
            this.day.SetAllActive(false);
            this.day.SetActiveByIntValue(value);
        }
        get
        {
            if (this.day.ActiveToggles.Count > 0)
            {
                UILegacyPickerViewItem item = this.day.ActiveToggles[0].GetComponent<UILegacyPickerViewItem>();
                if (item != null && item.GetData() != null)
                {
                    return item.GetData().IntValue;
                }
            }
            return 0;
        }
    }

    public int SelectedMonth
    {
        set
        {
            this.month.SetAllActive(false);
            this.month.SetActiveByIntValue(value);
        }
        get
        {
            if (this.month.ActiveToggles.Count > 0)
            {
                UILegacyPickerViewItem item = this.month.ActiveToggles[0].GetComponent<UILegacyPickerViewItem>();
                if (item != null && item.GetData() != null)
                {
                    return item.GetData().IntValue;
                }
            }
            return 0;
        }
    }

    public int SelectedYear
    {
        set
        {
            this.year.SetAllActive(false);
            this.year.SetActiveByIntValue(value);
        }
        get
        {
            if (this.year.ActiveToggles.Count > 0)
            {
                UILegacyPickerViewItem item = this.year.ActiveToggles[0].GetComponent<UILegacyPickerViewItem>();
                if (item != null && item.GetData() != null)
                {
                    return item.GetData().IntValue;
                }
            }
            return 0;
        }
    }

    /// <summary>
    /// The setter treats DateTime.MinValue as "clear all three wheels". The getter returns MinValue
    /// unless day, month and year are all nonzero, so a partial selection reads as no date.
    /// </summary>
    public DateTime SelectedDate
    {
        set
        {
            if (value == DateTime.MinValue)
            {
                this.SelectedYear = 0;
                this.SelectedMonth = 0;
                this.SelectedDay = 0;
            }
            else
            {
                this.SelectedYear = value.Year;
                this.SelectedMonth = value.Month;
                this.SelectedDay = value.Day; 
            }
        }

        get
        {
            if (this.SelectedDay != 0 && this.SelectedMonth != 0 && this.SelectedYear != 0)
            {
                return new DateTime(year: this.SelectedYear, month: this.SelectedMonth, day: this.SelectedDay);
            }
            return DateTime.MinValue;
        }
    }

    public UILegacyNotificationView UINotificationView
    {
        get { return this._uiNotificationView; }
        set { this._uiNotificationView = value; }
    }

    /// <summary>
    /// Read-only: reflects the click methods and Close, not the pickers' own visibility.
    /// </summary>
    public bool IsOpen
    {
        get { return this._isOpen; }
    }
}
