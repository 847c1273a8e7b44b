/*
 * Chooses a computer player's bid in the Kleurenwiezen auction from the cards in that player's
 * "hand" region and the auction state held by the BidWrapper. GetBidForPlayer is the entry point.
 * It scores the hand with several heuristic ratings, compares the scores with fixed thresholds,
 * and returns a new Bid, the player's previous bid, or Pass. Each rating adds per-suit scores over
 * all four suits, then adds adjustments for one candidate suit, and returns the best suit with its
 * score. GetMinimumTricks asks the BidWrapper which trick counts are allowed and raises the count
 * until one is accepted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Collections;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.AI
{
    public class KleurenwiezenBiddingAI
	{
		/// <summary>
		/// Auction state: the highest bid, each player's previous bid, the number of open players,
		/// the current phase and whether a bid is allowed.
		/// </summary>
		private BidWrapper bids;
		/// <summary>
		/// Supplies each player's "hand" region, which is the only input the ratings read.
		/// </summary>
		private CardGameManager ccgManager;

		public KleurenwiezenBiddingAI(BidWrapper bids, CardGameManager ccgManager)
		{
			this.bids = bids;
			this.ccgManager = ccgManager;
		}

		/// <summary>
		/// A non-null previous bid means the player is answering again, so that branch always
		/// returns before the first-bid logic below it runs.
		/// </summary>
		public Bid GetBidForPlayer(CobraPlayer p)
		{
			Bid highestBid = this.bids.HighestBid;
			Bid bid = this.bids.GetBid(p);
			Debug.Log("GetBidForPlayer: " + p.Name() + ", highest bid: " + highestBid + ", prev bid: " + bid);
			if (bid != null)
			{
				// Relies on the Bid.Type ordering: GrandMisere and every type declared after it
				// end the player's participation with a Pass.
				if (highestBid.type >= Bid.Type.GrandMisere)
					return new Bid(Bid.Type.Pass);
				// Because && binds tighter than ||, this reads as (an AskAccept that is not a
				// partner's) or a Solo. A rating below 24 keeps the previous bid unchanged. A
				// rating of 24 or more with no acceptable trick count falls through to Pass.
				if (bid.type == Bid.Type.AskAccept && !bid.isPartner || bid.type == Bid.Type.Solo)
				{
					KeyValuePair<int, SUIT> soloRating = this.GetSoloRating(p);
					if (soloRating.Key >= 24)
					{
						int tricks = 6;
						// The lowest allowed count is accepted at 6 tricks, at 7 only with a
						// rating of 29 or more, and at 8 only with 33 or more. For example, a
						// rating of 30 whose lowest allowed count is 8 gives Pass.
						if (this.GetMinimumTricks(p, Bid.Type.Solo, soloRating.Value, ref tricks) && (tricks <= 6 || tricks <= 7 && soloRating.Key >= 29 || tricks <= 8 && soloRating.Key >= 33))
							return new Bid(Bid.Type.Solo, soloRating.Value, tricks);
					}
					else
						return bid;
				}
				else if (bid.type == Bid.Type.AskAccept)
				{
					// A partner's answer starts at 9 tricks and needs a higher rating for each
					// extra trick: 10 needs 14, 11 needs 16, 12 needs 22 and 13 needs 30.
					int goAlongRating = this.GetGoAlongRating(p, bid.suit);
					if (goAlongRating >= 12)
					{
						int tricks = 9;
						if (this.GetMinimumTricks(p, Bid.Type.AskAccept, bid.suit, ref tricks) && (tricks <= 9 || tricks <= 10 && goAlongRating >= 14 || tricks <= 11 && goAlongRating >= 16 || tricks <= 12 && goAlongRating >= 22 || tricks <= 13 && goAlongRating >= 30))
							return new Bid(Bid.Type.AskAccept, bid.suit, tricks, true);
					}
				}
				return new Bid(Bid.Type.Pass);
			}
			// The key is an estimate of tricks won, computed as 13 minus the expected losers. It
			// can fall below zero.
			KeyValuePair<int, SUIT> keyValuePair = this.GetAbondanceAndSlamRating(p);
			Debug.Log("Abondance and slam rating: tricks: " + keyValuePair.Key + ", suit: " + keyValuePair.Value);
			// With no real bid yet, an estimate of 13 gives a grand slam, 12 a small slam, and 9
			// to 11 an abondance. Otherwise an ask rating of 13 or more opens the asking. On the
			// first bid the player waits, and every other case ends in Pass.
			if (highestBid == null || highestBid.type == Bid.Type.Pass)
			{
				if (keyValuePair.Key == 13)
					return new Bid(Bid.Type.GrandSlam, keyValuePair.Value, 13);
				if (keyValuePair.Key == 12)
					return new Bid(Bid.Type.SmallSlam, keyValuePair.Value, 12);
				if (keyValuePair.Key >= 9)
					return new Bid(Bid.Type.Abondance, keyValuePair.Value, keyValuePair.Key);
				keyValuePair = this.GetAskRating(p);
				Debug.Log("AskAccept rating: tricks: " + keyValuePair.Key + ", suit: " + keyValuePair.Value);
				if (keyValuePair.Key >= 13)
					return this.ContinueAskAccept(p, keyValuePair);
				if (this.bids.IsFirstBid)
					return new Bid(Bid.Type.Wait);
			}
			else if (highestBid.type != Bid.Type.GrandSlam)
			{
				// Only an estimate of 13 makes this grand slam bid. It outbids the current highest
				// bid only when its suit value is greater.
				Bid pair2 = new Bid(Bid.Type.GrandSlam, keyValuePair.Value, keyValuePair.Key);
				if (keyValuePair.Key == 13 && highestBid.GetSuitValue() < pair2.GetSuitValue())
					return pair2;
				// Once an abondance leads, no further abondance is tried. Any estimate of 9 or
				// more otherwise returns an abondance for that many tricks.
				if (highestBid.type != Bid.Type.Abondance)
				{
					Bid abondancePair = new Bid(Bid.Type.Abondance, keyValuePair.Value, keyValuePair.Key);
					if (keyValuePair.Key >= 9)
						return abondancePair;
					// No partner answer or asking is made over a misère or piccolo type. Over a
					// suit bid, a go-along rating of 10 or more joins in that suit as partner for
					// 8 tricks.
					if (highestBid.type != Bid.Type.GrandMisere && highestBid.type != Bid.Type.OpenMisere && highestBid.type != Bid.Type.Piccolo && highestBid.type != Bid.Type.SmallMisere)
					{
						int goAlongRating = this.GetGoAlongRating(p, highestBid.suit);
						Debug.Log("GoAlongRating: " + goAlongRating);
						if (goAlongRating >= 10)
							return new Bid(Bid.Type.AskAccept, highestBid.suit, 8, true);
						keyValuePair = this.GetAskRating(p);
						if (keyValuePair.Key >= 13)
							return this.ContinueAskAccept(p, keyValuePair);
					}
				}
			}

			return new Bid(Bid.Type.Pass);
		}
		
		/// <summary>
		/// Executed when asking with 13 tricks was rated possible.
		/// </summary>
		/// <returns>The accept.</returns>
		/// <param name="player">Player.</param>
		/// <param name="rating">Rating.</param>
		private Bid ContinueAskAccept(CobraPlayer player, KeyValuePair<int, SUIT> rating)
		{	
			if(bids.CountOpenPlayers() < 2) // others have all already passed, attempt solo
			{
				// Solo uses the same rating and trick thresholds as GetBidForPlayer.
				var soloRating = GetSoloRating(player);
				if(soloRating.Key >= 24)
				{
					int tricks = 6;
					if (GetMinimumTricks(player, Bid.Type.Solo, soloRating.Value, ref tricks))
					{
						if (tricks <= 6 || (tricks <= 7 && soloRating.Key >= 29) || (tricks <= 8 && soloRating.Key >= 33))
							return new Bid(Bid.Type.Solo, soloRating.Value, tricks);
					}
				}
			}
			else // others remain in game
			{
				// Opens the asking for 8 tricks in the suit chosen by the ask rating.
				return new Bid(Bid.Type.AskAccept, rating.Value, 8);
			}
			
			// Reached when the solo rating is under 24 or no allowed trick count meets its
			// threshold.
			return new Bid(Bid.Type.Pass);
		}

		private int GetGoAlongRating(CobraPlayer player, SUIT suit)
		{
			List<IRegionObject> roList = ccgManager.GetRegion(player, "hand").GetRegionObjectList();
			// Cards of the suit being joined. Each rank bonus below counts them again, on top of
			// the per-suit sums.
			List<IRegionObject> suitCards = Utils.GetCardsOfSuit(roList, suit);
			int score = 0;
			score += GetGoAlongScoreForSuit(roList, SUIT.HEARTS);
			score += GetGoAlongScoreForSuit(roList, SUIT.DIAMONDS);
			score += GetGoAlongScoreForSuit(roList, SUIT.SPADES);
			score += GetGoAlongScoreForSuit(roList, SUIT.CLUBS);

			// Add/subtract weight by number of cards
			int suitSize = Utils.CountCardsOfSuit(roList, suit);
			if(suitSize > 3) { score += (suitSize-3) * 4; }
			if(suitSize < 3) { score -= (3-suitSize) * 4; }

			// Lone A and K are weighted
			if(Utils.CountCardsOfRank(suitCards, 1) == 1) { score += 1; }
			if(Utils.CountCardsOfRank(suitCards, 13) == 1) { score += 1; }
			// Queen and Knight
			if(suitCards.Count >= 5)
			{
				// With 5 or more cards in the suit, holding any card of ranks 11 to 14 adds 2
				// once, not once per card.
				if(Utils.CountCardsOfRank(suitCards, 11) > 0 || 
				   Utils.CountCardsOfRank(suitCards, 12) > 0 || 
				   Utils.CountCardsOfRank(suitCards, 13) > 0 || 
				   Utils.CountCardsOfRank(suitCards, 14) > 0)
				{
					score += 2;
				}
			}

			return score;
		}

		/// <summary>
		/// A rank 1 card adds 4, a rank 13 card with at least one companion adds 3, a void adds 3
		/// and a singleton adds 2. For example, a singleton rank 1 card scores 4 + 2 = 6.
		/// </summary>
		private int GetGoAlongScoreForSuit(List<IRegionObject> playerCards, SUIT s)
		{
			int score = 0;
			List<IRegionObject> suitCards = Utils.GetCardsOfSuit(playerCards, s);
			if(Utils.CountCardsOfRank(suitCards, 1) == 1) { score += 4; }
			if(Utils.CountCardsOfRank(suitCards, 13) == 1 && suitCards.Count >= 2) { score += 3; }
			int suitSize = Utils.CountCardsOfSuit(playerCards, s);
			if(suitSize == 0) { score += 3; }
			else if(suitSize == 1) { score += 2; }
			return score;
		}

		/// <summary>
		/// Shares its computation with the ask rating and differs only in the rank bonuses for the
		/// chosen suit.
		/// </summary>
		public KeyValuePair<int, SUIT> GetTroelRating(CobraPlayer player)
		{
			return GetAskOrTroelRating(player, true);
		}

		private KeyValuePair<int, SUIT> GetAskRating(CobraPlayer player)
		{
			return GetAskOrTroelRating(player, false);
		}

		/// <summary>
		/// The four-suit sum does not depend on the candidate suit; only the adjustments do. A
		/// strictly greater total replaces the best, so ties keep the earlier enum value. If no
		/// total exceeds 0, the result is (0, NONE).
		/// </summary>
		private KeyValuePair<int, SUIT> GetAskOrTroelRating(CobraPlayer player, bool troel)
		{
			List<IRegionObject> playerCards = ccgManager.GetRegion(player, "hand").GetRegionObjectList();
			IEnumerable suits = Enum.GetValues(typeof(SUIT)).Cast<SUIT>();
			IEnumerator suitsEnum = suits.GetEnumerator();
			int highest = 0;
			SUIT highestSuit = SUIT.NONE;
			while(suitsEnum.MoveNext())
			{
				SUIT s = (SUIT)suitsEnum.Current;
				if(s != SUIT.NONE)
				{
					int rating = 0;
					rating += GetAskAcceptScoreForSuit(playerCards, SUIT.HEARTS);
					rating += GetAskAcceptScoreForSuit(playerCards, SUIT.DIAMONDS);
					rating += GetAskAcceptScoreForSuit(playerCards, SUIT.SPADES);
					rating += GetAskAcceptScoreForSuit(playerCards, SUIT.CLUBS);
					List<IRegionObject> suitCards = Utils.GetCardsOfSuit(playerCards, s);
					// Lengths 4 and 5 leave the rating unchanged. The penalty counts from 5, so 3
					// cards subtract 4, while 7 cards add 4.
					int suitSize = suitCards.Count;
					// Extra cards of the suit are weighted
					if(suitSize > 5) { rating += (suitSize-5) * 2; }
					// Lack of cards of the main suit is penalized
					if(suitSize < 4) { rating -= (5-suitSize) * 2; }

					if(!troel)
					{
						// An ask loses 1 when the suit holds neither rank 1 nor rank 13.
						if(Utils.CountCardsOfSuitAndRank(playerCards, s, 1) == 0 && 
						   Utils.CountCardsOfRank(suitCards, 13) == 0)
						{
							rating -= 1;
						}
					}
					else
					{
						// A troel gains 1 for rank 13, and 1 more when rank 12 is also held.
						if(Utils.CountCardsOfRank(suitCards, 13) == 1) { rating += 1; }
						if(Utils.CountCardsOfRank(suitCards, 13) == 1 && 
						   Utils.CountCardsOfRank(suitCards, 12) == 1) 
						{ 
							rating += 1; 
						}
					}

					if(rating > highest)
					{
						highest = rating;
						highestSuit = s;
					}
				}
			}
			return new KeyValuePair<int, SUIT>(highest, highestSuit);
		}

		/// <summary>
		/// Each rank bonus needs enough cards to guard it: rank 13 needs 2, rank 12 needs 3 and
		/// rank 11 needs 4. For example, ranks 1, 13, 12 and 11 alone in a suit score 4+3+2+1 = 10,
		/// with no shortness bonus.
		/// </summary>
		private int GetAskAcceptScoreForSuit(List<IRegionObject> playerCards, SUIT s)
		{
			int score = 0;
			List<IRegionObject> suitCards = Utils.GetCardsOfSuit(playerCards, s);
			if(Utils.CountCardsOfRank(suitCards, 1) == 1) { score += 4; }
			if(Utils.CountCardsOfRank(suitCards, 13) == 1 && suitCards.Count >= 2) { score += 3; }
			if(Utils.CountCardsOfRank(suitCards, 12) == 1 && suitCards.Count >= 3) { score += 2; }
			if(Utils.CountCardsOfRank(suitCards, 11) == 1 && suitCards.Count >= 4) { score += 1; }
			int suitSize = Utils.CountCardsOfSuit(playerCards, s);
			if(suitSize == 0) { score += 3; }
			else if(suitSize == 1) { score += 2; }
			else if(suitSize == 2) { score += 1; }
			return score;
		}

		/// <summary>
		/// Weighted more heavily than the ask rating: each card of length counts 4. The chosen
		/// suit's rank bonuses apply at any length and add to the per-suit scores, which may
		/// already count the same cards.
		/// </summary>
		private KeyValuePair<int, SUIT> GetSoloRating(CobraPlayer player)
		{
			List<IRegionObject> playerCards = ccgManager.GetRegion(player, "hand").GetRegionObjectList();
			IEnumerable suits = Enum.GetValues(typeof(SUIT)).Cast<SUIT>();
			IEnumerator suitsEnum = suits.GetEnumerator();
			int highest = 0;
			SUIT highestSuit = SUIT.NONE;
			while(suitsEnum.MoveNext())
			{
				SUIT s = (SUIT)suitsEnum.Current;
				if(s != SUIT.NONE)
				{
					int rating = 0;
					rating += GetSoloScoreForSuit(playerCards, SUIT.HEARTS);
					rating += GetSoloScoreForSuit(playerCards, SUIT.DIAMONDS);
					rating += GetSoloScoreForSuit(playerCards, SUIT.SPADES);
					rating += GetSoloScoreForSuit(playerCards, SUIT.CLUBS);
					List<IRegionObject> suitCards = Utils.GetCardsOfSuit(playerCards, s);
					int suitSize = suitCards.Count;
					// Extra cards of the main suit are weighted
					if(suitSize > 5) { rating += (suitSize-5) * 4; }
					// Lack of cards of the main suit is penalized
					if(suitSize < 4) { rating -= (5-suitSize) * 4; }
					if(Utils.CountCardsOfRank(suitCards, 1) == 1) { rating += 4; }
					if(Utils.CountCardsOfRank(suitCards, 13) == 1) { rating += 3; }
					if(Utils.CountCardsOfRank(suitCards, 12) == 1) { rating += 2; }
					if(Utils.CountCardsOfRank(suitCards, 11) == 1) { rating += 1; }

					if(rating > highest)
					{
						highest = rating;
						highestSuit = s;
					}
				}
			}
			return new KeyValuePair<int, SUIT>(highest, highestSuit);
		}

		/// <summary>
		/// Differs from the ask score only in shortness: a void adds 4, a singleton adds 3 and a
		/// doubleton adds 1.
		/// </summary>
		private int GetSoloScoreForSuit(List<IRegionObject> playerCards, SUIT s)
		{
			int score = 0;
			List<IRegionObject> suitCards = Utils.GetCardsOfSuit(playerCards, s);
			if(Utils.CountCardsOfRank(suitCards, 1) == 1) { score += 4; }
			if(Utils.CountCardsOfRank(suitCards, 13) == 1 && suitCards.Count >= 2) { score += 3; }
			if(Utils.CountCardsOfRank(suitCards, 12) == 1 && suitCards.Count >= 3) { score += 2; }
			if(Utils.CountCardsOfRank(suitCards, 11) == 1 && suitCards.Count >= 4) { score += 1; }
			int suitSize = Utils.CountCardsOfSuit(playerCards, s);
			if(suitSize == 0) { score += 4; }
			else if(suitSize == 1) { score += 3; }
			else if(suitSize == 2) { score += 1; }
			return score;
		}

		/// <summary>
		/// Adds up expected lost tricks suit by suit. The main suit is the longest one, and the
		/// first in enum order wins a tie.
		/// </summary>
		private KeyValuePair<int, SUIT> GetAbondanceAndSlamRating(CobraPlayer p)
		{
			List<IRegionObject> playerCards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

			IEnumerable suits = Enum.GetValues(typeof(SUIT)).Cast<SUIT>();
			IEnumerator suitsEnum = suits.GetEnumerator();
			int tricks = 0;
			int suitSize = 0;
			SUIT mainSuit = SUIT.NONE;
			while(suitsEnum.MoveNext())
			{
				SUIT s = (SUIT)suitsEnum.Current;
				if(s != SUIT.NONE)
				{
					List<IRegionObject> suitCards = Utils.GetCardsOfSuit(playerCards, s);
					int size = suitCards.Count;
					if(suitSize < size)
					{
						suitSize = size;
						mainSuit = s;
					}

					// A singleton costs one trick unless its rank is 1.
					if(size == 1 && Utils.GetRank(suitCards[0]) != 1)
					{
						tricks += 1;
					}
					else if(size == 2)
					{
						int first = Utils.GetRank(suitCards[0]);
						int second = Utils.GetRank(suitCards[1]);
						
						// Ranks summing to 25 mean ranks 12 and 13, which cost 1. A doubleton with
						// rank 1 costs 1 unless rank 13 is also held. Any other pair costs 2.
						if(first != 1 && second != 1 && first + second != 25) { tricks += 2; }
						if(first == 1 || second == 1)
						{
							if(first != 13 && second != 13)
							{
								tricks += 1;
							}
						}
						if(first + second == 25) { tricks += 1; }
					}
					else if(size == 3)
					{
						int first = Utils.GetRank(suitCards[0]);
						int second = Utils.GetRank(suitCards[1]);
						int third = Utils.GetRank(suitCards[2]);
						
						// The rules below overlap and all add up. For example, ranks 1, 12 and 5
						// cost 2 here and 3 at the last rule, 5 in total.
						if((first == 1 || second == 1 || third == 1) && (first == 12 || second == 12 || third == 12))
							{ if(first <= 10 || second <= 10 || third <= 10) { tricks += 2; } }
						
						if((first == 1 || second == 1 || third == 1) && (first == 13 || second == 13 || third == 13))
							{ if(first <= 11 || second <= 11 || third <= 11) { tricks += 1; } }
						if((first == 13 || second == 13 || third == 13) && (first <= 10 || second <= 10 || third <= 10))
							{ if(first <= 9 || second <= 9 || third <= 9) { tricks += 3; } }
						if((first == 13 || second == 13 || third == 13) && (first == 11 || second == 11 || third == 11))
							{ if(first <= 10 || second <= 10 || third <= 10) { tricks += 2; } }
						if((first == 13 || second == 13 || third == 13) && (first == 12 || second == 12 || third == 12)
						   && (first == 11 || second == 11 || third == 11))
							{ tricks += 1; }
						if((first == 12 || second == 12 || third == 12) && (first == 11 || second == 11 || third == 11))
							{ if(first <= 10 || second <= 10 || third <= 10) { tricks += 3; } }
						
						if(first <= 11 || second <= 11 || third <= 11) { tricks += 3; }
					}
					else if(size >= 4 && size <= 6)
					{
						// One trick is lost for each missing rank among 1, 13, 12 and 11. One more
						// is lost when the highest card is rank 11, or, with exactly 4 cards, when
						// it is rank 12.
						if(Utils.CountCardsOfRank(suitCards, 1) == 0) { tricks += 1; }
						if(Utils.CountCardsOfRank(suitCards, 13) == 0) { tricks += 1; }
						if(Utils.CountCardsOfRank(suitCards, 12) == 0) { tricks += 1; }
						if(Utils.CountCardsOfRank(suitCards, 11) == 0) { tricks += 1; }
						if(Utils.GetRankOfHighestCard(suitCards) == 11) { tricks += 1; }
						if(size == 4 && Utils.GetRankOfHighestCard(suitCards) == 12) { tricks += 1; }
					}
					else
					{
						// An empty suit also reaches this branch. Missing rank 1 and missing rank
						// 13 each cost a trick, and 7 or 8 cards without rank 12 cost one more.
						if(Utils.CountCardsOfRank(suitCards, 1) == 0) { tricks += 1; }
						if(Utils.CountCardsOfRank(suitCards, 13) == 0) { tricks += 1; }
						if(size == 7 || size == 8) { if(Utils.CountCardsOfRank(suitCards, 12) == 0) { tricks += 1; } }
					}
				}
			}
			return new KeyValuePair<int, SUIT>(13 - tricks, mainSuit);
		}

		/// <summary>
		/// Outside the Bidding phase the count is never raised. The cap is 13 for AskAccept and 8
		/// for Solo, and other types keep a cap of 0. The final count is written back even when no
		/// count is allowed. For example, a solo starting at 6 with 6 and 7 refused ends at 8 and
		/// returns true.
		/// </summary>
		private bool GetMinimumTricks(CobraPlayer player, Bid.Type bidType, SUIT suit, ref int tricks)
		{
			Bid minBid = new Bid(bidType, suit, tricks);
			bool possible = bids.IsBidPossible(player, minBid);
			if (!possible && bids.CurrentPhase == BidWrapper.Phase.Bidding)
			{
				int maxTricks = 0;
				switch (bidType)
				{
				case Bid.Type.AskAccept:
					maxTricks = 13;
					break;
				case Bid.Type.Solo:
					maxTricks = 8;
					break;
				}

				while(minBid.tricks < maxTricks && !possible)
				{
					minBid.tricks++;
					possible = bids.IsBidPossible(player, minBid);
				}
			}
			tricks = minBid.tricks;
			return possible;
		}
	}
}
