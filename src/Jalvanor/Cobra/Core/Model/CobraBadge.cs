/*
 * Holds a badge key and its content text, parsed from the badge elements inside a badge-list XML
 * document.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraBadge
	{
		/// <summary>
		/// The empty-string initializers are always replaced by the constructor arguments, null
		/// included.
		/// </summary>
		private String _key = String.Empty;
		private String _content = String.Empty;
		
		public CobraBadge (String key, String content)
		{
			_key = key;
			_content = content;
		}
		
		public static List<CobraBadge> ParseListFromXML (XmlDocument document) {
			XmlElement rootElement = document.DocumentElement;
			// Without a badge-list element the cast yields null and the next line throws; each
			// badge needs a content element for the same reason.
			XmlElement badgeListElement = (XmlElement) rootElement.GetElementsByTagName("badge-list")[0];
			XmlNodeList badgeNodes = badgeListElement.GetElementsByTagName("badge");
			List<CobraBadge> badgeList = new List<CobraBadge>();
			
			foreach (XmlNode badgeNode in badgeNodes) {
				badgeList.Add(ParseFromXMLElement((XmlElement) badgeNode));			
			}
			
			return badgeList;		
		}
		
		public static CobraBadge ParseFromXMLElement (XmlElement element) {
			String key = element.GetAttribute("key");
			String content = ((XmlElement) element.GetElementsByTagName("content")[0]).InnerText;
			
			return new CobraBadge(key, content);
		}
		
		public String Key {get {return _key;}}
		public String Content {get {return _content;}}
	}
}
