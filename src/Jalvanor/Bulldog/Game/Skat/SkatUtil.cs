using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject;

namespace JalvaNor.Bulldog.Game.Skat
{
    public class SkatUtil
    {
        private ClassicCardGameManager _ccgManager;

        public const string GRAND = "GRAND";

        private string _suit;

        private bool _hand;

        private bool _open;

        private bool _schneiderDeclared;

        private bool _schwarzDeclared;

        private int _bidValue;

        /// <summary>
        /// Legal bid values in ascending order. Index 0 holds 0 as the "no bid yet" value, which is
        /// why LowerBidValuePossible compares against index 1 (18) as the smallest real bid.
        /// NextBidValue and PreviousBidValue rely on this ascending order.
        /// </summary>
        private List<int> _possibleBidValues = new List<int>() { 0, 18, 20, 22, 23, 24, 27, 30, 33, 35, 36, 40, 44, 45, 46, 48, 50, 54, 55, 59, 60, 63, 66, 70, 72, 77, 80, 81, 84, 88, 90, 96, 99, 100, 108, 110, 117, 120, 121, 126, 130, 132, 135, 140, 143, 144, 150, 153, 154, 156, 160, 162, 165, 168, 170, 176, 180, 187, 192, 198, 204, 216, 240, 264 };

        /// <summary>
        /// Base value per trump choice, keyed by the suit's ToString() or GRAND. Null has no entry,
        /// so any lookup with NONE would throw.
        /// </summary>
        private IDictionary<string, int> baseValues = new Dictionary<string, int>();

        private List<int> _rankSortIndex;

        private List<SUIT> _suitSortIndex;

        /// <summary>
        /// Rank order inside a suit for suit and grand games, highest first: 11 (jack), 1 (ace),
        /// 10, 13, 12, 9, 8, 7. A lower index means a higher card in every comparison below.
        /// </summary>
        private List<int> _rankSortIndexSuit = new List<int>() { 11, 1, 10, 13, 12, 9, 8, 7 };

        /// <summary>
        /// Rank order for null games, highest first: ace, king, queen, jack, ten, then 9, 8, 7. The
        /// ten and jack drop to their natural places because null has no trumps.
        /// </summary>
        private List<int> _rankSortIndexNull = new List<int>() { 1, 13, 12, 11, 10, 9, 8, 7 };

        /// <summary>
        /// Jack order, highest first. It also serves as the default suit order, and
        /// AmountOfMatadors expects the jack at index i of a sorted hand to be this list's entry i.
        /// </summary>
        private List<SUIT> _suitJackSortIndex = new List<SUIT>() { SUIT.CLUBS, SUIT.SPADES, SUIT.HEARTS, SUIT.DIAMONDS };

        private SkatGameState _gameState;

        private CobraPlayer _lastTrickWinningPlayer;

        private CobraPlayer _declarer;

        private int _amountOfMatadors;

        private bool _setGameSucceeded;

        /// <summary>
        /// Bidding time left per player. It is filled once from the players in the room at
        /// construction, so later seats must be carried over through ReplacePlayer.
        /// </summary>
        private Dictionary<CobraPlayer, float> timeDictionary;

        public SkatUtil(ClassicCardGameManager ccgManager, float time)
        {
            this._ccgManager = ccgManager;
            this.timeDictionary = new Dictionary<CobraPlayer, float>();
            foreach (CobraPlayer player in GameManager.Singleton.CurrentRoom.Players)
            {
                this.timeDictionary.Add(player, time);
            }
            baseValues.Add(SUIT.DIAMONDS.ToString(), 9);
            baseValues.Add(SUIT.HEARTS.ToString(), 10);
            baseValues.Add(SUIT.SPADES.ToString(), 11);
            baseValues.Add(SUIT.CLUBS.ToString(), 12);
            baseValues.Add(SkatUtil.GRAND, 24);
            // Copied so that SetGame can move the trump suit to the front without changing the
            // jack order it was taken from.
            this._suitSortIndex = new List<JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT>(this._suitJackSortIndex);
            this._rankSortIndex = this._rankSortIndexSuit;
            this._gameState = new SkatGameState();
        }

        public int BidValue
        {
            get
            {
                return this._bidValue;
            }
            set
            {
                // Only values in the legal list are accepted, so 0 remains valid and resets the
                // bid.
                if (!this._possibleBidValues.Contains(value))
                {
                    throw new ArgumentException("The bid you entered isn't possible");
                }
                this._bidValue = value;
            }
        }

        public List<int> RankSortIndex
        {
            get
            {
                return this._rankSortIndex;
            }
        }

        public List<SUIT> SuitSortIndex
        {
            get
            {
                return this._suitSortIndex;
            }
        }

        public List<SUIT> SuitJackSortIndex
        {
            get
            {
                return this._suitJackSortIndex;
            }
        }

        public string Suit
        {
            get
            {
                return this._suit;
            }
        }

        public CobraPlayer Declarer
        {
            get
            {
                return this._declarer;
            }
        }

