/*
 * Represents a full account record: key, type, username, external, token, locale, email and the
 * authenticated, enabled and verified flags held as properties, plus ProfileData. It can be built
 * from server XML or from a CobraObject and written back with ToCobraObject. ToCobraBuddy derives
 * a buddy entry from it, which CobraPlayer uses for its linked user.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraUser : PropertyBasedData
	{
		private ProfileData profileData;
		
		/// <summary>
		/// properties goes to PropertyBasedData, which backs the string and bool getters below.
		/// </summary>
		public CobraUser(Dictionary<string, System.Object> properties, ProfileData profileData) : base(properties)
		{
			this.profileData = profileData;
		}
		
		public static CobraUser FromCobraObject(CobraObject data)
		{
			Dictionary<string, System.Object> dict = new Dictionary<string, System.Object>();
			ProfileData profileData = null;
			
			foreach (string key in data.Keys)
			{
				// profileData becomes the separate ProfileData field and every other key is copied
				// unchanged; without a profileData key, ProfileData is null.
				System.Object value = data.Get(key).Value;
				if (key == "profileData")
				{
					profileData = ProfileData.FromCobraObject((CobraObject)value);
				}
				else
				{
					dict.Add(key, value);
				}
			}

			return new CobraUser(dict, profileData);
		}

		public static CobraUser ParseFromXml(XmlDocument xml)
	    {
	        XmlElement root = xml.DocumentElement;
	        XmlElement user = (XmlElement) root.GetElementsByTagName("user")[0];
	        
	        Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
	        
	        // All ten child elements and user-data are required; any missing one makes InnerText
	        // throw NullReferenceException.
	        string key = ((XmlElement) user.GetElementsByTagName("key")[0]).InnerText;
			string type = ((XmlElement) user.GetElementsByTagName("type")[0]).InnerText;
			string username = ((XmlElement) user.GetElementsByTagName("username")[0]).InnerText;
			string external = ((XmlElement) user.GetElementsByTagName("external")[0]).InnerText;
			string token = ((XmlElement) user.GetElementsByTagName("token")[0]).InnerText;
			string locale = ((XmlElement) user.GetElementsByTagName("locale")[0]).InnerText;
			string email = ((XmlElement) user.GetElementsByTagName("email")[0]).InnerText;
			// The three flags are stored as their raw text here, while ToCobraObject writes them
			// back through the Authenticated, Enabled and Verified getters as bools.
			string authenticated = ((XmlElement) user.GetElementsByTagName("authenticated")[0]).InnerText;
			string enabled = ((XmlElement) user.GetElementsByTagName("enabled")[0]).InnerText;
			string verified = ((XmlElement) user.GetElementsByTagName("verified")[0]).InnerText;
	 
			ProfileData profileData = ProfileData.FromJSONString(((XmlElement) user.GetElementsByTagName("user-data")[0]).InnerText);
	 
			data.Add("key", key);
			data.Add("type", type);
			data.Add("username", username);
			data.Add("external", external);
			data.Add("token", token);
			data.Add("locale", locale);
			data.Add("email", email);
			data.Add("authenticated", authenticated);
			data.Add("enabled", enabled);
			data.Add("verified", verified);
	 
			return new CobraUser(data, profileData);
	    }
	
		public string Key
		{
			get 
			{
				return GetString("key");
			}
		}
	
		public string Type
		{
			get 
			{
				return GetString("type");
			}
		}
	
		public string Username
		{
			get 
			{
				return GetString("username");
			}
		}
	
		public string External
		{
			get 
			{
				return GetString("external");
			}
		}
	
		public string Token
		{
			get 
			{
				return GetString("token");
			}
		}
	
		public string Locale
		{
			get 
			{	
				return GetString("locale");
			}
		}
	
		public string Email
		{
			get 
			{	
				return GetString("email");
			}
		}
	
		public bool Authenticated
		{
			get 
			{
				return GetBool("authenticated");
			}
		}
	
		public bool Enabled
		{
			get 
			{
				return GetBool("enabled");
			}
		}
	
		public bool Verified
		{
			get 
			{
				return GetBool("verified");
			}
		}
		
		public ProfileData ProfileData
		{
			get
			{
				return profileData;
			}
		}
	
		public override string ToString()
		{	
			return "[CobraUser{type=" + Type + ", key=" + Key + ", username=" + Username + ", authenticated=" + Authenticated + "}]";
		}
		
		public CobraObject ToCobraObject()
		{
			CobraObject co = new CobraObject();
			co.Put("key", this.Key);
			co.Put("type", this.Type);
			co.Put("username", this.Username);
			co.Put("external", this.External);
			co.Put("token", this.Token);
			co.Put("locale", this.Locale);
			co.Put("email", this.Email);
			co.Put("authenticated", this.Authenticated);
			co.Put("enabled", this.Enabled);
			co.Put("verified", this.Verified);
			// Needs a non-null profileData; a user built from a CobraObject without profileData
			// throws NullReferenceException here.
			co.Put("profileData", profileData.ToCobraObject());
			return co;
		}
		
		public CobraBuddy ToCobraBuddy()
		{
			Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();
			data.Add("key", Key);
			data.Add("username", Username);
			// Only key, username and profileData come from this user; status is fixed to the
			// Multiplayer service's unknown constant and user-status to 1.
			data.Add("status", MultiplayerService.BUDDY_STATUS_UNKNOWN);
			data.Add("user-status", 1);
			return new CobraBuddy(data, profileData);
		}
	}
}
