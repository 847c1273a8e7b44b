/*
 * Fills one leaderboard row's position, name, score and optional deals labels from a ranking
 * record, writing literal text into each label's Key. A null record gives a placeholder row for
 * the local player. The current user's row is bold and other rows are plain text.
 */
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Core.Model;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class RankingGridCell : MonoBehaviour
{
	public LocalizedUIText PositionText;
	public LocalizedUIText DisplaynameText;
	public LocalizedUIText ScoreText;
	public LocalizedUIText DealsText;

	public void SetCobraLeaderboardRanking(CobraLeaderboardRanking ranking)
	{
		// Position defaults to a dash and is replaced only when Index is 0 or more, in both the
		// current-user and other-player branches.
		PositionText.Key = "<b>-</b>";

		if (ranking == null)
		{
			DisplaynameText.Key = "<b>" + LanguageManager.Singleton.GetValue("gamedashboard.tile.ranking.you") + "</b>";
			ScoreText.Key = "<b>-</b>";
			if (DealsText != null)
			{
				DealsText.Key = "<b>-</b>";

			}
		}
		else
		{
			// The row counts as the current user's only when a user is signed in and the keys
			// match, so with no signed-in user every row takes the plain branch.
			bool isCurrentUser = BulldogAppManager.Singleton.Service.Services.CurrentUser != null && ranking.UserKey == BulldogAppManager.Singleton.Service.Services.CurrentUser.Key;

			if (isCurrentUser)
			{
				if (ranking.Index >= 0)
				{
					// Index is zero-based, so Index 4 shows as rank 5.
					PositionText.Key = "<b>" + (ranking.Index + 1) + "</b>";
				}
				DisplaynameText.Key = "<b>" + LanguageManager.Singleton.GetValue("gamedashboard.tile.ranking.you") + "</b>";
				ScoreText.Key = "<b>" + ranking.Value + "</b>";
				if (DealsText != null)
				{
					DealsText.Key = "<b>" + ranking.Reference + "</b>";
				}
			}
			else
			{
				if (ranking.Index >= 0)
				{
					PositionText.Key = (ranking.Index + 1) + string.Empty;
				}
				// Other players are named by the display-name entry of their profile data rather
				// than the localized "you" label.
				DisplaynameText.Key = ranking.ProfileData.GetString("display-name");
				ScoreText.Key = ranking.Value + string.Empty;
				if (DealsText != null)
				{
					DealsText.Key = ranking.Reference + string.Empty;
				}
			}
		}
	}
}
