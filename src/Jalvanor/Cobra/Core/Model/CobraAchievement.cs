/*
 * Holds one achievement with progress toward a goal, parsed from XML attributes. List parsing
 * finds the first achievement-list element and parses each achievement under it, while single
 * parsing fills absent numeric attributes with defaults. Progress is capped at MaxProgress on
 * read, and IsAchieved and PercentualProgress are computed from that capped value.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraAchievement
	{
		private String key;
		private String name;
		private String description;
		private String earnedDescription;
		private String context;
		private String image;
		private int value;
		private int points;
		/// <summary>
		/// These initializers are always overwritten by the constructor; parsing uses its own
		/// defaults, where a missing max-progress gives 0.
		/// </summary>
		private int progress = 1;
		private int maxProgress = 1;
		private bool secret;

		public CobraAchievement (
			String key, 
			String name, 
			String description, 
			String earnedDescription, 
			String context, 
			String image, 
			int value, 
			int points, 
			int progress, 
			int maxProgress, 
			bool secret) 
		{
			this.key = key;
			this.name = name;
			this.description = description;
			this.earnedDescription = earnedDescription;
			this.context = context;
			this.image = image;
			this.value = value;
			this.points = points;
			this.progress = progress;
			this.maxProgress = maxProgress;
			this.secret = secret;
		}

		public static List<CobraAchievement> ParseListFromXMLElement(XmlElement element) {
			// Takes the first achievement-list at any depth under element; if there is none, the
			// cast yields null and the next line throws.
			XmlElement achievementListElement = (XmlElement) element.GetElementsByTagName("achievement-list")[0];
			XmlNodeList achievementNodes = achievementListElement.GetElementsByTagName("achievement");
			List<CobraAchievement> achievementList = new List<CobraAchievement>();
			
			foreach (XmlNode achievementNode in achievementNodes) {
				achievementList.Add(ParseFromXMLElement((XmlElement) achievementNode));			
			}
			
			return achievementList;
		}
		
		public static CobraAchievement ParseFromXMLElement(XmlElement element)
		{
			// Missing string attributes come back from GetAttribute as empty strings, not null.
			String key = element.GetAttribute ("key");
			String name = element.GetAttribute ("name");
			String description = element.GetAttribute ("description");
			String earnedDescription = element.GetAttribute ("earned-description");
			String context = element.GetAttribute ("context");
			String image = element.GetAttribute ("image");
			
			bool secret = false;
			// -1 marks an absent value attribute; absent progress, points and max-progress become
			// 0, so an achievement with neither progress nor max-progress counts as achieved.
			int value = -1;
			int progress = 0;
			int points = 0;
			int maxProgress = 0;
			
			if (element.HasAttribute ("secret")) {
				secret = XmlUtil.GetAttributeAsBool (element, "secret");
			}
			if (element.HasAttribute ("value")) {
				value = XmlUtil.GetAttributeAsInt (element, "value");	
			}
			if (element.HasAttribute ("progress")) {
				progress = XmlUtil.GetAttributeAsInt (element, "progress");	
			}
			if (element.HasAttribute ("points")) {
				points = XmlUtil.GetAttributeAsInt (element, "points");	
			}
			if (element.HasAttribute ("max-progress")) {
				maxProgress = XmlUtil.GetAttributeAsInt (element, "max-progress");	
			}
			
			return new CobraAchievement (
				key,
				name,
				description,
				earnedDescription,
				context,
				image,
				value,
				points,
				progress,
				maxProgress,
				secret
			);	
		}
		
		/**
		    Progress is always between (including) 0 and 1.
		*/
		public float PercentualProgress {
			// 0 of 0 is achieved (see IsAchieved) and gives 1 instead of the NaN of 0/0; a positive
			// progress over a MaxProgress of 0 gives infinity, which Math.Min caps to 1.
			get {
				if (MaxProgress == 0 && Progress == 0) {
					return 1f;
				}
				// Example: progress 3 of 4 gives 0.75.
				return Math.Min ((float) Progress / MaxProgress, 1f);
			}
		}
	
		/**
		    The key.
		*/
		public String Key {
			get {return key;}	
		}
	
		/**
		    For example: "Football specialist". 
		*/
		public String Name {
			get {return name;}	
		}
	
		/**
		    For example: "Score 10 football goals".
		*/
		public String Description {
			get {return description;}	
		}
	
		/**
		    The description once the achievement has been achieved.
		*/
		public String EarnedDescription {
			get {return earnedDescription;}	
		}	
	
		/**
		    For example: "football". 
		    Note that more than one (space separated) context can be defined.
		*/
		public String Context {
			get {return context;}	
		}
	
		/**
		    The achievement image.
		*/
		public String Image {
			get {return image;}	
		}
		
		public int Value {
			get {return value;}	
		}
		
		public int Points {
			get {return points;}	
		}	
				
		public int Progress {
			get {
				// Capping: progress 7 with maxProgress 5 reads as 5, so IsAchieved is true and
				// PercentualProgress is 1.
				if (progress > maxProgress) {
					return maxProgress;	
				} else {
					return progress;
				}
			}	
		}
		
		public int MaxProgress {
			get {return maxProgress;}	
		}
		
		public bool IsAchieved {
			// Compares the capped Progress, so any raw progress at or above maxProgress counts as
			// achieved.
			get {return Progress == MaxProgress;}	
		}
		
		public bool Secret {
			get {return secret;}	
		}
	}
}
