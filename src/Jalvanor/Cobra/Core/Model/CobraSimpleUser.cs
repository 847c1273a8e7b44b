/*
 * Holds a lighter user record, only key and username as properties plus a separate ProfileData,
 * built either from server XML or from a CobraObject. ParseUserListFromXml walks every user
 * element under the first user-list and hands each to ParseFromXml(XmlElement). That method reads
 * the key and username text and parses the user-data text as JSON.
 */
using System.Collections.Generic;
using System.Xml;

using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraSimpleUser : PropertyBasedData
	{
		private ProfileData profileData;

		public CobraSimpleUser(Dictionary<string, System.Object> properties, ProfileData profileData) : base(properties)
		{
			this.profileData = profileData;
		}

		public static List<CobraSimpleUser> ParseUserListFromXml(XmlDocument xml)
		{
			XmlElement root = xml.DocumentElement;
			
			// Takes the first user-list anywhere below the root, since GetElementsByTagName also
			// searches nested levels.
			XmlElement userList = (XmlElement)root.GetElementsByTagName("user-list")[0];
			XmlNodeList users = userList.GetElementsByTagName("user");
			List<CobraSimpleUser> returnUsers = new List<CobraSimpleUser>();
			for (int i = 0; i < users.Count; i++)
			{
				returnUsers.Add(ParseFromXml((XmlElement)users[i]));
			}
			return returnUsers;
		}

		public static CobraSimpleUser ParseFromXml(XmlDocument xml)
		{
			XmlElement root = xml.DocumentElement;
			XmlElement user = (XmlElement)root.GetElementsByTagName("user")[0];
			return ParseFromXml(user);
		}

		public static CobraSimpleUser ParseFromXml(XmlElement user)
		{
			Dictionary<string, System.Object> data = new Dictionary<string, System.Object>();

			// Each child element is required; a missing one makes the indexer give null and the
			// InnerText call throw NullReferenceException.
			string key = ((XmlElement)user.GetElementsByTagName("key")[0]).InnerText;
			string username = ((XmlElement)user.GetElementsByTagName("username")[0]).InnerText;
			ProfileData profileData = ProfileData.FromJSONString(((XmlElement)user.GetElementsByTagName("user-data")[0]).InnerText);

			data.Add("key", key);
			data.Add("username", username);

			return new CobraSimpleUser(data, profileData);
		}

		public static CobraSimpleUser FromCobraObject(CobraObject data)
		{
			Dictionary<string, System.Object> dict = new Dictionary<string, System.Object>();
			ProfileData profileData = null;

			foreach (string key in data.Keys)
			{
				System.Object value = data.Get(key).Value;
				// profileData is pulled out into its own field and every other key is copied as-is
				// into the properties. A CobraObject without profileData leaves ProfileData null.
				if (key == "profileData")
				{
					profileData = ProfileData.FromCobraObject((CobraObject)value);
				}
				else
				{
					dict.Add(key, value);
				}
			}

			return new CobraSimpleUser(dict, profileData);
		}
	
		public string Key
		{
			get
			{
				return GetString("key");
			}
		}
	
		public string Username
		{
			get
			{
				return GetString("username");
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
			return "[CobraSimpleUser{key=" + Key + ", username=" + Username + "}]";
		}
	}
}
