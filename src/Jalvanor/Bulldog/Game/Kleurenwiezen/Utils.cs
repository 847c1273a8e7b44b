/*
 * Static card-game helpers for a trick-taking game, shared by the AI and the table logic. Most
 * methods filter, count or sort IRegionObject cards by reading their ClassicCard data (Suit, Rank,
 * InternalValue), and the suit-choosing helpers feed a suit into GetLowestCardOfSuit or
 * GetHighestCardOfSuit. Methods that touch players, regions or bids go through the static Core
 * field, so Core must be assigned before any of them run. GetValidCards holds the play rules that
 * CanPlayCard, GetPossibleCardsToPlay and EnableCardsPlaying build on; the last few methods are
 * iTween animation wrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Cobra.Core.Model;
using UnityEngine;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Bulldog.Game.Kleurenwiezen;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen
{
	public static class Utils
	{
		/// <summary>
		/// Shared game instance read by every method that reaches the manager, regions or bids; a
		/// null value makes those calls throw.
		/// </summary>
		public static KleurenwiezenGame Core;
		/// <summary>
		/// Optional callback run when card playing is enabled, so the UI can mark which hand cards
		/// are legal; left null it is skipped.
		/// </summary>
		public static Action AdjustPossibleCardsToPlay;

		/// <summary>
		/// Leads from the shortest non-trump suit, judged by the trump recorded on the AI (pTroef).
		/// </summary>
		public static IRegionObject GetLowestCardOfNotTrumpSuits(List<IRegionObject> playerCards, KleurenwiezenAI ai)
		{
			return GetLowestCardOfSuitsMin(playerCards, GetNoTrumpSuits(ai));
		}

		/// <summary>
		/// Picks the suit with the fewest cards held, ignoring suits with none, and returns its
		/// lowest card. Ties keep the earlier suit in the given list because the test is strict;
		/// e.g. clubs 3, hearts 1, spades 1 picks hearts. Returns null when no listed suit is held.
		/// </summary>
		public static IRegionObject GetLowestCardOfSuitsMin(List<IRegionObject> playerCards, List<SUIT> suits)
		{
			int minValue = Int32.MaxValue;
			SUIT minSuit = SUIT.NONE;
			foreach(SUIT suit in suits)
			{
				int count = CountCardsOfSuit(playerCards, suit);
				if (count <= 0)
					continue;
				if (count < minValue)
				{
					minValue = count;
					minSuit = suit;
				}
			}

			if (minSuit == SUIT.NONE)
				return null;

			return GetLowestCardOfSuit(playerCards, minSuit);
		}

		/// <summary>
		/// Mirror of the Min variant: the longest suit wins. Starting maxValue at 0 already skips
		/// empty suits, so no separate zero check is needed; ties keep the earlier suit.
		/// </summary>
		public static IRegionObject GetLowestCardOfSuitsMax(List<IRegionObject> playerCards, List<SUIT> suits)
		{
			int maxValue = 0;
			SUIT maxSuit = SUIT.NONE;
			foreach(SUIT suit in suits)
			{
				int count = CountCardsOfSuit(playerCards, suit);
				if (count > maxValue)
				{
					maxValue = count;
					maxSuit = suit;
				}
			}

			if (maxSuit == SUIT.NONE)
				return null;

			return GetLowestCardOfSuit(playerCards, maxSuit);
		}

		/// <summary>
		/// Same longest-suit choice as GetLowestCardOfSuitsMax, but returns that suit's highest
		/// card.
		/// </summary>
		public static IRegionObject GetHighestCardOfSuitsMax(List<IRegionObject> playerCards, List<SUIT> suits)
		{
			int maxValue = 0;
			SUIT maxSuit = SUIT.NONE;
			foreach(SUIT suit in suits)
			{
				int count = CountCardsOfSuit(playerCards, suit);
				if (count > maxValue)
				{
					maxValue = count;
					maxSuit = suit;
				}
			}

			if (maxSuit == SUIT.NONE)
				return null;

			return GetHighestCardOfSuit(playerCards, maxSuit);
		}

		/// <summary>
		/// Same shortest-held-suit choice as GetLowestCardOfSuitsMin, but returns that suit's
		/// highest card.
		/// </summary>
		public static IRegionObject GetHighestCardOfSuitsMin(List<IRegionObject> playerCards, List<SUIT> suits)
		{
			int minValue = Int32.MaxValue;
			SUIT minSuit = SUIT.NONE;
			foreach(SUIT suit in suits)
			{
				int count = CountCardsOfSuit(playerCards, suit);
				if (count <= 0)
					continue;
				if (count < minValue)
				{
					minValue = count;
					minSuit = suit;
				}
			}

			if (minSuit == SUIT.NONE)
				return null;

			return GetHighestCardOfSuit(playerCards, minSuit);
		}

		/// <summary>
		/// Maps each listed suit to the face ranks held in it, always in the order 13, 12, 11;
		/// suits holding none are left out. A rank counts only when exactly one such card is
		/// present.
		/// </summary>
		public static Dictionary<SUIT, List<int>> GetBeeldKaarten(List<IRegionObject> cards, List<SUIT> suits)
		{
			Dictionary<SUIT, List<int>> retVal = new Dictionary<SUIT, List<int>>();
			foreach(SUIT suit in suits)
			{
				bool isKing = CountCardsOfSuitAndRank(cards, suit, 13) == 1;
				bool isQueen = CountCardsOfSuitAndRank(cards, suit, 12) == 1;
				bool isJack = CountCardsOfSuitAndRank(cards, suit, 11) == 1;

				if (isKing ||  isQueen ||  isJack)
				{
					List<int> cardsOfSuit = new List<int>();
					if (isKing)
					{
						cardsOfSuit.Add(13);
					}
					if (isQueen)
					{
						cardsOfSuit.Add(12);
					}
					if (isJack)
					{
						cardsOfSuit.Add(11);
					}
					retVal.Add(suit,cardsOfSuit);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Fixed suit order used wherever suits are scanned; the tie-breaking in the suit pickers
		/// depends on it.
		/// </summary>
		public static List<SUIT> GetAllSuits()
		{
			List<SUIT> retVal = new List<SUIT>();

			retVal.Add(SUIT.CLUBS);
			retVal.Add(SUIT.HEARTS);
			retVal.Add(SUIT.DIAMONDS);
			retVal.Add(SUIT.SPADES);

			return retVal;
		}

		/// <summary>
		/// Returns the four suits minus the AI's trump; with no matching trump all four come back
		/// in GetAllSuits order.
		/// </summary>
		public static List<SUIT> GetNoTrumpSuits(KleurenwiezenAI ai)
		{
			List<SUIT> retVal = new List<SUIT>();
			if (ai.pTroef != SUIT.CLUBS)
			{
				retVal.Add(SUIT.CLUBS);
			}
			if (ai.pTroef != SUIT.HEARTS)
			{
				retVal.Add(SUIT.HEARTS);
			}
			if (ai.pTroef != SUIT.DIAMONDS)
			{
				retVal.Add(SUIT.DIAMONDS);
			}
			if (ai.pTroef != SUIT.SPADES)
			{
				retVal.Add(SUIT.SPADES);
			}
			return retVal;
		}

		/// <summary>
		/// Lists the suits actually held, optionally including the trump suit, in the fixed suit
		/// order.
		/// </summary>
		public static List<SUIT> GetSuitsInCards(List<IRegionObject> playerCards, KleurenwiezenAI ai, bool includeTrumpSuit = false)
		{
			List<SUIT> suits = null;
			List<SUIT> retVal = new List<SUIT>();
			if (includeTrumpSuit)
			{
				suits = GetAllSuits();
			}
			else
			{
				suits = GetNoTrumpSuits(ai);
			}
			foreach(SUIT suit in suits)
			{
				if (CountCardsOfSuit(playerCards, suit) > 0)
				{
					retVal.Add(suit);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Counts how many distinct non-trump suits the hand holds, from 0 to 4.
		/// </summary>
		public static int GetNumKindOfSuitsOfNoTrump(List<IRegionObject> playerCards, KleurenwiezenAI ai)
		{
			int retVal = 0;
			List<SUIT> suits = GetNoTrumpSuits(ai);
			foreach(SUIT suit in suits)
			{
				retVal += (CountCardsOfSuit(playerCards, suit) > 0) ? 1 : 0;
			}
			return retVal;
		}

		/// <summary>
		/// True when every rank in rankList is held in the suit, checked by counting matches
		/// against the list length; an empty rankList therefore returns true.
		/// </summary>
		public static bool HasCardsOfSuit(List<IRegionObject> playerCards, List<int> rankList, SUIT suit)
		{
			int count = 0;
			foreach(IRegionObject card in playerCards)
			{
				ClassicCard cc = (ClassicCard)(card.GetData());
				if (cc.Suit == suit && rankList.Contains(cc.Rank))
				{
					count++;
				}
			}

			return (count == rankList.Count);
		}

		/// <summary>
		/// ai.pHigh maps each suit to a rank; this collects, per non-trump suit, the card of that
		/// rank when the hand holds it.
		/// </summary>
		public static List<IRegionObject> GetpHighListWithoutTrump(List<IRegionObject> playerCards, KleurenwiezenAI ai)
		{
			List<IRegionObject> retVal = new List<IRegionObject>();

			List<SUIT> suits = GetNoTrumpSuits(ai);
			foreach(SUIT suit in suits)
			{
				if (HasPHigh(playerCards, suit, ai))
				{
					retVal.Add (GetCardOfSuitAndRank(playerCards, suit, ai.pHigh[suit]));
				}
			}

			return retVal;
		}

		/// <summary>
		/// Takes the first entry returned by GetTeamMatesByPlayer and looks for a trump played by
		/// anyone who is neither that player nor p. Cards without an owner are skipped.
		/// </summary>
		public static bool OpponentHasBought(CobraPlayer p,List<IRegionObject> tableCards, SUIT trump)
		{
			CobraPlayer opponentsTeamMember = Core.CGManager.GetTeamMatesByPlayer(p)[0].Player;
			foreach(IRegionObject card in tableCards)
			{
				if (card.GetOwner() != null)
				{
					if (card.GetOwner().Id() != opponentsTeamMember.Id())
					{
						if (card.GetOwner().Id () != p.Id())
						{
							if ((card.GetData() as ClassicCard).Suit == trump)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Counterpart of OpponentHasBought: true only when the first team-mate entry has put a
		/// trump on the table.
		/// </summary>
		public static bool TeamMateHasBought(CobraPlayer p, List<IRegionObject> tableCards, SUIT trump)
		{
			CobraPlayer opponentsTeamMember = Core.CGManager.GetTeamMatesByPlayer(p)[0].Player;
			foreach(IRegionObject card in tableCards)
			{
				if (card.GetOwner() != null)
				{
					if (card.GetOwner().Id() == opponentsTeamMember.Id())
					{
						if (card.GetOwner().Id () != p.Id())
						{
							if ((card.GetData() as ClassicCard).Suit == trump)
							{
								return true;
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Gathers table cards owned by any listed team mate and keeps the one with the greatest
		/// InternalValue. Because value starts at 0 and the test is strict, a card with
		/// InternalValue 0 or less is never returned; null means none found.
		/// </summary>
		public static IRegionObject GetTeamMateCard(CobraPlayer p, List<IRegionObject> tableCards)
		{
			List<JalvaNor.Cobra.Game.Model.TeamMember> teammates = Core.CGManager.GetTeamMatesByPlayer(p);
			List<IRegionObject> cards = new List<IRegionObject>();
			foreach(JalvaNor.Cobra.Game.Model.TeamMember tm in teammates)
			{
				foreach(IRegionObject ro in tableCards)
				{
					if (ro.GetOwner() != null)
					{
						if (ro.GetOwner().Id() == tm.Player.Id())
						{
							cards.Add(ro);
						}
					}
				}
			}

			IRegionObject retVal = null;
			int value = 0;
			foreach(IRegionObject ro in cards)
			{
				int thisCardValue = (ro.GetData() as ClassicCard).InternalValue;
				if (thisCardValue > value)
				{
					retVal = ro;
					value = thisCardValue;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Relies on GetTeamMateCard returning null when no team-mate card is on the table.
		/// </summary>
		public static bool TeamMateHasPlayed(CobraPlayer p, List<IRegionObject> tableCards)
		{
			return (GetTeamMateCard(p, tableCards) != null);
		}

		/// <summary>
		/// hasTrump latches once any trump has been seen, after which only trumps may replace the
		/// current best. Before that, IsHigherCard returns false for a card of another non-trump
		/// suit, so an off-suit card never beats the first card led. The first card always starts
		/// as the best because card is null.
		/// </summary>
		public static IRegionObject GetWinningCard(List<IRegionObject> cards, SUIT trump)
		{
			IRegionObject retVal = null;
			ClassicCard card = null;
			bool hasTrump = false;
			foreach(IRegionObject c in cards)
			{
				ClassicCard cc = c.GetData() as ClassicCard;
				if (cc.Suit == trump)
					hasTrump = true;
				if (card == null || (hasTrump && (cc.Suit == trump) || (!hasTrump)) && IsHigherCard(cc, card, trump))
				{
					retVal = c;
					card = cc;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Different suits: only a trump beats a non-trump, and with no trump neither wins. Same
		/// suit: compares Value, falling back to Rank when both Values are 0.
		/// </summary>
		public static bool IsHigherCard(ClassicCard card1, ClassicCard card2, SUIT trump)
		{
			if (card1.Suit != card2.Suit)
			{
				if (trump == SUIT.NONE)
					return false;
				return (card1.Suit == trump);
			}

			return (card1.Value > card2.Value || (card1.Value == 0 && card2.Value == 0 && card1.Rank > card2.Rank));
		}

		/// <summary>
		/// Linear search over the room's players; null when the id is absent.
		/// </summary>
		public static CobraPlayer GetPlayerById(int id)
		{
			List<CobraPlayer> players = Core.CGManager.Room.Players;
			for(int i = 0; i < players.Count; i++)
			{
				CobraPlayer player = players[i];
				if (player.Id() == id)
					return players[i];
			}
			return null;
		}

		/// <summary>
		/// Toggles whether the table region accepts dropped cards. Enabling defers to
		/// AdjustPossibleCardsToPlay; disabling walks my hand region and calls Core.EnableCard on
		/// each card, and is skipped when there is no hand region.
		/// </summary>
		public static void EnableCardsPlaying(bool enable)
		{
			Core.CGManager.GetRegion("table").GetData().CanDropCards = enable;
			if (enable)
			{
				if (AdjustPossibleCardsToPlay != null)
					AdjustPossibleCardsToPlay();
			}
			else
			{
				IRegion handRegion = Core.CGManager.GetRegion(Core.CGManager.Me, "hand");
				if (handRegion != null)
				{
					List<IRegionObject> handCards = handRegion.GetRegionObjectList();
					foreach(IRegionObject currentCard in handCards)
					{
						Core.EnableCard (currentCard);
					}
				}
			}
		}

		/// <summary>
		/// Valid only when exactly one card in the computed valid set shares the checked card's id.
		/// On failure the hand and table card ids go to the debug console as a warning before
		/// returning false.
		/// </summary>
		public static bool CanPlayCard(CobraPlayer player, List<IRegionObject> tableCards, IRegionObject cardToCheck)
		{
			bool retVal = (GetValidCards(player, tableCards, cardToCheck).Count((value) => value.GetData().Id == cardToCheck.GetData().Id) == 1);
			if (!retVal)
			{
				StringBuilder sb = new StringBuilder("Invalid card: " + player.Name() + "\n");
				sb.AppendFormat("check card: {0}\nin hand:\n", cardToCheck.GetData().Id);
				foreach(IRegionObject card in Core.CGManager.GetRegion(player, "hand").GetRegionObjectList())
				{
					sb.AppendFormat("{0}\n", card.GetData().Id);
				}
				sb.Append("\ntableCards:");
				foreach(IRegionObject card in tableCards)
				{
					sb.AppendFormat("{0}\n", card.GetData().Id);
				}
				DebugConsole.LogWarning(sb.ToString());
			}
			return retVal;
		}

		/// <summary>
		/// Passing null as the checked card makes GetValidCards consider the hand alone.
		/// </summary>
		public static List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, List<IRegionObject> tableCards)
		{
			return GetValidCards(player, tableCards, null);
		}

		/// <summary>
		/// Copies the hand so the check card can be appended without changing the region; a card
		/// not in the hand is still judged as if held. The Troel restriction applies only while
		/// fewer than 4 cards have been played this round.
		/// </summary>
		private static List<IRegionObject> GetValidCards(CobraPlayer player, List<IRegionObject> tableCards, IRegionObject cardToCheck)
		{
			List<IRegionObject> retVal = new List<IRegionObject>();
			List<IRegionObject> playerCards = new List<IRegionObject>();
			foreach(IRegionObject card in Core.CGManager.GetRegion(player, "hand").GetRegionObjectList())
			{
				playerCards.Add(card);
			}
			if (cardToCheck != null && !playerCards.Contains(cardToCheck))
				playerCards.Add(cardToCheck);
			// Leading a trick. Under a winning Troel bid in that window, a suit whose ace is held
			// may only be led with that ace, and suits without a held ace are unrestricted;
			// otherwise any card may be led.
			if (tableCards.Count == 0)
			{
				if (Core.CardsPlayed < 4 && Core.Bids.WinningBid.type == Bid.Type.Troel)
				{
					List<IRegionObject> aces = GetCardsOfRank(playerCards, 1);
					foreach(IRegionObject card in playerCards)
					{
						ClassicCard cc = card.GetData() as ClassicCard;
						bool hasAceOfSuit = false;
						foreach(IRegionObject ace in aces)
						{
							hasAceOfSuit = (ace.GetData() as ClassicCard).Suit == cc.Suit;
							if (hasAceOfSuit)
								break;
						}
						if ((hasAceOfSuit && cc.Rank == 1) || !hasAceOfSuit)
						{
							retVal.Add(card);
						}
					}
					return retVal;
				}

				return playerCards;
			}
			// Following a trick: the first table card sets the suit to follow.
			ClassicCard tableCard = tableCards[0].GetData() as ClassicCard;
			
			bool hasTableCardSuit = false;
			bool hasAceOfTableCardSuit = false;
			foreach(IRegionObject card in playerCards)
			{
				ClassicCard cc = card.GetData() as ClassicCard;
				if (cc.Suit == tableCard.Suit)
				{
					hasTableCardSuit = true;
					// The ace flag is only set inside the Troel window, so outside it the first
					// branch below never fires.
					if (Core.CardsPlayed < 4 && Core.Bids.WinningBid.type == Bid.Type.Troel && cc.Rank == 1)
					{
						hasAceOfTableCardSuit = true;
					}
				}
			}
			foreach(IRegionObject card in playerCards)
			{
				ClassicCard cc = card.GetData() as ClassicCard;
				// Holding the led suit's ace in the Troel window forces that ace as the only legal
				// card. Otherwise the player must follow suit when able, and may play anything
				// when void.
				if (Core.CardsPlayed < 4 && Core.Bids.WinningBid.type == Bid.Type.Troel && hasAceOfTableCardSuit)
				{
					if (cc.Suit == tableCard.Suit && cc.Rank == 1)
					{
						retVal.Add(card);
					}
				}
				else if ((hasTableCardSuit && cc.Suit == tableCard.Suit) || !hasTableCardSuit)
				{
					retVal.Add(card);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Keeps the input order; returns an empty list when nothing matches.
		/// </summary>
		public static List<IRegionObject> GetCardsOfSuit(List<IRegionObject> cards, SUIT suit)
		{
			List<IRegionObject> retVal = new List<IRegionObject>();
			foreach(IRegionObject card in cards)
			{
				if ((card.GetData() as ClassicCard).Suit == suit)
					retVal.Add(card);
			}
			return retVal;
		}
		
		/// <summary>
		/// Uses raw rank, so an ace (rank 1) counts as the lowest; returns 0 for an empty list.
		/// </summary>
		public static int GetRankOfHighestCard(List<IRegionObject> cards)
		{
			int retVal = 0;
			foreach(IRegionObject card in cards)
			{
				int rank = GetRank(card);
				if (rank > retVal)
					retVal = rank;
			}
			return retVal;
		}

		/// <summary>
		/// A suit counts as a series when at least 3 cards are held in it and at least 3 of them
		/// are ace, king, queen or jack.
		/// </summary>
		public static bool HasSeries(List<IRegionObject> cards, SUIT suit)
		{
			List<IRegionObject> cardsOfSuit = GetCardsOfSuit(cards, suit);
			if (cardsOfSuit.Count >= 3)
			{
				int count = 0;
				foreach(IRegionObject card in cardsOfSuit)
				{
					ClassicCard cc = card.GetData() as ClassicCard;
					if (cc.Rank == 1 || cc.Rank == 13 || cc.Rank == 12 || cc.Rank == 11)
						count++;
				}
				return count >= 3;
			}
			return false;
		}

		/// <summary>
		/// Sums honour ranks with the ace worth 14; e.g. A, K, Q gives 14 + 13 + 12 = 39. The suit
		/// only needs 3 cards, not 3 honours, so K, 7, 5 returns 13; fewer than 3 cards returns 0.
		/// </summary>
		public static int GetSeriesValue(List<IRegionObject> cards, SUIT suit)
		{
			List<IRegionObject> cardsOfSuit = GetCardsOfSuit(cards, suit);
			if (cardsOfSuit.Count >= 3)
			{
				int count = 0;
				foreach(IRegionObject card in cardsOfSuit)
				{
					ClassicCard cc = card.GetData() as ClassicCard;
					if (cc.Rank == 1 || cc.Rank == 13 || cc.Rank == 12 || cc.Rank == 11)
						count += ((cc.Rank != 1) ? cc.Rank : 14);
				}
				return count;
			}
			return 0;
		}

		/// <summary>
		/// Number of honours (A, K, Q, J) in the suit, or 0 when fewer than 3 cards of the suit are
		/// held.
		/// </summary>
		public static int GetSeriesCardCount(List<IRegionObject> cards, SUIT suit)
		{
			List<IRegionObject> cardsOfSuit = GetCardsOfSuit(cards, suit);
			if (cardsOfSuit.Count >= 3)
			{
				int count = 0;
				foreach(IRegionObject card in cardsOfSuit)
				{
					ClassicCard cc = card.GetData() as ClassicCard;
					if (cc.Rank == 1 || cc.Rank == 13 || cc.Rank == 12 || cc.Rank == 11)
						count++;
				}
				return count;
			}
			return 0;
		}

		public static SUIT GetSuit(IRegionObject card)
		{
			return (card.GetData() as ClassicCard).Suit;
		}

		public static int GetRank(IRegionObject card)
		{
			return (card.GetData() as ClassicCard).Rank;
		}

		/// <summary>
		/// Treats the ace as above every rank: rank 1 against 13 returns true.
		/// </summary>
		public static bool IsRankHigher(IRegionObject card, int rank)
		{
			int cardRank = GetRank(card);
			return (cardRank > rank || cardRank == 1);
		}

		/// <summary>
		/// The ace is never lower: rank 1 against 5 returns false.
		/// </summary>
		public static bool IsRankLower(IRegionObject card,int rank)
		{
			int cardRank = GetRank(card);
			return (cardRank < rank && cardRank != 1);
		}

		public static int GetInternalValue(IRegionObject card)
		{
			return (card.GetData() as ClassicCard).InternalValue;
		}

		public static int CountCardsOfSuit(List<IRegionObject> cards, SUIT suit)
		{
			return GetCardsOfSuit(cards, suit).Count;
		}

		public static int CountCardsOfRank(List<IRegionObject> cards, int rank)
		{
			return GetCardsOfRank(cards, rank).Count;
		}

		/// <summary>
		/// True when the hand holds exactly one card of the AI's pHigh rank for the suit.
		/// </summary>
		public static bool HasPHigh(List<IRegionObject> cards, SUIT suit, KleurenwiezenAI ai)
		{
			return (CountCardsOfSuitAndRank(cards, suit, ai.pHigh[suit]) == 1);
		}

		/// <summary>
		/// The next rank below pHigh, wrapping an ace to the king: pHigh 1 checks 13, pHigh 10
		/// checks 9.
		/// </summary>
		public static bool HasSecondPHigh(List<IRegionObject> cards, SUIT suit, KleurenwiezenAI ai)
		{
			int firstPHigh = ai.pHigh[suit];
			int pHigh = firstPHigh == 1 ? 13 : firstPHigh - 1;
			return (CountCardsOfSuitAndRank(cards, suit, pHigh) == 1);
		}

		/// <summary>
		/// Two ranks below pHigh with an ace mapping to the queen: pHigh 1 checks 12, pHigh 10
		/// checks 8.
		/// </summary>
		public static bool HasThirdPHigh(List<IRegionObject> cards, SUIT suit, KleurenwiezenAI ai)
		{
			int firstPHigh = ai.pHigh[suit];
			int pHigh = firstPHigh == 1 ? 12 : firstPHigh - 2;
			return (CountCardsOfSuitAndRank(cards, suit, pHigh) == 1);
		}

		/// <summary>
		/// Same rank choice as HasSecondPHigh; returns null when that card is not held.
		/// </summary>
		public static IRegionObject GetSecondPHigh(List<IRegionObject> cards, SUIT suit, KleurenwiezenAI ai)
		{
			int firstPHigh = ai.pHigh[suit];
			int pHigh = firstPHigh == 1 ? 13 : firstPHigh - 1;
			return GetCardOfSuitAndRank(cards, suit, pHigh);
		}

		/// <summary>
		/// Same rank choice as HasThirdPHigh; returns null when that card is not held.
		/// </summary>
		public static IRegionObject GetThirdPHigh(List<IRegionObject> cards, SUIT suit, KleurenwiezenAI ai)
		{
			int firstPHigh = ai.pHigh[suit];
			int pHigh = firstPHigh == 1 ? 12 : firstPHigh - 2;
			return GetCardOfSuitAndRank(cards, suit, pHigh);
		}

		public static int CountCardsOfSuitAndRank(List<IRegionObject> cards, SUIT suit, int rank)
		{
			int retVal = 0;
			foreach(IRegionObject card in cards)
			{
				if ((card.GetData() as ClassicCard).Suit == suit &&
				    (card.GetData() as ClassicCard).Rank == rank)
				{
					retVal++;
				}
			}
			return retVal;
		}

		/// <summary>
		/// Unity's integer Random.Range excludes the upper bound, so the index spans 0 to Count -
		/// 1; an empty list has no valid index and throws.
		/// </summary>
		public static IRegionObject GetRandom(List<IRegionObject> list)
		{
			return list[UnityEngine.Random.Range(0, list.Count)];
		}

		public static int CountTeamTricks(Team t)
		{
			int retVal = 0;
			foreach(TeamMember tm in t.MemberList)
			{
				retVal += CountPlayerTricks(tm.Player);
			}
			return retVal;
		}

		/// <summary>
		/// Assumes each won trick puts 4 cards on the player's discard pile; integer division drops
		/// any remainder.
		/// </summary>
		public static int CountPlayerTricks(CobraPlayer p)
		{
			return (Core.CGManager.GetRegion(p, "discard-pile")).GetRegionObjectList().Count / 4;
		}

		public static List<IRegionObject> GetAndSortCardsOfSuit(List<IRegionObject> validCards, SUIT suit)
		{
			// Ascending by InternalValue, so index 0 is the lowest and the last entry the highest;
			// List.Sort does not keep the order of equal values.
			List<IRegionObject> retVal = validCards.FindAll(x => (x.GetData() as ClassicCard).Suit == suit);
			retVal.Sort((x,y) => (x.GetData() as ClassicCard).InternalValue.CompareTo((y.GetData() as ClassicCard).InternalValue));
			return retVal;
		}

		public static IRegionObject GetLowestCard(List<IRegionObject> validCards)
		{
			// Keeps the suit whose lowest card has the smallest InternalValue; strict comparison
			// gives ties to the earlier suit in clubs, hearts, diamonds, spades order. Only values
			// below 20 can be chosen. If none qualifies, lowestSuit stays NONE and the final
			// lookup returns null after logging.
			int lowestValue = 20;
			SUIT lowestSuit = SUIT.NONE;
			List<SUIT> suits = GetAllSuits();
			foreach(SUIT suit in suits)
			{
				int count = CountCardsOfSuit(validCards, suit);
				if (count > 0)
				{
					int val = GetInternalValue(GetLowestCardOfSuit(validCards, suit));
					if (val < lowestValue)
					{
						lowestValue = val;
						lowestSuit = suit;
					}
				}
			}
			return GetLowestCardOfSuit(validCards, lowestSuit);
		}
		
		/// <summary>
		/// Returns null, with a log line, when the suit is absent.
		/// </summary>
		public static IRegionObject GetLowestCardOfSuit(List<IRegionObject> validCards, SUIT suit)
		{
			List<IRegionObject> ordered = GetAndSortCardsOfSuit(validCards, suit);
			if (ordered.Count == 0)
			{
				DebugConsole.Log("Returning null in GetLowestCardOfSuit");
				return null;
			}
			return ordered[0];
		}

		/// <summary>
		/// Returns null, with a log line, when the suit is absent; otherwise the last entry of the
		/// ascending sort.
		/// </summary>
		public static IRegionObject GetHighestCardOfSuit(List<IRegionObject> validCards, SUIT suit)
		{
			List<IRegionObject> ordered = GetAndSortCardsOfSuit(validCards, suit);
			if (ordered.Count == 0)
			{
				DebugConsole.Log("Returning null in GetHighestCardOfSuit");
				return null;
			}
			return ordered[ordered.Count - 1];
		}

		/// <summary>
		/// Pools all cards of the given suits and takes the greatest InternalValue. Needs at least
		/// one matching card, since an empty pool indexes -1 and throws.
		/// </summary>
		public static IRegionObject GetHighestCardOfSuits(List<IRegionObject> validCards, List<SUIT> suits)
		{
			List<IRegionObject> candidates = new List<IRegionObject>();
			foreach(SUIT s in suits)
			{
				candidates.AddRange(GetCardsOfSuit(validCards, s));
			}

			candidates.Sort((x, y) => (x.GetData() as ClassicCard).InternalValue.CompareTo((y.GetData() as ClassicCard).InternalValue));
			return candidates[candidates.Count - 1];
		}

		public static IRegionObject GetLowestCardOfSuits(List<IRegionObject> validCards, List<SUIT> suits)
		{
			List<IRegionObject> candidates = new List<IRegionObject>();
			foreach(SUIT s in suits)
			{
				candidates.AddRange(GetCardsOfSuit(validCards, s));
			}

			// The comparer's parameters are swapped, so this sorts descending and the last element
			// is the lowest InternalValue. Like the highest variant, an empty pool throws.
			candidates.Sort((y, x) => (x.GetData() as ClassicCard).InternalValue.CompareTo((y.GetData() as ClassicCard).InternalValue));
			return candidates[candidates.Count - 1];
		}

		/// <summary>
		/// First match in list order, or null.
		/// </summary>
		public static IRegionObject GetCardOfSuitAndRank(List<IRegionObject> cards, SUIT suit, int rank)
		{
			foreach(IRegionObject ro in cards)
			{
				ClassicCard cc = ro.GetData() as ClassicCard;
				if (cc.Rank == rank && cc.Suit == suit)
				{
					return ro;
				}
			}
			return null;
		}

		public static List<IRegionObject> GetCardsOfRank(List<IRegionObject> cards, int rank)
		{
			List<IRegionObject> retVal = new List<IRegionObject>();
			foreach (IRegionObject card in cards)
			{
				if ((card.GetData() as ClassicCard).Rank == rank)
				{
					retVal.Add(card);
				}
			}
			return retVal;
		}

		/// <summary>
		/// Scans the shared table region for a card owned by the player.
		/// </summary>
		public static bool HasThrownCard(CobraPlayer player)
		{
			List<IRegionObject> tableCards = Core.CGManager.GetRegion("table").GetRegionObjectList();
			foreach(IRegionObject card in tableCards)
			{
				if (card.GetOwner().Id() == player.Id())
				{
					return true;
				}
			}
			return false;
		}

		public static void MoveTo(GameObject obj, Vector3 pos, float delay, float duration)
		{
			MoveTo(obj,pos,delay,duration,false);
		}

		/// <summary>
		/// easeOutExpo movement; isLocal makes iTween treat pos as a local position. The
		/// four-argument overload passes false.
		/// </summary>
		public static void MoveTo(GameObject obj, Vector3 pos, float delay, float duration, bool isLocal)
		{
			iTween.MoveTo(obj,iTween.Hash("easeType","easeOutExpo","time",duration,"position",pos,"islocal",isLocal, "delay", delay));
		}

		public static void ScaleTo(GameObject obj, Vector3 scale, float delay, float duration)
		{
			iTween.ScaleTo(obj,iTween.Hash("easeType","easeOutExpo","time",duration,"scale",scale,"delay", delay));
		}

		public static void ScaleFrom(GameObject obj, Vector3 scale, float delay, float duration)
		{
			// ScaleFrom animates from the given scale back to the current one, with easeInExpo.
			iTween.ScaleFrom(obj,iTween.Hash("easeType","easeInExpo","time",duration,"scale",scale, "delay", delay));
		}

		public static bool QuickPlay()
		{
			return GameManager.Singleton.GamePlayType == GameManager.PlayType.QUICK_PLAY;
		}

		/// <summary>
		/// Walks the ascending same-suit list and returns the first card with a higher
		/// InternalValue, which is the smallest card above; null when nothing is higher.
		/// </summary>
		public static IRegionObject GetCardJustAboveCard(List<IRegionObject> playerCards, ClassicCard card)
		{
			List<IRegionObject> sameSuitList = GetAndSortCardsOfSuit(playerCards, card.Suit);
			for(int i = 0; i < sameSuitList.Count; i++)
			{
				ClassicCard cc = sameSuitList[i].GetData() as ClassicCard;
				if (cc.InternalValue > card.InternalValue && cc.Suit == card.Suit)
				{
					return sameSuitList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Walks the ascending list from the end, so the first lower card found is the largest one
		/// below; null when nothing is lower.
		/// </summary>
		public static IRegionObject GetCardJustBelowCard(List<IRegionObject> playerCards, IRegionObject card)
		{
			ClassicCard ccCard = card.GetData() as ClassicCard;
			List<IRegionObject> sameSuitList = GetAndSortCardsOfSuit(playerCards, ccCard.Suit);
			for (int i = sameSuitList.Count - 1; i >= 0; i--)
			{
				ClassicCard cc = sameSuitList[i].GetData() as ClassicCard;
				if (cc.InternalValue < ccCard.InternalValue && cc.Suit == ccCard.Suit)
				{
					return sameSuitList[i];
				}
			}
			return null;
		}

		/// <summary>
		/// Checks the hand against the trump suit stored on the AI.
		/// </summary>
		public static bool HasTrumps(List<IRegionObject> cards, KleurenwiezenAI ai)
		{
			return (CountCardsOfSuit(cards, ai.pTroef) > 0);
		}
	}
}
