/*
 * Static helpers for a Doppelkopf card game that read card regions ("hand", "discard-pile") from a
 * ClassicCardGameManager and apply game rules to them. The hand helpers decide which cards may be
 * discarded or played and whether the marriage or poverty options are disabled. The trick helper
 * finds the winning card by comparing the cards one pair at a time with IsCardHigher. The scoring
 * helpers compare a team's card points with its highest in-game bid and compute the game score.
 * Nothing is stored between calls, and every method casts region data to ClassicCard.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Bulldog.Game.Doppelkopf;

namespace Assets.Games.Doppelkopf.Scripts
{
    public class DoppelkopfUtil
    {

        /// <summary>
        /// Returns the hand cards whose suit equals trumpSuit; when the hand holds none, the whole
        /// hand is returned instead, so the result is empty only if the hand itself is empty.
        /// </summary>
        public static List<IRegionObject> GetPovertyValidCardsToDiscard(ClassicCardGameManager ccgManager, SUIT trumpSuit, CobraPlayer player)
        {

            List<IRegionObject> validCards = new List<IRegionObject>();
            List<IRegionObject> hand = new List<IRegionObject>();

            hand.AddRange(ccgManager.GetRegion(player, "hand").GetRegionObjectList());

            // Check if we have any valid cards
            foreach (IRegionObject card in hand)
            {
                ClassicCard c = (ClassicCard)card.GetData();
                if (c.Suit == trumpSuit)
                {
                    validCards.Add(card);
                }
            }

            if (validCards.Any())
            {
                return validCards;
            }

            return hand;
        }


        /// <summary>
        /// Returns false (the option stays enabled) only when the hand holds exactly two cards of
        /// suit NONE with rank 12; zero, one or three such cards all return true.
        /// </summary>
        public static bool CheckIfOptionMarriageShouldBeDissabled(DoppelkopfGame game,  CobraPlayer p)
        {

            List<IRegionObject> cards = game.CGManager.GetRegion(p, "hand").GetRegionObjectList();
            int counter = 0;
            foreach (IRegionObject card in cards)
            {
                if(((ClassicCard)card.GetData()).Suit == SUIT.NONE &&(((ClassicCard)card.GetData()).Rank == 12))
                {
                    counter++;
                }
            }
            if (counter == 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts the hand cards of suit NONE: fewer than four, for example three, returns false,
        /// while four or more returns true.
        /// </summary>
        public static bool CheckIfOptionPovertyShouldBeDissabled(DoppelkopfGame game, CobraPlayer p)
        {

            List<IRegionObject> cards = game.CGManager.GetRegion(p, "hand").GetRegionObjectList();
            if (cards.Count(v => ((ClassicCard)v.GetData()).Suit == SUIT.NONE) < 4)
            {
                return false;
            }
            return true;
        }
        


        /// <summary>
        /// Builds the legal cards for the active player: with an empty table any hand card is
        /// legal; otherwise only cards of the first table card's suit are legal if the player holds
        /// any, and if not, the whole hand is.
        /// </summary>
        public static List<IRegionObject> GetPossibleCardsToPlay(ClassicCardGameManager cCGManager, CobraPlayer activePlayer, List<IRegionObject> tableCards)
        {
            List<IRegionObject> validCards = new List<IRegionObject>();
            List<IRegionObject> possibleCardsToPlayInTurn = new List<IRegionObject>();
            foreach (IRegionObject card in cCGManager.GetRegion(activePlayer, "hand").GetRegionObjectList())
            {
                possibleCardsToPlayInTurn.Add(card);
            }

            if (tableCards.Count == 0)
            {
                return possibleCardsToPlayInTurn;
            }

            // Only the first card on the table sets the suit that must be followed.
            ClassicCard tableCard1 = (ClassicCard)tableCards[0].GetData();

            bool hasSuit = false;

            foreach (IRegionObject rc in possibleCardsToPlayInTurn)
            {
                ClassicCard card = (ClassicCard)rc.GetData();
                if (card.Suit == tableCard1.Suit)
                {
                    hasSuit = true;
                    break;
                }
            }

            if (hasSuit)
            {
                foreach (IRegionObject rc in possibleCardsToPlayInTurn)
                {
                    ClassicCard card = (ClassicCard)rc.GetData();
                    if (card.Suit == tableCard1.Suit)
                    {
                        validCards.Add(rc);
                    }
                }
            }
            else
            {
               // Without the led suit, any card may be played; this branch also covers a trump
               // lead, since hasSuit is false only when no card matches.
               foreach (IRegionObject rc in possibleCardsToPlayInTurn)
                {
                    ClassicCard card = (ClassicCard)rc.GetData();
                    if (card.Suit != tableCard1.Suit)
                    {
                        validCards.Add(rc);
                    }
                }
            }

            // After the branches above, validCards can be empty only when the hand is empty, so
            // this fallback returns that same empty hand list.
            if (validCards.Count == 0)
            {
                return possibleCardsToPlayInTurn;
            }
            return validCards;
        }

        /// <summary>
        /// Scans the table in order and replaces the winner only when IsCardHigher, with SUIT.NONE
        /// as trump, rates the card above the current winner. The first card wins by default
        /// because it is compared against null. An equal card keeps the earlier winner, and a card
        /// of another non-trump suit never takes over. For example, any NONE-suit card beats a led
        /// card of another suit, and among NONE cards the higher rank wins. An empty list returns
        /// null.
        /// </summary>
        public static IRegionObject CalculateWinningCard(List<IRegionObject> tableCards)
        {

            IRegionObject winningcard = null;
            ClassicCard winningClassicCard = null;

            foreach (IRegionObject rc in tableCards)
            {
                if (IsCardHigher((ClassicCard)rc.GetData(), winningClassicCard, SUIT.NONE))
                {
                    winningClassicCard = (ClassicCard)rc.GetData();
                    winningcard = rc;
                }
            }

            return winningcard;
        }
        
        /// <summary>
        /// True when card1 beats card2. A null card1 never wins, and any card beats a null card2.
        /// Across suits only a card1 in trumpSuit wins. Within a suit only a strictly higher rank
        /// wins, so equal ranks return false.
        /// </summary>
        public static Boolean IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit)
        {
            if (card1 == null)
            {
                return false;
            }
            else if (card2 == null)
            {
                return true;
            }
            else
            {
                if (card1.Suit != card2.Suit)
                {
                    if (card1.Suit == trumpSuit)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (card1.Rank == card2.Rank) {
                        return false;
                    }else if (card1.Rank > card2.Rank)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        
        /// <summary>
        /// Concatenates the discard-pile regions of every member in list order; an empty member
        /// list yields an empty list.
        /// </summary>
        public static List<IRegionObject> getDiscardRegionObjectListFromTeam(List<TeamMember> teamMembers, ClassicCardGameManager CCGManager)
        {
            List<IRegionObject> listWithAllRegionObjectsFromTeam = new List<IRegionObject>();

            foreach (TeamMember teamMember in teamMembers)
            {
                listWithAllRegionObjectsFromTeam.AddRange(CCGManager.GetRegion(teamMember.Player, "discard-pile").GetRegionObjectList());
            }
            return listWithAllRegionObjectsFromTeam;
        }
        






        /// <summary>
        /// Compares a team's card points (out of 240) with the bid from specialAction. No90 needs
        /// more than 150, No60 more than 180, No30 more than 210, Schwarz exactly 240, Re more than
        /// 120 and Kontra more than 119, so 120 points succeed for Kontra but not for Re. Any other
        /// bid, such as NONE, counts as succeeded.
        /// </summary>
        public static bool CheckIfWeSucceedTheBidding(int scoreTeamCards, SpecialAction specialAction)
        {

            switch (specialAction.GetBidBack())
            {

                case DoppelkopfGame.InGameBids.No90:
                    if (scoreTeamCards > 150)
                        return true;
                    else return false;

                case DoppelkopfGame.InGameBids.No60:
                    if (scoreTeamCards > 180)
                    {
                        return true;
                    }
                    else return false;

                case DoppelkopfGame.InGameBids.No30:
                    if (scoreTeamCards > 210)
                        return true;
                    else return false;

                case DoppelkopfGame.InGameBids.Schwarz:
                    if (scoreTeamCards == 240)
                    {
                        return true;
                    }else return false;

                case DoppelkopfGame.InGameBids.Re:
                    if (scoreTeamCards > 120)
                    {
                        return true;
                    }
                   else return false;

                case DoppelkopfGame.InGameBids.Kontra:
                    if (scoreTeamCards > 119)
                        return true;
                    else return false;

            }
            return true;
        }

        /// <summary>
        /// Starts at 1 and adds 1 when the winning team is named team1, plus 2 for each team whose
        /// highest bid is not NONE. It then adds steps for how few card points remain outside the
        /// winning team. The steps stack: 235 points leave 5, so the 30, 60 and 90 steps all apply.
        /// For example, team1 wins with 150 points and one team bid Re: 1 + 1 + 2 = 4, because 90
        /// points left trigger no step. losingTeam is never read.
        /// </summary>
        public static int CalCulateScore(Team winningTeam, Team losingTeam, int scoreWinningTeamCards,
            Dictionary<Team, SpecialAction> maxBidTeam)
        {
            var score = 1;
            var pointsLeft = 240 - scoreWinningTeamCards;

            if (winningTeam.Name == "team1")
            {
                score++;
            }

            foreach (var action in maxBidTeam)
            {
                if (action.Value.GetBidBack() != DoppelkopfGame.InGameBids.NONE)
                {
                    score += 2;
                }
            }

            // maxBidTeam must hold an entry for winningTeam whenever pointsLeft is below 90,
            // because each step below then indexes it for the bonus check.
            if (pointsLeft < 30)
            {
                score++;
                // Relies on the numeric order of InGameBids: No30, No60 and No90 must be the
                // stricter bids. Reordering the enum changes the score.
                if ((int)maxBidTeam[winningTeam].GetBidBack() >= (int)DoppelkopfGame.InGameBids.No30)
                {
                    score++;
                }
            }

            if (pointsLeft < 60)
            {
                score++;
                if ((int)maxBidTeam[winningTeam].GetBidBack() >= (int)DoppelkopfGame.InGameBids.No60)
                {
                    score++;
                }
            }

            if (pointsLeft < 90)
            {
                score++;
                if ((int)maxBidTeam[winningTeam].GetBidBack() >= (int)DoppelkopfGame.InGameBids.No90)
                {
                    score++;
                }
            }

            // Zero points left means all three steps above have already applied; this adds one
            // more, plus one if the winning team's bid was Schwarz.
            if (pointsLeft == 0)
            {
                score++;
                if (maxBidTeam[winningTeam].GetBidBack() == DoppelkopfGame.InGameBids.Schwarz)
                {
                    score++;
                }
            }


            return score;


        }
    }
    
}
