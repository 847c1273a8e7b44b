/*
 * Builds application settings from XML info-property elements into a name-keyed property
 * dictionary and exposes named settings through the base getters.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class ApplicationInfo : PropertyBasedData
	{
		public ApplicationInfo (Dictionary<string, object> properties) : base(properties) {}
		
		public static ApplicationInfo ParseFromXml(XmlDocument xml)
		{
			XmlElement rootElement = xml.DocumentElement;
			Dictionary<string, object> properties = new Dictionary<string, object>();
			
			// GetElementsByTagName matches info-property elements at any depth under the root, in
			// document order.
			XmlNodeList itemNodes = rootElement.GetElementsByTagName("info-property");
			for (int i = 0; i < itemNodes.Count; i++)
			{
				XmlElement itemElement = (XmlElement) itemNodes[i];
				// A repeated name turns the stored value into a list: three elements named x with
				// texts a, b, c give "a", then List {a, b}, then List {a, b, c}.
				if (properties.ContainsKey (itemElement.GetAttribute("name"))) {
					object value = properties[itemElement.GetAttribute("name")];
					if (value.GetType ().Equals (typeof(String))) {
						List<String> stringList = new List<String> ();
						stringList.Add ((String)value);
						stringList.Add (itemElement.InnerText);
						properties [itemElement.GetAttribute ("name")] = stringList;
					} else if (value.GetType ().Equals (typeof(List<String>))) {
						List<String> listValue = (List<String>) value;
						listValue.Add (itemElement.InnerText);
					}
				} else {
					// Each value starts as the element's InnerText string.
					properties.Add (itemElement.GetAttribute ("name"), itemElement.InnerText);
				}
			}
			
			return new ApplicationInfo(properties);
		}
			
		public String CobraProtocol {
			get {return GetString("cobra_protocol");}
		}
		
		public String CobraHost {
			get {return GetString("cobra_host");}
		}
		
		public String BaseURL {
			get {return GetString("cobra_protocol") + "://" + GetString("cobra_host");}
		}
			
		public String CobraStatus {
			get {return GetString("cobra_status");}
		}
			
		public String CobraServices {
			get {return GetString("cobra_services");}
		}
			
		public String SFSHost {
			get {return GetString("sfs_host");}
		}
			
		public int SFSPort {
			get {return GetInt("sfs_port");}
		}
			
		public String SFSPlatform {
			// Reads the same platform_key property as PlatformKey.
			get {return PlatformKey;}
		}
			
		public String PlatformKey {
			get {return GetString("platform_key");}
		}
			
		public String HelpURL {
			get {return GetString("help_url");}
		}
			
		public override String ToString ()
		{
			return "[ApplicationInfo{protocol=" + this.CobraProtocol + ", host=" + this.CobraHost + ", status=" + this.CobraStatus + "}]";
		}
	}
}
