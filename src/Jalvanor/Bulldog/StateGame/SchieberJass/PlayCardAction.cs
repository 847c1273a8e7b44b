/*
 * Plays a card by letting the base CardAction move it, then picks the next state from how many
 * cards lie in the target region.
 */
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.SchieberJass
{
    public class PlayCardAction : CardAction
    {
        public PlayCardAction()
        { }

        public PlayCardAction(Card card, CardRegion region)
            : base(card, region)
        { }


        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            base.Execute(currentState, player, sim);
            SchieberJassGame game = (SchieberJassGame)(currentState.GameData);

            // The count is read after the base move, so it includes the card just played. With
            // four players, the fourth card gives 4 >= 4 and the trick is full.
            if (ToRegion.Cards.Count >= game.Players.Count)
            {
                game.DeactivateAllPlayers();
                // Nobody stays active while the full table is handled.
                ReturnState(new TableFullState(game));
            }
            else
            {
                // Otherwise the next player counter-clockwise gets the turn.
                game.ActivatePlayer(game.GetNextPlayerCCW(), true);
                ReturnState(new PlayState(game));
            }
        }
    }
}
