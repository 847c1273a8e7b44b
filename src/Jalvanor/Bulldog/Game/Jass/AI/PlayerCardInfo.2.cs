using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.Game.Jass.AI
{
    /// <summary>
    /// What the AI believes about one player: cards known to be held, suits the player signalled as
    /// strong, and suits the player may still hold.
    /// </summary>
    public class PlayerCardInfo
    {
        public List<SUIT> signedHighSuits = new List<SUIT>();
        public List<JassCard> knownCards = new List<JassCard>();

        public CobraPlayer player;
        public CobraPlayer teamMate;
        /// <summary>
        /// Keyed by SuitHelper.NameFromSuit, so these keys must match its output. Every suit starts
        /// as possibly held.
        /// </summary>
        Dictionary<string, bool> infos_hasMoreCardsOfSuit = new Dictionary<string, bool>() { 
    { "CLUBS", true }, 
    { "DIAMONDS", true },
    { "HEARTS", true },
    { "SPADES", true } 
  };

        int hashecode;

        public PlayerCardInfo(CobraPlayer p)
        {
            player = p;
            hashecode = p.GetHashCode();
        }

        public void SetHasMoreCardsOfSuit(SUIT suit, bool b)
        {
            infos_hasMoreCardsOfSuit[SuitHelper.NameFromSuit(suit)] = b;
        }

        /// <summary>
        /// Throws KeyNotFoundException for a suit whose name is not one of the four keys, such as
        /// SUIT.NONE.
        /// </summary>
        public bool HasMoreCardsOfSuit(SUIT suit)
        {
            return infos_hasMoreCardsOfSuit[SuitHelper.NameFromSuit(suit)];
        }

        public override string ToString()
        {
            return string.Format("[KnownCards Info: hashecode={3} has_more_cards_of_{0}={1}, other_high_cards_of_{0}={2}]",
                                 suitsInfos(), string.Join(", ", infos_hasMoreCardsOfSuit.Values.Select(v => v.ToString()).ToArray()), highCardsInfos(), hashecode);
        }


        string suitsInfos()
        {

            return SuitHelper.NameFromSuit(SUIT.CLUBS) + ", " + SuitHelper.NameFromSuit(SUIT.DIAMONDS) + ", " + SuitHelper.NameFromSuit(SUIT.HEARTS) + ", " + SuitHelper.NameFromSuit(SUIT.SPADES);
        }

        string highCardsInfos()
        {
            List<string> suits = new List<string>();
            for (int i = 0; i < signedHighSuits.Count; i++)
            {
                suits.Add(SuitHelper.NameFromSuit(signedHighSuits[i]));
            }
            return "[" + string.Join(",", suits.ToArray()) + "]";
        }

        /// <summary>
        /// Matches players by Id. Returns null when the player has no entry.
        /// </summary>
        public static PlayerCardInfo FindPlayerInList(List<PlayerCardInfo> list, CobraPlayer player)
        {
            foreach (PlayerCardInfo c in list)
            {
                if (c.player.Id() == player.Id())
                {
                    return c;
                }
            }
            return null;
        }
    }
}
