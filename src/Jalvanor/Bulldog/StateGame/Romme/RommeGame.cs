using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Romme
{
    public class RommeGame : BaseGame
    {
        #region Layoff cards
        /// <summary>
        /// Suit order used by RommeSuitRankSort; SUIT.NONE sits last, so cards without a suit sort
        /// after every suited card.
        /// </summary>
        public static List<SUIT> cardSuitOrder = new List<SUIT> { SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES, SUIT.NONE };
        /// <summary>
        /// Rank order for a sequence where the ace (rank 1) counts low, before the 2; GetJokerRank
        /// indexes into this list.
        /// </summary>
        public static List<int> cardIndexOrderAceFirst = new List<int> { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
        /// <summary>
        /// Rank order for a sequence where the ace (rank 1) counts high, after the king (13).
        /// </summary>
        public static List<int> cardIndexOrderAceLast = new List<int> { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 1 };
        #endregion

        private List<GamePlayer> canScorePlayers = new List<GamePlayer>();

        public RommeGame()
        {

        }

        /// <summary>
        /// Copy constructor for AI simulation; canScorePlayers gets a new list so changes to the
        /// copy leave the source game's list alone, though the players in it are shared.
        /// </summary>
        public RommeGame(RommeGame game) : base(game)
        {
            this.LastDrawnDiscardCard = game.LastDrawnDiscardCard;
            this.DiscardedCardCount = game.DiscardedCardCount;

            this.canScorePlayers = new List<GamePlayer>(game.CanScorePlayers);
        }

        public override System.Type CardDataType
        {
            get
            {
                return typeof(ClassicCard);
            }
        }

        /// <summary>
        /// GetLastDrawnDiscardCard is used to determine which card the ai has drawn last time. This card can't be discarded afterwards.
        /// This is a rule in Romme: you can only "switch your mind" once in a run.
        /// </summary>
        public Card LastDrawnDiscardCard { get; set; }

        /// <summary>
        /// The count of cards removed from the deck.
        /// </summary>
        public int DiscardedCardCount { get; set; }

        /// <summary>
        /// Contains all the players with enough points in their meld to score.
        /// </summary>
        public List<GamePlayer> CanScorePlayers { get { return this.canScorePlayers; } }

        /// <summary>
        /// True as soon as any one player has an empty hand, which ends the round.
        /// </summary>
        public bool Finished
        {
            get
            {
                foreach (GamePlayer player in this.Players)
                {
                    if (this.GetRegion("hand", player).CardCount == 0)
                        return true;
                }
                return false;
            }
        }

        public CardRegion Table
        {
            get
            {
                return this.GetRegion("table");
            }
        }

        public override CardGame Copy()
        {
            return new RommeGame(this);
        }

        /// <summary>
        /// GetValidDiscardCards returns the cards that the player can discard this turn.
        /// </summary>
        /// <returns>A IList of cards that can be discarded.</returns>
        public IList<Card> GetValidDiscardCards(GamePlayer player)
        {
            // When only one card is left it may be discarded even if it was the last drawn discard
            // card, so the player can always empty the hand.
            IList<Card> list = this.GetRegion("hand", player).Cards;
            if (list.Count > 1 && LastDrawnDiscardCard != null)
            {
                // The hand list is copied before the removal so the region's own card list stays
                // unchanged.
                IList<Card> copiedList = new List<Card>(list);
                copiedList.Remove(LastDrawnDiscardCard);
                return copiedList;
            }
            return list;
        }

        /// <summary>
        /// GetValidLayoffCards returns the cards that the player can layoff this turn.
        /// </summary>
        /// <returns>A list of cards and an list of regions these cards can be layed on</returns>
        public void GetValidLayoffCards(GamePlayer player, out List<Card> cardList, out List<CardRegion> regionList)
        {
            // The two out lists run in parallel: cardList[k] can be laid on regionList[k], and a
            // card appears once for every region it fits.
            IList<Card> handCards = this.GetRegion("hand", player).Cards;
            cardList = new List<Card>();
            regionList = new List<CardRegion>();
            foreach (Card card in handCards)
            {
                foreach (CardRegion region in GetMeldRegions())
                {
                    // Empty meld regions are skipped, because Cards[0] and the last card are read
                    // below.
                    if (region.CardCount > 0)
                    {
                        // A card joins a group only when it has the group's rank and its suit is
                        // not already in the group.
                        if (GetMeldTypeForCardList(region.Cards) == MeldType.GROUP && ((ClassicCard)region.Cards[0].Data).Rank == ((ClassicCard)card.Data).Rank)
                        {
                            if (!region.Cards.Any(value => ((ClassicCard)value.Data).Suit == ((ClassicCard)card.Data).Suit))
                            {
                                cardList.Add(card);
                                regionList.Add(region);
                            }
                        }
                        else
                        {
                            // Only direct neighbours of the run count: with a run of 5, 6, 7 only
                            // a 4 or an 8 of the same suit fits.
                            bool regionStartsWith = ((ClassicCard)card.Data).Rank == ((ClassicCard)region.Cards[0].Data).Rank - 1;
                            bool regionEndsWith = ((ClassicCard)card.Data).Rank == ((ClassicCard)region.Cards[region.Cards.Count - 1].Data).Rank + 1;
                            // suitMatch is always false here, so in practice only regionStartsWith
                            // and regionEndsWith decide.
                            bool suitMatch = false;	//zolang niet alle suits aanwezig zijn, hoeft deze niet meegenomen te worden bij kijken naar mogelijke layoff kaarten.
                            if (GetMeldTypeForCardList(region.Cards) == MeldType.SEQUENCE && ((ClassicCard)region.Cards[0].Data).Suit == ((ClassicCard)card.Data).Suit)
                            {
                                if (regionStartsWith || regionEndsWith || suitMatch)
                                {
                                    cardList.Add(card);
                                    regionList.Add(region);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// IsValidLayOffCard checks if the layofff card fits on the region.
        /// </summary>
        /// <param name="c">The layoff card</param>
        /// <param name="region">The region the card needs to be put in.</param>
        /// <returns><c>true</c>, if valid lay off card was ised, <c>false</c> otherwise.</returns>
        public bool IsValidLayOffBackCard(Card c, CardRegion region)
        {
            // The card is tried after the region's last card; IsValidLayOffFrontCard tries it
            // before the first card.
            List<Card> combinationList = new List<Card>();
            combinationList.AddRange(region.Cards);
            combinationList.Add(c);

            CardCombination cardCombination = new CardCombination(combinationList);
            return cardCombination.MeldType != CardCombination.MeldTypeEnum.NONE;
        }

        public bool IsValidLayOffFrontCard(Card c, CardRegion region)
        {
            List<Card> combinationList = new List<Card>();
            combinationList.Add(c);
            combinationList.AddRange(region.Cards);

            CardCombination cardCombination = new CardCombination(combinationList);
            return cardCombination.MeldType != CardCombination.MeldTypeEnum.NONE;
        }

        public bool CanSwitchWithJoker(Card switchCard, Card jokerCard)
        {
            List<Card> switchCardList = new List<Card>(jokerCard.Region.Cards);
            CardCombination cardCombinationn = new CardCombination(switchCardList);

            // The switch card takes the joker's place; the result must still form a meld for the
            // switch to be allowed.
            switchCardList.Replace(switchCard, jokerCard);
            CardCombination cardCombinationn2 = new CardCombination(switchCardList);
            
            return cardCombinationn2.MeldType != CardCombination.MeldTypeEnum.NONE;
        }

        /// <remarks>
        /// GetJokerRank returns a cards rank a joker card has. This is calculated based on the suits and order of cards in the meld.
        /// </remarks>
        public static int GetJokerRank(Card jokerCard, List<Card> cardList)
        {
            // The joker's rank comes from its position in cardList, so the list must be in meld
            // order. Returns 0 when the list is not a group or sequence.
            CardCombination combination = new CardCombination(cardList);
            if (combination.MeldType == CardCombination.MeldTypeEnum.GROUP)
            {
                // Joker replaces rank where suit is not JOKER.
                foreach (Card c in cardList)
                {
                    if (((ClassicCard)c.Data).Suit != SUIT.NONE)
                        return ((ClassicCard)c.Data).Rank;
                }
            }
            else if (combination.MeldType == CardCombination.MeldTypeEnum.SEQUENCE_ACE_FIRST)
            {
                // Joker replaces rank where suit is not JOKER.
                Card rankCard = null;
                // rankCard ends on the first card that has a real suit; if every card is a joker
                // it ends on the last card.
                foreach (Card c in cardList)
                {
                    rankCard = c;
                    if (((ClassicCard)c.Data).Suit != SUIT.NONE)
                        break;
                }
                int index = cardIndexOrderAceFirst.IndexOf(((ClassicCard)rankCard.Data).Rank);
                // The offset between the joker and rankCard is added to rankCard's rank index.
                // Example: cardList 4, joker, 6 with rankCard 4 at index 0 gives 3 + 1 - 0 = 4, so
                // the joker stands for 5.
                return cardIndexOrderAceFirst[(index + cardList.IndexOf(jokerCard) - cardList.IndexOf(rankCard))];
            }
            else if (combination.MeldType == CardCombination.MeldTypeEnum.SEQUENCE_ACE_LAST)
            {
                // Joker replaces rank where suit is not JOKER.
                Card rankCard = null;
                foreach (Card c in cardList)
                {
                    rankCard = c;
                    if (((ClassicCard)c.Data).Suit != SUIT.NONE)
                        break;
                }
                int index = cardIndexOrderAceLast.IndexOf(((ClassicCard)rankCard.Data).Rank);
                // Same offset as above on the ace-last order: Q, K, joker gives 10 + 2 - 0 = 12,
                // so the joker stands for the ace (1).
                return cardIndexOrderAceLast[(index + cardList.IndexOf(jokerCard) - cardList.IndexOf(rankCard))];
            }
            return 0;
        }

        public List<Meld> GetAllValidMelds(GamePlayer player)
        {
            List<Meld> melds = new List<Meld>();

            List<Card> cards = new List<Card>(this.GetRegion("hand", player).Cards);

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            // Every 3-card meld is collected first; longer melds are built from these in the next
            // loop.
            IEnumerable<IEnumerable<Card>> permutations = Permutations.GetPermutations(cards, 3);
            List<CardCombination> combinations = new List<CardCombination>();

            foreach (IEnumerable<Card> list in permutations)
            {
                CardCombination combination = new CardCombination(new List<Card>(list));
                if (combination.MeldType != CardCombination.MeldTypeEnum.NONE)
                {
                    combinations.Add(combination);
                }
            }

            // The loop reads combinations.Count on every pass, so melds added inside the loop are
            // extended again. Melds of four, five or more cards come out this way, and the same
            // card set can show up more than once in different orders.
            for (int i = 0; i < combinations.Count; i++)
            {
                CardCombination combination = combinations[i];
                // Only cards not already in the meld are tried as extensions, so a card never
                // appears twice in one meld.
                var cardListExceptCombination = new List<Card>(cards.Except(combination.CardList));

                foreach (Card card in cardListExceptCombination)
                {
                    var cardList = new List<Card>(combination.CardList);
                    cardList.Add(card);
                    CardCombination c = new CardCombination(cardList);
                    if (c.MeldType != CardCombination.MeldTypeEnum.NONE)
                    {
                        combinations.Add(c);
                    }
                }
            }

            stopWatch.Stop();

            foreach (CardCombination cardCombination in combinations)
            {
                melds.Add(new Meld(cardCombination));
            }

            return melds;
        }

        public List<CardRegion> GetEmptyMeldRegions()
        {
            List<CardRegion> list = new List<CardRegion>();
            var meldRegions = this.GetMeldRegions();
            foreach (CardRegion region in meldRegions)
            {
                if (region.CardCount == 0)
                    list.Add(region);
            }
            return list;
        }

        /// <summary>
        /// The table has exactly fifteen meld regions, and they are always returned in order meld-1
        /// to meld-15.
        /// </summary>
        public List<CardRegion> GetMeldRegions()
        {
            List<CardRegion> list = new List<CardRegion>();
            list.Add(this.GetRegion("meld-1"));
            list.Add(this.GetRegion("meld-2"));
            list.Add(this.GetRegion("meld-3"));
            list.Add(this.GetRegion("meld-4"));
            list.Add(this.GetRegion("meld-5"));
            list.Add(this.GetRegion("meld-6"));
            list.Add(this.GetRegion("meld-7"));
            list.Add(this.GetRegion("meld-8"));
            list.Add(this.GetRegion("meld-9"));
            list.Add(this.GetRegion("meld-10"));
            list.Add(this.GetRegion("meld-11"));
            list.Add(this.GetRegion("meld-12"));
            list.Add(this.GetRegion("meld-13"));
            list.Add(this.GetRegion("meld-14"));
            list.Add(this.GetRegion("meld-15"));
            return list;
        }

        /// <summary>
        /// The cards must already be in order: a sequence needs one suit with each rank one higher
        /// than the card before it. Ace only counts low here, and fewer than three cards is never a
        /// meld.
        /// </summary>
        public MeldType GetMeldTypeForCardList(IList<Card> list)
        {
            List<Card> cardList = new List<Card>(list);
            if (cardList.Count >= 3)
            {
                // Check for group
                if (cardList.FindAll(value => ((ClassicCard)value.Data).Rank == ((ClassicCard)cardList[0].Data).Rank).Count == cardList.Count)
                    return MeldType.GROUP;

                // Check for sequence
                if (cardList.FindAll(value => ((ClassicCard)value.Data).Suit == ((ClassicCard)cardList[0].Data).Suit).Count == cardList.Count)
                {
                    ClassicCard lastCard = (ClassicCard)cardList[0].Data;
                    bool isSequence = true;
                    for (int i = 1; i < cardList.Count; i++)
                    {
                        ClassicCard card = (ClassicCard)cardList[i].Data;
                        if (lastCard.Rank + 1 != card.Rank)
                        {
                            isSequence = false;
                        }
                        lastCard = card;
                    }
                    if (isSequence)
                        return MeldType.SEQUENCE;
                }
            }
            return MeldType.NONE;
        }

        /// <summary>
        /// GetMeldScore returns the sum for the given list.
        /// </summary>
        /// <returns>The meld score.</returns>
        public int GetMeldScore(List<Card> cardList)
        {
            int amount = 0;
            foreach (Card card in cardList)
            {
                amount += ((ClassicCard)card.Data).InternalValue;
            }
            return amount;
        }

        /// <summary>
        /// TryMergeMelds tries to merge two regions. This is relevant when a player melds a combination of two sequences that can actually be combined: 5, 6 + 7, 8, 9 = 5, 6, 7, 8, 9
        /// </summary>
        public void TryMergeMelds()
        {
            List<CardRegion> meldRegions = this.GetMeldRegions();
            for (int i = 0; i < meldRegions.Count; i++)
            {
                if (meldRegions[i].CardCount > 0)
                {
                    for(int j = i+1; j < meldRegions.Count; j++)
                    {
                        // Merging goes into the earlier region i; the later region j is emptied
                        // one card at a time from the front, so its cards keep their order.
                        if(meldRegions[i].CardCount > 0)
                        {
                            // Region i's cards come first, so a merge only happens when region j
                            // continues region i upward, as in 5, 6 + 7, 8, 9.
                            List<Card> list = new List<Card>(meldRegions[i].Cards);
                            list.AddRange(meldRegions[j].Cards);
                            
                            if (GetMeldTypeForCardList(list) == MeldType.SEQUENCE)
                            {
                                while (meldRegions[j].CardCount > 0)
                                {
                                    // Setting Region moves the card, which lowers
                                    // meldRegions[j].CardCount and so ends the loop.
                                    meldRegions[j].Cards.First().Region = meldRegions[i];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Current reward of the player at the current state of the game.
        /// </summary>
        /// <returns>The current reward.</returns>
        /// <param name="p">The player related to this reward.</param>
        public override int CurrentReward(GamePlayer p)
        {
            int reward = 0;

            // This is a zero-sum style score: the player who went out gains the value of every
            // other hand, while everyone else loses the value of their own hand.
            if (this.GetRegion("hand", p).CardCount == 0)
            {
                // Player that emptied their hand scores all cards from other players.
                foreach (GamePlayer player in this.Players)
                {
                    if (player != p)
                    {
                        foreach (Card c in this.GetRegion("hand", player).Cards)
                        {
                            reward += ((ClassicCard)c.Data).InternalValue;
                        }
                    }
                }
            }
            else
            {
                // Players that end the game with cards in their hand subtract all their points.
                foreach (Card c in this.GetRegion("hand", p).Cards)
                {
                    reward -= ((ClassicCard)c.Data).InternalValue;
                }
            }

            return reward;
        }

        public override int MaxReward(GamePlayer p)
        {
            // This fixed value is the upper limit the AI uses for a reward.
            return 340;
        }

        // Used to determine the order in which to randomize.
        protected override List<CardRegion> GetRandomizeRegions(GamePlayer player)
        {
            List<CardRegion> result = new List<CardRegion>();
            foreach (GamePlayer p in Players)
            {
                if (p != player)
                    result.Add(this.GetRegion("hand", p));
            }
            return result;
        }

        public override void Randomize(GamePlayer player)
        {
            List<CardRegion> randomizeRegions = GetRandomizeRegions(player);

            // List<Card> contains the cards to be randomized.
            List<Card> bag = new List<Card>();
            Dictionary<CardRegion, int> regionCountDict = new Dictionary<CardRegion, int>();

            // Fill the bag
            foreach (CardRegion region in randomizeRegions)
            {
                regionCountDict.Add(region, 0);
                foreach (Card c in region.Cards)
                {
                    // Only cards this player does not know are shuffled; known cards stay in their
                    // hands.
                    if (!knownCards.Contains(c))
                    {
                        bag.Add(c);
                        // Each hand keeps the same number of unknown cards, so hand sizes stay the
                        // same after the shuffle.
                        regionCountDict[region] += 1;
                    }
                }
            }

            // Shuffle
            bag.Shuffle();

            // Distribute the cards over the regions.
            foreach (KeyValuePair<CardRegion, int> pair in regionCountDict)
            {
                for (int i = 0; i < pair.Value; i++)
                {
                    // After the shuffle the bag is dealt out exactly, so it ends empty.
                    bag.PopBack().Region = pair.Key;
                }
            }
        }
    }
}
