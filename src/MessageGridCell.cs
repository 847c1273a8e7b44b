/*
 * Displays one user message in a list cell and tracks its read state. SetUserMessage fills the
 * title, content, relative send time, sender avatar, unread marker and read-more button from the
 * message, and a null message blanks the cell. InternalOnClick marks the message as read, telling
 * the server only if it was unread. HandleReadMore opens the message's visit URL. The background
 * alpha reflects selection, an empty cell and read state.
 */
using UnityEngine;
using UnityEngine.UI;
using BulldogAppServices = JalvaNor.Cobra.Core.Service.Services;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;

using Jalvanor.Thylacine.Commons.Managers;

public class MessageGridCell : MonoBehaviour {
    
    public delegate void OnClickHandler(MessageGridCell cell);

    public event OnClickHandler OnClick;

    public Image Background;

    public Image Read;

    public LocalizedUIText Title;
    
    public LocalizedUIText Content;

    public LocalizedUIText DateText;

    public UIDownloadableImage Avatar;

    public GameObject Splitter;

    public GameObject AvatarContainer;

    public LocalizedUIButton ReadMore;

    public CobraUserMessage GetUserMessage()
    {
        return userMessage;
    }

    private CobraUserMessage userMessage;
    public void SetUserMessage(CobraUserMessage userMessage)
    {
        this.userMessage = userMessage;
        ReadMore.gameObject.SetActive(false);

        if(userMessage == null)
        {
            Title.Key = string.Empty;
            Content.Key = string.Empty;
            DateText.Key = string.Empty;
            Read.gameObject.SetActive(false);
            Splitter.SetActive(false);
            AvatarContainer.SetActive(false);
            UpdateBackgroundAlpha(false);
        }
        else
        {
			// Title and content are localization keys taken from the message JSON. Only the
			// content gets parameters: the sender's display name for friend requests, plus the
			// lowercased localized game name for game invites. The title always gets none.
			JSONObject dataJSON = userMessage.MessageJSON;

            string titleKey = dataJSON["title"].str;
            string contentKey = dataJSON["content"].str;
            string[] titleParameters = new string[0];
            string[] contentParameters = new string[0];

			if (userMessage.Type == "friend-request")
			{
                contentParameters = new string[] { userMessage.SenderProfile.GetDisplayName() };
            }
			else if (userMessage.Type == "game-invite")
			{
                contentParameters = new string[] { userMessage.SenderProfile.GetDisplayName(), LanguageManager.Singleton.GetValue(userMessage.DataJSON["game"].str).ToLower() };
            }

            Title.SetKey(titleKey, titleParameters);
            Content.SetKey(contentKey, contentParameters);

            // Date format
			System.DateTime insertedDate = userMessage.InsertedDate;
			System.DateTime currentDate = System.DateTime.Now;
			System.TimeSpan difference = currentDate.Subtract(insertedDate);

			string dateText = string.Empty;

			// Messages up to 12 hours old get a relative text, and older ones a date and time
			// built from localized patterns. Examples: 30 seconds gives moments ago, 1.5 minutes
			// one minute ago, 45 minutes the minutes text, 1 hour 59 minutes one hour ago, and
			// exactly 12 hours the hours text with 12.
			if (difference.TotalHours <= 12)
			{
				if (difference.TotalMinutes < 1)
				{
					dateText = LanguageManager.Singleton.GetValue("messages.sent.momentsago");
				}
                else if (difference.TotalMinutes >= 1 && difference.TotalMinutes < 2)
                {
                    dateText = LanguageManager.Singleton.GetValue("messages.sent.minuteago");
                }
				else if (difference.TotalHours < 1)
				{
					// Minutes equals the whole minutes here because TotalHours is below 1; for
					// example, 45 minutes 30 seconds gives 45.
					dateText = LanguageManager.Singleton.GetValue("messages.sent.minutesago", difference.Minutes);
				}
				else if (difference.Hours == 1)
				{
					dateText = LanguageManager.Singleton.GetValue("messages.sent.hourago");
				}
				else
				{
					dateText = LanguageManager.Singleton.GetValue("messages.sent.hoursago", difference.Hours);
				}
			}
			else
			{   
                dateText = LanguageManager.Singleton.GetValue("messages.sent.datetime", FormatDate(insertedDate), FormatTime(insertedDate));
			}

            DateText.Key = dateText;

			this.Avatar.URL = userMessage.SenderProfile.GetString("picture");
			this.Avatar.Refresh();
			AvatarContainer.SetActive(true);

			// Read messages hide the unread marker, while unread ones show it and never get the
			// read-more button here.
			if (userMessage.Status == "read")
            {
                Read.gameObject.SetActive(false);

                // ReadMore is switched off at the start of SetUserMessage and only switched on
                // here.
                if(userMessage.Data != null && userMessage.DataJSON.HasField("visiturl"))
                {
                    ReadMore.gameObject.SetActive(true);
                }
            }
            else
            {
                Read.gameObject.SetActive(true);
            }

            

            Splitter.SetActive(true);

            UpdateBackgroundAlpha(false);

        }
    }

