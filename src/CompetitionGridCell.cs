/*
 * Fills one grid tile from a competition. SetCompetition stores the competition and builds a
 * localized title by filling in date placeholders. It then composes either a short description
 * (position and time left) or a long one (theme name, optional position, date range), shows the
 * price views according to the user's join status, sets the corner badges through SetCorner and
 * starts an asynchronous logo download. A null competition, or one whose game key is not found,
 * hides the tile's parts instead. Clicks go through InternalOnClick to OnValueChanged, which
 * shades the background, plays a sound, raises OnClick when a handler is subscribed and logs an
 * analytics event.
 */
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Util;
using Jalvanor.Thylacine.Commons.Managers;
using System;
using UnityEngine.UI;
using Jalvanor.Thylacine.Commons.Util;

public class CompetitionGridCell : MonoBehaviour {

	public delegate void OnClickHandler(CompetitionGridCell cell);

    /// <summary>
    /// Raised from OnValueChanged only for a selection, and only when at least one handler is
    /// subscribed.
    /// </summary>
    public event OnClickHandler OnClick;

    public LocalizedUIText TitleLabel;
	public LocalizedUIText Label;
    public LocalizedUIText DateLabel;
    public PriceView Price;
    public UIPriceView UIPrice;
	public RawImage Logo;
	public Image LogoBackground;
    public GameObject Corner;
    public GameObject CornerFinished;
    public GameObject CornerBusy;
    public GameObject CornerAvailableSoon;
    public LocalizedUIText CornerPosition;
	/// <summary>
	/// Only read in the long description, that is, when UseSmallDescription is false.
	/// </summary>
	public bool ShowPosition;
    public Image Splitter;

    public bool UseSmallDescription = true;

    /// <summary>
    /// Null until SetCompetition runs; GetPosition dereferences it without a check, while
    /// UpdateBackgroundAlpha and OnValueChanged test it.
    /// </summary>
    private CobraCompetition competition;
	
	public void SetCompetition(CobraCompetition competition)
	{
        this.competition = competition;
		// Hidden first so that it reappears only on the valid path, where it receives the title.
		if (TitleLabel != null){
			TitleLabel.gameObject.SetActive(false);
		}
        if (competition == null || GameManager.Singleton.GetGameByKey(competition.GameKey) == null)
        {
            if (UIPrice != null)
                UIPrice.gameObject.SetActive(false);

            if (Price != null)
                Price.gameObject.SetActive(false);

			if (Logo != null)
				Logo.gameObject.SetActive(false);

            if (Label != null)
                Label.gameObject.SetActive(false);

            if (Corner != null)
                Corner.gameObject.SetActive(false);

            if (DateLabel != null)
                DateLabel.gameObject.SetActive(false);

            if(Splitter != null)
                Splitter.gameObject.SetActive(false);

            if (CornerBusy != null)
                CornerBusy.SetActive(false);

            if (CornerAvailableSoon != null)
                CornerAvailableSoon.SetActive(false);

            // The same game lookup fails inside UpdateBackgroundAlpha, so an invalid tile gets the
            // lowest background alpha.
            UpdateBackgroundAlpha(false);

            if (LogoBackground != null)
                LogoBackground.gameObject.SetActive(false);


            return;
        }

        // Each FormatTitle call replaces one [%name] placeholder with a formatted date; for
        // example "Cup until [%enddate]" becomes "Cup until " followed by
        // FormatDate(competition.End).
        string title = LanguageManager.Singleton.GetValue(competition.Key + ".title");
		title = FormatTitle(title, "startdate", competition.Start);
		title = FormatTitle(title, "enddate", competition.End);
		title = FormatTitle(title, "startSubscription", competition.StartSubscription);
		title = FormatTitle(title, "endSubscription", competition.EndSubscription);
		title = FormatTitle(title, "publicationStart", competition.PublicationStart);
		title = FormatTitle(title, "publicationEnd", competition.PublicationEnd);


		string description = "<b>" + title + "</b>\n";
		
		// With a dedicated title label the title goes there and the description starts empty;
		// otherwise the title is the bold first line of Label.
		if (TitleLabel != null)
		{
			description = string.Empty;
			TitleLabel.Key = title;
			TitleLabel.gameObject.SetActive(true);
		}

        if (UseSmallDescription)
        {
            description += GetPosition();
            // Short form: the position line, then the time left from the local clock to the
            // competition's end.
            description += FormatTimeBetween(DateTime.Now, competition.End);
        }
        else
        {
            description = description + LanguageManager.Singleton.GetValue(GameManager.Singleton.GetGameByKey(competition.GameKey).Theme.Name) + "\n";

            if (ShowPosition)
            {
                description += GetPosition();
            }

            // The date range goes to its own label when one is assigned; otherwise it is appended
            // to the description at a smaller size.
            if (DateLabel != null)
            {
                DateLabel.Key = FormatTime(competition);
            }
            else
            {
                description += "<size=-2>";
                description += FormatTime(competition);
                description += "</size>";
            }

        }

		
		// Label is used here without a null check, so it must be assigned whenever the competition
		// is valid.
		Label.Key = description;

        if (Price != null)
        {
            // The fee is shown only to users who have not joined or who have quit.
            if (competition.CurrentUserStatus == CobraCompetition.UserStatus.NOT_JOINED || competition.CurrentUserStatus == CobraCompetition.UserStatus.QUIT)
            {
                Price.gameObject.SetActive(true);
                Price.Price = competition.EntranceFee;
            }
            else
            {
                Price.gameObject.SetActive(false);
            }
        }

        if (UIPrice != null)
        {
            if (competition.CurrentUserStatus == CobraCompetition.UserStatus.NOT_JOINED || competition.CurrentUserStatus == CobraCompetition.UserStatus.QUIT)
            {
                UIPrice.gameObject.SetActive(true);

                // Private competitions that are not unlocked get a price of -1 instead of the
                // entrance fee.
                if (!competition.IsPublic && !competition.Unlocked)
                {
                    UIPrice.Price = -1;
                }
                else
                {
                    UIPrice.Price = competition.EntranceFee;
                }

            }
            else
            {
                UIPrice.gameObject.SetActive(false);
            }

        }

        // Clears every badge before any rule below picks one.
        SetCorner(false, false, false, false);

        // Prices are hidden and the finished badge shown only when CornerFinished is assigned.
        if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED)
        {
            if (CornerFinished != null)
            {
                if (Price != null)
                    Price.gameObject.SetActive(false);
                if (UIPrice != null)
                    UIPrice.gameObject.SetActive(false);

                SetCorner(true, false, false, false);
            }
        }
        else if (competition.CurrentUserStatus == CobraCompetition.UserStatus.ACTIVE || competition.CurrentUserStatus == 0)
        {
            // Each SetCorner call resets all badges, so the last matching call wins. For example,
            // with rank index 2 in a running competition the text reads 3, but the busy badge
            // replaces the position badge.
            if (CornerPosition != null && competition.MyRankingIndex != -1)
            {
                CornerPosition.Key = "<size=-0.01>" + LanguageManager.Singleton.GetValue("competitions.corner.position") + "</size>\n" + "<b>" + (competition.MyRankingIndex + 1) + "</b>";
                SetCorner(false, true, false, false);
            }
           
            if(competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.RUNNING)
            {
                SetCorner(false, false, true, false);
            }

            if(competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON)
            {
                SetCorner(false, false, false, true);
            }
        }

