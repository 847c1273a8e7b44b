/*
 * Stores localised strings as a map from a lower-case locale to key-value pairs, filled from JSON
 * text assets under the Resources folder Localisation and read back for the current locale. The
 * lazily built singleton loads every locale before it picks the current one, because the
 * DefaultLocale setter only accepts a locale, or its language part, that is already loaded. Each
 * lookup records its key, so WriteMissingLocalesToFile can later export a table of which locales
 * lack which keys. Loading and each accepted locale change raise the static OnChange event.
 */
using System;
using System.Collections.Generic;
using Jalvanor.Thylacine.Commons.Util;
using UnityEngine;
using System.IO;
using System.Linq;

namespace Jalvanor.Thylacine.Commons.Managers
{
	public class LanguageManager
	{
		public delegate void LocaleChangeAction();
		
		/// <summary>
		/// Outer key is a lower-cased locale such as "en_gb"; the inner map holds each key's stored
		/// text, whose escape sequences are only converted when read.
		/// </summary>
		private Dictionary<string, Dictionary<string, string>> _localeDictionary = new Dictionary<string, Dictionary<string, string>>();
		/// <summary>
		/// Current locale used by GetValue, ContainsValue(key) and Add; the setter may store a bare
		/// language such as "en" here.
		/// </summary>
		private string _defaultLocale = "en_uk";
		/// <summary>
		/// Each distinct non-empty key requested through GetLocaleValue, in first-request order;
		/// these become the rows of the missing-locales export.
		/// </summary>
		private List<string> _allRequiredKeys = new List<string>();
		private static LanguageManager _singleton;
		private static string _saveString = "LanguageManagerSavedLanguage";
		public static event LanguageManager.LocaleChangeAction OnChange;
		public static LanguageManager Singleton
		{
			get
			{
				LanguageManager result;
				// Locales are loaded before the two assignments below because the setter ignores
				// values that are not in the dictionary. The device locale is applied last, so it
				// wins when it or its language matches a loaded locale; otherwise the earlier
				// value stays.
				if (LanguageManager._singleton == null)
				{
					LanguageManager._singleton = new LanguageManager();
					LanguageManager._singleton.ReloadLocales();
					LanguageManager._singleton.DefaultLocale = LanguageManager._singleton._defaultLocale;
					LanguageManager._singleton.DefaultLocale = LanguageManager._singleton.DeviceLocale;
					result = LanguageManager._singleton;
				}
				else
				{
					result = LanguageManager._singleton;
				}
				return result;
			}
		}
		/// <summary>
		/// Returns the Java Locale.toString form, such as "en_GB"; where the Java bridge throws,
		/// the current locale is returned instead.
		/// </summary>
		public string DeviceLocale
		{
			get
			{
				string result = this._defaultLocale;
				try
				{
					// Calls java.util.Locale.getDefault() through the Unity Android bridge, then
					// toString on the returned object.
					AndroidJavaClass androidJavaClass = new AndroidJavaClass("java/util/Locale");
					AndroidJavaObject androidJavaObject = androidJavaClass.CallStatic <AndroidJavaObject>("getDefault", new object[0]);
					result = androidJavaObject.Call <string>("toString", new object[0]);
				}
				catch (Exception)
				{
				}
				
				return result;
			}
		}
		/// <summary>
		/// The device locale is split at '_', so "en_GB" gives "en" here and "GB" from
		/// DeviceCountry.
		/// </summary>
		public string DeviceLanguage
		{
			get
			{
				return this.GetLanguageFromLocale(this.DeviceLocale);
			}
		}
		public string DeviceCountry
		{
			get
			{
				return this.GetCountryFromLocale(this.DeviceLocale);
			}
		}
		private LanguageManager()
		{
		}
		/// <summary>
		/// Merges every TextAsset without clearing the dictionary first, so a second call re-adds
		/// the files and overwrites differing values; OnChange fires once after all files, not once
		/// per file.
		/// </summary>
		public void ReloadLocales()
		{
			TextAsset[] array = Resources.LoadAll<TextAsset>("Localisation");
			for (int i = 0; i < array.Length; i++)
			{
				TextAsset ta = array[i];
				this.LoadLocale(ta, false);
			}
			if (LanguageManager.OnChange != null)
			{
				LanguageManager.OnChange();
			}
		}
		public void LoadLocale(TextAsset ta, bool setAsCurrent = false)
		{
			this.LoadLocale(ta.text, setAsCurrent);
		}
		/// <summary>
		/// Appends without truncating, one line per locale and key as locale, separator, key,
		/// separator, stored value; calling it twice on the same path writes every line twice.
		/// </summary>
		public void ToCSV(string separator, string path)
		{
			foreach (KeyValuePair<string, Dictionary<string, string>> current in this._localeDictionary)
			{
				string locale = current.Key;
				foreach (KeyValuePair<string, string> entry in current.Value)
				{
					File.AppendAllText(path, locale + separator + entry.Key + separator + entry.Value + "\n");
				}
			}
		}
		/// <summary>
		/// Expects a JSON object with a string field "locale" and an object "localisation" mapping
		/// keys to strings. The locale is lower-cased, so "en_GB" and "en_gb" files merge into one
		/// entry; a key already present keeps its value when the new one is equal and is
		/// overwritten with a warning when it differs.
		/// </summary>
		public void LoadLocale(string text, bool setAsCurrent = false)
		{
			JSONObject jSONObject = new JSONObject(text, -2, false, false);
			string locale = jSONObject.GetField("locale").str.ToLower();
			try
			{
				if (!this._localeDictionary.ContainsKey(locale))
				{
					this._localeDictionary.Add(locale, new Dictionary<string, string>());
				}
				foreach (string current in jSONObject.GetField("localisation").keys)
				{
					if (this._localeDictionary[locale].ContainsKey(current))
					{
						if (!this._localeDictionary[locale][current].Equals(jSONObject.GetField("localisation").GetField(current).str))
						{
							Debug.LogWarning(string.Concat(new string[]
							{
								"Already have key '",
								current,
								"' for locale '",
								locale,
								"', replacing current value with new value."
							}));
							this._localeDictionary[locale][current] = jSONObject.GetField("localisation").GetField(current).str;
						}
					}
					else
					{
						this._localeDictionary[locale].Add(current, jSONObject.GetField("localisation").GetField(current).str);
					}
				}
			}
			catch (Exception exception)
			{
				Debug.LogError("Trying to add new locale, but locale '" + locale + "' already exists in another file.");
				Debug.LogException(exception);
			}
			// Goes through the DefaultLocale setter, so the locale is persisted and OnChange is
			// raised.
			if (setAsCurrent)
			{
				this.DefaultLocale = locale;
			}
		}
		public string GetValue(string key)
		{
			return this.GetLocaleValue(this._defaultLocale, key);
		}
		public string GetValue(string key, params object[] args)
		{
			string text = this.GetValue(key);
			string result;
			// string.Format runs only when arguments are given, so a call without args returns
			// text containing literal braces unchanged.
			if (args != null && args.Length > 0)
			{
				result = string.Format(text, args);
			}
			else
			{
				result = text;
			}
			return result;
		}
		public string GetLocaleValue(string locale, string key)
		{
			string result;
			if (key == string.Empty || key == null)
			{
				result = string.Empty;
			}
			else
			{
				// Recorded before the lookup, so keys that miss still appear in the
				// missing-locales export.
				this.AddRequiredKey(key);
				locale = locale.ToLower();
				if (this._localeDictionary.ContainsKey(locale))
				{
					if (this._localeDictionary[locale].ContainsKey(key))
					{
						result = this.ReplaceSpecialCharacters(this._localeDictionary[locale][key]);
					}
					else
					{
						// A missing key or missing locale yields the key itself after unescaping;
						// e.g. an absent "menu_play" returns "menu_play" rather than failing.
						result = this.ReplaceSpecialCharacters(key);
					}
				}
				else
				{
					result = this.ReplaceSpecialCharacters(key);
				}
			}
			return result;
		}
		public bool ContainsValue(string key)
		{
			return this.ContainsValue(this._defaultLocale, key);
		}
		public bool ContainsValue(string locale, string key)
		{
			bool result;
			if (key.IsNotNullOrEmpty())
			{
				locale = locale.ToLower();
				if (this._localeDictionary.ContainsKey(locale) && this._localeDictionary[locale].ContainsKey(key))
				{
					result = true;
					return result;
				}
			}
			result = false;
			return result;
		}
		/// <summary>
		/// Writes to the current locale only; Dictionary.Add throws when the key already exists
		/// there, and the outer indexer throws when the current locale is not loaded.
		/// </summary>
		public void Add(string key, string value)
		{
			this._localeDictionary[this._defaultLocale].Add(key, value);
		}
		/// <summary>
		/// Turns two-character escape sequences left in stored text into the real characters; for
		/// example, a backslash followed by n becomes a line break. The map is rebuilt on each
		/// call.
		/// </summary>
		public string ReplaceSpecialCharacters(string s)
		{
			Dictionary<string, string> dictionary = new Dictionary<string, string>
			{
				{
					"\\\\",
					"\\"
				},
				{
					"\\b",
					"\b"
				},
				{
					"\\f",
					"\f"
				},
				{
					"\\n",
					"\n"
				},
				{
					"\\r",
					"\r"
				},
				{
					"\\t",
					"\t"
				},
				{
					"\\v",
					"\v"
				},
				{
					"\\'",
					"'"
				},
				{
					"\\\"",
					"\""
				}
			};
			foreach (KeyValuePair<string, string> current in dictionary)
			{
				s = s.Replace(current.Key, current.Value);
			}
			return s;
		}
		public List<string> Locales
		{
			get
			{
				List<string> list = new List<string>();
				using (Dictionary<string, Dictionary<string, string>>.KeyCollection.Enumerator enumerator = this._localeDictionary.Keys.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						string current = enumerator.Current;
						list.Add(current);
					}
				}
				return list;
			}
		}
		/// <summary>
		/// The locale is not lower-cased here, so it must match the stored lower-case name; an
		/// unloaded locale throws KeyNotFoundException.
		/// </summary>
		public List<string> GetKeys(string locale)
		{
			List<string> list = new List<string>();
			using (Dictionary<string, string>.KeyCollection.Enumerator enumerator = this._localeDictionary[locale].Keys.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					string current = enumerator.Current;
					list.Add(current);
				}
			}
			return list;
		}
		public string DefaultLocale
		{
			get
			{
				return this._defaultLocale;
			}
			// Example: "en_GB" becomes "en_gb"; if only "en" is loaded, "en" is stored; if neither
			// is loaded, the call returns without saving or raising OnChange. An empty value is
			// replaced by the device locale before these checks.
			set
			{
				string text = value.ToLower();
				if (text.IsNullOrEmpty())
				{
					text = this.DeviceLocale;
				}
				if (!this._localeDictionary.ContainsKey(text))
				{
					if (!this._localeDictionary.ContainsKey(text.Split(new char[]
					{
						'_'
					})[0]))
					{
						return;
					}
					text = text.Split(new char[]
					{
						'_'
					})[0];
				}
				this._defaultLocale = text;
				PlayerPrefs.SetString(LanguageManager._saveString, this._defaultLocale);
				PlayerPrefs.Save();
				if (LanguageManager.OnChange != null)
				{
					LanguageManager.OnChange();
				}
			}
		}
		public string DefaultLanguage
		{
			get
			{
				return this.GetLanguageFromLocale(this._defaultLocale);
			}
		}
		public string Country
		{
			get
			{
				return this.GetCountryFromLocale(this._defaultLocale);
			}
		}
		/// <summary>
		/// A locale without '_' such as "en" gives "en" from both this method and
		/// GetCountryFromLocale.
		/// </summary>
		public string GetLanguageFromLocale(string locale)
		{
			return locale.Split(new char[]
			{
				'_'
			}).First<string>();
		}
		public string GetCountryFromLocale(string locale)
		{
			return locale.Split(new char[]
			{
				'_'
			}).Last<string>();
		}
		private void AddRequiredKey(string key)
		{
			if (!this._allRequiredKeys.Contains(key))
			{
				this._allRequiredKeys.Add(key);
			}
		}
		/// <summary>
		/// Writes a semicolon-separated table to missing_locales.txt in the persistent data path,
		/// replacing any earlier file. The header names each loaded locale, and each row holds one
		/// requested key followed by its value for each locale, left empty where absent; with
		/// locales en and fr and "play" present only in en, the row is "string;;play;Play;;".
		/// Failures are logged, not thrown.
		/// </summary>
		public void WriteMissingLocalesToFile()
		{
			try
			{
				Debug.Log("Trying to save file to " + Application.persistentDataPath + "/missing_locales.txt");
				FileInfo fileInfo = new FileInfo(Application.persistentDataPath + "/missing_locales.txt");
				if (fileInfo.Exists)
				{
					fileInfo.Delete();
				}
				StreamWriter streamWriter = fileInfo.CreateText();
				string text = "#type;meta;Key;";
				using (Dictionary<string, Dictionary<string, string>>.KeyCollection.Enumerator enumerator = this._localeDictionary.Keys.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						string current = enumerator.Current;
						text = text + current + ";";
					}
				}
				streamWriter.WriteLine(text);
				using (List<string>.Enumerator enumerator2 = this._allRequiredKeys.GetEnumerator())
				{
					while (enumerator2.MoveNext())
					{
						string key = enumerator2.Current;
						string line = "string;;" + key + ";";
						using (Dictionary<string, Dictionary<string, string>>.KeyCollection.Enumerator enumerator3 = this._localeDictionary.Keys.GetEnumerator())
						{
							while (enumerator3.MoveNext())
							{
								string locale = enumerator3.Current;
								if (this._localeDictionary[locale].ContainsKey(key))
								{
									line = line + this._localeDictionary[locale][key] + ";";
								}
								else
								{
									line += ";";
								}
							}
						}
						streamWriter.WriteLine(line);
					}
				}
				streamWriter.Close();
			}
			catch (Exception ex)
			{
				Debug.Log("Failed to save : " + ex);
			}
		}
	}
}
