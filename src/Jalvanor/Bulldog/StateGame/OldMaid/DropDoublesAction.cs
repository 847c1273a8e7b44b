/*
 * Finishes an Old Maid drop of pairs: after the base card move, the round ends when at most one
 * player still holds cards; otherwise the next player with cards becomes active and play returns
 * to a PlayerState.
 */
using System.Collections.Generic;

using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.OldMaid {
    class DropDoublesAction : CardAction {

        public DropDoublesAction() { }

        public DropDoublesAction(List<Card> cardList, CardRegion region) : base(cardList, region) { }

        public override void Execute(GameState state, GamePlayer player, bool sim) {
            base.Execute(state, player, sim);

			OldMaidGame game = (OldMaidGame)state.GameData;

			int playerCount = game.CountPlayersWithCards();
			// At most one hand is non-empty, so all players are deactivated before the delayed
			// finished state.
			if (playerCount <= 1) {
				game.DeactivateAllPlayers();
				ReturnState(new DelayedFinishedState(game, 1));
			} else {
				game.ActivatePlayer (game.GetNextPlayerWithCards(), true);
				ReturnState (new PlayerState (game));
			}
        }
    }
}
