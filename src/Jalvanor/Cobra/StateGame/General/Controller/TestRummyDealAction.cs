using System;
using System.Collections;
using System.Linq;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
    /// <summary>
    /// A fixed test deal that hands set cards to certain players before the normal fill-up; it
    /// reads hands at player indices 0, 1 and 3, so it needs at least four players.
    /// </summary>
    public class TestRummyDealAction : DealAction
    {
        /// <summary>
        /// Creates a new TestRummyDealAction instance.
        /// </summary>
        public TestRummyDealAction()
        {
        }

        #region DealAction overrides

        /// <summary>
        /// Executes the action for a given game, player and info
        /// </summary>
        /// <param name="currentState"></param>
        /// <param name="player"></param>
        /// <param name="sim"></param>
        public override void Execute(GameState currentState, GamePlayer player, bool sim)
        {
            CardGame game = currentState.GameData;

            DealState info = currentState as DealState;
            if (info == null)
                throw new ArgumentException("The given state could not be parsed, DealAllCardsAction is probably not called from the DealState", "currentState");

            // The sim flag is passed along with the coroutine to StartCoroutine.
            StartCoroutine(DealCards(game, info), sim);
        }

        #endregion

        /// <summary>
        /// Coroutine doing the dealing of the cards.
        /// </summary>
        /// <param name="game"></param>
        /// <param name="info"></param>
        /// <returns></returns>
        private IEnumerator DealCards(CardGame game, DealState info)
        {
            //Activate the dealer, so everyone knows who is dealing.
            if (game.Dealer != null)
                game.ActivatePlayer(game.Dealer, true);

            CardRegion deck = info.FromRegion;

            //First some players receive a fixed set of cards.
            CardRegion playerOneRegion = game.GetRegion("hand", game.Players[0]);
            // Player one gets ace through seven of spades, which is already a complete sequence.
            deck.GetCard("1_spades_one").Region = playerOneRegion;
            deck.GetCard("2_spades_two").Region = playerOneRegion;
            deck.GetCard("3_spades_three").Region = playerOneRegion;
            deck.GetCard("4_spades_four").Region = playerOneRegion;
            deck.GetCard("5_spades_five").Region = playerOneRegion;
            deck.GetCard("6_spades_six").Region = playerOneRegion;
            deck.GetCard("7_spades_seven").Region = playerOneRegion;


            CardRegion playerTwoRegion = game.GetRegion("hand", game.Players[1]);
            // The 4 of hearts goes to player two, so player four's hearts ace to three can be laid
            // off with it.
            deck.GetCard("4_hearts_four").Region = playerTwoRegion;

            CardRegion playerFourRegion = game.GetRegion("hand", game.Players[3]);
            deck.GetCard("1_hearts_one").Region = playerFourRegion;
            deck.GetCard("2_hearts_two").Region = playerFourRegion;
            deck.GetCard("3_hearts_three").Region = playerFourRegion;

            //Then the target regions are filled up and the discard pile gets a card.
            foreach (CardRegion region in info.ToRegions)
            {
                // Starting at the region's current count lets the preset cards count toward
                // DealTimes, so every hand still ends up holding DealTimes cards.
                for (int i = region.CardCount; i < info.DealTimes; ++i)
                {
                    deck.Cards.Last().Region = region;
                }
            }

            // After the hands are filled, the next card from the end of the deck starts the
            // discard pile.
            deck.Cards.Last().Region = game.GetRegion("discard-pile");

            //Wait a moment.
            yield return WaitForSeconds(info.DelayBetweenEachCard);

            //And finish by moving all other cards to the stock pile.
            while (deck.Cards.Count > 0)
            {
                // Cards are taken from the front here, while the deals above take from the back.
                deck.Cards.First().Region = game.GetRegion("stock-pile");
            }

            FinishDeal(game, info);
        }

        /// <summary>
        /// Finishes the dealing
        /// </summary>
        /// <param name="game"></param>
        /// <param name="info"></param>
        private void FinishDeal(CardGame game, DealState info)
        {
            // With no next players listed, everyone is deactivated rather than leaving the dealer
            // active.
            if (info.NextPlayers == null || info.NextPlayers.Count == 0)
                game.DeactivateAllPlayers();
            else
                game.ActivatePlayers(info.NextPlayers, true);

            ReturnState(info.NextState);
        }
    }
}
