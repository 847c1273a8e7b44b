/*
 * Models one competition and the current user's standing in it, parsed from a competition element.
 * ParseListFromXML collects every competition under the first competition-list and passes each one
 * to ParseFromXMLElement. That method reads the required dates and numbers, fills optional fields
 * from attributes when present, derives a status from the clock, and pulls in the nested data and
 * extra-user-info lists. Values are fixed after construction, and RequiresExtraUserInfo is the
 * only property that computes anything.
 */
using System;
using System.Xml;
using System.Collections;
using System.Collections.Generic;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraCompetition
	{
		/// <summary>
		/// Members are numbered from 0 in declaration order, SUBSCRIBED being 0 and AVAILABLE 6,
		/// because the parser casts the user-status number straight to this type. UNDEFINED shares
		/// the value 4 with UNKNOWN.
		/// </summary>
		public enum UserStatus {
			SUBSCRIBED,
			ACTIVE,
			INACTIVE,
			QUIT,
			UNKNOWN,
			NOT_JOINED,
			AVAILABLE,
			UNDEFINED = UNKNOWN
		};
		
		/// <summary>
		/// BUSY is 0, AVAILABLE_SOON 1, FINISHED 2 and UNKNOWN 3. The last five names are aliases
		/// of 0, so comparing against any of them matches BUSY, and ToString on that value may
		/// print any of those names.
		/// </summary>
		public enum CompetitionStatus {
			BUSY,
			AVAILABLE_SOON,
			FINISHED,
			UNKNOWN,
			AVAILABLE = BUSY,
			RUNNING = BUSY,
			NOW = BUSY,
			OPEN = BUSY,
			ACCEPTED = BUSY
		};
		
		private string key;
		private bool isPublic;
		private bool unlocked;
		private string campaignKey;
		private string themePackage;
		private string gameKey;
		private DateTime subscriptionStart;
		private DateTime subscriptionEnd;
		private DateTime publicationStart;
		private DateTime publicationEnd;
		private DateTime start;
		private DateTime end;
		private int entranceFee;
		private int myRankingIndex;
		private bool userWonPrize;
		private int priority;
		private UserStatus userStatus;
		private CompetitionStatus competitionStatus;
		private IDictionary<string, object> data;
		private List<CobraExtraUserInfo> extraUserInfo;
		
		public CobraCompetition(string key, bool isPublic, bool unlocked, string campaignKey, string themePackage, 
		                        string gameKey, DateTime subscriptionStart, DateTime subscriptionEnd, 
		                        DateTime publicationStart, DateTime publicationEnd, DateTime start, DateTime end, 
		                        int entranceFee, int ranking, bool userWonPrize, int priority, 
		                        UserStatus userStatus, CompetitionStatus competitionStatus, 
		                        IDictionary<string, object> data, List<CobraExtraUserInfo> extraUserInfo) {
			this.key = key;
			this.isPublic = isPublic;
			this.unlocked = unlocked;
			this.campaignKey = campaignKey;
			this.themePackage = themePackage;
			this.gameKey = gameKey;
			this.subscriptionStart = subscriptionStart;
			this.subscriptionEnd = subscriptionEnd;
			this.publicationStart = publicationStart;
			this.publicationEnd = publicationEnd;
			this.start = start;
			this.end = end;
			this.entranceFee = entranceFee;
			// The constructor's ranking argument is stored as the user's ranking index.
			this.myRankingIndex = ranking;
			this.userWonPrize = userWonPrize;
			this.priority = priority;
			this.userStatus = userStatus;
			this.competitionStatus = competitionStatus;
			this.data = data;
			this.extraUserInfo = extraUserInfo;
		}

		public static List<CobraCompetition> ParseListFromXML(XmlDocument document) {
			XmlNodeList nodeList = ((XmlElement) document.DocumentElement.GetElementsByTagName("competition-list")[0]).GetElementsByTagName("competition");
			List<CobraCompetition> competitionList = new List<CobraCompetition>();
			foreach(XmlNode node in nodeList) {
				competitionList.Add(ParseFromXMLElement((XmlElement) node));
			}
			return competitionList;
		}

		/// <summary>
		/// The public, subscription and publication dates, start, end, entrance-fee, ranking and
		/// priority attributes are required. A missing one is an empty string, which the Parse
		/// calls reject with FormatException. bool.Parse accepts true or false in any letter case.
		/// </summary>
		public static CobraCompetition ParseFromXMLElement(XmlElement element) {
			string key = element.GetAttribute("key");
			bool publicCompetition = bool.Parse(element.GetAttribute("public"));
			bool unlocked = false;
			string campaignKey = null;
			string themePackage = null;
			string gameKey = null;
			DateTime subscrptionStart = DateTime.Parse(element.GetAttribute("subscription-start"));
			DateTime subscriptionEnd = DateTime.Parse(element.GetAttribute("subscription-end"));
			DateTime publicationStart = DateTime.Parse(element.GetAttribute("publication-start"));
			DateTime publicationEnd = DateTime.Parse(element.GetAttribute("publication-end"));
			DateTime start = DateTime.Parse(element.GetAttribute("start"));
			DateTime end = DateTime.Parse(element.GetAttribute("end"));
			int entranceFee = int.Parse(element.GetAttribute("entrance-fee"));
			int ranking = int.Parse(element.GetAttribute("ranking"));
            int priority = int.Parse(element.GetAttribute("priority"));
			bool userWonPrize = false;
			IDictionary<string, object> data = null;
			List<CobraExtraUserInfo> extraUserInfo = null;
			UserStatus userStatus = UserStatus.UNKNOWN;
			// Default kept when the clock places now neither inside nor after the run.
			CompetitionStatus competitionStatus = CompetitionStatus.AVAILABLE_SOON;
			
			if(element.HasAttribute("unlocked")) {
				unlocked = bool.Parse(element.GetAttribute("unlocked"));
			}
			
			// Status is derived from local time once, at parse time. Example: with start 10:00 and
			// end 12:00, parsing at 11:00 gives BUSY, at 13:00 FINISHED, and at 09:00
			// AVAILABLE_SOON. Both tests are strict, so parsing exactly at start or end also
			// leaves AVAILABLE_SOON.
			DateTime now = DateTime.Now;
			if(start < now && end > now) {
				competitionStatus = CompetitionStatus.BUSY;
			} else if(now > end) {
				competitionStatus = CompetitionStatus.FINISHED;
			}
			
			if(element.HasAttribute("campaign")) {
				campaignKey = element.GetAttribute("campaign");
			}
			if(element.HasAttribute("theme")) {
				themePackage = element.GetAttribute("theme");
			}
			if(element.HasAttribute("game")) {
				gameKey = element.GetAttribute("game");
			}
			if(element.HasAttribute("user-status")) {
				// The cast does not check range, so a number without a named member is kept as
				// that raw value.
				userStatus = (UserStatus) int.Parse(element.GetAttribute("user-status"));
			}
			// Applied after the clock-based status, so an explicit competition-status attribute
			// overrides it.
			if(element.HasAttribute("competition-status")) {
				competitionStatus = (CompetitionStatus) int.Parse(element.GetAttribute("competition-status"));
			}
			if(element.HasAttribute("user-won-prize")) {
				userWonPrize = XmlUtil.GetAttributeAsBool(element, "user-won-prize");
			}
			// This searches descendants, so a data-list nested anywhere inside counts. Without
			// one, data stays null rather than empty.
			if(element.GetElementsByTagName("data-list").Count > 0) {
				data = XmlUtil.ParseDictionary(element, "data-list", "data");
			}
			// Without an extrauserinfo-list, ExtraUserInfo stays null.
			if(element.GetElementsByTagName("extrauserinfo-list").Count > 0) {
				extraUserInfo = CobraExtraUserInfo.ParseListFromXMLElement(element);
			}
			return new CobraCompetition(key, publicCompetition, unlocked, campaignKey, themePackage, gameKey, 
			                            subscrptionStart, subscriptionEnd, publicationStart, publicationEnd,
			                            start, end, entranceFee, ranking, userWonPrize, priority, userStatus, 
			                            competitionStatus, data, extraUserInfo);
		}
		
		public string Key {
			get {
				return key;
			}
		}
		
		public bool IsPublic {
			get {
				return isPublic;
			}
		}
		
		public bool Unlocked {
			get {
				return unlocked;
			}
		}
		
		public string CampaignKey {
			get {
				return campaignKey;
			}
		}
		
		public string ThemePackage {
			get {
				return themePackage;
			}
		}
		
		public string GameKey {
			get {
				return gameKey;
			}
		}
		
		public DateTime StartSubscription {
			get {
				return subscriptionStart;
			}
		}
		
		public DateTime EndSubscription {
			get {
				return subscriptionEnd;
			}
		}
		
		public DateTime PublicationStart {
			get {
				return publicationStart;
			}
		}
		
		public DateTime PublicationEnd {
			get {
				return publicationEnd;
			}
		}
		
		public DateTime Start {
			get {
				return start;
			}
		}
		
		public DateTime End {
			get {
				return end;
			}
		}
		
		public int EntranceFee {
			get {
				return entranceFee;
			}
		}
		
		public int MyRankingIndex {
			get {
				return myRankingIndex;
			}
		}
		
		public bool UserWonPrize {
			get {
				return userWonPrize;
			}
		}
		
		public int Priority {
			get {
				return priority;
			}
		}
		
		public UserStatus CurrentUserStatus {
			get {
				return userStatus;
			}
		}
		
		public CompetitionStatus CurrentCompetitionStatus {
			get {
				return competitionStatus;
			}
		}
		
		public IDictionary<string, object> Data {
			get {
				return data;
			}
		}
		
		public List<CobraExtraUserInfo> ExtraUserInfo {
			get {
				return extraUserInfo;
			}
		}
		
		/// <summary>
		/// Returns true as soon as one entry is required. A null or empty list, or one with only
		/// optional entries, gives false.
		/// </summary>
		public bool RequiresExtraUserInfo {
			get {
				if(extraUserInfo != null) {
					foreach(CobraExtraUserInfo info in extraUserInfo) {
						if(info.Required) {
							return true;
						}
					}
				}
				return false;
			}
		}
		
		
		public override string ToString () {
			return "[Competition{key=" + Key + ", isPublic=" + isPublic + ", entranceFee="+EntranceFee+", userStatus="+userStatus+"}]";
		}
	}
}
