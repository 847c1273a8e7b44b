/*
 * Represents a selectable avatar with a key, a current flag and content text, parsed either from
 * an avatar-list XML document or from a JSON list.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraAvatar
	{
		private String key;
		private bool current;
		private String content;
		
		public CobraAvatar (String key, bool current, String content)
		{
			this.key = key;
			this.current = current;
			this.content = content;
		}
		
		public static List<CobraAvatar> ParseListFromXML (XmlDocument document) {
			XmlElement rootElement = document.DocumentElement;
			XmlElement avatarListElement = (XmlElement) rootElement.GetElementsByTagName("avatar-list")[0];
			XmlNodeList avatarNodes = avatarListElement.GetElementsByTagName("avatar");
			List<CobraAvatar> avatarList = new List<CobraAvatar>();
			
			foreach (XmlNode avatarNode in avatarNodes) {
				avatarList.Add(ParseFromXMLElement((XmlElement) avatarNode));			
			}
			
			return avatarList;		
		}
		
		public static CobraAvatar ParseFromXMLElement (XmlElement element) {
			String key = element.GetAttribute("key");
			// Boolean.Parse accepts only true or false, in any letter case; a missing attribute
			// gives an empty string and throws FormatException.
			bool current = Boolean.Parse (element.GetAttribute("current"));
			// The first content element at any depth is required; without it the cast yields null
			// and InnerText throws.
			String content = ((XmlElement) element.GetElementsByTagName("content")[0]).InnerText;
			
			return new CobraAvatar(key, current, content);
		}
		
		public static List<CobraAvatar> ParseListFromJson(JSONObject jo) {
			List<CobraAvatar> list = new List<CobraAvatar>();
			// Parses each entry of jo.list in order.
			foreach (JSONObject itemJo in jo.list) {
				list.Add(CobraAvatar.ParseFromJsonElement(itemJo));
			}
			
			return list;
		}
		
		public static CobraAvatar ParseFromJsonElement(JSONObject jo) {
			// Unlike the XML parser, absent JSON fields fall back to an empty key or content and
			// to false for current instead of throwing.
			String key = jo.HasField("key")?jo.GetField("key").str:"";
			bool current = jo.HasField("current") && jo.GetField("current").b;
			String content = jo.HasField("content")?jo.GetField("content").str:"";
			
			return new CobraAvatar(key, current, content);
		}
		
		public String Key {get {return key;}}
		public bool Current {get {return current;}}
		public String Content {get {return content;}}
		
		public override string ToString ()
		{
			return string.Format ("[CobraAvatar: Key={0}, Current={1}, Content={2}]", Key, Current, Content);
		}
	}
}
