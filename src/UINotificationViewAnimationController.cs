/*
 * Finishes the hide that UINotificationView.Close starts with slideOut, by deactivating the linked
 * view's GameObject when CloseAnimationComplete is called. Does nothing when no view is linked.
 */
using UnityEngine;

public class UINotificationViewAnimationController : MonoBehaviour
{
    [SerializeField]
    private UINotificationView _uiNotificationView;

    public void CloseAnimationComplete()
    {
        if (this._uiNotificationView != null)
        {
            this._uiNotificationView.gameObject.SetActive(false);
        }
    }

    public UINotificationView UINotificationView
    {
        get { return _uiNotificationView; }
        set { _uiNotificationView = value; }
    }
}
