/*
 * Chooses which card a computer-controlled player plays in a card game, and writes a step-by-step
 * explanation of each choice to the debug console. GetCardToPlay loads the player's hand and a
 * playable subset into fields, then runs a chain of checks. When those checks find nothing,
 * control passes to HandleAIWithoutBoodleCardInHand, then HandleAIWithNoTwos, then
 * HandleAILookingForAStraight; each of these returns a card or hands on to the next. The helpers
 * read those two fields and the game's regions, so their results are only meaningful during a
 * GetCardToPlay call. Run searches climb one InternalValue at a time within a suit, using
 * DoIHaveTheNextCard and GetNextCardLocation to find where the next card sits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

using System.Linq;

namespace JalvaNor.Bulldog.Game.Michigan
{
    /**
     * Michigan AI
     *
     * @since 0.0.1
     **/
    public class MichiganAI : IAIBehaviour
    {
        /// <summary>
        /// Supplies CGManager, whose regions every search below reads; it is set once, in the
        /// constructor.
        /// </summary>
        private BaseGame game;
        /// <summary>
        /// Refreshed at the start of each GetCardToPlay call and read by every helper, so the
        /// helpers give meaningful results only inside that call.
        /// </summary>
        private List<IRegionObject> playersHand;
        /// <summary>
        /// Derived from playersHand by MichiganUtil. Most final choices come from this list, but
        /// the starting-phase branch and the boodle-distance branch return cards taken from
        /// playersHand instead.
        /// </summary>
        private List<IRegionObject> possibleCardsToPlay;

        public const bool DEBUG_LOG = true;

        #region Reasoning

        /// <summary>
        /// Collects the explanation of the current decision across all strategy methods;
        /// LogTheReasoning prints it and replaces it with a new buffer holding only a header line.
        /// </summary>
        private StringBuilder reasoning = new StringBuilder();

        public MichiganAI(BaseGame game)
        {
            this.game = game;
            reasoning.AppendLine("Click to see the reasoning of the AI player");
        }

        #endregion

        /// <summary>
        /// Resets the AI, prepares it for a new game
        /// </summary>
        public void ResetAI()
        {
        }

        /// <summary>
        /// Sets the initial deck
        /// </summary>
        /// <param name="deck">Deck.</param>
        public void SetDeck(List<IRegionObject> deck)
        {
        }

        /// <summary>
        /// Called when a card is being thrown, use this to catch the information if you want to keep track of the cards or the players throwing.
        /// Every player gets this call, and you can react accordingly.
        /// </summary>
        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
        }

        /// <summary>
        /// Handler for asking the AI which card to play
        /// </summary>
        /// <returns>The card to play.</returns>
        /// <param name="player">current player.</param>
        /// <param name="region">The region where the card is being played from.</param>
        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            playersHand = MichiganUtil.GetPlayerHand(game.CGManager, player);
            // Every later step works from this list or from the full hand; when the list holds
            // exactly one card, the decision is made immediately below.
            possibleCardsToPlay = MichiganUtil.GetPossibleCardsToPlay(playersHand);
            reasoning.AppendLine("I'm checking if I have only one suit in my hand");
            if (possibleCardsToPlay.Count == 1)
            {
                reasoning.AppendLine("I have only one suit in my hand, let's play the lowest card of that suit");
                LogTheReasoning();
                return possibleCardsToPlay[0];
            }

            reasoning.AppendLine("I don't have only one suit in my hand");
            reasoning.AppendLine("I'm checking if I have an ace as the lowest card");
            // FindLast returns the last card in list order whose InternalValue is 13, or null when
            // no such card is playable.
            IRegionObject aceAsLowestCard = possibleCardsToPlay.FindLast(value => ((ClassicCard) value.GetData()).InternalValue == 13);

            if (aceAsLowestCard != null)
            {
                reasoning.AppendLine("I have an ace as lowest card of a suit, let's play it!");
                LogTheReasoning();
                return aceAsLowestCard;
            }

            reasoning.AppendLine("I don't have an ace as the lowest card");
            reasoning.AppendLine("Checking if I have an boodle card as the lowest card");
            // Only boodle cards that are themselves playable count here; the first one in list
            // order is played.
            List<IRegionObject> boodlecards = GetBoodleCards(possibleCardsToPlay);
            if (boodlecards != null && boodlecards.Count > 0)
            {
                reasoning.AppendLine("I have a boodle card as the lowest card, let's play it!");
                LogTheReasoning();
                return boodlecards[0];
            }

            reasoning.AppendLine("I don't have a boodle card as the lowest card");

            reasoning.AppendLine("Checking if I have a stop card as the lowest card");

            // Playable cards that MichiganUtil reports as stop cards; the first one in list order
            // is played.
            List<IRegionObject> stopCards = possibleCardsToPlay.FindAll(value => MichiganUtil.IsStopCard(game.CGManager, value, false));

            if (stopCards.Count > 0)
            {
                reasoning.AppendLine("I have a stopcard, let's play it!");
                LogTheReasoning();
                return stopCards[0];
            }

            reasoning.AppendLine("I don't have a stopcard");

            reasoning.AppendLine("Checking if I have a boodle card in my hand");

            // This time the whole hand is searched, so a boodle card that is not yet playable can
            // still steer the choice toward its suit.
            List<IRegionObject> boodlecardsInHand = GetBoodleCards(playersHand);
            if (boodlecardsInHand != null && boodlecardsInHand.Count > 0)
            {
                reasoning.AppendLine("I have a boodle card in my hand");
                reasoning.AppendLine("If I have multiple boodle cards in my hand then check if I can play any of them");

                // Allows at most three cards held outside this hand and the table between the
                // suit's lowest playable card and the boodle card.
                IRegionObject boodleCardToPlay = CanWePlayABoodleCard(boodlecardsInHand, 3);
                if (boodleCardToPlay != null)
                {
                    reasoning.AppendLine("I can play the boodle card in the near future, let's play the lowest card of that suit!");
                    LogTheReasoning();
                    // Plays the last playable card, in list order, of the chosen boodle card's
                    // suit, starting the climb toward that boodle card.
                    return possibleCardsToPlay.FindLast(value => ((ClassicCard)boodleCardToPlay.GetData()).Suit == ((ClassicCard)value.GetData()).Suit);
                }
                else
                {
                    // Reached when no held boodle card is close enough; the call below is reached
                    // when the hand has no boodle card at all.
                    return HandleAIWithoutBoodleCardInHand();
                }
            }
            return HandleAIWithoutBoodleCardInHand();

        }

        #region Logging
        /// <summary>
        /// Every returning path of the decision chain calls this exactly once, so each decision
        /// produces one console entry and the next decision starts with a new explanation.
        /// </summary>
        public void LogTheReasoning()
        {
            DebugConsole.Log(reasoning.ToString());
            reasoning = new StringBuilder();
            reasoning.AppendLine("Click here to see the reasoning of the AI player");
        }
        #endregion

        /**
         * Gets all the boodle cards in the given deck
         *
         * @since 0.0.1
         *
         * @param cards the cards list
         * @return all the boodle cards in the given deck
         **/
        private static List<IRegionObject> GetBoodleCards(List<IRegionObject> cards)
        {
            // MichiganUtil.IsBoodleCard yields the marker "no-boodle" for ordinary cards, and
            // anything else marks a boodle card. The result is a new list, empty when nothing
            // matches.
            return cards.Where(card => !MichiganUtil.IsBoodleCard(card).Equals("no-boodle")).ToList();
        }

        /**
         * Check if the AI has a lot of cards left and if that is the case can the AI play a Boodle card as a "safe" card.
         *
         * @since 0.0.1
         *
         * @param boodleCards the AI's Boodle card list
         * @param numberOfCardsAllowed the number of cards remaining allowed if the AI wants to play the "safe card" strategy 
         * @return the Boodle card if the AI should use it this round as a safe card, otherwise NULL
         **/
        private IRegionObject CanWePlayABoodleCard(List<IRegionObject> boodleCards, int numberOfCardsAllowed)
        {
            // Maps each held boodle card to the number of cards held elsewhere between it and its
            // suit's lowest playable card. Add throws if the same card object appears twice in
            // boodleCards.
            Dictionary<IRegionObject, int> boodleCardsAndCardsRemainingMap = new Dictionary<IRegionObject, int>();
            foreach (IRegionObject boodleCard in boodleCards)
            {
                boodleCardsAndCardsRemainingMap.Add(boodleCard, 0);
                IRegionObject cardToStart = MichiganUtil.GetLowestCardOfSuit(possibleCardsToPlay, ((ClassicCard)boodleCard.GetData()).Suit);
                IRegionObject cardToSearch = cardToStart;
                // The loop climbs one InternalValue at a time and ends when it reaches the boodle
                // card object itself, compared by reference. Example: lowest playable card 4 and
                // boodle card 8, with 5 in this hand, 6 on the table and 7 in another hand. The 5
                // and the 6 cost nothing, the 7 adds one, and then 8 is found in this hand, giving
                // a count of 1.
                while (cardToSearch != boodleCard)
                {
                    KeyValuePair<bool, IRegionObject> PlayerHandTuple = DoIHaveTheNextCard(cardToSearch);

                    // Cards in this hand add nothing to the count.
                    if (PlayerHandTuple.Key)
                    {
                        cardToSearch = PlayerHandTuple.Value;
                    }
                    else
                    {
                        KeyValuePair<IRegion, IRegionObject> regionTuple = GetNextCardLocation(cardToSearch);
                        // Cards already on the table cost nothing. Any other location, including
                        // not found, counts as one card that another player must supply.
                        if (regionTuple.Key != null && regionTuple.Key.GetData().Name != null && regionTuple.Key.GetData().Name.Equals("card-table-region"))
                        {
                            cardToSearch = regionTuple.Value;
                        }
                        else
                        {
                            cardToSearch = regionTuple.Value;
                            boodleCardsAndCardsRemainingMap[boodleCard] = boodleCardsAndCardsRemainingMap[boodleCard] + 1;
                        }
                    }
                }
            }

            // 52 starts above any count reachable here, and strict less-than keeps the first
            // enumerated boodle card on ties.
            int minCardsRemaining = 52;
            IRegionObject boodleCardWithMinCardsRemaining = null;
            foreach (IRegionObject boodleCard in boodleCardsAndCardsRemainingMap.Keys)
            {
                if (boodleCardsAndCardsRemainingMap[boodleCard] < minCardsRemaining)
                {
                    minCardsRemaining = boodleCardsAndCardsRemainingMap[boodleCard];
                    boodleCardWithMinCardsRemaining = boodleCard;
                }
            }

            // Example: counts of 1 and 5 with numberOfCardsAllowed 3 return the card with count 1;
            // counts of 4 and 5 return null.
            return minCardsRemaining <= numberOfCardsAllowed ? boodleCardWithMinCardsRemaining : null;
        }

        /**
         * Defines the AI when it has no boodle card in it's hand
         *
         * @since 0.0.1
         *  
         * @return the card that should be played
         **/
        private IRegionObject HandleAIWithoutBoodleCardInHand()
        {
            reasoning.AppendLine("Checking if I'm in the starting phase of the game");
            if (MichiganUtil.IsGameInTheStartingPhase(game.CGManager))
            {
                reasoning.AppendLine("Game is in the starting phase");
                reasoning.AppendLine("Checking if I have 2's");
                // Cards with InternalValue 1 are the ones the reasoning text calls twos. They come
                // from the full hand, not from possibleCardsToPlay.
                List<IRegionObject> twos = playersHand.FindAll(value => ((ClassicCard)value.GetData()).InternalValue == 1);
                if (twos != null && twos.Count > 0)
                {
                    reasoning.AppendLine("I have two's, I will play the 2 with the most cards in it's suit");
                    // Starts with a count of 0. Each two counts itself in its suit, so the first
                    // one examined always replaces this default and a real card is returned.
                    KeyValuePair<IRegionObject, int> twoWithTheMostCardsOfItsSuit = default(KeyValuePair<IRegionObject, int>);
                    twos.ForEach(value =>
                    {
                        int amountOfCardsInItsSuit = playersHand.FindAll(card => ((ClassicCard)value.GetData()).Suit == ((ClassicCard) card.GetData()).Suit).Count;
                        // Strict comparison keeps the earlier card on ties: suit counts of 3 and 3
                        // return the first two, while counts of 2 and 5 return the second.
                        if (twoWithTheMostCardsOfItsSuit.Value < amountOfCardsInItsSuit)
                        {
                            twoWithTheMostCardsOfItsSuit = new KeyValuePair<IRegionObject, int>(value, amountOfCardsInItsSuit);
                        }
                    });
                    LogTheReasoning();
                    return twoWithTheMostCardsOfItsSuit.Key;
                }

                reasoning.AppendLine("I don't have any two");
                return HandleAIWithNoTwos();
            }

            reasoning.AppendLine("Game is not in the starting phase");
            // Both the no-twos case and the later phase fall through to the same next strategy.
            return HandleAIWithNoTwos();
        }

        /**
         * Defines the AI if it doesn't have any two in it's hand, best case straight or followup cards.
         *
         * @since 0.0.1
         *  
         * @return the card that should be played
         **/
        private IRegionObject HandleAIWithNoTwos()
        {
            reasoning.AppendLine("Checking if I have a lot of cards");
            // Uses integer arithmetic: 52 divided by the number of players, plus 1, then halved.
            // With 4 players, 13 + 1 = 14, halved gives 7, so 7 cards or fewer count as small;
            // with 3 players the limit is 9.
            if (((52 / MichiganUtil.GetNumberOfPlayersInGame(game.CGManager) + 1) / 2) >= playersHand.Count)
            {
                reasoning.AppendLine("I have a small amount of cards");
                List<IRegionObject> boodles = GetBoodleCards(playersHand);
                if (boodles != null && boodles.Count > 0)
                {
                    // Finds the boodle card whose suit has the fewest cards in this hand, which is
                    // at least 1 since the boodle card counts itself, and records the lowest
                    // playable card of that suit.
                    int minCardsOfSuit = 52;
                    IRegionObject cardToPlay = null;
                    foreach (IRegionObject boodle in boodles)
                    {
                        int amountOfSuiteCards =
                           MichiganUtil.GetCardsWithSuit(playersHand,
                               ((ClassicCard)
                                   boodle.GetData()).Suit).Count;

                        if (amountOfSuiteCards < minCardsOfSuit)
                        {
                            minCardsOfSuit = amountOfSuiteCards;
                            cardToPlay = MichiganUtil.GetLowestCardOfSuit(possibleCardsToPlay,
                                ((ClassicCard)
                                    boodle.GetData()).Suit);
                        }
                    }

                    // Plays toward that boodle card only when its suit has at most three cards in
                    // hand; otherwise the straight search decides.
                    if (minCardsOfSuit <= 3)
                    {
                        LogTheReasoning();
                        return cardToPlay;
                    }
                    else
                    {
                        return HandleAILookingForAStraight();
                    }
                }
                else
                {
                    return HandleAILookingForAStraight();
                }
            }

            reasoning.AppendLine("I have a lot of cards");
            return HandleAILookingForAStraight();
        }

        /**
        * Defines the AI if it doesn't have any card in it's hand, best case straight or followup cards.
        *
        * @since 0.0.1
        *  
        * @return the card that should be played
        **/
        private IRegionObject HandleAILookingForAStraight()
        {
            // First tries a playable card that starts a run scoring at least three, counting the
            // starting card.
            IRegionObject card = CheckForStraightsOrCloseStraights(3);

            if (card != null)
            {
                reasoning.AppendLine("I have a card that is in a straight");
                LogTheReasoning();
                return card;
            }

            reasoning.AppendLine("I don't have a card in a straight");
            reasoning.AppendLine("Checking if all the boodle cards are played");

            // Counts the boodle cards still in any hand region: this player's hand, the others'
            // hands and player-widow. Cards on the table are not in these regions.
            List<IRegionObject> boodles = GetBoodleCards(GetAllHandCards());
            // Every path inside this branch returns, so the code after it runs only when four or
            // more boodle cards remain in hand regions.
            if (boodles.Count < 4)
            {
                if (boodles.Count == 0)
                {
                    reasoning.AppendLine("All the boodle cards are played");

                    // Relaxed run search, where a score of two is enough.
                    IRegionObject cardWithAFollowUp = CheckForStraightsOrCloseStraights(2);
                    if (cardWithAFollowUp != null)
                    {
                        reasoning.AppendLine("Play the card that has at least a straight of 2 followups");
                        LogTheReasoning();
                        return cardWithAFollowUp;
                    }

                    reasoning.AppendLine("Let's play the lowest card possible");
                    LogTheReasoning();
                    return MichiganUtil.GetLowestCard(possibleCardsToPlay);
                }
                else
                {
                    reasoning.AppendLine("there are boodle cards that aren't played");
                    reasoning.AppendLine("Checking if I have one of the boodle cards");

                    IRegionObject boodleCardOnPlayerHand = null;

                    // The nested loop keeps the last match in hand order, and Equals decides
                    // whether two cards match.
                    foreach (IRegionObject handCard in playersHand)
                    {
                        foreach (IRegionObject boodleCard in boodles)
                        {
                            if (handCard.Equals(boodleCard))
                            {
                                boodleCardOnPlayerHand = handCard;
                            }
                        }
                    }

                    if (boodleCardOnPlayerHand != null)
                    {
                        reasoning.AppendLine("We have a boodle card, let's play the lowest card of it's suit");
                        LogTheReasoning();
                        return MichiganUtil.GetLowestCardOfSuit(possibleCardsToPlay,
                            ((ClassicCard)
                                boodleCardOnPlayerHand.GetData()).Suit);
                    }
                    else
                    {
                        reasoning.AppendLine("We don't have the boodle card");
                        reasoning.AppendLine("Do I have a card of which the boodle card of it's suit is played");
                        // Skips every suit whose boodle card is still in some hand region.
                        IRegionObject cardWithPlayedBoodle =
                            GetLowestCardOfWhichTheSuitBoodleIsPlayedWithTheMostAmountOfCardsInItsSuit(boodles);
                        if (cardWithPlayedBoodle != null)
                        {
                            reasoning.AppendLine("I have a card of which the suit boodle is already played, let's play that card!");
                            LogTheReasoning();
                            return cardWithPlayedBoodle;
                        }
                        else
                        {
                            reasoning.AppendLine("I don't have such a card, let's just play the lowest card that I have");
                            reasoning.AppendLine("I will check if I have a straight ish card with 2 follow ups");
                            IRegionObject cardWithAtLeastATwoFollowup = CheckForStraightsOrCloseStraights(2);
                            if (cardWithAtLeastATwoFollowup != null)
                            {
                                reasoning.AppendLine("I have a straight ish card, let's play it");
                                LogTheReasoning();
                                return cardWithAtLeastATwoFollowup;
                            }

                            reasoning.AppendLine("I don't have such a card, let's just play the card with the most amount of cards in it's suit");
                            LogTheReasoning();
                            // MichiganUtil decides this fallback from the full hand and the
                            // playable cards.
                            return MichiganUtil.GetCardWithMostAmountOfSuitCards(playersHand, possibleCardsToPlay);
                        }
                    }
                }
            }

            reasoning.AppendLine("Checking if I have a boodle card");

            List<IRegionObject> boodleCards = GetBoodleCards(playersHand);

            if (boodleCards.Count > 0)
            {
                reasoning.AppendLine("I have a boodle card");
                IRegionObject cardToPlay = null;
                // For each held boodle card, counts the ranks between it and the lowest card of
                // its suit in the full hand, and plays the lowest card with the smallest gap. 52
                // is the initial bound, and strict comparison keeps the first on ties. The card
                // returned comes from playersHand, not from possibleCardsToPlay.
                int minRanksInbetweenLowestCard = 52;
                foreach (IRegionObject boodle in boodleCards)
                {
                    IRegionObject lowestCard = MichiganUtil.GetLowestCardOfSuit(playersHand,
                        ((ClassicCard)boodle.GetData()).Suit);
                    int ranksInbetweenLowestCard =
                        MichiganUtil.GetNumberOfRanksInBetween(boodle, lowestCard);

                    if (ranksInbetweenLowestCard < minRanksInbetweenLowestCard)
                    {
                        minRanksInbetweenLowestCard = ranksInbetweenLowestCard;
                        cardToPlay = lowestCard;
                    }
                }

                reasoning.AppendLine("Let's play the card who's boodle card has the best potential");
                LogTheReasoning();
                return cardToPlay;
            }

            reasoning.AppendLine("We don't have a boodle card");
            reasoning.AppendLine("Let's play the card with the most cards in its suit");
            LogTheReasoning();
            return MichiganUtil.GetCardWithMostAmountOfSuitCards(playersHand, possibleCardsToPlay);
        }

        /// <summary>
        /// Scores each playable card by climbing its suit. Cards in this hand raise the score,
        /// cards on the table are passed over without cost, and the climb stops at the second card
        /// found elsewhere or at InternalValue 13. Example: start 5, own 6, table 7, own 8,
        /// elsewhere 9, own 10, elsewhere 11 scores 4 (5, 6, 8, 10). The highest score wins, with
        /// earlier cards winning ties, and the card is returned only if its score reaches
        /// followups.
        /// </summary>
        private IRegionObject CheckForStraightsOrCloseStraights(int followups)
        {
            // Starting at 1 means a card with no own cards above it, which scores 1, is never the
            // result.
            int biggestFollowups = 1;
            IRegionObject followupsStartCard = null;

            foreach (IRegionObject card in possibleCardsToPlay)
            {
                IRegionObject followUpCard = card;
                int accepetedFollowUps = 0;
                int followups2 = 1;

                while (accepetedFollowUps < 2)
                {
                    if (((ClassicCard)followUpCard.GetData()).InternalValue == 13)
                    {
                        // Adding 2 meets the loop bound at once, so nothing above 13 is searched.
                        accepetedFollowUps += 2;
                    }
                    else
                    {
                        KeyValuePair<bool, IRegionObject> playerHandTuple = DoIHaveTheNextCard(followUpCard);

                        if (playerHandTuple.Key)
                        {
                            followUpCard = playerHandTuple.Value;
                            followups2++;
                        }
                        else
                        {
                            KeyValuePair<IRegion, IRegionObject> regionTuple = GetNextCardLocation(followUpCard);
                            if (regionTuple.Key != null && regionTuple.Key.GetData().Name != null &&
                                regionTuple.Key.GetData().Name.Equals("card-table-region"))
                            {
                                followUpCard = regionTuple.Value;
                            }
                            else
                            {
                                followUpCard = regionTuple.Value;
                                // The first card held outside is tolerated; the second one ends
                                // the climb.
                                accepetedFollowUps++;
                            }
                        }
                    }
                }

                if (followups2 > biggestFollowups)
                {
                    biggestFollowups = followups2;
                    followupsStartCard = card;
                }
            }
            return biggestFollowups >= followups ? followupsStartCard : null;
        }

        /// <summary>
        /// Finds the card one InternalValue above the given card in the same suit, looking only in
        /// player-widow (matched by Id) and in regions named hand or card-table-region, in
        /// GetRegions order. It returns the first region and card found, or a pair of nulls when no
        /// examined region holds that card.
        /// </summary>
        private KeyValuePair<IRegion, IRegionObject> GetNextCardLocation(IRegionObject card)
        {
            IRegion region = null;
            IRegionObject nextCard = null;
            foreach (IRegion regionToExamine in game.CGManager.GetRegions())
            {
                // Stops at the start of the next iteration once a match has been recorded.
                if (region != null && nextCard != null)
                {
                    break;
                }

                // && binds tighter than ||, so the Name null check guards only the two Name
                // comparisons; player-widow is matched by Id.
                if (regionToExamine.GetData().Id.Equals("player-widow") || regionToExamine.GetData().Name != null &&(
                        regionToExamine.GetData().Name.Equals("hand")
                        || regionToExamine.GetData().Name.Equals("card-table-region")
                    ))
                {
                    bool ChekSuit(IRegionObject obj) =>
                        ((ClassicCard)obj.GetData()).Suit == ((ClassicCard)card.GetData()).Suit
                        && ((ClassicCard)obj.GetData()).InternalValue ==
                        ((ClassicCard)card.GetData()).InternalValue + 1;

                    IEnumerable<IRegionObject> regionObjectLists =
                        regionToExamine.GetRegionObjectList().Where(ChekSuit);

                    foreach (IRegionObject obj in regionObjectLists)
                    {
                        region = regionToExamine;
                        nextCard = obj;
                        break;
                    }
                }
            }
            return new KeyValuePair<IRegion, IRegionObject>(region, nextCard);
        }

        private KeyValuePair<bool, IRegionObject> DoIHaveTheNextCard(IRegionObject card)
        {
            // Looks only in playersHand for the same suit at InternalValue + 1; returns true with
            // the first match, or false with null.
            List<IRegionObject> listH = playersHand.FindAll(value => ((ClassicCard)value.GetData()).Suit == ((ClassicCard)card.GetData()).Suit && ((ClassicCard)value.GetData()).InternalValue == ((ClassicCard)card.GetData()).InternalValue + 1);
            return listH.Count <= 0 ? new KeyValuePair<bool, IRegionObject>(false, null) : new KeyValuePair<bool, IRegionObject>(true, listH[0]);
        }

        private List<IRegionObject> GetAllHandCards()
        {
            List<IRegionObject> alleHandCards = new List<IRegionObject>();
            // Selects regions with the same Id and Name tests as GetNextCardLocation, except the
            // table, so the result holds every hand's cards plus player-widow.
            game.CGManager.GetRegions().FindAll(value => value.GetData().Id == "player-widow" || (value.GetData().Name != null && value.GetData().Name.Equals("hand"))).ForEach(region =>
            {
                alleHandCards.AddRange(region.GetRegionObjectList());
            });
            return alleHandCards;
        }

        private IRegionObject GetLowestCardOfWhichTheSuitBoodleIsPlayedWithTheMostAmountOfCardsInItsSuit(List<IRegionObject> boodleCardsInHand)
        {
            // Works on a copy, so removing cards leaves possibleCardsToPlay untouched.
            List<IRegionObject> list = new List<IRegionObject>();
            list.AddRange(possibleCardsToPlay);

            // Drops playable cards whose suit matches any card in the given list.
            foreach (IRegionObject card in possibleCardsToPlay.Where(card =>
                boodleCardsInHand.Any(boodle =>
                    ((ClassicCard)card.GetData()).Suit == ((ClassicCard)boodle.GetData()).Suit)))
            {
                list.Remove(card);
            }

            IRegionObject cardThatShouldBePlayed = null;
            int amountOfCardsInTheirSuit = 0;

            // Picks the remaining card whose suit has the most cards in this hand, keeping the
            // first on ties; returns null if no card remains or none counts above 0.
            foreach (IRegionObject card in list)
            {
                int amountOfCardsInHisSuit = MichiganUtil.GetCardsWithSuit(playersHand, ((ClassicCard)card.GetData()).Suit).Count;
                if (amountOfCardsInHisSuit > amountOfCardsInTheirSuit)
                {
                    cardThatShouldBePlayed = card;
                    amountOfCardsInTheirSuit = amountOfCardsInHisSuit;
                }
            }
            return cardThatShouldBePlayed;
        }
    }
}
