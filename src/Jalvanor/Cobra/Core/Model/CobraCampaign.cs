/*
 * Holds one campaign read from XML: its keys, name, active window, optional theme, component bit
 * mask, priority, price and unlock state. ParseListFromXml finds the first campaign-list element
 * and passes each campaign element beneath it to ParseFromXmlElement. ParseFromXml calls the same
 * method when the document root is itself a campaign. Instances do not change after construction.
 * The Has* properties each test one bit of the component mask.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraCampaign
	{
		/// <summary>
		/// Bit flags combined in the components mask. For example, a mask of 5 (1 | 4) makes
		/// HasBuddy and HasAchievements true and the other two false.
		/// </summary>
		public static int COMPONENT_BUDDY = 1;
		public static int COMPONENT_STORE = 2;
		public static int COMPONENT_ACHIEVEMENT = 4;
		public static int COMPONENT_COMPETITION = 8;

		/// <summary>
		/// Sequential codes, not bit flags: 3 equals 1 | 2, so combining or masking these values
		/// would mix them up.
		/// </summary>
		public static int UNLOCKED_TOKEN = 1;
		public static int UNLOCKED_PURCHASED_CAMPAIGN = 2;
		public static int UNLOCKED_PURCHASED_THEME = 3;
		/// <summary>
		/// Has no initializer, so it holds 0, the default for a static int.
		/// </summary>
		public static int LOCKED;

		private string key;
		private CobraTheme theme;
		private string catalogKey;
		private string name;
		private DateTime start;
		private DateTime end;
		private bool keepTheme;
		private int components;
		private int priority;
		private bool purchasable;
		private int cost;
		private int unlockStatus;

		public CobraCampaign(string key, CobraTheme theme, string catalogKey, string name,
			DateTime start, DateTime end, bool keepTheme, int components, int priority,
			bool purchasable, int cost, int unlockStatus) 
		{
			this.key = key;
			this.theme = theme;
			this.catalogKey = catalogKey;
			this.name = name;
			this.start = start;
			this.end = end;
			this.keepTheme = keepTheme;
			this.components = components;
			this.priority = priority;
			this.purchasable = purchasable;
			this.cost = cost;
			this.unlockStatus = unlockStatus;
		}

		/// <summary>
		/// Only the first campaign-list element anywhere under the root is used. If there is none,
		/// the indexer yields null and the chained call throws NullReferenceException. An empty
		/// campaign-list gives an empty result.
		/// </summary>
		public static List<CobraCampaign> ParseListFromXml(XmlDocument xml) {
			List<CobraCampaign> campaignList = new List<CobraCampaign>();
			XmlNodeList nodeList = ((XmlElement) xml.DocumentElement.GetElementsByTagName("campaign-list")[0]).GetElementsByTagName("campaign");
			foreach(XmlNode node in nodeList) {
				campaignList.Add(ParseFromXmlElement((XmlElement) node));
			}
			return campaignList;
		}

		public static CobraCampaign ParseFromXml(XmlDocument xml) {
			return ParseFromXmlElement(xml.DocumentElement);
		}
		
		/// <summary>
		/// Required inputs are the name child and the start, end, cost and unlock-status
		/// attributes. A missing attribute reads as an empty string, which DateTime.Parse and
		/// int.Parse reject with FormatException. Optional fields fall back to null, false, 0 or
		/// 100000.
		/// </summary>
		public static CobraCampaign ParseFromXmlElement(XmlElement xml) {
			// GetElementsByTagName searches all descendants, so the first name in document order
			// is used, even one nested inside the theme.
			string name = ((XmlElement) xml.GetElementsByTagName("name")[0]).InnerText;
			// DateTime.Parse uses the current culture, so the date text must match that culture's
			// formats.
			DateTime start = DateTime.Parse(xml.GetAttribute("start"));
			DateTime end = DateTime.Parse(xml.GetAttribute("end"));
			string key = null;
			CobraTheme theme = null;
			string catalogKey = null;
			bool keepTheme = false;
			int components = 0;
            // Default used when the priority attribute is absent.
            int priority = 100000;
			if(xml.HasAttribute("key")) {
				key = xml.GetAttribute("key");
			}
			if(xml.HasAttribute("catalog")) {
				catalogKey = xml.GetAttribute("catalog");
			}
			if(xml.HasAttribute("keep-theme")) {
				// The comparison is case-sensitive: only the exact text true sets the flag, while
				// True or 1 leave it false.
				keepTheme = xml.GetAttribute("keep-theme").Equals("true");
			}
			if(xml.HasAttribute("has-components")) {
				components = int.Parse(xml.GetAttribute("has-components"));
			}
			if(xml.HasAttribute("priority")) {
				priority = int.Parse(xml.GetAttribute("priority"));
			}
			bool purchasable = false;
			int cost = int.Parse(xml.GetAttribute("cost"));
			int unlockStatus = int.Parse(xml.GetAttribute("unlock-status"));
			if(xml.HasAttribute("purchasable")) {
				purchasable = XmlUtil.GetAttributeAsBool(xml, "purchasable");
			}
			
			// Only the first theme descendant is parsed. With none, theme stays null.
			XmlNodeList themeList = xml.GetElementsByTagName("theme");
			if(themeList.Count > 0) {
				theme = CobraTheme.ParseFromXmlElement((XmlElement) themeList[0]);
			}
			return new CobraCampaign(key, theme, catalogKey, name, start, end, keepTheme, 
			                         components, priority, purchasable, cost, unlockStatus);
		}

		public string Key {
			get {
				return key;
			}
		}
		
		public CobraTheme Theme { 
			get {
				return theme;
			}
		}

		public string CatalogKey {
			get {
				return catalogKey;
			}
		}

		public string Name {
			get {
				return name;
			}
		}
		
		public DateTime Start {
			get {
				return start;
			}
		}
		
		public DateTime End {
			get {
				return end;
			}
		}

		public bool KeepTheme {
			get {
				return keepTheme;
			}
		}
		
		public int Components {
			get {
				return components;
			}
		}

		public int Priority {
			get {
				return priority;
			}
		}
		
		public bool HasCompetitions {
			get {
				return (components & COMPONENT_COMPETITION) > 0;
			}
		}
		
		public bool HasBuddy {
			get {
				return (components & COMPONENT_BUDDY) > 0;
			}
		}
		
		public bool HasAchievements {
			get {
				return (components & COMPONENT_ACHIEVEMENT) > 0;
			}
		}
		
		public bool HasStore {
			get {
				return (components & COMPONENT_STORE) > 0;
			}
		}
		
		public bool Purchasable {
			get {
				return purchasable;
			}
		}
		
		public int Cost {
			get {
				return cost;
			}
		}
		
		public int UnlockStatus {
			get {
				return unlockStatus;
			}
		}
		
		
		public override string ToString () {
			return "[Campaign{name=" + name + ", start=" + start + ", end=" + end + ", key=" + key + ", catalogKey=" + catalogKey + "}]";
		}
	}
}
