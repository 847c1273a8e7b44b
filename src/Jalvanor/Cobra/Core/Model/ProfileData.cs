/*
 * Stores user profile values in the base property bag under keys of the form data-<type>-<name>,
 * such as data-string-firstname. The Add and Get overrides build that prefix from the value type,
 * so callers pass bare names while the stored keys carry their type. Instances come from a
 * CobraObject, from a JSON user-data list, or from ForRegistration. ToCobraObject writes the
 * stored keys out unchanged, and the named helpers such as AddEmail use fixed full keys.
 */
using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model {
	public class ProfileData : PropertyBasedData {

		public ProfileData () {
		}

		public ProfileData (Dictionary<string,Object> properties) : base(properties) {
		}
		
		/// <summary>
		/// The base.Add call skips the prefixing override, so keys are copied unchanged, and values
		/// arrive as strings through ValuesAsStrings.
		/// </summary>
		public ProfileData(ProfileData pd){
			foreach (var pair in pd.ValuesAsStrings) {
				base.Add(pair.Key, pair.Value);
			}
		}
		
		public static ProfileData FromCobraObject(CobraObject properties) {
			Dictionary<string,Object> props = new Dictionary<string, object>();
			foreach(string key in properties.Keys) {
				// Keys are kept as given and get no type prefix added.
				props.Add(key, properties.Get(key).Value);
			}
			return new ProfileData(props);
		}
		
		public static ProfileData FromJSONString(string jsonString) {
			JSONObject json = new JSONObject(jsonString);
			Dictionary<string,Object> props = new Dictionary<string, object>();
			// Each user-data item holding type, name and value becomes the key data-<type>-<name>;
			// for example, type int with name level gives data-int-level. If user-data is missing,
			// the profile is empty, and a repeated type and name pair throws on Dictionary.Add.
			if (json.HasField("user-data")) {
				List<JSONObject> data = json.GetField("user-data").list;
				foreach (JSONObject d in data) {
					string type = d.GetField("type").str;
					string name = d.GetField("name").str;
					string val =  d.GetField("value").str;
					props.Add("data-" + type + "-" + name, val);
				}
			}
			return new ProfileData(props);
		}
		
		public static ProfileData ForRegistration(string firstname, string lastname, string email, string locale, string gender) {
			// Gender is lowercased before it is stored; a null gender is allowed and simply not
			// stored.
			if (gender != null) {
				gender = gender.ToLower();
			}
			ServiceBase.checkParam("firstname", firstname, 255, false);
			ServiceBase.checkParam("lastname", lastname, 255, false);
			ServiceBase.checkParam("email", email, 255, false);
			ServiceBase.checkParam("locale", locale, 5, false);
			
			ProfileData pd = new ProfileData();
			pd.AddFirstName(firstname);
			pd.AddLastName(lastname);
			pd.AddEmail(email);
			pd.AddLocale(locale);
			if (gender != null) {
				pd.AddGender(gender);
			}
			return pd;
		}
		
		public void AddFirstName(string value) {
			base.Add("data-string-firstname", value);
		}
		
		public void AddLastName(string value) {
			base.Add("data-string-lastname", value);
		}
		
		public void AddGender(string value) {
			base.Add("data-gender-gender", value);
		}
		
		public void AddLocale(string value) {
			base.Add("data-locale-locale", value);
		}
		
		public void AddEmail(string value) {
			base.Add("data-email-email", value);
		}

		public void AddBirthDate(DateTime dt) {
			// This uses a fixed pattern, so a +02:00 offset gives text like
			// 1990-05-01T12:00:00GMT+02:00.
			base.Add("data-datetime-birthdate", dt.ToString("yyyy-MM-dd'T'HH:mm:ss'GMT'zzz"));
		}

		/// <summary>
		/// Each override adds a type prefix and then calls the base Add directly, so the prefix is
		/// applied only once.
		/// </summary>
		public override void Add(string key, string value) {
			base.Add("data-string-" + key, value);
		}

		public override void Add(string key, bool value) {
			base.Add("data-bool-" + key, value ? "true" : "false");
		}

		/// <summary>
		/// Numbers are stored as text, so Add("level", 3) stores "3" under data-int-level.
		/// </summary>
		public override void Add(string key, float value) {
			base.Add("data-float-" + key, (value + string.Empty));
		}

		public override void Add(string key, int value) {
			base.Add("data-int-" + key, (value + string.Empty));
		}

		/// <summary>
		/// This is not an override, and it uses the default DateTime string form, unlike the fixed
		/// pattern in AddBirthDate.
		/// </summary>
		public void Add(string key, DateTime value) {
			base.Add("data-datetime-" + key, (value + string.Empty));
		}

		public string GetFirstName() {
			return base.GetString("data-string-firstname");
		}

		public string GetLastName() {
			return base.GetString("data-string-lastname");
		}

		/// <summary>
		/// When display-name is unset or empty, this falls back to the first and last names joined
		/// by a space, so "Ann" and "Lee" give "Ann Lee".
		/// </summary>
		public string GetDisplayName() {
			string name = base.GetString("data-string-display-name");
			if (string.IsNullOrEmpty(name)) { 
				name = GetFirstName() + " " + GetLastName();
			}
			return name;
		}

		public string GetGender() {
			return base.GetString("data-gender-gender");
		}

		public string GetLocale() {
			return base.GetString("data-locale-locale");
		}

		public string GetEmail() {
			return base.GetString("data-email-email");
		}

		public DateTime GetBirthDate() {
			return base.GetDateTime("data-datetime-birthdate");
		}

		public bool GetBirthDate(out DateTime value) {
			return base.GetDateTime("data-datetime-birthdate", out value);
		}

		public override bool GetBool(string key) {
			return base.GetBool("data-bool-" + key);
		}

		public override bool GetBool(string key, out bool value) {
			return base.GetBool("data-bool-" + key, out value);
		}

		public override DateTime GetDateTime(string key) {
			return base.GetDateTime("data-datetime-" + key);
		}

		public override bool GetDateTime(string key, out DateTime value) {
			return base.GetDateTime("data-datetime-" + key, out value);
		}

		public override double GetDouble(string key) {
			return base.GetDouble("data-double-" + key);
		}

		public override bool GetDouble(string key, out double value) {
			return base.GetDouble("data-double-" + key, out value);
		}

		public override float GetFloat(string key) {
			return base.GetFloat("data-float-" + key);
		}

		public override bool GetFloat(string key, out float value) {
			return base.GetFloat("data-float-" + key, out value);
		}

		public override int GetInt(string key) {
			return base.GetInt("data-int-" + key);
		}

		public override bool GetInt(string key, out int value) {
			return base.GetInt("data-int-" + key, out value);
		}

		/// <summary>
		/// Only bare names should be passed here; a key that already carries a prefix gets a second
		/// one.
		/// </summary>
		public override string GetString(string key) {
			return base.GetString("data-string-" + key);
		}
		
		public CobraObject ToCobraObject() {
			CobraObject result = new CobraObject();
			foreach(string s in Keys) {
				// Values are checked by runtime type, and floats widen to double. A null value or
				// any other type, such as bool, throws NotSupportedException.
				Object obj = Get(s);
				if (obj is string) {
					result.Put(s, (string)obj);
				} else if (obj is int) {
					result.Put(s, (int)obj);
				} else if (obj is double) {
					result.Put(s, (double)obj);
				} else if (obj is float) {
					result.Put(s, (double)((float)obj));
				} else {
					throw new NotSupportedException("Unable to convert value '" + obj + "' with key '" + s + "'");
				}				
			}
			
			return result;
		}
		
		/// <summary>
		/// This matches on the suffix of stored keys, whatever the type segment. For example,
		/// ContainsKey("name") is true once data-string-display-name exists, while
		/// data-string-firstname does not match.
		/// </summary>
		public virtual bool ContainsKey(string property)
		{
			foreach(string key in properties.Keys)
			{
				if (key.EndsWith("-" + property))
				{
					return true;
				}
			}
			return false;
		}
		
		public override string ToString () {
			// GetString adds the prefix, so this reads data-string-display-name without the
			// fallback used by GetDisplayName.
			return "[ProfileData{firstname=" + GetFirstName() + ", lastname=" + GetLastName() + ", displayName=" + GetString("display-name") + "}]";
		}
	}
	
}