		if (Logo != null) {

			// Stays hidden until the download delivers a texture.
			Logo.gameObject.SetActive(false);

			if (competition.Data.ContainsKey("logo")) {
				// URL is the service base URL plus the logo path from Data, with the current
				// user's locale as a query parameter.
				string
					url = BulldogAppManager.Singleton.Service.Services.ApplicationInfo.BaseURL 
						+ competition.Data ["logo"]
						+ "?locale=" 
						+ BulldogAppManager.Singleton.Service.Services.CurrentUser.Locale;

				DownloadObject
				download = SharedCachingManager.Singleton.LoadFromCacheOrDownload (
					url,
					1,
		            SharedCachingType.TEXTURE
				);
				
				download.Subscribe (
				    null,
				    null,
				    null,
                    (WWW www) =>
				    {
						// Checked again because the callback runs later, after the download
						// completes.
						if (Logo != null)
						{
                            Logo.texture = www.texture;
							Logo.gameObject.SetActive(true);
						}
				    }
				);
			}
		}

    }

    string
    GetPosition()
    {

        // A number is shown only for ranked users with an active status (or status 0); the
        // zero-based index 0 displays as 1. Everyone else sees a dash.
        if (competition.MyRankingIndex != -1 && (competition.CurrentUserStatus == CobraCompetition.UserStatus.ACTIVE || competition.CurrentUserStatus == 0))
        {
            return LanguageManager.Singleton.GetValue("gamedashboard.competition.position") + ": " + (competition.MyRankingIndex + 1) + "\n";
        }
        else
        {
            return LanguageManager.Singleton.GetValue("gamedashboard.competition.position")  + ": -\n";
        }
    }

	string
	FormatTitle(string title, string key, DateTime value) {
		// The placeholder form is [%key]; every occurrence is replaced.
		key = "[%" + key + "]";
		if (title.Contains(key)) {
			title = title.Replace(key, FormatDate(value));
		}
		
		return title;
	}

    public void InternalOnClick()
    {
        // A click always counts as a selection.
        OnValueChanged(true);
    }

    public void
    UpdateBackgroundAlpha(bool selected)
    {
        Color bgColor = Color.white;
        // Selection takes precedence, then a valid competition; the numbers in the comments are
        // alpha values out of 255.
        if (selected)
        {
            bgColor.a = 0.2745098f; //70
        }else if(competition != null && GameManager.Singleton.GetGameByKey(competition.GameKey) != null){
        	bgColor.a = 0.09803922f; //25
        }
        else{
        	bgColor.a = 0.05882353f; //15
        }
        // Requires an Image component on the same GameObject.
        GetComponent<Image>().color = bgColor;   
    }

    public void
	OnValueChanged(bool selected) 
	{
        UpdateBackgroundAlpha(selected);
        
        if (selected)
        {
            if (OnClick != null)
            {
                // The sound plays only when a handler will receive the click.
                AudioManager.Instance.ChannelInterface.Play("Sounds/tournament/tile_click", null);

                OnClick(this);
            }
        }

        // Analytics are tracked for every selection with a competition, whether or not a handler
        // is subscribed.
        if (selected && competition != null)
        {
            AnalyticsUtil.TrackEvent("Tournaments", "Details", competition.Key);
        }

    }

    /// <summary>
    /// Turns every badge off, then shows the requested ones; the Corner frame is shown when any
    /// flag is true.
    /// </summary>
    private void SetCorner(bool finished, bool position, bool busy, bool availablesoon)
    {
        if(Corner != null)
        {
            Corner.SetActive(false);
        }

        if(CornerFinished != null)
        {
            CornerFinished.SetActive(false);
        }

        if(CornerPosition != null)
        {
            CornerPosition.gameObject.SetActive(false);
        }

        if(CornerBusy != null)
        {
            CornerBusy.gameObject.SetActive(false);
        }

        if (CornerAvailableSoon != null)
        {
            CornerAvailableSoon.gameObject.SetActive(false);
        }

        if(Corner != null)
        {
            Corner.SetActive(finished || position || busy || availablesoon);
        }

        if (CornerFinished != null)
        {
            CornerFinished.SetActive(finished);
        }

        if(CornerPosition != null)
        {
            CornerPosition.gameObject.SetActive(position);
        }

        if(CornerBusy != null)
        {
            CornerBusy.gameObject.SetActive(busy);
        }

        if (CornerAvailableSoon != null)
        {
            CornerAvailableSoon.gameObject.SetActive(availablesoon);
        }
    }

	public CobraCompetition
	GetCompetition()
	{
		return competition;
	}

	public static string 
	FormatDate(DateTime date)
	{
		// The date pattern comes from localization, so the output follows the current language's
		// entry.
		string format = LanguageManager.Singleton.GetValue("general.date.format");
		return date.ToString(format);
	}
    
    public static string
    FormatTime(CobraCompetition competition)
    {
        // The three known statuses all produce the same range; any other status yields an empty
        // string.
        if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.AVAILABLE_SOON)
        {
            return FormatDate(competition.Start) + " - " + FormatDate(competition.End);
        }
        else if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.RUNNING)
        {
            return FormatDate(competition.Start) + " - " + FormatDate(competition.End);
        }
        else if (competition.CurrentCompetitionStatus == CobraCompetition.CompetitionStatus.FINISHED)
        {
            return FormatDate(competition.Start) + " - " + FormatDate(competition.End);
        }

        return string.Empty;
    }


    public static string
    FormatTimeBetween(DateTime start, DateTime end)
    {
        return FormatTimeBetween(start, end, true);
    }

    public static string
    FormatTimeBetween(DateTime start, DateTime end, bool addSuffixesAndPrefixed)
    {
        // A negative span gives an empty string. Over 30 days gives only the end date. A span of 2
        // or more days gives days rounded up, so 2.3 days shows 3. Under 2 days gives the whole
        // days, if any, followed by a clock time.
        TimeSpan timeBetween = end.Subtract(start);

        string result = string.Empty;

        if (timeBetween.TotalDays < 0)
        {
            return result;
        }

        if (timeBetween.TotalDays > 30)
        {
            if(addSuffixesAndPrefixed)
                return LanguageManager.Singleton.GetValue("gamedashboard.competition.ends") + " " + FormatDate(end);

            return FormatDate(end);
        }

        if (timeBetween.Days > 0)
        {
            if (timeBetween.TotalDays < 2)
            {
                result += timeBetween.Days + " " + LanguageManager.Singleton.GetValue("gamedashboard.competition.days");
            }
            else
            {
                result += Mathf.Ceil((float)timeBetween.TotalDays) + " " + LanguageManager.Singleton.GetValue("gamedashboard.competition.days");
            }
        }

        if (timeBetween.TotalDays < 2)
        {
            string timeformat = LanguageManager.Singleton.GetValue("general.time.format");

            // Adding the span to the minimum date puts whole days into the date part, so a
            // time-only format shows the remaining hours and minutes.
            DateTime obj = new DateTime(1, 1, 1, 0, 0, 0);
            obj = obj + timeBetween;

            // Separates the day count from the clock when both are present.
            if (result != string.Empty)
            {
                result += ", ";
            }

            result += obj.ToString(timeformat);
        }

        // Appends the localized time-left suffix; the over-30-days case returns earlier with its
        // own prefix.
        if(addSuffixesAndPrefixed)
            return result + " " + LanguageManager.Singleton.GetValue("gamedashboard.competition.timeleft");

        return result;
    }

}
