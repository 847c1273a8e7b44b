/*
 * Describes one extra field a user may have to supply: its name, its type and whether it is
 * required. ParseListFromXMLElement takes the element holding an extrauserinfo-list and parses
 * each extrauserinfo entry. CobraCompetition uses the result to decide whether any field is
 * mandatory.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraExtraUserInfo
	{
		private string name;
		private string type;
		private bool required;
		
		public CobraExtraUserInfo(string name, string type, bool required) {
			this.name = name;
			this.type = type;
			this.required = required;
		}

		public static List<CobraExtraUserInfo> ParseListFromXMLElement(XmlElement element) {
			XmlNodeList nodeList = ((XmlElement) element.GetElementsByTagName("extrauserinfo-list")[0]).GetElementsByTagName("extrauserinfo");
			List<CobraExtraUserInfo> extraUserInfoList = new List<CobraExtraUserInfo>();
			foreach(XmlNode node in nodeList) {
				extraUserInfoList.Add(ParseFromXMLElement((XmlElement) node));
			}
			return extraUserInfoList;
		}

		public static CobraExtraUserInfo ParseFromXMLElement(XmlElement element) {
			string name = element.GetAttribute("name");
			string type = element.GetAttribute("type");
			// required must read true or false, in any letter case. A missing attribute or any
			// other text throws FormatException.
			bool required = bool.Parse(element.GetAttribute("required"));
			return new CobraExtraUserInfo(name, type, required);
		}
		
		public string Name {
			get {
				return name;
			}
		}
		
		public string Type {
			get {
				return type;
			}
		}
		
		public bool Required {
			get {
				return required;
			}
		}
		
	}
}
