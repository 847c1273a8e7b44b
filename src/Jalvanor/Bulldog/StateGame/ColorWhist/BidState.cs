/*
 * Lists the bids a player may make in Color Whist bidding as BidAction objects, ordered from
 * lowest to highest and each checked with Bid.IsPossible. Humans, and every player when the game
 * is a simulation, see every possible bid. AI players are held back: they get pass only when no
 * ask/accept bid is possible, never get small misère or piccolo, and stop getting higher bids once
 * four actions are listed. The game comes from the constructor or from FromCobraObject and must be
 * set before actions are asked for.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
	public class BidState : GameState
	{
		/// <summary>
		/// Null after the parameterless constructor until FromCobraObject assigns it;
		/// GetPossibleActions reads it without a null check.
		/// </summary>
		private ColorWhistGame game;

		public BidState()
		{
			this.game = null;
		}

		public BidState(ColorWhistGame game)
		{
			this.game = game;
		}

		public override CardGame GameData
		{
			get { return game; }
		}

		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			Bid bid = null;
			List<GameAction> actions = new List<GameAction>();
			// Suits come only from the cards GetValidCards returns for this player, so a player
			// holding no spades is offered no spade trump bid.
			IList<Card> cards = game.GetValidCards(p);

			// Allow suit bids based on suits of cards in hand
			List<SUIT> allowedBidSuits = new List<SUIT>();
			foreach (Card card in cards)
			{
				SUIT suit = ((ClassicCard)card.Data).Suit;
				if (!allowedBidSuits.Contains(suit))
				{
					allowedBidSuits.Add(suit);
				}
			}

			// AI players get no higher bids once this many actions are available
			int bidThreshold = 4;
			// Simulation mode lifts the AI limits, so in a simulation every player gets the full
			// list.
			bool isHumanPlayerOrSim = game.IsSim || !p.IsAI;

			// Bids are ordered from the lowest to the highest bid

			// ASK/ACCEPT
			foreach (SUIT suit in allowedBidSuits)
			{
				bid = new Bid(Bid.Type.AskAccept, suit, 8);
				if (Bid.IsPossible(bid, game, p))
					actions.Add(new BidAction(bid));
				
			}

			// PASS
			if (isHumanPlayerOrSim || actions.Count == 0)
			{
				// For an AI this is reached only when no ask/accept bid was possible, so an AI
				// that can ask/accept gets no pass here.
				actions.Add(new BidAction(new Bid(Bid.Type.Pass,
				                                  SUIT.NONE,
				                                  0)));
			}

			// SMALL MISERE
			if (isHumanPlayerOrSim)
			{
				bid = new Bid(Bid.Type.SmallMisere, SUIT.NONE, 0);
				if (Bid.IsPossible(bid, game, p))
					actions.Add(new BidAction(bid));
				
				// PICCOLO
				bid = new Bid(Bid.Type.Piccolo, SUIT.NONE, 1);
				if (Bid.IsPossible(bid, game, p))
					actions.Add(new BidAction(bid));
				
			}

			// SOLO (TYPE = ABONDANCE + TRICKS 9)
			foreach (SUIT suit in allowedBidSuits)
			{
				// The count is checked before each candidate. An AI with three possible ask/accept
				// bids has three actions, the first possible nine-trick solo makes four, and every
				// later bid is skipped.
				if (isHumanPlayerOrSim || actions.Count < bidThreshold)
				{
					bid = new Bid(Bid.Type.Abondance, suit, 9);
					if (Bid.IsPossible(bid, game, p))
						actions.Add(new BidAction(bid));
				}
			}

			// GRAND MISERE
			if (isHumanPlayerOrSim || actions.Count < bidThreshold)
			{
				bid = new Bid(Bid.Type.GrandMisere, SUIT.NONE, 0);
				if (Bid.IsPossible(bid, game, p))
					actions.Add(new BidAction(bid));
			}

			// SOLO (TYPE = ABONDANCE + TRICKS 10)
			foreach (SUIT suit in allowedBidSuits)
			{
				if (isHumanPlayerOrSim || actions.Count < bidThreshold)
				{
					bid = new Bid(Bid.Type.Abondance, suit, 10);
					if (Bid.IsPossible(bid, game, p))
						actions.Add(new BidAction(bid));
				}
			}

			// SOLO (TYPE = ABONDANCE + TRICKS 11)
			foreach (SUIT suit in allowedBidSuits)
			{
				if (isHumanPlayerOrSim || actions.Count < bidThreshold)
				{
					bid = new Bid(Bid.Type.Abondance, suit, 11);
					if (Bid.IsPossible(bid, game, p))
						actions.Add(new BidAction(bid));
				}
			}

			// OPEN MISERE
			if (isHumanPlayerOrSim || actions.Count < bidThreshold)
			{
				bid = new Bid(Bid.Type.OpenMisere, SUIT.NONE, 0);
				if (Bid.IsPossible(bid, game, p))
					actions.Add(new BidAction(bid));
			}

			// SMALL SLAM (suits + NONE)
			allowedBidSuits.Add(SUIT.NONE);
			foreach (SUIT suit in allowedBidSuits)
			{
				if (isHumanPlayerOrSim || actions.Count < bidThreshold)
				{
					bid = new Bid(Bid.Type.SmallSlam, suit, 12);
					if (Bid.IsPossible(bid, game, p))
						actions.Add(new BidAction(bid));
				}
			}

			// GRAND SLAM
			foreach (SUIT suit in allowedBidSuits)
			{
				if (isHumanPlayerOrSim || actions.Count < bidThreshold)
				{
					bid = new Bid(Bid.Type.GrandSlam, suit, 13);
					if (Bid.IsPossible(bid, game, p))
						actions.Add(new BidAction(bid));
				}
			}

			// Wait is offered on the first bid with no AI limit, so an AI list can hold more than
			// four actions.
			if (game.Bids.IsFirstBid)
			{
				actions.Add(new BidAction(new Bid(Bid.Type.Wait,
				                                  SUIT.NONE,
				                                  0)));
			}
			return actions;
		}

		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			// The cast throws InvalidCastException when the restored game is not a ColorWhistGame.
			this.game = (ColorWhistGame)game;
		}
	}
}
