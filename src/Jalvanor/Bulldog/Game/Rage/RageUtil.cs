/*
 * Holds the trick-taking rules for the Rage game. These cover which suit must be followed, which
 * card wins a trick, and which trump names are allowed, plus shared lookups of card properties.
 * Suits are strings compared case-insensitively through EqualSuits. Only the suits "0" to "5"
 * count as colour suits. Any other suit value, such as the special names that IsTrumpValid
 * rejects, is skipped when working out the led suit.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System.Collections.Generic;
using System.Linq;

namespace JalvaNor.Bulldog.Game.Rage
{
    public static class RageUtil
    {
        private static List<string> colorSuits = new List<string> { "0", "1", "2", "3", "4", "5" };

        /// <summary>
        /// Returns a new copy each time, so callers cannot change the shared list.
        /// </summary>
        public static List<string> ColorSuits => new List<string>(colorSuits);

        /// <summary>
        /// Returns the led suit if the player holds a card of it, otherwise an empty string. The
        /// led suit is the first colour-suit card on the table. If the table holds no colour-suit
        /// card, there is nothing to follow and it also returns an empty string.
        /// </summary>
        public static string CanFollow(List<IRegionObject> playerCards, List<IRegionObject> tableCards)
        {
            var regionObject = GetFirstSuitCard(tableCards);
            if (regionObject == null)
            {
                return string.Empty;
            }

            var suit = regionObject.GetData().Suit();
            var cardsOfSuit = GetCardsOfSuit(playerCards, suit);
            var follow = cardsOfSuit.Count > 0;

            if (follow)
            {
                return suit;
            }

            return string.Empty;
        }

        /// <summary>
        /// Skips non-colour cards. For example, with [card of suit "wild", card of suit "2"] it
        /// returns the "2" card.
        /// </summary>
        public static IRegionObject GetFirstSuitCard(List<IRegionObject> tableCards)
        {
            if (tableCards == null || tableCards.Count <= 0)
            {
                return null;
            }

            foreach (var iRegionObject in tableCards)
            {
                if (CardIsColorSuit(iRegionObject.GetData()))
                {
                    return iRegionObject;
                }
            }

            return null;
        }

        public static bool CardIsColorSuit(RegionObjectBase cardData)
        {
            var suit = cardData.Suit();
            return colorSuits.Contains(suit, System.StringComparer.OrdinalIgnoreCase);
        }

        public static List<IRegionObject> GetCardsOfSuit(IEnumerable<IRegionObject> cards, string suit)
        {
            var ret = new List<IRegionObject>();
            foreach (var regionObject in cards)
            {
                var cardSuit = regionObject.GetData().Suit();
                if (EqualSuits(cardSuit, suit))
                {
                    ret.Add(regionObject);
                }
            }

            return ret;
        }

        /// <summary>
        /// Starts from the first colour-suit card, then replaces it with every card that beats it.
        /// If no colour-suit card is played, the first card wins. Example with trump "3": for cards
        /// ["2"/5, "3"/9, "2"/7], it starts at "2"/5. "3"/9 has a different suit and is trump, so
        /// it takes over. "2"/7 is neither the same suit nor trump, so "3"/9 wins.
        /// </summary>
        public static IRegionObject GetWinningCard(List<IRegionObject> cards, string trumpSuit)
        {
            if (cards == null || cards.Count <= 0)
            {
                return null;
            }

            var firstSuitCard = GetFirstSuitCard(cards);
            if (firstSuitCard == null)
            {
                return cards.First();
            }

            IRegionObject retCard = firstSuitCard;
            foreach (var card in cards)
            {
                if (IsCardHigher(card.GetData(), retCard.GetData(), trumpSuit))
                {
                    retCard = card;
                }
            }

            return retCard;
        }

        /// <summary>
        /// Between suits, only a trump card beats a non-trump card. Within a suit, the rank must be
        /// strictly higher, so on a tie the current card keeps the lead.
        /// </summary>
        public static bool IsCardHigher(RegionObjectBase card, RegionObjectBase otherCard, string trumpSuit)
        {
            if (card == null)
            {
                return false;
            }

            if (otherCard == null)
            {
                return true;
            }

            var suit = card.Suit();
            var otherSuit = otherCard.Suit();

            if (!EqualSuits(suit, otherSuit))
            {
                return EqualSuits(suit, trumpSuit);
            }

            var rank = card.Rank();
            var otherRank = otherCard.Rank();
            return rank > otherRank;
        }

        /// <summary>
        /// Rejects only the five special names, ignoring case. Any other string, including null or
        /// empty, counts as valid.
        /// </summary>
        public static bool IsTrumpValid(string trump)
        {
            var isInvalid = false;
            isInvalid |= EqualSuits(trump, "wild");
            isInvalid |= EqualSuits(trump, "bonus");
            isInvalid |= EqualSuits(trump, "mad");
            isInvalid |= EqualSuits(trump, "change");
            isInvalid |= EqualSuits(trump, "out");
            return !isInvalid;
        }

        /// <summary>
        /// Ordinal and case-insensitive. Two nulls count as equal.
        /// </summary>
        public static bool EqualSuits(string s1, string s2)
        {
            return string.Equals(s1, s2, System.StringComparison.OrdinalIgnoreCase);
        }

        public static string SuitKey(string suit)
        {
            return "game.rage.suit." + suit;
        }

        /// <summary>
        /// Returns true as soon as any object in the region has an owner whose Id matches the
        /// player's. A null region or player gives false.
        /// </summary>
        public static bool HasCardInRegion(IRegion region, CobraPlayer player)
        {
            if (region == null || player == null)
            {
                return false;
            }
            var objs = region.GetRegionObjectList();
            foreach (var iRegionObject in objs)
            {
                if (iRegionObject.GetOwner().Id() == player.Id())
                {
                    return true;
                }
            }

            return false;
        }

        public static string Suit(this RegionObjectBase card)
        {
            return card.GetProperty("suit");
        }

        public static int Rank(this RegionObjectBase card)
        {
            return card.GetPropertyAsInt("rank");
        }

        /// <summary>
        /// Points are read from the "value" property, not from "rank".
        /// </summary>
        public static int Points(this RegionObjectBase card)
        {
            return card.GetPropertyAsInt("value");
        }
    }
}
