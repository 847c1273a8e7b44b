/*
 * Answers the three questions the game puts to a computer player: which bid to make, which suit to
 * name as trump, and which card to play. Hands are read from the player's hand region, while
 * game.Bids supplies current bids and decides whether a bid is still allowed. game.Util supplies
 * the trick winner and the card counts. The reset, deck and thrown-card hooks do nothing, so each
 * decision is made afresh from the regions and bids, and nothing is carried between calls.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Wiezen
{
    /// <summary>
    /// One computer player of Wiezen: bids from the tricks its hand is worth, names its longest
    /// suit as trump, and plays the cheapest card that wins the trick for its side (or loses it,
    /// in a misère contract).
    /// </summary>
    public class WiezenAI : IAIBehaviour
    {
        /// <summary>
        /// Fixed suit order; because LongestSuit compares strictly, a tie goes to the earlier suit,
        /// so three hearts and three clubs give hearts.
        /// </summary>
        private static readonly SUIT[] SUITS = new SUIT[] { SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES };

        private WiezenGame game;

        public WiezenAI(WiezenGame game)
        {
            this.game = game;
        }

        public void ResetAI()
        {
        }

        public void SetDeck(List<IRegionObject> deck)
        {
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
        }

        /// <summary>
        /// Accepts an open ask in the turned-up suit with three tricks, asks with five, goes alone
        /// for five when nobody else can accept, and bids abondance with nine; otherwise passes.
        /// A bid that the bidding no longer allows becomes a pass.
        /// </summary>
        public Bid GetBidForPlayer(CobraPlayer player)
        {
            List<IRegionObject> hand = Hand(player);
            BidWrapper bids = game.Bids;
            SUIT trump = game.TrumpCard.Suit;
            // The trick estimate for ask, accept and alone uses the turned-up suit as trump, while
            // the abondance check below uses the hand's longest suit.
            int tricks = EstimateTricks(hand, trump);

            // Candidates are tried in the order added and the first that IsBidPossible accepts is
            // returned, so an allowed abondance wins over any ask, and accepting an open ask is
            // tried before asking.
            List<Bid> candidates = new List<Bid>();
            if (EstimateTricks(hand, LongestSuit(hand)) >= 9)
            {
                candidates.Add(new Bid(Bid.Type.Abondance, SUIT.NONE, 9));
            }
            Bid myBid = bids.GetBid(player);
            // A player whose own unaccepted ask is on record is not offered the accept bid for
            // that suit.
            bool ownAsk = myBid != null && myBid.type == Bid.Type.AskAccept && !myBid.isPartner;
            if (bids.GetColorBidStatus(trump) == Bid.Color.Normal && !ownAsk && tricks >= 3)
            {
                // The accept is bid for 8 tricks with the partner flag set, which is how it
                // differs from the ask added below.
                candidates.Add(new Bid(Bid.Type.AskAccept, trump, 8, true));
            }
            if (tricks >= 5)
            {
                candidates.Add(new Bid(Bid.Type.AskAccept, trump, 8));
                candidates.Add(new Bid(Bid.Type.Alone, trump, 5));
            }
            foreach (Bid bid in candidates)
            {
                if (bids.IsBidPossible(player, bid))
                {
                    return bid;
                }
            }
            return new Bid(Bid.Type.Pass);
        }

        public SUIT GetTrumpForPlayer(CobraPlayer player)
        {
            return LongestSuit(Hand(player));
        }

        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            List<IRegionObject> validCards = game.GetPossibleCardsToPlay(player, region);
            List<IRegionObject> table = region.GetRegionObjectList();
            SUIT trump = game.Bids.WinningBid.suit;
            Bid myBid = game.Bids.GetBid(player);
            // Only the player's own bid decides whether it plays to lose tricks; the others play
            // to win even against a misère contract.
            bool misere = myBid != null && (myBid.type == Bid.Type.Misere || myBid.type == Bid.Type.OpenMisere || myBid.type == Bid.Type.Piccolo);

            if (table.Count == 0)
            {
                if (misere)
                {
                    return Lowest(validCards, trump);
                }
                // Lead an ace when holding one, else the lowest card of the longest suit.
                foreach (IRegionObject card in validCards)
                {
                    // A trump ace is skipped here and so is not led by this loop.
                    if (Card(card).Rank == 1 && Card(card).Suit != trump)
                    {
                        return card;
                    }
                }
                SUIT longest = LongestSuit(validCards);
                // Filtering by the longest suit of the valid cards keeps the list non-empty
                // whenever any card is valid.
                return Lowest(validCards.FindAll(card => Card(card).Suit == longest), trump);
            }

            IRegionObject winning = game.Util.GetWinningCard(table, trump);
            // Winners are the valid cards that would take the trick from the card now winning.
            // With hearts trump and the king of spades winning, the spade ace and every heart are
            // winners and the lower spades are not.
            List<IRegionObject> winners = validCards.FindAll(card => game.Util.IsHigherCard(Card(card), Card(winning), trump));
            List<IRegionObject> losers = validCards.FindAll(card => !winners.Contains(card));
            if (misere)
            {
                // In a misère the highest card that still loses is thrown; when every card would
                // win, the cheapest one is played.
                return losers.Count > 0 ? Highest(losers, trump) : Lowest(validCards, trump);
            }
            bool partnerWins = game.CGManager.AreTeamMates(player, winning.GetOwner());
            if (!partnerWins && winners.Count > 0)
            {
                return Lowest(winners, trump);
            }
            // Otherwise the lowest card that does not win is played, keeping high cards for later,
            // and the lowest card overall when every card wins.
            return Lowest(losers.Count > 0 ? losers : validCards, trump);
        }

        private List<IRegionObject> Hand(CobraPlayer player)
        {
            return game.CGManager.GetRegion(player, BaseGame.REGION_NAME_HAND).GetRegionObjectList();
        }

        private static ClassicCard Card(IRegionObject card)
        {
            return card.GetData() as ClassicCard;
        }

        private static int RankValue(IRegionObject card)
        {
            int rank = Card(card).Rank;
            return rank == 1 ? 14 : rank;
        }

        /// <summary>
        /// Aces and guarded kings count a trick each, and every trump beyond the third one more.
        /// </summary>
        private int EstimateTricks(List<IRegionObject> hand, SUIT trump)
        {
            int tricks = 0;
            foreach (SUIT suit in SUITS)
            {
                List<IRegionObject> cards = hand.FindAll(card => Card(card).Suit == suit);
                if (game.Util.CountCardsOfSuitAndRank(cards, suit, 1) > 0)
                {
                    tricks++;
                }
                // A king counts only with at least one other card of its suit beside it.
                if (game.Util.CountCardsOfSuitAndRank(cards, suit, 13) > 0 && cards.Count >= 2)
                {
                    tricks++;
                }
                if (suit == trump && cards.Count > 3)
                {
                    // Worked example: hearts trump with ace, king and three more hearts gives 1 +
                    // 1 + (5 − 3) = 4 tricks from hearts.
                    tricks += cards.Count - 3;
                }
            }
            return tricks;
        }

        private SUIT LongestSuit(List<IRegionObject> cards)
        {
            // An empty list yields SUIT.NONE.
            SUIT longest = SUIT.NONE;
            int count = 0;
            foreach (SUIT suit in SUITS)
            {
                int suitCount = game.Util.CountCardsOfSuit(cards, suit);
                if (suitCount > count)
                {
                    count = suitCount;
                    longest = suit;
                }
            }
            return longest;
        }

        /// <summary>
        /// The lowest card, a trump only when nothing else is left.
        /// </summary>
        private static IRegionObject Lowest(List<IRegionObject> cards, SUIT trump)
        {
            IRegionObject lowest = null;
            foreach (IRegionObject card in cards)
            {
                if (lowest == null || Weight(card, trump) < Weight(lowest, trump))
                {
                    lowest = card;
                }
            }
            return lowest;
        }

        private static IRegionObject Highest(List<IRegionObject> cards, SUIT trump)
        {
            IRegionObject highest = null;
            foreach (IRegionObject card in cards)
            {
                if (highest == null || Weight(card, trump) > Weight(highest, trump))
                {
                    highest = card;
                }
            }
            return highest;
        }

        private static int Weight(IRegionObject card, SUIT trump)
        {
            // Ranks run 2 to 14, so adding 20 puts every trump above every other card: the two of
            // trump weighs 22 against 14 for a plain ace.
            return RankValue(card) + (Card(card).Suit == trump ? 20 : 0);
        }
    }
}
