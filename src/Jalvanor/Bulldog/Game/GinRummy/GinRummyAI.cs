/*
 * Drives a computer Gin Rummy player's draw and discard choices and keeps a running model of which
 * cards the opponent probably holds. The game's event callbacks feed that model. A card the
 * opponent takes from the discard pile goes into _knownCardsOfOtherPlayers and seeds guessed
 * neighbours in _assumedCardsOfOtherPlayer, each with a certainty between 0 and 1. Discards and
 * stock draws that touch a guessed card prune it and rebuild the guesses from the known cards. The
 * decision methods rebuild the hand through GeneratePlayerHand, then score deadwood cards by
 * weighing their own worth against the chance that throwing them feeds an opponent meld. The
 * discard-pile draw callback must run before GetCardToDiscard, because GetCardToDiscard relies on
 * _lastCardDrawnFromDiscardPile to avoid throwing that card straight back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.GinRummy.View;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.GinRummy{
    /// <summary>
    /// Both opponent collections are plain fields and are not keyed by player. Every player other
    /// than _owner therefore writes into the same known and assumed collections.
    /// </summary>
    public class GinRummyAI : IAIBehaviour {
        /// <summary>
        /// The game is kept so that later calls can read the hand, stock-pile and discard-pile
        /// regions by id. The owner is the player this instance decides for.
        /// </summary>
        public GinRummyAI(GinRummyGame game, CobraPlayer owner) {
            this.game = game;
            _owner = owner;
        }

        public void ResetAI() {}

        public void SetDeck(List<IRegionObject> d) {}

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region) {}

        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region) { return null; }

        /// <summary>
        /// The owner's own stock draw proves the card is not in the opponent's hand, so any guess
        /// about it is dropped. Stock draws by other players are not visible here and change
        /// nothing.
        /// </summary>
        public void CardDrawnFromStockPile(IRegionObject cv, CobraPlayer p) {
            if (_owner == p) {
                Log("GinRummyAI::Updated latest hand");
                
                // RemoveAssumedCard also removes guesses that hung on this card and then rebuilds
                // all certainties, so it only runs when the card really was a guess.
                if (_assumedCardsOfOtherPlayer.ContainsKey(cv)) {
                    Log(CombinationUtil.CardToString(cv) + " drawn from stock pile by " + p.Name() +
                        " was part of assumed cards, it has been removed");
                    RemoveAssumedCard(cv, p);
                }
            }
        }

        /// <summary>
        /// A discard-pile draw is public information. For the owner it is remembered so the card is
        /// not thrown back. For anyone else the card becomes a known opponent card, and its
        /// neighbours are guessed.
        /// </summary>
        public void CardDrawnFromDiscardPile(IRegionObject cv, CobraPlayer p) {
            if (_owner == p) {
                Log("GinRummyAI::Updated latest hand");
                // Read by GetCardToDiscard and cleared again in CardDiscardedByPlayer once the
                // owner has discarded.
                _lastCardDrawnFromDiscardPile = cv;
            }

            // The Contains check keeps a card that is drawn twice from being added twice. Each
            // known card is later a seed in RemoveAssumedCard, so a duplicate would be seeded
            // twice.
            if (_owner != p && !_knownCardsOfOtherPlayers.Contains(cv)) {
                DebugConsole.Log("knownCardsOfOtherPlayer.Add " + CombinationUtil.CardToString(cv));
                _knownCardsOfOtherPlayers.Add(cv);

                // If this card was thrown away by other player and known again, certainty of its location for possible extensions/sets becomes 100%
                if (_assumedCardsOfOtherPlayer.ContainsKey(cv)) _assumedCardsOfOtherPlayer[cv].Certainty = 1f;
                else _assumedCardsOfOtherPlayer.Add(cv, new AssumedCardInformation() {Certainty = 1f, ParentCards = new List<IRegionObject>()});

                DebugConsole.Log("Known cards of " + p.Name() + ": " + CombinationUtil.CardsToString(_knownCardsOfOtherPlayers));
                // Runs after the card is added to the known list. The final filter in
                // GenerateAssumedCardsAndCertaintyPercentages relies on that to leave the seed
                // card at certainty 1.
                GenerateAssumedCardsAndCertaintyPercentages(cv, p);

                LogAssumedCards(p);
            }
        }

        /// <summary>
        /// The owner's discard ends the protection of the card it last took from the discard pile.
        /// An opponent's discard shows that the card has left their hand.
        /// </summary>
        public void CardDiscardedByPlayer(IRegionObject cv, CobraPlayer p) {
            if (_owner == p) {
                _lastCardDrawnFromDiscardPile = null;
            }
            
            // Removal from the known list happens first. RemoveAssumedCard then reseeds guesses
            // only from the cards the opponent still visibly holds.
            if (_owner != p) {
                if (_knownCardsOfOtherPlayers.Contains(cv)) {
                    DebugConsole.Log("knownCardsOfOtherPlayer.Remove " + CombinationUtil.CardToString(cv));
                    _knownCardsOfOtherPlayers.Remove(cv);
                    DebugConsole.Log("Known cards of " + p.Name() + ": " + CombinationUtil.CardsToString(_knownCardsOfOtherPlayers));
                }

                if (_assumedCardsOfOtherPlayer.ContainsKey(cv)) {
                    Log(CombinationUtil.CardToString(cv) + " discarded by " + p.Name() +
                        " was part of assumed cards, it has been removed");
                    RemoveAssumedCard(cv, p);
                }
            }
        }

        /// If false, indicates the card should not be taken and another card from the stockpile should be drawn instead
        public bool DrawCardFromDiscardPile(IRegionObject discardPileCard,
            List<IRegionObject> cards) {
            
            // A random early accept for low cards. When it fires, the meld comparison below is
            // skipped and _latestHand is not rebuilt.
            if (ShouldTakeLowDeadwoodCard(discardPileCard)) {
                return true;
            }

            // The hand is rebuilt from the given cards, so the comparison uses the current hand.
            _latestHand = GeneratePlayerHand(cards);

            // Runs and sets are put into one list only so their values can be summed in a single
            // loop.
            List<List<IRegionObject>> combinations = new List<List<IRegionObject>>();

            combinations.AddRange(_latestHand.Runs);
            combinations.AddRange(_latestHand.Sets);

            // This sums GetDeadwoodValue over the melded runs and sets, not over the leftover
            // cards.
            int meldedValueOfCurrentCards = 0;

            // For example, a hand holding a run worth 15 gives 15 here. If adding the offered card
            // makes a set worth 7 as well, the new total below is 22.
            foreach (var combination in combinations) {
                meldedValueOfCurrentCards += GinRummyUtil.GetDeadwoodValue(combination);
            }

            // A copy is made so the caller's list is left unchanged when the offered card is
            // added.
            List<IRegionObject> cardsIncludingDiscardPileCard = new List<IRegionObject>(cards);
            cardsIncludingDiscardPileCard.Add(discardPileCard);
            var newHand = GeneratePlayerHand(cardsIncludingDiscardPileCard);

            combinations = new List<List<IRegionObject>>();

            combinations.AddRange(newHand.Runs);
            combinations.AddRange(newHand.Sets);

            int meldedValueOfNewCards = 0;

            foreach (var combination in combinations) {
                meldedValueOfNewCards += GinRummyUtil.GetDeadwoodValue(combination);
            }

            // The card is taken only when it strictly raises the melded total. A card that leaves
            // melds unchanged, or only reshuffles them at equal value, goes back to the stock
            // choice.
            return meldedValueOfNewCards > meldedValueOfCurrentCards;
        }

        /// <summary>
        /// Picks a deadwood card. Cards that would finish or extend a combination with the
        /// opponent's known cards are avoided first. Among the rest, the highest
        /// WeighUpValuesAgainstEachOther score wins.
        /// </summary>
        public IRegionObject GetCardToDiscard(List<IRegionObject> playerHand) {
            _latestHand = GeneratePlayerHand(playerHand);

            // A copy is made because entries are removed from the list below.
            List<IRegionObject> deadwoodCards = new List<IRegionObject>(_latestHand.DeadwoodCards);

            // The card just taken from the discard pile is never thrown straight back. Note that
            // this removes it from a copy of the cached hand's DeadwoodCards list.
            if (_lastCardDrawnFromDiscardPile != null &&
                deadwoodCards.Contains(_lastCardDrawnFromDiscardPile)) {
                deadwoodCards.Remove(_lastCardDrawnFromDiscardPile);
            }

            /// Remove deadwood cards that would help other player to become closer to knock
            List<IRegionObject> allDeadwoodCards = new List<IRegionObject>(deadwoodCards);

            // The index only advances when nothing is removed, because removing shifts the next
            // card into slot i. The value 3 is passed on to DoesCardIncreaseCombinationCards.
            for (int i = 0; i < deadwoodCards.Count;) {
                if (GinRummyUtil.DoesCardIncreaseCombinationCards(deadwoodCards[i],
                        _knownCardsOfOtherPlayers, 3)) {
                    deadwoodCards.Remove(deadwoodCards[i]);
                }
                else {
                    i++;
                }
            }

            // This branch is reached only when there was deadwood but every candidate helps the
            // opponent. The choice then falls on the card whose opponent combination has the
            // smallest deadwood value.
            if (deadwoodCards.Count == 0 && allDeadwoodCards.Count != 0) {
                Log("All deadwood cards would help a combination for the other player!");
                IRegionObject cardToCheckForMostDeadwood = null;
                int lowestDeadwoodValueOfOptimalCardsToDiscard = 9999;
                
                // For each card, the larger value of the opponent set or run it could form is
                // kept. Only combinations of more than two cards count.
                foreach (var deadwoodCard in allDeadwoodCards) {
                    List<IRegionObject> sameRankCombinationForOtherPlayer =
                        CombinationUtil.CreateSameRankCombinationWithCard(deadwoodCard,
                            _knownCardsOfOtherPlayers);
                    int deadwoodValue = 0;
                    if (sameRankCombinationForOtherPlayer.Count > 2) {
                        deadwoodValue = GinRummyUtil.GetDeadwoodValue(sameRankCombinationForOtherPlayer);
                    }

                    List<IRegionObject> runForOtherPlayer =
                        CombinationUtil.CreateSameSuitSequenceCombinationWithCard(deadwoodCard,
                            _knownCardsOfOtherPlayers);
                    if (runForOtherPlayer.Count > 2) {
                        int deadWoodValueOfRun = GinRummyUtil.GetDeadwoodValue(runForOtherPlayer);
                        if (deadWoodValueOfRun > deadwoodValue) {
                            deadwoodValue = deadWoodValueOfRun;
                        }
                    }

                    // A value of 0 means no opponent combination of three or more cards was
                    // formed, so such cards are never chosen here. For example, with values 12, 0
                    // and 9, the card with 9 is chosen.
                    if (deadwoodValue < lowestDeadwoodValueOfOptimalCardsToDiscard &&
                        deadwoodValue != 0) {
                        lowestDeadwoodValueOfOptimalCardsToDiscard = deadwoodValue;
                        cardToCheckForMostDeadwood = deadwoodCard;
                    }
                }

                // When every candidate scored 0, one of all the deadwood cards is picked at
                // random.
                if (cardToCheckForMostDeadwood == null) {
                    return allDeadwoodCards[UnityEngine.Random.Range(0, allDeadwoodCards.Count)];
                }

                return cardToCheckForMostDeadwood;
            }

            // The start value of -1 lets the first card with a score of 0 or more win. The strict
            // comparison below keeps the earlier card on ties.
            IRegionObject cardToDiscard = null;
            float highestValue = -1f;
            
            Log("<color=green><size=\"14\">" + _owner.Name() + " starts weighing up values against each other</size></color>");
            foreach (var card in deadwoodCards) {
                var weightedValue = WeighUpValuesAgainstEachOther(card);
                if (highestValue < weightedValue) {
                    highestValue = weightedValue;
                    cardToDiscard = card;
                }
            }
            Log("<color=green><size=\"14\">" + _owner.Name() + " stops weighing up values against each other</size></color>");

            // This is reached when no deadwood remains after the last-drawn card was set aside, or
            // when every score was below -1. The pick then comes from the whole hand minus that
            // card.
            if (cardToDiscard == null) {
                Log("Discarding random card! This should not be necessary!");
                List<IRegionObject> cardsToChooseFrom = playerHand.FindAll(c => !c.Equals(_lastCardDrawnFromDiscardPile));
                return cardsToChooseFrom[UnityEngine.Random.Range(0, cardsToChooseFrom.Count)];
            }

            return cardToDiscard;
        }

        /// <summary>
        /// Chooses the card to throw when knocking. This is the highest-valued deadwood card or,
        /// with no deadwood, a card that can leave a long meld without breaking it.
        /// </summary>
        public IRegionObject GetCardToDiscardOnKnock(List<IRegionObject> playerHand) {
            IRegionObject cardThatIsDrawn = null;
            _latestHand = GeneratePlayerHand(playerHand);
            List<IRegionObject> deadwoodCards = _latestHand.DeadwoodCards;

            if (deadwoodCards.Count != 0) {
                // The reducer keeps the higher Value. On ties the later card wins because of <=.
                cardThatIsDrawn = deadwoodCards.Aggregate((cardA, cardB) =>
                    cardA.GetData().Value <= cardB.GetData().Value ? cardB : cardA);
                Log("GetCardToDiscardOnKnock::card that would be discarded in case of knock->" +
                    CombinationUtil.CardToString(cardThatIsDrawn));
            }
            else {
                // With no deadwood, only cards whose removal leaves a meld of at least three are
                // offered. These are the two ends of a run of four or more, and any member of a
                // set of four.
                List<IRegionObject> cardsInRunsMinusJoker = new List<IRegionObject>();
                
                foreach (var run in _latestHand.Runs) {
                    // Taking only First and Last keeps the rest of the run continuous, so this
                    // relies on runs being ordered by rank.
                    if (run.Count > 3) {
                        cardsInRunsMinusJoker.Add(run.First());
                        cardsInRunsMinusJoker.Add(run.Last());
                    }
                }

                foreach (var set in _latestHand.Sets) {
                    if (set.Count > 3) {
                        cardsInRunsMinusJoker.AddRange(set);
                    }
                }


                // When no run or set is longer than three, this list is empty.
                cardThatIsDrawn = cardsInRunsMinusJoker[UnityEngine.Random.Range(0, cardsInRunsMinusJoker.Count-1)];
                Log("GetCardToDiscardOnKnock::No more deadwood cards! Discarding " + CombinationUtil.CardToString(cardThatIsDrawn));
            }

            return cardThatIsDrawn;
        }

        // Return value between 0f and 1f that nominates the value for discarding this card from own hand
        private float WeighUpValuesAgainstEachOther(IRegionObject card) {
            // The opponent-risk check comes first, so a card that likely completes an opponent
            // meld is scored 0 without working out its uselessness.
            float certaintyOfOpponentCombinationsWithCard = GetCertaintyOfOpponentCombinationsWithCard(card);
            // At 0.8 or above the card gets the lowest score and is chosen only if all other
            // candidates also score 0 or less.
            if (certaintyOfOpponentCombinationsWithCard >= 0.8f) {
                Log("Certainty for " + CombinationUtil.CardToString(card) + " is " +
                    certaintyOfOpponentCombinationsWithCard +
                    " // Certainty too high, returning lowest value possible");
                return 0f;
            }

            // The uselessness weight is 1 - 0.6 = 0.4. The remaining 0.6 goes to how unlikely the
            // opponent can use the card.
            float uselessnessValue = GetUselessnessValue(card);
            float uselessnessValueWeight = 1f - _inverseCertaintyValueComparedToUselessnessValue;

            // Example: uselessness 0.5 and certainty 0.3 give 0.5 * 0.4 + 0.7 * 0.6 = 0.2 + 0.42 =
            // 0.62.
            float finalValue = uselessnessValue * uselessnessValueWeight + (1f - certaintyOfOpponentCombinationsWithCard) * _inverseCertaintyValueComparedToUselessnessValue;
            Log("Certainty for " + CombinationUtil.CardToString(card) + " is " + certaintyOfOpponentCombinationsWithCard +
                " // finalValue = ( " + uselessnessValue + " /  10f ) *  " + uselessnessValueWeight +
                " + (1 - " + certaintyOfOpponentCombinationsWithCard + ") * " + _inverseCertaintyValueComparedToUselessnessValue + " == <color=green>" + finalValue +
                "</color>");
            return finalValue;
        }

        // Check if there will be no extensions to sets available for both directions
        private float GetUselessnessValue(IRegionObject card) {
            // Reads the owner's hand region directly instead of using a hand passed in, so the
            // score reflects the current hand region.
            List<IRegionObject> playerCards = game.CGManager.GetRegion(_owner, "hand").GetRegionObjectList();
            // This overwrites the cached hand with the current hand region.
            _latestHand = GeneratePlayerHand(playerCards);
        
            Log("Get Uselessness Value of card " + CombinationUtil.CardToString(card));
            
            SUIT suit = ((ClassicCard) card.GetData()).Suit;
            int rank = ((ClassicCard) card.GetData()).Rank;

            // Three partial combinations are checked against the owner's other deadwood: a
            // same-rank pair, a two-card same-suit sequence, and cards two ranks away in the same
            // suit.
            List<IRegionObject> pair =
                CombinationUtil.CreateSameRankCombinationWithCard(card, _latestHand.DeadwoodCards);
            List<IRegionObject> runOfTwo =
                CombinationUtil.CreateSameSuitSequenceCombinationWithCard(card, _latestHand.DeadwoodCards);

            // Run with gap in the middle, this call checks for two cards with the same suit with exactly one rank between them
            List<IRegionObject> runWithGap = _latestHand.DeadwoodCards.FindAll(c => ((ClassicCard) c.GetData()).Suit.Equals(suit)
                                                                                    && (((ClassicCard) c.GetData()).Rank
                                                                                        .Equals(rank - 2) ||
                                                                                        ((ClassicCard) c.GetData()).Rank
                                                                                        .Equals(rank + 2)));

            // Adding the card itself means a count of 2 is one gap partner plus the card, and 3 is
            // a partner on each side.
            runWithGap.Add(card);

            // This keeps the lowest average deadwood found among the partial combinations.
            float lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand = 9999f;
            float totalAmountOfCards = 0f;

            // Each partial combination that can still be completed adds its expected number of
            // completing cards to totalAmountOfCards. It also lowers the best average deadwood
            // value if its average is smaller.
            if (pair.Count == 2) {
                float possibleCardsToAdd = AmountOfPossibleCardsToExtendPair(pair);
                totalAmountOfCards += possibleCardsToAdd;

                if (possibleCardsToAdd > 0f) {
                    // The average is the combined deadwood of the two cards divided by 2.
                    float averageDeadwoodValueOfPotentialCard = GinRummyUtil.GetDeadwoodValue(pair) / 2f;

                    if (averageDeadwoodValueOfPotentialCard < lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand) {
                        lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand = averageDeadwoodValueOfPotentialCard;
                    }

                    Log("Card is part of pair " + CombinationUtil.CardsToString(pair) + ", " + totalAmountOfCards +
                        " possible card(s), average deadwood value of pair is " +
                        lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand);
                }
            }

            if (runOfTwo.Count == 2) {
                float possibleCardsToAdd = AmountOfPossibleCardsToExtendRunOfTwo(runOfTwo);
                totalAmountOfCards += possibleCardsToAdd;

                if (possibleCardsToAdd > 0f) {
                    float averageDeadwoodValueOfPotentialCard = GinRummyUtil.GetDeadwoodValue(runOfTwo) / 2f;

                    if (averageDeadwoodValueOfPotentialCard <
                        lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand) {
                        lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand =
                            averageDeadwoodValueOfPotentialCard;
                    }

                    Log("Card is part of run of two " + CombinationUtil.CardsToString(runOfTwo) + ", " +
                        possibleCardsToAdd + " possible card(s), average deadwood value of run of two is " +
                        averageDeadwoodValueOfPotentialCard);
                }
            }

            // A count of 1 would be the card alone, so at least one gap partner is required.
            if (runWithGap.Count >= 2) {
                float possibleCardsToAdd = AmountOfPossibleCardsToExtendRunWithGap(runWithGap);
                totalAmountOfCards += possibleCardsToAdd;

                if (possibleCardsToAdd > 0f) {
                    // The divisor is the list length, so a card with gap partners on both sides
                    // averages over three cards.
                    float averageDeadwoodValueOfPotentialCard =
                        (float) GinRummyUtil.GetDeadwoodValue(runWithGap) / runWithGap.Count;

                    if (averageDeadwoodValueOfPotentialCard <
                        lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand) {
                        lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand =
                            averageDeadwoodValueOfPotentialCard;
                    }

                    Log("Card is part of run with gap " + CombinationUtil.CardsToString(runWithGap) + ", " +
                        possibleCardsToAdd + " possible card(s), average deadwood value of run with gap is " +
                        averageDeadwoodValueOfPotentialCard);
                }
            }

            // The card's own value weighs 1 - 0.6 = 0.4. The combination term weighs 0.6.
            float inverseValueOfWorstDeadwoodCardPotential = 1f - _uselessnessValueComparedToDeadwoodValue;

            // With no reachable combination the combination term takes its full weight of 0.6. For
            // example, a card of value 8 scores 0.8 * 0.4 + 0.6 = 0.92.
            if (totalAmountOfCards <= 0f) {
                Log("Card is not part of near run or near set");
                return card.GetData().Value / 10f * inverseValueOfWorstDeadwoodCardPotential + _uselessnessValueComparedToDeadwoodValue;
            }

            // More outs and cheaper partners lower the score. For example, an average of 5 with 2
            // outs and a card value of 5 give 5 / 10 / 2 * 0.6 + 5 / 10 * 0.4 = 0.15 + 0.2 = 0.35.
            float uselessnessValue = lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand / 10f / totalAmountOfCards * _uselessnessValueComparedToDeadwoodValue +
                                  card.GetData().Value / 10f * inverseValueOfWorstDeadwoodCardPotential;
            Log("UselessnesValue = (" + lowestDeadwoodValueOfClosestPotentialSameCardsInOwnHand + "/ 10f / " +
                totalAmountOfCards + ") * " +
                _uselessnessValueComparedToDeadwoodValue + "f + " + card.GetData().Value + " / 10f * " +
                inverseValueOfWorstDeadwoodCardPotential + "f == " + uselessnessValue);
            return uselessnessValue;
        }

        /// Returns the amount of cards that would complete the pair to make a set
        private float AmountOfPossibleCardsToExtendPair(List<IRegionObject> pair) {
            // Both cards of the pair share a rank, so the first one is enough.
            int rank = ((ClassicCard) pair.First().GetData()).Rank;

            // Visible cards are the opponent's known cards plus the remembered top of the discard
            // pile. The owner's hand is not included.
            List<IRegionObject> cards = new List<IRegionObject>(_knownCardsOfOtherPlayers);
            cards.AddRange(GetKnownDiscardPileCards());

            // A set of this rank needs one of the two cards outside the pair. If both are visible
            // elsewhere, none is left to draw.
            int knownCardsThatContributeToSet =
                cards.FindAll(c => ((ClassicCard) c.GetData()).Rank.Equals(rank)).Count;
            if (knownCardsThatContributeToSet == 2) return 0f;

            float totalAssumedCardValue = 0f;
            int assumedCardCount = 0;

            // Guesses at certainty 1 are skipped in the loop below. Each other guess counts as 1 -
            // certainty of a card that may still come.
            List<IRegionObject>
                assumedCards = _assumedCardsOfOtherPlayer.Keys.ToList().FindAll(c => ((ClassicCard) c.GetData()).Rank.Equals(rank));

            foreach (var assumedCard in assumedCards) {
                float certainty = _assumedCardsOfOtherPlayer[assumedCard].Certainty;

                if (certainty < 1f) {
                    assumedCardCount++;
                    totalAssumedCardValue += 1f - certainty;
                }
            }

            // If no assumed card yet exists, there is an uncertainty the same card comes from somewhere else (e.g. the deck)
            if (assumedCardCount < 2) {
                totalAssumedCardValue +=
                    1f * (2 - assumedCardCount);
            }
            
            // Example: one visible copy and no guesses give 0 + 2 - 1 = 1. One guess at 0.4 and
            // nothing visible give 0.6 + 1 = 1.6.
            return totalAssumedCardValue - knownCardsThatContributeToSet;
        }

        /// <summary>
        /// Counts the expected open cards at both ends of a two-card sequence. Each end adds 1, or
        /// 1 - certainty when the card there is guessed to be held by the opponent. An end adds
        /// nothing when it is past the rank range or visible.
        /// </summary>
        private float AmountOfPossibleCardsToExtendRunOfTwo(List<IRegionObject> runOfTwo) {
            float possibleCardsToExtendRunOfTwo = 0f;

            List<IRegionObject> cards = new List<IRegionObject>(_knownCardsOfOtherPlayers);
            cards.AddRange(GetKnownDiscardPileCards());

            // The reducer keeps the higher rank.
            IRegionObject highestCard = runOfTwo.Aggregate((x, y) => ((ClassicCard) x.GetData()).Rank <=
                                                              ((ClassicCard) y.GetData()).Rank
                ? y
                : x);

            // Rank 13 has nothing above it. Only a visible card of the same suit blocks this end.
            if (((ClassicCard) highestCard.GetData()).Rank != 13 &&
                !cards.Any(c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) highestCard.GetData()).Suit &&
                                ((ClassicCard) c.GetData()).Rank.Equals(((ClassicCard) highestCard.GetData()).Rank + 1))) {
                IRegionObject
                    assumedCard = _assumedCardsOfOtherPlayer.Keys.ToList().Find(
                        c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) highestCard.GetData()).Suit &&
                             ((ClassicCard) c.GetData()).Rank.Equals(((ClassicCard) highestCard.GetData()).Rank + 1));

                // Adding 1 minus the guess's certainty lowers availability as the opponent becomes
                // more likely to hold the card, as in
                // AmountOfPossibleCardsToExtendPair.
                if (assumedCard != null && _assumedCardsOfOtherPlayer.Count != 0)
                    possibleCardsToExtendRunOfTwo += 1f - _assumedCardsOfOtherPlayer[assumedCard].Certainty;
                else possibleCardsToExtendRunOfTwo += 1f;
            }

            // Relies on the two cards being different objects, so the other card is the lower one.
            IRegionObject lowestCard =
                runOfTwo.Find(c => !c.Equals(highestCard));

            // Rank 1 has nothing below it, and a visible card of the same suit one rank lower
            // blocks this end.
            if (((ClassicCard) lowestCard.GetData()).Rank != 1 &&
                !cards.Any(c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) lowestCard.GetData()).Suit &&
                                ((ClassicCard) c.GetData()).Rank.Equals(((ClassicCard) lowestCard.GetData()).Rank - 1))) {
                IRegionObject
                    assumedCard = _assumedCardsOfOtherPlayer.Keys.ToList().Find(
                        c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) lowestCard.GetData()).Suit &&
                             ((ClassicCard) c.GetData()).Rank.Equals(((ClassicCard) lowestCard.GetData()).Rank -
                                                                     1));

                if (assumedCard != null && _assumedCardsOfOtherPlayer.Count != 0)
                    possibleCardsToExtendRunOfTwo += 1f - _assumedCardsOfOtherPlayer[assumedCard].Certainty;
                else possibleCardsToExtendRunOfTwo += 1f;
            }

            return possibleCardsToExtendRunOfTwo;
        }

        /// <summary>
        /// Counts the expected open middle cards. A two-card input has one gap, and a three-card
        /// input (partners on both sides) has two gaps. Each open gap adds 1, or 1 - certainty when
        /// guessed.
        /// </summary>
        private float AmountOfPossibleCardsToExtendRunWithGap(List<IRegionObject> runWithGap) {
            float possibleCardsToExtendRunWithGap = 0f;

            List<IRegionObject> cards = new List<IRegionObject>(_knownCardsOfOtherPlayers);
            cards.AddRange(GetKnownDiscardPileCards());

            if (runWithGap.Count == 2) {
                IRegionObject highestCard = runWithGap.Aggregate((x, y) => ((ClassicCard) x.GetData()).Rank <=
                                                                           ((ClassicCard) y.GetData()).Rank
                    ? y
                    : x);

                int highestRank = ((ClassicCard) highestCard.GetData()).Rank;

                IRegionObject
                    lowestCard = runWithGap.Find(c => !c.Equals(highestCard));
                
                int lowestRank = ((ClassicCard) lowestCard.GetData()).Rank;

                // Partners sit two ranks apart, so the midpoint is the missing card. For example,
                // ranks 5 and 7 give 6.
                int rankInBetween = (highestRank + lowestRank) / 2;

                // The missing card is searched in the suit of the highest card. Every card in the
                // list shares the card's suit.
                if (!cards
                    .Any(c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) highestCard.GetData()).Suit && ((ClassicCard) c.GetData()).Rank.Equals(rankInBetween))) {
                    IRegionObject assumedCard = _assumedCardsOfOtherPlayer.Keys.ToList().Find(
                        c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) highestCard.GetData()).Suit && ((ClassicCard) c.GetData()).Rank.Equals(rankInBetween));

                    if (assumedCard != null && _assumedCardsOfOtherPlayer.Count != 0)
                        possibleCardsToExtendRunWithGap += 1f - _assumedCardsOfOtherPlayer[assumedCard].Certainty;
                    else possibleCardsToExtendRunWithGap += 1f;
                }
            }
            else {
                // With three cards, the highest and lowest are found by rank and the third is the
                // middle. Ranks 3, 5 and 7 give gaps at 6 and 4.
                IRegionObject highestCard = runWithGap.Aggregate((x, y) => ((ClassicCard) x.GetData()).Rank <=
                                                                           ((ClassicCard) y.GetData()).Rank
                    ? y
                    : x);

                int highestRank = ((ClassicCard) highestCard.GetData()).Rank;

                IRegionObject lowestCard = runWithGap.Aggregate((x, y) => ((ClassicCard) x.GetData()).Rank >=
                                                                          ((ClassicCard) y.GetData()).Rank
                    ? y
                    : x);

                int lowestRank = ((ClassicCard) lowestCard.GetData()).Rank;

                IRegionObject
                    middleCard = runWithGap.Find(c => !c.Equals(lowestCard) && !c.Equals(highestCard));
                
                int middleRank = ((ClassicCard) middleCard.GetData()).Rank;

                // Index 0 checks the upper gap and index 1 checks the lower gap.
                for (int i = 0; i < 2; i++) {
                    int rankInBetween;
                    if (i == 0) {
                        rankInBetween = (highestRank + middleRank) / 2;
                    }
                    else {
                        rankInBetween = (middleRank + lowestRank) / 2;
                    }

                    if (!cards
                        .Any(c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) highestCard.GetData()).Suit && ((ClassicCard) c.GetData()).Rank.Equals(rankInBetween))) {
                        IRegionObject assumedCard = _assumedCardsOfOtherPlayer.Keys.ToList().Find(
                            c => ((ClassicCard) c.GetData()).Suit == ((ClassicCard) highestCard.GetData()).Suit && ((ClassicCard) c.GetData()).Rank.Equals(rankInBetween));

                        if (assumedCard != null && _assumedCardsOfOtherPlayer.Count != 0)
                            possibleCardsToExtendRunWithGap += 1f - _assumedCardsOfOtherPlayer[assumedCard].Certainty;
                        else possibleCardsToExtendRunWithGap += 1f;
                    }
                }
            }

            return possibleCardsToExtendRunWithGap;
        }

        // Returns the percentage of certainty that a combination of the given card can be created out of the cards in the assumedCardsOfOtherPlayer list
        private float GetCertaintyOfOpponentCombinationsWithCard(IRegionObject card) {
            // Gives the highest estimate, between 0 and 1, that the opponent holds two cards able
            // to form a set or run with this card. The value stays 0 when there are no guesses or
            // no such pair.
            float certaintyOfOpponentCombinationsWithCard = 0f;
            List<IRegionObject> assumedCardsList =
                new List<IRegionObject>(_assumedCardsOfOtherPlayer.Keys.ToList());
            List<IRegionObject> allSetCardsIncludingGivenCard = new List<IRegionObject>();

            // The combination helpers get only the guessed cards, so known cards count through
            // their certainty-1 guess entries.
            if (card != null && _assumedCardsOfOtherPlayer != null &&
                _assumedCardsOfOtherPlayer.Count != 0) {
                allSetCardsIncludingGivenCard =
                    CombinationUtil.CreateSameRankCombinationWithCard(card, assumedCardsList);
            }

            // The card itself is removed so that only the opponent's possible partners are scored.
            if (allSetCardsIncludingGivenCard.Count >= 1) {
                allSetCardsIncludingGivenCard.Remove(card);
            }

            // For a set, the two most certain partners are averaged. For example, certainties 0.9,
            // 0.5 and 0.3 give (0.9 + 0.5) / 2 = 0.7.
            if (allSetCardsIncludingGivenCard.Count >= 2) {
                IRegionObject highestCertaintyCard = allSetCardsIncludingGivenCard.Aggregate((x, y) =>
                    _assumedCardsOfOtherPlayer[x].Certainty > _assumedCardsOfOtherPlayer[y].Certainty
                        ? x
                        : y);
                List<IRegionObject> allSetCardsMinusHighestCard =
                    allSetCardsIncludingGivenCard.FindAll(e => !e.Equals(highestCertaintyCard));
                IRegionObject secondHighestCertaintyCard = allSetCardsMinusHighestCard.Aggregate((x, y) =>
                    _assumedCardsOfOtherPlayer[x].Certainty > _assumedCardsOfOtherPlayer[y].Certainty
                        ? x
                        : y);

                certaintyOfOpponentCombinationsWithCard =
                    (_assumedCardsOfOtherPlayer[highestCertaintyCard].Certainty +
                     _assumedCardsOfOtherPlayer[secondHighestCertaintyCard].Certainty) / 2f;
                Log("Discarding " + CombinationUtil.CardToString(card) +
                    " could create potential set with " +
                    CombinationUtil.CardsToString(allSetCardsIncludingGivenCard));
            }

            List<IRegionObject> allRunCardsIncludingGivenCard = new List<IRegionObject>();

            if (card != null && _assumedCardsOfOtherPlayer != null &&
                _assumedCardsOfOtherPlayer.Count != 0) {
                allRunCardsIncludingGivenCard =
                    CombinationUtil.CreateSameSuitSequenceCombinationWithCard(card, assumedCardsList);
            }

            if (allRunCardsIncludingGivenCard.Count >= 1) {
                allRunCardsIncludingGivenCard.Remove(card);
            }

            // For a run, the two partners nearest in rank are averaged, because they are the ones
            // directly touching the card.
            if (allRunCardsIncludingGivenCard.Count >= 2) {
                int mainCardRank = ((ClassicCard) card.GetData()).Rank;
                IRegionObject firstClosestRankCard = allRunCardsIncludingGivenCard.Aggregate((x, y) =>
                    Mathf.Abs(mainCardRank - ((ClassicCard) x.GetData()).Rank) >=
                    Mathf.Abs(mainCardRank - ((ClassicCard) y.GetData()).Rank)
                        ? y
                        : x);
                List<IRegionObject> allRunsMinusFirstClosestRank = allRunCardsIncludingGivenCard.FindAll(e =>
                    !e.Equals(firstClosestRankCard));
                IRegionObject secondClosestRankCard = allRunsMinusFirstClosestRank.Aggregate((x, y) =>
                    Mathf.Abs(mainCardRank - ((ClassicCard) x.GetData()).Rank) >=
                    Mathf.Abs(mainCardRank - ((ClassicCard) y.GetData()).Rank)
                        ? y
                        : x);

                float highestCertaintyInPossibleRunExtension =
                    (_assumedCardsOfOtherPlayer[firstClosestRankCard].Certainty +
                     _assumedCardsOfOtherPlayer[secondClosestRankCard].Certainty) / 2f;

                if (highestCertaintyInPossibleRunExtension > certaintyOfOpponentCombinationsWithCard) {
                    certaintyOfOpponentCombinationsWithCard = highestCertaintyInPossibleRunExtension;
                }

                // Despite its name, this first holds the sum. The division below turns it into the
                // average over all run partners.
                float averageCertaintyOfRunCards = 0f;

                foreach (var assumedCard in allRunCardsIncludingGivenCard) {
                    averageCertaintyOfRunCards += _assumedCardsOfOtherPlayer[assumedCard].Certainty;
                }

                // The larger of the nearest-pair average and the whole-run average is kept if it
                // beats the set estimate. For example, partners at 1.0, 0.6 and 0.2 give (1.0 +
                // 0.6) / 2 = 0.8 and an average of 0.6, so 0.8 is kept.
                float averageCertaintyOfWholeRun = averageCertaintyOfRunCards / allRunCardsIncludingGivenCard.Count;
                if (averageCertaintyOfWholeRun > certaintyOfOpponentCombinationsWithCard) {
                    certaintyOfOpponentCombinationsWithCard = averageCertaintyOfWholeRun;
                }
                
                Log("Discarding " + CombinationUtil.CardToString(card) +
                    " could create potential run with " +
                    CombinationUtil.CardsToString(allRunCardsIncludingGivenCard));
            }

            return certaintyOfOpponentCombinationsWithCard;
        }

        /// <summary>
        /// Decides by chance whether a cheap discard-pile card is taken outright. The chance
        /// depends on the card's rank and on how many stock cards remain.
        /// </summary>
        private bool ShouldTakeLowDeadwoodCard(IRegionObject discardPileCard) {
            int cardRank = ((ClassicCard) discardPileCard.GetData()).Rank;
            // The value grows with rank. For example, rank 3 gives 9 - 3 + 1 = 7.
            float cardDeadwoodValuePercentage = cardRank * cardRank - cardRank + 1;

            int cardsInStockPile =
                game.CGManager.GetRegion(REGION_ID_STOCK_PILE)
                    .GetRegionObjectList().Count;
            int amountOfFreeCardsInDeckBeforeHavingHighChanceForDraw = 15;
            float gameStageEndNumber = 20f;

            // The stock term is (stock - 15) / 20. For example, 25 cards in the stock add 0.5, and
            // fewer than 15 make it negative. The sum is converted by GinRummyUtil.ToPercentages.
            float finalPercentage =
                GinRummyUtil.ToPercentages(cardDeadwoodValuePercentage + (cardsInStockPile -
                                                                          amountOfFreeCardsInDeckBeforeHavingHighChanceForDraw) /
                    gameStageEndNumber);
            int lowestDeadwoodValueShouldTakeCard = 4; // 4 and below qualifies as low deadwood card value

            // Ranks above 4 force the chance to zero whatever the formula gave.
            if (cardRank > lowestDeadwoodValueShouldTakeCard) finalPercentage = 0;

            if (GinRummyUtil.RandomBoolWithPercentage(finalPercentage)) {
                return true;
            }

            return false;
        }

        // All cards that are not known yet will initially be set to 0f, ignoring that some cards might be in the deck
        private void ClearCertaintyPercentages() {
            // Known opponent cards keep their certainty. Every other guess drops to 0 and only
            // regains certainty if reseeding reaches it again.
            foreach (var card in _assumedCardsOfOtherPlayer) {
                if (!_knownCardsOfOtherPlayers.Contains(card.Key)) {
                    card.Value.Certainty = 0f;
                }
            }
        }

        // Generates and saves possible cards of other player based on the given card, that would form a set, a run connecting with the given card in the middle or a run at the edge, which increases certainty
        private void GenerateAssumedCardsAndCertaintyPercentages(IRegionObject mainCard, CobraPlayer player) {
            // Infers which unseen cards the opponent likely holds around a card they are known to
            // have. Cards the owner can see (own hand and remembered discards) are ruled out.
            // Cards that could complete a set or a run with it are recorded with a certainty.
            List<IRegionObject> playerCards = game.CGManager.GetRegion(_owner, "hand")
                .GetRegionObjectList();
            // These are the cards the owner can see and the opponent therefore cannot hold.
            List<IRegionObject> knownCards = new List<IRegionObject>();
            knownCards.AddRange(playerCards);
            knownCards.AddRange(GetKnownDiscardPileCards());

            // The seed card is removed so that only other visible copies of its rank are counted.
            List<IRegionObject> knownCardsFormingSetWithCv =
                CombinationUtil.CreateSameRankCombinationWithCard(mainCard, knownCards);
            knownCardsFormingSetWithCv.Remove(mainCard);

            List<IRegionObject> unknownFormingSetWithCv = new List<IRegionObject>();
            // Candidates come from the full card list of the game, with visible same-rank copies
            // excluded from the set search.
            List<IRegionObject> allUnknownCardsInCards = GinRummyUtil.GetAllCardsInTheGame(game.CCGManager);

            // When two other copies of the rank are visible, at most one copy remains unseen, and
            // no set is possible.
            if (knownCardsFormingSetWithCv.Count < 2) {
                unknownFormingSetWithCv.AddRange(CombinationUtil.CreateSameRankCombinationWithCard(mainCard,
                    allUnknownCardsInCards.FindAll(e => !knownCardsFormingSetWithCv.Contains(e))));
            }

            List<IRegionObject> unknownFormingRunForwardDirection = new List<IRegionObject>();
            List<IRegionObject> unknownFormingRunDownwardDirection = new List<IRegionObject>();

            int rank = ((ClassicCard) mainCard.GetData()).Rank;
            SUIT suit = ((ClassicCard) mainCard.GetData()).Suit;

            // Walks up to three ranks outward in each direction. A rank already visible at a step
            // adds nothing there.
            for (int i = 0;
                i < 3;
                i++) {
                int cardIndex = knownCards.FindIndex(card =>
                    ((ClassicCard) card.GetData()).Suit == suit &&
                    ((ClassicCard) card.GetData()).Rank - (i + 1) == rank);
                // The Count == i check stops a direction at its first gap. For a 5 whose 6 is in
                // the owner's hand, step 0 adds nothing, so the 7 and 8 are not added either.
                if (cardIndex == -1 && unknownFormingRunForwardDirection.Count == i) {
                    IRegionObject unknownRunCard = allUnknownCardsInCards.Find(card =>
                        ((ClassicCard) card.GetData()).Suit == suit &&
                        ((ClassicCard) card.GetData()).Rank - (i + 1) == rank);
                    if (unknownRunCard != null) {
                        unknownFormingRunForwardDirection.Add(unknownRunCard);
                    }
                }

                cardIndex = knownCards.FindIndex(card =>
                    ((ClassicCard) card.GetData()).Suit == suit &&
                    ((ClassicCard) card.GetData()).Rank + (i + 1) == rank);
                if (cardIndex == -1 && unknownFormingRunDownwardDirection.Count == i) {
                    IRegionObject unknownRunCard = allUnknownCardsInCards.Find(card =>
                        ((ClassicCard) card.GetData()).Suit == suit &&
                        ((ClassicCard) card.GetData()).Rank + (i + 1) == rank);
                    if (unknownRunCard != null) {
                        unknownFormingRunDownwardDirection.Add(unknownRunCard);
                    }
                }
            }

            Log("Possible cards of " + player.Name() + " generated by " + _owner.Name() + " are: " +
                CombinationUtil.CardsToString(unknownFormingSetWithCv) + "// " +
                CombinationUtil.CardsToString(unknownFormingRunForwardDirection) + "// " +
                CombinationUtil.CardsToString(unknownFormingRunDownwardDirection));

            // Only candidate groups that can actually finish a meld are kept. A set needs two
            // unseen partners, and a run needs one card on each side or two on one side.
            List<IRegionObject> unknownOpponentCardsNeededToFinishCombination = new List<IRegionObject>();
            if (unknownFormingSetWithCv.Count >= 2) {
                unknownOpponentCardsNeededToFinishCombination.AddRange(unknownFormingSetWithCv);
            }

            if (unknownFormingRunForwardDirection.Count >= 1 &&
                unknownFormingRunDownwardDirection.Count >= 1) {
                unknownOpponentCardsNeededToFinishCombination.AddRange(unknownFormingRunForwardDirection);
                unknownOpponentCardsNeededToFinishCombination.AddRange(unknownFormingRunDownwardDirection);
            }
            else if (unknownFormingRunForwardDirection.Count >= 2) {
                unknownOpponentCardsNeededToFinishCombination.AddRange(unknownFormingRunForwardDirection);
            }
            else if (unknownFormingRunDownwardDirection.Count >= 2) {
                unknownOpponentCardsNeededToFinishCombination.AddRange(unknownFormingRunDownwardDirection);
            }

            // Just in case,when cards are already revealed, filter them
            unknownOpponentCardsNeededToFinishCombination.RemoveAll(c =>
                _knownCardsOfOtherPlayers.Contains(c));

            // Fewer needed cards mean a higher base certainty. For example, 2 cards give 1.1 - 0.2
            // = 0.9 and 5 cards give 0.6. The division uses float, so no rounding happens.
            float closestRankPercentage = 1.1f - unknownOpponentCardsNeededToFinishCombination.Count / 10f;

            // Both callers pass a card that is already in _knownCardsOfOtherPlayers, so the filter
            // above also drops the seed card itself from the list.
            AddAssumedCardsToDictionaryOrIncreaseCertainty(unknownOpponentCardsNeededToFinishCombination, mainCard,
                closestRankPercentage);
        }

        /// <summary>
        /// Returns the last N entries of the discard-pile region's list in reverse order, where N
        /// is the smaller of 32 and the pile size. An empty pile gives an empty list.
        /// </summary>
        private List<IRegionObject> GetKnownDiscardPileCards() {
            List<IRegionObject> discardPile =
                game.CGManager.GetRegion(REGION_ID_DISCARD_PILE).GetRegionObjectList();
            int maxRememberedDiscardPileCardsRemapped = _maxRememberedDiscardPileCards;

            if (maxRememberedDiscardPileCardsRemapped > discardPile.Count)
                maxRememberedDiscardPileCardsRemapped = discardPile.Count;

            // The copy is reversed so the region's own list is not reordered.
            List<IRegionObject> newList = new List<IRegionObject>(discardPile);
            newList.Reverse();

            return newList.GetRange(0, maxRememberedDiscardPileCardsRemapped);
        }

        /// <summary>
        /// Certainty falls with rank distance from the seed card. Distances 0 and 1 get the full
        /// value, and each further step loses a third of it. With a value of 0.9, distance 2 gives
        /// 0.6, distance 3 gives 0.3 and distance 4 gives 0.
        /// </summary>
        private float GetCertaintyOfCard(IRegionObject mainCard, IRegionObject card,
            float closestRankPercentage) {
            int mainCardRank = ((ClassicCard) mainCard.GetData()).Rank;
            int cardRank = ((ClassicCard) card.GetData()).Rank;
            int rankDistance = Mathf.Abs(mainCardRank - cardRank);

            if (rankDistance <= 1) {
                return closestRankPercentage;
            }

            float cardCertainty = closestRankPercentage -
                               closestRankPercentage / 3f * (rankDistance - 1);
            return cardCertainty;
        }

        // Key = IRegionObject with suit and rank to identify the card, Float = certainty percentage
        private void AddAssumedCardsToDictionaryOrIncreaseCertainty(List<IRegionObject> assumedCards,
            IRegionObject mainCard, float closestRankPercentage) {
            // Adds each guessed card, or strengthens an existing guess, and records which card it
            // depends on. RemoveParentlessAssumedCards later uses that record to drop guesses
            // whose support is gone.
            int mainCardRank = ((ClassicCard) mainCard.GetData()).Rank;
            SUIT mainCardSuit = ((ClassicCard) mainCard.GetData()).Suit;

            foreach (IRegionObject card in assumedCards) {
                int cardRank = ((ClassicCard) card.GetData()).Rank;
                SUIT cardSuit = ((ClassicCard) card.GetData()).Suit;
                // The parent stays null when no branch matches or when Find returns nothing. That
                // null is then stored in ParentCards as it is.
                IRegionObject parent = null;

                // Obtain parents of the card (as in running systems)
                if (mainCardRank == cardRank || (Mathf.Abs(mainCardRank - cardRank) == 1
                                                 && mainCardSuit == ((ClassicCard) card.GetData()).Suit)) {
                    parent = mainCard;
                }
                else if (mainCardRank - cardRank > 1) {
                    // Cards further from the seed take as parent the first assumed card one rank
                    // closer to the seed, which forms a chain back to the seed card.
                    parent = assumedCards.Find(e =>
                        ((ClassicCard) e.GetData()).Rank.Equals(cardRank + 1) && cardSuit ==
                        ((ClassicCard) card.GetData()).Suit);
                }
                else if (mainCardRank - cardRank < -1) {
                    parent = assumedCards.Find(e =>
                        ((ClassicCard) e.GetData()).Rank.Equals(cardRank - 1) && cardSuit ==
                        ((ClassicCard) card.GetData()).Suit);
                }

                Log("Parent card for " + CombinationUtil.CardToString(card) + " is " +
                    CombinationUtil.CardToString(parent) + ", the main card is " +
                    CombinationUtil.CardToString(mainCard));

                // An existing guess gains the new parent if it is not already listed, so several
                // seeds can support the same card.
                if (_assumedCardsOfOtherPlayer.ContainsKey(card)) {
                    if (!_assumedCardsOfOtherPlayer[card].ParentCards.Contains(parent)) {
                        _assumedCardsOfOtherPlayer[card].ParentCards.Add(parent);
                    }

                    // A guess reset to 0 by ClearCertaintyPercentages takes the new estimate
                    // directly.
                    if (_assumedCardsOfOtherPlayer[card].Certainty <= 0f) {
                        _assumedCardsOfOtherPlayer[card].Certainty = GetCertaintyOfCard(mainCard, card,
                            closestRankPercentage);
                    }
                    else {
                        // Otherwise the new estimate fills part of the remaining doubt. For
                        // example, 0.5 combined with a new 0.6 gives 0.5 + 0.5 * 0.6 = 0.8. The
                        // result never goes above 1 when both values are at most 1.
                        _assumedCardsOfOtherPlayer[card].Certainty = _assumedCardsOfOtherPlayer[card].Certainty +
                                                                     (1f -
                                                                      _assumedCardsOfOtherPlayer[card].Certainty) *
                                                                     GetCertaintyOfCard(
                                                                         mainCard,
                                                                         card,
                                                                         closestRankPercentage);
                    }
                }
                else {
                    // A new guess starts with the seed-based certainty and one parent.
                    _assumedCardsOfOtherPlayer.Add(card,
                        new AssumedCardInformation() {
                            Certainty = GetCertaintyOfCard(mainCard, card, closestRankPercentage),
                            ParentCards = new List<IRegionObject>() {parent}
                        });
                }
            }
        }

        // Removes cards that can only exist as running cards in combination with a card that is no longer in the game and may belong to the other player
        private void RemoveAssumedCard(IRegionObject cv, CobraPlayer p) {
            // The card is removed from the dictionary before the cascade, so the cascade only
            // visits the other guesses.
            _assumedCardsOfOtherPlayer.Remove(cv);

            // Guesses whose parents all led back to this card are removed, along with the guesses
            // that in turn depended on them.
            RemoveParentlessAssumedCards(cv);

            // Certainties are reset and then rebuilt from every card the opponent is still known
            // to hold. This way a removed seed no longer props up its former neighbours.
            ClearCertaintyPercentages();

            foreach (IRegionObject card in _knownCardsOfOtherPlayers) {
                GenerateAssumedCardsAndCertaintyPercentages(card, p);
            }

            // Guesses that no remaining known card supports keep certainty 0 and are collected
            // here. They are removed in a second loop because a Dictionary cannot be changed while
            // it is being enumerated.
            List<IRegionObject> possibleRemoveList = new List<IRegionObject>();

            foreach (var card in _assumedCardsOfOtherPlayer) {
                if (card.Value.Certainty <= 0f) possibleRemoveList.Add(card.Key);
            }

            foreach (var card in possibleRemoveList) {
                _assumedCardsOfOtherPlayer.Remove(card);
            }

            LogAssumedCards(p);
        }

        private void RemoveParentlessAssumedCards(IRegionObject parentCard) {
            // Removes guesses left without any parent, in waves. The first wave strips the given
            // card from parent lists, and each card removed then becomes a parent to strip in
            // later passes.
            int whileLoopBreakCounter = 0;
            List<IRegionObject> parentCardOrListOfAssumedParentCards =
                new List<IRegionObject> {parentCard};
            bool endWhileLoop = false;

            // Each pass stops right after one removal and restarts from index 0, because ElementAt
            // indexes would shift once the dictionary changes. A pass that gets through every
            // entry without removing anything ends the loop.
            while (!endWhileLoop && _assumedCardsOfOtherPlayer.Count > 0) {
                for (int i = 0;
                    i < _assumedCardsOfOtherPlayer.Count;
                    i++) {
                    // ElementAt walks the dictionary from the start on each call.
                    var assumedCard =
                        _assumedCardsOfOtherPlayer.ElementAt(i);
                    List<IRegionObject> cardsToBeRemoved = new List<IRegionObject>();
                    bool doneRemoving = false;

                    foreach (var currentParentCard in parentCardOrListOfAssumedParentCards) {
                        if (assumedCard.Value.ParentCards.Contains(currentParentCard)) {
                            assumedCard.Value.ParentCards.Remove(currentParentCard);
                            Log("Parent " + CombinationUtil.CardToString(currentParentCard) + " of " +
                                CombinationUtil.CardToString(assumedCard.Key) + " removed from parent list");
                            if (assumedCard.Value.ParentCards.Count == 0) {
                                _assumedCardsOfOtherPlayer.Remove(assumedCard.Key);
                                cardsToBeRemoved.Add(assumedCard.Key);
                                doneRemoving = true;
                                Log(CombinationUtil.CardToString(assumedCard.Key) +
                                    " has no more parents left! Remove!");
                            }
                        }

                        if (doneRemoving) break;
                    }

                    // The removed card is added to the parents list so that guesses hanging on it
                    // lose that parent in later passes.
                    foreach (var card in cardsToBeRemoved) {
                        parentCardOrListOfAssumedParentCards.Add(card);
                    }

                    if (doneRemoving) break;
                    // Reaching the last index without a removal means nothing else depends on the
                    // removed cards.
                    if (i == _assumedCardsOfOtherPlayer.Count - 1)
                        endWhileLoop = true; // Parent not yet found in Dictionary, need to either look for more parents or end loop
                }

                whileLoopBreakCounter++;

                // Caps the work at 100 passes. Each pass removes at most one guess, so a larger
                // cascade stops here with an error log.
                if (whileLoopBreakCounter >= 100) {
                    LogError("GinRummyAI::RemoveAssumeCards Endless loop!", null);
                    break;
                }
            }
        }

        /// <summary>
        /// Gives callers outside this class the same hand evaluation the AI uses internally.
        /// </summary>
        public GinRummyHand GetPlayerHand(List<IRegionObject> playerHand) {
            return GeneratePlayerHand(playerHand);
        }

        /// <summary>
        /// Collects all same-suit sequences and all same-rank groups of at least 3 cards.
        /// GinRummyUtil.GetMostOptimalHand then chooses the melds and deadwood from them.
        /// </summary>
        private GinRummyHand GeneratePlayerHand(List<IRegionObject> playerHand) {
            List<List<IRegionObject>> runs =
                CombinationUtil.CreateSameSuitSequenceCombinations(playerHand,
                    3);
            List<List<IRegionObject>> sets = CombinationUtil.CreateSameRankCombinations(playerHand,
                3);
            
            return GinRummyUtil.GetMostOptimalHand(playerHand, runs, sets);
        }

        /// <summary>
        /// Builds one line of entries separated by " // ", each shown as a percentage with up to
        /// two decimals followed by the card. A certainty of 0.8533 shows as 85.33%.
        /// </summary>
        private void LogAssumedCards(CobraPlayer player) {
            string assumedCards = string.Empty;

            foreach (var card in _assumedCardsOfOtherPlayer) {
                if (assumedCards == string.Empty) {
                    assumedCards += (card.Value.Certainty * 100f).ToString("0.##") + "% " + CombinationUtil.CardToString(card.Key);
                }
                else {
                    assumedCards += " // " + (card.Value.Certainty * 100f).ToString("0.##") + "% " + CombinationUtil.CardToString(card.Key);
                }
            }

            // The header names the player when logging for someone else and uses a generic label
            // when called with the owner.
            if (player != _owner) {
                assumedCards = assumedCards.Insert(0, "Assumed cards of " + player.Name() + " by " + _owner.Name() + " are: ");
            }
            else {
                assumedCards = assumedCards.Insert(0, "Assumed cards of the other player by " + _owner.Name() + " are: ");
            }

            Log(assumedCards);
        }

        public static void LogError(string msg, object context = null) {
            DebugConsole.LogError(msg, context);
        }

        /// <summary>
        /// A newline is appended to each message.
        /// </summary>
        public static void Log(string msg) {
            DebugConsole.Log(msg + "\n");
        }

        public static void LogException(Exception e, object o) {
            DebugConsole.LogException(e, o);
        }

        /// <summary>
        /// These region ids are used to look up the shared discard and stock piles through
        /// CGManager.
        /// </summary>
        private const string REGION_ID_DISCARD_PILE = "discard-pile";
        private const string REGION_ID_STOCK_PILE = "stock-pile";

        private GinRummyGame game;

        private CobraPlayer _owner;

        /// <summary>
        /// Cards seen entering an opponent's hand from the discard pile and not yet seen leaving
        /// it.
        /// </summary>
        private List<IRegionObject> _knownCardsOfOtherPlayers = new List<IRegionObject>();
        /// <summary>
        /// Guessed opponent cards with their certainty and the parent cards that support each
        /// guess. Known opponent cards are also entries here, at certainty 1.
        /// </summary>
        private Dictionary<IRegionObject, AssumedCardInformation> _assumedCardsOfOtherPlayer =
            new Dictionary<IRegionObject, AssumedCardInformation>();
        /// <summary>
        /// Cached evaluation of the hand. DrawCardFromDiscardPile, GetCardToDiscard,
        /// GetUselessnessValue and GetCardToDiscardOnKnock rebuild it every
        /// time.
        /// </summary>
        private GinRummyHand _latestHand = new GinRummyHand();

        // Known discard pile cards = last (up to) 32 cards on the discard pile
        private const int _maxRememberedDiscardPileCards = 32;
        /// <summary>
        /// Weight of the combination-potential term in GetUselessnessValue. The card's own value
        /// gets the remaining 0.4.
        /// </summary>
        private const float _uselessnessValueComparedToDeadwoodValue = 0.6f;
        /// <summary>
        /// Weight of the chance that the opponent cannot use the card in
        /// WeighUpValuesAgainstEachOther. The uselessness score gets the remaining 0.4.
        /// </summary>
        private const float _inverseCertaintyValueComparedToUselessnessValue = 0.6f;
        /// <summary>
        /// Set when the owner takes a discard-pile card and cleared when the owner discards. While
        /// set, GetCardToDiscard leaves that card out of the choice.
        /// </summary>
        private IRegionObject _lastCardDrawnFromDiscardPile;
    }
}
