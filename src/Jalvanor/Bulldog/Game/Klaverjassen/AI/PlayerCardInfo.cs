/*
 * Keeps what the AI has worked out about one player's hand during a game: whether they may still
 * hold each suit, whether they hold the top remaining card, and which suits they have signalled.
 * The four suit flags start true and are only cleared through SetHasMoreCardsOfSuit, which also
 * drops that suit from the high-signal and many-good-cards lists. HasMoreCardsOfSuit and
 * GetSuitsOfRemainingCards read the flags back. FindPlayerInList finds an entry by player Id in a
 * list of these objects.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Klaverjassen.AI
{
    public class PlayerCardInfo
    {
        //the player
        public CobraPlayer player;
        //the player's teammate
        public CobraPlayer teamMate;
        //does the player have the highest remaining card
        public bool hasHighestCard;
        //does the player have the second highest remaining card (when the highest card is already played)
        public bool hasOnlySecondHighestCard;
        /// <summary>
        /// The suit flags start true, so a player counts as able to hold every suit until
        /// SetHasMoreCardsOfSuit clears one.
        /// </summary>
        public bool hasMoreHearts = true;
        public bool hasMoreClubs = true;
        public bool hasMoreDiamonds = true;
        public bool hasMoreSpades = true;
        //number of times the player started the round
        public int numberOfTimesStarted;
        //should the player start with trump?
        public bool shouldStartWithHighTrump;
        //list of suits where the player signed a high card
        public List<SUIT> signedHighSuits = new List<SUIT>();
        //list of suits where the player signed a low card
        public List<SUIT> signedLowSuits = new List<SUIT>();
        //list of suits where the player has many good cards
        public List<SUIT> manyGoodCards = new List<SUIT>();
        /// <summary>
        /// Only the player is set here. teamMate stays null until the caller assigns it, and
        /// ToString calls Id() on it.
        /// </summary>
        public PlayerCardInfo(CobraPlayer player)
        {
            this.player = player;
        }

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

            // Once a player is marked as out of a suit, that suit is dropped from manyGoodCards
            // and signedHighSuits, while signedLowSuits is left as is. List.Remove takes out only
            // the first matching entry, so a suit added twice keeps one copy. A suit outside the
            // four named ones changes no flag, but these removals still run for it.
            if (!moreCards)
            {
                manyGoodCards.Remove(suit);
                signedHighSuits.Remove(suit);
            }
        }

        /// <summary>
        /// Uses the same mapping as the setter. Any suit outside the four returns false.
        /// </summary>
        public bool HasMoreCardsOfSuit(SUIT suit)
        {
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
            }

            return false;
        }

        /// <summary>
        /// Returns a new list on each call with the still-flagged suits in the fixed order clubs,
        /// diamonds, hearts, spades. While all flags keep their initial true it has four entries,
        /// and once all are cleared it is empty.
        /// </summary>
        public List<SUIT> GetSuitsOfRemainingCards()
        {
            var suits = new List<SUIT>();

            if (hasMoreClubs) suits.Add(SUIT.CLUBS);
            if (hasMoreDiamonds) suits.Add(SUIT.DIAMONDS);
            if (hasMoreHearts) suits.Add(SUIT.HEARTS);
            if (hasMoreSpades) suits.Add(SUIT.SPADES);
            return suits;
        }

        /// <summary>
        /// Builds a one-line debug string. Each suit list appears as its count followed by the
        /// names joined by commas, so two high signals give "SignedHighSuits[2] { name, name }, "
        /// and an empty list gives "[0] { }". Both player and teamMate must be set, since Id() is
        /// called on each.
        /// </summary>
        public override string ToString()
        {
            //build the output string
            var builder = "PlayerCardInfo: [ ";
            builder += "PlayerID = " + player.Id() + ", ";
            builder += "TeamMateID = " + teamMate.Id() + ", ";
            builder += "HasHighestCard = " + (hasHighestCard ? "true, " : "false, ");
            builder += "HasOnlySecondHighestCard = " + (hasOnlySecondHighestCard ? "true, " : "false, ");
            builder += "HasMoreClubs = " + (hasMoreClubs ? "true, " : "false, ");
            builder += "HasMoreDiamonds = " + (hasMoreDiamonds ? "true, " : "false, ");
            builder += "HasMoreHearts = " + (hasMoreHearts ? "true, " : "false, ");
            builder += "HasMoreSpades = " + (hasMoreSpades ? "true, " : "false, ");
            builder += "NumberOfTimesStarted = " + numberOfTimesStarted + ", ";
            builder += "ShouldStartWithHighTrump = " + (shouldStartWithHighTrump ? "true, " : "false, ");

            builder += "SignedHighSuits[" + signedHighSuits.Count + "] ";
            if (signedHighSuits.Count == 0)
            {
                builder += "{ }, ";
            }
            else
            {
                builder += "{ ";
                var first = true;
                foreach (var suit in signedHighSuits)
                {
                    // The first flag keeps a separator from being written before the first name.
                    if (first) first = false;
                    else builder += ", ";
                    builder += SuitHelper.NameFromSuit(suit);
                }

                builder += " }, ";
            }

            builder += "SignedLowSuits[" + signedLowSuits.Count + "] ";
            if (signedLowSuits.Count == 0)
            {
                builder += "{ }, ";
            }
            else
            {
                builder += "{ ";
                var first = true;
                foreach (var suit in signedLowSuits)
                {
                    if (first) first = false;
                    else builder += ", ";
                    builder += SuitHelper.NameFromSuit(suit);
                }

                builder += " }, ";
            }

            builder += "ManyGoodCards[" + manyGoodCards.Count + "] ";
            if (manyGoodCards.Count == 0)
            {
                builder += "{ }";
            }
            else
            {
                builder += "{ ";
                var first = true;
                foreach (var suit in manyGoodCards)
                {
                    if (first) first = false;
                    else builder += ", ";
                    builder += SuitHelper.NameFromSuit(suit);
                }

                builder += " }";
            }

            builder += " ]";

            return builder;
        }

        /// <summary>
        /// Does a linear search that matches on Id() rather than on object reference. Returns the
        /// first match, or null when no entry has that player's Id.
        /// </summary>
        public static PlayerCardInfo FindPlayerInList(List<PlayerCardInfo> playerCardInfo, CobraPlayer player)
        {
            foreach (var playerInList in playerCardInfo)
            {
                if (playerInList.player.Id() == player.Id())
                {
                    return playerInList;
                }
            }

            return null;
        }
    }

}