        /// <summary>
        /// The skat counts as taken whenever _hand is false, and that is also true before TakeSkat
        /// or DontTakeSkat has been called.
        /// </summary>
        public bool IsSkatGame
        {
            get
            {
                return !this._hand;
            }
        }

        public bool IsSchwarz
        {
            get
            {
                return this._schwarzDeclared;
            }
        }

        public CobraPlayer LastTrickWinningPlayer
        {
            get
            {
                return this._lastTrickWinningPlayer;
            }
        }


        public int CountOfMatadors
        {
            get { return this._amountOfMatadors; }
            set { this._amountOfMatadors = value; }
        }

        public bool SetGameSucceeded
        {
            get
            {
                return this._setGameSucceeded;
            }
        }

        public List<int> PossibleBidValues
        {
            get
            {
                return this._possibleBidValues;
            }
        }

        /**
         * Resets what needs to be reset. Will be called when
         * table gets reset after salt.
         */
        public void Reset()
        {
            this._gameState.Reset();
            this._bidValue = 0;
            this._schneiderDeclared = false;
            this._schwarzDeclared = false;
            this._open = false;
            this._declarer = null;
            this._lastTrickWinningPlayer = null;
        }

        /**
         * Sets the game: Sets the trump suit, 
         * open, Schneider, and going Schwarz depending on the 
         * method parameters given
         */
        public void SetGame(string suit, bool open = false, bool schneider = false, bool schwarz = false)
        {
            // Assumed true first; the catch below sets it to false for any exception thrown while
            // validating.
            this._setGameSucceeded = true;
            try
            {
                if (suit == SkatUtil.GRAND ||
                    suit == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.DIAMONDS.ToString()
                    || suit == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.CLUBS.ToString()
                    || suit == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.HEARTS.ToString()
                    || suit == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.SPADES.ToString()
                )
                {
                    this._suit = suit;
                    // In a suit game the trump suit moves to the front of the suit sort order.
                    // Example: with HEARTS the order becomes HEARTS, CLUBS, SPADES, DIAMONDS.
                    // Grand keeps the jack order.
                    if (suit != SkatUtil.GRAND)
                    {
                        this._suitSortIndex.Remove(JalvaNor.Cobra.Game.Model.RegionObject.Classic.SuitHelper.SuitFromName(suit));
                        this._suitSortIndex.Insert(0, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SuitHelper.SuitFromName(suit));
                    }
                    this._rankSortIndex = _rankSortIndexSuit;
                    // Schneider, schwarz and open may only be announced in a hand game. Announcing
                    // schwarz also implies schneider, and open requires schwarz.
                    if (this._hand)
                    {
                        if (schwarz)
                        {
                            this._schwarzDeclared = schwarz;
                            this._schneiderDeclared = true;
                            if (open)
                            {
                                this._open = open;
                            }
                        }
                        else
                        {
                            if (open)
                            {
                                throw new ArgumentException("You can't go open without going schwarz");
                            }

                            if (schneider)
                            {
                                this._schneiderDeclared = schneider;
                            }
                        }
                    }
                    else
                    {
                        if (schneider || schwarz || open)
                        {
                            throw new ArgumentException("You can't go schwarz, schneider or open when you don't play hand");
                        }
                    }
                }
                else if (suit == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE.ToString())
                {
                    // A null game is only allowed if its fixed value covers the bid: open hand 59,
                    // open 46, hand 35, plain 23. These limits match the values returned by
                    // CalculateGameValue for null.
                    if (open && this._hand)
                    {
                        if (_bidValue > 59)
                        {
                            throw new ArgumentException("The bidValue is too high to go null, open and hand");
                        }
                        this._open = open;
                    }
                    else if (open)
                    {
                        if (_bidValue > 46)
                        {
                            throw new ArgumentException("The bidvalue is too high to go null and open");
                        }
                        this._open = open;
                    }
                    else if (this._hand)
                    {
                        if (_bidValue > 35)
                        {
                            throw new ArgumentException("The bidvalue is too high to go null and hand");
                        }
                    }
                    else
                    {
                        if (_bidValue > 23)
                        {
                            throw new ArgumentException("The bidvalue is too high to go null");
                        }
                    }
                    // Null uses the null rank order; IsTrumpCard returns false for every card once
                    // the suit is NONE.
                    this._suit = suit;
                    this._rankSortIndex = _rankSortIndexNull;
                    if (schwarz || schneider)
                    {
                        throw new ArgumentException("You can't go for schwarz or schneider when you play Null");
                    }
                }
                else
                {
                    throw new ArgumentException("the suit you gave as argument is invalid");
                }
            }
            catch (Exception e)
            {
                this._setGameSucceeded = false;
                // Rethrowing with "throw e" resets the stack trace to this line.
                throw e;
            }
        }


