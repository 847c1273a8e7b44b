/// <summary>
/// Holds one picker entry, which is a display Title plus optional string, int, float and bool
/// values; each constructor sets Title and then one or all of those values.
/// </summary>
public class UIPickerViewItemData
{
    public string Title = string.Empty;

    public string StringValue = string.Empty;
    public int IntValue;
    public float FloatValue;
    public bool BoolValue;

    public UIPickerViewItemData()
    {
    }

	public UIPickerViewItemData(string title)
    {
        Title = title;
    }

    public UIPickerViewItemData(string title, string stringValue) : this(title)
    {
        StringValue = stringValue;
    }

    /// <summary>
    /// The date picker builds its entries with this constructor and reads IntValue back as the
    /// selected year, month or day.
    /// </summary>
    public UIPickerViewItemData(string title, int intValue) : this(title)
    {
        IntValue = intValue;
    }

    public UIPickerViewItemData(string title, float floatValue) : this(title)
    {
        FloatValue = floatValue;
    }

    public UIPickerViewItemData(string title, bool boolValue) : this(title)
    {
        BoolValue = boolValue;
    }

    public UIPickerViewItemData(string title, string stringValue, int intValue, float floatValue, bool boolValue) : this(title)
    {
        StringValue = stringValue;
        IntValue = intValue;
        FloatValue = floatValue;
        BoolValue = boolValue;
    }
}
