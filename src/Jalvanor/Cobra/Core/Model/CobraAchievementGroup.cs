/*
 * Groups achievements under a key and name, parsed from an achievementgroup-list XML document, and
 * sums their points and progress. Each group element is parsed on its own. Its achievements go to
 * CobraAchievement list parsing when an achievement-list is present, and the group gets an empty
 * list otherwise.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraAchievementGroup
	{
		private String key;
		private String name;
		private String description;
		private String image;
		private String context;
		private List<CobraAchievement> achievementList;
		
		public CobraAchievementGroup (
			String key,
			String name,
			String description,
			String image,
			String context,
			List<CobraAchievement> achievementList)
		{
			this.key = key;
			this.name = name;
			this.description = description;
			this.image = image;
			this.context = context;
			this.achievementList = achievementList;
		}
		
		public static List<CobraAchievementGroup> ParseListFromXML (XmlDocument document) {
			XmlElement rootElement = document.DocumentElement;
			// The first achievementgroup-list anywhere under the root is used; without one the
			// cast yields null and the next line throws.
			XmlElement achievementGroupListElement = (XmlElement) rootElement.GetElementsByTagName("achievementgroup-list")[0];
			XmlNodeList achievementGroupNodes = achievementGroupListElement.GetElementsByTagName("achievementgroup");
			List<CobraAchievementGroup> achievementGroupList = new List<CobraAchievementGroup>();
			
			foreach (XmlNode achievementGroupNode in achievementGroupNodes) {
				achievementGroupList.Add(ParseFromXMLElement((XmlElement) achievementGroupNode));			
			}
			
			return achievementGroupList;		
		}
		
		public static CobraAchievementGroup ParseFromXMLElement(XmlElement element)	{
			String key = element.GetAttribute ("key");
			String name = element.GetAttribute ("name");
			String description = element.GetAttribute ("description");
			String image = element.GetAttribute ("image");
			String context = element.GetAttribute ("context");
			
			List<CobraAchievement> achievementList = null; 
			// The count covers nested elements too; CobraAchievement then parses the first
			// achievement-list below this group.
			if (element.GetElementsByTagName("achievement-list").Count > 0) {
				achievementList = CobraAchievement.ParseListFromXMLElement (element);
			} else {
				achievementList = new List<CobraAchievement> ();
			}

			return new CobraAchievementGroup (
				key,
				name,
				description,
				image,
				context,
				achievementList
			);
		}
		
		/**
		    Progress is always between (including) 0 and 1.
		*/
		public float PercentualTotalProgress {
			get {
				// An empty group reports 0, while a single achievement with 0 of 0 reports 1.
				if (achievementList.Count == 0) {
					return 0f;	
				}
				
				float progress = 0;
				foreach (CobraAchievement achievement in achievementList) {
					progress += achievement.PercentualProgress;	
				}
				
				// Average of per-achievement fractions, e.g. 1, 0.5 and 0 give 1.5 / 3 = 0.5; each
				// fraction is already capped at 1.
				return progress / TotalAchievements;	
			}
		}
		
		public int TotalAchievements {
			get {return achievementList.Count;}	
		}
		
		public int TotalPoints {
			get {
				// Sums Points of every achievement, achieved or not.
				int points = 0;
				foreach (CobraAchievement achievement in achievementList) {
					points += achievement.Points;	
				}
				
				return points;	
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
		    The achievement image.
		*/
		public String Image {
			get {return image;}	
		}
							    	
		/**
		    For example: "football". 
		    Note that more than one (space separated) context can be defined.
		*/
		public String Context {
			get {return context;}	
		}

		/// <summary>
		/// Returns the stored list itself, so adding or removing entries changes TotalAchievements,
		/// TotalPoints and the progress.
		/// </summary>
		public List<CobraAchievement> AchievementList {
			get {return achievementList;}	
		}
	}
}
