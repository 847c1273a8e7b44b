/*
 * Shows a country label: SetData copies an ACECountryData, and setting Key fills the text from
 * LanguageManager; Locale is only stored.
 */
using Jalvanor.Thylacine.Commons.Managers;
using UnityEngine;
using UnityEngine.UI;

public class ACECountry : MonoBehaviour
{
    
	public Text label;
	
	private string _key = string.Empty;

	public string Key
	{
		get
		{
			return _key;
		}

		set
		{
			_key = value;
			// Label must be assigned before Key is set.
			label.text = LanguageManager.Singleton.GetValue ( _key );
		}
	}

	private string _locale = string.Empty;

	public string Locale
	{
		get
		{
			return _locale;
		}

		set
		{
			_locale = value;
		}
	}

	public void SetData ( ACECountryData data )
	{
		Key    = data.Key;
		Locale = data.Locale;
	}
}
