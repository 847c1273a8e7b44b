/*
 * Keeps one AI behaviour per player id and passes game events (reset, deck, thrown cards) on to
 * every stored behaviour, while subclasses supply the game and fill the map in AssignPlayers. When
 * a card is needed, the player's behaviour picks one, the pick is checked against the game's valid
 * cards, and a random valid card replaces it if it isn't among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View;

namespace JalvaNor.Bulldog.Game.AI
{
    public abstract class BaseAIContainer<T> : IAIContainer
        where T : IAIBehaviour
    {
        protected Dictionary<int, T> aiBehaviours = new Dictionary<int, T>();

        public abstract BaseGame Game { get; }

        public abstract void AssignPlayers(List<CobraPlayer> players);

        public virtual void PlayerReplaced(CobraPlayer newPlayer, CobraPlayer oldPlayer)
        {
            T behaviour;
            // Moving the entry to the new id keeps the behaviour's state across a player swap; an
            // old id with no entry leaves the map unchanged.
            if (aiBehaviours.TryGetValue(oldPlayer.Id(), out behaviour))
            {
                aiBehaviours.Remove(oldPlayer.Id());
                aiBehaviours.Add(newPlayer.Id(), behaviour);
            }
        }

        public virtual void ResetAI()
        {
            foreach (T aiBehaviour in aiBehaviours.Values)
            {
                aiBehaviour.ResetAI();
            }
        }

        public virtual void SetDeck(List<IRegionObject> deck)
        {
            foreach (T aiBehaviour in aiBehaviours.Values)
            {
                aiBehaviour.SetDeck(deck);
            }
        }

        public virtual void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
            foreach (T aiBehaviour in aiBehaviours.Values)
            {
                aiBehaviour.CardThrownByPlayer(card, player, region);
            }
        }

        public virtual IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            IRegionObject card = null;

            T behaviour;
            if (aiBehaviours.TryGetValue(player.Id(), out behaviour))
            {
                // A throwing behaviour is only logged and card stays null, so the validity check
                // below falls back to a random card.
                try
                {
                    card = behaviour.GetCardToPlay(player, region);
                }
                catch (Exception e)
                {
                    DebugConsole.LogWarning("Failed to GetCardToPlay: " + e.Message + "\n" + e.StackTrace);
                }
            }
            else
            {
                DebugConsole.LogWarning("No card choosen because the player didn't have an AIBehaviour: " + player);
            }

            List<IRegionObject> validCards = Game.GetPossibleCardsToPlay(player, region);

            // Without any valid card there is nothing to fall back to, so this throws instead of
            // returning null.
            if (validCards == null || validCards.Count == 0)
            {
                throw new UnityException("Not a single valid card for AI???");
            }

            // Check the the AI hasn't chosen a crappy card
            if (validCards.Contains(card)) { return card; }

            // Default back to a random one
            DebugConsole.LogWarning(string.Format("The card choosen by the AI was not valid ({0})!!! SO REVERTING TO A RANDOM CARD...", card == null ? "null" : card.ToString()));
            // The int overload of Range excludes its upper bound, so with 3 valid cards the index
            // is 0, 1 or 2.
            return validCards[UnityEngine.Random.Range(0, validCards.Count)];
        }
    }
}
