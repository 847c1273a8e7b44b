/*
 * Game state in which a player plays a card. It offers one PlayCardAction for each card that the
 * trick game reports as valid for that player, all aimed at ToRegion. It saves and restores that
 * region under the key toRegion.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.TrickGame.Model;

namespace JalvaNor.Cobra.StateGame.TrickGame.Controller
{
    public class PlayCardState : GameState
    {
		private CardGame game;

        public PlayCardState()
        {
        }

		public PlayCardState(CardGame game)
		{
			this.game = game;

			ITrickGame trickGame = game as ITrickGame;

			// Targeting the table needs an ITrickGame, so any other game is rejected here.
			if (trickGame == null)
			{
				throw new System.InvalidCastException("Could not convert the game to a ITrickGame");
			}

			ToRegion = trickGame.Table;
		}
		
		public PlayCardState(CardGame game, CardRegion region)
		{
			this.game = game;
			ToRegion = region;
		}

		public CardRegion ToRegion { get; private set; }

		public override CardGame GameData
		{
			get { return this.game; }
		}

		public override List<GameAction> GetPossibleActions(GamePlayer p)
		{
			// This cast throws if the game is not an ITrickGame, including a game passed to the
			// constructor that takes a region.
			ITrickGame trickGame = (ITrickGame) game;

			IList<Card> validCards = trickGame.GetValidCards(p);
			List<GameAction> actions = new List<GameAction>(validCards.Count);

			foreach (Card c in validCards)
			{
				actions.Add(new PlayCardAction(c, ToRegion));
			}

			return actions;
		}

		public override CobraObject ToCobraObject()
		{
			CobraObject cobraObject = base.ToCobraObject();
			cobraObject.Put("toRegion", ToRegion.ToCobraObject());
			return cobraObject;
		}

		public override void FromCobraObject(CobraObject data, CardGame game)
		{
			base.FromCobraObject(data, game);
			this.game = game;
			ToRegion = CardRegion.FromCobraObject(data.GetObject("toRegion"), game);
		}
	}
}
