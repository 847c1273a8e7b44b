/*
 * Shows an achievement group as a selectable tile with its name, a percentage label and a fill
 * bar. A null group hides all four children; a group shows them and fills in its progress.
 * OnValueChanged tints by selection, plays a click sound and raises OnClick when selected with a
 * listener present, and sends an analytics event for any selection of a non-null group.
 */
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Util;
using UnityEngine;
using UnityEngine.UI;

public class AchievementGroupGridCell : MonoBehaviour
{
	public delegate void OnClickHandler(AchievementGroupGridCell cell);

	public event OnClickHandler OnClick;
	
	public LocalizedUIText CategoryText;
	public LocalizedUIText PercentageText;
	public Image Loader;
	public Image Border;

    CobraAchievementGroup achievementGroup;

    public CobraAchievementGroup GetAchievementGroup()
    {
        return achievementGroup;
    }

    public void SetAchievementGroup(CobraAchievementGroup achievementGroup)
    {
        this.achievementGroup = achievementGroup;

        // Clearing hides the children and the other branch shows them again.
        if (achievementGroup == null)
        {
            CategoryText.gameObject.SetActive(false);
            PercentageText.gameObject.SetActive(false);
            Loader.gameObject.SetActive(false);
            Border.gameObject.SetActive(false);
            UpdateBackgroundAlpha(false);
        }
        else
        {
            CategoryText.gameObject.SetActive(true);
            PercentageText.gameObject.SetActive(true);
            Loader.gameObject.SetActive(true);
            Border.gameObject.SetActive(true);
            CategoryText.Key = achievementGroup.Name;

            // PercentualTotalProgress is taken as a 0 to 1 fraction: 0.437 becomes 43.7, which
            // "F0" rounds to "44" before it is passed as the argument of the localized key.
            float value = achievementGroup.PercentualTotalProgress;
            string text = (value * 100f).ToString("F0");
            PercentageText.SetKey("achievements.percentagetext", new string[] { text });

            Loader.fillAmount = value;
            
            // A newly set group always starts with the unselected tint, whatever the toggle's
            // state.
            UpdateBackgroundAlpha(false);
        }
    }

	public void OnValueChanged(bool selected)
	{
		UpdateBackgroundAlpha(selected);

		if(OnClick != null)
		{
			if(selected)
			{
				MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/tournament/tile_click");
				OnClick(this);
			}
		}

		if (selected && achievementGroup != null)
		{
			// The event is sent on every selection of a non-null group, whether or not OnClick has
			// listeners.
			AnalyticsUtil.TrackEvent("Achievements", "Level", achievementGroup.Key, (long)achievementGroup.PercentualTotalProgress);
		}
	}

	public void UpdateBackgroundAlpha(bool selected)
	{
		// Selection wins over everything with 50/255; otherwise an empty cell gets 15/255 and a
		// group 25/255. Unlike the single-achievement cell, progress does not affect the tint.
		Color color = Color.white;

		if(selected)
		{
			color.a = 50f / 255f;
		}
		else if(achievementGroup == null)
		{
			color.a = 15f / 255f;
		}
		else
		{
			color.a = 25f / 255f;
		}

		GetComponent<Image>().color = color;
	}
}
