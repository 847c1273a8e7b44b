/*
 * Resolves a play of cards onto the table and picks the next state. After the base move it clears
 * the pass list and records the player as finished if their hand is now empty. When fewer than two
 * players still hold cards, it records the next player with cards as the last finisher and moves
 * to FinishedState. Otherwise a played value of 13 deactivates everyone and opens a DiscardState,
 * and any other value hands the turn to the next player with cards in a fresh PlayCardsState.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.President
{
    public class PlayCardsAction : CardAction
    {
        public PlayCardsAction()
        {
        }

        public PlayCardsAction( List<Card> cards, CardRegion region ) : base( cards, region )
        {
        }

        public override void Execute( GameState currentState, GamePlayer player, bool sim )
        {
            base.Execute( currentState, player, sim );

            PresidentGame game = currentState.GameData as PresidentGame;

            game.ResetPasses();

            CardRegion handRegion = game.GetRegion( "hand", player );
            if( handRegion.Cards.Count <= 0 )
            {
                game.PlayerFinished( player );
            }

            if( game.CountPlayersWithCards() > 1 )
            {
                // Every card in a play shares one value (see PlayCardsState), so the first card
                // decides the branch.
                Card card = CardList[0];

                if( card.Data.Value == 13 )
                {
                    game.DeactivateAllPlayers();
                    ReturnState( new DiscardState( game ) );
                }
                else
                {
                    GamePlayer next = game.GetNextPlayerWithCards();
                    game.ActivatePlayer( next, true );
                    ReturnState( new PlayCardsState( game ) );
                }
            }
            else
            {
                //One player with cards left, end of round.
                game.PlayerFinished( game.GetNextPlayerWithCards() );
                game.DeactivateAllPlayers();
                ReturnState( new FinishedState( game ) );
            }
        }
    }
}
