/*
 * Tracks which cards of a deal are still unplayed and which have been played. A constructor loads
 * the starting unplayed cards and fills per-suit and per-rank counters. Each UseCard call then
 * moves one card from the remaining list to the used list and shifts the matching counters. Count
 * queries read the counters or list sizes. List getters return new lists, so adding to or removing
 * from them leaves this object's lists unchanged.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Bulldog.Game.Klaverjassen.Model;

namespace JalvaNor.Bulldog.Game.Klaverjassen.AI
{
    public class RemainingCards
    {

        private List<KlaverjassenCard> _remainingCards;
        private List<KlaverjassenCard> _usedCards = new List<KlaverjassenCard>();

        /// <summary>
        /// The suit counters are indexed by getIndexForSuit (hearts 0, clubs 1, diamonds 2, spades
        /// 3) and the rank counters by rank minus one. A card whose suit or rank falls outside
        /// these is still listed but not counted.
        /// </summary>
        private int[] _remainingSuits = new int[4];
        private int[] _usedSuits = new int[4];

        private int[] _remainingRanks = new int[13];
        private int[] _usedRanks = new int[13];

        /// <summary>
        /// Each object's GetData() must be a KlaverjassenCard, or the cast throws
        /// InvalidCastException. Nothing starts as used.
        /// </summary>
        public RemainingCards(List<IRegionObject> remainingCards)
        {
            _remainingCards = new List<KlaverjassenCard>();

            foreach (var regionObject in remainingCards)
            {
                var card = (KlaverjassenCard)regionObject.GetData();

                var index = getIndexForSuit(card.Suit);
                if (index >= 0)
                {
                    _remainingSuits[index]++;
                }

                index = getIndexForRank(card.Rank);
                if (index >= 0)
                {
                    _remainingRanks[index]++;
                }

                _remainingCards.Add(card);
            }
        }

        public RemainingCards(List<KlaverjassenCard> remainingCards)
        {
            // The passed list is copied, so later UseCard calls never remove from the caller's
            // list.
            _remainingCards = new List<KlaverjassenCard>(remainingCards);
            foreach (var card in remainingCards)
            {
                var index = getIndexForSuit(card.Suit);
                if (index >= 0)
                {
                    _remainingSuits[index]++;
                }

                index = getIndexForRank(card.Rank);
                if (index >= 0)
                {
                    _remainingRanks[index]++;
                }
            }
        }

        /// <summary>
        /// Each card should be passed once, and only while it is still remaining. The counters move
        /// even when Remove finds nothing, so a repeated or unknown card leaves the remaining
        /// counts out of step with the list.
        /// </summary>
        public void UseCard(KlaverjassenCard card)
        {
            _usedCards.Add(card);
            _remainingCards.Remove(card);

            var index = getIndexForSuit(card.Suit);
            if (index >= 0)
            {
                _remainingSuits[index]--;
                _usedSuits[index]++;
            }

            index = getIndexForRank(card.Rank);
            if (index >= 0)
            {
                _remainingRanks[index]--;
                _usedRanks[index]++;
            }
        }

        public int getNumberOfCardsLeft()
        {
            return _remainingCards.Count;
        }

        public bool areCardsLeft() {
            return getNumberOfCardsLeft() > 0;
        }

        /// <summary>
        /// Returns -1 for a suit outside the four counted ones, which areCardsOfSuitLeft then
        /// reports as false.
        /// </summary>
        public int getNumberOfCardsOfSuitLeft(SUIT suit)
        {
            var index = getIndexForSuit(suit);
            if (index >= 0)
            {
                return _remainingSuits[index];
            }

            return -1;
        }

        public bool areCardsOfSuitLeft(SUIT suit) {
            return getNumberOfCardsOfSuitLeft(suit) > 0;
        }

        /// <summary>
        /// Rank r is read at index r - 1, so rank 13 comes from slot 12. Ranks below 1 or above 13
        /// give -1.
        /// </summary>
        public int getNumberOfCardsOfRankLeft(int rank)
        {
            var index = getIndexForRank(rank);
            if (index >= 0)
            {
                return _remainingRanks[index];
            }

            return -1;
        }

        public bool areCardsOfRankLeft(int rank) {
            return getNumberOfCardsOfRankLeft(rank) > 0;
        }

        public int getNumberOfCardsUsed()
        {
            return _usedCards.Count;
        }

        public bool areCardsUsed() {
            return getNumberOfCardsUsed() > 0;
        }

        public int getNumberOfCardsOfSuitUsed(SUIT suit)
        {
            var index = getIndexForSuit(suit);
            if (index >= 0)
            {
                return _usedSuits[index];
            }

            return -1;
        }

        public bool areCardsOfSuitUsed(SUIT suit)
        {
            return getNumberOfCardsOfSuitUsed(suit) > 0;
        }

        public int getNumberOfCardsOfRankUsed(int rank)
        {
            var index = getIndexForRank(rank);
            if (index >= 0)
            {
                return _usedRanks[index];
            }

            return -1;
        }

        public bool areCardsOfRankUsed(int rank)
        {
            return getNumberOfCardsOfRankUsed(rank) > 0;
        }

        public List<KlaverjassenCard> getRemainingCards()
        {
            return new List<KlaverjassenCard>(_remainingCards);
        }

        public List<KlaverjassenCard> getRemainingCardsOfSuit(SUIT suit)
        {
            return getCardsOfSuit(_remainingCards, suit);
        }

        public List<KlaverjassenCard> getRemainingCardsOfRank(int rank)
        {
            return getCardsOfRank(_remainingCards, rank);
        }

        public List<KlaverjassenCard> getUsedCards()
        {
            return new List<KlaverjassenCard>(_usedCards);
        }

        public List<KlaverjassenCard> getUsedCardsOfSuit(SUIT suit)
        {
            return getCardsOfSuit(_usedCards, suit);
        }

        public List<KlaverjassenCard> getUsedCardsOfRank(int rank)
        {
            return getCardsOfRank(_usedCards, rank);
        }

        /// <summary>
        /// Searches whichever list is shorter. With 20 used and 12 remaining, it checks that the
        /// card is absent from the 12; otherwise it looks in the used list. The two branches agree
        /// only when the card is in exactly one list, so a card in neither counts as used only in
        /// the first branch.
        /// </summary>
        public bool isCardUsed(KlaverjassenCard card)
        {
            if (_usedCards.Count > _remainingCards.Count)
            {
                return !_remainingCards.Contains(card);
            }

            return _usedCards.Contains(card);
        }

        /// <summary>
        /// Makes the same shorter-list choice as the card overload, but matches on suit and rank
        /// through CardsContainsCard instead of the list's equality check.
        /// </summary>
        public bool isCardUsed(SUIT suit, int rank)
        {
            if (_usedCards.Count > _remainingCards.Count)
            {
                return !(CardsContainsCard(_remainingCards, suit, rank));
            }

            return (CardsContainsCard(_usedCards, suit, rank));
        }

        /// <summary>
        /// This is the negation of isCardUsed, so it carries the same assumption that the card is
        /// in one of the two lists.
        /// </summary>
        public bool isCardRemaining(KlaverjassenCard card)
        {
            return !isCardUsed(card);
        }

        public bool isCardRemaining(SUIT suit, int rank)
        {
            return !isCardUsed(suit, rank);
        }

        private int getIndexForSuit(SUIT suit)
        {
            switch (suit)
            {
                case SUIT.HEARTS:
                    return 0;
                case SUIT.CLUBS:
                    return 1;
                case SUIT.DIAMONDS:
                    return 2;
                case SUIT.SPADES:
                    return 3;
            }
            return -1;
        }

        /// <summary>
        /// Valid ranks are 1 to 13. Anything else gives -1, which every caller either skips or
        /// passes on.
        /// </summary>
        private int getIndexForRank(int rank)
        {
            if (rank < 1 || rank > 13)
            {
                return -1;
            }

            return (rank - 1);
        }

        /// <summary>
        /// Filters by suit into a new list, keeping the source order.
        /// </summary>
        private List<KlaverjassenCard> getCardsOfSuit(List<KlaverjassenCard> cards, SUIT suit)
        {
            var list = new List<KlaverjassenCard>();
            foreach (var card in cards)
            {
                if (card.Suit == suit)
                {
                    list.Add(card);
                }
            }

            return list;
        }

        private List<KlaverjassenCard> getCardsOfRank(List<KlaverjassenCard> cards, int rank)
        {
            var list = new List<KlaverjassenCard>();
            foreach (var card in cards)
            {
                if (card.Rank == rank)
                {
                    list.Add(card);
                }
            }

            return list;
        }

        /// <summary>
        /// Matches on suit and rank values alone and stops at the first hit.
        /// </summary>
        private bool CardsContainsCard(List<KlaverjassenCard> cards, SUIT suit, int rank)
        {
            foreach (var card in cards)
            {
                if (card.Suit == suit && card.Rank == rank)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
