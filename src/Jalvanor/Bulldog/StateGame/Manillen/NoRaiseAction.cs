/*
 * Declining to raise ends the raise round: the player after the dealer is activated and trick play
 * begins. No ManillenGame cast is made.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;

namespace JalvaNor.Bulldog.StateGame.Manillen
{
	public class NoRaiseAction: GameAction 
	{
		public NoRaiseAction ()
		{
		}

		public override void Execute (GameState currentState, GamePlayer player, bool sim)
		{
			var game = currentState.GameData;
            game.ActivatePlayer(game.GetNextPlayer(game.Dealer), true);
			ReturnState(new PlayCardState(game));
		}
	}
}
