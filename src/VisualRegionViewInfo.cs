/*
 * Holds display settings for a region read from one XML element: an on/off flag, name, rotation,
 * four margins and a text anchor. ParseFromElement fills every property from attributes, with
 * XmlUtil converting the bool and float values. The anchor starts at MiddleCenter and is changed
 * only by a text-alignment attribute, whose value must be one of nine names or parsing stops with
 * an exception.
 */
using System;
using System.Xml;
using JalvaNor.Cobra.Core.Util;
using UnityEngine;

public class VisualRegionViewInfo {

	public bool Enabled { get;set; }

	public string Name { get; set; }

	public float Rotation { get; set; }

	public float MarginLeft { get; set; }

	public float MarginTop { get; set; }

	public float MarginRight { get; set; }

	public float MarginBottom { get; set; }

	public TextAnchor TextAnchor { get; set; }

	public void ParseFromElement (XmlElement element) {
		this.Enabled = XmlUtil.GetAttributeAsBool (element, "enabled");
		// XmlElement.GetAttribute returns an empty string, not null, when name is absent.
		this.Name = element.GetAttribute ("name");
		this.Rotation = XmlUtil.GetAttributeAsFloat (element, "rotation");
		this.MarginLeft = XmlUtil.GetAttributeAsFloat (element, "margin-left");
		this.MarginTop = XmlUtil.GetAttributeAsFloat (element, "margin-top");
		this.MarginRight = XmlUtil.GetAttributeAsFloat (element, "margin-right");
		this.MarginBottom = XmlUtil.GetAttributeAsFloat (element, "margin-bottom");
		this.TextAnchor = TextAnchor.MiddleCenter;

		// This is for back compatibility. Previously we only have one property to specify the number position.
		// Now we have split it into two:
		// - text-anchor (See: http://docs.unity3d.com/ScriptReference/TextAnchor.html)
		// - text-alignment (Relative)
		if (element.HasAttribute ("text-alignment")) {
			string alignment = element.GetAttribute ("text-alignment");
			// Each value maps to the matching TextAnchor, such as top-left to UpperLeft; the match
			// is exact and case-sensitive, so Left would throw.
			switch (alignment) {
				case "center":
					this.TextAnchor = TextAnchor.MiddleCenter;
					break;
				case "left":
					this.TextAnchor = TextAnchor.MiddleLeft;
					break;
				case "top":
					this.TextAnchor = TextAnchor.UpperCenter;
					break;
				case "right":
					this.TextAnchor = TextAnchor.MiddleRight;
					break;
				case "bottom":
					this.TextAnchor = TextAnchor.LowerCenter;
					break;
				case "top-left":
					this.TextAnchor = TextAnchor.UpperLeft;
					break;
				case "top-right":
					this.TextAnchor = TextAnchor.UpperRight;
					break;
				case "bottom-right":
					this.TextAnchor = TextAnchor.LowerRight;
					break;
				case "bottom-left":
					this.TextAnchor = TextAnchor.LowerLeft;
					break;
				default:
					// Earlier properties are already set when this throws, so a failed parse
					// leaves a partly filled object.
					throw new Exception ("Unknown text-alignment : " + element.GetAttribute ("text-alignment"));
			}
		}
	}

}
