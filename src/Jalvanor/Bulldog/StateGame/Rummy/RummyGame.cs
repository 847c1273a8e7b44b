using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;


namespace JalvaNor.Bulldog.StateGame.Rummy
{
    /// <summary>
    /// Rummy rules over the shared card model; every card's Data is cast to ClassicCard, so a card
    /// with other data throws InvalidCastException.
    /// </summary>
    public class RummyGame : BaseGame
    {
        /// <summary>
        /// Creates a new RummyGame instance.
        /// </summary>
        public RummyGame()
        {
        }

        /// <summary>
        /// Creates a clone of the given RummyGame instance.
        /// </summary>
        /// <param name="game"></param>
        public RummyGame(RummyGame game)
            : base(game)
        {
            // Only the rummy-specific state is copied here; the base constructor handles the rest.
            LastDrawnDiscardCard = game.LastDrawnDiscardCard;
            LastMeldPlayer = game.LastMeldPlayer;
            StockResets = game.StockResets;
        }

        /// <summary>
        /// The type that should be filled to parse the cards.
        /// Cobra's ClassicCard will be returned most of the time.
        /// </summary>
        public override Type CardDataType
        {
            get
            {
                // Rank, Suit and InternalValue are read through casts to ClassicCard throughout
                // this class, so parsing must fill this type.
                return typeof(ClassicCard);
            }
        }

        #region Public Properties

        /// <summary>
        /// The Card last drawn from the discard pile.
        /// </summary>
        public Card LastDrawnDiscardCard { get; set; }

        /// <summary>
        /// The player that last melded cards.
        /// </summary>
        public GamePlayer LastMeldPlayer { get; set; }

        /// <summary>
        /// Indicates if the game finished.
        /// </summary>
        public bool Finished
        {
            get
            {
                // The game counts as finished as soon as any one player has emptied their hand.
                foreach (GamePlayer player in Players)
                {
                    if (GetRegion("hand", player).CardCount == 0)
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// The table region.
        /// </summary>
        public CardRegion Table
        {
            get
            {
                return GetRegion("table");
            }
        }

        /// <summary>
        /// How many times the stock pile got refilled from the discard pile.
        /// </summary>
        public int StockResets
        {
            get;
            set;
        }

        #endregion


        /// <summary>
        /// Create a new RummyGame instance and copy all contents of this instance to the new one.
        /// </summary>
        /// <returns></returns>
        public override CardGame Copy()
        {
            return new RummyGame(this);
        }

        /// <summary>
        /// Gets a list containing all the valid cards a player can discard.
        /// This depends on which card the player drew last from the discard pile.
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        public IList<Card> GetValidDiscardCards(GamePlayer player)
        {
            var playerRegion = GetRegion("hand", player);
            IList<Card> cardsInHand = playerRegion.Cards;

            // With one card or fewer, or no card taken from the discard pile, every card in hand
            // may be discarded.
            if (cardsInHand.Count <= 1 || LastDrawnDiscardCard == null)
                return cardsInHand;

            //Get copy to not corrupt primary list
            IList<Card> listClone = new List<Card>(cardsInHand);
            // The card just taken from the discard pile may not go straight back; only that one
            // card is removed.
            listClone.Remove(LastDrawnDiscardCard);

            return listClone;
        }

        /// <summary>
        /// Gets a list of all cards that can be laid off and the mergeable melds.
        /// The cards are outputted in two lists, the first one represents the cardList,
        /// the second one the meldList. cardList[0] can be melded to meldList[0], and so forth.
        /// </summary>
        /// <param name="player"></param>
        /// <param name="cardList"></param>
        /// <param name="regionList"></param>
        public void GetValidLayoffCards(GamePlayer player, out List<Card> cardList, out List<CardRegion> regionList)
        {
            var playerRegion = GetRegion("hand", player);
            IList<Card> cardsInHand = playerRegion.Cards;

            cardList = new List<Card>();
            regionList = new List<CardRegion>();
            // A card can appear several times in the output, once for each meld it fits, and the
            // two lists stay index-aligned.
            foreach (Card card in cardsInHand)
            {
                foreach (CardRegion region in GetMeldRegions())
                {
                    // Empty melds are skipped because Cards[0] would be out of range.
                    if (region.CardCount <= 0)
                        continue;

                    // A group accepts any card whose rank matches the group's first card.
                    if (GetMeldTypeForCardList(region.Cards) == MeldType.GROUP &&
                        ((ClassicCard)region.Cards[0].Data).Rank == ((ClassicCard)card.Data).Rank)
                    {
                        cardList.Add(card);
                        regionList.Add(region);
                    }

                    // A sequence accepts a same-suit card one below its first card or one above
                    // its last, e.g. a 3 or 7 of the suit onto 4-5-6.
                    if (GetMeldTypeForCardList(region.Cards) == MeldType.SEQUENCE &&
                        ((ClassicCard)region.Cards[0].Data).Suit == ((ClassicCard)card.Data).Suit &&
                        (((ClassicCard)card.Data).Rank == (((ClassicCard)region.Cards[0].Data).Rank - 1) || ((ClassicCard)card.Data).Rank == (((ClassicCard)region.Cards[region.Cards.Count - 1].Data).Rank + 1)))
                    {
                        cardList.Add(card);
                        regionList.Add(region);
                    }
                }
            }
        }

        /// <summary>
        /// Gets all groups of at least three cards of the same rank and all sequences
        /// of at least three consecutive cards of the same suit in the player's hand.
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        public List<List<Card>> GetValidMelds(GamePlayer player)
        {
            //Get Players hand
            var playerRegion = GetRegion("hand", player);
            // Works on a copy so the sort below leaves the hand region's order untouched.
            List<Card> handList = new List<Card>(playerRegion.Cards);

            List<List<Card>> returnList = new List<List<Card>>();

            //Get all A's
            List<Card> listOfOnes = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 1);

            //Get all 2's
            List<Card> listOfTwos = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 2);

            //Get all 3's
            List<Card> listOfThrees = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 3);

            //Get all 4's
            List<Card> listOfFours = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 4);

