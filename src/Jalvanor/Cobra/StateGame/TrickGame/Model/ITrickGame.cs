/*
 * Declares what a trick game exposes: whether it has finished, the table region, the winner of a
 * set of cards, a player's valid cards and discard pile.
 */
using JalvaNor.Cobra.Game.Model;
using System.Collections.Generic;

namespace JalvaNor.Cobra.StateGame.TrickGame.Model
{

    public interface ITrickGame
    {

        bool Finished { get; }

        CardRegion Table { get; }

        Card CalculateWinningCard(IList<Card> cards);

        IList<Card> GetValidCards(GamePlayer player);

        CardRegion GetPlayerDiscardPile(GamePlayer player);

    }

}
