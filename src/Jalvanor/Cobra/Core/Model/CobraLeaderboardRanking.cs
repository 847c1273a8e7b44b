/*
 * Holds one user's entry on a leaderboard: user key, score value, index, optional sort index and
 * reference, and profile data decoded from JSON. CobraLeaderboard calls ParseListFromXmlElement
 * with its own element and then sorts the result by Index, SortIndex, Value and Reference. The
 * defaults set here therefore decide where an entry lands.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraLeaderboardRanking
	{
		private string userKey;
		private int value;
		private int index;
		private int sortIndex;
		private int reference;
		private ProfileData profileData;
		
		/// <summary>
		/// The argument order differs from the field order: reference comes before profileData, and
		/// sortIndex is last. Swapped int arguments would still compile.
		/// </summary>
		public CobraLeaderboardRanking(string key, int value, int index, int reference, ProfileData profileData, int sortIndex) {
			this.userKey = key;
			this.value = value;
			this.index = index;
			this.sortIndex = sortIndex;
			this.reference = reference;
			this.profileData = profileData;
		}

		public static List<CobraLeaderboardRanking> ParseListFromXmlElement(XmlElement root) {
			List<CobraLeaderboardRanking> rankingList = new List<CobraLeaderboardRanking>();
			XmlNodeList nodeList = ((XmlElement) root.GetElementsByTagName("ranking-list")[0]).GetElementsByTagName("ranking");
			foreach(XmlNode node in nodeList) {
				rankingList.Add(ParseFromXmlElement((XmlElement) node));
			}
			return rankingList;
		}

		public static CobraLeaderboardRanking ParseFromXmlElement(XmlElement root) {
			string userKey = root.GetAttribute("user-key");
			int value = int.Parse(root.GetAttribute("value"));
			int idx = int.Parse(root.GetAttribute("index"));
			// -1 marks an absent sort-index, and CobraLeaderboard checks for it to choose its sort
			// mode.
			int sortIndex = -1;
			// An absent reference counts as 0, so on equal value the entry ranks below any
			// positive reference.
			int reference = 0;
			if(root.HasAttribute("reference")) {
				reference = int.Parse(root.GetAttribute("reference"));
			}
			if(root.HasAttribute("sort-index")) {
				sortIndex = int.Parse(root.GetAttribute("sort-index"));
			}
			ProfileData profileData = null;
			if(root.GetElementsByTagName("user-data").Count > 0) {
				// Profile data is decoded from the text of the first user-data descendant. Without
				// one it stays null.
				profileData = ProfileData.FromJSONString(((XmlElement)root.GetElementsByTagName("user-data")[0]).InnerText);
			}
			return new CobraLeaderboardRanking(userKey, value, idx, reference, profileData, sortIndex);
		}
		
		public string UserKey { 
			get {
				return userKey;
			}
		}
		
		public int Value {
			get {
				return value;
			}
		}
		
		public int Index {
			get {
				return index;
			}
		}
		
		public int SortIndex {
			get {
				return sortIndex;
			}
		}
		
		public int Reference {
			get {
				return reference;
			}
		}
		
		public ProfileData ProfileData {
			get {
				return profileData;
			}
		}
		
		public override string ToString () {
			return "[LeaderboardRanking{userKey=" + userKey + ", value=" + value + ", index=" + index + "}]";
		}
	}
}
