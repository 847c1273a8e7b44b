/*
 * Runs after a deal and asks the bid tally whether some player holds a troel. If one does, every
 * player is deactivated and a BidTroelState is started for that player. Otherwise, the next bidder
 * is activated and normal bidding begins.
 */
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

using JalvaNor.Cobra.Core.Model;


namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class CheckTroelAction : GameAction 
    {

        public CheckTroelAction ()
        {
            
        }

        public override void Execute (GameState currentState, GamePlayer player, bool sim)
        {
            ColorWhistGame game = currentState.GameData as ColorWhistGame;

            GamePlayer troelPlayer = game.Bids.CheckTroel();
            
            if (troelPlayer != null)
            {
                // Nobody is left active, so only the troel state acts for that player.
                game.DeactivateAllPlayers();
                ReturnState(new BidTroelState(troelPlayer, game));

            }
            else
            {
                game.ActivatePlayer(game.Bids.GetNextPlayer(), true);
                ReturnState(new BidState(game));                
            }
        }
        
    }
}
