/*
 * Holds static Wizard trick rules that read the player's "hand" region, the shared "table" region
 * and per-player "discard-pile" regions through a BaseGame that SetGame stores. Most methods
 * depend on that game, so SetGame must run before them. Cards are compared through ClassicCard
 * data. InternalValue 15 is what HasWizard tests for and 1 is what HasJester tests for, and both
 * are ranked apart from ordinary suited cards. The leading suit is recomputed from the table on
 * each call. GetValidCards decides legal plays, CalculateWinningCard and IsCardHigher rank cards,
 * and the remaining helpers pick cards by suit and value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Wizard {
    public class WizardUtil {
        /// <summary>
        /// Shared by every static method. It stays null until SetGame is called.
        /// </summary>
        private static BaseGame game;

        public static void SetGame(BaseGame p_game) {
            game = p_game;
        }

        /// <summary>
        /// NONE and any suit not tested below fall through to the no-trump key.
        /// </summary>
        public static string SuitKey(SUIT suit) {
            if (suit == SUIT.SPADES) {
                return "game.button.people";
            }
            if (suit == SUIT.HEARTS) {
                return "game.button.dwarves";
            }
            if (suit == SUIT.CLUBS) {
                return "game.button.elves";
            }
            if (suit == SUIT.DIAMONDS) {
                return "game.button.giants";
            }
            return "game.button.notrump";
        }

        /// <summary>
        /// A card is playable only if its data Id matches exactly one valid card and its owner has
        /// no card on the table yet. If the owner already played this trick, the result is false
        /// whatever the card is.
        /// </summary>
        public static bool CanPlayCard(SUIT trumpSuit, CobraPlayer player, IRegionObject cardToCheck) {
            return GetValidCards(trumpSuit, player).Count(value => value.GetData().Id == cardToCheck.GetData().Id) == 1 &&
                   GetTableCards().Count(value => value.GetOwner().Id() == cardToCheck.GetOwner().Id()) == 0;
        }
        /// <summary>
        /// Copies the valid cards into a new list that the caller may change.
        /// </summary>
        public static List<IRegionObject> GetPossibleCardsToPlay(SUIT trumpSuit, CobraPlayer player) {
            var allCards = new List<IRegionObject>();
            var validCards = GetValidCards(trumpSuit, player);
            foreach (var card in validCards) {
                allCards.Add(card);
            }
            return allCards;
        }

        public static List<IRegionObject> GetValidCards(SUIT trumpSuit, CobraPlayer player) {
            var validCards = new List<IRegionObject>();
            var unfilteredHand = new List<IRegionObject>();
            var tableCards = GetTableCards();
            // The hand is copied into a fresh list, so the list returned below is not the region's
            // own list.
            unfilteredHand.AddRange(game.CGManager.GetRegion(player, "hand").GetRegionObjectList());
            var hasWizard = HasWizard(unfilteredHand);
            var hasJester = HasJester(unfilteredHand);
            // Any card may be played when the table is empty, when the first table card has value
            // 15, or when the hand holds no card of the leading suit.
            if (tableCards.Count == 0 || ((ClassicCard)tableCards[0].GetData()).InternalValue == 15 || !CanFollow(unfilteredHand)) {
                return unfilteredHand;
            }
            var leadingSuit = GetLeadingSuit();
            // Collects value-1 cards, then value-15 cards, then leading-suit cards. Each group may
            // be played alongside following suit.
            if (hasJester) {
                validCards.AddRange(GetCardsWithInternalValue(unfilteredHand, 1));
            }
            if (hasWizard) {
                validCards.AddRange(GetCardsWithInternalValue(unfilteredHand, 15));
            }
            if (CanFollow(unfilteredHand)) {
                validCards.AddRange(GetCardsOfSuit(unfilteredHand, leadingSuit));
            }
           
            // With no leading suit, the table holds only value-1 and value-15 cards, so the whole
            // hand stays playable.
            if (validCards.Count == 0 || leadingSuit == SUIT.NONE) {
                return unfilteredHand;
            }
            return validCards;
        }
        public static List<IRegionObject> GetTableCards() {
            return game.CGManager.GetRegion("table").GetRegionObjectList();
        }

        /// <summary>
        /// Checks in priority order. The first value-15 card in list order wins. Otherwise the
        /// highest trump wins when a trump suit is set and present. Otherwise the highest card of
        /// the table's leading suit wins. The result can be null when GetHighestCardOfSuit finds
        /// nothing.
        /// </summary>
        public static IRegionObject CalculateWinningCard(List<IRegionObject> cards, SUIT trumpSuit) {
            IRegionObject currentWinningCard = null;
            if (HasWizard(cards)) {
                currentWinningCard = GetCardsWithInternalValue(cards, 15).First();
            } else if (trumpSuit != SUIT.NONE && HasTrump(cards, trumpSuit)) {
                currentWinningCard = GetHighestCardOfSuit(cards, trumpSuit);
            } else {
                currentWinningCard = GetHighestCardOfSuit(cards, GetLeadingSuit());
            }
            // If every player put down a value-1 card, the first card in the list wins. For
            // example, with 4 players and four 1s, it is cards[0].
            if (GetCardsWithInternalValue(cards, 1).Count == game.CGManager.Room.Players.Count) {
                currentWinningCard = cards.First();
            }
            return currentWinningCard;
        }
        /// <summary>
        /// Tests for at least one card of the leading suit currently on the table.
        /// </summary>
        public static bool CanFollow(List<IRegionObject> validCards) {
            var cardsOfSuit = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == GetLeadingSuit());
            return !(cardsOfSuit.Count == 0);
        }
        public static bool HasTrump(List<IRegionObject> validCards, SUIT trumpSuit) {
            var cardsOfSuit = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == trumpSuit);
            return !(cardsOfSuit.Count == 0);
        }
        /// <summary>
        /// True when at least one card is not of the trump suit.
        /// </summary>
        public static bool HasNoneTrump(List<IRegionObject> validCards, SUIT trumpSuit) {
            var cardsOfSuit = validCards.FindAll(x => !(((ClassicCard)x.GetData()).Suit == trumpSuit));
            return !(cardsOfSuit.Count == 0);
        }
        public static bool HasWizard(List<IRegionObject> cards) {
            if (GetCardsWithInternalValue(cards, 15).Count != 0) {
                return true;
            }
            return false;
        }
        public static bool HasJester(List<IRegionObject> hand) {
            if (GetCardsWithInternalValue(hand, 1).Count != 0) {
                return true;
            }
            return false;
        }
        /// <summary>
        /// A value 15 already on the table means no card can win. An empty winner, such as an empty
        /// table, means any card wins. Otherwise the card is compared with the current winner.
        /// </summary>
        public static bool CanWin(IRegionObject card, SUIT trumpSuit) {
            var tableCards = new List<IRegionObject>();
            tableCards.AddRange(GetTableCards());
            if (HasWizard(GetTableCards())) {
                return false;
            }
            var currentWinning = CalculateWinningCard(tableCards, trumpSuit);
            if (currentWinning == null) {
                return true;
            }
            var currentWinningCardValue = (ClassicCard)currentWinning.GetData();
            var outcomeValue = (ClassicCard)card.GetData();
            return IsCardHigher(outcomeValue, currentWinningCardValue, trumpSuit);
        }

        /// <summary>
        /// Ranks card1 against card2. A value 15 beats anything. A 1 is higher only against another
        /// 1. Any other card beats a 1. Across suits only a trump wins, and with no trump the
        /// second card holds. Example: hearts 12 against spades 14 is false with spades trump and
        /// true with hearts trump.
        /// </summary>
        public static bool IsCardHigher(ClassicCard card1, ClassicCard card2, SUIT trumpSuit) {
            if (card1 == null) {
                return false;
            }
            if (card2 == null) {
                return true;
            }
            if (card1.InternalValue == 15) {
                return true;
            }
            if (card1.InternalValue == 1) {
                if (card2.InternalValue == 1) {
                    return true;
                }
                return false;
            }
            if (card2.InternalValue == 1) {
                return true;
            }
            if (card1.Suit != card2.Suit) {
                if (trumpSuit == SUIT.NONE) {
                    return false;
                }
                return card1.Suit == trumpSuit;
            }
            return card1.InternalValue > card2.InternalValue;
        }
        /// <summary>
        /// True when some card shares the winning card's suit and has a lower InternalValue.
        /// </summary>
        public static bool HasLowerInternalValueOfSuit(List<IRegionObject> validCards, IRegionObject currentWinningCard) {
            return validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == ((ClassicCard)currentWinningCard.GetData()).Suit && ((ClassicCard)x.GetData()).InternalValue 
         < ((ClassicCard)currentWinningCard.GetData()).InternalValue).Count > 0;
        }
        /// <summary>
        /// Tests for any card below 10.
        /// </summary>
        public static bool HasLowInternalValue(List<IRegionObject> validCards) {
            return validCards.FindAll(x => ((ClassicCard)x.GetData()).InternalValue < 10).Count > 0;
        }

        /// <summary>
        /// Tricks won is the discard-pile count divided by the player count using integer division,
        /// so 13 cards with 4 players gives 3. Winning another trick is safe only while the bid for
        /// the player's Id is above that. The bids dictionary must hold that Id.
        /// </summary>
        public static bool SafeToWinTrick(CobraPlayer player, Dictionary<int, int> bids) {
            var cardsWon = game.CGManager.GetRegion(player, "discard-pile").GetRegionObjectList().Count() / game.CGManager.Room.Players.Count;
            if (bids[player.Id()] <= cardsWon) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Value-1 and value-15 cards set no suit, so the lead comes from the first other card in
        /// table order. With none, the result is NONE.
        /// </summary>
        public static SUIT GetLeadingSuit() {
            var tableCardList = GetTableCards();
            foreach (var card in tableCardList) {
                var classicCardValue = (ClassicCard)card.GetData();
                if (classicCardValue.InternalValue != 1 && classicCardValue.InternalValue != 15) {
                    return classicCardValue.Suit;
                }
            }
            return SUIT.NONE;
        }

        public static List<IRegionObject> GetCardsOfSuit(List<IRegionObject> cards, SUIT suit) {
            return cards.FindAll(x => ((ClassicCard)x.GetData()).Suit == suit);
        }

        public static IRegionObject GetCardWithInternalValueAndSuit(List<IRegionObject> cardList, SUIT suit, int internalValue) {
            return cardList.Find(x => ((ClassicCard)x.GetData()).Suit == suit && ((ClassicCard)x.GetData()).InternalValue == internalValue);
        }

        public static List<IRegionObject> GetCardsWithInternalValue(List<IRegionObject> cardList, int internalValue) {
            return cardList.FindAll(x => ((ClassicCard)x.GetData()).InternalValue == internalValue);
        }

        /// <summary>
        /// The list is sorted ascending and then reversed, so index 0 is the highest. If that
        /// highest card has value 1, null is returned, the same as for an empty suit.
        /// </summary>
        public static IRegionObject GetHighestCardOfSuit(List<IRegionObject> validCards, SUIT suit) {
            var cardsOfSuit = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == suit);
            cardsOfSuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            cardsOfSuit.Reverse();
            if (cardsOfSuit.Count == 0) {
                return null;
            }
            if (((ClassicCard)cardsOfSuit[0].GetData()).InternalValue != 1) {
                return cardsOfSuit[0];
            }
            return null;
        }

         /// <summary>
         /// Finds the highest leading-suit card in validCards that still falls below the table's
         /// best leading-suit card. For example, a table best of 11 and a hand of 3, 9 and 12 gives
         /// 9. The table must hold a leading-suit card above 1.
         /// </summary>
         public static IRegionObject GetHighestLowOfSuit(List<IRegionObject> validCards) {
             var leadingSuit = GetLeadingSuit();
             var highestCardOfSuit = (ClassicCard)GetHighestCardOfSuit(GetTableCards(), leadingSuit).GetData();
             var cardsOfSuit = validCards.FindAll(x => ((ClassicCard)x.GetData()).Suit == leadingSuit && ((ClassicCard)x.GetData()).InternalValue < highestCardOfSuit.InternalValue);
             cardsOfSuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
             cardsOfSuit.Reverse();
             if (cardsOfSuit.Count == 0) {
                 return null;
             }
             return cardsOfSuit[0];
         }

        /// <summary>
        /// Uses the table's current leading suit.
        /// </summary>
        public static IRegionObject GetLowestCardOfSuit(List<IRegionObject> cardList) {
            return GetLowestCardOfSuit(cardList, GetLeadingSuit());
        }

        public static IRegionObject GetLowestCardOfSuit(List<IRegionObject> cardList, SUIT suit) {
            var cardsOfSuit = cardList.FindAll(x => ((ClassicCard)x.GetData()).Suit == suit);
            cardsOfSuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            if (cardsOfSuit.Count == 0) {
                return null;
            }
            return cardsOfSuit[0];
        }

        /// <summary>
        /// Orders by value, highest first, among cards that are neither trump nor of the leading
        /// suit. FirstOrDefault returns null when no such card exists.
        /// </summary>
        public static IRegionObject GetHighestNoneTrumpCardNoneFollowCard(List<IRegionObject> cardList, SUIT trumpSuit) {
            var leadingSuit = GetLeadingSuit();
            var noneTrumpCard = from x in cardList.FindAll(x => !(((ClassicCard)x.GetData()).Suit == trumpSuit) && !(((ClassicCard)x.GetData()).Suit == leadingSuit)) orderby ((ClassicCard)x.GetData()).InternalValue descending select x;
            return noneTrumpCard.FirstOrDefault();
        }

        /// <summary>
        /// Considers cards of every suit except trump, so a value-1 card there is the lowest pick.
        /// </summary>
        public static IRegionObject GetLowestNoneTrumpCard(List<IRegionObject> cardList, SUIT trumpSuit) {
            var cardsOfSuit = cardList.FindAll(x => !(((ClassicCard)x.GetData()).Suit == trumpSuit));
            cardsOfSuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            if (cardsOfSuit.Count == 0) {
                return null;
            }
            return cardsOfSuit[0];
        }

        /// <summary>
        /// Only values above 10 count, so a hand with nothing above 10 returns null. A 15 is picked
        /// before a 14.
        /// </summary>
        public static IRegionObject GetHighestCard(List<IRegionObject> cardList) {
            var cardsOfSuit = from x in cardList.FindAll(x => ((ClassicCard)x.GetData()).InternalValue > 10) orderby ((ClassicCard)x.GetData()).InternalValue descending select x;
            return cardsOfSuit.FirstOrDefault();
        }
    }
}