        /**
         * Calculates the gameValue given the cards in hand and 
         * the declaration (suit, hand, schneider, schwarz, open)
         * 
         * in: cardsInHand: the cards in the hand of the declarer 
         * in: suit: the trump suit set by the declarer
         * in: open: if the gamemode is open
         * in: schneider: if schneider is declared
         * in: schwarz: if schwarz is declared
         * in: hand: if the gamemode is played hand
         * out: the gameValue that these cards would run as a game of skat
         */
        public int CalculateGameValue(List<IRegionObject> cardsInHand, string suit, bool open, bool schneider, bool schwarz, bool hand)
        {
            int gameValue;
            int amountOfMultipliers = 1;
            if (suit != SUIT.NONE.ToString())
            {
                gameValue = this.baseValues[suit];
                amountOfMultipliers += this.AmountOfMatadors(cardsInHand);
                if (hand)
                {
                    amountOfMultipliers += 1;
                }
                if (schneider)
                {
                    amountOfMultipliers += 2;
                }
                if (schwarz)
                {
                    amountOfMultipliers += 2;
                }
                if (open)
                {
                    amountOfMultipliers += 1;
                }
                return gameValue * amountOfMultipliers;
            }

            // SUIT.NONE
            if (open && hand != false)
            {
                gameValue = 59;
            }
            else if (hand)
            {
                gameValue = 35;
            }
            else if (open)
            {
                gameValue = 46;
            }
            else
            {
                gameValue = 23;
            }

            return gameValue;


        }

        /**
         * Calculate the values the games that already passed in the game
         * would have if the rest of the game were considered as a game of skat. Used
         * to decicde when lost and takeSkat / popUp. 
         * 
         * Does NOT consider failed announcements. 
         * 
         * in: amountOfMatadors: 0 if suit: NULL else Matadors in skat or in the trumps  
         * in: valueOfTricks: the card-values of the cards in the tricks the player has gotten (NOT INCLUDE SKAT)
         * in: amountOfTricks: the amount of tricks the player has won until now
         * out: the gameValue as described above
         */
        public int CalculateGameValue(int amountOfMatadors, int valueOfTricks, int amountOfTricks)
        {
            int gameValue;
            bool losing = false;
            int amountOfMultiplicators = 1;
            if (this._suit != SUIT.NONE.ToString())
            {
                // The declarer needs at least 61 of the 120 card points, so 60 or fewer loses.
                if (valueOfTricks <= 60)
                {
                    losing = true;
                }
                gameValue = this.baseValues[this._suit];
                amountOfMultiplicators += amountOfMatadors;
                if (this._hand)
                {
                    amountOfMultiplicators += 1;
                }
                if (this._schneiderDeclared)
                {
                    amountOfMultiplicators += 1;
                    if (valueOfTricks < 90)
                    {
                        losing = true;
                    }
                } if (valueOfTricks >= 90)
                {
                    amountOfMultiplicators += 1;
                }
                else if (valueOfTricks <= 30)
                {
                    amountOfMultiplicators += 1;
                }
                if (this._schwarzDeclared)
                {
                    amountOfMultiplicators += 1;
                    if (amountOfTricks < 10)
                    {
                        losing = true;
                    }
                }
                if (amountOfTricks == 10)
                {
                    amountOfMultiplicators += 1;
                }
                else if (amountOfTricks == 0)
                {
                    amountOfMultiplicators += 1;
                }
                if (this._open)
                {
                    amountOfMultiplicators += 1;
                }
                if (losing)
                {
                    amountOfMultiplicators = amountOfMultiplicators * (-2);
                    return (gameValue * amountOfMultiplicators);
                }


                // Overbid case: if the game value is below the bid, the multiplier is raised to
                // the smallest multiple of the base that reaches the bid, and the game counts as
                // lost. Example: base 10 × 2 = 20 against a bid of 23 raises the multiplier to 3
                // and gives 10 × 3 × −2 = −60.
                if ((gameValue * amountOfMultiplicators) < this._bidValue)
                {
                    losing = true;
                    while ((gameValue * amountOfMultiplicators) < this._bidValue)
                    {
                        amountOfMultiplicators++;
                    }
                }
                if (losing)
                {
                    amountOfMultiplicators = amountOfMultiplicators * (-2);
                    return (gameValue * amountOfMultiplicators);
                }
                return (gameValue * amountOfMultiplicators);
            }

            // this._suit == NONE
            if (this._open && this._hand)
            {
                gameValue = 59;
            }
            else if (this._hand)
            {
                gameValue = 35;
            }
            else if (this._open)
            {
                gameValue = 46;
            }
            else
            {
                gameValue = 23;
            }

            // A null game is won only if the declarer has taken no trick; otherwise it scores
            // minus twice the fixed value.
            if (amountOfTricks == 0)
            {
                return gameValue;
            }
            else
            {
                return -2 * gameValue;
            }
        }


