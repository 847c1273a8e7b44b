/*
 * Deals a Romme round as a coroutine driven by RommeDealState. The dealer is activated, then cards
 * leave the end of the source region one at a time, through DealTimes, DealPattern and ToRegions,
 * with delays after each card and each region. Two events notify listeners. After the loop the
 * next player gets one extra card, and the rest of the deck moves to the stock pile. FinishDeal
 * activates the state's NextPlayers, or deactivates everyone, and returns NextState. If the deck
 * runs out mid-deal, it jumps straight there.
 */
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class RommeDealAction : DealAction
    {
        public RommeDealAction()
        {
            // necessary for json deserializing, do NOT call from implementation!
        }

        public event Action<GameAction, CardRegion, int> OnDealCardGroup;

        public event Action<GameAction, CardRegion> OnDealCard;
      
        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            CardGame game = currentState.GameData;
            // Only RommeDealState carries the deal settings, so any other state raises
            // ArgumentException.
            RommeDealState info = currentState as RommeDealState;
            if (info == null)
            {
                throw new ArgumentException("The given state could not be parsed, RommeDealAction is probably not called from the RommeDealState", "currentState");
            }
            StartCoroutine(DealCards(game, info, sim), sim);
        }
        private IEnumerator DealCards(CardGame game, RommeDealState info, bool sim)
        {
            if (game.Dealer != null)
            {
                game.ActivatePlayer(game.Dealer);
            }
            CardRegion deck = info.FromRegion;
            // Example: DealTimes 13, pattern {1} and 4 regions make 13 × 1 × 4 = 52 single-card
            // moves. Each move waits DelayBetweenEachCard, and each region visit then waits
            // DelayBetweenEachRegion.
            for (int i = 0; i < info.DealTimes; i++)
            {
                foreach (int deal in info.DealPattern)
                {
                    foreach (CardRegion region in info.ToRegions)
                    {
                        // Raised once per region per pattern entry with the group size, before any
                        // card of that group moves.
                        if (OnDealCardGroup != null) OnDealCardGroup(this, region, deal);
                        for (int j = 0; j < deal; j++)
                        {
                            if (deck.Cards.Count > 0)
                            {
                                // The last card is taken each time, and assigning Region moves it
                                // into the target hand.
                                deck.Cards.Last().Region = region;
                                if (OnDealCard != null) OnDealCard(this, region);
                                yield return WaitForSeconds(info.DelayBetweenEachCard);
                            }
                            else
                            {
                                // If the deck is exhausted mid-deal, the extra card and the
                                // stock-pile transfer are skipped.
                                FinishDeal(game, info);
                                yield break;
                            }
                        }
                        yield return WaitForSeconds(info.DelayBetweenEachRegion);
                    }
                }
            }

            // At least one card must remain after the main loop, because Last throws on an empty
            // sequence.
            deck.Cards.Last().Region = game.GetRegion("hand", game.GetNextPlayer());
            yield return WaitForSeconds(info.DelayBetweenEachCard);
            // This loop ends only because each Region assignment removes the card from the deck's
            // Cards.
            while (deck.Cards.Count > 0) {
                deck.Cards.First().Region = game.GetRegion("stock-pile");
            }

            FinishDeal(game, info);
        }

        private void FinishDeal(CardGame game, RommeDealState info)
        {
            // A null or empty NextPlayers leaves nobody active after dealing.
            if (info.NextPlayers == null || info.NextPlayers.Count == 0)
            {
                game.DeactivateAllPlayers();
            }
            else
            {
                game.ActivatePlayers(info.NextPlayers);
            }
            ReturnState(info.NextState);
        }
    }
}
