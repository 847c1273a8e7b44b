/*
 * Extension method that turns a value, usually an enum member, into the text of its
 * DescriptionAttribute, falling back to ToString() when the value has no matching field or the
 * field has no such attribute.
 */
using System.ComponentModel;
using System.Reflection;

public static class DoppelkopfEnumHelper
{

    public static string DescriptionAttr<T>(this T source)
    {
        FieldInfo fi = source.GetType().GetField(source.ToString());
        if (fi == null)
        {
            return source.ToString();
        }

        DescriptionAttribute[] attributes = (DescriptionAttribute[])fi.GetCustomAttributes(typeof(DescriptionAttribute), false);
        if (attributes != null && attributes.Length > 0)
        {
            return attributes[0].Description;
        }
        else
        {
            return source.ToString();
        }
    }
}
