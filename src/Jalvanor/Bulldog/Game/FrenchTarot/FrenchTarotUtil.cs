using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Manager.Classic;

namespace JalvaNor.Bulldog.Game.FrenchTarot
{
    public class FrenchTarotUtil
    {
        #region public methods

        /**  
	 * Calculate which cards are possible to play
	 * 
	 * @param trump the trump suit
	 * @return all cards that are possible to play
	 * */
        public static List<IRegionObject> GetPossibleCardsToPlay(ClassicCardGameManager _ccgManager, SUIT trump, CobraPlayer player, List<IRegionObject> tableCards)
        {
            return GetValidCards(_ccgManager, trump, player, tableCards, null);
        }
        #endregion

        #region private static methods
        /**
        * Private method to calculate which cards are possible to play
        * 
        * @param cardToCheck non-null object if it's a possible card that is about to be played
        * */
        private static List<IRegionObject> GetValidCards(ClassicCardGameManager _ccgManager, SUIT trumpSuit, CobraPlayer player, List<IRegionObject> originalTableCards, IRegionObject cardToCheck)
        {

            // The returned value
            List<IRegionObject> validCards = new List<IRegionObject>();
            // All cards in the player's hand, at its board position
            List<IRegionObject> cardList = new List<IRegionObject>();

            List<IRegionObject> tableCards = new List<IRegionObject>();

            foreach (IRegionObject iRO in _ccgManager.GetRegion(player, "hand").GetRegionObjectList())
            {
                cardList.Add(iRO);
            }

            // if we want to check a card that is not in the players hand, yet
            if (cardToCheck != null && !cardList.Contains(cardToCheck))
            {
                cardList.Add(cardToCheck);
            }



            foreach (IRegionObject iRO in originalTableCards)
            {
                // if the card that we gonna test is in the cardsontable list, we need to skip it, i know it's a bit weird, but it works!
                if (cardToCheck == null || iRO.GetData().Id != cardToCheck.GetData().Id)
                {
                    tableCards.Add(iRO);
                }
            }

            #region check if we are the first to play
            if (tableCards.Count == 0)
            {
                return cardList;
            }
            #endregion


            #region check if we are opening with the fool
            if (tableCards.Count == 1)
            {
                foreach (IRegionObject cardRegionObject in tableCards)
                {
                    //check for the fool
                    if ((cardRegionObject.GetData() as ClassicCard).InternalValue == 50)
                    {
                        return cardList;
                    }
                }
            }
            #endregion

            // Add all cards in the player's hand that are valid moves, to the validCards list
            // First obtain the card to beat, and the played card (BUT make sure you remove the fool if it's been played)
            IRegionObject cardToBeat = CalculateWinningCard(tableCards, trumpSuit, false);
            ClassicCard cardDataToBeat = cardToBeat.GetData() as ClassicCard;
            ClassicCard playedCard = tableCards[0].GetData() as ClassicCard;
            ClassicCard cardToCheckAgainst = tableCards[0].GetData() as ClassicCard;

            // When the opening card has rank 22, the suit to follow comes from the second card on
            // the table. This assumes at least two table cards, which holds here because a lone
            // opening card was handled above.
            if (playedCard.Rank == 22)
            {
                cardToCheckAgainst = tableCards[1].GetData() as ClassicCard;
            }


            // Next we need to know if we have the play suit in our deck
            bool playedSuitPresent = false;
            // This counter starts at the hand size and drops once per card added to validCards. A
            // value still equal to cardList.Count therefore means no card has been accepted yet,
            // and the fallback branches below test exactly that.
            int unvalidCardsCount = cardList.Count;

            foreach (IRegionObject RO in cardList)
            {
                ClassicCard valueOfCard = RO.GetData() as ClassicCard;
                if (valueOfCard.Suit == cardToCheckAgainst.Suit && valueOfCard.Rank != 22)
                {
                    playedSuitPresent = true;
                    break;
                }
            }

            // For a plain lead the player must follow suit. With no card of that suit, the only
            // options are trumps that beat the current winner.
            if (cardToCheckAgainst.Suit != trumpSuit)
            {
                //need to use the play suit
                //need to use the played suit or a high trump
                foreach (IRegionObject RO in cardList)
                {
                    ClassicCard valueOfCard = RO.GetData() as ClassicCard;
                    // IsCardHigher with differing suits returns true only for trumpSuit. When the
                    // winner is not a trump, any trump in hand therefore qualifies here.
                    if ((playedSuitPresent && valueOfCard.Suit == cardToCheckAgainst.Suit) ||
                            (!playedSuitPresent && valueOfCard.Suit == trumpSuit && IsCardHigher(valueOfCard, cardDataToBeat, trumpSuit)))
                    {
                        validCards.Add(RO);
                        unvalidCardsCount--;
                    }
                }
            }
            else
            {
                //higher trump requested
                foreach (IRegionObject RO in cardList)
                {
                    ClassicCard valueOfCard = RO.GetData() as ClassicCard;
                    // When trumps were led, only higher trumps count at this point. Lower trumps
                    // are added by the follow-suit pass below if nothing higher was found.
                    if (playedSuitPresent && valueOfCard.Suit == cardToCheckAgainst.Suit &&
                            IsCardHigher(valueOfCard, cardDataToBeat, trumpSuit) && valueOfCard.Rank != 22)
                    {
                        validCards.Add(RO);
                        unvalidCardsCount--;
                    }
                }
            }

            /// If we have the played suit, but didn't play the highest one, we just need to play it ///
            if (playedSuitPresent && unvalidCardsCount == cardList.Count)
            {
                //if we didn't play high make sure we play the suit we have
                foreach (IRegionObject RO in cardList)
                {
                    ClassicCard valueOfCard = RO.GetData() as ClassicCard;
                    if (valueOfCard.Suit == cardToCheckAgainst.Suit && valueOfCard.Rank != 22)
                    {
                        validCards.Add(RO);
                        unvalidCardsCount--;
                    }
                }
            }

            if (unvalidCardsCount == cardList.Count)
            {
                /// we have a neither the required suit nor higher trumps ///
                if (cardToCheckAgainst.Suit != SUIT.NONE && cardDataToBeat.Suit != SUIT.NONE)
                {
                    /// Nor by the played suit, nor a trump on the table; we can play any trump ///
                    foreach (IRegionObject RO in cardList)
                    {
                        ClassicCard valueOfCard = RO.GetData() as ClassicCard;
                        if (valueOfCard.Suit == SUIT.NONE && valueOfCard.Rank != 22)
                        {
                            validCards.Add(RO);
                            unvalidCardsCount--;
                        }
                    }

                }
                else
                {
                    //we can more than likely play any card we want including the LOWEST TRUMP

                    //first we see if we have a higher value ranking trump then is currently played.
                    List<IRegionObject> ListHighTrumps = cardList.FindAll(v => (v.GetData() as ClassicCard).Suit == SUIT.NONE && !((v.GetData() as ClassicCard).Rank == 22));
                    // FirstOrDefault returns null on an empty list, so a hand with no trumps other
                    // than rank 22 goes to the else branch. That branch then finds nothing to add,
                    // and every card becomes legal below.
                    IRegionObject highestTrump = ListHighTrumps.OrderByDescending(value => (value.GetData() as ClassicCard).Rank).FirstOrDefault();

                    /// if we do have a higher valued trump 
                    /// then we need to test if what is currently played is higher
                    if (highestTrump != null && cardDataToBeat.Rank < (highestTrump.GetData() as ClassicCard).Rank)
                    {
                        //we don't have the highest trump on the table
                        foreach (IRegionObject RO in cardList)
                        {
                            ClassicCard valueOfCard = RO.GetData() as ClassicCard;
                            //the trump must be higher ranking then the one currently played
                            if (valueOfCard.Suit == SUIT.NONE && valueOfCard.Rank > cardDataToBeat.Rank && valueOfCard.Rank != 22)
                            {
                                validCards.Add(RO);
                                unvalidCardsCount--;
                            }
                        }
                    }
                    else
                    {
                        //no we need to play the lowest trump without overtrumping it
                        foreach (IRegionObject RO in cardList)
                        {
                            ClassicCard valueOfCard = RO.GetData() as ClassicCard;
                            //we need to play the lowest trump without overtrumping it
                            if (valueOfCard.Suit == SUIT.NONE && valueOfCard.Rank != 22)
                            {
                                validCards.Add(RO);
                                unvalidCardsCount--;
                            }
                        }
                    }
                }
            }

            // Nothing legal was found, so every card in the hand is allowed. This includes
            // discards of any suit and the rank 22 card.
            if (unvalidCardsCount == cardList.Count)
            {
                ///we have some trumps to play or will have to add a fool, any club, spade, diamond or heart it is///  
                DebugConsole.Log("we can throw al card, so we add them all!!");
                foreach (IRegionObject RO in cardList)
                {
                    validCards.Add(RO);
                    unvalidCardsCount--;
                }

            }
            else
            {
                //seems like we can throw a fool, or we just can't catch the card.
                foreach (IRegionObject RO in cardList)
                {
                    // The rank 22 card may always be played alongside the forced cards. The Any
                    // check stops it from being added twice when an earlier pass already included
                    // it.
                    if ((RO.GetData() as ClassicCard).Rank == 22)
                    {
                        if (validCards.Any(v => (v.GetData() as ClassicCard).Rank == 22) == false)
                        {
                            validCards.Add(RO);
                            unvalidCardsCount--;
                        }
                    }

                }
            }

            return validCards;
        }

