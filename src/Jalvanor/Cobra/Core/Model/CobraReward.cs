/*
 * Builds a reward description from XML: header and background images, a URL prefix, a description,
 * a visit link, three colour strings and a list of name/value/type items. ParseFromXml starts at
 * the document root. ParseFromXmlElement reads the element's attributes and hands the same element
 * to CobraRewardItem.ParseListFromXmlElement for the items. After construction, both classes are
 * read only through their properties.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Xml;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraReward
	{
		private string urlPrefix;
		private string headerImage;
		private string backgroundImage;
		private string description;
		private string visitUrl;
		/// <summary>
		/// Items returns this same list, so changes made through it alter this reward.
		/// </summary>
		private List<CobraRewardItem> items;
		private string primaryColor;
		private string secondaryColor;
		private string tertiaryColor;
		
		public CobraReward(string urlPrefix, string backgroundImage, string headerImage, string description, string visitUrl, List<CobraRewardItem> items, string primaryColor, string secondaryColor, string tertiaryColor)
		{
			this.urlPrefix = urlPrefix;
			this.backgroundImage = backgroundImage;
			this.headerImage = headerImage;
			this.primaryColor = primaryColor;
			this.secondaryColor = secondaryColor;
			this.tertiaryColor = tertiaryColor;
			this.description = description;
			this.visitUrl = visitUrl;
			this.items = items;
		}
		
		public static CobraReward ParseFromXml(XmlDocument doc)
		{
			XmlElement root = doc.DocumentElement;
			return ParseFromXmlElement(root);
		}
		
		public static CobraReward ParseFromXmlElement(XmlElement e)
		{
			// GetAttribute returns an empty string for a missing attribute, so url-prefix,
			// header-image and description become "" when absent. The optional attributes checked
			// with HasAttribute below stay null instead.
			string urlPrefix = e.GetAttribute("url-prefix");
			string headerImage = e.GetAttribute("header-image");
            string backgroundImage = null;
            string description = e.GetAttribute("description");
			string visitUrl = null;
			List<CobraRewardItem> items = CobraRewardItem.ParseListFromXmlElement(e);
			string primaryColor = null;
            string secondaryColor = null;
            string tertiaryColor = null;
			
			// The HasAttribute checks keep null distinct from an empty value, letting callers test
			// for a missing image, link or colour.
			if(e.HasAttribute("background-image"))
			{
				backgroundImage = e.GetAttribute("background-image");
			}
			
			if(e.HasAttribute("visit-url"))
			{
				visitUrl = e.GetAttribute("visit-url");
			}
			
			if(e.HasAttribute("primary-color"))
			{
				primaryColor = e.GetAttribute("primary-color");
			}
			
			if(e.HasAttribute("secondary-color"))
			{
				secondaryColor = e.GetAttribute("secondary-color");
			}
			
			if(e.HasAttribute("tertiary-color"))
			{
				tertiaryColor = e.GetAttribute("tertiary-color");
			}

			return new CobraReward(urlPrefix, backgroundImage, headerImage, description, visitUrl, items, primaryColor, secondaryColor, tertiaryColor);
		}
		
		public string URLPrefix
		{
			get
			{
				return urlPrefix;
			}
		}
		
		public string HeaderImage
		{
			get
			{
				return headerImage;
			}
		}
		
		public string BackgroundImage
		{
			get
			{
				return backgroundImage;
			}
		}
		
		public string Description
		{
			get
			{
				return description;
			}
		}
		
		public string VisitUrl
		{
			get
			{
				return visitUrl;
			}
		}
		public List<CobraRewardItem> Items
		{
			get
			{
				return items;
			}
		}
		
		public string PrimaryColor
		{
			get
			{
				return primaryColor;
			}
		}
		public string SecondaryColor
		{
			get
			{
				return secondaryColor;
			}
		}
		public string TertiaryColor
		{
			get
			{
				return tertiaryColor;
			}
		}
	}
	
	/// <summary>
	/// One entry of a reward, kept as raw strings; nothing here interprets value according to type.
	/// </summary>
	public class CobraRewardItem
	{
		private string name;
		private string value;
		private string type;
	
		public CobraRewardItem(string name, string value, string type)
		{
			this.name = name;
			this.value = value;
			this.type = type;
		}
	
		public static List<CobraRewardItem> ParseListFromXmlElement(XmlElement element)
		{
			// Takes the first rewarditem-list element at any depth under element and collects
			// every rewarditem beneath it. With no list, the indexer yields null and the call
			// throws NullReferenceException; an empty list gives an empty result.
			XmlNodeList nodes = ((XmlElement)element.GetElementsByTagName("rewarditem-list")[0]).GetElementsByTagName("rewarditem");
			
			List<CobraRewardItem> items = new List<CobraRewardItem>();
			foreach (XmlNode node in nodes)
			{
				items.Add(ParseFromXMLElement((XmlElement)node));
			}
			
			return items;
		}
		
		public static CobraRewardItem ParseFromXMLElement(XmlElement element)
		{
			// Missing attributes become empty strings, not null.
			string name = element.GetAttribute("name");
			string value = element.GetAttribute("value");
			string type = element.GetAttribute("type");
			
			return new CobraRewardItem(name, value, type);
		}
		
		public string Name
		{
			get
			{
				return name;
			}
		}
	
		public string Value
		{
			get
			{
				return value;
			}
		}
	
		public string Type
		{
			get
			{
				return type;
			}
		}
	}
}
