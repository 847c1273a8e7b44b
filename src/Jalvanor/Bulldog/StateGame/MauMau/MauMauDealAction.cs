/*
 * Runs the Mau Mau deal as a coroutine. Cards are moved from the end of the deck into each hand
 * following DealPattern, with raised events and delays between them. It then turns the start card
 * onto the discard pile, which sets the colour and game state, and moves the rest of the deck to
 * the stock pile. FinishDeal picks the next state from the start card. That is the colour choice
 * after a colour change or take-four card; otherwise it is a PlayerState for the player after the
 * dealer, with the direction flipped first by a direction card.
 */
using JalvaNor.Cobra.StateGame.General.Controller;
using System;
using System.Collections;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using System.Linq;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.MauMau
{
    public class MauMauDealAction : DealAction
    {
        public event Action<GameAction, CardRegion, int> OnDealCardGroup;
        public event Action<GameAction, CardRegion> OnDealCard;

        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            CardGame game = currentState.GameData;
            MauMauDealState info = currentState as MauMauDealState;

            if (info == null) {
                throw new ArgumentException("The given state could not be parsed, RummyDealAction is probably not called from the RummyDealState", "currentState");
            }

            // The sim flag goes to StartCoroutine as well as to DealCards, so simulated runs can
            // handle timing differently.
            StartCoroutine(DealCards(game, info, sim), sim);
        }

        private System.Collections.IEnumerator DealCards(CardGame game, MauMauDealState info, bool sim) {
            if (game.Dealer != null) { 
                game.ActivatePlayer(game.Dealer, true);
            }

            CardRegion deck = info.FromRegion;
            // Distribute initial cards
            for (int i = 0; i < info.DealTimes; i++) {
                foreach (int deal in info.DealPattern) {

                    foreach (CardRegion region in info.ToRegions) {

                        // This event fires once per region for each pattern entry, before any
                        // cards move, and reports how many cards are planned for that region.
                        if (OnDealCardGroup != null) {
                            OnDealCardGroup(this, region, deal);
                        }

                        for (int j = 0; j < deal; j++) {
                            if (deck.Cards.Count > 0) {

                                // Cards are always taken from the end of the deck list.
                                deck.Cards.Last().Region = region;

                                if (OnDealCard != null) {
                                    OnDealCard(this, region);
                                }

                                yield return WaitForSeconds(info.DelayBetweenEachCard);
                            } else {
                                // If the deck runs out mid-deal, the deal ends at once and no
                                // start card is turned, so FinishDeal acts on whatever
                                // CurrentState already holds.
                                FinishDeal(game, info);
                                yield break;
                            }
                        }

                        yield return WaitForSeconds(info.DelayBetweenEachRegion);
                    }
                }
            }

            // Start the deck
            MauMauGame mGame = (MauMauGame)game;
            // The last card left after dealing becomes the start card. Its colour is set with
            // false passed, and its type becomes the opening game state.
            Card last = deck.Cards.Last();
            last.Region = game.GetRegion(MauMauDefines.DiscardPileId);
            mGame.SetColor(mGame.GetCardColor(last), false);
            mGame.CurrentState = mGame.GetCardType(last);

            yield return WaitForSeconds(info.DelayBetweenEachCard);

            // Every remaining deck card is moved to the stock pile, one at a time from the front
            // of the list.
            while (deck.Cards.Count > 0) {
                deck.Cards.First().Region = game.GetRegion(MauMauDefines.StockPileId);
            }

            FinishDeal(game, info);
        }

        private void FinishDeal(CardGame game, MauMauDealState info) {

            MauMauGame mGame = (MauMauGame)game;

            // After a colour change or take-four start card, a colour has to be chosen before
            // anyone plays. The active player stays the dealer here, since the next player is not
            // activated on this path.
            if (mGame.CurrentState == MauMauGame.State.COLOR_CHANGE || mGame.CurrentState == MauMauGame.State.TAKE_4_CARDS) {
                ReturnState(new ChooseColorState(mGame));
            } else {
                // A direction card only flips ClockWise and goes back to NORMAL. Skip and take-two
                // start states stay as they are, so the first player has to answer them.
                if (mGame.CurrentState == MauMauGame.State.DIRECTION_CHANGE) {
                    mGame.ClockWise = !mGame.ClockWise;
                    mGame.CurrentState = MauMauGame.State.NORMAL;
                }

                mGame.ActivateNextPlayer();
                ReturnState(new PlayerState(mGame));
            }
        }
    }
}
