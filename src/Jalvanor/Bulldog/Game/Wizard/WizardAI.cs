/*
 * Plays Wizard as a computer player: it works out how many tricks to bid, picks the trump suit and
 * chooses the card to play each trick. All three decisions read the hand through `game.CGManager`,
 * and bidding and trump choice share the per-suit winner estimate `CountWinningTricksForSuit`.
 * That estimate compares the hand against `deck`, so `SetDeck` should run before bidding or
 * choosing trumps. `trumpSuit` must be set through `SetTrump` before `GetBid` or `GetCardToPlay`.
 * `bidsPerPlayer` is held by reference and read when deciding whether winning another trick is
 * still safe.
 */
using JalvaNor.Bulldog.Game.AI;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Wizard
{
    /// <summary>
    /// Wizard AI-component.
    /// Aims to make an artifical player stronger.
    /// </summary>
    public class WizardAI : IAIBehaviour
    {
        private BaseGame game;

        public const string REGION_ID_TABLE = "table";
        public const string REGION_NAME_HAND = "hand";
        public const string REGION_NAME_DISCARD_PILE = "discard-pile";
        /// <summary>
        /// Read only by `WizardUtil.SafeToWinTrick`, so it must hold the current bids when cards
        /// are played.
        /// </summary>
        Dictionary<int, int> bidsPerPlayer;
        SUIT trumpSuit;
        /// <summary>
        /// Ranks of the full deck per suit. Left empty, every held card of a suit would count as a
        /// winner.
        /// </summary>
        List<IRegionObject> deck = new List<IRegionObject>();

        public WizardAI(BaseGame game, Dictionary<int, int> bidsPerPlayer)
        {
            this.game = game;
            this.bidsPerPlayer = bidsPerPlayer;
        }

        public void SetTrump(SUIT trump)
        {
            trumpSuit = trump;
        }

        public void ResetAI()
        {

        }

        public void SetDeck(List<IRegionObject> d)
        {
            // Copies the list, so later changes to the caller's list do not change the estimate.
            deck = new List<IRegionObject>(d);
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {

        }

        /// <summary>
        /// Builds a range of bids and picks one at random. A card counts as valid if its rank is at
        /// least 10, or at least 6 and of the trump suit. The lower bound adds wizards (rank 15) to
        /// trumps ranked 8 or more, or the best suit estimate when that suit has 3 or more winners.
        /// Example: 1 wizard, 1 high trump, 3 valid cards gives minimal bid 2 and a bid of 2 or 3.
        /// </summary>
        public int GetBid(CobraPlayer player)
        {
            var validTrumps = 0;
            int highTrumpCount = 0;
            var hand = game.CGManager.GetRegion(player, WizardAI.REGION_NAME_HAND).GetRegionObjectList();
            foreach (var cv in hand)
            {
                var classicCard = (ClassicCard)cv.GetData();
                if (classicCard.InternalValue >= 6)
                {
                    // With a one-card hand, a card ranked 6 or more counts only for the player
                    // seated right after the dealer.
                    if (hand.Count == 1)
                    {
                        if (player == game.CGManager.GetNextPlayer(game.CGManager.Dealer))
                            validTrumps++;
                    }
                    else if(classicCard.InternalValue >= 10)
                    {
                        validTrumps++;
                    }
                    else if (trumpSuit != SUIT.NONE && classicCard.Suit == trumpSuit)
                    {
                        validTrumps++;
                        if(classicCard.InternalValue >= 8)
                        {
                            highTrumpCount++;
                        }
                    }
                }
            }
            var clubs = CountWinningTricksForSuit(SUIT.CLUBS, hand);
            var hearts = CountWinningTricksForSuit(SUIT.HEARTS, hand);
            var diamonds = CountWinningTricksForSuit(SUIT.DIAMONDS, hand);
            var spades = CountWinningTricksForSuit(SUIT.SPADES, hand);
            int maxNonTrump = Mathf.Max(hearts, diamonds, clubs, spades);
            int amountOfWizards = WizardUtil.GetCardsWithInternalValue(hand, 15).Count;
            // Keeps the lower bound at one or more when some card counted as valid but no wizard
            // or high trump was found.
            if (amountOfWizards + highTrumpCount == 0 && validTrumps != 0)
                amountOfWizards = 1;
            int minimalBid = amountOfWizards + highTrumpCount;
            if (maxNonTrump >= 3 && amountOfWizards + maxNonTrump > minimalBid)
                minimalBid = amountOfWizards + maxNonTrump;

            // Unity's integer `Random.Range` excludes its upper end, so the pre-increment makes
            // `validTrumps` a possible bid. It also means the logged count is one higher than the
            // tally.
            int bid = UnityEngine.Random.Range(minimalBid,++validTrumps);
            LogAI(player, "<color=red> amountOfWizards: " + amountOfWizards + " highTrumpCount:" + highTrumpCount + "\ncount:" + validTrumps +" Bid:"+ bid + "</color>");

            return bid;
        }

        /// <summary>
        /// A single legal card is played at once. Otherwise the AI tries to win only while
        /// `SafeToWinTrick` allows it, judged from the recorded bids, and plays to lose the trick
        /// otherwise.
        /// </summary>
        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            var table = game.CGManager.GetRegion(REGION_ID_TABLE).GetRegionObjectList();
            var validCards = WizardUtil.GetValidCards(trumpSuit, player);
            IRegionObject card = null;
            if (validCards.Count == 1)
            {
                WizardAI.LogAI(player, "I only have one valid card in my hand, I think it's a little obvious what I'm about to do. No?");
                return validCards[0];
            }
            if (validCards != null && validCards.Count != 1)
            {
                if (WizardUtil.SafeToWinTrick(player, bidsPerPlayer))
                {
                    WizardAI.LogAI(player, "it is safe to win, so let's try to win this trick");
                    card = TryToWin(validCards, table, trumpSuit);
                    // A null result, or a card that `CanWin` rejects, falls back to a cheap card
                    // so strong cards are kept for later tricks.
                    if(card == null || !WizardUtil.CanWin(card, trumpSuit)){
                        WizardAI.LogAI(player, "<color=blue>card: " + card + "</color>");
                        WizardAI.LogAI(player, "I could not find a card that can win, instead let's try to live and fight another day");
                        card = TryToWinFallback(validCards, trumpSuit);
                    }
                }
                else
                {
                    WizardAI.LogAI(player, "It is not safe for me to win anymore trick, I have to try and loose this.");
                    card = TryToLoose(validCards, table, trumpSuit, player);
                }
            }
            return card;
        }

        /// <summary>
        /// Checks run in a fixed order, and the first match decides. A wizard already on the table
        /// makes winning impossible and returns null, which sends the caller to its fallback. Every
        /// log call reads `hand[0]`, so the hand must not be empty.
        /// </summary>
        IRegionObject TryToWin(List<IRegionObject> hand, List<IRegionObject> table, SUIT trumpSuit)
        {
            if (WizardUtil.HasWizard(table))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "Abort! Abort! There is a wizard on the table, I can't win this fight!");
                return null;
            }
            else if (WizardUtil.HasWizard(hand))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "I have a wizard so there is a great chance that I can win this trick.");
                // Rank 15 is the wizard rank used by `HasWizard` here; the first one found is
                // played.
                return WizardUtil.GetCardsWithInternalValue(hand, 15)[0];
            }
            else if (WizardUtil.CanFollow(hand))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "I can folow so let's throw the highest card we have from the leading suit.");
                return WizardUtil.GetHighestCardOfSuit(hand, WizardUtil.GetLeadingSuit());
            }
            else if (table.Count == 0 && WizardUtil.GetHighestCard(hand) != null)
            {
                WizardAI.LogAI(hand[0].GetOwner(), "Table is empty so let's throw our highest card");
                return WizardUtil.GetHighestCard(hand);
            }
            else if (WizardUtil.HasTrump(hand, trumpSuit))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "I can't follow, but I do have some trump so let's try and buy this trick with our highest trumpcard.");
                return WizardUtil.GetHighestCardOfSuit(hand, trumpSuit);
            }
            else
            {
                WizardAI.LogAI(hand[0].GetOwner(), "Don't know what to do");
                return null;
            }
        }


        /// <summary>
        /// Prefers following low, then dropping a jester (rank 1), then the lowest non-trump card.
        /// The lowest trump is played only when nothing else is left.
        /// </summary>
        static IRegionObject TryToWinFallback(List<IRegionObject> hand, SUIT trumpSuit)
        {
            if (WizardUtil.GetLeadingSuit() != SUIT.NONE && WizardUtil.CanFollow(hand))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "Let's follow with our lowest card of the leading suit so we can save our higher cards to maybe win a next trick.");
                return WizardUtil.GetLowestCardOfSuit(hand);
            }
            else if (WizardUtil.HasJester(hand))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "Let's throw our Jester so we can keep the other cards to try and win a next time");
                return WizardUtil.GetCardsWithInternalValue(hand, 1)[0];
            }
            else
            {
                var card = WizardUtil.GetLowestNoneTrumpCard(hand, trumpSuit);
                if (card == null)
                {
                    WizardAI.LogAI(hand[0].GetOwner(), "I can't follow and only have trump left, son lets throw our lowest trumpcard.");
                    return WizardUtil.GetLowestCardOfSuit(hand, trumpSuit);
                }
                else
                {
                    WizardAI.LogAI(hand[0].GetOwner(), "Let's buy with our lowest nonetrumpcard so we can save our higher cards to maybe win a next trick.");
                    return card;
                }

            }
        }

        /// <summary>
        /// The checks are ordered from cheapest to last resort. When the table is empty it leads
        /// its lowest non-trump card, or the lowest trump if it holds only trumps. With a wizard
        /// already on the table, its own wizard cannot take the trick, so it is discarded.
        /// </summary>
        IRegionObject TryToLoose(List<IRegionObject> hand, List<IRegionObject> table, SUIT trumpSuit, CobraPlayer player)
        {
            if (table.Count == 0)
            {
                if (WizardUtil.HasNoneTrump(hand, trumpSuit))
                {
                    WizardAI.LogAI(hand[0].GetOwner(), "Table is empty so let's throw our lowest non-trump card.");
                    return WizardUtil.GetLowestNoneTrumpCard(hand, trumpSuit);
                }
                else
                {
                    return WizardUtil.GetLowestCardOfSuit(hand, trumpSuit);
                }
            }
            else if (WizardUtil.HasWizard(table) && WizardUtil.HasWizard(hand))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "It's not safe for me to win a trick but I still have a wizard, this is the perfect time to throw it away.");
                return WizardUtil.GetCardsWithInternalValue(hand, 15)[0];
            }
            else if (WizardUtil.HasTrump(table, trumpSuit) && WizardUtil.CanFollow(hand))
            {
                // A trump on the table beats the leading suit, so even the highest card that
                // follows suit loses here.
                WizardAI.LogAI(hand[0].GetOwner(), "This trick is bought so I can throw my highest card.");
                return WizardUtil.GetHighestCardOfSuit(hand, WizardUtil.GetLeadingSuit());
            }
            else if (WizardUtil.CanFollow(hand) && WizardUtil.GetHighestLowOfSuit(hand) != null)
            {
                WizardAI.LogAI(hand[0].GetOwner(), "I can follow with a card that is lower than the leading card.");
                return WizardUtil.GetHighestLowOfSuit(hand);
            }
            else if (WizardUtil.HasJester(hand))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "I have to loose lets just throw a Jester.");
                return WizardUtil.GetCardsWithInternalValue(hand, 1)[0];
            }
            else if (WizardUtil.CanFollow(hand))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "I can follow so I have to throw the lowest possible card of this suit.");
                return WizardUtil.GetLowestCardOfSuit(hand);
            }
            else if (WizardUtil.HasTrump(hand, trumpSuit))
            {
                WizardAI.LogAI(hand[0].GetOwner(), "I only have trumpcards so let's throw our lowest trump and pray for the best.");
                return WizardUtil.GetLowestCardOfSuit(hand, trumpSuit);
            }
            else
            {
                WizardAI.LogAI(hand[0].GetOwner(), "There is nothing I can do to win, so let's throw our highest non-trumpcard.");
                return WizardUtil.GetHighestNoneTrumpCardNoneFollowCard(hand, trumpSuit);
            }
        }

        static void LogAI(CobraPlayer player, string tekst)
        {
            // Wraps the message in red colour tags for the debug console and prefixes the player's
            // name.
            DebugConsole.Log(player.Name() + ": " +"<color=red>" + tekst + "</color>");
        }

        /// <summary>
        /// Chooses a suit as trump, based on the cards in deck
        /// </summary>
        /// <param name="pCards">The cards to choose from</param>
        public virtual SUIT ChooseTrumps(List<IRegionObject> pCards)
        {
            // A face-down first card means the cards cannot be judged, so a random suit is
            // returned.
            var lastCard = pCards.FirstOrDefault();
            if (lastCard != null && !lastCard.IsFaceUp())
            {
                return SuitHelper.Random();
            }

            // We have the last card face up:
            List<IRegionObject> cards = new List<IRegionObject>(pCards);
            SUIT chosenSuit = SUIT.NONE;

            Dictionary<SUIT, int> suitPointValue = new Dictionary<SUIT, int>();
            suitPointValue.Add(SUIT.CLUBS,CountWinningTricksForSuit(SUIT.CLUBS, cards));
            suitPointValue.Add(SUIT.DIAMONDS, CountWinningTricksForSuit(SUIT.DIAMONDS, cards));
            suitPointValue.Add(SUIT.HEARTS, CountWinningTricksForSuit(SUIT.HEARTS, cards));
            suitPointValue.Add(SUIT.SPADES, CountWinningTricksForSuit(SUIT.SPADES, cards));
             // When any suit has an estimated winner, the suit with the most winners is picked.
             // The comparison is strict, so on a tie the first suit reached while looping keeps
             // the choice.
             if (suitPointValue.Values.ToList().FindAll(value => value > 0).Count() > 0)
            {
                SUIT trump = SUIT.NONE;
                int maxWinningTricks = -1;
                foreach( SUIT s in suitPointValue.Keys)
                {
                    if(suitPointValue[s] > maxWinningTricks)
                    {
                        maxWinningTricks = suitPointValue[s];
                        trump = s;
                    }
                }
                return trump;
            }
            else
            {
                // With no winners in any suit, the most numerous suit is picked instead. An empty
                // list returns `SUIT.NONE`.
                int count;
                int maxCount = 0;
                cards.GroupBy(value => ((ClassicCard)value.GetData()).Suit).ToList().ForEach(value =>
                {
                    count = (value.ToList()).Count;
                    if (count > maxCount)
                    {
                        maxCount = count;
                        chosenSuit = ((ClassicCard)value.First().GetData()).Suit;
                    }
                });
                return chosenSuit;
            }
        }

        /// <summary>
        /// Estimates how many cards of `suit` in `pCards` would win tricks. Cards are handled from
        /// lowest to highest, and each one is matched against the lowest higher card of that suit
        /// that is not held. That outside card is used up and the held card is dropped. Once no
        /// higher outside card remains, every remaining held card counts. Example with deck ranks
        /// 2–14 and held cards 10 and 14: the outside ranks above 10 are 11–13, so 10 loses to 11
        /// and only 14 remains, giving 1.
        /// </summary>
        private int CountWinningTricksForSuit(SUIT suit, List<IRegionObject> pCards)
        {
            List<IRegionObject> cards = new List<IRegionObject>(pCards);
            cards = cards.FindAll(value => ((ClassicCard)value.GetData()).Suit == suit);
            int numberOfCards = cards.Count;
            if (numberOfCards == 0)
                return 0;

            cards = cards.OrderBy(value => ((ClassicCard)value.GetData()).InternalValue).ToList();
            // The ranks of the suit as the game's deck holds them (Wizard and Schatzmeister differ).
            var indexes = deck.FindAll(value => ((ClassicCard)value.GetData()).Suit == suit).Select(value => ((ClassicCard)value.GetData()).InternalValue).ToList();
            foreach (var cv in cards)
                indexes.Remove(((ClassicCard)cv.GetData()).InternalValue);

            // Drops outside ranks below the lowest held card, since they cannot beat any held
            // card.
            indexes = indexes.FindAll(value => value > ((ClassicCard)cards[0].GetData()).InternalValue);

            List<IRegionObject> tmpCards = new List<IRegionObject>(cards);
            foreach (var cv in tmpCards)
            {
                if (indexes.Count(value => value > ((ClassicCard)cv.GetData()).InternalValue) == 0)
                    break;
                List<int> filteredIndexes = indexes.FindAll(value => value > ((ClassicCard)cv.GetData()).InternalValue);
                filteredIndexes.Sort();
                if(filteredIndexes.Count > 0)
                {
                    int index = filteredIndexes[0];
                    indexes.Remove(index);
                    cards.Remove(cv);
                   
                }
            }
            return cards.Count;
        }
    }
}