        /**
	* Calculates the winning card given the list of cards currently on the table
	* 
	* @return IRegionObject of winning card
	*/
        public static IRegionObject CalculateWinningCard(List<IRegionObject> tableCards, SUIT trumpSuit, bool lastTrickAndWonAllBefore)
        {
            IRegionObject currentWinningRO = null;
            ClassicCard currentWinningCardData = null;
            int count = 0;

            bool foolPlayed = false;

            foreach (IRegionObject iRO in tableCards)
            {
                //the fool is only to be counted in the case where it's the last trick of a person who won all other before having the turn!

                if (lastTrickAndWonAllBefore && count == 0 && (iRO.GetData() as ClassicCard).InternalValue == 50)
                {
                    foolPlayed = true;
                }

                count++;

                // A null current winner makes the first eligible card the winner. If every card is
                // rejected the method returns null, including on an empty table.
                if (IsCardHigher((ClassicCard)iRO.GetData(), currentWinningCardData, trumpSuit, lastTrickAndWonAllBefore, foolPlayed))
                {
                    currentWinningCardData = (ClassicCard)iRO.GetData();
                    currentWinningRO = iRO;
                }
            }
            return currentWinningRO;
        }

        /**
        * @param cardData the value of the card being tested
        * @param currentWinningCardData the value of the card that is going to be the current winning card value
        * if this function returns true
        */
        public static bool IsCardHigher(JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard card1, JalvaNor.Cobra.Game.Model.RegionObject.Classic.ClassicCard card2, JalvaNor.Cobra.Game.Model.RegionObject.Classic.SUIT trumpSuit)
        {
            return IsCardHigher(card1, card2, trumpSuit, false, false);
        }

