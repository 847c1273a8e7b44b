/*
 * Binds one picker row to its data, shows the data's Title through the label's key and hands the
 * same data back to readers such as the date picker.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;

public class UIPickerViewItem : MonoBehaviour
{
    public LocalizedUIText label;

    private UIPickerViewItemData _data;

    public UIPickerViewItemData GetData()
    {
        return _data;
    }

    public void SetData(UIPickerViewItemData data)
    {
        _data = data;
        label.Key = _data.Title;
    }
}
