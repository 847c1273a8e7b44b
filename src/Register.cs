/*
 * Runs a multi-step registration form whose steps are the panels in _steps; only the panel at
 * _currentStep is active. Awake builds the avatar list and wires the gender, language, country and
 * step pickers. DoneClick moves forward, validating when leaving step 1 and step 4. Past the last
 * step it revalidates, builds the profile data, then moves the scene out and calls DoRegister by
 * name. A successful registration stores the credentials and loads the next scene; a failed one
 * shows an error popup and moves the scene back in.
 */
using Jalvanor.Thylacine.Commons.Managers;
using Jalvanor.Thylacine.Commons.Util;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Core.Service;
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Register : BaseScene
{
	[Header("Unity 5")]
	public UIPickerView _avatarPickerView;
	public UIPickerView _stepsPickerView;

	public TMP_InputField usernameField;
	public TMP_InputField displaynameField;
	public TMP_InputField passwordField;
	public TMP_InputField repeatpasswordField;
	public TMP_InputField firstnameField;
	public TMP_InputField lastnameField;
	public TMP_InputField emailField;
	public LocalizedUIButton _nextButton;
	public LocalizedUIButton _previousButton;
	public UIPickerView genderPickerField;
	public UIPickerViewDate birthdatePickerField;
	public UIPickerView languagePickerField;
	public UIPickerView countryPickerField;
	public LocalizedUIButton genderField;
	public LocalizedUIButton languageField;
	public LocalizedUIButton countryField;
	private ProfileData _profileData;
	/// <summary>
	/// Index into _steps of the panel on show. The step picker callbacks read it.
	/// </summary>
	private int _currentStep;
	/// <summary>
	/// Highest step reached so far. It only grows, and it limits how many entries the step picker
	/// lists.
	/// </summary>
	private int _visibleSteps;
	/// <summary>
	/// Set once the last step is reached; from then on the step picker lists every step.
	/// </summary>
	private bool _canViewAllSteps;
	/// <summary>
	/// Avatar URL captured when entering step 3 and sent as "picture" at registration.
	/// </summary>
	private string _selectedAvatar;

	[Header("Legacy")]
	public List<Transform> _steps = new List<Transform>();

	protected override void Awake()
	{
		base.Awake();
		// AVATAR
		{
			List<string> avatars = new List<string>();

			foreach (CobraAvatar avatar in ThemeManager.Singleton.ActiveTheme.Avatars)
			{
				avatars.Add(avatar.Content);
			}

			// Duplicates and null or empty URLs are dropped. For example, "a", "a", "" and "b"
			// leave "a" and "b". Both picker callbacks close over this same list.
			avatars = avatars.Distinct().ToList();
			avatars.RemoveAll(value => value.IsNullOrEmpty());

			_avatarPickerView.OnNumberOfRectTransforms += (uiGridView) =>
			{
				return avatars.Count;
			};

			_avatarPickerView.OnRectTransformAtIndex += (uiGridView, rt, index) =>
			{
				// The true argument also finds inactive children.
				UIDownloadableImage downloadableImage = rt.GetComponentInChildren<UIDownloadableImage>(true);

				if (downloadableImage != null)
				{
					downloadableImage.URL = avatars[index];
					downloadableImage.Refresh();
				}
			};
		}
		_avatarPickerView.Init();

		// GENDER
		genderPickerField.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
		{
			if (activeToggleList.Count > 0)
			{
				UIPickerViewItem item = activeToggleList.First().GetComponent<UIPickerViewItem>();

				if (item != null && genderField != null)
				{
					// The selected item's Title becomes the label's localisation key. Any
					// validation notice opened by CheckStep4 is closed, and the text alpha is set
					// to 1 so it is fully opaque.
					genderField.UIText.Key = item.GetData().Title;

					if (genderField.UINotificationView() != null)
					{
						genderField.UINotificationView().Close();
					}

					Color color = genderField.UIText.Textmesh.color;
					color.a = 1;
					genderField.UIText.Textmesh.color = color;
				}
			}
			else
			{
				// An empty selection clears the label key.
				genderField.UIText.Key = string.Empty;
			}
		};
		genderPickerField.InitDataFromFile();

		// BIRTHDATE
		birthdatePickerField.Init(DateTime.Now, DateTime.Now.AddYears(-100));

		// LANGUAGE
		languagePickerField.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
		{
			if (activeToggleList.Count > 0)
			{
				UIPickerViewItem item = activeToggleList.First().GetComponent<UIPickerViewItem>();

				if (item != null && languageField != null)
				{
					languageField.UIText.Key = item.GetData().Title;

					if (languageField.UINotificationView() != null)
					{
						languageField.UINotificationView().Close();
					}

					Color color = languageField.UIText.Textmesh.color;
					color.a = 1;
					languageField.UIText.Textmesh.color = color;
				}
			}
			else
			{
				languageField.UIText.Key = string.Empty;
			}
		};
		languagePickerField.InitDataFromFile();

		// COUNTRY
		countryPickerField.OnSelectedValueChanged += (uiPickerView, activeToggleList) =>
		{
			if (activeToggleList.Count > 0)
			{
				UIPickerViewItem item = activeToggleList.First().GetComponent<UIPickerViewItem>();

				if (item != null && countryField != null)
				{
					countryField.UIText.Key = item.GetData().Title;

					if (countryField.UINotificationView() != null)
					{
						countryField.UINotificationView().Close();
					}

					Color color = countryField.UIText.Textmesh.color;
					color.a = 1;
					countryField.UIText.Textmesh.color = color;
				}
			}
			else
			{
				countryField.UIText.Key = string.Empty;
			}
		};
		countryPickerField.InitDataFromFile();

		// STEPS
		_stepsPickerView.OnNumberOfRectTransforms += (uiGridView) =>
		{
			// Until the last step is reached, this lists steps 0 to _visibleSteps. For example,
			// _visibleSteps 2 gives three entries.
			return _canViewAllSteps ? _steps.Count : _visibleSteps + 1;
		};

		_stepsPickerView.OnRectTransformAtIndex += (uiGridView, rt, index) =>
		{
			UIPickerViewItem item = rt.GetComponent<UIPickerViewItem>();

			// Turns on the toggle for the current step only; the title key is built from the
			// index, such as "register.step2.title".
			if (index == _currentStep)
			{
				rt.GetComponent<Toggle>().isOn = true;
			}

			item.label.Key = "register.step" + index + ".title";
		};

		_stepsPickerView.Init();

		// Shows the starting step, which is 0 since _currentStep starts unset.
		ChangeStep(_currentStep);
	}

	public void GenderClick()
	{
		genderPickerField.Open();
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open");
	}

	public void LanguageClick()
	{
		languagePickerField.Open();
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open");
	}

	public void CountryClick()
	{
		countryPickerField.Open();
		MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_open");
	}

	private void ChangeStep(int toStep)
	{
		_currentStep = toStep;
		// The picker is refreshed after _currentStep changes because its callbacks read that
		// field.
		_stepsPickerView.RefreshData();

		if (toStep == 3)
		{
			// The avatar is read from the first active avatar toggle on entering step 3.
			_selectedAvatar = _avatarPickerView.ActiveToggles.First().GetComponentInChildren<UIDownloadableImage>().URL;
		}

		for (int i = 0; i < _steps.Count; i++)
		{
			_steps[i].gameObject.SetActive(i == toStep);
		}

		Debug.Log("toStep: " + toStep);
		Debug.Log("displayname: " + displaynameField.text);

		// On entering step 2, a blank display name is filled from the username.
		if (toStep == 2 && displaynameField.text == string.Empty)
		{
			displaynameField.text = usernameField.text;
		}

		// The last step relabels the next button as "done".
		if (toStep == _steps.Count - 1)
		{
			_nextButton.UIText.Key = "register.button.done.text";
		}
		else
		{
			_nextButton.UIText.Key = "register.button.next.text";
		}
	}

	public void PreviousClick()
	{
		if (_currentStep > 0)
		{
			int newStep = _currentStep - 1;
			if (newStep == 0)
			{
				// The previous button is hidden on step 0 and shown again by any forward move in
				// DoneClick.
				_previousButton.gameObject.SetActive(false);
			}

			ChangeStep(newStep);
		}
	}

	public void DoneClick()
	{
		int newStep = _currentStep + 1;
		_previousButton.gameObject.SetActive(true);

		Debug.Log(newStep);

		// Leaving step 1 or step 4 requires its check. On failure the user stays put with that
		// check's notices open.
		if (newStep == 2 && !CheckStep1())
		{
			return;
		}

		if (newStep == 5 && !CheckStep4())
		{
			return;
		}

		if (newStep < _steps.Count)
		{
			if (_visibleSteps < newStep)
			{
				_visibleSteps = newStep;
			}

			if (newStep == _steps.Count - 1)
			{
				_canViewAllSteps = true;
			}

			ChangeStep(newStep);
		}
		else
		{
			// Past the last step, both checks run in turn so all their notices open. gotTostep
			// keeps the first failing step: 1 if CheckStep1 fails, else 4 if only CheckStep4
			// fails.
			int gotTostep = 0;
			bool checkValid = true;

			checkValid = CheckStep1() && checkValid;

			if (!checkValid && gotTostep == 0)
			{
				gotTostep = 1;
			}

			checkValid = CheckStep4() && checkValid;

			if (!checkValid && gotTostep == 0)
			{
				gotTostep = 4;
			}

			if (checkValid)
			{
				// CheckStep4 guarantees a language and a country are selected, so First() has an
				// element. Gender is optional and stays null.
				string language = languagePickerField.ActiveToggles.First().GetComponent<UIPickerViewItem>().GetData().StringValue;
				string country = countryPickerField.ActiveToggles.First().GetComponent<UIPickerViewItem>().GetData().StringValue;
				string gender = null;

				if (genderPickerField.ActiveToggles.Count > 0)
				{
					gender = genderPickerField.ActiveToggles.First().GetComponent<UIPickerViewItem>().GetData().StringValue;
				}

				// The locale joins the two values with an underscore, for example "nl" and "BE"
				// give "nl_BE".
				string locale = language + "_" + country;

				_profileData = ProfileData.ForRegistration(firstnameField.text, lastnameField.text, emailField.text, locale, gender);

				DateTime birthDate = birthdatePickerField.SelectedDate;

				// A SelectedDate equal to DateTime.MinValue adds no birth date.
				if (birthDate != DateTime.MinValue)
				{
					_profileData.AddBirthDate(birthDate);
				}

				Debug.Log ("AVATAR: " + _selectedAvatar);

				// A picture is added only while an avatar is selected, using the URL captured at
				// step 3.
				if (_avatarPickerView.ActiveToggles.Count > 0)
				{
					_profileData.Add("picture", _selectedAvatar);
				}

				// The display name falls back to the username when left empty.
				_profileData.Add("display-name", !displaynameField.text.IsNullOrEmpty() ? displaynameField.text : usernameField.text);

				// Registration starts only after the scene's move-out, through the method name.
				MoveOutAndInvoke("DoRegister");
			}
			else
			{
				ChangeStep(gotTostep);
			}
		}
	}

	private bool CheckStep1()
	{
		bool valid = true;
		
		// A missing first or last name opens the notice on the last-name field only.
		if (firstnameField.text.IsNullOrEmpty() || lastnameField.text.IsNullOrEmpty())
		{
			valid = false;
			
			if (lastnameField.UINotificationView() != null)
			{
				lastnameField.UINotificationView().Open();
			}
		}
		
		if (!emailField.text.IsValidEmail())
		{
			valid = false;

			if (emailField.UINotificationView() != null)
			{
				emailField.UINotificationView().Open();
			}
		}
		
		if (usernameField.text.IsNullOrEmpty())
		{
			valid = false;

			if (usernameField.UINotificationView() != null)
			{
				usernameField.UINotificationView().Open();
			}
		}
		
		if (passwordField.text.IsNullOrEmpty())
		{
			valid = false;

			if (passwordField.UINotificationView() != null)
			{
				passwordField.UINotificationView().Open();
			}
		}
		
		// Passwords must match exactly; Equals is ordinal and case-sensitive.
		if (!passwordField.text.Equals(repeatpasswordField.text))
		{
			valid = false;

			if (repeatpasswordField.UINotificationView() != null)
			{
				repeatpasswordField.UINotificationView().Open();
			}
		}

		return valid;
	}

	private bool CheckStep4()
	{
		bool valid = true;

		if (languagePickerField.ActiveToggles.Count <= 0)
		{
			valid = false;

			if (languageField.UINotificationView() != null)
			{
				languageField.UINotificationView().Open();
			}
		}

		if (countryPickerField.ActiveToggles.Count <= 0)
		{
			valid = false;

			if (countryField.UINotificationView() != null)
			{
				countryField.UINotificationView().Open();
			}
		}

		return valid;
	}

	void DoRegister()
	{
		// Each of the two handlers closes this loader before continuing.
		UIAlertView.Singleton.ShowSimpleLoader();

		try
		{
			BulldogAppManager.Singleton.Service.Services.User.RegisterUserAsync(
				usernameField.text,
				passwordField.text,
				_profileData,
				RegisterUserSuccessHandler,
				RegisterUserErrorHandler
			);
		}
		catch (Exception e)
		{
			// Only exceptions thrown while starting the request are caught here; request failures
			// go to RegisterUserErrorHandler.
			DebugConsole.LogException(e);
		}
	}

	void RegisterUserSuccessHandler(Services services)
	{
		UIAlertView.Singleton.Close();

		MoveOutAndInvoke("DoneClickTweenComplete");
	}

	void RegisterUserErrorHandler(Services services, ServiceException e)
	{
		UIAlertView.Singleton.Close();
		// The service error code is shown with an OK button. MoveIn brings the form back so the
		// user can edit and resubmit.
		UIAlertView.Singleton.ShowError(e.Error.Code, "general.popup.ok");
		DebugConsole.LogError(e);

		MoveIn();
	}

	void DoneClickTweenComplete()
	{
		// Username and password are kept in static session fields before the next scene loads.
		BulldogAppManager.sessionStoredUsername = usernameField.text;
		BulldogAppManager.sessionStoredPassword = passwordField.text;

		BulldogAppManager.Singleton.LoadScene("Profile_Not_Validated");
	}

	public void Click()
	{
		// The close sound plays only if a picker was open, but all four pickers are closed either
		// way.
		if (genderPickerField.IsOpen || birthdatePickerField.IsOpen || languagePickerField.IsOpen || countryPickerField.IsOpen)
		{
			MonoSingleton<AudioManager>.Instance.ChannelInterface.Play("Sounds/general/drop_down_close");
		}

		genderPickerField.Close();
		birthdatePickerField.Close();
		languagePickerField.Close();
		countryPickerField.Close();
	}
}
