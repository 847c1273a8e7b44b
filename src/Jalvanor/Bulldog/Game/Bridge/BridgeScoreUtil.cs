/*
 * Scores a played bridge deal. CalculatePoints turns the contract and the tricks taken into a
 * signed score. It uses made-contract arithmetic when level + 6 tricks were reached and the
 * undertrick tables when they were not; vulnerability comes from BridgeUtil.VulnerabilityStatus.
 * CalculateIMP then compares that score with a par expectation looked up from the team's summed
 * card values (CalculateHCPByTeam) and converts the difference to signed IMPs. The lookup tables
 * are rebuilt on every call, and no state is kept.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Bulldog.Game.Bridge.View;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;


namespace JalvaNor.Bulldog.Game.Bridge {
	public class BridgeScoreUtil {

		/// <summary>
		/// Adds up CountPointsOnHand over each team member's "hand" region, so the total reflects
		/// whatever cards are in those regions at call time.
		/// </summary>
		public static int CalculateHCPByTeam( ClassicCardGameManager ccgManager, Team team ){
			int hcpTeam = 0;
			team.MemberList.ForEach((TeamMember tm) => {
				hcpTeam = hcpTeam + CountPointsOnHand(ccgManager.GetRegion(tm.Player, "hand").GetRegionObjectList());

			});
			return hcpTeam;
		}

		/// <summary>
		/// Sums the Value of every card in the list, iterating over a copy of the list. Each
		/// object's data must be a ClassicCard, or the cast throws InvalidCastException.
		/// </summary>
		public static int CountPointsOnHand(List<IRegionObject> pHand){

			List<IRegionObject> cList = new List<IRegionObject>(pHand);
			int value = 0;
			
			foreach (IRegionObject iCard in cList) {
				ClassicCard card = (ClassicCard)iCard.GetData();
				value = value + card.Value;

			}
			
			return value;
		}

		/// <summary>
		/// Converts the difference between points and the par for hcpTeam by its magnitude, then
		/// puts the sign back. E.g. not vulnerable with hcp 25 (par 400) and points 450: dif 50
		/// gives 2 IMPs. With hcp 23 (par 140) and points -100: dif -240 gives -6.
		/// </summary>
		public static int CalculateIMP(ClassicCardGameManager ccgManager, int points, int hcpTeam, int vulnerableStatus, Team team){

			bool vulnerable = false;
			
			vulnerable = BridgeUtil.VulnerabilityStatus(ccgManager, vulnerableStatus).Contains(team);
			
			int expectedScore = GetExpectedScore(hcpTeam, vulnerable);
			
			int dif = points - expectedScore;
			int imp = 0;
			if (dif < 0)
			{
				dif = Math.Abs(dif);
				imp = GetIMPValue(dif);
				imp = -imp;
			} else
			{
				imp = GetIMPValue(dif);
			}
			
			return imp;
		}

		/// <summary>
		/// Column 1 of the matrix is used when vulnerable, column 0 otherwise. Any hcpTeam outside
		/// 20 to 40 returns 0, and so does 20 itself, because its row is left at default zeros.
		/// </summary>
		public static int GetExpectedScore(int hcpTeam, bool vulnerable)
		{
			int indexVulnerable = 0;
			int expectedScore = 0;
			
			if (vulnerable)
				indexVulnerable = 1;
			
			Dictionary<int, int[]> matrix = GetExpectedScoreMatrix();
			
			if (matrix.ContainsKey(hcpTeam))
			{
				expectedScore = matrix[hcpTeam][indexVulnerable];
			}
			
			return expectedScore;
		}

		private static Dictionary<int, int[]> GetExpectedScoreMatrix()
		{
			Dictionary<int, int[]> expectedScore =
				new Dictionary<int, int[]>{
					{20, new int[2]},
					{21, new int[2] {50, 50}},
					{22, new int[2] {100, 100}},
					{23, new int[2] {140, 140}},
					{24, new int[2] {170, 170}},
					{25, new int[2] {400, 600}},
					{26, new int[2] {420, 620}},
					{27, new int[2] {440, 640}},
					{28, new int[2] {470, 670}},
					{29, new int[2] {470, 670}},
					{30, new int[2] {500, 700}},
					{31, new int[2] {500, 700}},
					{32, new int[2] {920, 1370}},
					{33, new int[2] {950, 1400}},
					{34, new int[2] {980, 1430}},
					{35, new int[2] {1010, 1460}},
					{36, new int[2] {1440, 2140}},
					{37, new int[2] {1470, 2170}},
					{38, new int[2] {1470, 2170}},
					{39, new int[2] {1500, 2200}},
					{40, new int[2] {1500, 2200}} };
			
			return expectedScore;
		}

		/// <summary>
		/// Returns the index of the first threshold that dif does not exceed, which is the IMP
		/// count. dif 0 to 10 gives 0 and 11 to 40 gives 1. The Int32.MaxValue entry makes the loop
		/// always break, which caps the result at 24.
		/// </summary>
		private static int GetIMPValue(int dif)
		{
			int[] iMPScore =
				new int[] {10, 40, 80, 120, 160, 210, 260, 310, 360, 420, 490,
				590, 740, 890, 1090, 1290, 1490, 1740, 1990, 2240, 2490,
				2990, 3490, 3990, Int32.MaxValue};
			
			int indexIMP = 0;
			for (int i = 0; i < iMPScore.Count(); i++)
			{
				if (dif > iMPScore[i])
				{
					indexIMP = i;
				}
				else {
					indexIMP = i;
					break;
				}
			}
			
			return indexIMP;
		}

		/// <summary>
		/// A contract at level L needs L + 6 tricks. Reaching it scores CalculateWinningPoints,
		/// with any extra tricks as overtricks; falling short returns the negated undertrick
		/// penalty. E.g. 4S taking 11 tricks has one overtrick, and 4S taking 8 tricks is two down.
		/// </summary>
		public static int CalculatePoints(ClassicCardGameManager ccgManager, int vulStatus, int tricks, BridgeBid bid, Team team) {
			Team[] vulTeams = BridgeUtil.VulnerabilityStatus (ccgManager, vulStatus);
			bool vulnerable = false;
			int totalPoints = 0;
			int degreeTrick = 0;

			if (vulTeams.Contains (team)) {
				vulnerable = true;
			}

			if (tricks >= (bid.Trick + 6)) {
				degreeTrick = tricks - (bid.Trick + 6);
				totalPoints = CalculateWinningPoints (vulnerable, degreeTrick, bid);

			} else {
				// In this branch the count is always at least 1, matching the penalty tables,
				// which are keyed from 1.
				degreeTrick = (bid.Trick + 6) - tricks;
				totalPoints = GetDownPoints (vulnerable, degreeTrick, bid);
				totalPoints = -totalPoints;
			}
			return totalPoints;
		}

		/// <summary>
		/// Trick score is the level times the per-trick rate (20 for minors, 30 for majors and
		/// no-trump), plus 10 for no-trump. A trick score of 100 or more replaces the 50 part-score
		/// bonus with a game bonus of 300, or 500 when vulnerable. Levels 6 and 7 add slam bonuses.
		/// Overtricks are paid at the same rate, doubled if the contract is. E.g. 4S not vulnerable
		/// with one overtrick: 120 + 300 + 30 = 450. 3NT scores 90 + 10 = 100, which reaches game
		/// and gives 400.
		/// </summary>
		public static int CalculateWinningPoints(bool vulnerable, int overslag, BridgeBid bid){

			int tricks = bid.Trick; //This param represents the degrees of the bid (level)
			int multiplicandByNT = 20; //constrasts of trump cards
			int bonusDecena = 50;
			int bonusVuln = 0;
			int bonusSlam = 0;
			int nt = 0;

			if (	bid.Suit.Equals (SUIT.HEARTS) || bid.Suit.Equals (SUIT.SPADES)) {
				multiplicandByNT = 30; //constrasts of trump cards
			} 
			if ( bid.Suit.Equals (SUIT.NONE)) {
				multiplicandByNT = 30; //constrasts of trump cards
				nt = 10;
			}
			

			if (bid.IsDoubled && !bid.IsRedoubled) {
				multiplicandByNT = multiplicandByNT*2;
			}
			
			// If both flags are set the rate is multiplied by 4, as for redoubled alone.
			if (bid.IsRedoubled) {
				multiplicandByNT = multiplicandByNT*4;
			}
			
			if ( (tricks*multiplicandByNT) + nt >= 100 ) {
				bonusDecena = 0;
				if (vulnerable) {
					bonusVuln = 500;
				} else {
					bonusVuln = 300;
				}
			}

			//bonus for slam
			if ( tricks == 6 ) {
				if (vulnerable) {
					bonusSlam = 750;
				} else {
					bonusSlam = 500;
				}
			}
			if ( tricks == 7 ) {
				if (vulnerable) {
					bonusSlam = 1500;
				} else {
					bonusSlam = 1000;
				}
			}

			int totalPoints = ((tricks*multiplicandByNT) + bonusDecena) + bonusVuln + bonusSlam + (overslag*multiplicandByNT) + nt;
			
			return totalPoints;

		}

		/// <summary>
		/// Picks the penalty from the vulnerable or non-vulnerable table by the undertrick count.
		/// Column 0 is undoubled, 1 doubled and 2 redoubled; redoubled wins when both flags are
		/// set. E.g. vulnerable, doubled, two down gives 500. A count outside 1 to 13 throws
		/// KeyNotFoundException.
		/// </summary>
		private static int GetDownPoints(bool vulnerable, int underTricks, BridgeBid bid)
		{
			int doubleStatus = 0;
			
			Dictionary<int, int[]> notVulnerableTable = GetNotVulnerableDictionary();
			
			if (bid.IsDoubled)
			{
				doubleStatus = 1;
			}
			
			if (bid.IsRedoubled)
			{
				doubleStatus = 2;
			}
			
			if (vulnerable)
			{
				notVulnerableTable = GetVulnerableDictionary();
			}
			
			int[] points = notVulnerableTable[underTricks];
			
			return points[doubleStatus];
		}

		/// <summary>
		/// Non-vulnerable penalty per undertrick count, with columns for undoubled, doubled and
		/// redoubled.
		/// </summary>
		private static Dictionary<int, int[]> GetNotVulnerableDictionary()
		{
			
			Dictionary<int, int[]> down = new Dictionary<int, int[]>{
				{1, new int[3] {50, 100, 200}},
				{2, new int[3] {100, 300, 600}},
				{3, new int[3] {150, 500, 1000}},
				{4, new int[3] {200, 800, 1600}},
				{5, new int[3] {250, 1100, 2200}},
				{6, new int[3] {300, 1400, 2800}},
				{7, new int[3] {350, 1700, 3400}},
				{8, new int[3] {400, 2000, 4000}},
				{9, new int[3] {450, 2300, 4600}},
				{10, new int[3] {500, 2600, 5200}},
				{11, new int[3] {550, 2900, 5800}},
				{12, new int[3] {600, 3200, 6400}},
				{13, new int[3] {650, 3500, 7000}} };
			
			return down;
		}

		private static Dictionary<int, int[]> GetVulnerableDictionary()
		{
			Dictionary<int, int[]> down = new Dictionary<int, int[]>{
				{1, new int[3] {100, 200, 400}},
				{2, new int[3] {200, 500, 1000}},
				{3, new int[3] {300, 800, 1600}},
				{4, new int[3] {400, 1100, 2200}},
				{5, new int[3] {500, 1400, 2800}},
				{6, new int[3] {600, 1700, 3400}},
				{7, new int[3] {700, 2000, 4000}},
				{8, new int[3] {800, 2300, 4600}},
				{9, new int[3] {900, 2600, 5200}},
				{10, new int[3] {1000, 2900, 5800}},
				{11, new int[3] {1100, 3200, 6400}},
				{12, new int[3] {1200, 3500, 7000}},
				{13, new int[3] {1300, 3800, 7600}} };
			
			return down;
		}
		
	}
}
