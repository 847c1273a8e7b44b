/*
 * Extension methods that find the UINotificationView on an input field or button or anywhere
 * beneath it, including inactive children because of the true argument. They return null when
 * there is none.
 */
using UnityEngine;
using TMPro;

public static class UINotificationHelper
{
    public static UINotificationView UINotificationView(this TMP_InputField input)
    {
        return input.GetComponentInChildren<UINotificationView>(true);
    }

    public static UINotificationView UINotificationView(this LocalizedUIButton button)
    {
        return button.GetComponentInChildren<UINotificationView>(true);
    }
}