        /**
         * Calculates the game value up to now given the tricks and the cards in 
         * skat
         * 
         * in: trickedCards the values the players tricks had
         * in: skatCards as described above (NULL if  not _hand)
         * out: the value of the game up to now
         */
        public int CalculateGameValue(List<IRegionObject> trickedCards, List<IRegionObject> skatCards)
        {
            int amountOfTricks = trickedCards.Count / 3;
            int valueOfTricks = 0;
            foreach (IRegionObject card in trickedCards)
            {
                valueOfTricks += card.GetData().Value;
            }
            if (skatCards != null)
            {
                foreach (IRegionObject card in skatCards)
                {
                    valueOfTricks += card.GetData().Value;
                }
            }
            return this.CalculateGameValue(this._amountOfMatadors, valueOfTricks, amountOfTricks);
        }

        /**
         * Counts the matadors this player has given the trump suit that was defined
         * in the SetGame method and returns it.
         * 
         * in: cards: the cards of the player
         * out: the number of matadors the player has given the trump suit
         */
        public int AmountOfMatadors(List<IRegionObject> cards)
        {

            // Copied so that sorting does not reorder the caller's list.
            cards = new List<IRegionObject>(cards);
            int amountOfMatadors = 0;
            if (this._suit == JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT.NONE.ToString())
            {
                return 0;
            }

            cards.Sort(delegate(IRegionObject x, IRegionObject y)
            {
                return IsHigherCardForSort(y, x);
            });

            bool allTrumps = false;
            // After a descending sort the highest card is first, so the club jack can only be at
            // index 0.
            if (((ClassicCard)cards[0].GetData()).Rank == 11 && ((ClassicCard)cards[0].GetData()).Suit == SUIT.CLUBS)
            {
                amountOfMatadors++;
                allTrumps = true;
                for (int i = 1; i < cards.Count; i++)
                {
                    if (this.IsTrumpCard(cards[i]))
                    {
                        // Positions 1 to 3 must be the spade, heart and diamond jacks in jack
                        // order. From position 4, the sequence continues with the trump suit
                        // ranks, skipping the jack entry at index 0 (rankIndex = i − 3). Setting i
                        // to Count ends the loop on the first gap.
                        if (i < 4)
                        {

                            if (((ClassicCard)cards[i].GetData()).Rank == 11 && ((ClassicCard)cards[i].GetData()).Suit.Equals(this._suitJackSortIndex[i]))
                            {
                                amountOfMatadors++;
                            }
                            else
                            {
                                i = cards.Count;
                            }
                        }
                        else
                        {
                            int rankIndex = i - 3;
                            if (((ClassicCard)cards[i].GetData()).Rank == this._rankSortIndex[rankIndex])
                            {
                                amountOfMatadors++;
                            }
                            else
                            {
                                i = cards.Count;
                            }
                        }
                    }
                    else
                    {
                        i = cards.Count;
                    }
                }
            }
            if (!allTrumps)
            {
                amountOfMatadors++;
                bool isAMatador = false;
                IRegionObject highestCard = cards[0];
                if (!this.IsTrumpCard(highestCard))
                {
                    isAMatador = true;
                    if (this._suit == SkatUtil.GRAND)
                    {
                        amountOfMatadors = 4;
                    }
                    else
                    {
                        amountOfMatadors = 11;
                    }
                }
                // Walks down the full trump order one step at a time: positions 1 to 3 are the
                // remaining jacks, then the suit ranks. Each missing trump above the highest held
                // one adds a matador, and the walk stops at that card or once the rank order runs
                // out.
                int subtracter = 1;
                SUIT highestCardSuit = ((ClassicCard)highestCard.GetData()).Suit;
                int rank = ((ClassicCard)highestCard.GetData()).Rank;
                while (!isAMatador)
                {
                    if (subtracter < 4)
                    {
                        if (rank == 11)
                        {
                            if (highestCardSuit == this._suitJackSortIndex[subtracter])
                            {
                                isAMatador = true;
                            }
                            else
                            {
                                amountOfMatadors++;
                            }
                        }
                        else
                        {
                            amountOfMatadors++;
                        }
                    }
                    else
                    {
                        int rankIndex = subtracter - 3;
                        if (rankIndex == this._rankSortIndex.Count)
                        {
                            isAMatador = true;
                        }
                        else if (rank == this._rankSortIndex.ElementAt(rankIndex))
                        {
                            isAMatador = true;
                        }
                        else
                        {
                            amountOfMatadors++;
                        }
                    }
                    subtracter++;
                }
            }
            return amountOfMatadors;
        }

