/*
 * Models a leaderboard's descriptive settings together with its rankings and the current user's
 * own ranking. ParseListFromXML passes each leaderboard element under the first leaderboard-list
 * to ParseFromXMLElement. That method reads the attributes and the name and description children,
 * has CobraLeaderboardRanking parse the ranking-list, sorts the result, and then picks out the
 * my-ranking entry. After parsing, RankingList is never null, while MyRanking and CompetitionKey
 * may be.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraLeaderboard
	{
		private string key;
		private string competitionKey;
		private string name;
		private string description;
		private string suffix;
		private string suffixPlural;
		private string image;
		private string scoreFormat;
		private string sortType;
		private string sortOrder;
		private int minReference;
		private List<CobraLeaderboardRanking> rankingList;
		private CobraLeaderboardRanking myRanking;
		
		public CobraLeaderboard(string key, string competitionKey, string name, string description, string suffix, string suffixPlural,
		                        string image, string scoreFormat, string sortType, string sortOrder, int minReference, 
		                        List<CobraLeaderboardRanking> rankingList, CobraLeaderboardRanking myRanking) {
			this.key = key;
			this.competitionKey = competitionKey;
			this.name = name;
			this.description = description;
			this.suffix = suffix;
			this.suffixPlural = suffixPlural;
			this.image = image;
			this.scoreFormat = scoreFormat;
			this.sortType = sortType;
			this.sortOrder = sortOrder;
			this.minReference = minReference;
			this.rankingList = rankingList;
			this.myRanking = myRanking;
		}

		public static List<CobraLeaderboard> ParseListFromXML(XmlDocument document) {
			XmlNodeList nodeList = ((XmlElement) document.DocumentElement.GetElementsByTagName("leaderboard-list")[0]).GetElementsByTagName("leaderboard");
			List<CobraLeaderboard> leaderboardList = new List<CobraLeaderboard>();
			foreach(XmlNode node in nodeList) {
				leaderboardList.Add(ParseFromXMLElement((XmlElement) node));
			}
			return leaderboardList;
		}

		public static CobraLeaderboard ParseFromXMLElement(XmlElement element) {
			string key = element.GetAttribute("key");
			string competitionKey = null;
			// The name and description children are required. Without them the indexer returns
			// null and InnerText throws NullReferenceException. Both searches cover all
			// descendants and take the first match in document order.
			string name = element.GetElementsByTagName("name")[0].InnerText;
			string description = element.GetElementsByTagName("description")[0].InnerText;
			// Optional text attributes such as these come back as empty strings when absent.
			string suffix = element.GetAttribute("suffix");
			string suffixPlural = element.GetAttribute("suffix-plural");
			string image = element.GetAttribute("image");
			string scoreFormat = element.GetAttribute("score-format");
			string sortType = element.GetAttribute("sort-type");
			string sortOrder = element.GetAttribute("sort-order");
			int minReference = 0;
			if(element.HasAttribute("competition")) {
				competitionKey = element.GetAttribute("competition");
			}
			if(element.HasAttribute("min-reference")) {
				minReference = XmlUtil.GetAttributeAsInt(element, "min-reference");
			}
			List<CobraLeaderboardRanking> specificRankingList = null;
			CobraLeaderboardRanking myRanking = null;
			
			XmlNodeList rankingListNode = element.GetElementsByTagName("ranking-list");
			// Rankings are parsed only when a ranking-list exists and holds at least one ranking.
			// Otherwise the list is replaced below by an empty one, so callers get an empty list
			// rather than null.
			if(rankingListNode.Count > 0 && ((XmlElement) rankingListNode[0]).GetElementsByTagName("ranking").Count > 0) {
				specificRankingList = CobraLeaderboardRanking.ParseListFromXmlElement(element);
			}
			if(specificRankingList == null) {
				specificRankingList = new List<CobraLeaderboardRanking>();
			}
			// The first ranking decides the ordering mode. If it carries a sort-index, the whole
			// list is sorted ascending by SortIndex, and any rankings without one (-1) end up
			// first.
			if(specificRankingList.Count > 0 && specificRankingList[0].SortIndex != -1) {
				specificRankingList.Sort(delegate(CobraLeaderboardRanking x, CobraLeaderboardRanking y) {
					if(x.SortIndex < y.SortIndex) {
						return -1;
					} else if(x.SortIndex > y.SortIndex) {
						return 1;
					}
					return 0;
				});
			} else {
				// Without sort indexes, rankings that have an Index above -1 come before those
				// with -1. Within each group, higher Value comes first, and ties go to higher
				// Reference. Example: values 80, 50 with reference 7 and 50 with reference 3, all
				// indexed, sort as 80, 50/7, 50/3. List.Sort is not stable, so fully equal entries
				// may swap places.
				specificRankingList.Sort (delegate(CobraLeaderboardRanking x, CobraLeaderboardRanking y) {
					if((x.Index == -1 && y.Index == -1) || (x.Index > -1 && y.Index > -1)) {
						
						if(x.Value > y.Value) {
							return -1;
						} else if(x.Value < y.Value) {
							return 1;
						} else {
							if(x.Reference > y.Reference) {
								return -1;
							} else if(x.Reference < y.Reference) {
								return 1;
							} else {
								return 0;
							}
						}
						
					} else if(x.Index > -1 && y.Index == -1) {
						return -1;
					} else if(x.Index == -1 && y.Index > -1) {
						return 1;
					}
					return -1;
				});
			}
			
			// Only the first child node of the first my-ranking element is considered, and only
			// when it has a user-key attribute. Otherwise MyRanking stays null.
			XmlNodeList myRankingListNode = element.GetElementsByTagName("my-ranking");
			if(myRankingListNode.Count > 0) {
				XmlNodeList myRankingLeaderboardList = myRankingListNode[0].ChildNodes;
				if(myRankingLeaderboardList.Count > 0 && ((XmlElement)myRankingLeaderboardList[0]).HasAttribute("user-key")) {
					myRanking = CobraLeaderboardRanking.ParseFromXmlElement ((XmlElement) myRankingLeaderboardList[0]);
				}
			}

			return new CobraLeaderboard(key, competitionKey, name, description, suffix, suffixPlural, 
			                            image, scoreFormat, sortType, sortOrder, minReference, specificRankingList, myRanking);
		}
		
		public string Key 
		{
			get 
			{
				return key;
			}
		}

		public string CompetitionKey {
			get {
				return competitionKey;
			}
		}

		public string Name {
			get {
				return name;
			}
		}
		
		public string Description {
			get {
				return description;
			}
		}
		
		public string Suffix {
			get {
				return suffix;
			}
		}
		
		public string SuffixPlural {
			get {
				return suffixPlural;
			}
		}

		public string Image {
			get {
				return image;
			}
		}

		public string ScoreFormat {
			get {
				return scoreFormat;
			}
		}
		
		public string SortType {
			get {
				return sortType;
			}
		}
		
		public string SortOrder {
			get {
				return sortOrder;
			}
		}

		public int MinReference {
			get {
				return minReference;
			}
		}

		public List<CobraLeaderboardRanking> RankingList {
			get {
				return rankingList;
			}
		}
		
		public CobraLeaderboardRanking MyRanking {
			get {
				return myRanking;
			}
		}		
		
		public override string ToString () {
			return "[Leaderboard{key=" + Key + ", name=" + name + ", description="+description+", image="+image+"}]";
		}
	}
}
