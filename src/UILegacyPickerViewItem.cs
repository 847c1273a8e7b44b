/*
 * Shows one picker row by handing the Title of its UILegacyPickerViewItemData to the localized
 * label as a Key.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.View;

public class UILegacyPickerViewItem : MonoBehaviour
{
    public LocalizedUIText label;

    private UILegacyPickerViewItemData _data;

    public UILegacyPickerViewItemData GetData()
    {
        return this._data;
    }

    /// <summary>
    /// Reads data.Title right away, so passing null throws a NullReferenceException.
    /// </summary>
    public void SetData(UILegacyPickerViewItemData data)
    {
        this._data = data;
        this.label.Key = this._data.Title;
    }
}