        /**  
	 * Published for external testing purposes
	 * */

        /// <summary>
        /// Determines whether a card is higher than another card played by opponents
        /// </summary>
        /// <param name="card1">Card1.</param>
        /// <param name="card2">Card2.</param>
        /// <param name="trumpSuit">Trump suit.</param>
        /// <param name="lastTrickWonAllBefore">If set to <c>true</c> last trick won all before.</param>
        /// <param name="foolIsFirstCard">If set to <c>true</c> fool is first card.</param>
        /// 
        public static bool IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit, bool lastTrickWonAllBefore, bool foolIsFirstCard)
        {
            if (card1 == null)
            {
                return false;
            }

            // A card with InternalValue 50 never beats anything unless one of the two flags is
            // set.
            if (card1.InternalValue == 50 && lastTrickWonAllBefore == false && foolIsFirstCard == false)
                return false;

            if (card2 == null)
            {
                return true;
            }
            else if (card1.Suit != card2.Suit)
            {
                // When suits differ, only a trump can take over. An unfollowed plain suit never
                // wins, whatever its value.
                return card1.Suit == trumpSuit;
            }
            else
            {
                // Same-suit cards compare on InternalValue, not Rank, so the ordering depends on
                // how InternalValue is assigned to each card.
                return card1.InternalValue > card2.InternalValue;
            }
        }

