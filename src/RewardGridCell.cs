/*
 * Shows one reward slot. SetReward stores the item, hides every child visual, re-enables the text,
 * icon and border that match the item's type, and then tints the cell's own Image by whether a
 * reward is present. GetReward returns the stored item, which is null for an empty slot.
 */
using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Managers;

public class RewardGridCell : MonoBehaviour
{

	public LocalizedUIText RewardText;
	public UnityEngine.UI.Image Border;
	public UIDownloadableImage Image;
	public UnityEngine.UI.Image CoinsImage;
	public UnityEngine.UI.Image CompetitionImage;

	private CobraRewardItem reward = null;

	public CobraRewardItem GetReward()
	{
		return reward;
	}

	public void SetReward(CobraRewardItem rewarditem)
	{
		reward = rewarditem;

		// Everything starts hidden so a reused cell drops the visuals of its previous reward; a
		// null item or an unrecognised type leaves all of them hidden.
		RewardText.gameObject.SetActive(false);
		Border.gameObject.SetActive(false);
		Image.gameObject.SetActive(false);
		CoinsImage.gameObject.SetActive(false);
		CompetitionImage.gameObject.SetActive(false);

		if (rewarditem != null)
		{
			string imageUrl = null;
			if(rewarditem.Type == "coins")
			{
				RewardText.SetKey("reward.coins", rewarditem.Value);
				RewardText.gameObject.SetActive(true);
				CoinsImage.gameObject.SetActive(true);
				Border.gameObject.SetActive(true);
			}
			else if (rewarditem.Type == "competition")
			{
				// The value is split on a separator character, and only its first piece is used,
				// as a language key for the competition name.
				string[] values = rewarditem.Value.Split(new char[] { (char)124 });
				string competitionName = LanguageManager.Singleton.GetValue(values[0]);
				RewardText.SetKey("reward.competition", competitionName);
				RewardText.gameObject.SetActive(true);
				CompetitionImage.gameObject.SetActive(true);
				Border.gameObject.SetActive(true);
			}
			else if (rewarditem.Type == "badge")
			{
				RewardText.gameObject.SetActive(true);
				RewardText.Key = "reward.badge";
				Debug.Log(BulldogAppManager.Singleton.BaseURL);
				Debug.Log(rewarditem.Value);

				// Only the badge branch sets imageUrl, so only badges reach the downloaded-image
				// block below; the URL is the app's BaseURL with the item value appended.
				imageUrl = BulldogAppManager.Singleton.BaseURL + rewarditem.Value;
			}

			if(Image != null && imageUrl != null && rewarditem.Type != "competition" && rewarditem.Type != "coins")
			{

				Image.gameObject.SetActive(true);
				Image.URL = imageUrl;
				Image.Refresh();

				Border.gameObject.SetActive(true);
			}
		}
		
		UpdateBackgroundAlpha();
	}

	private void UpdateBackgroundAlpha()
	{
		Color c = Color.white;

		// Empty slots get alpha 15/255 and filled ones 25/255, so an item of an unrecognised type
		// still gets the filled tint.
		if (reward == null)
		{
			c.a = 15f / 255f;
		}
		else
		{
			c.a = 25f / 255f;
		}

		GetComponent<UnityEngine.UI.Image>().color = c;
	}
}
