using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.Romme
{
   /// <summary>
    /// An actor that enables a human player to play the romme game, takes InteractionPanel into account
    /// </summary>
    public class RommeHumanCardPlayingActor : HumanCardPlayingActor
    {
        public RommeHumanCardPlayingActor(GamePlayer player, GameActor actor, CardGame game,
            IViewInfoSupplier viewSupplier, IHumanInteraction hi) : base(player, actor, game, viewSupplier, hi)
        {
        }

        /// <summary>
        /// Keeps the actions whose cards begin, in order, with the selected cards, and whose target
        /// region matches if one is known. It returns only those actions whose card count equals
        /// the selection.
        /// </summary>
        protected override List<CardAction> FilterActionsByPlayedCards(CardRegion actToRegion)
        {
            filteredActions.Clear();
            List<CardAction> equalActions = new List<CardAction>();

            // Take the target region from the player's selected card, in case the action given as a parameter is null.
            if (actToRegion == null && playedCards.Count > 0)
            {
                // With no target region given, the region of the first selected card is used.
                actToRegion = playedCards[0].Region;
            }

            foreach (CardAction act in currentActions)
            {
                // If the target region is not null, check whether the current action's target region is equal to it.
                if (actToRegion == null || act.ToRegion == actToRegion)
                {
                    // If the current action has at least as many cards as the selected cards, 
                    // check several things for the cards.
                    if (playedCards.Count <= act.CardList.Count)
                    {
                        // The first variable checks whether the player's selected cards
                        // are equal to the belonging cards in the current action.
                        bool equal = true;

                        /* Check all played cards:
                         * If the player selected (for example) a six and a nine, then the only possible actions
                         * would be actions that contain a six and a nine (because you play melds from low to high in Romme).
                         * */
                        for (int playedIndex = 0; playedIndex < playedCards.Count; playedIndex++)
                        {
                            // If the selected card is not equal to the card in the action, set equal to false.
                            if (!playedCards[playedIndex].Equals(act.CardList[playedIndex]))
                            {
                                equal = false;
                                break;
                            }
                        }

                        // If the cards are equal (upto the amount that the player selected)
                        if (equal)
                        {
                            /* If the amount of played cards matches the amount of cards in the action,
                             * add the action to equalActions.
                             * */
                            if (playedCards.Count == act.CardList.Count)
                            {
                                equalActions.Add(act);
                            }

                            // An action longer than the selection still stays in filteredActions
                            // as a possible completion of it.
                            filteredActions.Add(act);
                        }
                    }
                }
            }

            return equalActions;
        }
    }
}