        #endregion

        #region chien



        public static List<IRegionObject> GetValidCardsToDiscard(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player)
        {
            List<IRegionObject> validDiscardCards = new List<IRegionObject>();
            List<IRegionObject> cardList_players = new List<IRegionObject>();

            foreach (IRegionObject iRO in ccgManager.GetRegion(player, "hand").GetRegionObjectList())
            {
                cardList_players.Add(iRO);
            }
            foreach (IRegionObject RO in cardList_players)
            {
                ClassicCard cardData = RO.GetData() as ClassicCard;

                if (CheckValidCardToDismiss(cardData, trumpSuit))
                {
                    validDiscardCards.Add(RO);
                }
            }
            return validDiscardCards;
        }

        private static bool CheckValidCardToDismiss(ClassicCard cardData, SUIT trumpSuit)
        {

            // Trumps of rank 1, 21 and 22, and cards of rank 14 in any other suit, may not go to
            // the kitty. Every other card may.
            if (cardData.Suit == trumpSuit)
            {
                if (cardData.Rank == 22)
                {
                    return false;
                }
                else if (cardData.Rank == 21)
                {
                    return false;
                }
                else if (cardData.Rank == 1)
                {
                    return false;
                }

                return true;
            }
            else
            {
                if (cardData.Rank == 14)
                {
                    return false;
                }
                return true;
            }
        }

        internal static bool CheckIfWeHaveHighTrumps(List<IRegionObject> handCardsTrumps)
        {
            int TrumpCount = 0;

            foreach (IRegionObject RO in handCardsTrumps)
            {
                // Counts cards of rank 14 or higher, excluding rank 22. The caller is expected to
                // pass trumps only, because suit is not checked here.
                if ((RO.GetData() as ClassicCard).Rank >= 14 && (RO.GetData() as ClassicCard).Rank != 22)
                {
                    TrumpCount++;
                }

            }
            // The threshold depends on table size: five high trumps with four players, six with
            // three. Any other player count always returns false.
            if (GameManager.Singleton.CurrentRoom.Players.Count == 4)
            {
                if (TrumpCount >= 5)
                    return true;
            }
            else if (GameManager.Singleton.CurrentRoom.Players.Count == 3)
            {
                if (TrumpCount >= 6)
                    return true;
            }
            return false;
        }



        #endregion

        /// <summary>
        /// Gets the and sort cards.
        /// </summary>
        /// <returns>The and sort cards.</returns>
        /// <param name="validCards">Valid cards.</param>
        public static List<IRegionObject> GetAndSortCards(List<IRegionObject> validCards)
        {

            // Sorts the caller's list in place and returns that same list, ascending by
            // InternalValue.
            validCards.Sort(delegate(IRegionObject x, IRegionObject y)
            {
                return (x.GetData() as ClassicCard).InternalValue.CompareTo((y.GetData() as ClassicCard).InternalValue);
            });
            return validCards;
        }

