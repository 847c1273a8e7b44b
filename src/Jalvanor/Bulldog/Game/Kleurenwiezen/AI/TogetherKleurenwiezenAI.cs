using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.AI
{
	/// <summary>
	/// Card choice for the partnership contract (ask and accept): two against two, trump from the
	/// winning bid. Troel and solo derive from it; their pass-team players keep this logic.
	/// </summary>
	public class TogetherKleurenwiezenAI : KleurenwiezenAIBase
	{
		protected BidWrapper bids;

		public TogetherKleurenwiezenAI(KleurenwiezenAI ai, BidWrapper bids, ClassicCardGameManager ccgManager) : base(ai, ccgManager)
		{
			Log("samen");
			this.bids = bids;
			_suitToFollow = SUIT.NONE;
			_teamMate = SUIT.NONE;
		}

		public override void CardThrownByPlayer(IRegionObject card, CobraPlayer thrower, List<IRegionObject> tableCards)
		{
			// A lead of our own starts the tracking of what the others answer to that suit.
			if (tableCards.Count == 1 && thrower.IsMe())
			{
				_suitToFollow = ((ClassicCard)card.GetData()).Suit;
				_opponents = new List<SUIT>();
				_teamMate = SUIT.NONE;
			}

			base.CardThrownByPlayer(card, thrower, tableCards);
		}

		public override IRegionObject GetCardToPlayForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
		{
			// The partnership rules are called directly, so a subclass that overrides the lead
			// and follow choice for its own side still plays these for the other side.
			if (tableCards.Count == 0)
				return ComeOutTogether(p, tableCards);
			return FollowTogether(p, tableCards);
		}

		protected virtual IRegionObject GetComeOutCardForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
		{
			return ComeOutTogether(p, tableCards);
		}

		protected virtual IRegionObject GetFollowCardForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
		{
			return FollowTogether(p, tableCards);
		}

		private IRegionObject ComeOutTogether(CobraPlayer p, List<IRegionObject> tableCards)
		{
			List<IRegionObject> cards = Utils.GetPossibleCardsToPlay(p, tableCards);
			int trumpInCards = Utils.CountCardsOfSuit(cards, ai.pTroef);
			bool playingTeam = !bids.InPassTeam(p);

			// The playing side pulls trump while the others may still hold some and it holds the
			// highest trump or a long trump suit.
			bool trumpOutside = ai.pNumTrumpsInPlay - trumpInCards > 0;
			Log("troef trekken? speler: " + playingTeam + ", troef buiten: " + trumpOutside + ", troefrondes: " + ai.pNumRoundsPlayedTrump);
			if (playingTeam && trumpOutside && ai.pNumRoundsPlayedTrump < 2 && trumpInCards > 0)
			{
				if (Utils.HasPHigh(cards, ai.pTroef, ai))
				{
					Log("Speel pHigh in troef");
					return Utils.GetHighestCardOfSuit(cards, ai.pTroef);
				}
				if (trumpInCards >= 4)
				{
					Log("Speel laagste troef");
					return Utils.GetLowestCardOfSuit(cards, ai.pTroef);
				}
			}

			// The suit the partner asked for: its highest card when that is the pHigh, else the
			// lowest so the partner can take it.
			if (ai.pToPlay != SUIT.NONE && ai.pToPlay != ai.pTroef && Utils.CountCardsOfSuit(cards, ai.pToPlay) > 0)
			{
				_checkTrickWon = true;
				if (Utils.HasPHigh(cards, ai.pToPlay, ai))
				{
					Log("Speel pHigh van pToPlay");
					return Utils.GetHighestCardOfSuit(cards, ai.pToPlay);
				}
				Log("Speel laagste kaart van pToPlay");
				return Utils.GetLowestCardOfSuit(cards, ai.pToPlay);
			}

			List<IRegionObject> pHighs = Utils.GetpHighListWithoutTrump(cards, ai);
			if (pHighs.Count > 0)
			{
				Log("Speel pHigh van soort met minste kaarten");
				return Utils.GetHighestCardOfSuitsMin(cards, Utils.GetSuitsInCards(pHighs, ai, false));
			}

			List<SUIT> suits = Utils.GetSuitsInCards(cards, ai, false);
			List<SUIT> singletons = new List<SUIT>();
			List<SUIT> playable = new List<SUIT>();
			foreach (SUIT suit in suits)
			{
				if (suit == ai.pNotPlay)
					continue;
				playable.Add(suit);
				if (Utils.CountCardsOfSuit(cards, suit) == 1)
					singletons.Add(suit);
			}

			// A singleton leaves the hand void in that suit, so the next lead of it can be trumped.
			if (singletons.Count > 0 && trumpInCards > 0)
			{
				Log("Speel singleton");
				return Utils.GetLowestCardOfSuitsMin(cards, singletons);
			}

			if (playable.Count > 0)
			{
				Log("Speel laagste kaart van soort met meeste kaarten, niet troef en niet pNotPlay");
				return Utils.GetLowestCardOfSuitsMax(cards, playable);
			}

			Log("Speel laagste kaart");
			return Utils.GetLowestCard(cards);
		}

		private IRegionObject FollowTogether(CobraPlayer p, List<IRegionObject> tableCards)
		{
			List<IRegionObject> cards = Utils.GetPossibleCardsToPlay(p, tableCards);
			ClassicCard ledCard = (ClassicCard)tableCards[0].GetData();
			IRegionObject winningCard = Utils.GetWinningCard(tableCards, ai.pTroef);
			ClassicCard winningClCard = (ClassicCard)winningCard.GetData();
			bool partnerWins = ccgManager.AreTeamMates(p, winningCard.GetOwner());
			bool isLast = tableCards.Count == 3;

			if (Utils.CountCardsOfSuit(cards, ledCard.Suit) > 0)
			{
				IRegionObject highest = Utils.GetHighestCardOfSuit(cards, ledCard.Suit);
				bool canWin = Utils.IsHigherCard((ClassicCard)highest.GetData(), winningClCard, ai.pTroef);
				Log("volgen: partner wint: " + partnerWins + ", kan winnen: " + canWin);

				// The partner's trick is kept unless this card is the last and cheap help is not
				// needed; an opponent's trick is taken when possible.
				if (canWin && !partnerWins)
				{
					if (isLast)
						return Utils.GetCardJustAboveCard(cards, winningClCard);
					return highest;
				}
				return Utils.GetLowestCardOfSuit(cards, ledCard.Suit);
			}

			// Void in the led suit: trump over an opponent, discard under the partner.
			int trumpInCards = Utils.CountCardsOfSuit(cards, ai.pTroef);
			if (!partnerWins && trumpInCards > 0)
			{
				if (winningClCard.Suit == ai.pTroef)
				{
					IRegionObject over = Utils.GetCardJustAboveCard(cards, winningClCard);
					if (over != null)
					{
						Log("Koop hoger");
						return over;
					}
				}
				else
				{
					Log("Koop met laagste troef");
					return Utils.GetLowestCardOfSuit(cards, ai.pTroef);
				}
			}

			List<SUIT> suits = Utils.GetSuitsInCards(cards, ai, false);
			if (suits.Count > 0)
			{
				Log("Gooi laagste kaart van soort met minste kaarten");
				return Utils.GetLowestCardOfSuitsMin(cards, suits);
			}

			Log("Gooi laagste kaart");
			return Utils.GetLowestCard(cards);
		}
	}
}
