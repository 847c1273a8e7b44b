/*
 * Fills the avatar, display name and full name once at Start from the current user's profile data.
 * With no signed-in user, it shows a default avatar without a badge, a localized "me" label and an
 * empty full name. Later user changes are not picked up by this component.
 */
using UnityEngine;
using JalvaNor.Cobra.Core;
using TMPro;

public class ProfileView : MonoBehaviour
{
	public BulldogAvatarView avatarView;
	
	public TextMeshProUGUI displayname;
	public TextMeshProUGUI fullname;

	// Use this for initialization
	private void Start ()
	{
        if (BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
        {
			avatarView.SetWithProfileData(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData);

			displayname.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("display-name");
			// The full name is first and last name joined by a single space.
			fullname.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetFirstName() + " " + BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetLastName();
        }
		else
		{
			avatarView.ShowAvatar = false;
			avatarView.ShowDefaultAvatar = true;
			avatarView.ShowBadge = false;
			
			// Only this fallback branch checks that the text fields are assigned.
			if(displayname)
				displayname.text = Jalvanor.Thylacine.Commons.Managers.LanguageManager.Singleton.GetValue("general.user.me");
			
			if(fullname)
				fullname.text = string.Empty;
		}
	}
}
