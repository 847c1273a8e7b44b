/*
 * Holds one picker entry: a display Title plus optional string, int, float and bool payloads, so
 * one picker type can carry any of them. Fields not given keep their initializer values: empty
 * strings, zero and false.
 */
using UnityEngine;

public class UILegacyPickerViewItemData
{
    public string Title = string.Empty;
    public string StringValue = string.Empty;
    public int IntValue = 0;
    public float FloatValue = 0;
    public bool BoolValue = false;

    public UILegacyPickerViewItemData()
    {
    }

    /// <summary>
    /// Every constructor that takes a title chains here, so Title is set before the typed value is
    /// assigned.
    /// </summary>
    public UILegacyPickerViewItemData(string title)
    {
        this.Title = title;
    }

    public UILegacyPickerViewItemData(string title, string stringValue) : this(title)
    {
        this.StringValue = stringValue;
    }

    public UILegacyPickerViewItemData(string title, int intValue) : this(title)
    {
        this.IntValue = intValue;
    }

    public UILegacyPickerViewItemData(string title, float floatValue) : this(title)
    {
        this.FloatValue = floatValue;
    }

    public UILegacyPickerViewItemData(string title, bool boolValue) : this(title)
    {
        this.BoolValue = boolValue;
    }

    /// <summary>
    /// Sets every payload at once; the other typed constructors each set only one.
    /// </summary>
    public UILegacyPickerViewItemData(string title, string stringValue, int intValue, float floatValue, bool boolValue) : this(title)
    {
        this.StringValue = stringValue;
        this.IntValue = intValue;
        this.FloatValue = floatValue;
        this.BoolValue = boolValue;
    }
}
