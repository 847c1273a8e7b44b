/*
 * Chooses which card a computer player plays under the troel contract, reusing the
 * together-contract AI for any case it does not handle itself. GetCardToPlayForPlayer checks three
 * cases in order: following in the first trick, leading for the team outside the pass team, and
 * otherwise the base behaviour. GetComeOutCardForPlayer is a long decision tree for the lead. It
 * reads shared state from ai (pTroef, pNumRoundsPlayedTrump, pToPlay, NumPlayedCards) and from
 * bids, and returns at the first branch that matches. When several suits qualify, most branches
 * pick one at random with UnityEngine.Random.Range, whose integer form excludes the upper bound,
 * so the index always falls inside the candidate list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Kleurenwiezen.Control;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using UnityEngine;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen.AI
{
    /// <summary>
    /// Overrides only the card choice; bidding data, the card manager and the wrapped ai all come
    /// through the base constructor and are used here as ai, bids and ccgManager.
    /// </summary>
    public class TroelKleurenwiezenAI : TogetherKleurenwiezenAI
    {
        public TroelKleurenwiezenAI(KleurenwiezenAI ai, BidWrapper bids, ClassicCardGameManager ccgManager)
            : base(ai, bids, ccgManager)
        {
            // The log text marks in the trace that this AI is built on the together AI.
            Log("troel (gebaseeerd op samen)");
        }

        public override void CardThrownByPlayer(IRegionObject card, CobraPlayer thrower, List<IRegionObject> tableCards)
        {
            // Passes every thrown card straight to the base so that its tracking of played cards
            // keeps running for troel games.
            base.CardThrownByPlayer(card, thrower, tableCards);            
        }

        public override IRegionObject GetCardToPlayForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
        {
            // The checks below run in order, and the first one that returns decides the card;
            // nothing after it is evaluated.
            Log("TROEL");
            #region 1ste slag
            // Between one and three played cards means a trick is in progress and this player is
            // following, so tableCards is expected to hold at least the led card at index 0.
            if (ai.NumPlayedCards < 4 && ai.NumPlayedCards > 0)
            {
                IRegionObject tableCard = tableCards[0];
                ClassicCard tableCardData = (ClassicCard)tableCard.GetData();
                List<IRegionObject> hand = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

                // If the led card is not an ace but this hand holds the ace of the led suit, the
                // player plays high in that suit; the code counts on GetHighestCardOfSuit
                // returning the ace, as it does again for the ace leads further down.
                if (tableCardData.Rank != 1 && Utils.CountCardsOfSuitAndRank(hand, tableCardData.Suit, 1) == 1)
                {
                    return Utils.GetHighestCardOfSuit(hand, tableCardData.Suit);
                }
            }
            #endregion

            #region pCome
            // An empty table means this player leads; only players outside the pass team use the
            // troel lead logic, and pass-team players fall through to the base.
            if (!bids.InPassTeam(p) && tableCards.Count == 0)
            {
                return GetComeOutCardForPlayer(p, tableCards);
            }
            #endregion

            return base.GetCardToPlayForPlayer(p, tableCards);
        }

        protected override IRegionObject GetComeOutCardForPlayer(CobraPlayer p, List<IRegionObject> tableCards)
        {
            // The hand is read fresh on each call, so every count below reflects the cards still
            // held.
            List<IRegionObject> hand = ccgManager.GetRegion(p, "hand").GetRegionObjectList();

            #region declarations
            // These locals are shared by several branches and reassigned along the way;
            // suitsWithAceWithOutTrump ends up holding single-card suits, not suits without trump.
            List<SUIT> suitsWithAce = null;
            // numTrump gates several leads below: singletons are led only while it is above zero,
            // and the final fallbacks switch on it.
            int numTrump = Utils.CountCardsOfSuit(hand, ai.pTroef);
            List<SUIT> suitsWithAceWithOutTrump = null;
            bool inBigRndPosition = false;
            Dictionary<SUIT, List<int>> dBeeldkaartenNaasten = null;
            List<SUIT> suits = Utils.GetSuitsInCards(hand, ai, false);
            List<IRegionObject> pHighNonTrump = null;
            #endregion

            Log("Eerste toer? (maw heb je nog 13 kaarten in jouw spel) " + (hand.Count == 13));
            Log("troef: " + ai.pTroef);
            // Thirteen cards means no card has left this hand yet, so the first-trick lead uses
            // the bidding evaluation instead of play history.
            if (hand.Count == 13)
            {// Eerste toer
                // A fresh bidding AI is built only to reuse its troel rating; the pair's Value is
                // the suit it rates best.
                KleurenwiezenBiddingAI kleurenwiezenBiddingAI = new KleurenwiezenBiddingAI(bids, ccgManager);
                KeyValuePair<int, SUIT> idealTroels = kleurenwiezenBiddingAI.GetTroelRating(p);

                bool hasAceInBestSuit = Utils.CountCardsOfSuitAndRank(hand, idealTroels.Value, 1) == 1;
                Log("has ace in best suit (" + idealTroels.Value + ")? " + hasAceInBestSuit);
                if (hasAceInBestSuit)
                {
                    Log("throw ace");
                    return Utils.GetCardOfSuitAndRank(hand, idealTroels.Value, 1); // throw best ace
                }
                else
                {
                    Log("throw lowest card of suit with the most amount of cards but not of the suit of the ace");
                    // raket collects every suit in which the hand has no ace. Example: with aces
                    // of clubs and hearts, raket is spades and diamonds, and the lowest card of
                    // whichever of the two is longer is led.
                    List<SUIT> raket = new List<SUIT>();

                    if (Utils.CountCardsOfSuitAndRank(hand, SUIT.CLUBS, 1) == 0)
                    {
                        raket.Add(SUIT.CLUBS);
                    }
                    if (Utils.CountCardsOfSuitAndRank(hand, SUIT.HEARTS, 1) == 0)
                    {
                        raket.Add(SUIT.HEARTS);
                    }
                    if (Utils.CountCardsOfSuitAndRank(hand, SUIT.SPADES, 1) == 0)
                    {
                        raket.Add(SUIT.SPADES);
                    }
                    if (Utils.CountCardsOfSuitAndRank(hand, SUIT.DIAMONDS, 1) == 0)
                    {
                        raket.Add(SUIT.DIAMONDS);
                    }
                    return Utils.GetLowestCardOfSuitsMax(hand, raket);
                }
            }

            Log("aantal keren troef gespeeld >= 2? " + (ai.pNumRoundsPlayedTrump >= 2));
            // Until trump has been played in two rounds, the lead tries to draw trump with the
            // highest trump; without trump, it leads low from a suit that GetAceSuits reports.
            if (ai.pNumRoundsPlayedTrump < 2)
            {
                Log("Heb je nog troef? " + (numTrump > 0));
                if (numTrump > 0)
                {
                    Log("Speel hoogste troefkaart");
                    return Utils.GetHighestCardOfSuit(hand, ai.pTroef);
                }
                else
                {
                    suitsWithAce = ai.GetAceSuits(hand, true, false);
                    Log("Heb je nog een soort waar pAce true is en niet troef? " + (suitsWithAce.Count > 0));
                    if (suitsWithAce.Count > 0)
                    {
                        Log("Meerdere? " + (suitsWithAce.Count > 1));
                        if (suitsWithAce.Count > 1)
                        {
                            Log("Speel laagste kaart van soort met pAce, waar hoogste kaart het grootst is");

                            // Picks the ace suit whose own highest card has the largest
                            // InternalValue, keeping the first suit on a tie because of the strict
                            // comparison. Example: highest values 10 and 12 select the second
                            // suit, and its lowest card is led.
                            int highestCardValue = 0;
                            SUIT suitOfHighestCardValue = SUIT.NONE;
                            foreach (SUIT suit in suitsWithAce)
                            {
                                int cardVal = ((ClassicCard)Utils.GetHighestCardOfSuit(hand, suit).GetData()).InternalValue;
                                if (cardVal > highestCardValue)
                                {
                                    suitOfHighestCardValue = suit;
                                    highestCardValue = cardVal;
                                }
                            }
                            return Utils.GetLowestCardOfSuit(hand, suitOfHighestCardValue);
                        }
                        else
                        {
                            Log("Speel laagste kaart van dat soort");
                            return Utils.GetLowestCardOfSuit(hand, suitsWithAce[0]);
                        }
                    }
                }
            }

            // Reached once trump has been played in two rounds, or when the branch above found
            // neither trump nor an ace suit.
            suitsWithAce = ai.GetAceSuits(hand, true, false);
            Log("heb je nog een soort waar pAce true is en niet troef en je hebt nog kaarten in dat soort? " + (suitsWithAce.Count > 0));            
            if (suitsWithAce.Count > 0)
            {
                List<SUIT> suitsWithKing = new List<SUIT>();
                SUIT selSuit = SUIT.NONE;
                suitsWithAceWithOutTrump = new List<SUIT>();
                // Each suit is classified independently: exactly one card marks it a singleton,
                // and holding the king (rank 13) marks it a king suit, so one suit can land in
                // both lists.
                foreach (SUIT suit in suitsWithAce)
                {
                    if (Utils.CountCardsOfSuit(hand, suit) == 1)
                    {
                        suitsWithAceWithOutTrump.Add(suit);
                    }
                    if (Utils.CountCardsOfSuitAndRank(hand, suit, 13) == 1)
                    {
                        suitsWithKing.Add(suit);
                    }
                }

                Log("Heb je een singleton in dat soort? " + (suitsWithAceWithOutTrump.Count > 0));
                if (suitsWithAceWithOutTrump.Count > 0)
                {
                    Log("Heb je nog troef? " + (numTrump > 0));
                    // The singleton is led only while trump remains; without trump the code goes
                    // on to the king check.
                    if (numTrump > 0)
                    {
                        Log("Speel singleton van soort met pAce true");
                        selSuit = suitsWithAceWithOutTrump[UnityEngine.Random.Range(0, suitsWithAceWithOutTrump.Count)];
                        return Utils.GetHighestCardOfSuit(hand, selSuit);
                    }
                }

                Log("Heb je een Koning in dat soort? " + (suitsWithKing.Count > 0));
                if (suitsWithKing.Count > 0)
                { // Koning valt aas af
                    Log("Speel laagste kaart van dat soort");
                    selSuit = suitsWithKing[UnityEngine.Random.Range(0, suitsWithKing.Count)];
                    return Utils.GetLowestCardOfSuit(hand, selSuit);
                }

                // In big-round position the lead is simply a low card from a random ace suit,
                // skipping the pHigh and own-ace checks that follow.
                inBigRndPosition = bids.InBigRoundPosition(p);
                Log("Zit je een positie grote ronde? " + inBigRndPosition);
                if (inBigRndPosition)
                {
                    Log("Speel laagste kaart van soort waar pAce true is");
                    selSuit = suitsWithAce[UnityEngine.Random.Range(0, suitsWithAce.Count)];
                    return Utils.GetLowestCardOfSuit(hand, selSuit);
                }

                // Aces are removed from the pHigh candidates, so this lead uses the player's other
                // top cards first; ace leads are handled next.
                pHighNonTrump = Utils.GetpHighListWithoutTrump(hand, ai);
                List<SUIT> pHighNonTrumpNotAce = new List<SUIT>();
                foreach (IRegionObject card in pHighNonTrump)
                {
                    ClassicCard cardData = (ClassicCard)card.GetData();
                    if (cardData.Rank != 1)
                        pHighNonTrumpNotAce.Add(cardData.Suit);
                }
                Log("Heb je een pHigh, niet in troef en niet aas? " + (pHighNonTrumpNotAce.Count > 0));
                if (pHighNonTrumpNotAce.Count > 0)
                {   // Heb je pHigh
                    Log("Speel pHigh");
                    selSuit = pHighNonTrumpNotAce[UnityEngine.Random.Range(0, pHighNonTrumpNotAce.Count)];
                    return Utils.GetHighestCardOfSuit(hand, selSuit);
                }

                List<SUIT> suitsWithAceAndWithCards = new List<SUIT>();
                // Scans all non-trump suits from the hand, not only those from GetAceSuits, for an
                // ace the player holds.
                foreach (SUIT suit in suits)
                {
                    if (Utils.CountCardsOfSuitAndRank(hand, suit, 1) == 1)
                    {
                        suitsWithAceAndWithCards.Add(suit);
                    }
                }

                Log("Heb je zelf nog een aas en niet in troef? " + (suitsWithAceAndWithCards.Count > 0));
                if (suitsWithAceAndWithCards.Count > 0)
                {
                    Log("Meerdere? " + (suitsWithAceAndWithCards.Count > 1));
                    if (suitsWithAceAndWithCards.Count > 1)
                    {
                        Log("Speel aas van soort met hoogste tweede kaart in dat soort");

                        // For each suit with an ace, takes the InternalValue of the card just
                        // below the suit's highest card and keeps the suit where that second card
                        // is largest. Example: second cards worth 11 and 9 select the first suit,
                        // and its ace is led.
                        int highestSecondCard = 0;
                        SUIT selectedSuit = SUIT.NONE;
                        foreach (SUIT suit in suitsWithAceAndWithCards)
                        {
                            int cardValue = ((ClassicCard)Utils.GetCardJustBelowCard(hand, Utils.GetHighestCardOfSuit(hand, suit)).GetData()).InternalValue;
                            if (cardValue > highestSecondCard)
                            {
                                highestSecondCard = cardValue;
                                selectedSuit = suit;
                            }
                        }

                        return Utils.GetHighestCardOfSuit(hand, selectedSuit);
                    }
                    else
                    {
                        Log("Speel deze aas");
                        return Utils.GetHighestCardOfSuit(hand, suitsWithAceAndWithCards[0]);
                    }
                }

                Log("Is pToPlay == null? " + (ai.pToPlay == SUIT.NONE));
                // When the ai has a suit stored in pToPlay, its highest card is led ahead of any
                // pHigh.
                if (ai.pToPlay != 0)
                {
                    Log("Speel hoogste kaart van soort pToPlay");
                    return Utils.GetHighestCardOfSuit(hand, ai.pToPlay);
                }

                // The pHigh list is rebuilt and now includes aces, unlike the filtered list above.
                pHighNonTrump = Utils.GetpHighListWithoutTrump(hand, ai);
                Log("Heb je een pHigh, niet in troef? " + (pHighNonTrump.Count > 0));
                if (pHighNonTrump.Count > 0)
                {   // Heb je pHigh
                    Log("Speel pHigh");
                    List<SUIT> suitsPHigh = Utils.GetSuitsInCards(pHighNonTrump, ai, false);
                    selSuit = suitsPHigh[UnityEngine.Random.Range(0, suitsPHigh.Count)];
                    return Utils.GetHighestCardOfSuit(hand, selSuit);
                }

                Log("Speel laagste kaart van soort waar pAce true is");                
                // suitsWithAce is recomputed from the same hand that made it non-empty at the
                // start of this block, so the random index has at least one suit to pick from.
                suitsWithAce = ai.GetAceSuits(hand, true, false);
                selSuit = suitsWithAce[UnityEngine.Random.Range(0, suitsWithAce.Count)];
                return Utils.GetLowestCardOfSuit(hand, selSuit);
            }

            Log("Is pToPlay == null? " + (ai.pToPlay == SUIT.NONE));


            // From here on no suit qualified through GetAceSuits; pToPlay gets the first chance to
            // set the lead.
            if (ai.pToPlay != 0)
            {
                #region Tweede methode
                Log("Speel hoogste kaart van pToPlay");
                return Utils.GetHighestCardOfSuit(hand, ai.pToPlay);
                #endregion
            }

            pHighNonTrump = Utils.GetpHighListWithoutTrump(hand, ai);
            Log("Heb je een pHigh niet in troef? " + (pHighNonTrump.Count > 0));
            if (pHighNonTrump.Count > 0)
            {// Heb je pHigh
                Log("meerdere? " + (pHighNonTrump.Count > 1));
                // With several pHigh cards, GetBeeldKaarten maps each pHigh suit to the values of
                // face cards held beside the top card; an empty map while trump is held leads the
                // pHigh of the shortest such suit.
                if (pHighNonTrump.Count > 1)
                {
                    List<SUIT> suitsPHigh = Utils.GetSuitsInCards(pHighNonTrump, ai, false);
                    dBeeldkaartenNaasten = Utils.GetBeeldKaarten(hand, suitsPHigh);
                    Log("Eén of meerdere met een beeldkaart naast de pHigh? " + (dBeeldkaartenNaasten.Count > 0));
                    if (dBeeldkaartenNaasten.Count == 0)
                    {
                        Log("Heb je nog troef? " + (numTrump > 0));
                        if (numTrump > 0)
                        {
                            Log("Speel pHigh met soort met minste kaarten");
                            return Utils.GetHighestCardOfSuitsMin(hand, suitsPHigh);
                        }
                    }
                    Log("Speel pHigh met soort met hoogste kaart ernaast");
                    SUIT bestSuit = SUIT.NONE;
                    int curHighCardVal = 0;
                    // Keeps the suit holding the single highest value in the map; the strict
                    // comparison keeps the earlier suit on ties.
                    foreach (SUIT suit in dBeeldkaartenNaasten.Keys)
                    {
                        foreach (int val in dBeeldkaartenNaasten[suit])
                        {
                            if (val > curHighCardVal)
                            {
                                curHighCardVal = val;
                                bestSuit = suit;
                            }
                        }
                    }
                    // bestSuit stays NONE when the map is empty, which here happens only when no
                    // trump is left, so the first pHigh in the list is led.
                    if (bestSuit == SUIT.NONE)
                    {
                        return pHighNonTrump[0];
                    }
                    return Utils.GetHighestCardOfSuit(hand, bestSuit);
                }
                else
                {
                    Log("Speel jouw pHigh");
                    return pHighNonTrump[0];
                }
            }

            // Collects single-card non-trump suits; the list name is reused from the ace branch
            // but holds plain singletons here.
            suitsWithAceWithOutTrump = new List<SUIT>();
            foreach (SUIT suit in suits)
            {
                int cardsInSuit = Utils.CountCardsOfSuit(hand, suit);
                if (cardsInSuit == 1)
                {
                    suitsWithAceWithOutTrump.Add(suit);
                }
            }
            Log("Heb je een singleton niet in troef en beschik je nog over troef? has singleton: " + (suitsWithAceWithOutTrump.Count > 0) + ", has trump: " + (numTrump > 0));
            // Only the first singleton found is led, and only when trump is still held.
            if (suitsWithAceWithOutTrump.Count > 0 && numTrump > 0)
            {
                Log("Speel deze singleton");
                return Utils.GetHighestCardOfSuit(hand, suitsWithAceWithOutTrump[0]);
            }

            inBigRndPosition = bids.InBigRoundPosition(p);
            Log("Zit je in positie grote-ronde " + inBigRndPosition);
            if (inBigRndPosition == false)
            {
                // hasOtherSuit compares the whole hand with the trump count; with no other suit
                // left, the highest trump is led.
                bool hasOtherSuit = (hand.Count - numTrump) > 0;
                Log("Bezit je nog een soort dat niet troef is? " + hasOtherSuit);
                if (hasOtherSuit)
                {
                    Log("Speel hoogste kaart, dat niet troef is");
                    return Utils.GetHighestCardOfSuits(hand, suits);
                }
                else
                {
                    Log("Speel hoogste troefkaart");
                    return Utils.GetHighestCardOfSuit(hand, ai.pTroef);
                }
            }
            else
            {
                // Both lists come from the same map: sameSuitsPlusCard keeps suits with more than
                // one value, while suitsWithBeeldNaast keeps every key once.
                dBeeldkaartenNaasten = Utils.GetBeeldKaarten(hand, suits);
                List<SUIT> sameSuitsPlusCard = new List<SUIT>();
                List<SUIT> suitsWithBeeldNaast = new List<SUIT>();
                foreach (SUIT suit in dBeeldkaartenNaasten.Keys)
                {
                    if (dBeeldkaartenNaasten[suit].Count > 1)
                    {
                        sameSuitsPlusCard.Add(suit);
                    }
                    if (suitsWithBeeldNaast.Contains(suit) == false)
                    {
                        suitsWithBeeldNaast.Add(suit);
                    }
                }
                Log("Heb je een soort, niet in troef, met een beeldkaart, dat geen singleton is? " + (sameSuitsPlusCard.Count > 0));
                if (sameSuitsPlusCard.Count > 0)
                { // Speel tweede hoogste kaart van die soort
                    Log("Speel tweede hoogste kaart van dat soort");
                    // For a suit with several face-card entries, the card just below the highest
                    // is led instead of the top card.
                    SUIT selectedSuit = sameSuitsPlusCard[UnityEngine.Random.Range(0, sameSuitsPlusCard.Count)];
                    IRegionObject highestCard = Utils.GetHighestCardOfSuit(hand, selectedSuit);
                    return Utils.GetCardJustBelowCard(hand, highestCard);
                }
                else
                {
                    Log("Heb je nog troef? " + (numTrump > 0));
                    if (numTrump > 0)
                    {
                        Log("Speel hoogste kaart, van soort met minste kaart, niet gelijk aan troef");
                        // With trump still held, the lead is the highest card of the shortest suit
                        // among those with a face-card entry.
                        return Utils.GetHighestCardOfSuitsMin(hand, suitsWithBeeldNaast);
                    }
                    else
                    {
                        Log("Speel hoogste kaart, dat niet troef is");
                        return Utils.GetHighestCardOfSuits(hand, suits);
                    }
                }
            }
        }
    }
}
