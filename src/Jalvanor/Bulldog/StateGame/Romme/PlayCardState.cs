/*
 * Lists the moves a player may make in the Romme play phase, reading a RommeGame set by the
 * constructor or FromCobraObject. GetPossibleActions offers melds, lay-offs and joker swaps only
 * once DiscardedCardCount reaches 4, and always offers discards. The game makes every rule check.
 */
using JalvaNor.Cobra.Game.Model;
using System.Collections.Generic;
using System;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.Controller;

namespace JalvaNor.Bulldog.StateGame.Romme
{
	public class PlayCardState : GameState
	{
		private RommeGame game;

		public PlayCardState()
		{
		}

		public PlayCardState(RommeGame game)
		{
			this.game = game;
		}

		override public CardGame GameData
		{
			get { 
				return this.game;
			}
		}

		public override void FromCobraObject (CobraObject data, CardGame game)
		{
			// The saved data is not read. A game that is not a RommeGame throws
			// InvalidCastException here.
			this.game = (RommeGame)game;
		}

		public override List<GameAction> GetPossibleActions(GamePlayer player)
		{
			List<GameAction> actions = new List<GameAction>();

			CardRegion discardPile = this.game.GetRegion("discard-pile");

			// This copies the list of hand cards, so the loops below walk a fixed list rather than
			// the region's own.
			List<Card> cardsCopy = new List<Card>(this.game.GetRegion("hand",player).Cards);

			if (this.game.DiscardedCardCount >= 4)
			{
				List<Meld> allValidMelds = this.game.GetAllValidMelds(player);
				foreach (Meld meld in allValidMelds)
				{
					// A meld qualifies at 30 points or more, or for a player already in
					// CanScorePlayers. For example, a 25-point run counts only for such a player.
					if (meld.Combination.Points >= 30 || this.game.CanScorePlayers.Contains(player))
					{
						// An AI gets one action per meld, for the first empty meld region. A human
						// gets one per empty region, so 3 empty regions give 3 actions for one
						// meld.
						if (player.IsAI)
						{
							List<CardRegion> emptyMeldRegions = this.game.GetEmptyMeldRegions();

							if (emptyMeldRegions.Count > 0)
							{
								actions.Add(new MeldCardsAction(meld.Combination.CardList, emptyMeldRegions[0]));
							}
						}
						else
						{
							foreach (CardRegion region in this.game.GetEmptyMeldRegions())
							{
								actions.Add(new MeldCardsAction(meld.Combination.CardList, region));
							}
						}
					}
				}


				if (this.game.CanScorePlayers.Contains(player))
				{
					foreach (Card card in cardsCopy)
					{
						foreach (CardRegion region in this.game.GetMeldRegions())
						{
							// The front and back checks are separate, so one card can yield both
							// actions for the same region.
							if (this.game.IsValidLayOffFrontCard(card, region))
							{
								actions.Add(new LayOffFrontCardsAction(card, region));
							}
							if (this.game.IsValidLayOffBackCard(card, region))
							{
								actions.Add(new LayOffCardsAction(card, region));
							}
						}
					}
				}

				if (this.game.CanScorePlayers.Contains(player))
				{
					foreach (Card card in cardsCopy)
					{
						foreach (CardRegion region in this.game.GetMeldRegions())
						{
							foreach (Card card2 in region.Cards)
							{
								// Both casts throw if a card's Data is not a ClassicCard.
								ClassicCard cardData = (ClassicCard)card.Data;
								ClassicCard card2Data = (ClassicCard)card2.Data;
								// A swap needs a non-joker hand card and a meld card that is a
								// joker (no suit, rank 0 in the deck data). CanSwitchWithJoker then
								// has the final say.
								if (cardData.Suit != SUIT.NONE)
								{
									if (card2Data.Suit == SUIT.NONE)
									{
										if (card2Data.Rank == 0)
										{
											if (this.game.CanSwitchWithJoker(card, card2))
											{
												actions.Add(new SwitchJoker(card, card2, region));
											}
										}
									}
								}
							}
						}
					}
				}
			}
		
			// Discards are added whatever DiscardedCardCount is.
			foreach (Card card in this.game.GetValidDiscardCards(player))
			{
				actions.Add(new DiscardCardAction(card, discardPile));
			}


			return actions;
		}
	}
}
