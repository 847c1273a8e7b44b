/*
 * Wraps a group key. ParseListFromXML reads every group element under the first group-list and
 * turns each into an instance holding its key attribute. The key is an empty string when the
 * attribute is absent, and a missing group-list throws NullReferenceException.
 */
using System.Collections.Generic;
using System.Xml;


namespace JalvaNor.Cobra.Core.Model
{
	public class CobraGroup
	{
		private string key;
		
		public CobraGroup(string key) {
			this.key = key;
		}

		public static List<CobraGroup> ParseListFromXML(XmlDocument document) {
			XmlNodeList nodeList = ((XmlElement) document.DocumentElement.GetElementsByTagName("group-list")[0]).GetElementsByTagName("group");
			List<CobraGroup> groupList = new List<CobraGroup>();
			foreach(XmlNode node in nodeList) {
				groupList.Add(ParseFromXMLElement((XmlElement) node));
			}
			return groupList;
		}

		public static CobraGroup ParseFromXMLElement(XmlElement element) {
			string key = element.GetAttribute("key");
			return new CobraGroup(key);
		}
		
		public string Key {
			get {
				return key;
			}
		}
	}
}
