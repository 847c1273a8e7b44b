/*
 * Represents a buddy entry whose key, username, status and user-status live in the base property
 * dictionary, with profile data kept alongside. It is built from buddy-list XML, where each field
 * is a child element and user-data holds JSON text, or from a CobraObject. It can also be written
 * back to a CobraObject.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraBuddy : PropertyBasedData
	{
		private ProfileData profileData;
		
		public CobraBuddy (Dictionary<string, object> properties, ProfileData profileData) : base (properties) {
			this.profileData = profileData;
		}
		
		public static List<CobraBuddy> ParseBuddyListFromXml (XmlDocument xml) {
			XmlElement rootElement = xml.DocumentElement;
			XmlElement buddyListElement = (XmlElement) rootElement.GetElementsByTagName("buddy-list")[0];
			XmlNodeList buddyNodes = buddyListElement.GetElementsByTagName("buddy");
			List<CobraBuddy> list = new List<CobraBuddy> ();
			
			for (int i = 0; i < buddyNodes.Count; i++) {
				list.Add (CobraBuddy.ParseFromXml ((XmlElement) buddyNodes[i]));
			}
			
			return list;
		}
		
		public static CobraBuddy ParseFromXml (XmlElement xml) {
			Dictionary<string, object> properties = new Dictionary<string, object> ();
			// Each of these five child elements is required; a missing one makes the cast yield
			// null and InnerText throw.
			string key = ((XmlElement)xml.GetElementsByTagName ("key") [0]).InnerText;
			string username = ((XmlElement)xml.GetElementsByTagName ("username") [0]).InnerText;
			string status = ((XmlElement)xml.GetElementsByTagName ("status") [0]).InnerText;
			// Int32.Parse throws on empty or non-numeric text; the int is stored so UserStatus
			// reads it through GetInt.
			int userStatus = Int32.Parse (((XmlElement)xml.GetElementsByTagName ("user-status") [0]).InnerText);
			ProfileData profileData = ProfileData.FromJSONString (((XmlElement)xml.GetElementsByTagName ("user-data") [0]).InnerText);
			
			properties.Add ("key", key);
			properties.Add ("username", username);
			properties.Add ("status", status);
			properties.Add ("user-status", userStatus);
			
			return new CobraBuddy (properties, profileData);
		}
				
		public String Key {
			get { return GetString("key"); }
		}
		
		public String Username {
			get { return GetString("username"); }
		}
		
		public String Status {
			get { return GetString("status"); }
		}
		
		public int UserStatus {
			get { return GetInt("user-status"); }
		}
		
		public void UpdateStatusLocally(String value) {
			// Writes the value under status through the base Add; no other call is made here.
			Add("status", value);
		}
		
		public ProfileData ProfileData {
			get { return profileData; }
		}
		
		public override string ToString ()
		{
			return "[Buddy{status=" + Status + ", key=" + Key + ", username=" + Username + ", userStatus=" + UserStatus + "}]";
		}
		
		public static CobraBuddy FromCobraObject(CobraObject data) {
			Dictionary<String, Object> dict = new Dictionary<String, Object>();
			ProfileData profileData = null;
			
			// Every key except profileData is copied unchanged into the dictionary, so user-status
			// is present only if the source object carries it.
			foreach (String prop in data.Keys) {
				var value = data.Get(prop).Value;
				if (prop == "profileData") {
					profileData = ProfileData.FromCobraObject((CobraObject)value);
				} else {
					dict.Add (prop, value);
				}
			}
			
			return new CobraBuddy (dict, profileData);
		}
		
		public CobraObject ToCobraObject() {
			CobraObject obj = new CobraObject ();
			// Only key, username and status are written; user-status and other properties copied
			// in by FromCobraObject are not.
			obj.Put("key", Key);
			obj.Put("username", Username);
			obj.Put("status", Status);
			// Omitted when profileData is null, as it is after FromCobraObject with no profileData
			// key.
			if (profileData != null) {
				obj.Put("profileData", profileData.ToCobraObject());
			}
			
			return obj;
		}
	}
}
