/*
 * Chooses the card a computer seat plays or discards during a misere-type contract of
 * Kleurenwiezen (small, grand or open misere, or piccolo), with one set of rules for the misere
 * player and another for the opponents. DetermineMiserePlayer must set miserePlayer first, because
 * GetCardToPlayForPlayer and GetCardToDiscardForPlayer both compare against miserePlayer.Id().
 * Play requests split by role and by whether the table is empty, and a follower without the led
 * suit drops into the discard chain for its role. An opponent that is not the seat after the
 * dealer reuses the misere player's discard chain. CardThrownByPlayer writes suits a player failed
 * to follow into the shared ai.pNotSuit map, which the opponent lead and follow rules read. Each
 * choice is a chain of tiers in which the first tier that applies returns a card.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Cobra.Game.Manager.Classic ;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.Region;
using Bid = JalvaNor.Bulldog.Game.Kleurenwiezen.Model.Bid;
namespace JalvaNor.Bulldog.Game.Kleurenwiezen.AI
{
    /// <summary>
    /// Card-choice logic for a misere-type contract, built on KleurenwiezenAIBase. It reads the
    /// round's bids, the hand regions held by the card game manager, and the shared ai.pNotSuit map
    /// of suits each player has failed to follow.
    /// </summary>
    public class MiserieKleurenwiezenAI : KleurenwiezenAIBase
    {
        /// <summary>
        /// Bid data for the round. DetermineMiserePlayer reads the last misere bidder and each
        /// player's bid from it to pick miserePlayer.
        /// </summary>
        protected BidWrapper bids;
        protected CobraPlayer miserePlayer = null;//null means that it wasn't selected yet...

        /// <summary>
        /// Only stores the bids. miserePlayer stays null here, so DetermineMiserePlayer has to run
        /// before the public card-choice methods, each of which calls miserePlayer.Id().
        /// </summary>
        public MiserieKleurenwiezenAI(KleurenwiezenAI ai, BidWrapper bids, ClassicCardGameManager ccgManager) : base(ai, ccgManager)
        {
            Log("miserie");
            this.bids = bids;
            
        }

        /// <summary>
        /// Routes a discard by role: the misere player gets GetCardToDiscardForPlayerWhoPlays and
        /// every other seat gets GetCardToDiscardForPlayerWhoDontPlay. Players are matched by Id(),
        /// not by reference.
        /// </summary>
        public IRegionObject GetCardToDiscardForPlayer(CobraPlayer p)
        {
            Log("MISERIE, miseriePlayer: "+miserePlayer);
            if(p.Id() == miserePlayer.Id())
            {
                Log("spelers");
                return GetCardToDiscardForPlayerWhoPlays(p);
            }
            else
            {
                Log("tegenstanders");
                return GetCardToDiscardForPlayerWhoDontPlay(p);
            }
        }

        /// <summary>
        /// Discard chain for the misere player. One pass over the non-trump suits sorts each suit
        /// holding one, two or three cards into threshold lists and running picks. A fixed sequence
        /// of tiers then returns from the first non-empty list, and two fallbacks close the chain.
        /// </summary>
        private IRegionObject GetCardToDiscardForPlayerWhoPlays(CobraPlayer p)
        {
            // The hand is read fresh from the region named "hand" on every call; nothing is cached
            // between calls.
            List<IRegionObject> cards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

            // Only the suits from Utils.GetNoTrumpSuits for this ai are examined, here and in both
            // fallbacks. A suit with four or more cards matches no branch of the loop, so only the
            // fallbacks can pick it.
            List<SUIT> suits = Utils.GetNoTrumpSuits(ai);

            // Each list collects the suits that pass one tier's test. The threshold passed to
            // IsRankHigher is one below the bound in the list's name, for example
            // IsRankHigher(card, 7) for singletonGte8.
            List<SUIT> singletonGte8 = new List<SUIT>();
            List<SUIT> doubletonGte10 = new List<SUIT>();
            List<SUIT> doubletonGte6 = new List<SUIT>();
            List<SUIT> tripletonGte6 = new List<SUIT>();
            List<SUIT> singletonGte6 = new List<SUIT>();
            List<SUIT> doubletonGte8 = new List<SUIT>();

            // Running picks filled in the same loop. Only the tripleton pick also stores a suit;
            // the others store the card itself so a tier can return it directly.
            IRegionObject singletonMaxGte8 = null; //choose max singletonGte8
            IRegionObject doubletonHighestCardMaxGte10 = null; // choose maxHighestCard doubletonGte10
            // Set when a later doubleton's top card ties the current maximum. A tie never replaces
            // the stored card, so the earlier suit in iteration order is kept.
            bool doubletonHighestCardMaxGte10_2Same = false;
            IRegionObject doubletonHighestCardMaxGte6 = null; // choose maxHighestCard doubletonGte6
            bool doubletonHighestCardMaxGte6_2Same = false;
            SUIT tripletonMinCardGte6MaxSuit = SUIT.NONE; //choose within the tripletonGte6, the suit that has the highest lowest card
            IRegionObject tripletonHighestCardMaxGte6 = null;

            foreach (var suit in suits)
            {
                int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, suit);
                if(amountOfCardsOnHand == 1) // singleton
                {
                    IRegionObject highestCard = Utils.GetHighestCardOfSuit(cards, suit);
                    // The maximum runs over every singleton, not only those above 7. This still
                    // serves the first tier: if any singleton is above 7, the overall maximum is
                    // too, so the returned card is one of singletonGte8. Example: singletons 5 and
                    // 9 give a maximum of 9, and singletonGte8 holds only the suit of the 9.
                    if(singletonMaxGte8 == null || Utils.IsRankHigher(highestCard, Utils.GetRank(singletonMaxGte8)))
                    {
                        singletonMaxGte8 = highestCard;
                    }
                    if(Utils.IsRankHigher(highestCard, 7))
                    {
                        singletonGte8.Add(suit);
                    } 
                    // A singleton above 7 also lands here. This list only matters once
                    // singletonGte8 has turned out empty.
                    if(Utils.IsRankHigher(highestCard, 5))
                    {
                        singletonGte6.Add(suit);
                    }
                }
                else if(amountOfCardsOnHand == 2) //doubleton
                {
                    IRegionObject highestCard = Utils.GetHighestCardOfSuit(cards, suit);
                    IRegionObject lowestCard = Utils.GetLowestCardOfSuit(cards, suit);
                    // Same maximum-with-tie logic as for singletons, applied to every doubleton's
                    // top card. The else-if only flags an equal rank and leaves the first card in
                    // place. Example: two doubletons topped by a 10 keep the first 10 and set the
                    // flag.
                    if(doubletonHighestCardMaxGte10 == null || Utils.IsRankHigher(highestCard, Utils.GetRank(doubletonHighestCardMaxGte10))) //overwerite
                    {
                        doubletonHighestCardMaxGte10 = highestCard;
                    }
                    else if(doubletonHighestCardMaxGte10 != null && Utils.GetRank(highestCard) == Utils.GetRank(doubletonHighestCardMaxGte10)) //when both are same
                    {
                        doubletonHighestCardMaxGte10_2Same= true;
                    }
                    if(Utils.IsRankHigher(highestCard, 9))
                    {
                        doubletonGte10.Add(suit);
                    }

                    // The same tracking as above, but only over doubletons whose low card is >= 6,
                    // because its result is used by the "low card >= 6" tier.
                    if(Utils.IsRankHigher(lowestCard, 5) && (doubletonHighestCardMaxGte6 == null || Utils.IsRankHigher(highestCard, Utils.GetRank(doubletonHighestCardMaxGte6)))) //overwerite
                    {
                        doubletonHighestCardMaxGte6 = highestCard;
                    }
                    else if(Utils.IsRankHigher(lowestCard, 5) && doubletonHighestCardMaxGte6 != null && Utils.GetRank(highestCard) == Utils.GetRank(doubletonHighestCardMaxGte6)) //when both are same
                    {
                        doubletonHighestCardMaxGte6_2Same = true;
                    }
                    if(Utils.IsRankHigher(lowestCard, 5))
                    {
                        doubletonGte6.Add(suit);
                    }

                    // Either test qualifies the suit: a top card above 7 or a bottom card above 3.
                    // Example: a 5 and a 4 pass through the low card, a 9 and a 2 pass through the
                    // high card, and a 6 and a 2 pass neither.
                    if(Utils.IsRankHigher(highestCard,7) || Utils.IsRankHigher(lowestCard,3))
                    {
                        doubletonGte8.Add(suit);
                    }
                }
                else if(amountOfCardsOnHand == 3) //tripleton
                {
                    // The code treats sortedCards[0] as the lowest card and sortedCards[1] as the
                    // middle one. Indexing up to 1 relies on this branch only running for exactly
                    // three cards.
                    List<IRegionObject> sortedCards = Utils.GetAndSortCardsOfSuit(cards, suit); 
                    IRegionObject lowestCard = sortedCards[0];
                    
                    // Keeps the tripleton whose lowest card ranks highest, across all tripletons.
                    // tripletonHighestCardMaxGte6 holds that lowest card and
                    // tripletonMinCardGte6MaxSuit holds its suit. The comparison is strict, so a
                    // tie keeps the earlier suit.
                    if(tripletonHighestCardMaxGte6 == null || Utils.IsRankHigher(lowestCard, Utils.GetRank(tripletonHighestCardMaxGte6))) 
                    {
                        tripletonMinCardGte6MaxSuit = suit;
                        tripletonHighestCardMaxGte6 = lowestCard;
                    }
                    // Membership tests the middle card against 5, while the stored suit above is
                    // chosen by lowest card. The tripleton tier returns the top card of the stored
                    // suit.
                    if(Utils.IsRankHigher(sortedCards[1], 5))
                    {
                        tripletonGte6.Add(suit);
                    }
                }
            }

            Log("Heb je een singleton >= 8? "+(singletonGte8.Count > 0));
            // Tier order matters because the first non-empty list returns, so a singleton above 7
            // beats any doubleton. Both inner branches return the tracked maximum and differ only
            // in their log text.
            if(singletonGte8.Count > 0)
            {
                Log("Heb je er meerdere? "+(singletonGte8.Count > 1));
                if(singletonGte8.Count > 1)
                {
                    Log("Speel hoogste singleton: "+ singletonMaxGte8);
                    return singletonMaxGte8;
                }
                else
                {
                    Log("Speel singleton: "+singletonMaxGte8+" (ook de hoogste hoor, want 't is den enigen...)");
                    return singletonMaxGte8;
                }
            }
            Log("Heb je een doubleton >= 10? "+(doubletonGte10.Count > 0));
            // Reached only when no singleton is above 7. It returns the top card tracked over all
            // doubletons, and that maximum is above 9 whenever any doubleton in doubletonGte10 is.
            if(doubletonGte10.Count > 0)
            {
                Log("Heb je er meerdere? "+(doubletonGte10.Count > 1));
                if(doubletonGte10.Count > 1)
                {
                    Log("Zijn de hoogste kaarten van beide doubletons gelijk? " + (doubletonHighestCardMaxGte10_2Same));
                    if (doubletonHighestCardMaxGte10_2Same)
                    {
                        Log("Speel hoogste kaart van doubleton met hoogste tweede kaart -- %TODO -- gooit nu gewoon 'laatste' hoogste kaart uit twins");
                        return doubletonHighestCardMaxGte10;
                    }
                    else
                    {
                        Log("Speel hoogste kaart van doubleton waar de hoogste kaart het hoogst is: "+ doubletonHighestCardMaxGte10);
                        return doubletonHighestCardMaxGte10;
                    }
                }
                else
                {
                    Log("Speel hoogste kaart van doubleton: "+ doubletonHighestCardMaxGte10);
                    return doubletonHighestCardMaxGte10;
                }
            }

            Log("Heb je een doubleton >= 6? " + (doubletonGte6.Count > 0));
            // Uses the maximum restricted to doubletons whose low card is above 5, so the returned
            // card belongs to one of the suits in doubletonGte6.
            if (doubletonGte6.Count > 0)
            {
                Log("Heb je er meerdere? " + (doubletonGte6.Count > 1));
                if (doubletonGte6.Count > 1)
                {
                    Log("Zijn de hoogste kaarten van beide doubletons gelijk? " + (doubletonHighestCardMaxGte6_2Same));
                    if (doubletonHighestCardMaxGte6_2Same)
                    {
                        Log("Speel hoogste kaart van doubleton met hoogste tweede kaart -- %TODO -- gooit nu gewoon 'laatste' hoogste kaart uit twins");
                        return doubletonHighestCardMaxGte6;
                    }
                    else
                    {
                        Log("Speel hoogste kaart van doubleton waar de hoogste kaart het hoogst is: " + doubletonHighestCardMaxGte6);
                        return doubletonHighestCardMaxGte6;
                    }
                }
                else
                {
                    Log("Speel hoogste kaart van doubleton: " + doubletonHighestCardMaxGte6);
                    return doubletonHighestCardMaxGte6;
                }
            }

            
            Log("Heb je een tripleton met middelste kaart >= 6? "+ (tripletonGte6.Count > 0));
            // Both branches return the top card of tripletonMinCardGte6MaxSuit, the suit chosen in
            // the loop by its highest lowest card.
            if(tripletonGte6.Count > 0)
            {
                Log("Heb je er meerdere? "+(tripletonGte6.Count > 1));
                if(tripletonGte6.Count > 1)
                {
                    Log("Speel hoogste kaart van tripleton waarvan de laagste kaart het hoogst is -- %TODO -- gooit nu 'laatste' suit, niet random suit met deze voorwaarde.");
                    return Utils.GetHighestCardOfSuit(cards, tripletonMinCardGte6MaxSuit);
                }
                else
                {
                    IRegionObject returnCard = Utils.GetHighestCardOfSuit(cards, tripletonMinCardGte6MaxSuit);
                    Log("Speel hoogste kaart van deze tripleton: " +  returnCard);
                    return returnCard;
                }
            }

            Log("Heb je een singleton >= 6? " + (singletonGte6.Count > 0));
            if (singletonGte6.Count > 0)
            {
                // Random.Range with int arguments excludes the upper bound, so the index runs from
                // 0 to Count - 1. Because the pick is random, two calls on the same hand can
                // return different cards.
                SUIT randSuit = singletonGte6[Random.Range(0, singletonGte6.Count)];
                IRegionObject returnCard = Utils.GetHighestCardOfSuit(cards, randSuit);
                Log("Speel een van de singletons: " + returnCard);
                return returnCard;
            }

            Log("Heb je een doubleton met hoogste kaart >= 8 OF laagste kaart >= 4? " + (doubletonGte8.Count > 0));
            if (doubletonGte8.Count > 0)
            {
                // Same random pick as the singleton tier, over the doubletons that passed the
                // either-or test. The top card of the chosen suit is returned.
                SUIT randSuit = doubletonGte8[Random.Range(0, doubletonGte8.Count)];
                IRegionObject returnCard = Utils.GetHighestCardOfSuit(cards, randSuit);
                Log("Speel de hoogste kaart van die doubleton: " + returnCard);
                return returnCard;
            }

            // First fallback: the shortest suit whose lowest card ranks above 4. It returns null
            // when no suit qualifies, which passes control to the second fallback.
            IRegionObject highestCardOfSuitsMin = GetHighestCardOfSuitsMinWithMinRankRef(cards, suits, 4);
            Log("Speel de hoogste kaart van soort met het minste aantal kaarten waarvan de kleinste kaart van die soort > 4: "+ highestCardOfSuitsMin);
            if(highestCardOfSuitsMin != null)
            {
                return highestCardOfSuitsMin;
            }

            // Second fallback, with no rank filter. Its result is returned as is, with no further
            // check.
            highestCardOfSuitsMin = Utils.GetHighestCardOfSuitsMin(cards, suits);
            Log("-- FAILSAFE -- No card found by following flowchart: throwing highest card of suit with least number of cards: "+highestCardOfSuitsMin);
            return highestCardOfSuitsMin;
        }

        /// <summary>
        /// Discard chain for an opponent of the misere player. It builds its own tier lists over
        /// the no-trump suits, but when this seat is not the one after the dealer it hands the
        /// decision to the misere player's discard chain.
        /// </summary>
        private IRegionObject GetCardToDiscardForPlayerWhoDontPlay(CobraPlayer p)
        {
            List<IRegionObject> cards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

            List<SUIT> suits = Utils.GetNoTrumpSuits(ai);

            // Compares p with the seat one step from the dealer via GetPlayerNextTo(Dealer, 1).
            // Only that seat goes on to the opponent tiers below.
            bool playerStartsPlaying = ccgManager.GetPlayerNextTo(ccgManager.Dealer,1).Id() == p.Id();

            List<SUIT> singletonGteB = new List<SUIT>();
            List<SUIT> doubletonGte10 = new List<SUIT>();
            List<SUIT> doubletonGte8 = new List<SUIT>();
            List<SUIT> tripletonGte7 = new List<SUIT>();
            List<SUIT> singletonGte5 = new List<SUIT>(); 
            
            IRegionObject singletonMinGteB = null;
            IRegionObject doubletonHighestCardMinGte10 = null;
            bool doubletonHighestCardMinGte10_2Same = false;
            IRegionObject doubletonLowestCardMinGte8 = null;
            bool doubletonLowestCardMinGte8_2Same = false;
            SUIT tripletonLowestCardMaxGte6MaxSuit = SUIT.NONE; //choose within the tripletonGte6, the suit that has the highest lowest card
            IRegionObject tripletonLowestCardMaxGte6 = null;
            
            foreach (var suit in suits)
            {
                int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, suit);
                if (amountOfCardsOnHand == 1) // singleton
                {
                    IRegionObject highestCard = Utils.GetHighestCardOfSuit(cards, suit);
                    int rank = Utils.GetRank(highestCard);
                    // A plain integer comparison keeps the highest-ranked singleton, despite Min
                    // in the name. Example: singletons ranked 11 and 13 leave the 13 stored, and
                    // both suits enter singletonGteB.
                    if (singletonMinGteB == null || rank > Utils.GetRank(singletonMinGteB)) //overwerite
                    {
                        singletonMinGteB = highestCard;
                    }
                    if (Utils.IsRankHigher(highestCard, 10))
                    {
                        singletonGteB.Add(suit);
                    }
                }
                else if (amountOfCardsOnHand == 2) //doubleton
                {
                    IRegionObject highestCard = Utils.GetHighestCardOfSuit(cards, suit);
                    IRegionObject lowestCard = Utils.GetLowestCardOfSuit(cards, suit);
                    if (doubletonHighestCardMinGte10 == null || Utils.IsRankHigher(highestCard, Utils.GetRank(doubletonHighestCardMinGte10))) //overwerite
                    {
                        doubletonHighestCardMinGte10 = highestCard;
                    }
                    else if (doubletonHighestCardMinGte10 != null && Utils.GetRank(highestCard) == Utils.GetRank(doubletonHighestCardMinGte10)) //when both are same
                    {
                        doubletonHighestCardMinGte10_2Same = true;
                    }
                    if (Utils.IsRankHigher(highestCard, 9))
                    {
                        doubletonGte10.Add(suit);
                    }

                    // Tracks the highest top card over every doubleton, with the same tie rule as
                    // doubletonHighestCardMinGte10. The low-card condition only affects membership
                    // in doubletonGte8 below.
                    if (doubletonLowestCardMinGte8 == null || Utils.IsRankHigher(highestCard, Utils.GetRank(doubletonLowestCardMinGte8))) //overwerite
                    {
                        doubletonLowestCardMinGte8 = highestCard;
                    }
                    else if (doubletonLowestCardMinGte8 != null && Utils.GetRank(highestCard) == Utils.GetRank(doubletonLowestCardMinGte8)) //when both are same
                    {
                        doubletonLowestCardMinGte8_2Same = true;
                    }
                    // A doubleton whose low card is above 7 has both cards above 7. Example: a 9
                    // and an 8 qualify, a 9 and a 7 do not.
                    if (Utils.IsRankHigher(lowestCard, 7))
                    {
                        doubletonGte8.Add(suit);
                    }
                }
                else if (amountOfCardsOnHand == 3) //tripleton
                {
                    List<IRegionObject> sortedCards = Utils.GetAndSortCardsOfSuit(cards, suit);
                    IRegionObject lowestCard = sortedCards[0];

                    if (tripletonLowestCardMaxGte6 == null || Utils.IsRankHigher(lowestCard, Utils.GetRank(tripletonLowestCardMaxGte6))) //overwerite
                    {
                        tripletonLowestCardMaxGte6 = lowestCard;
                        tripletonLowestCardMaxGte6MaxSuit = suit;
                    }
                    // Here the lowest card (index 0) must be above 5, whereas the misere player's
                    // chain tests the middle card.
                    if (Utils.IsRankHigher(sortedCards[0], 5))
                    {
                        tripletonGte7.Add(suit);
                    }
                }
            }

            Log("Ben jij de speler die als eerste moet uitkomen? " + playerStartsPlaying);
            // Any seat other than the one after the dealer reuses the misere player's discard
            // chain on its own hand. Only that one seat continues into the tiers below.
            if (playerStartsPlaying == false) // then you have a function to do...
            {
                Log("Voor vervolg zie flowchart \"Speler > kaart weg\"");
                return GetCardToDiscardForPlayerWhoPlays(p);
            }

            Log("Heb je een singleton >= Boer? " + (singletonGteB.Count > 0));
            // Returns the highest singleton tracked in the loop. If any singleton ranks above 10,
            // that maximum does too, so the card is one of singletonGteB.
            if (singletonGteB.Count > 0)
            {
                Log("Heb je er meerdere? " + (singletonGteB.Count > 1));
                if (singletonGteB.Count > 1)
                {
                    Log("Speel hoogste singelton: "+ singletonMinGteB);
                    return singletonMinGteB;
                }
                else
                {
                    Log("Speel singleton: " + singletonMinGteB);
                    return singletonMinGteB;
                }
            }

            Log("Heb je een doubleton met hoogste kaart >= 10? " + (doubletonGte10.Count > 0));
            // Same shape as the misere player's doubleton tier: the maximum top card over all
            // doubletons, which is above 9 whenever doubletonGte10 is non-empty.
            if (doubletonGte10.Count > 0)
            {
                Log("Heb je er meerdere? " + (doubletonGte10.Count > 1));
                if (doubletonGte10.Count > 1)
                {
                    Log("Zijn de hoogste kaarten van beide doubletons gelijk? " + (doubletonHighestCardMinGte10_2Same));
                    if (doubletonHighestCardMinGte10_2Same)
                    {
                        Log("Speel hoogste kaart van doubleton met hoogste tweede kaart -- %TODO -- gooit nu gewoon 'laatste' hoogste kaart uit twins");
                        return doubletonHighestCardMinGte10;
                    }
                    else
                    {
                        Log("Speel hoogste kaart van doubleton waar de hoogste kaart het hoogst is: " + doubletonHighestCardMinGte10);
                        return doubletonHighestCardMinGte10;
                    }
                }
                else
                {
                    Log("Speel hoogste kaart van doubleton: " + doubletonHighestCardMinGte10);
                    return doubletonHighestCardMinGte10;
                }
            }

            Log("Heb je een doubleton met laagste kaart >= 8? " + (doubletonGte8.Count > 0));
            // Both inner branches return the card held in doubletonLowestCardMinGte8, which is the
            // highest doubleton top card seen in the loop.
            if (doubletonGte8.Count > 0)
            {
                Log("Heb je er meerdere? " + (doubletonGte8.Count > 1));
                if (doubletonGte8.Count > 1)
                {
                    Log("Zijn de hoogste kaarten van beide doubletons gelijk? " + (doubletonLowestCardMinGte8_2Same));
                    if (doubletonLowestCardMinGte8_2Same)
                    {
                        Log("Speel hoogste kaart van doubleton met hoogste tweede kaart -- %TODO -- gooit nu gewoon 'laatste' hoogste kaart uit twins");
                        return doubletonLowestCardMinGte8;
                    }
                    else
                    {
                        Log("Speel hoogste kaart van doubleton waar de hoogste kaart het hoogst is: " + doubletonLowestCardMinGte8);
                        return doubletonLowestCardMinGte8;
                    }
                }
                else
                {
                    Log("Speel hoogste kaart van doubleton: " + doubletonLowestCardMinGte8);
                    return doubletonLowestCardMinGte8;
                }
            }


            Log("Heb je een tripleton met laagste kaart >= 6? " + (tripletonGte7.Count > 0));
            // Returns the top card of the suit stored for the highest lowest card among all
            // tripletons.
            if (tripletonGte7.Count > 0)
            {
                Log("Heb je er meerdere? " + (tripletonGte7.Count > 1));
                if (tripletonGte7.Count > 1)
                {
                    Log("Speel hoogste kaart van tripleton waarvan de laagste kaart het hoogste is. -- %TODO -- gooit nu 'laatste' suit, niet random suit met deze voorwaarde");
                    return Utils.GetHighestCardOfSuit(cards, tripletonLowestCardMaxGte6MaxSuit);
                }
                else
                {
                    IRegionObject returnCard = Utils.GetHighestCardOfSuit(cards, tripletonLowestCardMaxGte6MaxSuit);
                    Log("Speel hoogste kaart van deze tripleton: " + returnCard);
                    return returnCard;
                }
            }

            // The same two fallbacks as in the misere player's chain: first the shortest suit
            // whose lowest rank is above 4, then the unfiltered GetHighestCardOfSuitsMin.
            IRegionObject highestCardOfSuitsMin = GetHighestCardOfSuitsMinWithMinRankRef(cards, suits, 4);
            Log("Speel de hoogste kaart van soort met het minste aantal kaarten waarvan de kleinste kaart van die soort > 4: "+ highestCardOfSuitsMin);
            if(highestCardOfSuitsMin != null)
            {
                return highestCardOfSuitsMin;
            }

            highestCardOfSuitsMin = Utils.GetHighestCardOfSuitsMin(cards, suits);
            Log("-- FAILSAFE -- No card found by following flowchart: throwing highest card of suit with least number of cards: "+highestCardOfSuitsMin);
            return highestCardOfSuitsMin;
        }
        /// <summary>
        /// Records failed follows: when a card's suit differs from the first card on the table,
        /// that lead suit is added to ai.pNotSuit under the player's Id(). The map lives on the
        /// shared ai object, so entries persist across calls and are read by the opponent routines.
        /// </summary>
        public override void CardThrownByPlayer(IRegionObject card, CobraPlayer p, List<IRegionObject> tableCards)
        {
            // An empty table means the card opens the trick, so there is no suit to miss and
            // nothing is recorded.
            if(tableCards.Count > 0)
            {
                SUIT suitTable = Utils.GetSuit(tableCards[0]);
                if(suitTable != Utils.GetSuit(card))
                {
                    List<SUIT> suitsNot;
                    // A player's first miss creates the list, and later misses append to it. A
                    // repeated suit is appended again, which does not change the Contains and
                    // equality checks that read the list.
                    if(ai.pNotSuit.TryGetValue(p.Id(), out suitsNot))
                    {
                        suitsNot.Add(suitTable);
                    
                    }
                    else
                    {
                        suitsNot = new List<SUIT>();
                        suitsNot.Add(suitTable);
                        ai.pNotSuit.Add(p.Id(), suitsNot);
                    }
                }
            }
        }

        /// <summary>
        /// Play entry point with four routes: by role (p.Id() against miserePlayer.Id()) and by
        /// whether the table is empty (leading) or not (following).
        /// </summary>
        public override IRegionObject GetCardToPlayForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
        {
            Log("MISERIE");
            if(p.Id() == miserePlayer.Id())
            {
                Log("spelers");
                if(tableCards.Count == 0)
                {
                    Log("uitkomen");
                    return GetComeOutCardForPlayer(p, tableCards);
                }
                else
                {
                    Log("volgen");
                    return GetFollowCardForPlayer(p, tableCards);
                }
            }
            else
            {
                Log("tegenstanders");
                if(tableCards.Count == 0)
                {
                    Log("uitkomen");
                    return GetComeOutCardForOpponent(p, tableCards);
                }
                else
                {
                    Log("volgen");
                    return GetFollowCardForOpponent(p, tableCards);
                }
            }
        }

        /// <summary>
        /// Lead choice for the misere player. A chain of tiers looks for a card to lead from suits
        /// holding low values or specific low ranks. The first tier that applies returns, and the
        /// last step leads the hand's lowest card.
        /// </summary>
        protected IRegionObject GetComeOutCardForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
        {
            List<IRegionObject> cards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

            
            List<SUIT> singletonLte4 = new List<SUIT>();
            List<SUIT> doubletonHighestLte4 = new List<SUIT>();
            List<SUIT> tripletonHighestLte7 = new List<SUIT>();
            List<SUIT> twins = new List<SUIT>();
            List<SUIT> freestyleHighestLte4 = new List<SUIT>();
            // Unlike the discard chains, this walks every suit returned by Utils.GetAllSuits
            // rather than the no-trump list.
            List<SUIT> suitsOfAll = Utils.GetAllSuits();

            SUIT singletonLte4LowestSuit = SUIT.NONE;
            // 20 is the start value for each minimum search. The first qualifying suit with a
            // lower value replaces it, and the paired SUIT.NONE stays NONE if nothing qualifies.
            int singletonLowestCardValue = 20;

            SUIT doubletonHighestLte4LowestSuit = SUIT.NONE;
            int doubletonLowestCardValue = 20;

            SUIT tripletonHighestLte7LowestSuit = SUIT.NONE;
            int tripletonLowestCardValue = 20;

            SUIT twinsMaxCardsSuit = SUIT.NONE;
            int twinsMaxCardsAmount = 0;

            SUIT freestyleHighestLte4HighestSuit = SUIT.NONE;
            int freestyleHighestCardsAmount = 0;
            //hier iterate ik over elk soort
            foreach (var suit in suitsOfAll)
            {
                
                int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, suit);
                // Computed for every suit before the count check. It is the internal value of the
                // suit's top card and feeds the <= 4 and <= 7 thresholds below.
                int amountCardsSuitValue = Utils.GetInternalValue(Utils.GetHighestCardOfSuit(cards, suit));
                if(amountOfCardsOnHand == 1)
                {
                    if(amountCardsSuitValue <= 4)
                    {
                        singletonLte4.Add(suit);
                        if(amountCardsSuitValue < singletonLowestCardValue)
                        {
                            singletonLowestCardValue = amountCardsSuitValue;
                            singletonLte4LowestSuit = suit;
                        }
                    }
                }
                else if(amountOfCardsOnHand == 2)
                {
                    if(amountCardsSuitValue <= 4)
                    {
                        doubletonHighestLte4.Add(suit);
                        if(amountCardsSuitValue < doubletonLowestCardValue)
                        {
                            doubletonLowestCardValue = amountCardsSuitValue;
                            doubletonHighestLte4LowestSuit = suit;
                        }
                    }
                }
                else if(amountOfCardsOnHand == 3)
                {
                    if(amountCardsSuitValue <= 7)
                    {
                        tripletonHighestLte7.Add(suit);
                        if(amountCardsSuitValue < tripletonLowestCardValue)
                        {
                            tripletonLowestCardValue = amountCardsSuitValue;
                            tripletonHighestLte7LowestSuit = suit;
                        }
                    }
                }
                
                // v1 counts the suit's rank-3 cards. It is shared by the twins test (holds both
                // the 2 and the 3) and the freestyle test (holds both the 3 and the 4).
                int v1 = Utils.CountCardsOfSuitAndRank(cards, suit, 3);
                if(Utils.CountCardsOfSuitAndRank(cards, suit, 2) == 1 && v1 == 1)
                {
                    twins.Add(suit);
                    // The strict > keeps the first suit in GetAllSuits order on ties. A suit
                    // holding both ranks has at least two cards, so the first match always beats
                    // the start value 0, and twinsMaxCardsSuit is set whenever twins is non-empty.
                    if(amountOfCardsOnHand > twinsMaxCardsAmount)
                    {
                        twinsMaxCardsAmount = amountOfCardsOnHand;
                        twinsMaxCardsSuit = suit;
                    }
                } 
                
                if (Utils.CountCardsOfSuitAndRank(cards, suit, 4) == 1 && v1 == 1)
                {
                    freestyleHighestLte4.Add(suit);
                    // Same rule as for twins: the first match always sets
                    // freestyleHighestLte4HighestSuit, and a later suit replaces it only with
                    // strictly more cards.
                    if (amountOfCardsOnHand > freestyleHighestCardsAmount)
                    {
                        freestyleHighestCardsAmount = amountOfCardsOnHand;
                        freestyleHighestLte4HighestSuit = suit;
                    }
                }
            }

            Log("Heb je een singleton <= 4? " + (singletonLte4.Count > 0));
            // First tier: a singleton valued 4 or less. When there are several, the one with the
            // lowest value is led.
            if (singletonLte4.Count > 0)
            {
                Log("Heb je er meerdere? " + (singletonLte4.Count > 1));
                if (singletonLte4.Count > 1)
                {
                    Log("Speel laagste singleton: "+singletonLte4LowestSuit);
                    return Utils.GetLowestCardOfSuit(cards, singletonLte4LowestSuit);
                }
                else
                {
                    // With exactly one card in the suit, its highest and lowest card are the same
                    // card.
                    Log("Speel singleton: "+singletonLte4[0]);
                    return Utils.GetHighestCardOfSuit(cards, singletonLte4[0]);
                }
            }

            Log("Heb je een doubleton met hoogste kaart <= 4? "+(doubletonHighestLte4.Count > 0));
            if(doubletonHighestLte4.Count > 0)
            {
                Log("Heb je er meerdere? "+(doubletonHighestLte4.Count > 1));
                if(doubletonHighestLte4.Count > 1)
                {
                    Log("Speel hoogste kaart vd doubleton waarvan de hoogste kaart het kleinste is.");
                    // Among doubletons topped at 4 or less, the suit with the lowest top value was
                    // kept, and its top card is led.
                    return Utils.GetHighestCardOfSuit(cards, doubletonHighestLte4LowestSuit);
                }
                else
                {
                    Log("Speel hoogste kaart van doubleton");
                    return Utils.GetHighestCardOfSuit(cards, doubletonHighestLte4[0]);
                }
            }

            Log("Heb je een tripleton met hoogste kaart <= 7 "+(tripletonHighestLte7.Count > 0));
            if(tripletonHighestLte7.Count > 0)
            {
                Log("Heb je er meerdere? "+(tripletonHighestLte7.Count > 1));
                if(tripletonHighestLte7.Count > 1)
                {
                    Log("Speel middelste kaart van tripleton waarvan de hoogste kaart het kleinste is: "+tripletonHighestLte7LowestSuit);
                    // Leads the card GetCardJustBelowCard finds under the suit's top card, which
                    // the log treats as the middle card of three. Example: holding 3, 5 and 7 in
                    // the chosen suit leads the 5.
                    return Utils.GetCardJustBelowCard(cards, Utils.GetHighestCardOfSuit(cards, tripletonHighestLte7LowestSuit));
                }
                else
                {
                    Log("Speel middelste kaart van tripleton: "+tripletonHighestLte7[0]);
                    return Utils.GetCardJustBelowCard(cards, Utils.GetHighestCardOfSuit(cards, tripletonHighestLte7[0]));
                }
            }

            Log("Heb je een soort waarvan je zowel over de 2 als de 3 beschikt? "+ (twins.Count > 0));
            // A single twin suit is led from here only when it has more than three cards.
            // Otherwise, as with several twin suits, control drops to the top-card check below.
            // Example: one twin suit of 2, 3 and 10 has three cards, so the top-card test decides.
            if(twins.Count > 0)
            {
                Log("Heb je meerdere dergelijke soorten? "+(twins.Count >1));
                if(twins.Count == 1)
                {
                    int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, twins[0]);
                    Log("Heb je meer dan 3 kaarten in dat soort? "+ (amountOfCardsOnHand > 3));
                    if(amountOfCardsOnHand > 3)
                    {
                        Log("Speel jouw 3 van dat soort");
                        return Utils.GetCardOfSuitAndRank(cards, twins[0], 3);
                    }
                }
                else
                {
                    // inefficient...
                    int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, twinsMaxCardsSuit);
                    Log("Voor de soort met de meeste kaarten, heb je meer dan 3 kaarten in dat soort? "+(amountOfCardsOnHand > 3));
                    if(amountOfCardsOnHand > 3)
                    {
                        Log("Speel jouw 3 van dat soort");
                        return Utils.GetCardOfSuitAndRank(cards, twinsMaxCardsSuit, 3);
                    }
                }
                // This test always uses twinsMaxCardsSuit, which is twins[0] when only one suit
                // qualified. Example: a top card valued 8 leads the 3, while a value of 9 or more
                // moves on to the freestyle tier.
                int v = Utils.GetInternalValue(Utils.GetHighestCardOfSuit(cards, twinsMaxCardsSuit));
                Log("Is jouw hoogste kaart van dat soort >=9 "+(v >= 9));
                if (v < 9)
                {
                    Log("Speel jouw 3 van dat soort");
                    return Utils.GetCardOfSuitAndRank(cards, twinsMaxCardsSuit, 3);
                }
            }

            Log("Heb je een soort waarvan je zowel over de 3 als de 4 beschikt? " + (freestyleHighestLte4.Count > 0));
            // Mirrors the twins tier, with the 4 instead of the 3 and a top-card bound of 8.
            // Example: a top value of 7 leads the 4, while a top value of 8 moves on.
            if (freestyleHighestLte4.Count > 0)
            {
                Log("Heb je meerdere dergelijke soorten? " + (freestyleHighestLte4.Count > 1));
                if (freestyleHighestLte4.Count == 1)
                {
                    int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, freestyleHighestLte4[0]);
                    Log("Heb je meer dan 3 kaarten in dat soort? " + (amountOfCardsOnHand > 3));
                    if (amountOfCardsOnHand > 3)
                    {
                        Log("Speel jouw 4 van dat soort");
                        return Utils.GetCardOfSuitAndRank(cards, freestyleHighestLte4[0], 4);
                    }
                }
                else
                {
                    // inefficient...
                    int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, freestyleHighestLte4HighestSuit);
                    Log("Voor de soort met de meeste kaarten, heb je meer dan 3 kaarten in dat soort? " + (amountOfCardsOnHand > 3));
                    if (amountOfCardsOnHand > 3)
                    {
                        Log("Speel jouw 4 van dat soort");
                        return Utils.GetCardOfSuitAndRank(cards, freestyleHighestLte4HighestSuit, 4);
                    }
                }
                int v = Utils.GetInternalValue(Utils.GetHighestCardOfSuit(cards, freestyleHighestLte4HighestSuit));
                Log("Is jouw hoogste kaart van dat soort >=8 " + (v >= 8));
                if (v < 8)
                {
                    Log("Speel jouw 4 van dat soort");
                    return Utils.GetCardOfSuitAndRank(cards, freestyleHighestLte4HighestSuit, 4);
                }
            }

            // This iterates all suits and keeps the doubletons whose top card is <= 8. Those with
            // a top card <= 4 were already handled by the earlier doubleton tier.
            List<SUIT> doubletonTripleHighestLte8 = new List<SUIT>();
            // Among doubletons with a top value of 8 or less, the lowest top value wins; a tie
            // keeps the earlier suit.
            int lowestHighestCardDoubletonInternalValue = 20;
            SUIT lowestHighestCardDoubletonSuit = SUIT.NONE;
            foreach (var suit in suitsOfAll)
            {
                IRegionObject highestCard = Utils.GetHighestCardOfSuit(cards, suit);
                int v = Utils.GetInternalValue(highestCard);
                // Example: a doubleton of 7 and 5 qualifies with a top of 7, but a three-card suit
                // topped by 6 does not, because the count must be exactly 2.
                if(v <= 8 && Utils.CountCardsOfSuit(cards, suit) == 2)
                {
                    doubletonTripleHighestLte8.Add(suit);
                    if(v < lowestHighestCardDoubletonInternalValue)
                    {
                        lowestHighestCardDoubletonInternalValue = v;
                        lowestHighestCardDoubletonSuit = suit;
                    }
                }
            }

            Log("Heb je een doubleton met hoogste kaart <=8 "+(doubletonTripleHighestLte8.Count > 0));
            if(doubletonTripleHighestLte8.Count > 0)
            {
                Log("Heb je er meerdere? " + (doubletonTripleHighestLte8.Count > 1));
                if(doubletonTripleHighestLte8.Count > 1)
                {
                    Log("Speel laagste kaart vd doubleton waarvan de hoogste kaart het kleinste is");
                    // This tier leads the doubleton's low card, not its top card as the <= 4
                    // doubleton tier does.
                    return Utils.GetLowestCardOfSuit(cards, lowestHighestCardDoubletonSuit);
                }
                else
                {
                    Log("Speel laagste kaart van doubleton");
                    return Utils.GetLowestCardOfSuit(cards,doubletonTripleHighestLte8[0]);
                }
            }

            // A second pass over all suits gathers three later tiers at once: tripletons judged by
            // their middle card, suits holding a 2, and suits holding a 3.
            List<SUIT> tripletonLte7 = new List<SUIT>();
            List<SUIT> twinsMiddleLowestCard = new List<SUIT>();
            List<SUIT> tripletonFreestyle = new List<SUIT>();

            int lowestInternalValueMiddleTripleton = 20;
            SUIT lowestMiddleCardTriplets = SUIT.NONE;
            int amountOfTwinsMiddleCardLowest = 20;
            SUIT lowestTwinsMiddleSuit = SUIT.NONE;
            int amountOfFreestyleCardsLowestCard = 20;
            SUIT highestFreestyleCardsLowestCardSuit = SUIT.NONE;

            foreach (var suit in suitsOfAll)
            {
                int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, suit);
                IRegionObject highestCard = Utils.GetHighestCardOfSuit(cards, suit);
                if(amountOfCardsOnHand == 3)
                {
                    // The middle card's value decides membership, but the minimum search ranks the
                    // qualifying tripletons by their top card value v2.
                    int v = Utils.GetInternalValue(Utils.GetCardJustBelowCard(cards, highestCard));
                    if (v <= 7)
                    {
                        tripletonLte7.Add(suit);
                        int v2 = Utils.GetInternalValue(highestCard);
                        if(v2 < lowestInternalValueMiddleTripleton)
                        {
                            lowestInternalValueMiddleTripleton = v2;
                            lowestMiddleCardTriplets = suit;
                        }
                    }
                }
                // Any suit holding a 2 qualifies, whatever its length. The tie-break value is the
                // card just above the suit's lowest card, so a lone 2 adds its suit to the list
                // but not to the minimum search.
                if(Utils.CountCardsOfSuitAndRank(cards, suit, 2) == 1)
                {
                    twinsMiddleLowestCard.Add(suit);
                    if(amountOfCardsOnHand > 1)
                    {
                        IRegionObject lowestCard = Utils.GetLowestCardOfSuit(cards, suit);
                        // GetCardJustAboveCard takes the lowest card's ClassicCard data, so
                        // GetData() must hold a ClassicCard or the cast throws.
                        int v = Utils.GetInternalValue(Utils.GetCardJustAboveCard(cards, (ClassicCard)lowestCard.GetData()));
                        if (v < amountOfTwinsMiddleCardLowest)
                        {
                            amountOfTwinsMiddleCardLowest = v;
                            lowestTwinsMiddleSuit = suit;
                        }
                    }
                }
                if(Utils.CountCardsOfSuitAndRank(cards, suit, 3) == 1)
                {
                    tripletonFreestyle.Add(suit);
                    if(amountOfCardsOnHand > 1)
                    {
                        IRegionObject lowestCard = Utils.GetLowestCardOfSuit(cards, suit);
                        int v = Utils.GetInternalValue(Utils.GetCardJustAboveCard(cards, (ClassicCard)lowestCard.GetData()));
                        if (v < amountOfFreestyleCardsLowestCard)
                        {
                            amountOfFreestyleCardsLowestCard = v;
                            highestFreestyleCardsLowestCardSuit = suit;
                        }
                    }
                }
            }

            Log("Heb je een tripleton met middelste kaart <= 7 "+(tripletonLte7.Count > 0));
            if(tripletonLte7.Count > 0)
            {
                Log("Heb je er meerdere? " +(tripletonLte7.Count > 1));
                if(tripletonLte7.Count > 1)
                {
                    Log("Speel kleinste kaart van tripleton waarvan de hoogste kaart het kleinste is");
                    return Utils.GetLowestCardOfSuit(cards, lowestMiddleCardTriplets);
                }
                else
                {
                    Log("Speel middelste kaart van tripleton");
                    return Utils.GetCardJustBelowCard(cards, Utils.GetHighestCardOfSuit(cards, tripletonLte7[0]));
                }
            }

            Log("Bezit je een soort met een 2 "+(twinsMiddleLowestCard.Count > 0));
            if(twinsMiddleLowestCard.Count > 0)
            {
                Log("Heb je er meerdere? "+(twinsMiddleLowestCard.Count > 1));
                if(twinsMiddleLowestCard.Count > 1)
                {
                    Log("Speel de 2 vd soort waarvan de tweede laagste kaart het laagste is");
                    // lowestTwinsMiddleSuit stays NONE only when every suit holding a 2 is a
                    // singleton, and then a random suit from the list is used. Example: two suits
                    // that each hold only their 2 give NONE and a random pick.
                    if(lowestTwinsMiddleSuit != SUIT.NONE)
                    {
                        return Utils.GetLowestCardOfSuit(cards, lowestTwinsMiddleSuit);
                    }
                    else
                    {
                        // dan maar willekeur
                        SUIT randomTwinsMiddleLowestSuit = twinsMiddleLowestCard[UnityEngine.Random.Range(0, twinsMiddleLowestCard.Count)];
                        return Utils.GetLowestCardOfSuit(cards, randomTwinsMiddleLowestSuit);
                    }
                }
                else
                {
                    Log("Speel jouw 2");
                    return Utils.GetCardOfSuitAndRank(cards, twinsMiddleLowestCard[0], 2);
                }
            }

            Log("Bezit je een soort met een 3? " + (tripletonFreestyle.Count > 0));
            if (tripletonFreestyle.Count > 0)
            {
                Log("Heb je er meerdere? " + (tripletonFreestyle.Count > 1));
                if (tripletonFreestyle.Count > 1)
                {
                    Log("Speel de 3 vd soort waarvan de tweede laagste kaart het laagste is");
                    // Same fallback as for the 2: a random suit is used when every suit holding a
                    // 3 has only that card.
                    if (highestFreestyleCardsLowestCardSuit != SUIT.NONE)
                    {
                        return Utils.GetLowestCardOfSuit(cards, highestFreestyleCardsLowestCardSuit);
                    }
                    else
                    {
                        // dan maar willekeur
                        SUIT randHighestFreeStyleCardsLowestCardSuit = tripletonFreestyle[UnityEngine.Random.Range(0, tripletonFreestyle.Count)];
                        return Utils.GetLowestCardOfSuit(cards, randHighestFreeStyleCardsLowestCardSuit);
                    }
                }
                else
                {
                    Log("Speel jouw 3");
                    return Utils.GetCardOfSuitAndRank(cards, tripletonFreestyle[0], 3);
                }
            }

            Log("Speel de laagste kaart dat je bezit");
            // Final step when no tier applied: leads the lowest card of the whole hand, across all
            // suits.
            return Utils.GetLowestCard(cards);
        }

        /// <summary>
        /// Follow choice for the misere player. It follows the suit of tableCards[0] and tries to
        /// stay under that card. Without that suit it discards through the misere player's discard
        /// chain.
        /// </summary>
        protected IRegionObject GetFollowCardForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
        {
            List<IRegionObject> cards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();
            // The first table card sets the suit to follow. Its GetData() must hold a ClassicCard
            // for the cast.
            ClassicCard card = (ClassicCard)tableCards[0].GetData();

            int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards,card.Suit);
            Log("Heb je een kaart in het soort dat gespeeld is? " +(amountOfCardsOnHand > 0));
            if(amountOfCardsOnHand > 0)
            {
                // Compares against tableCards[0]. A null result means no card was found under it,
                // and the lowest card of the suit is played instead.
                IRegionObject cardJustBelow = Utils.GetCardJustBelowCard(cards, tableCards[0]);
                Log("Kan je net onder de hoogste kaart op tafel? "+ (cardJustBelow != null));
                if(cardJustBelow != null)
                {
                    Log("Speel de kaart dat net onder de hoogste kaart op tafel is.");
                    return cardJustBelow;
                }
                Log("Speel laagste kaart van dat soort");
                return Utils.GetLowestCardOfSuit(cards, card.Suit);
            }
            else
            {
                Log("Voor vervolg zie \"Speler > kaart weg\"");
                return GetCardToDiscardForPlayerWhoPlays(p);
            }
        }

        /// <summary>
        /// Lead choice for an opponent, overridable. Suits listed in ai.pNotSuit for the misere
        /// player are skipped. Tiers follow: low singletons, doubletons handled by seat position,
        /// low cards when the misere player sits at offset 1, the shortest remaining suit, and
        /// finally the lowest card.
        /// </summary>
        protected virtual IRegionObject GetComeOutCardForOpponent(CobraPlayer p, List<IRegionObject> tableCards)
        {
            List<IRegionObject> cards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();
            List<SUIT> suits = Utils.GetNoTrumpSuits(ai);

            List<SUIT> singletonLte10 = new List<SUIT>();
            List<SUIT> doubletonWithNotAvailableFlag = new List<SUIT>();
            Dictionary<SUIT, int> doubletonsNotAvailable = new Dictionary<SUIT, int>();
            

            //singleton
            List<IRegionObject> singletonLowestCardMinLte10 = null;
            //doupleton
            List<IRegionObject> doubletonHighestLowestCardMinLte10 = null;
            List<IRegionObject> doubletonLowestCardMinLte6 = null;

            foreach (var suit in suits)
            {
                int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards, suit);
                // containsPNotSuit starts true, so every suit is eligible while the misere player
                // has no list. Once a list exists it is true exactly when the suit is absent from
                // it.
                bool containsPNotSuit = true;
                List<SUIT> suitsNot;
                if(ai.pNotSuit.TryGetValue(miserePlayer.Id(), out suitsNot))
                {
                    containsPNotSuit = !suitsNot.Contains(suit);
                } 
                // continue also skips the rest of the loop body, so listed suits never enter
                // doubletonsNotAvailable either.
                if(!containsPNotSuit)
                {
                    continue;
                }
                else
                {
                    if (amountOfCardsOnHand == 1)
                    {
                        IRegionObject lowestCard = Utils.GetLowestCardOfSuit(cards, suit);
                        // Keeps every singleton tied at the lowest rank: a strictly lower rank
                        // starts a new list and an equal rank appends. Example: singletons 4, 2
                        // and 2 end as a list of the two 2s.
                        if (singletonLowestCardMinLte10 == null || Utils.IsRankLower(lowestCard, Utils.GetRank(singletonLowestCardMinLte10[0])))
                        {
                            singletonLowestCardMinLte10 = new List<IRegionObject>();
                            singletonLowestCardMinLte10.Add(lowestCard);
                        }
                        else if (Utils.GetRank(lowestCard) == Utils.GetRank(singletonLowestCardMinLte10[0]))
                        {
                            singletonLowestCardMinLte10.Add(lowestCard);
                        }
                        // The tie list holds the minimum rank, so whenever singletonLte10 is
                        // non-empty, the cards in that list pass this rank test as well.
                        if (Utils.IsRankLower(lowestCard, 10))
                        {
                            singletonLte10.Add(suit);
                        }
                    }
                    else if (amountOfCardsOnHand == 2)
                    {
                        IRegionObject highestCard = Utils.GetHighestCardOfSuit(cards, suit);
                        // Ties at the lowest top card are collected here, and ties at the lowest
                        // bottom card in doubletonLowestCardMinLte6. Both run over every eligible
                        // doubleton with no rank limit.
                        if (doubletonHighestLowestCardMinLte10 == null || Utils.IsRankLower(highestCard, Utils.GetRank(doubletonHighestLowestCardMinLte10[0])))
                        {
                            doubletonHighestLowestCardMinLte10 = new List<IRegionObject>();
                            doubletonHighestLowestCardMinLte10.Add(highestCard);
                        }
                        else if (Utils.GetRank(highestCard) == Utils.GetRank(doubletonHighestLowestCardMinLte10[0]))
                        {
                            doubletonHighestLowestCardMinLte10.Add(highestCard);
                        }
                        IRegionObject lowestCard = Utils.GetLowestCardOfSuit(cards, suit);
                        if (doubletonLowestCardMinLte6 == null || Utils.IsRankLower(lowestCard, Utils.GetRank(doubletonLowestCardMinLte6[0])))
                        {
                            doubletonLowestCardMinLte6 = new List<IRegionObject>();
                            doubletonLowestCardMinLte6.Add(lowestCard);
                        }
                        else if (Utils.GetRank(lowestCard) == Utils.GetRank(doubletonLowestCardMinLte6[0]))
                        {
                            doubletonLowestCardMinLte6.Add(lowestCard);
                        }
                        // Every eligible doubleton is listed, whatever its ranks.
                        doubletonWithNotAvailableFlag.Add(suit);
                    }
                }
                // when the player is next to you, you can give him one or two low cards... (<=4)
                IRegionObject lowestOwnCard = Utils.GetLowestCardOfSuit(cards, suit);
                // For each eligible suit whose lowest card ranks below 5, records how many cards
                // the suit holds. The indexer overwrites, so each suit appears at most once.
                if (lowestOwnCard != null && Utils.IsRankLower(lowestOwnCard, 5)) // <= 4
                {
                    doubletonsNotAvailable[suit] = amountOfCardsOnHand;
                }
            }

            Log("Heb je één of meerdere singletons < 10 in een soort dat niet in pNotSuit zit? "+(singletonLte10.Count > 0));
            if(singletonLte10.Count > 0)
            {
                // Picks at random, via Utils.GetRandom, among the lowest-ranked eligible
                // singletons.
                IRegionObject chosenCard = Utils.GetRandom(singletonLowestCardMinLte10);
                Log("Speel jouw laagste singleton waarvan soort niet in pNotSuit zit: "+chosenCard);
                return chosenCard;
            }

            // True when the seat at offset 1 from p is the misere player. The doubleton and
            // low-card tiers below change course on it.
            bool p1PlaysAfterMiseriePlayer = ccgManager.GetPlayerNextTo(p,1).Id() == miserePlayer.Id();
            Log("Heb je een doubleton in een soort dat niet in pNotSuit zit? "+(doubletonWithNotAvailableFlag.Count > 0));
            if(doubletonWithNotAvailableFlag.Count > 0)
            {
                Log("Heb je er meerdere? "+(doubletonWithNotAvailableFlag.Count > 1));
                // With several doubletons and the misere player at offset 1, a random pick among
                // those with the lowest top card sets the suit and its low card is led. Otherwise
                // the pick is among those with the lowest bottom card, and its top card is led.
                // Random.Range excludes Count, so the index stays in range.
                if(doubletonWithNotAvailableFlag.Count > 1)
                {
                    Log("Zit de speler (opponent) links van jou? "+p1PlaysAfterMiseriePlayer);
                    if(p1PlaysAfterMiseriePlayer)
                    {
                        Log("Speel de laagste kaart van de doubleton waarvan de hoogste kaart de kleinste is.");
                        SUIT chosenSuit = Utils.GetSuit(doubletonHighestLowestCardMinLte10[UnityEngine.Random.Range(0, doubletonHighestLowestCardMinLte10.Count)]);
                        return Utils.GetLowestCardOfSuit(cards, chosenSuit);
                    }
                    else
                    {
                        Log("Speel de hoogste kaart van de doubleton waarvan de laagste kart het kleinst is.");
                        SUIT chosenSuit = Utils.GetSuit(doubletonLowestCardMinLte6[UnityEngine.Random.Range(0, doubletonLowestCardMinLte6.Count)]);
                        return Utils.GetHighestCardOfSuit(cards,chosenSuit);
                    }
                }
                else
                {
                    // With a single doubleton, the same seat test chooses directly between its low
                    // card and its high card.
                    Log("Zit de speler (opponent) links van jou? "+p1PlaysAfterMiseriePlayer);
                    if(p1PlaysAfterMiseriePlayer)
                    {
                        Log("Speel de laagste kaart van jouw doubleton.");
                        return Utils.GetLowestCardOfSuit(cards, doubletonWithNotAvailableFlag[0]);
                    }
                    else
                    {
                        Log("Speel de hoogste kaart van jouw doubleton.");
                        return Utils.GetHighestCardOfSuit(cards, doubletonWithNotAvailableFlag[0]);
                    }
                }
            }

            Log("Zit de speler links van jou? "+p1PlaysAfterMiseriePlayer);
            // Reached only when there is no eligible singleton below 10 and no eligible doubleton.
            // This tier applies only when the misere player sits at offset 1.
            if(p1PlaysAfterMiseriePlayer)
            {
                Log("Bezit je een soort met minstens 1 kaart <= 4 en niet in pNotSuit? "+(doubletonsNotAvailable.Count > 0));
                if(doubletonsNotAvailable.Count > 0)
                {
                    // Finds the suit in doubletonsNotAvailable with the fewest cards. int.MaxValue
                    // lets the first entry win, and the strict > keeps the first key enumerated on
                    // ties. Example: counts A 4, B 2 and C 2 pick B if B is enumerated before C.
                    int smallestNotThroughAble = int.MaxValue;
                    SUIT laagsteSuit = SUIT.NONE;
                    int schaal = 0;
                    foreach (var suit in doubletonsNotAvailable.Keys)
                    {
                        schaal = doubletonsNotAvailable[suit];
                        if (smallestNotThroughAble > schaal)
                        {
                            smallestNotThroughAble = schaal;
                            laagsteSuit = suit;
                        }
                    }
                    IRegionObject returnCard = Utils.GetLowestCardOfSuit(cards, laagsteSuit);
                    Log("Speel jouw laagste kaart in de soort met het minst aantal kaarten en niet in pNotSuit: "+returnCard);
                    return returnCard;
                }
                //otherwise go on...
            }
            // The suits present in the hand, as Utils.GetSuitsInCards reports them for this ai
            // with the false flag. The misere player's listed suits are removed next.
            List<SUIT> suitsInCards = Utils.GetSuitsInCards(cards, ai, false);

            List<SUIT> playerNotSuit = new List<SUIT>();
            List<SUIT> suitsNotDifferMiserePlayer = new List<SUIT>() ;
            // Falls back to an empty list when the misere player has nothing recorded, so every
            // suit in hand survives the filter.
            if(ai.pNotSuit.ContainsKey(miserePlayer.Id()))
            {
                playerNotSuit = ai.pNotSuit[miserePlayer.Id()];
            }
            foreach (var suit in suitsInCards)
            {
                if(!playerNotSuit.Contains(suit)) //pNotSuit belongs to miserie player
                {
                    suitsNotDifferMiserePlayer.Add(suit);
                }
            }

            Log("Heb je nog een soort verschillend van pNotSuit? " + (suitsNotDifferMiserePlayer.Count > 0));
            // Leads the lowest card of the shortest remaining suit. When every suit in hand is
            // listed for the misere player, the hand's lowest card is led instead.
            if(suitsNotDifferMiserePlayer.Count > 0)
            {
                Log("Speel jouw laagste kaart in de soort met het minst aantal kaarten en niet in pNotSuite.");
                return Utils.GetLowestCardOfSuitsMin(cards, suitsNotDifferMiserePlayer);
            }
            else
            {
                Log("Speel jouw laagste kaart.");
                return Utils.GetLowestCard(cards);
            }
        }

        /// <summary>
        /// True when the owner of any table card matches the misere player by Id(); an empty table
        /// returns false.
        /// </summary>
        protected bool MiseriePlayerHasPlayed(List<IRegionObject> tableCards)
        {
            foreach (var card in tableCards)
            {
                if(card.GetOwner().Id() == miserePlayer.Id())
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Follow choice for an opponent. Holding the led suit, it goes to one of three helpers
        /// depending on seat position, whether the misere player has played, and how high the table
        /// is. Without the led suit it uses the opponent discard chain.
        /// </summary>
        protected virtual IRegionObject GetFollowCardForOpponent(CobraPlayer p, List<IRegionObject> tableCards)
        {
            List<IRegionObject> cards = ccgManager.GetRegion(p, "hand").GetRegionObjectList();
            ClassicCard card = (ClassicCard)tableCards[0].GetData();
            
            int amountOfCardsOnHand = Utils.CountCardsOfSuit(cards,card.Suit);
            Log("Heb je een kaart in het soort dat gespeeld is? " +(amountOfCardsOnHand > 0));
            if(amountOfCardsOnHand > 0)
            {
                // Three cards already on the table mark this seat as the last to play in the
                // trick.
                bool isLaatsteSpeler = tableCards.Count == 3;
                Log("Ben je de laatste speler? "+isLaatsteSpeler);
                if(isLaatsteSpeler)
                {
                    return GetFollowCardForOpponent_part1(p, tableCards,cards);
                }
                else
                {
                    // maxValue is the highest internal value among all table cards, whatever their
                    // suit. Example: values 4, 6 and 2 give 6, which takes the <= 6 branch below.
                    int maxValue = Utils.GetInternalValue(tableCards[0]);
                    foreach (var card2 in tableCards)
                    {
                        int v = Utils.GetInternalValue(card2);
                        if(v > maxValue)
                        {
                            maxValue = v;
                        }
                    }
                    // If the misere player has already played, part one checks who is winning the
                    // trick. Otherwise the choice depends on maxValue and the misere player's
                    // list.
                    bool miseriePlayerPlayed = MiseriePlayerHasPlayed(tableCards);
                    Log("Heeft de miserie speler al gespeeld? "+miseriePlayerPlayed);
                    if (miseriePlayerPlayed)
                    {
                        return GetFollowCardForOpponent_part1(p, tableCards,cards);
                    }
                    else
                    {
                        Log("Is de hoogste kaart op tafel <=6 "+(maxValue <= 6));
                        // A table of 6 or less with the led suit not listed for the misere player
                        // goes to part three. A listed suit, or a higher table, goes to part two.
                        if(maxValue <= 6)
                        {
                            List<SUIT> playerNotSuit = new List<SUIT>();
                            if(ai.pNotSuit.ContainsKey(miserePlayer.Id()))
                            {
                                playerNotSuit = ai.pNotSuit[miserePlayer.Id()];
                            }
                            // The loop sets the flag if the led suit appears anywhere in the
                            // misere player's list; repeated entries do not change the result.
                            bool typeSuitInNotSuits = false;
                            foreach (var typeSuit in playerNotSuit)
                            {
                                if (typeSuit == card.Suit)
                                {
                                    typeSuitInNotSuits = true;
                                }
                            }
                            Log("zit het gespeelde soort in pNotSuite "+typeSuitInNotSuits);
                            if (typeSuitInNotSuits)
                            {
                                return GetFollowCardForOpponent_part2(p, tableCards,cards);
                            }
                            else
                            {
                                return GetFollowCardForOpponent_part3(p, tableCards,cards);
                            }
                        }
                        else
                        {
                            return GetFollowCardForOpponent_part2(p, tableCards,cards);
                        }
                    }
                } 
            }
            else
            {
                Log("Voor vervolg zie: \"Tegenstander>kaart weg\"");
                return GetCardToDiscardForPlayerWhoDontPlay(p);
            }
        }

        /// <summary>
        /// Part one: if the misere player holds the winning card, the opponent tries to stay under
        /// it. Otherwise the decision moves to part two.
        /// </summary>
        private IRegionObject GetFollowCardForOpponent_part1(CobraPlayer p, List<IRegionObject> tableCards, List<IRegionObject> playerCards)
        {
            // GetWinningCard is called with SUIT.NONE as its suit argument for the whole table.
            IRegionObject winningCard = Utils.GetWinningCard(tableCards, SUIT.NONE);
            Log("Is slag voor miserie speler? "+(winningCard.GetOwner().Id() == miserePlayer.Id()));
            if(winningCard.GetOwner().Id() == miserePlayer.Id())
            {
                IRegionObject cardJustBelow = Utils.GetCardJustBelowCard(playerCards, winningCard);
                Log("Kan je onder? "+ (cardJustBelow != null));
                if(cardJustBelow != null)
                {
                    Log("Speel laagste kaart van dat soort");
                    // Plays the lowest card of the suit that cardJustBelow belongs to, not
                    // cardJustBelow itself.
                    return Utils.GetLowestCardOfSuit(playerCards, Utils.GetSuit(cardJustBelow));
                }
                else
                {
                    IRegionObject highestCard = Utils.GetHighestCardOfSuit(playerCards, Utils.GetSuit(tableCards[0]));
                    if(highestCard != null)
                    {
                        return highestCard;
                    }
                    // Logs through Unity's Debug.LogError and returns null to the caller when no
                    // card of the led suit is found.
                    Debug.LogError("Shouldn't come here!!!!");
                    return null;
                }
            }
            else
            {
                return GetFollowCardForOpponent_part2(p, tableCards,playerCards);
            }   
        }
        /// <summary>
        /// Part two: part three is used when the trick is held by the seat at offset -1 from the
        /// misere player, or when the misere player sits at offset -1 from p. In any other case the
        /// top card of the winning suit is played.
        /// </summary>
        private IRegionObject GetFollowCardForOpponent_part2(CobraPlayer p, List<IRegionObject> tableCards, List<IRegionObject> playerCards)
        {
            IRegionObject winningCard = Utils.GetWinningCard(tableCards,SUIT.NONE);
            // plPlayer is reused: first it holds the seat at -1 from the misere player, later the
            // seat at -1 from p.
            CobraPlayer plPlayer = ccgManager.GetPlayerNextTo(miserePlayer, -1);
            Log("Is de slag voor speler rechts van de miserie speler? "+(winningCard.GetOwner().Id() == plPlayer.Id()));
            if(winningCard.GetOwner().Id() == plPlayer.Id())
            {
                return GetFollowCardForOpponent_part3(p, tableCards, playerCards);
            }
            else
            {
                plPlayer = ccgManager.GetPlayerNextTo(p,-1);
                Log("Is de miseriespeler rechts van jou? "+(plPlayer.Id() == miserePlayer.Id()));
                if(plPlayer.Id() == miserePlayer.Id())
                {
                    return GetFollowCardForOpponent_part3(p, tableCards,playerCards);
                }
                else
                {
                    Log("Speel jouw hoogste kaart van dat soort");
                    return Utils.GetHighestCardOfSuit(playerCards, Utils.GetSuit(winningCard));
                }
            }
        }
        /// <summary>
        /// Part three: plays the card GetCardJustBelowCard finds under the winning card, or,
        /// without one, the top card of the winning card's suit.
        /// </summary>
        private IRegionObject GetFollowCardForOpponent_part3(CobraPlayer p, List<IRegionObject> tableCards, List<IRegionObject> playerCards)
        {
            IRegionObject winningCard = Utils.GetWinningCard(tableCards,SUIT.NONE);
            IRegionObject cardJustBelow = Utils.GetCardJustBelowCard(playerCards, winningCard);
            Log("Heb je een kaart lager dan de hoogste kaart op tafel? "+ (cardJustBelow != null));
            if(cardJustBelow != null)
            {
                Log("Speel de hoogste kaart van jouw kaarten die lager is dan de hoogste kaart op tafel.");
                return cardJustBelow;
            }
            else
            {
                Log("Speel jouw hoogste kaart van dat soort");
                return Utils.GetHighestCardOfSuit(playerCards, Utils.GetSuit(winningCard));
            }
        }

        /// <summary>
        /// Returns the top card of the shortest suit whose lowest card ranks above minRankRef, or
        /// null when no suit does. Suits with no lowest card are skipped. Example with minRankRef
        /// 4: suit A with lowest 5 and 3 cards and suit B with lowest 6 and 2 cards pick B; a suit
        /// whose lowest card is a 4 is never chosen.
        /// </summary>
        private IRegionObject GetHighestCardOfSuitsMinWithMinRankRef(List<IRegionObject> playerCards, List<SUIT> suits, int minRankRef)
        {
            int i = int.MaxValue;
            SUIT returnSuit = SUIT.NONE;
            foreach (var suit in suits)
            {
                IRegionObject lowestCard = Utils.GetLowestCardOfSuit(playerCards, suit);
                if( lowestCard != null)
                {
                    int rank = Utils.GetRank(lowestCard);
                    if (rank > minRankRef)
                    {
                        int amountOfCards = Utils.CountCardsOfSuit(playerCards, suit);
                        // The strict < means the first suit in list order wins a tie in length.
                        if (amountOfCards > 0 && amountOfCards < i)
                        {
                            i = amountOfCards;
                            returnSuit = suit;
                        }
                    }
                }
            }
            // SUIT.NONE serves as the marker that no suit qualified.
            if(returnSuit == SUIT.NONE)
            {
                return null;
            }
            else
            {
                return Utils.GetHighestCardOfSuit(playerCards, returnSuit);
            }
        }

        /// <summary>
        /// Sets miserePlayer. The player who placed the last misere bid is chosen while that player
        /// has no tricks. Otherwise it is the first player in Room.Players whose bid is one of the
        /// four misere types and who has no tricks. If nobody matches, miserePlayer keeps its
        /// current value.
        /// </summary>
        public void DetermineMiserePlayer()
        {
            if(bids.LastMiserieBidPlayer != null)
            {
                // The trick count comes from Utils.CountPlayerTricks, and the last misere bidder
                // is chosen only while it is 0.
                int tricksLastPlayerLastBidMiserie = Utils.CountPlayerTricks(bids.LastMiserieBidPlayer);
                if(tricksLastPlayerLastBidMiserie == 0)
                {
                    miserePlayer = bids.LastMiserieBidPlayer;
                    return;
                }
            }

            // A break inside the switch leaves only the switch, not the foreach. The flag stops
            // the loop at the start of the next pass instead.
            bool breakBool = false;
            foreach (var player in ccgManager.Room.Players)
            {
                if(breakBool) //break for
                {
                    break;
                }
                // bids.GetBid(player).type is read for every player visited, including those whose
                // bid is not a misere type.
                JalvaNor.Bulldog.Game.Kleurenwiezen.Model.Bid.Type bidAction = bids.GetBid(player).type;
                switch(bidAction)
                {
                    case Bid.Type.SmallMisere:
                    case Bid.Type.Piccolo:
                    case Bid.Type.GrandMisere:
                    case Bid.Type.OpenMisere:
                        int tricksCountMiserie = Utils.CountPlayerTricks(player);
                        if(tricksCountMiserie == 0)
                        {
                            miserePlayer = player;
                            breakBool = true;
                        }
                        break;
                    default:
                        //other bid, but not miserie
                        break;
                }
            }
        }
    }
}
