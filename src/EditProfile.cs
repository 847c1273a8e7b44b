/*
 * Lets the signed-in user edit their profile across several step panels, then saves it through the
 * user service. Awake sets up the pickers through callbacks: avatars, gender, language, country
 * and the step list, with badges added once they arrive asynchronously. It then opens step 1, and
 * Start fills the fields from CurrentUser and preselects gender, language and country once each
 * picker's data has loaded. DoneClick validates the form and builds pd. MoveOutAndInvoke then runs
 * ModifyingUserData, which sends pd with ModifyUserdataAsync. On success it either signs out, when
 * SignOutClick set _signingOut, or stores the returned user and goes back to the previous scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System;
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using Jalvanor.Thylacine.Commons.View;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using JalvaNor.Cobra.Core.Util;
using TMPro;
using System.Linq;

public class EditProfile : BaseScene
{
	#region Steps
	public UIPickerView _avatarPickerView;
	public UIPickerView _badgePickerView;
	/// <summary>
	/// Step panels; ChangeStep keeps only the one at _currentStep active, and the step picker's
	/// item count is taken from this list.
	/// </summary>
	public List<Transform> _steps = new List<Transform>();
	
	public UIPickerView _stepsPickerView;
	#endregion
	
	public LocalizedUIButton _changePasswordButton;
	
	public TMP_InputField usernameField;
	public TMP_InputField displaynameField;
	public TMP_InputField firstnameField;
	public TMP_InputField lastnameField;
	public TMP_InputField postcodeField;
	public LocalizedUIButton genderField; 
	public LocalizedUIButton languageField;
	public LocalizedUIButton countryField;
	public LocalizedUIText badgeLabel;
	
	public TMP_InputField emailField;
	
	public UIPickerView genderPickerField;
	
	public UIPickerViewDate birthdatePickerField;
	
	public UIPickerView languagePickerField;
	
	public UIPickerView countryPickerField;
	
	private JalvaNor.Cobra.Core.Model.ProfileData _profileData;
	/// <summary>
	/// Index into _steps; Awake moves it to 1 straight away, and DoneClick moves it to the first
	/// failing step.
	/// </summary>
	private int _currentStep = 0;
	
	/// <summary>
	/// Set by languagePickerField's OnInitDataComplete; until then DoneClick keeps the language
	/// taken from the user's current locale.
	/// </summary>
	private bool _languageInitComplete = false;
	
	/// <summary>
	/// Set by countryPickerField's OnInitDataComplete; until then DoneClick neither validates the
	/// country picker nor reads it.
	/// </summary>
	private bool _countryInitComplete = false;
	
	/// <summary>
	/// Written by DoneClick and read later by ModifyingUserData, which runs after the move-out
	/// animation, so it carries the edited profile between the two.
	/// </summary>
	private JalvaNor.Cobra.Core.Model.ProfileData pd;
	
	/// <summary>
	/// When false, the step picker lists only steps 0 to _currentStep.
	/// </summary>
	private bool _canViewAllSteps = true;
	
	/// <summary>
	/// Set by SignOutClick; it is cleared on validation failure, on save error and in the success
	/// handler, so a later plain save cannot sign out.
	/// </summary>
	private bool _signingOut = false;
	
	/// <summary>
	/// Stays false until LanguageClick, so the initial language preselection shows no "language
	/// changed" alert.
	/// </summary>
	private bool _mayNotifyAboutLanguage = false;
	
    protected override void Awake()
    {
        base.Awake();
        
        // Nothing is set up without a signed-in user; Start checks the same thing.
        if (BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
        {
            // Avatars
            List<string> avatars = new List<string>();
            // The user's own picture and Facebook picture come first, then the theme avatars. For
            // example, "a", "", ["a","b"] becomes ["a","","a","b"], then Distinct and RemoveAll
            // leave ["a","b"].
            avatars.Add(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("picture"));
            avatars.Add(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("facebook-picture"));
            foreach (CobraAvatar eachAvatar in ThemeManager.Singleton.ActiveTheme.Avatars)
            {
	            avatars.Add(eachAvatar.Content);
            }
            avatars = avatars.Distinct().ToList();
            avatars.RemoveAll(value => value.IsNullOrEmpty());

            // The picker asks for its item count and fills each item through these callbacks,
            // which capture the avatars list, so the list must be complete before Init.
            _avatarPickerView.OnNumberOfRectTransforms += (uiGridView) =>
            {
	            return avatars.Count;
	        };

            _avatarPickerView.OnRectTransformAtIndex += (uiGridView, rt, index) =>
            {
	            UIDownloadableImage uiDownloadableImage = rt.GetComponentInChildren<UIDownloadableImage>(true);
	            if (uiDownloadableImage != null)
	            {
		            uiDownloadableImage.URL = avatars[index];
		            uiDownloadableImage.Refresh();
	            }
	        };
	        
		    _avatarPickerView.Init();
		    
		    // Badges
		    BulldogAppManager.Singleton.Service.Services.Gamification.GetBadgesAsync(GetBadgesSuccessHandler, GetBadgesErrorHandler);

            // A chosen gender item's title becomes the button's key, and any notification
            // DoneClick opened on it is closed. If the button is interactable, its text alpha goes
            // back to 1. An empty selection clears the key.
            genderPickerField.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
            {
		        if (activeToggleList.Count > 0)
		        {
			        UIPickerViewItem uiPickerViewItem = activeToggleList.First().GetComponent<UIPickerViewItem>();
		            
		            if(uiPickerViewItem != null && genderField != null){
			            genderField.Key = uiPickerViewItem.GetData().Title;
		            
			            if(genderField.UINotificationView() != null){
							genderField.UINotificationView().Close();
						}
						
						if(genderField.Interactable){
							Color color = genderField.UIText.Textmesh.color;
							color.a = 1;
							genderField.UIText.Textmesh.color = color;
						}
		            }
		        }
		        else
		        {
			        genderField.Key = string.Empty;
		        }
	        };
		        
		    genderPickerField.InitDataFromFile();
		    
		    DateTime birthDate = new DateTime();
	        BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetBirthDate(out birthDate);
		    // Earliest allowed date is now minus 100 years. A stored date replaces it only when
		    // nonzero and earlier than that; a date 30 years back fails the second test, so the
		    // minimum stays at now minus 100 years.
		    birthdatePickerField.Init(DateTime.Now, (birthDate.Ticks != 0 && birthDate.Ticks < DateTime.Now.AddYears(-100).Ticks) ? birthDate : DateTime.Now.AddYears(-100));

            languagePickerField.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
            {
		        if (activeToggleList.Count > 0)
		        {
			        UIPickerViewItem uiPickerViewItem = activeToggleList.First().GetComponent<UIPickerViewItem>();
		            
		            if(uiPickerViewItem != null && languageField != null){
			            languageField.Key = uiPickerViewItem.GetData().Title;
		            
			            if(languageField.UINotificationView() != null){
							languageField.UINotificationView().Close();
						}
						
						if(languageField.Interactable){
							Color color = languageField.UIText.Textmesh.color;
							color.a = 1;
							languageField.UIText.Textmesh.color = color;
						}
		            }
		            
		            // Only shown after the user has opened the language picker themselves.
		            if(_mayNotifyAboutLanguage){
						UIAlertView.Singleton.ShowSimple("editprofile.language.changed");
					}
		        }
		        else
		        {
			        languageField.Key = string.Empty;
		        }
	        };
		        
		    languagePickerField.InitDataFromFile();

	        countryPickerField.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
	        {
		        if (activeToggleList.Count > 0)
		        {
			        UIPickerViewItem uiPickerViewItem = activeToggleList.First().GetComponent<UIPickerViewItem>();
		            
		            if(uiPickerViewItem != null && countryField != null){
			            countryField.Key = uiPickerViewItem.GetData().Title;
		            
			            if(countryField.UINotificationView() != null){
							countryField.UINotificationView().Close();
						}
						
						if(countryField.Interactable){
							Color color = countryField.UIText.Textmesh.color;
							color.a = 1;
							countryField.UIText.Textmesh.color = color;
						}
		            }
		        }
		        else
		        {
			        countryField.Key = string.Empty;
		        }
	        };
		        
		    countryPickerField.InitDataFromFile();
		    
            // GUI Steps
	        _stepsPickerView.OnNumberOfRectTransforms += (uiGridView) =>
	        {
		        // With all steps hidden past the current one, _currentStep 2 gives 3 items.
		        return _canViewAllSteps ? _steps.Count : _currentStep + 1;
	        };

            _stepsPickerView.OnRectTransformAtIndex += (uiGridView, rt, index) =>
            {
                UIPickerViewItem uiPickerViewItem = rt.GetComponent<UIPickerViewItem>();
                // The item matching _currentStep gets its toggle on. Its label key comes from the
                // index; index 2 gives "editprofile.step2.title".
                if (index == _currentStep)
                {
	                rt.GetComponent<Toggle>().isOn = true;
                }
                
                uiPickerViewItem.label.Key = "editprofile.step" + index + ".title";
	        };
	        
	        _stepsPickerView.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
	        {
		        // Finds the position of the selected item among all items by reference; that
		        // position is the step shown.
		        UIPickerViewItem uiPickerViewItem = activeToggleList[0].GetComponent<UIPickerViewItem>();
	            List<RectTransform> items = uiPickerView.GetAllItems();
		        int count = 0;
		        int step = -1;
		        foreach (RectTransform eachRectTransform in items)
		        {
			        UIPickerViewItem uiPickerViewItem2 = eachRectTransform.GetComponent<UIPickerViewItem>();
			        Debug.Log(uiPickerViewItem2);
			        if (uiPickerViewItem2 != null && uiPickerViewItem == uiPickerViewItem2)
			        {
				        step = count;
			        }
			        count++;
		        }
		        ChangeStep(step);
	        };
		        
		    _stepsPickerView.Init();
		    // The scene opens on step 1; ChangeStep refreshes the step picker so its active toggle
		    // follows.
		    ChangeStep(1);
		    
            genderPickerField.OnInitDataComplete += (uiGridView) =>
            {
            };
            
	        // These flags make DoneClick read the language and country pickers instead of the
	        // locale fallback.
	        languagePickerField.OnInitDataComplete += (uiGridView) =>
				_languageInitComplete = true;

			countryPickerField.OnInitDataComplete += (uiGridView) =>
				_countryInitComplete = true;
        }
    }
    
    /// <summary>
    /// Builds the badge picker from the server's badge list, or hides the badge label and picker
    /// when the list is empty.
    /// </summary>
    private void GetBadgesSuccessHandler(Services services, List<CobraBadge> badgeList)
    {
	    if (badgeList.Count == 0)
	    {
		    badgeLabel.gameObject.SetActive(false);
		    _badgePickerView.gameObject.SetActive(false);
	    }
	    else
	    {
		    // Index 0 becomes a "NoBadge" entry whose content is used as the image URL as is.
		    // Other badges are prefixed with BaseURL; content "b/x.png" gives BaseURL + "b/x.png".
		    badgeList.Insert(0, new CobraBadge("NoBadge", "NoBadge"));
		    _badgePickerView.OnNumberOfRectTransforms += (uiGridView) =>
		    {
			    return badgeList.Count;
		    };

		    _badgePickerView.OnRectTransformAtIndex += (uiGridView, rt, index) =>
		    {
			    UIDownloadableImage uiDownloadableImage = rt.GetComponentInChildren<UIDownloadableImage>(true);
			    if (uiDownloadableImage != null)
			    {
				    if (badgeList[index].Content.Equals("NoBadge"))
				    {
					    uiDownloadableImage.URL = badgeList[index].Content;
				    }
				    else
				    {
					    uiDownloadableImage.URL = BulldogAppManager.Singleton.BaseURL + badgeList[index].Content; 
				    }
				    uiDownloadableImage.Refresh();
					
				    Debug.Log(BulldogAppManager.Singleton.BaseURL + badgeList[index].Content);
				    Debug.Log(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("badge"));
				    // A badge starts selected when the profile's stored "badge" equals its full
				    // URL, the same form DoneClick saves from the image URL.
				    rt.GetComponent<Toggle>().isOn = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.ContainsKey("badge") && (BulldogAppManager.Singleton.BaseURL + badgeList[index].Content).Equals(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("badge"));
			    }
		    };
	        
		    _badgePickerView.Init();
	    }
    }
    
    private void GetBadgesErrorHandler(Services services, ServiceException e)
	{
		Debug.Log("Error getting badges");
		Debug.LogException(e);
	}

    /// <summary>
    /// Copies the current user's values into the form and applies per-account-type locks.
    /// </summary>
    protected override void Start()
    {
	    base.Start();
        if (BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
        {
	        usernameField.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.Username;
	        displaynameField.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("display-name");
	        firstnameField.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetFirstName();
	        lastnameField.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetLastName();
            // These handlers run when each picker's data is ready, so preselection waits for the
            // entries to exist.
            genderPickerField.OnInitDataComplete += (uiGridView) =>
            {
	            genderPickerField.SetActiveByStringValue(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetGender());
            };

            languagePickerField.OnInitDataComplete += (uiGridView) =>
            {
	            // Language and country are both split from the user's Locale; DoneClick joins them
	            // back as language_country.
	            languagePickerField.SetActiveByStringValue(LanguageManager.Singleton.GetLanguageFromLocale(BulldogAppManager.Singleton.Service.Services.CurrentUser.Locale));
            };

            countryPickerField.OnInitDataComplete += (uiGridView) =>
            {
	            countryPickerField.SetActiveByStringValue(LanguageManager.Singleton.GetCountryFromLocale(BulldogAppManager.Singleton.Service.Services.CurrentUser.Locale));
            };

	        DateTime birthdate = new DateTime();
	        BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetBirthDate(out birthdate);
	        // A zero-tick date becomes DateTime.MinValue, which DoneClick treats as no birth date
	        // and leaves unsaved.
	        birthdatePickerField.SelectedDate = (birthdate.Ticks > 0 ? birthdate : DateTime.MinValue);
	        
	        postcodeField.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("post-code");
	        
	        emailField.text = BulldogAppManager.Singleton.Service.Services.CurrentUser.Email;
	        // "proprietary" accounts cannot change username or email. "facebook" accounts hide the
	        // username and lock names, gender, country and email, and they also lose the
	        // change-password button.
	        if (BulldogAppManager.Singleton.Service.Services.CurrentUser.Type.Equals("proprietary"))
	        {
		        usernameField.interactable = false;
		        emailField.interactable = false;
	        }
		    else if (BulldogAppManager.Singleton.Service.Services.CurrentUser.Type.Equals("facebook"))
		    {
			    usernameField.gameObject.SetActive(false);
			    firstnameField.interactable = false;
			    lastnameField.interactable = false;
			    genderField.Interactable = false;
			    countryField.Interactable = false;
			    emailField.interactable = false;
			    _changePasswordButton.Interactable = false;
		    }
        }
    }
	
	public void GenderClick()
	{
		Keyboard.Singleton.CloseKeyboard();
		genderPickerField.Open();
		
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
	}
	
	public void LanguageClick()
	{
		// Enables the language-changed alert for selections made from here on.
		_mayNotifyAboutLanguage = true;
		Keyboard.Singleton.CloseKeyboard();
		languagePickerField.Open();
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
	}
	
	public void CountryClick()
	{
		Keyboard.Singleton.CloseKeyboard();
		countryPickerField.Open();
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open", null);
	}
	
    /// <summary>
    /// Sets the step, refreshes the step picker so its count and toggle follow, and shows only the
    /// matching panel; an index outside _steps shows none. On step 1 the badge picker is refreshed
    /// when more than one badge toggle is active.
    /// </summary>
    private void ChangeStep(int toStep)
    {
	    _currentStep = toStep;
	    _stepsPickerView.RefreshData();
	    if (toStep == 1 && _badgePickerView.ActiveToggles.Count > 1)
	    {
		    _badgePickerView.RefreshData();
	    }
        for (int i = 0; i < _steps.Count; i++)
        {
	        _steps[i].gameObject.SetActive(i == toStep);
        }
    }
    
    private void PreviousClick()
	{
		// No-op on step 0.
		if (_currentStep > 0)
		{
			int previousStep = _currentStep - 1;
			ChangeStep(previousStep);
		}
	}
    
    /// <summary>
    /// Validates the form, then either starts the save or jumps to the step of the first failure.
    /// Names and email map to step 0, language and country to step 3.
    /// </summary>
    private void DoneClick()
    {
	    int invalidForm = -1;
	    bool validForm = true;
	    
	    // A missing first or last name opens the notification on the last-name field only.
	    if(firstnameField.text.IsNullOrEmpty() || lastnameField.text.IsNullOrEmpty()){
			validForm = false;
		    if (lastnameField.UINotificationView() != null)
		    {
			    lastnameField.UINotificationView().Open();
		    }
		    if (invalidForm == -1)
		    {
			    invalidForm = 0;
		    }
		}
		
		if(emailField.text.IsValidEmail() == false){
			validForm = false;
		    if (emailField.UINotificationView() != null)
		    {
			    emailField.UINotificationView().Open();
		    }
		    if (invalidForm == -1)
		    {
			    invalidForm = 0;
		    }
		}
		
	    if(languagePickerField.ActiveToggles.Count <= 0){
			validForm = false;
			if (languageField.UINotificationView() != null)
			{
				languageField.UINotificationView().Open();
			}
			if (invalidForm == -1)
			{
				invalidForm = 3;
			}
		}
	    
	    // The country is only required once its picker data has loaded.
	    if (_countryInitComplete && countryPickerField.ActiveToggles.Count <= 0)
	    {
		    validForm = false;
		    if (countryField.UINotificationView() != null)
		    {
			    countryField.UINotificationView().Open();
		    }
		    if (invalidForm == -1)
		    {
			    invalidForm = 3;
		    }
	    }
	    
	    if (validForm)
	    {
		    string language = LanguageManager.Singleton.GetLanguageFromLocale(BulldogAppManager.Singleton.Service.Services.CurrentUser.Locale);
		    string country = LanguageManager.Singleton.GetCountryFromLocale(BulldogAppManager.Singleton.Service.Services.CurrentUser.Locale);

		    // First() is safe here: a valid form always has a language toggle, and it has a
		    // country toggle whenever _countryInitComplete is true.
		    if (_languageInitComplete)
		    {
			    language = languagePickerField.ActiveToggles.First().GetComponent<UIPickerViewItem>().GetData().StringValue;
		    }
		    
		    if (_countryInitComplete)
		    {
			    country = countryPickerField.ActiveToggles.First().GetComponent<UIPickerViewItem>().GetData().StringValue;
		    }
		    
	        // Each edited field is added onto a ProfileData built from the current one.
	        pd = new JalvaNor.Cobra.Core.Model.ProfileData(BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData);
	        // An empty display name falls back to the username.
	        pd.Add("display-name", !displaynameField.text.IsNullOrEmpty() ? displaynameField.text : BulldogAppManager.Singleton.Service.Services.CurrentUser.Username);
	        pd.AddFirstName(firstnameField.text);
	        pd.AddLastName(lastnameField.text);
	        if (genderPickerField.ActiveToggles.Count > 0)
		        pd.AddGender(genderPickerField.ActiveToggles.First().GetComponent<UIPickerViewItem>().GetData().StringValue);
	        DateTime birthDate = birthdatePickerField.SelectedDate;
	        if (birthDate != DateTime.MinValue)
		        pd.AddBirthDate(birthDate);
		    // For example, "en" and "GB" give "en_GB".
		    pd.AddLocale(language+"_"+country);
	        if(postcodeField.text.IsNotNullOrEmpty()){
				pd.Add("post-code", postcodeField.text);
			}
			
			// The saved picture is the selected item's image URL, or the current picture if that
			// item has no image.
			if (_avatarPickerView.ActiveToggles.Count > 0)
			{
				string avatarUrl = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("picture");
				if (_avatarPickerView.ActiveToggles.First().GetComponentInChildren<UIDownloadableImage>() != null)
				{
					Debug.Log("FROM PICKER");
					avatarUrl = _avatarPickerView.ActiveToggles.First().GetComponentInChildren<UIDownloadableImage>().URL;
				}
				Debug.Log("picture: " + avatarUrl);
				pd.Add("picture", avatarUrl);
			}
			
			// Choosing the "NoBadge" entry saves the URL "NoBadge".
			if (_badgePickerView.ActiveToggles.Count > 0)
			{
				string badgeURL = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData.GetString("badge");
				if (_badgePickerView.ActiveToggles.First().GetComponentInChildren<UIDownloadableImage>() != null)
				{
					Debug.Log("FROM PICKER");
					badgeURL = _badgePickerView.ActiveToggles.First().GetComponentInChildren<UIDownloadableImage>().URL;
				}

				Debug.Log("picture: " + badgeURL);
				pd.Add("badge", badgeURL);
			}

	        try
	        {
		        // The string names ModifyingUserData, which reads pd, so pd must be set before
		        // this and the name must match the method.
		        MoveOutAndInvoke("ModifyingUserData");
	        }
	        catch (Exception exception)
	        {
		        DebugConsole.LogException(exception);
	        }
	    }
	    else
	    {
		    // A failed validation cancels a pending sign-out.
		    _signingOut = false;
		    ChangeStep(invalidForm);
	    }
    }

    private void RegisterUserSuccessHandler(global::JalvaNor.Cobra.Core.Service.Services services)
    {
        UIAlertView.Singleton.Close();
        MoveOutAndInvoke("DoneClickTweenComplete");
    }

    /// <summary>
    /// Shows the service error code and moves the scene back in so the user can retry.
    /// </summary>
    private void RegisterUserErrorHandler(global::JalvaNor.Cobra.Core.Service.Services services, ServiceException e)
    {
        UIAlertView.Singleton.Close();
        UIAlertView.Singleton.ShowError(e.Error.Code, "general.popup.ok");
        DebugConsole.LogError(e);
        MoveIn();
    }
    
    private void DoneClickTweenComplete()
	{
		BulldogAppManager.Singleton.LoadScene("Profile_Not_Validated");
	}
    
    /// <summary>
    /// Closes all four pickers; the close sound plays only if one of them was open.
    /// </summary>
    public void Click()
	{
		if(genderPickerField.IsOpen || birthdatePickerField.IsOpen || languagePickerField.IsOpen || countryPickerField.IsOpen){
			MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_close", null);
		}
	
		genderPickerField.Close();
		birthdatePickerField.Close();
		languagePickerField.Close();
		countryPickerField.Close();
	}
    
    /// <summary>
    /// Sign-out first saves the profile; it happens in ModifyUserdataSuccessHandler only if
    /// validation and the save both succeed.
    /// </summary>
    public void SignOutClick()
    {
	    _signingOut = true;
	    DoneClick();
    }
    
    private void SignOutClickTweenComplete()
	{
		BulldogAppManager.Singleton.LoadScene("Preloader");
	}
	
	public void ChangePasswordClick()
	{
		MoveOutAndInvoke("ChangePasswordClickTweenComplete");
	}
	
	private void ChangePasswordClickTweenComplete()
	{
		BulldogAppManager.Singleton.LoadScene("Change_Password");
	}
    
	/// <summary>
	/// Logs analytics events, each comparing pd with the stored profile, then shows a loader and
	/// sends pd to the server.
	/// </summary>
	private void ModifyingUserData()
	{
		if (pd != null && BulldogAppManager.Singleton.Service.Services.CurrentUser != null)
		{
			JalvaNor.Cobra.Core.Model.ProfileData oldProfileData = BulldogAppManager.Singleton.Service.Services.CurrentUser.ProfileData;
			AnalyticsUtil.TrackEvent("Edit profile", "Save");
			if(!pd.GetString("picture").Equals(oldProfileData.GetString("picture"))){
				AnalyticsUtil.TrackEvent("Edit profile", "Save", "Picture changed");
			}
			if(!pd.GetString("badge").Equals(oldProfileData.GetString("badge"))){
				AnalyticsUtil.TrackEvent("Edit profile", "Save", "Badge changed");
			}
			
			if(!pd.GetDisplayName().Equals(oldProfileData.GetDisplayName()) ||
			   !pd.GetFirstName().Equals(oldProfileData.GetFirstName()) ||
			   !pd.GetLastName().Equals(oldProfileData.GetLastName()) ||
			   !pd.GetGender().Equals(oldProfileData.GetGender()) ||
			   !pd.GetLocale().Equals(oldProfileData.GetLocale()) ||
			   !pd.GetString("post-code").Equals(oldProfileData.GetString("post-code"))){
				AnalyticsUtil.TrackEvent("Edit profile", "Save", "Data changed");
			}
		}
		UIAlertView.Singleton.ShowSimpleLoader();
		BulldogAppManager.Singleton.Service.Services.User.ModifyUserdataAsync(pd, true, ModifyUserdataSuccessHandler, ModifyUserdataErrorHandler);
	}
	
	private void ModifyUserdataSuccessHandler(global::JalvaNor.Cobra.Core.Service.Services services, CobraUser user)
	{
		// Sign-out errors are logged and the scene still moves out to the preloader.
		if (_signingOut)
		{
			_signingOut = false;
			UIAlertView.Singleton.Close();
			try{
				BulldogAppManager.Singleton.SignOut();
			}catch(Exception exception){
				DebugConsole.LogException(exception);
			}
			
			Logo.Hide(false, 0);
			MoveOutAndInvoke("SignOutClickTweenComplete");
		}
		else
		{
			try{
				// The returned user replaces CurrentUser before offline data is saved, so the
				// saved data holds the edit.
				BulldogAppManager.Singleton.Service.Services.CurrentUser = user;
	
				BulldogAppManager.Singleton.SaveOfflineData();
				UIAlertView.Singleton.Close();
				DebugConsole.Log("User data successfully changed.");
				BulldogAppManager.Singleton.LoadPreviousScene();
			}catch(Exception exception){
				DebugConsole.LogException(exception);
			}
		}
	}
	
	/// <summary>
	/// The scene moved out before saving, so MoveIn restores it for corrections; the sign-out
	/// request is dropped.
	/// </summary>
	private void ModifyUserdataErrorHandler(global::JalvaNor.Cobra.Core.Service.Services services, ServiceException e)
	{
		UIAlertView.Singleton.Close();
		UIAlertView.Singleton.ShowError(e.Error.Code,"general.popup.ok");
		_signingOut = false;
		MoveIn();
	}
	
	/// <summary>
	/// Back goes through validation and save, so the scene leaves only after a successful save; an
	/// invalid form jumps to its failing step instead.
	/// </summary>
	public override void BackClick()
    {
		DoneClick();
	}
}
