/*
 * Lays off one card onto the front of an existing meld. The card is moved into the target region
 * and reindexed to position 0, then marked known. Play ends the round on an empty hand, otherwise
 * it returns to PlayCardState.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class LayOffFrontCardsAction : CardAction
    {
        public LayOffFrontCardsAction()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public LayOffFrontCardsAction(Card card, CardRegion region) : base(card, region)
        {
        }

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            CardList[0].Region = ToRegion;
            // Reindexing after the move puts the card ahead of every card already in the meld,
            // whatever position the move gave it.
            ToRegion.ChangeCardIndex(CardList[0], 0);

            var game = (RommeGame)currentState.GameData;
            game.SetCardsAsKnown(CardList, true);

            if (game.GetRegion("hand", player).CardCount == 0)
            {
                game.DeactivateAllPlayers();
                ReturnState(new DelayedFinishedState(game, 1));
            }
            else
            {
                ReturnState(new PlayCardState(game));
            }
        }
    }
}