    /// <summary>
    /// Both format strings come from localization, so each language sets its own date and time
    /// layout.
    /// </summary>
    public static string FormatDate(System.DateTime date)
    {
        string format = LanguageManager.Singleton.GetValue("general.date.format");
        return date.ToString(format);
    }

    public static string FormatTime(System.DateTime date)
    {
        string format = LanguageManager.Singleton.GetValue("general.time.format");
        return date.ToString(format);
    }
    
    /// <summary>
    /// The server is told only when the message is not yet read, but the local marking and the
    /// click event always run. A null message skips the local marking.
    /// </summary>
    public void InternalOnClick()
    {        
        if (userMessage != null && userMessage.Status != "read")
        {
            BulldogAppManager.Singleton.Service.Services.Multiplayer.UpdateUserMessageStatusAsync(
                userMessage.Key, 
                "read", 
                sender =>
                {
                },
                (sender, e) =>
                {
                    
                }
            );
            AnalyticsUtil.TrackEvent("Messages", "Mark as read");
        }

        if (userMessage != null)
        {
            // Writes the read status onto the local message at once, without waiting for the
            // server reply.
            userMessage.Add("status", "read");
            Read.gameObject.SetActive(false);
            if(userMessage.Data != null && userMessage.DataJSON.HasField("visiturl"))
            {
                ReadMore.gameObject.SetActive(true);
            }
        }
        // Called with selected set to true even when the message is null, so the cell always gets
        // the selected alpha.
        UpdateBackgroundAlpha(true);
        
        if (OnClick != null)
        {
            OnClick(this);
        }
    }

    /// <summary>
    /// Relies on the read-more button being shown only when the message data has a visiturl field;
    /// the URL goes through the services' FormatURL before it is opened.
    /// </summary>
    public void HandleReadMore()
    {
        if(userMessage != null)
        {
          string url = userMessage.DataJSON["visiturl"].str;
          url = BulldogAppManager.Singleton.Service.Services.FormatURL(url);
          Debug.Log(url);
          Application.OpenURL(url);
        }
    }

	/// <summary>
	/// Selected and read messages share the alpha 15/153 (about 0.10), an empty cell uses 9/153
	/// (about 0.06) and an unread message 30/153 (about 0.20), so unread rows stand out most.
	/// Selection is checked first, so a clicked unread message drops to the lighter value.
	/// </summary>
	public void UpdateBackgroundAlpha(bool selected)
	{
        Color backgroundColor = Color.white;

        if(selected)
        {
            backgroundColor.a = (15f / 153f);
        }
        else if(userMessage == null)
        {
            backgroundColor.a = (9f / 153f);
        }
        else if(userMessage.Status == "read")
        {
            backgroundColor.a = (15f / 153f);
        }
        else
        {
            backgroundColor.a = (30f / 153f);
        }

        this.Background.color = backgroundColor;
	}
}
