/*
 * Reads typed values out of XML. ParseDictionary turns a list of elements into a name-to-value
 * map, choosing a type from each element's type attribute. The attribute helpers parse one
 * attribute as an int, float or bool and fall back to defaults instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

public static class XmlUtil {

	public static IDictionary<string, object> ParseDictionary(XmlElement root, string listTag, string singleTag) {
		Dictionary<string, object> result = new Dictionary<string, object>();
		
		// Only the first element named listTag is used, and GetElementsByTagName matches singleTag
		// at any depth beneath it.
		XmlNodeList nodes = ((XmlElement)root.GetElementsByTagName(listTag)[0]).GetElementsByTagName(singleTag);
		
		for(int i = 0; i < nodes.Count; i++) {
			
			XmlElement element = (XmlElement)nodes[i];
			
			string type = element.GetAttribute("type");
			string name = element.GetAttribute("name");
			string elem = element.InnerText;
			// Dictionary.Add throws on a repeated name, so each name must be unique within the
			// list.
			if(type == "string") {
				result.Add(name, elem);
			}
			else if(type == "int") {
				// The Parse calls throw on malformed text; float, double and datetime values are
				// read with the invariant culture.
				result.Add(name, int.Parse(elem));
			}
			else if(type == "float") {
				result.Add(name, float.Parse(elem, CultureInfo.InvariantCulture));
			}
			else if(type == "bool") {
				result.Add(name, bool.Parse(elem));
			}
			else if(type == "double") {
				result.Add(name, double.Parse(elem, CultureInfo.InvariantCulture));
			}
			else if(type == "datetime") {
				result.Add(name, DateTime.Parse(elem, CultureInfo.InvariantCulture));
			}
			else {
				// An unknown or missing type attribute keeps the raw text as a string.
				result.Add(name, elem);
			}
		}
		
		return result;
	}
	
	public static bool TryGetAttributeAsInt(XmlElement element, string attributeName, out int value) {
		string attributeValue = element.GetAttribute(attributeName);
		// A missing attribute yields an empty string, so this returns false with value 0.
		return int.TryParse(attributeValue, out value);
	}
	
	public static int? TryGetAttributeAsInt(this XmlElement element, string attributeName) {
		int value = 0;
		string attributeValue = element.GetAttribute(attributeName);
		bool success = int.TryParse(attributeValue, out value);
		return success ? value : null;		
	}
	
	public static int GetAttributeAsInt(this XmlElement element, string attributeName) {
		int value = 0;
		string attributeValue = element.GetAttribute(attributeName);
		// Missing or malformed text returns 0, which cannot be told apart from a real 0.
		int.TryParse(attributeValue, out value);
		return value;		
	}
	
	public static float GetAttributeAsFloat(XmlElement element, string attributeName) {
		float value = 0;
		string attributeValue = element.GetAttribute(attributeName);
		// Thousands separators are accepted, so "1,234.5" reads as 1234.5; a failed parse returns
		// 0.
		float.TryParse(attributeValue, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out value);
		return value;		
	}
	
	public static bool GetAttributeAsBool(this XmlElement element, string attributeName) {
		string attributeValue = element.GetAttribute(attributeName);
		// Only "true" in any letter case, or "1", counts as true; "yes", "0" or a missing
		// attribute gives false.
		return "true".Equals(attributeValue, StringComparison.OrdinalIgnoreCase) || "1".Equals(attributeValue);
	}
}
