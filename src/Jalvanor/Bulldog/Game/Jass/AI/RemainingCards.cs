/*
 * Tracks which cards of a deck are still unplayed by keeping a list of remaining cards and a list
 * of used cards, plus per-suit and per-rank counters that are updated alongside them. Either
 * constructor fills the remaining list and the remaining counters. UseCard then moves one card to
 * the used side, adjusting both lists and both sets of counters. Count queries read the counters,
 * while card queries filter the lists and return new lists, so callers cannot change the internal
 * state.
 */
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Jass.AI {
  public class RemainingCards {
    private List<JassCard>  _remainingCards;
    private List<JassCard>  _usedCards = new List<JassCard>();
    /// <summary>
    /// Suit counters are indexed by getIndexForSuit (hearts 0, clubs 1, diamonds 2, spades 3). Rank
    /// counters are indexed by getIndexForRank, which stores rank r at r-1.
    /// </summary>
    private int[] _remainingSuits = new int[4];
    private int[] _usedSuits      = new int[4];
    private int[] _remainingRanks = new int[13];
    private int[] _usedRanks      = new int[13];

    public RemainingCards(List<IRegionObject> remainingCards) {
      _remainingCards = new List<JassCard>();
      foreach (var ro in remainingCards) {
        // The cast goes through object to turn the region object's data into a JassCard. Data of
        // any other type makes the cast throw.
        JassCard card = (JassCard)(object)ro.GetData();

        int suitIndex = getIndexForSuit(card.Suit);
        if (suitIndex >= 0) {
          _remainingSuits[suitIndex]++;
        }

        int rankIndex = getIndexForRank(card.Rank);
        if (rankIndex >= 0) {
          _remainingRanks[rankIndex]++;
        }

        _remainingCards.Add(card);
      }
    }

    public RemainingCards(List<JassCard> remainingCards) {
      // Copies the caller's list so that later Remove calls in UseCard leave the caller's list
      // untouched.
      _remainingCards = new List<JassCard>(remainingCards);
      foreach (var card in remainingCards) {
        int suitIndex = getIndexForSuit(card.Suit);
        if (suitIndex >= 0) {
          _remainingSuits[suitIndex]++;
        }

        int rankIndex = getIndexForRank(card.Rank);
        if (rankIndex >= 0) {
          _remainingRanks[rankIndex]++;
        }
      }
    }

    /// <summary>
    /// Each counter shifts by one from remaining to used only when the card's suit or rank maps to
    /// an index. List.Remove takes out just the first equal entry.
    /// </summary>
    public void UseCard(JassCard card) {
      _usedCards.Add(card);
      _remainingCards.Remove(card);

      int suitIndex = getIndexForSuit(card.Suit);
      if (suitIndex >= 0) {
        _remainingSuits[suitIndex]--;
        _usedSuits     [suitIndex]++;
      }

      int rankIndex = getIndexForRank(card.Rank);
      if (rankIndex >= 0) {
        _remainingRanks[rankIndex]--;
        _usedRanks     [rankIndex]++;
      }
    }

    public int getNumberOfCardsLeft() {
      return _remainingCards.Count;
    }

    public bool areCardsLeft() {
      return getNumberOfCardsLeft() > 0;
    }

    public int getNumberOfCardsOfSuitLeft(SUIT suit) {
      int suitIndex = getIndexForSuit(suit);
      if (suitIndex >= 0) {
        return _remainingSuits[suitIndex];
      }
      // Returning -1 separates an unmapped suit from a real count of zero. areCardsOfSuitLeft
      // treats both as false.
      return -1;
    }

    public bool areCardsOfSuitLeft(SUIT suit) {
      return getNumberOfCardsOfSuitLeft(suit) > 0;
    }

    public int getNumberOfCardsOfRankLeft(int rank) {
      int rankIndex = getIndexForRank(rank);
      if (rankIndex >= 0) {
        return _remainingRanks[rankIndex];
      }
      return -1;
    }

    public bool areCardsOfRankLeft(int rank) {
      return getNumberOfCardsOfRankLeft(rank) > 0;
    }

    public int getNumberOfCardsUsed() {
      return _usedCards.Count;
    }

    public bool areCardsUsed() {
      return getNumberOfCardsUsed() > 0;
    }

    public int getNumberOfCardsOfSuitUsed(SUIT suit) {
      int suitIndex = getIndexForSuit(suit);
      if (suitIndex >= 0) {
        return _usedSuits[suitIndex];
      }
      return -1;
    }

    public bool areCardsOfSuitUsed(SUIT suit) {
      return getNumberOfCardsOfSuitUsed(suit) > 0;
    }

    public int getNumberOfCardsOfRankUsed(int rank) {
      int rankIndex = getIndexForRank(rank);
      if (rankIndex >= 0) {
        return _usedRanks[rankIndex];
      }
      return -1;
    }

    public bool areCardsOfRankUsed(int rank) {
      return getNumberOfCardsOfRankUsed(rank) > 0;
    }

    public List<JassCard> getRemainingCards() {
      return new List<JassCard>(_remainingCards);
    }

    public List<JassCard> getRemainingCardsOfSuit(SUIT suit) {
      return getCardsOfSuit(_remainingCards, suit);
    }

    public List<JassCard> getRemainingCardsOfRank(int rank) {
      return getCardsOfRank(_remainingCards, rank);
    }

    public List<JassCard> getUsedCards() {
      return new List<JassCard>(_usedCards);
    }

    public List<JassCard> getUsedCardsOfSuit(SUIT suit) {
      return getCardsOfSuit(_usedCards, suit);
    }

    public List<JassCard> getUsedCardsOfRank(int rank) {
      return getCardsOfRank(_usedCards, rank);
    }

    public bool isCardUsed(JassCard card) {
      // Searches whichever list is shorter. For example, with 30 used and 6 remaining, it scans
      // the 6 remaining cards and negates the result. Both branches give the same answer as long
      // as each card sits in exactly one of the lists.
      if (_usedCards.Count > _remainingCards.Count) {
        return !_remainingCards.Contains(card);
      }
      else {
        return _usedCards.Contains(card);
      }
    }

    /// <summary>
    /// Uses the same shorter-list choice as the overload above, but matches on suit and rank
    /// instead of card equality.
    /// </summary>
    public bool isCardUsed(SUIT suit, int rank) {
      if (_usedCards.Count > _remainingCards.Count) {
        return !CardsContainsCard(_remainingCards, suit, rank);
      }
      else {
        return CardsContainsCard(_usedCards, suit, rank);
      }
    }

    public bool isCardRemaining(JassCard card) {
      return !isCardUsed(card);
    }

    public bool isCardRemaining(SUIT suit, int rank) {
      return !isCardUsed(suit, rank);
    }

    private int getIndexForSuit(SUIT suit) {
      switch (suit) {
        case SUIT.HEARTS:   return 0;
        case SUIT.CLUBS:    return 1;
        case SUIT.DIAMONDS: return 2;
        case SUIT.SPADES:   return 3;
        default: return -1;
      }
    }

    private int getIndexForRank(int rank) {
      // Rank 1 maps to index 0 and rank 13 to index 12. Values such as 0 or 14 give -1, so they
      // are never counted.
      if (1 <= rank && rank <= 13) {
        return rank - 1;
      }
      return -1;
    }

    /// <summary>
    /// Returns a new list that keeps the input order. It is empty when no card matches.
    /// </summary>
    private List<JassCard> getCardsOfSuit(List<JassCard> cards, SUIT suit) {
      List<JassCard> cardsOfSuit = new List<JassCard>();
      foreach (var card in cards) {
        if (card.Suit == suit) {
          cardsOfSuit.Add(card);
        }
      }
      return cardsOfSuit;
    }

    private List<JassCard> getCardsOfRank(List<JassCard> cards, int rank) {
      List<JassCard> cardsOfRank = new List<JassCard>();
      foreach (var card in cards) {
        if (card.Rank == rank) {
          cardsOfRank.Add(card);
        }
      }
      return cardsOfRank;
    }

    /// <summary>
    /// Stops at the first card matching both suit and rank. An empty list yields false.
    /// </summary>
    private bool CardsContainsCard(List<JassCard> cards, SUIT suit, int rank) {
      foreach (var card in cards) {
        if (card.Suit == suit && card.Rank == rank) {
          return true;
        }
      }
      return false;
    }
  }
}