            //Get all 5's
            List<Card> listOfFives = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 5);

            //Get all 6's
            List<Card> listOfSixs = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 6);

            //Get all 7's
            List<Card> listOfSevens = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 7);

            //Get all 8's
            List<Card> listOfEights = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 8);

            //Get all 9's
            List<Card> listOfNines = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 9);

            //Get all 10's
            List<Card> listOfTens = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 10);

            //Get all J's
            List<Card> listOfElevens = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 11);

            //Get all Q's
            List<Card> listOfTwelves = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 12);

            //Get all K's
            List<Card> listOfThirteens = handList.FindAll(value => ((ClassicCard)value.Data).Rank == 13);


            // Every card of a rank is returned as one group, so four of a kind gives a single
            // group of four, not several groups of three.
            if (listOfOnes.Count >= 3)
                returnList.Add(listOfOnes);
            if (listOfTwos.Count >= 3)
                returnList.Add(listOfTwos);
            if (listOfThrees.Count >= 3)
                returnList.Add(listOfThrees);
            if (listOfFours.Count >= 3)
                returnList.Add(listOfFours);
            if (listOfFives.Count >= 3)
                returnList.Add(listOfFives);
            if (listOfSixs.Count >= 3)
                returnList.Add(listOfSixs);
            if (listOfSevens.Count >= 3)
                returnList.Add(listOfSevens);
            if (listOfEights.Count >= 3)
                returnList.Add(listOfEights);
            if (listOfNines.Count >= 3)
                returnList.Add(listOfNines);
            if (listOfTens.Count >= 3)
                returnList.Add(listOfTens);
            if (listOfElevens.Count >= 3)
                returnList.Add(listOfElevens);
            if (listOfTwelves.Count >= 3)
                returnList.Add(listOfTwelves);
            if (listOfThirteens.Count >= 3)
                returnList.Add(listOfThirteens);

            //Organize in heart, clover, diamond, spade

            handList.Sort((x, y) =>
            {
                // Sorting by suit order first and then by rank puts each suit's run in adjacent
                // slots, so one linear pass finds the sequences.
                if (cardSuitOrder.IndexOf(((ClassicCard)x.Data).Suit) > cardSuitOrder.IndexOf(((ClassicCard)y.Data).Suit))
                    return 1;

                if (cardSuitOrder.IndexOf(((ClassicCard)x.Data).Suit) < cardSuitOrder.IndexOf(((ClassicCard)y.Data).Suit))
                    return -1;

                if (((ClassicCard)x.Data).Rank > ((ClassicCard)y.Data).Rank)
                    return 1;

                if (((ClassicCard)x.Data).Rank < ((ClassicCard)y.Data).Rank)
                    return -1;

                return 0;
            });

            //Comb for sequences
            if (handList.Count == 0)
                return returnList;
            ClassicCard lastCard = (ClassicCard)handList[0].Data;
            List<Card> setCardlist = new List<Card> { handList[0] };
            List<Card> sequenceCardList = setCardlist;

            for (int i = 1; i < handList.Count; i++)
            {
                ClassicCard current = (ClassicCard)handList[i].Data;
                // A card extends the current run only when it has the same suit and exactly the
                // next rank; for example, 5-6-8 of hearts breaks at the 8.
                if (lastCard.Suit == current.Suit && lastCard.Rank + 1 == current.Rank)
                {
                    sequenceCardList.Add(handList[i]);
                }
                else
                {
                    // A run is only kept once it reaches three cards; shorter runs are dropped
                    // when the chain breaks.
                    if (sequenceCardList.Count >= 3)
                        returnList.Add(sequenceCardList);
                    setCardlist = new List<Card> { handList[i] };
                    sequenceCardList = setCardlist;
                }
                lastCard = current;
            }

            // The final run is never closed by a break in the loop, so it is checked here.
            if (sequenceCardList.Count >= 3)
                returnList.Add(sequenceCardList);

            return returnList;
        }

        /// <summary>
        /// Gets all regions that are currently empty.
        /// </summary>
        /// <returns></returns>
        public List<CardRegion> GetEmptyMeldRegions()
        {
            // Checks each meld region in turn and keeps only those with no cards.
            var allMelds = GetMeldRegions();
            List<CardRegion> emptyMeldList = new List<CardRegion>();

            foreach (CardRegion region in allMelds)
            {
                if (region.CardCount == 0)
                    emptyMeldList.Add(region);
            }

            return emptyMeldList;
        }

        /// <summary>
        /// Gets a list of all the regions of all melds.
        /// </summary>
        /// <returns></returns>
        public List<CardRegion> GetMeldRegions()
        {
            var result = new List<CardRegion>();
            // The order of the regions here sets the order of the melds in every result built from
            // this list.
            result.Add(GetRegion("meld-1"));
            result.Add(GetRegion("meld-2"));
            result.Add(GetRegion("meld-3"));
            result.Add(GetRegion("meld-4"));
            result.Add(GetRegion("meld-5"));
            result.Add(GetRegion("meld-6"));
            result.Add(GetRegion("meld-7"));
            result.Add(GetRegion("meld-8"));
            result.Add(GetRegion("meld-9"));

            return result;
        }

        /// <summary>
        /// Gets the MeldType for the given card list.
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public MeldType GetMeldTypeForCardList(IList<Card> list)
        {
            // A copy is made so any IList can be passed in, including a region's live card list.
            List<Card> cardList = new List<Card>(list);

            // Fewer than three cards is never a meld.
            if (cardList.Count >= 3)
            {
                // Rank is tested before suit, so a list that meets both rules is reported as
                // GROUP.
                if (cardList.FindAll(value => ((ClassicCard)value.Data).Rank == ((ClassicCard)cardList[0].Data).Rank).Count == cardList.Count)
                    return MeldType.GROUP;

                if (cardList.FindAll(value => ((ClassicCard)value.Data).Suit == ((ClassicCard)cardList[0].Data).Suit).Count == cardList.Count)
                {
                    ClassicCard lastCard = (ClassicCard)cardList[0].Data;
                    bool match = true;
                    for (int i = 1; i < cardList.Count; i++)
                    {
                        ClassicCard current = (ClassicCard)cardList[i].Data;
                        // The cards must already be in ascending order; 4-5-6 is a sequence, but
                        // 6-5-4 or 4-6-5 is NONE.
                        if (lastCard.Rank + 1 != current.Rank)
                            match = false;

                        lastCard = current;

                    }

                    // The loop does not stop at the first gap, but any single gap still rules the
                    // sequence out.
                    if (match)
                        return MeldType.SEQUENCE;
                }
            }

            return MeldType.NONE;
        }

        /// <summary>
        /// Attempt to combine all sequences into one meld.
        /// </summary>
        public void TryMergeMelds()
        {
            List<CardRegion> meldRegions = GetMeldRegions();

            // Each non-empty meld is paired with every later one; a pair is merged when the cards
            // of i followed by those of j form one sequence.
            for (int i = 0; i < meldRegions.Count; i++)
            {
                if (meldRegions[i].CardCount <= 0)
                    continue;

                for (int j = i + 1; j < meldRegions.Count; j++)
                {
                    if (meldRegions[i].CardCount <= 0)
                        continue;

                    List<Card> combinedRegionCards = new List<Card>(meldRegions[i].Cards);
                    combinedRegionCards.AddRange(meldRegions[j].Cards);
                    // Since i's cards come first, 4-5-6 and 7-8 merge but 7-8 and 4-5-6 in that
                    // order do not.
                    MeldType type = GetMeldTypeForCardList(combinedRegionCards);

                    if (type == MeldType.SEQUENCE)
                    {
                        //Swap cards from region 
                        while (meldRegions[j].CardCount > 0)
                        {
                            // Setting Region moves the first card out of meld j, so the loop stops
                            // once that meld is empty.
                            meldRegions[j].Cards.First().Region = meldRegions[i];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The order here is the suit order used by the hand sort in GetValidMelds.
        /// </summary>
        public static List<SUIT> cardSuitOrder = new List<SUIT> { SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES, SUIT.NONE };

        /// <summary>
        /// Gets the reward in points for the given player.
        /// A positive value indicates the number of points the player receives.
        /// A negative value indicates the number of points the player loses.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public override int CurrentReward(GamePlayer p)
        {
            int i = 0;
            // The player who went out scores the summed InternalValue of every other hand; anyone
            // else loses the value of their own remaining cards.
            if (GetRegion("hand", p).CardCount == 0)
            {
                foreach (GamePlayer player in Players)
                {
                    if (player == p)
                        continue;

                    foreach (Card card in GetRegion("hand", player).Cards)
                    {
                        i += ((ClassicCard)card.Data).InternalValue;
                    }
                }
            }
            else
            {
                foreach (Card card in GetRegion("hand", p).Cards)
                {
                    i += -((ClassicCard)card.Data).InternalValue;
                }
            }

            return i;
        }

        /// <summary>
        /// Gets the maximum amount of points that can be obtained in this game.
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public override int MaxReward(GamePlayer p)
        {
            // A fixed upper bound on the reward, independent of the player.
            return 340;
        }

        /// <summary>
        /// Get a list of card regions that can be randomized that belong to the given player.
        /// </summary>
        /// <param name="player"></param>
        /// <returns></returns>
        protected override List<CardRegion> GetRandomizeRegions(GamePlayer player)
        {
            List<CardRegion> toRandomize = new List<CardRegion>();
            foreach (GamePlayer p in Players)
            {
                // Only opponents' hands are reshuffled; the given player's own hand and the shared
                // regions stay as they are.
                if (p != player)
                    toRandomize.Add(GetRegion("hand", p));
            }

            return toRandomize;
        }

        /// <summary>
        /// Randomizes all cardregions from the playerView of the given player.
        /// </summary>
        /// <param name="player"></param>
        public override void Randomize(GamePlayer player)
        {
            List<CardRegion> toRandomize = GetRandomizeRegions(player);

            List<Card> knownCardsList = new List<Card>();
            Dictionary<CardRegion, int> cardCount = new Dictionary<CardRegion, int>();

            foreach (CardRegion region in toRandomize)
            {
                // Remembers how many cards each hand gives up, so each one is refilled with the
                // same number.
                cardCount.Add(region, 0);

                foreach (Card card in region.Cards)
                {
                    // Only cards not in knownCards are pooled; those stay where they are.
                    if (!knownCards.Contains(card))
                    {
                        knownCardsList.Add(card);
                        cardCount[region]++;
                    }
                }
            }

            // Pooled cards from all hands are shuffled together, so cards can move between
            // opponents while each hand keeps its size.
            knownCardsList.Shuffle();

            foreach (KeyValuePair<CardRegion, int> kvp in cardCount)
            {
                for (int i = 0; i < kvp.Value; i++)
                {
                    knownCardsList.PopBack().Region = kvp.Key;
                }
            }
        }
    }


    public class RummyDefines : GeneralDefines
    {
        /// <summary>
        /// Id for the stock pile region.
        /// </summary>
        public const string StockPileId = "stock-pile";

        /// <summary>
        /// Id for the discard pile Region.
        /// </summary>
        public const string DiscardPileId = "discard-pile";

        /// <summary>
        /// Id for the first meld region.
        /// </summary>
        public const string MeldRegionOne = "meld-1";

        /// <summary>
        /// Id for the second meld region.
        /// </summary>
        public const string MeldRegionTwo = "meld-2";

        /// <summary>
        /// Id for the third meld region.
        /// </summary>
        public const string MeldRegionThree = "meld-3";

        /// <summary>
        /// Id for the fourth meld region.
        /// </summary>
        public const string MeldRegionFour = "meld-4";

        /// <summary>
        /// Id for the fifth meld region.
        /// </summary>
        public const string MeldRegionFive = "meld-5";

        /// <summary>
        /// Id for the sixth meld region.
        /// </summary>
        public const string MeldRegionSix = "meld-6";

        /// <summary>
        /// Id for the seventh meld region.
        /// </summary>
        public const string MeldRegionSeven = "meld-7";

        /// <summary>
        /// Id for the eighth meld region.
        /// </summary>
        public const string MeldRegionEight = "meld-8";

        /// <summary>
        /// Id for the ninth meld region.
        /// </summary>
        public const string MeldRegionNine = "meld-9";
    }
}
