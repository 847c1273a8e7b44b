/*
 * Plays and scores a trick contract with a trump suit. GetValidCards applies the follow-suit and
 * over-trump rules, and GetWinningCard lets any trump beat a card of another suit. GetBestMove
 * combines both to pick a card, choosing at random among equally good ones. A player's points are
 * the size of their discard pile, converted to tricks and scaled by the multiplier passed to the
 * base.
 */
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.KingenGame.Contracts
{
    public class TrumpContract : LowTrickCountContract
    {
		protected SUIT _trump;

		public TrumpContract (ClassicCardGameManager ccgManager, SUIT trump, int pointMultiplier=1) 
			: base (ccgManager, pointMultiplier)
		{
			_trump = trump;
		}

		public override List<IRegionObject> GetValidCards (List<IRegionObject> cards, List<IRegionObject> tableCards)
		{
			if (tableCards.Count == 0)
			{
				return cards;
			}

			ClassicCard startingCard = (ClassicCard)tableCards [0].GetData ();
			List<IRegionObject> validCards = new List<IRegionObject> ();
			foreach (IRegionObject card in cards)
			{
				if (((ClassicCard)card.GetData ()).Suit == startingCard.Suit)
				{
					validCards.Add (card);
				}
			}

			// The player has no card of the led suit, so they must play a trump, and if the
			// current winner is already a trump they must beat it when they can. Example: the
			// winner is trump 10 and the hand holds trumps 8 and 12, so only 12 is returned. With
			// trumps 8 and 9, neither beats it, so both are returned.
			if (validCards.Count == 0)
			{
				List<IRegionObject> trumpCards = new List<IRegionObject> ();
				foreach (IRegionObject card in cards)
				{
					if (((ClassicCard)card.GetData ()).Suit == _trump)
					{
						trumpCards.Add (card);
					}
				}

				if (trumpCards.Count == 0)
				{
					return cards;
				}	

				IRegionObject winningCard = GetWinningCard (tableCards);
				ClassicCard card1 = (ClassicCard)winningCard.GetData ();
				foreach (IRegionObject trump in trumpCards)
				{
					ClassicCard card2 = (ClassicCard)trump.GetData ();
					if (card1.Suit != _trump || card1.InternalValue < card2.InternalValue)
					{
						validCards.Add (trump);
					}
				}

				if (validCards.Count == 0)
				{
					return trumpCards;
				}
				else
				{
					return validCards;
				}
			}

			return validCards;
		}

		public override IRegionObject GetBestMove (List<IRegionObject> cards, List<IRegionObject> tableCards)
		{
			List<IRegionObject> validCards = GetValidCards (cards, tableCards);
			List<IRegionObject> possibleCards = new List<IRegionObject> ();

			if (tableCards.Count > 0)
			{
				SUIT currentSuit = ((ClassicCard)validCards [0].GetData ()).Suit;
				ClassicCard winningCard = (ClassicCard)GetWinningCard (tableCards).GetData ();
				if (currentSuit == winningCard.Suit)
				{
					Debug.Log ("Find higher card.");
					// The first valid card matches the winner's suit, so this asks for the lowest
					// cards bounded by the winning value. If none come back, the plain lowest card
					// is used below.
					possibleCards = ContractUtil.GetLowestValueCards (validCards, winningCard.InternalValue);
				}

				if (possibleCards.Count == 0)
				{
					Debug.Log ("Find lowest card.");
					possibleCards = ContractUtil.GetLowestValueCards (validCards, int.MinValue);
				}
			}
			else
			{
				Debug.Log ("Find high card.");
				possibleCards = ContractUtil.GetHighestValueCards (validCards, int.MaxValue);
			}

			int randomIndex = Random.Range (0, possibleCards.Count);
			return possibleCards [randomIndex];
		}

		public override IRegionObject GetWinningCard (List<IRegionObject> tableCards)
		{
			if (tableCards.Count == 0)
			{
				return null;
			}

			ClassicCard winningCard = null;
			IRegionObject result = null;
			foreach (IRegionObject card in tableCards)
			{
				ClassicCard card1 = (ClassicCard)card.GetData ();
				if (result == null)
				{
					winningCard = card1;
					result = card;
					continue;
				}

				// A later card replaces the winner only when it is higher in the winner's suit, or
				// when it is a trump and the winner is not. Example: hearts 5 is led and trump 2
				// then wins, and a following hearts 13 does not beat it.
				if (winningCard.Suit == card1.Suit)
				{
					if (winningCard.InternalValue < card1.InternalValue)
					{
						winningCard = card1;
						result = card;
					}
				}
				else if (card1.Suit == this._trump)
				{
					winningCard = card1;
					result = card;
				}
			}

			return result;
		}

		public override int GetPoints (CobraPlayer player)
		{
			int discardCount = _ccgManager.GetRegion (player, "discard-pile").GetRegionObjectList ().Count;
			if (discardCount == 0)
			{
				return 0;
			}

			// Integer division turns cards into tricks. With 4 players and 12 discarded cards,
			// this gives 3 times the multiplier.
			return (discardCount / GameManager.Singleton.CurrentRoom.Players.Count) * _pointMultiplier;
		}
    }
}
