/*
 * CloseAnimationComplete deactivates the assigned notification view's GameObject and does nothing
 * when no view is assigned; UINotificationView sets that view.
 */
using UnityEngine;

public class UILegacyNotificationViewAnimationController : MonoBehaviour
{
	[SerializeField, HideInInspector]
	private UILegacyNotificationView _uiNotificationView;

	public void CloseAnimationComplete()
	{
		if (_uiNotificationView != null)
		{
			_uiNotificationView.gameObject.SetActive(false);
		}
	}

	public UILegacyNotificationView UINotificationView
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
}
