/*
 * Plays a group of hand cards as a new meld and marks them known. It also records the player in
 * CanScorePlayers. Play then ends the round on an empty hand, or stays in PlayCardState so the
 * same player can continue.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;



namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class MeldCardsAction : CardAction
    {
        public MeldCardsAction()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }
        
        public MeldCardsAction(List<Card> cardList, CardRegion region) : base(cardList, region)
        {
        }

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            base.Execute(currentState, player, sim);

            var game = (RommeGame)currentState.GameData;
            game.SetCardsAsKnown(CardList, true);

            // The Contains check keeps each player in the list only once, however many melds they
            // play.
            if (!game.CanScorePlayers.Contains(player))
            {
                game.CanScorePlayers.Add(player);
            }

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
