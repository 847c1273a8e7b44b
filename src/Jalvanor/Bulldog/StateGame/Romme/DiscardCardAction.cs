/*
 * Ends a Romme turn with a discard. After the base execution, the card is marked known and the
 * discard counter rises by one. Play then either finishes the round, when the hand is empty, or
 * passes to the next player in a fresh draw state.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;


namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class DiscardCardAction : CardAction
    {
        public DiscardCardAction()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public DiscardCardAction(Card card, CardRegion region) : base(card, region)
        {

        }

        public override bool Single => ToRegion.Id == "discard-pile";

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            base.Execute(currentState, player, sim);
            var game = (RommeGame)currentState.GameData;
            

            game.SetCardsAsKnown(CardList, true);
            game.DiscardedCardCount += 1;
            // The hand is counted after base.Execute, so the count reflects this discard. Emptying
            // the hand deactivates everyone and finishes with a delay.
            if (game.GetRegion("hand", player).CardCount == 0)
            {
                game.DeactivateAllPlayers();
                ReturnState(new DelayedFinishedState(game, 1));
            }
            else
            {
                // The next player is activated before the draw state is returned, so the next turn
                // always begins with a draw.
                game.ActivatePlayer(game.GetNextPlayer());
                ReturnState(new DrawCardState(game));
            }
        }
        
    }
}
