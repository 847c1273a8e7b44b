/*
 * Holds one layout definition read from an XML element: a lower-cased type, a default flag and
 * named properties.
 */
using System;
using System.Xml;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Cobra.Game.Model.Region
{
	public class LayoutBehaviour
	{
		private string type;
		private bool isDefault;
		private PropertyBasedData properties;

        public LayoutBehaviour() { }

		public void ParseFromElement(XmlElement element)
		{
			// GetAttribute returns an empty string for a missing attribute, so type is then empty
			// rather than null.
			type = element.GetAttribute("type").ToLowerInvariant();
			
			properties = new PropertyBasedData();
		    
            // GetElementsByTagName finds property elements at any depth, nested ones included.
            XmlNodeList propertyElements = element.GetElementsByTagName("property");

            foreach (XmlElement prop in propertyElements)
            {
                properties.Add(prop.GetAttribute("name"), prop.InnerText);
            }

			isDefault = XmlUtil.GetAttributeAsBool(element, "default");
		}

		public string Type { get { return type; } }
		public bool IsDefault { get { return isDefault; } }
		public PropertyBasedData Properties { get { return properties; } }
	}
}
