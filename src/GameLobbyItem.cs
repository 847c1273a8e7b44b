/*
 * Fills one lobby row from a player: the name goes into the text key, AI players take their avatar
 * and badge URLs from player variables, and others take them from their profile.
 */
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Core.Model;


public class GameLobbyItem : MonoBehaviour 
{
	public Image Background;

	public LocalizedUIText usernameText;

	public BulldogAvatarView avatarView;

	public void SetData(CobraPlayer player)
	{
		usernameText.Key = player.Name();

		if (player.IsAI())
		{
			avatarView.AvatarUrl = player.GetStringVariable("picture");
			avatarView.BadgeUrl = player.GetStringVariable("badge");
		}
		else
		{
			avatarView.SetWithProfileData(player.User.ProfileData);
		}
	}
}
