/*
 * Describes a purchasable or unlockable theme, read from XML attributes into fixed fields: key,
 * package, priority, cost, unlock status and a purchasable flag. ParseListFromXml collects every
 * theme element under the first theme-list and parses each one through ParseFromXmlElement.
 */
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraTheme
	{
		private string key;
		private string package;
		private int priority;
		private bool purchasable;
		private int cost;
		/// <summary>
		/// Stored as the raw integer from unlock-status; no meaning is assigned to its values here.
		/// </summary>
		private int unlockStatus;

		public CobraTheme(string key, string package, int priority, bool purchasable, int cost, int unlockStatus)
		{
			this.key = key;
			this.package = package;
			this.priority = priority;
			this.purchasable = purchasable;
			this.cost = cost;
			this.unlockStatus = unlockStatus;
		}

		public static List<CobraTheme> ParseListFromXml(XmlDocument xml)
		{
			List<CobraTheme> list = new List<CobraTheme>();
			XmlNodeList themeList = ((XmlElement)xml.DocumentElement.GetElementsByTagName("theme-list")[0]).GetElementsByTagName("theme");
			foreach (XmlNode node in themeList)
			{
				list.Add(ParseFromXmlElement((XmlElement)node));
			}
			return list;
		}

		public static CobraTheme ParseFromXmlElement(XmlElement root)
		{
			string key = root.GetAttribute("key");
			string package = root.GetAttribute("package");
			// priority, cost and unlock-status are required: a missing one gives an empty string,
			// and int.Parse then throws FormatException.
			int priority = int.Parse(root.GetAttribute("priority"));
			bool purchasable = false;
			int cost = int.Parse(root.GetAttribute("cost"));
			int unlockStatus = int.Parse(root.GetAttribute("unlock-status"));
			// purchasable is optional and defaults to false when the attribute is absent.
			if (root.HasAttribute("purchasable"))
			{
				purchasable = XmlUtil.GetAttributeAsBool(root, "purchasable");
			}
			return new CobraTheme(key, package, priority, purchasable, cost, unlockStatus);
		}

		public string Key
		{
			get
			{
				return key;
			}
		}

		public string Package
		{
			get
			{
				return package;
			}
		}

		public int Priority
		{
			get
			{
				return priority;
			}
		}

		public bool Purchasable
		{
			get
			{
				return purchasable;
			}
		}

		public int Cost
		{
			get
			{
				return cost;
			}
		}

		public int UnlockStatus
		{
			get
			{
				return unlockStatus;
			}
		}

		public override string ToString()
		{
			// Omits purchasable, cost and unlock status.
			return "[Theme{key=" + key + ", package=" + package + ", priority=" + priority + "}]";
		}
	}
}
