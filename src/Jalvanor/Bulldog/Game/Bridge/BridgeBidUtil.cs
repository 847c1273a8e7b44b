/*
 * Static helpers for the bidding phase of bridge. Most of them take the ordered list of calls made
 * so far and tell calls apart by their exact runtime type, BridgePass or BridgeBid. Two checks
 * decide whether the auction has ended. HighestBid finds the contract bid, and DetermineLeader
 * combines that result with the manager's player and team lookups to pick a player from the
 * winning side. The rank and suit converters map suits onto 0 to 4, with no-trump highest. No
 * state is kept between calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject.Classic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.Bridge.View;
using JalvaNor.Cobra.Game.Model;


namespace JalvaNor.Bulldog.Game.Bridge {
	public class BridgeBidUtil {

		/// <summary>
		/// Returns true once the auction is over. With exactly four calls, that means three or more
		/// passes and a real bid as the first call. With more calls, that means not all passes and
		/// at least three passes after the last non-pass call. E.g. [1H, Pass, Pass, Pass] ends the
		/// auction, but [Pass, 1H, Pass, Pass] does not, because the first call is a pass.
		/// </summary>
		public static bool CheckEndBidRound(List<IBridgeBid> choosenBids){
			
			int passCounter = 0;
			
			if( choosenBids.Count < 4 ){
				return false;
			}
			
			// Four passes also land here and give false, because the first call is not a bid.
			if( choosenBids.Count == 4 ){
				if( choosenBids.FindAll(b => b.GetType().Equals(typeof(BridgePass))).Count > 2 ){
					if( choosenBids.First().GetType().Equals(typeof(BridgeBid)) ){
						return true;
					}else{
						return false;
					}
				}else{
					return false;
				}
			}
			
			if( choosenBids.Count > 4 ){
				
				List<IBridgeBid> passes = choosenBids.FindAll(b => b.GetType().Equals( typeof( BridgePass ) ));
				// An auction made only of passes never ends here, however long it is.
				if( passes.Count == choosenBids.Count ){
					return false;
				}
				
				foreach( IBridgeBid bid in choosenBids ){
					if( bid.GetType().Equals(typeof(BridgePass) ) ){
						passCounter++;
					}else{
						// Any non-pass resets the run, so only the passes after the last bid count.
						passCounter = 0;
					}
				}
				
				return passCounter >= 3;
			}
			return false;
		}

		/// <summary>
		/// Alternative end test: true when the last three calls are all passes and at least one
		/// call in the whole list is not a pass. E.g. [1H, Pass, Pass, Pass] gives true, and [Pass,
		/// Pass, Pass, Pass] gives false.
		/// </summary>
		public static bool CheckEndBidRound2(List<IBridgeBid> choosenBids){

			if( choosenBids.Count < 4 ){
				return false;
			}

			List<IBridgeBid> passes = choosenBids.FindAll(b => b.GetType().Equals( typeof( BridgePass ) ));

			// Skip/Take yields the last three calls; the count check above guarantees at least
			// four calls, so this is always three.
			var lastThree = choosenBids.Skip(Math.Max(0, choosenBids.Count()-3)).Take(3);
			DebugConsole.Log ("BridgeUtil :: CheckEndBidRound2 : lastThree : " + lastThree.Count());

			var passBids = lastThree.ToList().FindAll (b => b.GetType().Equals (typeof(BridgePass)));
			DebugConsole.Log ("BridgeUtil :: CheckEndBidRound2 : passBids : " + passBids.Count);

			if(passBids.Count == 3 && passes.Count != choosenBids.Count) {
				return true;
			}
				
			return false;
		}

		/// <summary>
		/// Returns the highest real bid: the higher Trick level wins, and on an equal level the
		/// larger ButtonValue wins; an exact tie keeps the earlier bid. Passes and any other call
		/// types are ignored, so a list with no BridgeBid returns null.
		/// </summary>
		public static BridgeBid HighestBid(List<IBridgeBid> choosenList){

			BridgeBid tempBid = null;

			foreach(IBridgeBid bridgeBid in choosenList) {
				if( bridgeBid.GetType().Equals( typeof( BridgeBid ) ) ) {
					if( tempBid == null ) {
						tempBid = (BridgeBid)bridgeBid;
					} else if( tempBid.Trick < ((BridgeBid)bridgeBid).Trick ) {
						tempBid = (BridgeBid)bridgeBid;
					} else if( tempBid.Trick == ((BridgeBid)bridgeBid).Trick && tempBid.ButtonValue < ((BridgeBid)bridgeBid).ButtonValue ) {
						tempBid = (BridgeBid)bridgeBid;
					}
				}
			}

			return tempBid;
		}

		/// <summary>
		/// Starts from the highest bidder, then scans the calls in order. It takes the player of
		/// the lowest-level bid in the contract suit made by a member of the highest bidder's team;
		/// an equal level keeps the earlier bid. E.g. with North 1H and South 3H as the highest
		/// bid, North's 1H sets tricks to 1, South's 3 is not lower, so North is returned.
		/// </summary>
		public static CobraPlayer DetermineLeader(List<IBridgeBid> choosenBids, BridgeBid highestBid, ClassicCardGameManager ccgManager){

			CobraPlayer winner = ccgManager.GetPlayerById(highestBid.Player.Id());
			Team team = ccgManager.GetTeamByPlayer(highestBid.Player);

			// Starting ceiling: only bids with a level below it can replace the starting winner.
			int tricks = 9;

			foreach(IBridgeBid bridgeBid in choosenBids) {
				if( bridgeBid.GetType().Equals( typeof( BridgeBid ) ) 
					&& ((BridgeBid)bridgeBid).Suit.Equals(highestBid.Suit)
					&& ccgManager.PlayerIsPartOfTeam(bridgeBid.Player, team)
					&& ((BridgeBid)bridgeBid).Trick < tricks){
					DebugConsole.Log( "BridgeUtil :: DetermineLeader : " + ((BridgeBid)bridgeBid).ButtonArgs[0] + " "+((BridgeBid)bridgeBid).ButtonArgs[1] );
					winner = bridgeBid.Player;
						tricks = ((BridgeBid)bridgeBid).Trick;
				}

			}

			return winner;

		}
		
		
		/// <summary>
		/// Collects the real bids whose Suit equals the given suit, in call order.
		/// </summary>
		private static List<BridgeBid> GetListOfBidsWithSameSuit(List<IBridgeBid> choosenBids, SUIT suit){
			List<BridgeBid> lstBids = new List<BridgeBid>();
			                                        
			foreach(IBridgeBid b in choosenBids )
				if(b.GetType().Equals(typeof(BridgeBid)) && ((BridgeBid)b).Suit.Equals(suit)){
					lstBids.Add((BridgeBid)b);
				}
			                                                                                                              
			return lstBids;

		}

		/// <summary>
		/// Orders the suits clubs &lt; diamonds &lt; hearts &lt; spades &lt; no-trump (NONE); any
		/// other value gives -1.
		/// </summary>
		public static int GetRankFromSuit( SUIT suit ){
			int rank = -1;
			
			switch( suit ){
				
			case SUIT.CLUBS :		rank = 0;
				break;
			case SUIT.DIAMONDS :	rank = 1;
				break;
			case SUIT.HEARTS :		rank = 2;
				break;
			case SUIT.SPADES : 		rank = 3;
				break;
			case SUIT.NONE :		rank = 4;
				break;
			default :				rank = -1;
				break;
			}
			
			return rank;
		}

		/// <summary>
		/// Inverse of GetRankFromSuit for 0 to 4. Any other rank, including -1, falls back to
		/// CLUBS.
		/// </summary>
		public static SUIT GetSuitFromRank(int rank ){
			SUIT suit;
			
			switch (rank) {
			case 0 : suit = SUIT.CLUBS;
				break;
			case 1 : suit = SUIT.DIAMONDS;
				break;
			case 2 : suit = SUIT.HEARTS;
				break;
			case 3 : suit = SUIT.SPADES;
				break;
			case 4 : suit = SUIT.NONE;
				break;
			default : suit = SUIT.CLUBS;
				break;
			}
			
			return suit;
		}
			

	}
}
