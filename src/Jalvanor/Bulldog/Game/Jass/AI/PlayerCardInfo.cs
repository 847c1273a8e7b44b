using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Jass.AI
{
    /// <summary>
    /// Keeps track of what cards a CobraPlayer, his teammate and the opposite team has.
    /// </summary>
    public class PlayerCardInfo
    {
        /// <summary>
        /// the player
        /// </summary>
        public CobraPlayer player;
        /// <summary>
        /// the player teammate
        /// </summary>
        public CobraPlayer teamMate;
        /// <summary>
        /// if player has highest card
        /// </summary>
        public bool hasHighestCard;
        /// <summary>
        /// if player has only the second highest card
        /// </summary>
        public bool hasOnlySecondHighestCard;
        /// <summary>
        /// has more hearts
        /// </summary>
        public bool hasMoreHearts = true;
        /// <summary>
        /// has more clubs
        /// </summary>
        public bool hasMoreClubs = true;
        /// <summary>
        /// has more diamonds
        /// </summary>
        public bool hasMoreDiamonds = true;
        /// <summary>
        /// has more spades
        /// </summary>
        public bool hasMoreSpades = true;
        /// <summary>
        /// number of times started
        /// </summary>
        public int numberOfTimesStarted;
        /// <summary>
        /// should be true if teammate started and played with high trumps
        /// </summary>
        public bool shouldStartWithHighTrump;
        /// <summary>
        /// signeld highsuits - we except to be able to win with these suits
        /// </summary>
        public List<SUIT> signedHighSuits = new List<SUIT>();
        /// <summary>
        /// signeld low suits - we are running with these
        /// </summary>
        public List<SUIT> signedLowSuits = new List<SUIT>();
        /// <summary>
        /// suits in which the player may have multiple high-scoring cards
        /// </summary>
        public List<SUIT> manyGoodCards = new List<SUIT>();
        /// <summary>
        /// known cards during round
        /// </summary>
        public List<JassCard> knownCards = new List<JassCard>();
        /// <summary>
        /// hash code of the player, printed by ToString to tell instances apart in logs
        /// </summary>
        int hashecode;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="player">the player</param>
        public PlayerCardInfo(CobraPlayer player)
        {
            // teamMate is left null here and must be set before ToString, which reads its Id.
            this.player = player;
            hashecode = player.GetHashCode();
        }

        /// <summary>
        /// se if the player has more spades cards etc
        /// </summary>
        /// <param name="suit">which suit</param>
        /// <param name="moreCards">true if more cards</param>
        public void SetHasMoreCardsOfSuit(SUIT suit, bool moreCards)
        {
            switch (suit)
            {
                case SUIT.CLUBS:
                    hasMoreClubs = moreCards;
                    break;
                case SUIT.DIAMONDS:
                    hasMoreDiamonds = moreCards;
                    break;
                case SUIT.HEARTS:
                    hasMoreHearts = moreCards;
                    break;
                case SUIT.SPADES:
                    hasMoreSpades = moreCards;
                    break;
            }

            // If we dont have more cards remove it from the good ones
            if (!moreCards)
            {
                manyGoodCards.Remove(suit);
                signedHighSuits.Remove(suit);
            }
        }

        /// <summary>
        /// has more cards of suite
        /// </summary>
        /// <param name="suit">the suite</param>
        /// <returns>true if has more cards</returns>
        public bool HasMoreCardsOfSuit(SUIT suit)
        {
            // Suits outside the four count as not held.
            switch (suit)
            {
                case SUIT.CLUBS:
                    return hasMoreClubs;
                case SUIT.DIAMONDS:
                    return hasMoreDiamonds;
                case SUIT.HEARTS:
                    return hasMoreHearts;
                case SUIT.SPADES:
                    return hasMoreSpades;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Get the suits the player still has cards for
        /// </summary>
        /// <returns>the suits</returns>
        public List<SUIT> GetSuitsOfRemainingCards()
        {
            // Suits come out in fixed order clubs, diamonds, hearts, spades, regardless of play
            // order.
            List<SUIT> exitList = new List<SUIT>();
            
            if (hasMoreClubs)
            {
                exitList.Add(SUIT.CLUBS);
            }

            if (hasMoreDiamonds)
            {
                exitList.Add(SUIT.DIAMONDS);
            }

            if (hasMoreHearts)
            {
                exitList.Add(SUIT.HEARTS);
            }

            if (hasMoreSpades)
            {
                exitList.Add(SUIT.SPADES);
            }

            return exitList;
        }

        /// <summary>
        /// For easy console print for debug
        /// </summary>
        /// <returns>a human readable output with some of the info</returns>
        public override string ToString()
        {
            string output = "PlayerCardInfo: [ ";
            output += "HashCode = " + hashecode + ", ";
            output += "PlayerID = " + player.Id() + ", ";
            output += "TeamMateID = " + teamMate.Id() + ", ";
            output += "HasHighestCard = " + (hasHighestCard ? "true, " : "false, ");
            output += "HasOnlySecondHighestCard = " + (hasOnlySecondHighestCard ? "true, " : "false, ");
            output += "HasMoreClubs = " + (hasMoreClubs ? "true, " : "false, ");
            output += "HasMoreDiamonds = " + (hasMoreDiamonds ? "true, " : "false, ");
            output += "HasMoreHearts = " + (hasMoreHearts ? "true, " : "false, ");
            output += "HasMoreSpades = " + (hasMoreSpades ? "true, " : "false, ");
            output += "NumberOfTimesStarted = " + numberOfTimesStarted + ", ";
            output += "ShouldStartWithHighTrump = " + (shouldStartWithHighTrump ? "true, " : "false, ");
            output += "SignedHighSuits[" + signedHighSuits.Count + "] ";

            // An empty list prints as "{ }" so the count and braces stay in a fixed shape for
            // reading logs.
            if (signedHighSuits.Count == 0)
            {
                output += "{ }, ";
            }
            else
            {
                output += "{ ";
                bool first = true;
                foreach (SUIT suit in signedHighSuits)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        output += ", ";
                    }
                    // Items are comma-separated by skipping the separator before the first name
                    // only.
                    output += SuitHelper.NameFromSuit(suit);
                }
                output += " }, ";
            }

            output += "SignedLowSuits[" + signedLowSuits.Count + "] ";
            if (signedLowSuits.Count == 0)
            {
                output += "{ }, ";
            }
            else
            {
                output += "{ ";
                bool first = true;
                foreach (SUIT suit in signedLowSuits)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        output += ", ";
                    }
                    output += SuitHelper.NameFromSuit(suit);
                }
                output += " }, ";
            }

            output += "ManyGoodCards[" + manyGoodCards.Count + "] ";
            if (manyGoodCards.Count == 0)
            {
                // The last list closes without a trailing comma, just before the final bracket.
                output += "{ }";
            }
            else
            {
                output += "{ ";
                bool first = true;
                foreach (SUIT suit in manyGoodCards)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        output += ", ";
                    }
                    output += SuitHelper.NameFromSuit(suit);
                }
                output += " }";
            }

            output += " ]";

            return output;
        }

        /// <summary>
        /// Find a player in a list of player card infos
        /// </summary>
        /// <param name="playerCardInfo">the list</param>
        /// <param name="player">the player</param>
        /// <returns>the playerInfo or null if not in list</returns>
        public static PlayerCardInfo FindPlayerInList(List<PlayerCardInfo> playerCardInfo, CobraPlayer player)
        {
            // Players are matched by Id, not by reference, so another CobraPlayer object with the
            // same Id is found too.
            foreach (PlayerCardInfo pci in playerCardInfo)
            {
                if (pci.player.Id() == player.Id())
                {
                    return pci;
                }
            }
            return null;
        }
    }
}
