/*
 * Shows one achievement as a selectable grid tile. SetAchievement hides every child element first,
 * then shows the name, the achieved corner, the progress fill, the points price and a cached or
 * downloaded picture according to the achievement's data. OnValueChanged re-tints the background
 * and, when the cell becomes selected and a listener exists, plays a click sound and raises
 * OnClick with this cell. The background alpha depends only on the stored achievement, so the tint
 * reflects an achievement only after SetAchievement has run.
 */
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using UnityEngine.UI;

public class AchievementGridCell : MonoBehaviour
{
	public delegate void OnClickHandler(AchievementGridCell cell);

	public event OnClickHandler OnClick;
	
	public LocalizedUIText CategoryText;
	public Image Corner;
	public Image Loader;
	public Image Border;
	public RawImage Image;
	public Image GroupImage;
	public UIPriceView PriceView;

	CobraAchievement achievement;

	protected void Start()
	{
		if (Image != null) 
		{
			// The tilt is a random angle between -35 and 35 degrees around Z, applied once, so
			// each tile's picture sits at its own angle; Rotate is relative, so calling it again
			// would add to the angle.
			var randomRotation = Random.Range (-35.0f, 35.0f);
			Image.transform.Rotate (new Vector3(0, 0, randomRotation));
		}
	}

    public CobraAchievement GetAchievement()
	{
		return achievement;
	}

	public void SetAchievement(CobraAchievement achievement)
	{
		this.achievement = achievement;

		// Hiding everything first keeps a reused cell from showing leftovers of a previous
		// achievement; a null achievement leaves the tile blank with the faintest background.
		Corner.gameObject.SetActive(false);
		CategoryText.gameObject.SetActive(false);

		if (PriceView != null)
		{
			PriceView.gameObject.SetActive(false);
		}
		
		if (Corner != null)
		{
			Corner.gameObject.SetActive(false);
		}
		if (Border != null)
        {
            Border.gameObject.SetActive(false);
        }
		if (Image != null)
        {
            Image.gameObject.SetActive(false);
        }
		if (Loader != null)
		{
			Loader.gameObject.SetActive(false);
		}
		
		if (achievement != null)
		{
			CategoryText.Key = achievement.Name;
			CategoryText.gameObject.SetActive(true);
			
			if (achievement.IsAchieved)
			{
				Corner.gameObject.SetActive(true);
			}
			
            if (Loader != null)
            {
				// PercentualProgress is used directly as the fill fraction, so 0.4 fills 40% of
				// the loader.
				Loader.fillAmount = achievement.PercentualProgress;
                Loader.gameObject.SetActive(true);
            }

			if (PriceView != null)
			{
				PriceView.gameObject.SetActive(true);
				PriceView.ShowFreeWhenZero = false;
				PriceView.Price = achievement.Points;			
				// With a price view present, the corner is hidden again even for an achieved
				// entry, so the points display takes its place.
				Corner.gameObject.SetActive(false);
			}

			if (Image != null && achievement.Image != null)
            {
				// The image and the border become visible only inside the download callback, so
				// until the texture arrives the tile shows neither.
				string path = ThemeManager.Singleton.ActiveTheme.GetPathForFile (achievement.Image);

                DownloadObject downloadObject = SharedCachingManager.Singleton.LoadFromCacheOrDownload(path, 1, Jalvanor.Thylacine.Commons.Managers.SharedCachingType.TEXTURE);
                
                downloadObject.Subscribe(null, null, null, delegate(WWW www)
                {
                    Image.texture = www.texture;
                    Image.gameObject.SetActive(true);
                    Border.gameObject.SetActive(true);
                });
            }

            if (GroupImage != null)
            {
                GroupImage.sprite = Achievements.GetSpriteByAchievement(achievement);
            }
        }

        UpdateBackgroundAlpha();
	}

	public void OnValueChanged(bool selected)
	{		
		UpdateBackgroundAlpha();

		if(OnClick != null)
		{
           if(selected)
            {
				// The sound and OnClick happen only on selection, not on deselection, and only
				// when something is subscribed.
				MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/tournament/tile_click");
				OnClick(this);
            }
		}
	}

	private void UpdateBackgroundAlpha()
	{
        // The alpha is 15/255 (about 0.06) with no achievement, 50/255 (about 0.2) when achieved
        // and 25/255 (about 0.1) otherwise, on the Image of this same GameObject.
        Color color = Color.white;

		if(achievement == null)
        {
			color.a = 15f / 255f;
        }
		else if(achievement.IsAchieved)
        {
			color.a = 50f / 255f;
        }
		else
        {
			color.a = 25f / 255f;
        }

		GetComponent<Image>().color = color;
	}
}
