/*
 * Picks the cards a computer player puts down in a Big Two style game, judging from its hand, the
 * last trick and how many cards the other players still hold. A caller first hands over the
 * unplayed cards through SetDeck and fills the cached pair, three-of-a-kind and five-card lists
 * with MakeCombinations. GetCardsToPlayForPlayer then reads those caches, the deck copy and live
 * hand sizes from the game's hand regions, and returns the chosen cards. An empty returned list is
 * what the log messages call passing or holding back. As cards leave play, RemoveFromDeck and
 * RemoveCombinations shrink the shared state, and ResetAI empties it all so the next
 * MakeCombinations call rebuilds the caches.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Bulldog.Game;

namespace JalvaNor.Bulldog.Game.BigTwo
{
    /// <summary>
    /// Keeps per-hand state: a private copy of the card list given to SetDeck, and cached candidate
    /// shapes that the BigTwoUtil helpers weigh against the hand and the last trick. Every decision
    /// method reads this shared state, so it must be current before a turn is evaluated.
    /// </summary>
    public class BigTwoAI : IAIBehaviour
    {
        /// <summary>
        /// Passed to CGManager.GetRegion by both hand-size helpers, so the counts they report are
        /// the sizes of the regions registered under this name for each player.
        /// </summary>
        public const string REGION_NAME_HAND = "hand";

        private List<PlayerAIData> players = new List<PlayerAIData>();
        /// <summary>
        /// Copy of the cards passed to SetDeck. HighestCard, IsHighestCard, IsHighestPair and
        /// IsHighestThreeOfAKind all measure against what remains here, so RemoveFromDeck has to be
        /// called as cards are played for their answers to follow the game.
        /// </summary>
        private List<IRegionObject> deck = new List<IRegionObject>();
        /// <summary>
        /// Cached five-card candidates from BigTwoUtil.GetAll5CardCombinations. MakeCombinations
        /// refills this list only when it is empty, Make5CardCombinations overwrites it every time,
        /// and RemoveCombinations never prunes it.
        /// </summary>
        private List<List<IRegionObject>> possible5CardCombinations = new List<List<IRegionObject>>();
        /// <summary>
        /// Cached three-of-a-kind candidates, filled by MakeCombinations and pruned by
        /// RemoveCombinations whenever any of their cards is played.
        /// </summary>
        private List<List<IRegionObject>> possibleThreeOfAKinds = new List<List<IRegionObject>>();
        /// <summary>
        /// Cached pair candidates, kept up to date the same way as the threes: built once per hand,
        /// then pruned card by card.
        /// </summary>
        private List<List<IRegionObject>> possiblePairs = new List<List<IRegionObject>>();
        /// <summary>
        /// Game whose CGManager supplies each player's hand region for GetLeastAmountOfCards and
        /// GetOtherPlayersWithFewCards.
        /// </summary>
        private BaseGame game;

        /// <summary>
        /// Stores only the game. Every list starts empty, so SetDeck and MakeCombinations must run
        /// before the first call to GetCardsToPlayForPlayer.
        /// </summary>
        public BigTwoAI(BaseGame game)
        {
            this.game = game;
        }

        //GETTERS
        public List<List<IRegionObject>> Possible5CardCombinations
        {
            // Hands out the cached list itself, not a copy, so a caller that adds or removes
            // entries changes what the decision code sees on its next turn.
            get
            {
                return possible5CardCombinations;
            }
        }

        public List<List<IRegionObject>> PossibleThreeOfAKinds
        {
            // Same as above: the live three-of-a-kind cache is returned, so any change made
            // through it persists.
            get
            {
                return possibleThreeOfAKinds;
            }
        }

        public List<List<IRegionObject>> PossiblePairs
        {
            // Returns the live pair cache; RemoveCombinations and external changes both act on
            // this same object.
            get
            {
                return possiblePairs;
            }
        }

        /// <summary>
        /// Builds a new outer list and a new inner list for every cached shape, in the order
        /// threes, pairs, then five-card hands, so a caller can change the result without touching
        /// the caches. The copy is rebuilt on every read, and the filter loops below read it once
        /// per card. Example: one cached three and two cached pairs give three inner lists, with
        /// the three first.
        /// </summary>
        public List<List<IRegionObject>> AllPossibleCombinations
        {
            get
            {
                List<List<IRegionObject>> allPossibleCombinations = new List<List<IRegionObject>>();

                foreach (List<IRegionObject> threeOfAKind in possibleThreeOfAKinds)
                {
                    // The new inner list is appended before it is filled, which is why Count - 1
                    // always indexes the list being filled.
                    allPossibleCombinations.Add(new List<IRegionObject>());

                    foreach (IRegionObject threeOfAKindCard in threeOfAKind)
                    {
                        allPossibleCombinations[allPossibleCombinations.Count - 1].Add(threeOfAKindCard);
                    }
                }

                foreach (List<IRegionObject> pair in possiblePairs)
                {
                    allPossibleCombinations.Add(new List<IRegionObject>());

                    foreach (IRegionObject pairCard in pair)
                    {
                        allPossibleCombinations[allPossibleCombinations.Count - 1].Add(pairCard);
                    }
                }

                foreach (List<IRegionObject> combination in possible5CardCombinations)
                {
                    allPossibleCombinations.Add(new List<IRegionObject>());

                    foreach (IRegionObject combinationCard in combination)
                    {
                        allPossibleCombinations[allPossibleCombinations.Count - 1].Add(combinationCard);
                    }
                }

                return allPossibleCombinations;

            }
        }

        /// <summary>
        /// Worked out from the deck copy on each read, not from any player's hand, so it follows
        /// the most recent SetDeck and RemoveFromDeck calls.
        /// </summary>
        public IRegionObject HighestCard
        {
            get
            {
                return BigTwoUtil.GetHighestCard(deck);
            }
        }

        //PUBLIC METHODS
        public void ResetAI()
        {
            // All cached lists are cleared, so MakeCombinations rebuilds them for the next hand,
            // as it refills a list only when it is empty.
            players.Clear();
            deck.Clear();
            possible5CardCombinations.Clear();
            possibleThreeOfAKinds.Clear();
            possiblePairs.Clear();
        }

        /// <summary>
        /// Only the list is new; the card objects are shared. RemoveFromDeck then shrinks this
        /// copy, and later changes to the caller's list do not reach the deck.
        /// </summary>
        public void SetDeck(List<IRegionObject> d)
        {
            //We don't want a reference to the deck, we want a copy
            deck = new List<IRegionObject>();

            foreach (IRegionObject card in d)
            {
                deck.Add(card);
            }
        }

        /// <summary>
        /// Decides one turn. The first turn is handled on its own; otherwise the choice splits on
        /// whether lastPlayedTrick is empty, meaning this player leads, or holds a five-card hand,
        /// a three, a pair or a single. Each branch weighs the hand against opponents' hand sizes
        /// from the two private helpers. The method relies on deck and the cached combination lists
        /// being current for this hand.
        /// </summary>
        public List<IRegionObject> GetCardsToPlayForPlayer(CobraPlayer player, List<IRegionObject> lastPlayedTrick, List<IRegionObject> cardsOfPlayer, bool isFirstTurn)
        {
            Log("Player " + player.Id() + " is looking for cards.");

            // Starts empty. Branches either fill it, swap it for a helper's list, or return it
            // untouched as the empty result.
            List<IRegionObject> cardsToPlay = new List<IRegionObject>();

            //FIRST TURN
            if (isFirstTurn)
            {
                Log("It's the first turn and I have to play diamond three.");

                // Target card as a suit and rank pair; the scan below compares each deck card
                // against both parts.
                KeyValuePair<SUIT, int> diamondThree = new KeyValuePair<SUIT, int>(SUIT.DIAMONDS, 3);
                IRegionObject diamondThreeCard = null;

                //Find diamond three
                foreach (IRegionObject c in deck)
                {
                    SUIT cardSuit = ((ClassicCard)c.GetData()).Suit;
                    if (cardSuit.Equals(diamondThree.Key))
                    {
                        int cardRank = ((ClassicCard)c.GetData()).Rank;
                        if (cardRank.Equals(diamondThree.Value))
                        {
                            diamondThreeCard = c;
                        }
                    }
                }
 
                //Check if we can combine diamond three with another card
                List<List<IRegionObject>> pairs = BigTwoUtil.GetCombinationsWithCard(possiblePairs, diamondThreeCard);
                if (pairs.Count != 0 && pairs[0] != null && pairs[0].Count != 0)
                {
                    //If so, we check if the other card isn't part of another combination
                    Log("I have a pair with diamond three, check if the other 3 is part of a combination.");

                    // Walks backwards so that removing entry i does not shift entries still to be
                    // visited. A pair is dropped when the three-argument helper, given the
                    // player's hand, finds any of its cards in another cached pair or five-card
                    // hand.
                    for (int i = pairs.Count - 1; i >= 0; i--)
                    {
                        if (BigTwoUtil.IsAnyCardPartOfCombination(possiblePairs, cardsOfPlayer, pairs[i]) || BigTwoUtil.IsAnyCardPartOfCombination(possible5CardCombinations, cardsOfPlayer, pairs[i]))
                        {
                            pairs.Remove(pairs[i]);
                        }
                    }

                    if (pairs != null && pairs.Count != 0 && pairs[0] != null && pairs[0].Count != 0)
                    {
                        //If so, we can play it
                        Log("There is a pair with diamond three that is not part of a combination, I'll play it.");
                        // The lowest-valued surviving pair is played, so both of its cards leave
                        // the hand together.
                        cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(pairs);
                        return cardsToPlay;
                    }
                    else
                    {
                        //Otherwise we play a single card
                        Log("The other ranked 3 cards are part of combinations, I just play diamond three.");

                        cardsToPlay.Clear();
                        cardsToPlay.Add(diamondThreeCard);
                        return cardsToPlay;
                    }
                }
                else
                {
                    //We can't combine with diamond three, so we play it
                    Log("No pairs with diamond three, I'll just play diamond three.");
    
                    cardsToPlay.Clear();
                    cardsToPlay.Add(diamondThreeCard);
                    return cardsToPlay;
                }
            }
            //OTHER TURN
            else
            {
                // Highest card left in the deck copy, compared below with the best card in this
                // hand.
                IRegionObject currentHighestCard = HighestCard;
                IRegionObject highestCardInHand = BigTwoUtil.GetHighestCard(cardsOfPlayer);

                // The deck's top rank minus the hand's top rank. Example: 14 against 12 gives 2
                // and 14 against 13 gives 1; the five-card answer further down treats only values
                // under 2 as close enough.
                int rankDifference = ((ClassicCard)currentHighestCard.GetData()).Rank - ((ClassicCard)highestCardInHand.GetData()).Rank;

                // True when the hand's best card beats the deck's best card as
                // BigTwoUtil.IsCardHigher judges it. This flag steers several branches toward
                // spending that card.
                bool isHighestCard = BigTwoUtil.IsCardHigher(highestCardInHand, currentHighestCard);

                //Dit is de lijst met alle kaarten waartegen onze speler kan spelen.
                List<List<IRegionObject>> playableCards = BigTwoUtil.GetPlayableCards(lastPlayedTrick, cardsOfPlayer);
  

                #region NoInformationAboutCards

                // An empty trick means this player leads the round and may play any shape; every
                // other branch has to match the shape of the last trick.
                if(lastPlayedTrick.Count == 0)
                {
                    Log("I have to play the first cards of this round.");
                    // Two ways to count as near the end. Either this hand has under five cards, at
                    // least two other players hold under eight and under three of this hand's
                    // cards are low; or at least one other player holds under eight and
                    // GetLeastAmountOfCards reports under four. Example: other hands of 3, 9 and
                    // 10 cards meet the second test whatever this hand holds.
                    if ((cardsOfPlayer.Count < 5 && GetOtherPlayersWithFewCards(player) >= 2 && BigTwoUtil.GetAmountOfLowCards(cardsOfPlayer) < 3) ||
                        (GetOtherPlayersWithFewCards(player) >= 1 && GetLeastAmountOfCards() < 4))
                    {
                    
                        //Game is close to an end, try and get rid of your highest cards.
                        Log("The game is close to an end, I better play my highest cards.");
                    
                        //If i have highest card, play it in combination with something
                        if (isHighestCard)
                        {
                            // Takes the highest-valued entry across all cached shapes. An empty
                            // result leads to playing the single best card instead.
                            cardsToPlay = BigTwoUtil.GetCombinationWithHighestValue(AllPossibleCombinations);
                            if (cardsToPlay.Count != 0)
                            {
                                Log("I have the highest card, I'll play a combination with it.");
                                return cardsToPlay;
                            }
                            else
                            {
                                Log("There's no combination with the highest card, I'll just play it alone.");
                                // Picks the hand's first card that equals highestCardInHand in
                                // both rank and suit, rather than comparing references.
                                IRegionObject highestCard = cardsOfPlayer.Find(c => ((ClassicCard)c.GetData()).Rank == ((ClassicCard)highestCardInHand.GetData()).Rank && ((ClassicCard)c.GetData()).Suit == ((ClassicCard)highestCardInHand.GetData()).Suit);
                                cardsToPlay.Clear();
                                cardsToPlay.Add(highestCard);
                                return cardsToPlay;
                            }
                        }
                        else //i don't have the highest card
                        {
                            Log("I don't have the highest card.");
                            //If we have a combination, play highest one
                            if (BigTwoUtil.ContainsCombination(cardsOfPlayer))
                            {
                                //Game is close to an end, try and get rid of your high cards.
                                if (GetLeastAmountOfCards() < 3)
                                {
                                    Log("Someone has a really low amount of cards, I'll play my highest combination");
                                    cardsToPlay = BigTwoUtil.GetCombinationWithHighestValue(possible5CardCombinations);
                                    return cardsToPlay;
                                }
                                else
                                {
                                    Log("I still have a combination, I'll play it");
                                    cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possible5CardCombinations);
                                    return cardsToPlay;
                                }

                            }
                            else
                            {
                                //If we have a three of a kind, play highest one
                                if (CombinationUtil.ContainsThreeOfAKind(cardsOfPlayer))
                                {
                                    // A looser threshold than the five-card test: a smallest hand
                                    // of 4 or fewer plays the best three, and one of 5 plays the
                                    // lowest.
                                    if (GetLeastAmountOfCards() <= 4)
                                    {
                                        Log("Someone is close to winning, I'll play my best three of a kind.");
                                        cardsToPlay = BigTwoUtil.GetCombinationWithHighestValue(possibleThreeOfAKinds);
                                        return cardsToPlay;
                                    }
                                    else
                                    {
                                        Log("I'll play a three of a kind");
                                        cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possibleThreeOfAKinds);
                                        return cardsToPlay;
                                    }
                                
                                }
                                else
                                {
                                    //If we have a pair, play highest one
                                    if (CombinationUtil.ContainsPair(cardsOfPlayer))
                                    {

                                        // Pairs follow the same rule as threes: at 4 or fewer
                                        // cards in the smallest hand the best pair goes, otherwise
                                        // the lowest.
                                        if (GetLeastAmountOfCards() <= 4)
                                        {
                                            Log("Someone's close to winning, I'll play my best pair");
                                            cardsToPlay = BigTwoUtil.GetCombinationWithHighestValue(possiblePairs);
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            Log("I'm playing a pair");
                                            cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possiblePairs);
                                            return cardsToPlay;
                                        }
                                        
                                    }
                                    else
                                    {
                                        //If someone is about to win, we have to play a high card
                                        if (GetLeastAmountOfCards() == 1)
                                        {
                                            Log("Someone has 1 card left, I don't have any combination, so I'll play my highest cards");
                                            IRegionObject highestCardToPlay = BigTwoUtil.GetHighestCard(cardsOfPlayer);
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(highestCardToPlay);
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            //Otherwise we play a low card
                                            Log("I'm playing a low card as I don't have anything else");
                                            IRegionObject lowestCardToPlay = BigTwoUtil.GetLowestCard(cardsOfPlayer);
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(lowestCardToPlay);
                                            return cardsToPlay;
                                        }


                                    }
                                }
                            }
                        }
                        
                        
                    }
                    else//The game is not close to an end yet.
                    {
                        //We have the highest card in the game and we aren't one of the players with very few cards
                        //Safe to play our high cards.
                        if (isHighestCard && (BigTwoUtil.GetAmountOfLowCards(cardsOfPlayer) < 2 && cardsOfPlayer.Count < 9))
                        {
                            Log("I have the highest card and can afford to play it.");
                            cardsToPlay.Clear();

                            //Play our highest card with a combination;
                            cardsToPlay = BigTwoUtil.GetCombinationWithHighestValue(AllPossibleCombinations);

                            // The candidate is played only if it is non-empty,
                            // GetValueOfCombination rates it above 1, and the smallest hand is
                            // under six. Otherwise control falls to the cautious plays below,
                            // still keeping the top card.
                            if (cardsToPlay.Count != 0 && BigTwoUtil.GetValueOfCombination(cardsToPlay) > 1 && GetLeastAmountOfCards() < 6)
                            {
                                Log("I have the highest card and I'll play it with a combination.");
                                return cardsToPlay;
                            }
                            else
                            {
                                Log("The end is not really near, I'll play it safe, while still having the highest card in the game for later.");
                                //Play lowest card we actually can find, but never play 9's or higher

                                //Play combinations with low value
                                if (CombinationUtil.ContainsThreeOfAKind(cardsOfPlayer))
                                {
                                    Log("I'm playing a three of a kind.");
                                    cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possibleThreeOfAKinds);
                                    // The first card of the lowest three decides. Rank under 7
                                    // plays the three; at 7 or above a five-card hand, or failing
                                    // that a loose single, is tried.
                                    if (((ClassicCard)cardsToPlay[0].GetData()).Rank < 7) { return cardsToPlay; }
                                    else
                                    {
                                        //Play a combination
                                        if (BigTwoUtil.ContainsCombination(cardsOfPlayer))
                                        {
                                            Log("I'm playing a combination");
                                            // The lowest cached five-card hand is played without
                                            // any rank limit, unlike the five-card branch further
                                            // down, which checks its top card.
                                            cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possible5CardCombinations);
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            //Play an individual card
                                            Log("I'll look for a single card.");
                                            // Copy of the hand, filtered backwards so removals do
                                            // not skip cards; what remains are cards that
                                            // IsCardPartOfOtherCombination does not place in any
                                            // cached shape. Because AllPossibleCombinations is
                                            // read inside the loop, its copies are rebuilt for
                                            // every card.
                                            List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                            for (int i = cardList.Count - 1; i >= 0; i--)
                                            {
                                                if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                                {
                                                    cardList.Remove(cardList[i]);
                                                    
                                                }
                                            }
                                            // If every card belongs to some shape, the lowest card
                                            // in the whole hand is played even though it breaks a
                                            // shape apart.
                                            if (cardList.Count == 0)
                                            {
                                                Log("I'll just play the lowest card I have.");
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                                IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                                // A loose card is led only below rank 9. At 9 or
                                                // above the branch falls back to the hand's lowest
                                                // card, or returns empty.
                                                if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                                {
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(lowestCard);
                                                    Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                                    return cardsToPlay;
                                                }
                                                else
                                                {
                                                    // With at least one really low card the lowest hand
                                                    // card is led; otherwise the result is the empty
                                                    // list.
                                                    if (BigTwoUtil.GetAmountOfReallyLowCards(cardsOfPlayer) > 0)
                                                    {
                                                        Log("I'll just play the lowest card I have.");
                                                        //Play the lowest card there's no other way
                                                        cardsToPlay.Clear();
                                                        cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                        return cardsToPlay;
                                                    }
                                                    else
                                                    {
                                                        cardsToPlay.Clear();
                                                        return cardsToPlay;
                                                    }

                                                }

                                            }


                                        }
                                    }
                                }
                                else
                                {
                                    //Play a combination
                                    if (BigTwoUtil.ContainsCombination(cardsOfPlayer))
                                    {
                                        Log("I have a 5-card combination.");
                                        // The lowest-valued cached five-card hand becomes the
                                        // candidate, judged next by its top card.
                                        cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possible5CardCombinations);
                                    
                                        // Judged by the combination's top card. Example: a hand
                                        // topping at rank 9 is played now, while one topping at 10
                                        // is held back in favour of a loose single.
                                        if (((ClassicCard)BigTwoUtil.GetHighestCard(cardsToPlay).GetData()).Rank < 10)
                                        {
                                            Log("I'll play a low value combination so I can get rid of the lower ranked cards.");
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            Log("There's no low ranked combinaton, I'd better get rid of lower ranked cards first.");
                                            // Same loose-card filter as in the three-of-a-kind
                                            // branch, used here to shed a low single before
                                            // committing a high five-card hand.
                                            List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                            for (int i = cardList.Count - 1; i >= 0; i--)
                                            {
                                                if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                                {
                                                    cardList.Remove(cardList[i]);

                                                }
                                            }
                                            // If no card is loose, the lowest card of the hand
                                            // goes even though it belongs to some shape.
                                            if (cardList.Count == 0)
                                            {
                                                Log("I'll just play the lowest card I have.");
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                                IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                                if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                                {
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(lowestCard);
                                                    Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                                    return cardsToPlay;
                                                }
                                                else
                                                {
                                                    // Unlike the three-of-a-kind branch, a loose card at
                                                    // rank 9 or above never leads to an empty result
                                                    // here; the hand's lowest card is always played.
                                                    Log("I'll just play the lowest card I have.");
                                                    //Play the lowest card there's no other way
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                    return cardsToPlay;
                                                }


                                            }

                                         
                                        }

                                    }
                                    else
                                    {
                                        //or a pair
                                        if (CombinationUtil.ContainsPair(cardsOfPlayer))
                                        {
                                            Log("I have a pair, I'll look for the lowest value pair");
                                            // Pairs mirror the threes: the first card of the
                                            // lowest pair must be under rank 7 for the pair to be
                                            // played.
                                            cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possiblePairs);
                                            if (((ClassicCard)cardsToPlay[0].GetData()).Rank < 7)
                                            {
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                // When the lowest pair is too high, the loose-card
                                                // search decides instead, again rebuilding
                                                // AllPossibleCombinations for every card checked.
                                                List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                                for (int i = cardList.Count - 1; i >= 0; i--)
                                                {
                                                    if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                                    {
                                                        cardList.Remove(cardList[i]);

                                                    }
                                                }
                                                if (cardList.Count == 0)
                                                {
                                                    Log("I'll just play the lowest card I have.");
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                    return cardsToPlay;
                                                }
                                                else
                                                {
                                                    Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                                    IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                                    // The same rank-9 cut-off as the other loose-card
                                                    // searches, with the hand's lowest card as the
                                                    // fallback.
                                                    if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                                    {
                                                        cardsToPlay.Clear();
                                                        cardsToPlay.Add(lowestCard);
                                                        Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                                        return cardsToPlay;
                                                    }
                                                    else
                                                    {
                                                        Log("I'll just play the lowest card I have.");
                                                        //Play the lowest card there's no other way
                                                        cardsToPlay.Clear();
                                                        cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                        return cardsToPlay;
                                                    }


                                                }
                                            }
                                            
                                        }
                                        else
                                        {
                                            //If not, play single card
                                            Log("Geen combinaties, ik speel een single card");
                                            // The hand holds no five-card hand, three or pair, so
                                            // the filter usually leaves every card. The lowest
                                            // card under rank 9 is led, else the lowest card
                                            // overall.
                                            List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                            for (int i = cardList.Count - 1; i >= 0; i--)
                                            {
                                                if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                                {
                                                    cardList.Remove(cardList[i]);

                                                }
                                            }
                                            if (cardList.Count == 0)
                                            {
                                                Log("I'll just play the lowest card I have.");
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                                IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                                if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                                {
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(lowestCard);
                                                    Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                                    return cardsToPlay;
                                                }
                                                else
                                                {
                                                    Log("I'll just play the lowest card I have.");
                                                    //Play the lowest card there's no other way
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                    return cardsToPlay;
                                                }


                                            }


                                        }
                                    }
                                }
                            }
                        }
                        else
                        { //Pressure is off, we can take it easy on the high card for a while and start by removing our lower value cards.
                            // Reached when the high-card test above fails. The attempts run in the
                            // order three of a kind, then five-card hand, then pair, each played
                            // only if it is low enough, with a loose single as the last resort.
                            Log("It's not urgent to play high value cards, I'll just try to get rid of the low value cards");

                            //We need to get rid of our low value three of a kinds, combinations and pairs
                            if (CombinationUtil.ContainsThreeOfAKind(cardsOfPlayer))
                            {
                                Log("I have a three of a kind, I'll play the lowest one.");
                                // The lowest cached three is read by its first card against the
                                // same rank-7 limit used above.
                                cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possibleThreeOfAKinds);
                                // Like the branch above, but here a five-card hand with a top card
                                // of rank 10 or more leads to the lowest card in hand being played.
                                if (((ClassicCard)cardsToPlay[0].GetData()).Rank < 7) { return cardsToPlay; }
                                else
                                {
                                    if (BigTwoUtil.ContainsCombination(cardsOfPlayer))
                                    {
                                        Log("There's no low value three of a kind, I'll look for combinations instead");
                                        cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possible5CardCombinations);
                                        // These two lines are diagnostic output only and do not
                                        // change the choice.
                                        DebugConsole.Log("possible5CardCombinations is null? " + (possible5CardCombinations != null ? "No" : "Yes"));
                                        DebugConsole.Log("cardsToPlay is null? " + (cardsToPlay != null ? "No" : "Yes"));
                                        // A five-card hand whose top card is under rank 10 is
                                        // played now; any other falls to the lines below.
                                        if (((ClassicCard)BigTwoUtil.GetHighestCard(cardsToPlay).GetData()).Rank < 10)
                                        {
                                            return cardsToPlay;
                                        }
                                        Log("I'll just play the lowest card I have.");
                                        // A fresh list is used here, so whatever list the helper
                                        // returned is left unchanged.
                                        cardsToPlay = new List<IRegionObject>();
                                        cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                        return cardsToPlay;
                                    }
                                    else
                                    {
                                        // No five-card hand in the hand, so a loose single is
                                        // sought with the usual backwards filter.
                                        List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                        for (int i = cardList.Count - 1; i >= 0; i--)
                                        {
                                            if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                            {
                                                cardList.Remove(cardList[i]);

                                            }
                                        }
                                        if (cardList.Count == 0)
                                        {
                                            Log("I'll just play the lowest card I have.");
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                            IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                            // Loose singles under rank 9 are led; otherwise the
                                            // hand's lowest card goes regardless of the shapes it
                                            // belongs to.
                                            if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                            {
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(lowestCard);
                                                Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                Log("I'll just play the lowest card I have.");
                                                //Play the lowest card there's no other way
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                return cardsToPlay;
                                            }


                                        }
                                    }
                                }
                            }
                            else
                            {
                                // This block returns on every path, so the pair check after it is
                                // reached only when the hand holds no five-card combination.
                                if (BigTwoUtil.ContainsCombination(cardsOfPlayer))
                                {
                                    //If we have a combination, play lowest one
                                    Log("Er is een 5-card combinatie in mijn hand, ik speel de laagste");
                                    // Diagnostic output only; it logs whether the five-card cache
                                    // is empty before it is read.
                                    Log("PossibleCombinations is leeg : " + ((possible5CardCombinations.Count != 0) ? "No" : "Yes"));
                                    cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possible5CardCombinations);
                                    // An empty candidate skips the rank test and goes to the
                                    // loose-card play, as does one whose top card is rank 10 or
                                    // more.
                                    if ((cardsToPlay.Count != 0) && ((ClassicCard)BigTwoUtil.GetHighestCard(cardsToPlay).GetData()).Rank < 10)
                                    {
                                        return cardsToPlay;
                                    }
                                    else
                                    {
                                        Log("Geen combinaties, ik speel een single card");
                                        // Despite the log text, this path also covers a five-card
                                        // candidate that is too high; the loose-card search runs
                                        // over the full hand.
                                        List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                        for (int i = cardList.Count - 1; i >= 0; i--)
                                        {
                                            if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                            {
                                                cardList.Remove(cardList[i]);

                                            }
                                        }
                                        if (cardList.Count == 0)
                                        {
                                            Log("I'll just play the lowest card I have.");
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                            IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                            // Same rank-9 cut-off for the loose single, with the
                                            // lowest hand card as the fallback.
                                            if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                            {
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(lowestCard);
                                                Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                Log("I'll just play the lowest card I have.");
                                                //Play the lowest card there's no other way
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                return cardsToPlay;
                                            }


                                        }

                                       
                                    }
                                    
                                }

                                // Only reached with no five-card combination in the hand, as noted
                                // above.
                                if (CombinationUtil.ContainsPair(cardsOfPlayer))
                                {
                                    Log("Er is een pair in mijn hand, ik speel de laagste");
                                    cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(possiblePairs);
                                    // Because && binds tighter than ||, this reads as (candidate
                                    // non-empty and its first card under rank 8) or hand under
                                    // seven cards. Example: with six cards in hand the lowest pair
                                    // is returned whatever its rank.
                                    if ((cardsToPlay.Count != 0) && ((ClassicCard)cardsToPlay[0].GetData()).Rank < 8 || cardsOfPlayer.Count < 7)
                                    {

                                        return cardsToPlay;
                                    }
                                    else
                                    {
                                        // A pair at rank 8 or above in a hand of seven or more
                                        // cards sends control to the loose-single search instead.
                                        List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                        for (int i = cardList.Count - 1; i >= 0; i--)
                                        {
                                            if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                            {
                                                cardList.Remove(cardList[i]);

                                            }
                                        }
                                        if (cardList.Count == 0)
                                        {
                                            Log("I'll just play the lowest card I have.");
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                            IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                            if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                            {
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(lowestCard);
                                                Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                Log("I'll just play the lowest card I have.");
                                                //Play the lowest card there's no other way
                                                cardsToPlay.Clear();
                                                cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                                return cardsToPlay;
                                            }


                                        }
                                    }
                                    
                                }
                                else
                                {
                                    Log("Geen combinaties, ik speel een single card");
                                    // No pair, three or five-card hand left to lead with, so a
                                    // single is chosen using the same loose-card rules.
                                    List<IRegionObject> cardList = new List<IRegionObject>(cardsOfPlayer);
                                    for (int i = cardList.Count - 1; i >= 0; i--)
                                    {
                                        if (BigTwoUtil.IsCardPartOfOtherCombination(AllPossibleCombinations, cardList[i]))
                                        {
                                            cardList.Remove(cardList[i]);

                                        }
                                    }
                                    if (cardList.Count == 0)
                                    {
                                        Log("I'll just play the lowest card I have.");
                                        cardsToPlay.Clear();
                                        cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                        return cardsToPlay;
                                    }
                                    else
                                    {
                                        Log("There's a card that's not part of a combination, I'll play the lowest one only if its rank is below 9");
                                        IRegionObject lowestCard = BigTwoUtil.GetLowestCard(cardList);
                                        // Loose singles under rank 9 go first; otherwise the
                                        // lowest card in hand is led.
                                        if (((ClassicCard)lowestCard.GetData()).Rank < 9)
                                        {
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(lowestCard);
                                            Log("Kaart is: " + ((ClassicCard)cardsToPlay[0].GetData()).Rank + " of " + ((ClassicCard)cardsToPlay[0].GetData()).Suit);
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            Log("I'll just play the lowest card I have.");
                                            //Play the lowest card there's no other way
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(BigTwoUtil.GetLowestCard(cardsOfPlayer));
                                            return cardsToPlay;
                                        }


                                    }

                                   
                                }
                            }
                        }
                    }
                } 
                #endregion

                #region InformationAboutCards
                else
                {
                    //Last player played a 5-card combination
                    if (BigTwoUtil.Is5CardCombination(lastPlayedTrick))
                    {
                        // A five-card trick can only be answered by a five-card hand, so every
                        // path below either plays one or returns empty.
                        Log("Last player played a 5-card combination, I have to do the same.");

                        // Non-null, non-empty and with a non-empty first entry is taken to mean at
                        // least one answer exists; the same test recurs for every trick shape.
                        if (playableCards != null && playableCards.Count != 0 && playableCards[0] != null && playableCards[0].Count != 0)
                        {//If i can play a 5-card combination, play it strategically depending on the other players cards

                            // With over six cards and no other player under eight, the first
                            // answer in playableCards order that holds at least two really low
                            // cards is thrown. If none has two, the lowest-valued answer goes
                            // instead.
                            if (cardsOfPlayer.Count > 6 && GetOtherPlayersWithFewCards(player) == 0)
                            {
                                Log("Ik gooi een van de mogelijke combinaties");
                                foreach (List<IRegionObject> combinationWithAmountOfLowCards in playableCards)
                                {
                                    if (BigTwoUtil.GetAmountOfReallyLowCards(combinationWithAmountOfLowCards) >= 2)
                                    {
                                        // Returns the entry of playableCards itself rather than a
                                        // copy.
                                        cardsToPlay = combinationWithAmountOfLowCards;
                                        return cardsToPlay;
                                    }

                                }
                                cardsToPlay.Clear();

                                //Gooi de laagste
                                cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(playableCards);
                                return cardsToPlay;
                            }
                            else
                            {
                                //Player has few cards or others have few cards, so check what choices you have.
                                if (GetOtherPlayersWithFewCards(player) > 0)
                                {
                                    // Example: a deck top rank of 14 and a hand top of 13 give
                                    // rankDifference 1, so this branch runs even without the top
                                    // card.
                                    if (isHighestCard || rankDifference < 2)
                                    {
                                        // Finds the hand's own card equal in rank and suit to
                                        // highestCardInHand.
                                        IRegionObject cardToThrow = cardsOfPlayer.Find(c => ((ClassicCard)c.GetData()).Rank == ((ClassicCard)highestCardInHand.GetData()).Rank && ((ClassicCard)c.GetData()).Suit == ((ClassicCard)highestCardInHand.GetData()).Suit);
                                        
                                        // Answers that contain that card. Only the first one is
                                        // checked, and GetValueOfCombination must rate it above
                                        // the last trick.
                                        List<List<IRegionObject>> clt = BigTwoUtil.GetCombinationsWithCard(playableCards, cardToThrow);
                                        if (clt.Count != 0 && clt[0].Count != 0 && BigTwoUtil.GetValueOfCombination(clt[0]) > BigTwoUtil.GetValueOfCombination(lastPlayedTrick))
                                        {
                                            Log("I've got the highest card and I'll play it with the highest combination I have.");
                                            cardsToPlay.Clear();
                                            cardsToPlay = clt[0];
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            Log("I don't have a combination with the highest card, I'll just play a high value combination");
                                            //Get one of highest value combinations, because you can't play highest card in it.
                                            List<IRegionObject> lowStuff = BigTwoUtil.GetCombinationWithHighestValue(playableCards);
                                            cardsToPlay.Clear();

                                            //Copy the elements from the list.
                                            cardsToPlay = new List<IRegionObject>(lowStuff);
                                            return cardsToPlay;
                                        }
                         
                                    }
                                    else
                                    {
                                        Log("I don't have any high card, I'll just get rid of the low ones.");

                                        //Play the lowest value combination.
                                        List<IRegionObject> playFromThis = BigTwoUtil.GetCombinationWithLowestValue(playableCards);
                        
                                        cardsToPlay.Clear();
                                        cardsToPlay.AddRange(playFromThis);
                                        return cardsToPlay;
                                    }
                                }
                                else
                                {
                                    //Game just started and there are no players with few cards yet, so you don't have to play your highest value cards.
                                    Log("There's no pressure, I'll just play the lowest value combination");

                                    //Play lowest combination
                                    List<IRegionObject> playFromThis = BigTwoUtil.GetCombinationWithLowestValue(playableCards);
                                    cardsToPlay.Clear();
                                    cardsToPlay.AddRange(playFromThis);
                                    return cardsToPlay;
                                }

                            }
                        }
                        else
                        {
                            Log("I don't have a combination to answer the trick.");
                            cardsToPlay.Clear();
                            return cardsToPlay;
                    }
                       
                    }
                    else
                    {
                    //Last player played three of a kind
                        if (BigTwoUtil.IsThreeOfAKind(lastPlayedTrick))
                        {
                            // A three can only be answered by a three; failing that the result is
                            // empty.
                            Log("Last player played a three of a kind, I have to answer it with a three of a kind aswell.");

                            if (playableCards != null && playableCards.Count != 0 && playableCards[0] != null && playableCards[0].Count != 0)
                            {//If I can play three of a kind, answer in combination with situation.
                                //Play strategically, depending on the played threeOfAKind and what we know the other players have

                                //Get the 3 of a kind that is possible and has the highest value, only use it when its rank is close to the highest card.
                                List<IRegionObject> stuff = BigTwoUtil.GetCombinationWithHighestValue(playableCards);

                                if (GetLeastAmountOfCards() < 5)
                                {//Play high value
                                    //Only play these when its rank is close to the highest card's rank.
                                    if ((((ClassicCard)stuff[0].GetData()).Rank == ((ClassicCard)currentHighestCard.GetData()).Rank)
                                        || (((ClassicCard)stuff[0].GetData()).Rank - ((ClassicCard)currentHighestCard.GetData()).Rank <= 2))
                                    {
                                        Log("I have a three of a kind with the highest rank or a rank close to it, I'll play it.");
                                        cardsToPlay.Clear();
                                        cardsToPlay.AddRange(stuff);

                                        return cardsToPlay;
                                    }
                                }

                                // Reached when the smallest hand is five or more, or when the rank
                                // test above fails.
                                Log("I'll just play a low ranked three of a kind.");
                                List<IRegionObject> playFromThis = BigTwoUtil.GetCombinationWithLowestValue(playableCards);
                                cardsToPlay.Clear();
                                cardsToPlay.AddRange(playFromThis);
                                return cardsToPlay;
                            }
                            else
                            {
                                Log("I don't have a three of a kind.");
                                cardsToPlay.Clear();
                                return cardsToPlay;
                            }

                        }
                        else
                        {
                            //Last player played a pair
                            if (BigTwoUtil.IsPair(lastPlayedTrick))
                            {
                            Log("Last player played a pair, so I'll have to do the same.");
                                if (playableCards != null && playableCards.Count != 0 && playableCards[0] != null && playableCards[0].Count != 0)
                                {
                                    //If playable cards isn't empty, play the lowest possible pair, in combination with how far the game has progressed.
                                    //Only have to play, when you just started, got a lot of low cards, or the game is nearly won
                                    if (GetLeastAmountOfCards() < 5 || BigTwoUtil.GetAmountOfLowCards(cardsOfPlayer) > 5 || (GetLeastAmountOfCards() <= 7 && cardsOfPlayer.Count >= 9))
                                    {
                                        Log("I really have to play a pair to keep up.");
                                        cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(playableCards);
                                        return cardsToPlay;
                                    }
                                    else
                                    {

                                        Log("I shouldn't always play a pair.");
                                        // Both branches return, so only the first playable pair is
                                        // examined. The answer goes when none of that pair's cards
                                        // sits in a cached five-card hand or three, or whenever
                                        // the smallest hand is under six, and what is played is
                                        // the lowest-valued pair, not necessarily o.
                                        foreach (List<IRegionObject> o in playableCards)
                                        {
                                            if ((!BigTwoUtil.IsAnyCardPartOfCombination(possible5CardCombinations, o) && !BigTwoUtil.IsAnyCardPartOfCombination(possibleThreeOfAKinds, o, o)) || GetLeastAmountOfCards() < 6)
                                            {
                                                Log("None of the pairs is of any value to another combination, I'll play one.");
                                                cardsToPlay = BigTwoUtil.GetCombinationWithLowestValue(playableCards);
                                                return cardsToPlay;
                                            }
                                            else
                                            {
                                                Log("I'm not playing a pair, it seems better to keep it for later.");
                                                cardsToPlay.Clear();
                                                return cardsToPlay;
                                            }

                                        }
                                    }
                                }
                                else
                                {
                                    Log("I don't have a pair to play.");
                                    cardsToPlay.Clear();
                                    return cardsToPlay;
                                }
                            }
                            else
                            {
                                //Last player played a single card
                                Log("The last player played a single card and I'll have to answer with mine.");
                                // A single must be answered by one card, and all candidates come
                                // from playableCards[0].
                                if (playableCards != null && playableCards.Count != 0 && playableCards[0] != null && playableCards[0].Count != 0)
                                {//If its possible to play, play the card strategically depending on the game.
                                    
                                    // A hand of one card among the others forces the highest
                                    // playable single.
                                    if (GetLeastAmountOfCards() == 1)
                                    {
                                        Log("Someone has one card left, it's vital I play a high card.");
                                        cardsToPlay.Clear();
                                        cardsToPlay.Add(BigTwoUtil.GetHighestCard(playableCards[0]));
                                        return cardsToPlay;
                                    }
                                    else
                                    {
                                        // && binds tighter than ||, so this reads as: the top card
                                        // is held and sits in a cached five-card hand, and either
                                        // more than one other player is under eight or the
                                        // smallest hand is under eight. The card played is the
                                        // highest playable single, which need not be
                                        // highestCardInHand.
                                        if (isHighestCard && GetOtherPlayersWithFewCards(player) > 1 && BigTwoUtil.IsCardPartOfOtherCombination(possible5CardCombinations, highestCardInHand) || (isHighestCard && GetLeastAmountOfCards() < 8 && BigTwoUtil.IsCardPartOfOtherCombination(possible5CardCombinations, highestCardInHand)))
                                        {
                                            Log("Some players are almost done and I have the highest card, I'll just play it and try to win from there.");
                                            IRegionObject highestCardToPlay = BigTwoUtil.GetHighestCard(playableCards[0]);
                                            cardsToPlay.Clear();
                                            cardsToPlay.Add(highestCardToPlay);
                                            return cardsToPlay;
                                        }
                                        else
                                        {
                                            // Midgame test: the smallest hand is under eight, or
                                            // under ten while this hand holds ten or more.
                                            // Example: 9 against 10 qualifies, 9 against 9 does
                                            // not.
                                            if (GetLeastAmountOfCards() < 8 || (GetLeastAmountOfCards() < 10 && cardsOfPlayer.Count >= 10))
                                            {
                                                Log("The game is about halfway, I have to start playing 'smart' ");
                                                //I could play the lowest card of the playable cards, but I'd rather just play individual cards to lose combinations first. So I have to filter cards in a combination.
                                                List<IRegionObject> cardslist = new List<IRegionObject>(playableCards[0]);

                                                // Removes playable singles that belong to a cached
                                                // five-card hand, so those hands are not broken up.
                                                for (int i = cardslist.Count - 1; i >= 0; i--)
                                                {
                                                    if (BigTwoUtil.IsCardPartOfOtherCombination(possible5CardCombinations, cardslist[i]))
                                                    {
                                                        cardslist.Remove(cardslist[i]);
                                                    }
                                                }

                                                // A loose single is played only when this hand has
                                                // at most one really low card and at most two low
                                                // cards; otherwise the next test chooses between the
                                                // lowest playable single and an empty result.
                                                if (cardslist.Count != 0 && BigTwoUtil.GetAmountOfReallyLowCards(cardsOfPlayer) <= 1 && BigTwoUtil.GetAmountOfLowCards(cardsOfPlayer) <= 2)
                                                {
                                                    Log("There's low card not contained in a combination and I don't really have a lot of low cards, I'll play it.");
                                                    IRegionObject cardToPlay = BigTwoUtil.GetLowestCard(cardslist);
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(cardToPlay);
                                                    return cardsToPlay;
                                                }else
                                                if (BigTwoUtil.GetAmountOfReallyLowCards(cardsOfPlayer) > 2 || GetOtherPlayersWithFewCards(player) >= 2 || (GetLeastAmountOfCards() < 8 && cardsOfPlayer.Count >= 8))
                                                {
                                                    // Taken when there are more than two really low
                                                    // cards, two or more other players under eight, or a
                                                    // smallest hand under eight while this hand has
                                                    // eight or more; the card played may belong to a
                                                    // five-card hand.
                                                    Log("I better play my lowest card so I  can get rid of it.");
                                                    cardsToPlay.Clear();
                                                    cardsToPlay.Add(BigTwoUtil.GetLowestCard(playableCards[0]));
                                                    return cardsToPlay;
                                                }
                                                else
                                                {
                                                    Log("I feel it's better to pass.");
                                                    cardsToPlay.Clear();
                                                    return cardsToPlay;
                                                }
                                            }
                                            else
                                            {
                                                //The game is really bad, we have to manage our cards really hard, we'll probably loose so stay alive as long as possible. Do not play impactful cards.

                                                if ( BigTwoUtil.GetAmountOfLowCards(cardsOfPlayer) > 4)
                                                {
                                                    // More than four low cards here, so a low single
                                                    // that belongs to no cached five-card hand is sought
                                                    // first.
                                                    Log("I have a lot of low cards, I better get rid of them.");
                                                    List<IRegionObject> lowCards = new List<IRegionObject>(playableCards[0]);

                                                    for (int i = lowCards.Count - 1; i >= 0; i--)
                                                    {
                                                        if (BigTwoUtil.IsCardPartOfOtherCombination(possible5CardCombinations, lowCards[i]))
                                                        {
                                                            lowCards.Remove(lowCards[i]);
                                                        }
                                                    }

                                                    if (lowCards.Count != 0)
                                                    {
                                                        // Sorts the loose singles by Rank, ascending, then
                                                        // takes the first whose Value is under 7. The sort
                                                        // uses Rank while the filter uses Value.
                                                        lowCards.Sort((IRegionObject x, IRegionObject y) => ((ClassicCard)x.GetData()).Rank.CompareTo(((ClassicCard)y.GetData()).Rank));

                                                        foreach (IRegionObject low in lowCards)
                                                        {
                                                            if (((ClassicCard)low.GetData()).Value < 7)
                                                            {
                                                                List<IRegionObject> playThis = new List<IRegionObject>();
                                                                playThis.Add(low);
                                                                cardsToPlay = playThis;
                                                                break;
                                                            }
                                                        }

                                                        //If there are no low cards that aren't part of a combination.
                                                        if (cardsToPlay.Count == 0)
                                                        {
                                                            Log("There are no low cards that are not part of a combination.");
                                                            // At least one really low card, or any other player
                                                            // under eight, makes shedding the lowest playable
                                                            // single worth it; otherwise the result is empty.
                                                            if (BigTwoUtil.GetAmountOfReallyLowCards(cardsOfPlayer) >= 1 || (GetOtherPlayersWithFewCards(player) >= 1))
                                                            {
                                                                Log("It's kinda urgent to play a low card, I'll play my lowest card.");
                                                                cardsToPlay.Clear();
                                                                cardsToPlay.Add(BigTwoUtil.GetLowestCard(playableCards[0]));
                                                                return cardsToPlay;
                                                            }
                                                            else
                                                            {
                                                                Log("I'm not playing anything.");
                                                                cardsToPlay.Clear();
                                                                return cardsToPlay;
                                                            }

                                                        }
                                                        else
                                                        {
                                                            Log("I'm playing the lowest card that is not part of a combination.");
                                                            return cardsToPlay;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // No loose singles at all, so the lowest playable
                                                        // single goes even if it belongs to a five-card
                                                        // hand.
                                                        Log("I'm playing my lowest card");
                                                        IRegionObject lowCard = BigTwoUtil.GetLowestCard(playableCards[0]);
                                                        List<IRegionObject> playThis = new List<IRegionObject>();
                                                        playThis.Add(lowCard);
                                                        cardsToPlay = playThis;
                                                        return cardsToPlay;
                                                    }
                                                }
                                                else
                                                {
                                                    // With four or fewer low cards, a hand under seven
                                                    // cards tries to keep its key cards, while a larger
                                                    // hand looks for a loose single with Value under 9.
                                                    if (cardsOfPlayer.Count < 7)
                                                    {
                                                        Log("I'm quite low on cards, might be better to try and get rid of the last low cards");
                                                        List<IRegionObject> cardsslist = new List<IRegionObject>(playableCards[0]);
                                                        for (int i = cardsslist.Count - 1; i >= 0; i--)
                                                        {
                                                            if (BigTwoUtil.IsCardPartOfOtherCombination(possible5CardCombinations, cardsslist[i]))
                                                            {
                                                                cardsslist.Remove(cardsslist[i]);
                                                            }
                                                        }

                                                        // A loose single is played only with fewer than two
                                                        // low cards and no really low card; other hands go
                                                        // to the tests below.
                                                        if (cardsslist.Count != 0 && BigTwoUtil.GetAmountOfLowCards(cardsOfPlayer) < 2 && BigTwoUtil.GetAmountOfReallyLowCards(cardsOfPlayer) < 1)
                                                        {
                                                            Log("I'm playing the lowest card not part of combination, to keep the important cards for later.");
                                                            IRegionObject cardToPlay = BigTwoUtil.GetLowestCard(cardsslist);
                                                            cardsToPlay.Clear();
                                                            cardsToPlay.Add(cardToPlay);
                                                            return cardsToPlay;
                                                        }
                                                        else
                                                        {
                                                            // Any sizeable stock of low cards takes priority:
                                                            // the lowest playable single is used before the top
                                                            // card is considered.
                                                            if (BigTwoUtil.GetAmountOfLowCards(cardsOfPlayer) >= 2 || BigTwoUtil.GetAmountOfReallyLowCards(cardsOfPlayer) >= 1)
                                                            {
                                                                Log("I'm playing my lowest card");
                                                                IRegionObject lowCard = BigTwoUtil.GetLowestCard(playableCards[0]);
                                                                List<IRegionObject> playThis = new List<IRegionObject>();
                                                                playThis.Add(lowCard);
                                                                cardsToPlay = playThis;
                                                                return cardsToPlay;
                                                            }else
                                                            if (isHighestCard)
                                                            {
                                                                Log("I have the highestCard, I'll just play that one.");
                                                                cardsToPlay.Clear();
                                                                // The hand's top card is played as found, whereas
                                                                // the other single-card plays here draw from
                                                                // playableCards[0].
                                                                cardsToPlay.Add(highestCardInHand);
                                                                return cardsToPlay;
                                                            }
                                                            else
                                                            {
                                                                Log("I feel safe to pass.");
                                                                cardsToPlay.Clear();
                                                                return cardsToPlay;
                                                            }

                                                        }
                                                    }
                                                    else
                                                    {
                                                        // Loose singles for hands of seven or more cards,
                                                        // filtered against cached five-card hands like the
                                                        // branches above.
                                                        List<IRegionObject> cardsslist = new List<IRegionObject>(playableCards[0]);
                                                        for (int i = cardsslist.Count - 1; i >= 0; i--)
                                                        {
                                                            if (BigTwoUtil.IsCardPartOfOtherCombination(possible5CardCombinations, cardsslist[i]))
                                                            {
                                                                cardsslist.Remove(cardsslist[i]);
                                                            }
                                                        }

                                                        if (cardsslist.Count != 0)
                                                        {
                                                            cardsslist.Sort((IRegionObject x, IRegionObject y) => ((ClassicCard)x.GetData()).Rank.CompareTo(((ClassicCard)y.GetData()).Rank));

                                                            // The first card by rank with Value under 9 is
                                                            // taken. If none qualifies, nothing is returned here
                                                            // and control reaches the empty result at the end of
                                                            // the method.
                                                            foreach (IRegionObject low in cardsslist)
                                                            {
                                                                if (((ClassicCard)low.GetData()).Value < 9)
                                                                {
                                                                    List<IRegionObject> playThis = new List<IRegionObject>();
                                                                    playThis.Add(low);
                                                                    cardsToPlay = playThis;
                                                                    break;
                                                                }
                                                            }

                                                            //If there is a low card that isn't part of a combination.
                                                            if (cardsToPlay.Count != 0)
                                                            {
                                                                Log("I'll play the lowest card not part of a combination.");
                                                                return cardsToPlay;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            Log("I'll pass.");
                                                            cardsToPlay.Clear();
                                                            return cardsToPlay;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                            }
                                else
                                {
                                    Log("I don't have any single cards I can play here.");
                                    cardsToPlay.Clear();
                                    return cardsToPlay;
                                }
                            }
                        }
                    }
                }
                #endregion

                // Reached only by falling out of the nested branches, as when no loose single
                // qualifies in the last search; the result is empty.
                cardsToPlay.Clear();
                return cardsToPlay;
            }
        }

        /// <summary>
        /// Compares with Equals against HighestCard, which is recomputed from the deck copy on each
        /// call.
        /// </summary>
        public bool IsHighestCard(IRegionObject card)
        {
            return HighestCard.Equals(card);
        }

        public bool IsHighestPair(List<IRegionObject> pair)
        {
            // True when BigTwoUtil.GetPairs, given this pair and the remaining deck, returns no
            // pairs.
            return BigTwoUtil.GetPairs(pair, deck).Count == 0;
        }

        public bool IsHighestThreeOfAKind(List<IRegionObject> threeOfAKind)
        {
            // Same test as IsHighestPair, using BigTwoUtil.GetThreeOfAKinds against the remaining
            // deck.
            return BigTwoUtil.GetThreeOfAKinds(threeOfAKind, deck).Count == 0;
        }         

        /// <summary>
        /// Fills each cache only if it is empty or its first entry is null or empty, so a second
        /// call in the same hand leaves non-empty caches as they were even if cards differs.
        /// ResetAI, or pruning a cache down to nothing, lets the next call rebuild it. Example:
        /// once RemoveCombinations has removed every pair, the next call rebuilds the pairs from
        /// cards.
        /// </summary>
        public void MakeCombinations(List<IRegionObject> cards)
        {
            if (possible5CardCombinations.Count == 0 || possible5CardCombinations[0] == null || possible5CardCombinations[0].Count == 0)
            {
                possible5CardCombinations = BigTwoUtil.GetAll5CardCombinations(cards);
            }

            if (possibleThreeOfAKinds.Count == 0 || possibleThreeOfAKinds[0] == null || possibleThreeOfAKinds[0].Count == 0)
            {
                // Null as the first argument, where IsHighestThreeOfAKind passes a three, asks the
                // helper for the threes in cards itself.
                possibleThreeOfAKinds = BigTwoUtil.GetThreeOfAKinds(null, cards);
            }

            if (possiblePairs.Count == 0 || possiblePairs[0] == null || possiblePairs[0].Count == 0)
            {
                possiblePairs = BigTwoUtil.GetPairs(null, cards);
            }
        }

        /// <summary>
        /// Always recomputes the five-card cache from cards, unlike MakeCombinations, which keeps a
        /// non-empty cache.
        /// </summary>
        public void Make5CardCombinations(List<IRegionObject> cards)
        {
            possible5CardCombinations = BigTwoUtil.GetAll5CardCombinations(cards);
        }

        /// <summary>
        /// For each given card, drops every cached three and pair that contains it, walking
        /// backwards so removals do not skip entries; five-card candidates are not pruned. Example:
        /// playing one card of a cached three removes that three and every cached pair that
        /// includes the card.
        /// </summary>
        public void RemoveCombinations(List<IRegionObject> cards)
        {
            foreach (IRegionObject card in cards)
            {
                for (int i = possibleThreeOfAKinds.Count - 1; i >= 0; i--)
                {
                    if (possibleThreeOfAKinds[i].Contains(card))
                    {
                        possibleThreeOfAKinds.Remove(possibleThreeOfAKinds[i]);
                    }                    
                }

                for (int i = possiblePairs.Count - 1; i >= 0; i--)
                {
                    if (possiblePairs[i].Contains(card))
                    {
                        possiblePairs.Remove(possiblePairs[i]);
                    }                    
                }
            }
        }

        /// <summary>
        /// Removes each given card once from the deck copy; List.Remove ignores a card that is not
        /// there. HighestCard then reflects only the cards that remain.
        /// </summary>
        public void RemoveFromDeck(List<IRegionObject> cards)
        {
            foreach (IRegionObject card in cards)
            {
                deck.Remove(card); 
            }
        }

        /// <summary>
        /// Chooses a five-card hand to open with alongside the diamond three. It looks only at
        /// cached five-card hands containing it, keeps those where at most two of the other four
        /// cards also appear in another cached five-card hand, and returns the lowest-valued one;
        /// any other outcome gives an empty list.
        /// </summary>
        public List<IRegionObject> GetBestCombinationWithDiamondThree(IRegionObject diamondThreeCard, List<IRegionObject> cardsOfPlayer)
        {
            if (BigTwoUtil.ContainsCombination(cardsOfPlayer))
            {
                List<List<IRegionObject>> combinationsContainingDiamondThree = BigTwoUtil.GetCombinationsWithCard(possible5CardCombinations, diamondThreeCard);

                if (combinationsContainingDiamondThree.Count != 0 && combinationsContainingDiamondThree[0] != null && combinationsContainingDiamondThree[0].Count != 0)
                {
                    //find the combinations with the least amount of cards contained in other combinations
                    List<List<IRegionObject>> combinationsWithLeastAmountOfCombinationsInvolved = new List<List<IRegionObject>>();

                    foreach (List<IRegionObject> combination in combinationsContainingDiamondThree)
                    {
                        List<IRegionObject> combinationWithoutDiamondThree = new List<IRegionObject>(combination);
                        int amountOfCombinationsInvolved = 0;

                        // Taking the diamond three out means only the other four cards are
                        // counted.
                        combinationWithoutDiamondThree.Remove(diamondThreeCard);

                        foreach (IRegionObject card in combinationWithoutDiamondThree)
                        {
                            // The candidate itself goes in as the third argument, so the helper is
                            // given the hand being scored alongside the card.
                            if (BigTwoUtil.IsCardPartOfOtherCombination(possible5CardCombinations, card, combination))
                            {
                                amountOfCombinationsInvolved++;
                            }
                        }
                        // Example: if three of the four other cards also appear in other five-card
                        // hands, the count is 3 and the hand is dropped; with two it is kept.
                        if (amountOfCombinationsInvolved <= 2)
                        {
                            combinationsWithLeastAmountOfCombinationsInvolved.Add(combination);
                        }
                    }

                    //choose the lowest of the two to play with
                    if (combinationsWithLeastAmountOfCombinationsInvolved.Count != 0 && combinationsWithLeastAmountOfCombinationsInvolved[0] != null &&combinationsWithLeastAmountOfCombinationsInvolved[0].Count != 0)
                    {
                        return BigTwoUtil.GetCombinationWithLowestValue(combinationsWithLeastAmountOfCombinationsInvolved);
                    }
                }

                 return new List<IRegionObject>();

            }

            return new List<IRegionObject>();
            
        }

        /// <summary>
        /// Chooses a shape built around highestCard, in order of priority: the best five-card hand
        /// holding it, else the best three, else the best pair, else the card alone. Example: a
        /// card found in a cached pair but in no three or five-card hand comes back as that pair.
        /// cardsOfPlayer is not read.
        /// </summary>
        public List<IRegionObject> GetBestCombinationWithHighestCard(List<IRegionObject> cardsOfPlayer, IRegionObject highestCard)
        {
            List<List<IRegionObject>> combinationsContainingHighestCard = BigTwoUtil.GetCombinationsWithCard(possible5CardCombinations, highestCard);
            List<List<IRegionObject>> threeOfAKindsContainingHighestCard = BigTwoUtil.GetCombinationsWithCard(possibleThreeOfAKinds, highestCard);
            List<List<IRegionObject>> pairsContainingHighestCard = BigTwoUtil.GetCombinationsWithCard(possiblePairs, highestCard);

            if (combinationsContainingHighestCard.Count != 0 && combinationsContainingHighestCard[0] != null && combinationsContainingHighestCard[0].Count != 0)
            {
                return BigTwoUtil.GetCombinationWithHighestValue(combinationsContainingHighestCard);
            }
            else if (threeOfAKindsContainingHighestCard.Count != 0 && threeOfAKindsContainingHighestCard[0] != null && threeOfAKindsContainingHighestCard[0].Count != 0)
            {
                return BigTwoUtil.GetCombinationWithHighestValue(threeOfAKindsContainingHighestCard);
            }
            else if (pairsContainingHighestCard.Count != 0 && pairsContainingHighestCard[0] != null && pairsContainingHighestCard[0].Count != 0)
            {
                return BigTwoUtil.GetCombinationWithHighestValue(pairsContainingHighestCard);
            }
            else
            {
                List<IRegionObject> result = new List<IRegionObject>();
                result.Add(highestCard);
                return result;
            }
        }

        //PRIVATE METHODS
        private int GetLeastAmountOfCards()
        {
            // Smallest hand size among players whose IsMe() is false, read from their hand
            // regions. Zero also means no value yet, so a hand of 0 cards is replaced by the next
            // player's count, and with no such players the result is 0. Example: counts of 6, 0
            // and 4, in that order, give 4.
            int lowestAmount = 0;
            foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
            {
                if (p.IsMe() == false)
                {
                    if (lowestAmount == 0) { lowestAmount = game.CGManager.GetRegion(p, REGION_NAME_HAND).GetRegionObjectList().Count; } else if (game.CGManager.GetRegion(p, REGION_NAME_HAND).GetRegionObjectList().Count < lowestAmount) { lowestAmount = game.CGManager.GetRegion(p, REGION_NAME_HAND).GetRegionObjectList().Count; }
                }
            }
            return lowestAmount;
        }

        private int GetOtherPlayersWithFewCards(CobraPlayer player)
        {
            // Counts players other than the given one, compared by reference, whose hand holds
            // under eight cards. Unlike GetLeastAmountOfCards, it excludes by argument rather than
            // by IsMe(). Example: other hands of 7, 8 and 3 cards give 2.
            int playersWithFewCards = 0;
            foreach (CobraPlayer p in GameManager.Singleton.CurrentRoom.Players)
            {
                if (p != player)
                {
                    if (game.CGManager.GetRegion(p, REGION_NAME_HAND).GetRegionObjectList().Count < 8)
                    {
                        playersWithFewCards++;
                    }
                }
            }
            return playersWithFewCards;
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
        }

        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            return null;
        }

        private void Log(string msg)
        {
            // Every decision message goes to DebugConsole; none of them changes the choice made.
            DebugConsole.Log(msg);
        }

    }

}
