/*
 * A raise by player. After Raise, a RaiseCount above 1 ends raising: the player after the dealer
 * is activated and play starts. Otherwise the first team not containing the raiser is activated to
 * answer in a new RaiseState.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.TrickGame.Controller;

namespace JalvaNor.Bulldog.StateGame.Manillen
{
    public class RaiseAction : GameAction
    {
        public RaiseAction()
        {
        }

        public override bool Single => true;

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            var game = currentState.GameData as ManillenGame;
            game.Raise(player);
            // With a count of 1 the other team may answer. At 2, play starts, so a bid is raised
            // at most twice this way.
            if (game.RaiseCount > 1)
            {
                game.ActivatePlayer(game.GetNextPlayer(game.Dealer), true);
                ReturnState(new PlayCardState(game));
            }
            else
            {
                foreach (var team in game.Teams)
                {
                    if (!team.Contains(player))
                    {
                        game.ActivateTeam(team, true);
                        break;
                    }
                }
                ReturnState(new RaiseState(game));
            }
        }
    }
}