        /// <summary>
        /// Takers the has won.
        /// </summary>
        /// <returns><c>true</c>, if has won was takered, <c>false</c> otherwise.</returns>
        /// <param name="myScore">My score.</param>
        /// <param name="cards">Cards.</param>
        public static bool TakerHasWon(double myScore, List<int> pointsNeededToWin, List<IRegionObject> cards)
        {
            if (myScore >= CardPointsTakerNeeded(cards, pointsNeededToWin))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Cards the points taker needed.
        /// </summary>
        /// <returns>The points taker needed.</returns>
        /// <param name="cards">Cards.</param>
        public static int CardPointsTakerNeeded(List<IRegionObject> cards, List<int> pointsNeededToWin)
        {
            int bout = BoutsInDeck(cards);

            // The bout count indexes pointsNeededToWin, so the list needs one entry per possible
            // count: 0 to 3 bouts means four entries. For example, with 2 bouts the threshold is
            // pointsNeededToWin[2].
            return pointsNeededToWin[bout];
        }

        /// <summary>
        /// Bouts the in discard pile.
        /// </summary>
        /// <returns>The in discard pile.</returns>
        /// <param name="cards">Cards.</param>
        public static int BoutsInDeck(List<IRegionObject> cards)
        {
            int boutCount = 0;

            foreach (IRegionObject card in cards)
            {
                ClassicCard cardData = card.GetData() as ClassicCard;

                // This switch tests Value, not Rank, and does not check suit. Any card whose Value
                // is 1, 21 or 22 is counted as a bout.
                switch (cardData.Value)
                {
                    case 22:
                        boutCount++;
                        break;
                    case 21:
                        boutCount++;
                        break;
                    case 1:
                        boutCount++;
                        break;
                    default:
                        break;
                }
            }
            return boutCount;
        }

        /// <summary>
        /// Gets the points by cards won.
        /// </summary>
        /// <returns>The points by cards won.</returns>
        /// <param name="takerScore">Taker score.</param>
        /// <param name="cards">Cards.</param>
        public static int GetPointsByCardsWon(double takerScore, List<int> neededPointsToWin, List<IRegionObject> cards)
        {
            if (TakerHasWon(takerScore, neededPointsToWin, cards))
            {
                // The score is rounded only on a win. On a loss the cast truncates toward zero, so
                // 40.5 becomes 40, while a win at 56.5 rounds to 56 under Math.Round's default
                // to-even rule.
                takerScore = System.Math.Round(takerScore);
            }

            return (int)takerScore - CardPointsTakerNeeded(cards, neededPointsToWin);
        }

        /// <summary>
        /// Gets the points for the poignee.
        /// </summary>
        /// <returns>The points for taker poignee.</returns>
        /// <param name="takerHasWon">If set to <c>true</c> taker has won.</param>
        /// <param name="declaredPoigneeCount">Declared poignee count.</param>
        /// <param name="minimumPoignee">Minimum poignee.</param>
        /// <param name="poigneePointList">Poignee point list.</param>
        public static int GetPointsforTakerPoignee(bool takerHasWon, int declaredPoigneeCount, List<int> minimumPoignee, List<int> poigneePointList)
        {
            if (takerHasWon == true)
            {
                // declaredPoigneeCount must appear in minimumPoignee. Otherwise IndexOf returns -1
                // and the list lookup throws.
                return poigneePointList[minimumPoignee.IndexOf(declaredPoigneeCount)];
            }
            else
            {
                return -poigneePointList[minimumPoignee.IndexOf(declaredPoigneeCount)];
            }
        }
        /// <summary>
        /// If Fool of the same team is put into the discard pile. switch it with the other team.
        /// </summary>  
        /// <param name="i">player id </param>      
        /// <param name="f">other team</param>
        public static void ChangeFoolCardFromDiscardPiles(JalvaNor.Cobra.Game.Manager.Classic.ClassicCardGameManager CCGManager, int i, int f)
        {
            // Moves only the first rank 22 card found in team i's discard piles. It goes to the
            // discard pile of the first opponent of that card's owner.
            foreach (IRegionObject iRO in getDiscardRegionObjectListFromTeam(CCGManager.TeamList[i].MemberList, CCGManager))
            {
                if ((iRO.GetData() as ClassicCard).Rank == 22)
                {
                    JalvaNor.Cobra.Game.View.Region.IRegion teamTwo = CCGManager.GetRegion(CCGManager.GetOpponents(iRO.GetOwner()).First(), "discard-pile");
                    CCGManager.MoveCardToRegion(iRO, teamTwo);
                    break;
                }
            }

            foreach (IRegionObject iRO in getDiscardRegionObjectListFromTeam(CCGManager.TeamList[f].MemberList, CCGManager))
            {
                // Moves only the first card with Value 5 from team f's discard piles back to an
                // opponent of its owner. This is done after the first move, so the card just moved
                // into that team's piles can be matched too.
                if ((iRO.GetData() as ClassicCard).Value == 5)
                {
                    JalvaNor.Cobra.Game.View.Region.IRegion teamOne = CCGManager.GetRegion(CCGManager.GetOpponents(iRO.GetOwner()).First(), "discard-pile");
                    CCGManager.MoveCardToRegion(iRO, teamOne);
                    break;
                }
            }
        }
        /// <summary>
        /// gets all the cards from disardpile
        /// </summary>
        /// <returns>The discard region object list from team.</returns>
        /// <param name="teamMembers">Team members.</param>
        public static List<IRegionObject> getDiscardRegionObjectListFromTeam(List<JalvaNor.Cobra.Game.Model.TeamMember> teamMembers, JalvaNor.Cobra.Game.Manager.Classic.ClassicCardGameManager CCGManager)
        {

            List<IRegionObject> trumpsCardList = new List<IRegionObject>();

            foreach (JalvaNor.Cobra.Game.Model.TeamMember tm in teamMembers)
            {
                trumpsCardList.AddRange(CCGManager.GetRegion(tm.Player, "discard-pile").GetRegionObjectList());
            }
            return trumpsCardList;
        }
        /// <summary>
        /// gets all the trumps
        /// </summary>
        /// <returns>The trumps list.</returns>
        /// <param name="player">Player.</param>
        public static List<IRegionObject> TrumpsList(JalvaNor.Cobra.Core.Model.CobraPlayer player, string REGION_NAME_HAND, JalvaNor.Cobra.Game.Manager.Classic.ClassicCardGameManager CCGManager)
        {
            JalvaNor.Cobra.Game.View.Region.IRegion regionHand = CCGManager.GetRegion(player, REGION_NAME_HAND);
            List<IRegionObject> myCards = regionHand.GetRegionObjectList();
            return TrumpsList(myCards);
        }
        /// <summary>
        /// gets all the trumps
        /// </summary>
        /// <returns>The trumps list.</returns>
        /// <param name="myCards">My cards.</param>
        public static List<IRegionObject> TrumpsList(List<IRegionObject> myCards)
        {
            List<IRegionObject> trumpsCardList = new List<IRegionObject>();

            foreach (IRegionObject RO in myCards)
            {
                if ((RO.GetData() as ClassicCard).Suit == SUIT.NONE)
                {
                    trumpsCardList.Add(RO);
                }
            }
            return trumpsCardList;
        }
        /// <summary>
        /// Gets all the trumps but in classicCard Type
        /// </summary>
        /// <returns>The trumps list.</returns>
        /// <param name="myCards">My cards.</param>
        public static List<ClassicCard> TrumpsList(List<ClassicCard> myCards)
        {
            List<ClassicCard> trumpsCardList = new List<ClassicCard>();

            foreach (ClassicCard RO in myCards)
            {
                if (RO.Suit == SUIT.NONE)
                {
                    trumpsCardList.Add(RO);
                }
            }
            return trumpsCardList;
        }
        /// <summary>
        /// gets all the handcards but excluds all trumps and king's
        /// </summary>
        /// <returns>The count low card for discard chien.</returns>
        /// <param name="handCards">Hand cards.</param>
        public static List<ClassicCard> checkCountLowCardForDiscardChien(List<ClassicCard> handCards)
        {
            List<ClassicCard> tcards = new List<ClassicCard>();
            tcards.AddRange(handCards);

            foreach (ClassicCard RO in handCards)
            {
                // Removing from tcards while looping over handCards is allowed because the loop
                // enumerates a different list.
                if (RO.Suit == SUIT.NONE || RO.Rank == 14)
                {
                    tcards.Remove(RO);
                }
            }
            return tcards;
        }
        /// <summary>
        /// gets the lowest trumps by the number we need and sorst them
        /// </summary>
        /// <returns>The lowest trumps no bouts.</returns>
        /// <param name="handCards">Hand cards.</param>
        /// <param name="trumpsNeeded">Trumps needed.</param>
        public static List<ClassicCard> searchTheLowestTrumpsNoBouts(List<ClassicCard> handCards, int trumpsNeeded)
        {

            List<ClassicCard> tempList = new List<ClassicCard>(); ;
            handCards = FrenchTarotUtil.TrumpsList(handCards);

            handCards = handCards.OrderBy(x => x.Rank).ToList();

            // Each bout (rank 1, 21 or 22) found raises trumpsNeeded, so the loop reaches one card
            // further. If the hand has too few non-bout trumps, handCards[i] runs past the end and
            // throws.
            for (var i = 0; i <= trumpsNeeded - 1; i++)
            {
                if (handCards[i].Rank != 1 && handCards[i].Rank != 21 && handCards[i].Rank != 22)
                {
                    tempList.Add(handCards[i]);
                }
                else
                {
                    trumpsNeeded++;
                }
            }
            return tempList;
        }

        public static bool checkIfTakerHasPlayed(CobraPlayer p, BaseGame game)
        {
            foreach (JalvaNor.Cobra.Game.Model.TeamMember tm in game.CGManager.TeamList[1].MemberList)
            {
                // A team-1 member whose hand size equals this player's is taken to not have played
                // yet in this trick.
                if (game.CGManager.GetRegion(tm.Player, "hand").GetRegionObjectList().Count == game.CGManager.GetRegion(p, "hand").GetRegionObjectList().Count)
                {
                    return false;
                }
            }
            return true;
        }

        public static bool checkIfTakerIsWinningTheHand(IRegionObject winningCardView, BaseGame game)
        {
            // Only the first member of team 1 is ever tested, because both branches return. An
            // empty member list returns false.
            foreach (JalvaNor.Cobra.Game.Model.TeamMember tm in game.CGManager.TeamList[1].MemberList)
            {
                if (game.CGManager.AreTeamMates(winningCardView.GetOwner(), tm.Player) == true)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            return false;
        }

        public static IRegionObject CanWeBeatTheWinningCard(IRegionObject winningCardView, List<IRegionObject> cardsWeCanFollowWithSameSuits)
        {
            // Descending then Reverse gives ascending rank, so the lowest card that beats the
            // winner's rank is returned. Rank 22 is skipped, and null is returned when nothing
            // beats the winner.
            cardsWeCanFollowWithSameSuits = cardsWeCanFollowWithSameSuits.OrderByDescending(value => (value.GetData() as ClassicCard).Rank).Reverse().ToList();

            foreach (IRegionObject RO in cardsWeCanFollowWithSameSuits)
            {
                if ((RO.GetData() as ClassicCard).Rank > (winningCardView.GetData() as ClassicCard).Rank && (RO.GetData() as ClassicCard).Rank != 22)
                {
                    return RO;
                }
            }
            return null;
        }

        public static IRegionObject CheckForCardWithHighestValue(List<IRegionObject> cardsWeCanFollowWith)
        {
            // The list must be non-empty, or indexing [0] throws.
            IRegionObject CardToBePlayedValue = cardsWeCanFollowWith[0];
            foreach (IRegionObject RO in cardsWeCanFollowWith)
            {
                if ((CardToBePlayedValue.GetData() as ClassicCard).Value < (RO.GetData() as ClassicCard).Value)
                {
                    CardToBePlayedValue = RO;
                }
            }
            // If the highest Value is above 5, that card is returned. Otherwise the card with the
            // lowest Rank is returned.
            if ((CardToBePlayedValue.GetData() as ClassicCard).Value > 5)
            {
                return CardToBePlayedValue;
            }
            else
            {
                IRegionObject cardWithLowestValue = cardsWeCanFollowWith.OrderByDescending(value => (value.GetData() as ClassicCard).Rank).Last();
                return cardWithLowestValue;
            }
        }

        public static IRegionObject checkIfAndGetHighestPlayedTrump(List<IRegionObject> tableCards)
        {
            tableCards = tableCards.FindAll(v => (v.GetData() as ClassicCard).Suit == SUIT.NONE);
            if (tableCards.Count == 0)
            {
                return null;
            }
            // Returns the highest-ranked SUIT.NONE card on the table, or null when none was
            // played.
            return tableCards
                .OrderByDescending(v => (v.GetData() as ClassicCard).Rank)
                .First();
        }
    } // end of class
}