        /**
         * Have a look at IsHigherCard for detailed explanations.
         * 
         **/
        public int IsHigherCardForSort(IRegionObject firstCard, IRegionObject secondCard)
        {
            if (this.IsTrumpCard(firstCard) && this.IsTrumpCard(secondCard))
            {
                if (((ClassicCard)firstCard.GetData()).Rank == 11 && ((ClassicCard)secondCard.GetData()).Rank == 11)
                {
                    if (this._suitJackSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Suit) < this._suitJackSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Suit))
                    {
                        return 1;
                    }
                    else if (this._suitJackSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Suit) > this._suitJackSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Suit))
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    // Only one of the two trumps is a jack here. Because 11 is at index 0 of the
                    // suit rank order, the jack still comes out higher.
                    if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) < this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                    {
                        return 1;
                    }
                    else if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) > this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            else if (this.IsTrumpCard(firstCard))
            {
                return 1;
            }
            else if (this.IsTrumpCard(secondCard))
            {
                return -1;
            }
            #region IF_NO_TRUMP
            if (this._suitSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Suit) < this._suitSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Suit))
            {
                return 1;
            }
            else if (this._suitSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Suit) > this._suitSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Suit))
            {
                return -1;
            }
            else
            {
                if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) < this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                {
                    return 1;
                }
                else if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) > this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
            #endregion
        }

        /**
         * Evaluates if firstCard is higher than second card. returns 1
         * if this were the case, returns 0 if both cards were the same, any other
         * case returns -1. This method is important to evaluate who won a trick, 
         * there for it is important to know that:
         * 
         * 1. Trump cards are higher than any normal card if not of the suit of the highest card on the Table
         * 2. cards of the suit of the highest card on the table are higher than all other normal cards
         * 3. all trumps are higher than any normal card
         * 
         */
        public int IsHigherCard(IRegionObject firstCard, IRegionObject secondCard)
        {
            if (this.IsTrumpCard(firstCard) && this.IsTrumpCard(secondCard))
            {
                if (((ClassicCard)firstCard.GetData()).Rank == 11 && ((ClassicCard)secondCard.GetData()).Rank == 11)
                {
                    if (this._suitJackSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Suit) < this._suitJackSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Suit))
                    {
                        return 1;
                    }
                    else if (this._suitJackSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Suit) > this._suitJackSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Suit))
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
                else
                {
                    if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) < this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                    {
                        return 1;
                    }
                    else if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) > this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                    {
                        return -1;
                    }
                    else
                    {
                        return 0;
                    }
                }
            }
            else if (this.IsTrumpCard(firstCard))
            {
                return 1;
            }
            else if (this.IsTrumpCard(secondCard))
            {
                return -1;
            }
            else if (((ClassicCard)firstCard.GetData()).Suit != ((ClassicCard)secondCard.GetData()).Suit)
            {
                return 1;
            }
            else
            {
                if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) < this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                {
                    return 1;
                }
                else if (this._rankSortIndex.IndexOf(((ClassicCard)firstCard.GetData()).Rank) > this._rankSortIndex.IndexOf(((ClassicCard)secondCard.GetData()).Rank))
                {
                    return -1;
                }
                else
                {
                    return 0;
                }
            }
        }

        /**
         * Returns true if the card is a trump card existing of jack and the 
         * trump suit. Does NOT work for suit NULL. In that case Always returns
         * false. 
         */
        public bool IsTrumpCard(IRegionObject card)
        {
            if (this._suit == SUIT.NONE.ToString())
            {
                return false;
            }
            // Every jack is trump in suit and grand games. In grand the suit name never matches a
            // card suit, so only jacks are trump.
            if (((ClassicCard)card.GetData()).Rank == 11)
            {
                return true;
            }
            return this._suit == ((ClassicCard)card.GetData()).Suit.ToString();
        }

        /**
         * computes the winning player of the trick with the cards the viewCards 
         * contains. viewCards has to contain a minimum of one card 
         * and may contain up to three cards.
         * 
         * in: vCards: the cards to evaluate
         * out: returns the winning player of the trick evaluated. 
         */
        public CobraPlayer GetTrickWinningPlayer(List<IRegionObject> vCards)
        {
            List<IRegionObject> cards = new List<IRegionObject>(vCards);
            IRegionObject highestCard = cards[0];
            if (this.ContainsTrumpCard(cards))
            {
                this.SortDescending(cards);
                this.Log("winning card is trump card is: " + CombinationUtil.CardToString(cards[0]) + " of: " + cards[0].GetOwner());
                this._lastTrickWinningPlayer = cards[0].GetOwner();
                return cards[0].GetOwner();
            }
            for (int i = 1; i < cards.Count; i++)
            {
                // A lower index in the rank order means a higher card.
                if (((ClassicCard)highestCard.GetData()).Suit == ((ClassicCard)cards[i].GetData()).Suit && this._rankSortIndex.IndexOf(((ClassicCard)highestCard.GetData()).Rank) > this._rankSortIndex.IndexOf(((ClassicCard)cards[i].GetData()).Rank))
                {
                    highestCard = cards[i];
                }
            }
            this._lastTrickWinningPlayer = highestCard.GetOwner();
            return highestCard.GetOwner();
        }


        /**
         * computes the winning card of the trick with the cards the viewCards 
         * contains. viewCards has to contain a minimum of one card 
         * and may contain up to three cards.
         * 
         * in: vCards: the cards to evaluate
         * out: returns the winning card of the trick evaluated. 
         */
        public IRegionObject GetTrickWinningCard(List<IRegionObject> vCards)
        {
            if (vCards == null || vCards.Count == 0)
            {
                return null;
            }
            List<IRegionObject> cards = new List<IRegionObject>(vCards);
            IRegionObject highestCard = cards[0];
            if (this.ContainsTrumpCard(cards))
            {
                this.SortDescending(cards);
                return cards[0];
            }
            for (int i = 1; i < cards.Count; i++)
            {
                if (((ClassicCard)highestCard.GetData()).Suit == ((ClassicCard)cards[i].GetData()).Suit && this._rankSortIndex.IndexOf(((ClassicCard)highestCard.GetData()).Rank) > this._rankSortIndex.IndexOf(((ClassicCard)cards[i].GetData()).Rank))
                {
                    highestCard = cards[i];
                }
            }
            return highestCard;
        }

        /**
         * Returns true if the cards contain a trump card, false otherwise.
         */
        public bool ContainsTrumpCard(List<IRegionObject> cards)
        {
            foreach (IRegionObject card in cards)
            {
                if (this.IsTrumpCard(card))
                {
                    return true;
                }
            }
            return false;
        }

        public void SortDescending(List<IRegionObject> cards)
        {
            cards.Sort(delegate(IRegionObject x, IRegionObject y)
            {
                return IsHigherCardForSort(y, x);
            });
        }


        /**
         * Evaluates if card would be a trick leading card on table. 
         * So if card was the only card on the table, had the rule to maintain suit, followsuit, 
         * and no determination who won the round had to be made, this is what 
         * willBeTrickLeadingCard returns
         */
        public bool WillBeTrickLeadingCard(List<IRegionObject> vTableCards, IRegionObject card)
        {
            List<IRegionObject> tableCards = new List<IRegionObject>(vTableCards);
            if (this.ContainsTrumpCard(tableCards))
            {
                if (this.IsTrumpCard(card))
                {
                    this.SortDescending(tableCards);
                    return this.IsHigherCard(card, tableCards[0]) > 0;
                }
                return false;
            }
            if (this.IsTrumpCard(card))
            {
                return true;
            }
            if (((ClassicCard)tableCards[0].GetData()).Suit == ((ClassicCard)card.GetData()).Suit)
            {
                for (int i = 0; i < tableCards.Count; i++)
                {
                    // Any card of the same suit already on the table that ranks higher means this
                    // card would not take the lead.
                    if (((ClassicCard)tableCards[i].GetData()).Suit == ((ClassicCard)card.GetData()).Suit && this._rankSortIndex.IndexOf(((ClassicCard)tableCards[i].GetData()).Rank) < this._rankSortIndex.IndexOf(((ClassicCard)card.GetData()).Rank))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }


        /**
         * evaluates which cards can be played by the player given the cards on table
         * and his cards in his hand. 
         * 
         * in: tableCards the cards in region table
         * in: vHandCards the cards in the region hand of the player playing
         * out: a list of the playable cards
         */
        public List<IRegionObject> GetPlayableCards(List<IRegionObject> tableCards, List<IRegionObject> vHandCards)
        {
            List<IRegionObject> handCards = new List<IRegionObject>(vHandCards);
            List<IRegionObject> playableCards = new List<IRegionObject>();
            if (tableCards.Count == 0)
            {
                return handCards;
            }
            IRegionObject firstCard = tableCards[0];
            if (!this.IsTrumpCard(tableCards[0]))
            {
                foreach (IRegionObject card in handCards)
                {
                    if (((ClassicCard)card.GetData()).Suit == ((ClassicCard)firstCard.GetData()).Suit && !this.IsTrumpCard(card))
                    {
                        playableCards.Add(card);
                    }
                }
            }
            else
            {
                foreach (IRegionObject card in handCards)
                {
                    if (this.IsTrumpCard(card))
                    {
                        playableCards.Add(card);
                    }
                }
            }
            if (playableCards.Count == 0)
            {
                playableCards = handCards;
            }
            return playableCards;
        }


        /**
         * Tests if the two cards are the same suit. Jacks count as trump and are therefor the same
         * suit as all other trump cards and not as normal cards of the same suit as they are suppose to be.
         */
        public bool IsSameSuit(IRegionObject firstCard, IRegionObject secondCard)
        {
            if (this.IsTrumpCard(firstCard))
            {
                return this.IsTrumpCard(secondCard);
            }
            else if (this.IsTrumpCard(secondCard))
            {
                return false;
            }
            else
            {
                return ((ClassicCard)firstCard.GetData()).Suit == ((ClassicCard)secondCard.GetData()).Suit;
            }
        }

        /**
         * some methods to manipulate the gameState: if a round starts or is finished. 
         * StartBidding() sets everyone in his default state: i.e. not bidded not passed, 
         * if a new round of calling has begun
         */
        public void StartBidding()
        {
            this._gameState.StartBidding();
            this._gameState.SetForeHandState(false, false);
            this._gameState.SetMiddleHandState(false, false);
            this._gameState.SetRearHandState(false, false);
        }

        public bool BiddingHasBegun
        {
            get
            {
                return this._gameState.BiddingHasBegun;
            }
        }

        public bool SkatBeingTaken
        {
            get
            {
                return this._gameState.SkatBeingTaken;
            }
        }

        public void StartPlaying()
        {
            this._gameState.StartPlaying();
        }

        public bool PlayHasBegun
        {
            get
            {
                return this._gameState.PlayHasBegun;
            }
        }

        public void ChangeDealer(CobraPlayer player)
        {
            this._gameState.ChangeDealer(player);
        }

        /**
         * Returns which player has the turn.
         * 
         * if Play has begun it is the winner of one trick. Otherwise in bidding round
         * it is the first calling not having passed and before the other players in the
         * list.
         */
        public CobraPlayer GetNextPlayer()
        {
            if (this.PlayHasBegun)
            {
                List<IRegionObject> cardsInTable = this._ccgManager.GetRegion("table").GetRegionObjectList();
                if (cardsInTable.Count == 0) // Its previously won trick again. 
                {
                    if (this._lastTrickWinningPlayer != null)
                    {
                        return this._lastTrickWinningPlayer;
                    }
                    else
                    {
                        return this._gameState.ForeHand;
                    }
                }
                else if (cardsInTable.Count == 3)
                {
                    if (this._lastTrickWinningPlayer != null)
                    {
                        return this._lastTrickWinningPlayer;
                    }
                    else
                    {
                        return this._gameState.ForeHand;
                    }
                }
                else
                {
                    // The seat index wraps around the room. Example: with 3 players, the seat
                    // after index 2 is 0.
                    int lastCardInTableIndex = GameManager.Singleton.CurrentRoom.Players.IndexOf(cardsInTable.LastOrDefault().GetOwner());
                    int nextPlayerIndex = (lastCardInTableIndex + 1) % GameManager.Singleton.CurrentRoom.Players.Count;
                    return GameManager.Singleton.CurrentRoom.Players[nextPlayerIndex];
                }
            }
            else // no play has begun. Therefor it is the bidding round, and forehand starts
            {
                if (!this._gameState.ForeHandPassed && !this._gameState.ForeHandBidded)
                {
                    return this._gameState.ForeHand;
                }
                else if (!this._gameState.MiddleHandPassed && !this._gameState.MiddleHandBidded)
                {
                    return this._gameState.MiddleHand;
                }
                return this._gameState.RearHand;
            }
        }

 

        /**
         * Method to find out if bidValue is above or lower than the bidValue presently overbid 
         * and if there are other values above it possible
         */
        public bool LowerBidValuePossible(int bidValue)
        {
            // The current bid and 18 both act as floors, so a value at or below either of them has
            // no lower step.
            return bidValue > this._bidValue && bidValue > this._possibleBidValues[1];
        }

        /// <summary>
        /// 264 is the last legal bid, so nothing lies above it.
        /// </summary>
        public bool HigherBidValuePossible(int bidValue)
        {
            return bidValue < this._possibleBidValues[this._possibleBidValues.Count - 1];
        }

        /**
         * Returns the next higher / lower bidValue after the one given. 
         * 
         * Useful. 
         **/
        public int NextBidValue(int bidValue)
        {
            if (this.HigherBidValuePossible(bidValue) && this._possibleBidValues.Contains(bidValue))
            {
                return this._possibleBidValues[this._possibleBidValues.IndexOf(bidValue) + 1];
            }
            else
            {
                return 0;
            }
        }

        public int PreviousBidValue(int bidValue)
        {
            if (this.LowerBidValuePossible(bidValue) && this._possibleBidValues.Contains(bidValue))
            {
                return this._possibleBidValues[this._possibleBidValues.IndexOf(bidValue) - 1];
            }
            else
            {
                return 0;
            }
        }

        /**
         * Passes the round for the particular player argument given
         */
        public void Pass(CobraPlayer player)
        {
            string role = this._gameState.GetRole(player);
            if (null != role)
            {
                switch (role)
                {
                    case "ForeHand":
                        this._gameState.SetForeHandState(false, true);
                        break;
                    case "MiddleHand":
                        this._gameState.SetMiddleHandState(false, true);
                        break;
                    case "RearHand":
                        this._gameState.SetRearHandState(false, true);
                        break;
                }
            }
        }

        /**
         * bids the particular value argument given by the particular player argument given
         * 
         * in: bidValue the value of the bid
         * in: player the calling player. 
         */
        public void Bid(CobraPlayer player, int bidValue)
        {
            this.BidValue = bidValue;
            this._declarer = player;
            string role = this._gameState.GetRole(player);
            if (null != role)
            {
                switch (role)
                {
                    case "ForeHand":
                        this._gameState.SetForeHandState(true, false);
                        this._gameState.SetMiddleHandState(false, this._gameState.MiddleHandPassed);
                        this._gameState.SetRearHandState(false, this._gameState.RearHandPassed);
                        break;
                    case "MiddleHand":
                        this._gameState.SetForeHandState(false, this._gameState.ForeHandPassed);
                        this._gameState.SetMiddleHandState(true, false);
                        this._gameState.SetRearHandState(false, this._gameState.RearHandPassed);
                        break;
                    case "RearHand":
                        this._gameState.SetForeHandState(false, this._gameState.ForeHandPassed);
                        this._gameState.SetMiddleHandState(false, this._gameState.MiddleHandPassed);
                        this._gameState.SetRearHandState(true, false);
                        break;
                }
            }
        }

        /**
         * returns if all three players passed. returns NO if forehand has not passed yet.
         * returns true if all players passed
         * returns false if one player did not pass yet.
         */
        public bool AllPlayerPassed()
        {
            if (this._gameState.ForeHandPassed && this._gameState.MiddleHandPassed && this._gameState.RearHandPassed)
            {
                return true;
            }
            return false;
        }

        /**
         * [Follows the overbidding of the other player who has bid last
         * and therefor sets the next player as the player now bidding
         * 
         * in: player, the player now bidding the value given by the other player
         * that bid last
         **/
        public void Follow(CobraPlayer player)
        {
            this._declarer = player;
            string role = this._gameState.GetRole(player);
            if (null != role)
            {
                switch (role)
                {
                    case "ForeHand":
                        this._gameState.SetForeHandState(true, false);
                        this._gameState.SetMiddleHandState(false, this._gameState.MiddleHandPassed);
                        this._gameState.SetRearHandState(false, this._gameState.RearHandPassed);
                        break;
                    case "MiddleHand":
                        this._gameState.SetForeHandState(false, this._gameState.ForeHandPassed);
                        this._gameState.SetMiddleHandState(true, false);
                        this._gameState.SetRearHandState(false, this._gameState.RearHandPassed);
                        break;
                    case "RearHand":
                        this._gameState.SetForeHandState(false, this._gameState.ForeHandPassed);
                        this._gameState.SetMiddleHandState(false, this._gameState.MiddleHandPassed);
                        this._gameState.SetRearHandState(true, false);
                        break;
                }
            }
        }

        /**
         * Evaluates if the bidround has been won by the 
         * player who last has bidded and has not been overbidded.
         * out: true if the round is won, false otherwise
         */
        public bool BidroundWon()
        {
            if (this._declarer == null)
            {
                return false;
            }
            else if (this._gameState.ForeHandBidded)
            {
                return this._gameState.MiddleHandPassed && this._gameState.RearHandPassed;
            }
            else if (this._gameState.MiddleHandBidded)
            {
                return this._gameState.ForeHandPassed && this._gameState.RearHandPassed;
            }
            else if (!this._gameState.RearHandPassed)
            {
                return this._gameState.ForeHandPassed && this._gameState.MiddleHandPassed;
            }
            return false;
        }

        /**
         * Method that needs to be called when the declaring player wants to take the skat
         */
        public void TakeSkat(CobraPlayer player)
        {
            if (this.IsDeclarer(player))
            {
                this._gameState.StartTakingSkat();
                this._hand = false;
            }
            else
            {
                throw new ArgumentException("player who wants to take skat is not the declarer");
            }
        }

        /**
         * Method that needs to be called when the declaring player does not want to take the skat
         */
        public void DontTakeSkat(CobraPlayer player)
        {
            if (this.IsDeclarer(player))
            {
                this._hand = true;
            }
            else
            {
                throw new ArgumentException("player who doesnt want to take skat is not the declarer");
            }
        }

        /**
         * Returns the remaining time to bid
         * in: player the player who needs to bid right now
         * out: the remaining time player has to bid
         */
        public float GetTimeToBidForPlayer(CobraPlayer player)
        {
            float timeLeft = this.timeDictionary[player];
            if(timeLeft > 6)
            {
                this.timeDictionary[player] = timeLeft - 2;
            }
            return timeLeft;
        }

        /** 
         * Returns if the player given as the argument is the declarer
         */
        public bool IsDeclarer(CobraPlayer player)
        {
            if (this._declarer == null)
            {
                return false;
            }
            // Players are compared by Id rather than by reference, while ReplacePlayer compares by
            // reference.
            return player.Id() == this._declarer.Id();
        }

        /**
         * replaces an old PLayer with a new player
         * in: oldPlayer the old player
         * in: newPlayer the replacing player
         */
        public void ReplacePlayer(CobraPlayer oldPlayer, CobraPlayer newPlayer)
        {
            this.Log("ReplacePlayer");
            if (this._declarer == oldPlayer)
            {
                this._declarer = newPlayer;
            }
            if (this._lastTrickWinningPlayer == oldPlayer)
            {
                this._lastTrickWinningPlayer = newPlayer;
            }
            this._gameState.ReplacePlayer(oldPlayer, newPlayer);
            if (this.timeDictionary.ContainsKey(oldPlayer))
            {
                float time2 = this.timeDictionary[oldPlayer];
                this.timeDictionary.Remove(oldPlayer);
                this.timeDictionary.Add(newPlayer, time2);
            }
        }

        private void Log(string message)
        {
            bool doLog = true;
            if (doLog)
            {
                DebugConsole.Log(message + " : " + DateTime.Now);
            }
        }
    }
}
