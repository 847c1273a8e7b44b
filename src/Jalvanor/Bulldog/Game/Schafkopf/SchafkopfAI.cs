/*
 * Picks bids, game types, called suits, contra calls and the card to play for a computer player,
 * behind the IAIBehaviour interface and on top of the game's card manager and SchafkopfUtil rules.
 * GetCardToPlay reads the "table" region and gets the legal cards from
 * SchafkopfUtil.GetPossibleCardsToPlay. It then sends them to a heuristic chosen by chosenGametype
 * and by how many cards are already on the table: none, one or two, or three. Each heuristic
 * builds its answer from helpers that filter cards by trump status and sort them by InternalValue.
 * The heuristics share round state: deck minus playedCards gives the cards not yet played,
 * fallenTrumps counts trumps seen, and trumpSuit, calledSuit and calledAceFallen steer the
 * branches. Callers run ResetAI, then the setters for deck, game type, trump and called suit
 * before play, and report every thrown card through CardThrownByPlayer so this card memory stays
 * current.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Schafkopf
{
    /// <summary>
    /// Decision methods take the player as an argument and read that player's "hand" region on
    /// every call, so no hand is cached here; only the round memory below is kept between calls.
    /// </summary>
    public class SchafkopfAI : IAIBehaviour
    {
        List<PlayerAIData> players = new List<PlayerAIData>();

        /// <summary>
        /// Full card set for the round, copied in by SetDeck. GetUnplayedCards subtracts
        /// playedCards from it, and the SchafkopfUtil NumberOfHighest...InCards tests also receive
        /// it. While it is empty there are no unplayed cards, so every "higher card remaining" test
        /// in this class answers false.
        /// </summary>
        protected List<IRegionObject> deck = new List<IRegionObject>();

        /// <summary>
        /// Every card reported through CardThrownByPlayer, in report order; cleared by ResetAI.
        /// </summary>
        List<IRegionObject> playedCards = new List<IRegionObject>();

        /// <summary>
        /// Source of CGManager, through which hands, the "table" region, the team list and team
        /// membership are looked up.
        /// </summary>
        private BaseGame game;

        /// <summary>
        /// Trump suit for solo and ace games. Wenz games pass SUIT.NONE to the legal-card filter
        /// instead, and the local trump filters in Wenz use rank 11 alone. ResetAI sets it to
        /// SUIT.NONE.
        /// </summary>
        private SUIT trumpSuit;

        /// <summary>
        /// Suit whose ace was called in an ace game. It is passed to GetPossibleCardsToPlay and
        /// decides which suit the first member of TeamList[0] leads before that ace has fallen.
        /// </summary>
        private SUIT calledSuit;

        /// <summary>
        /// Threshold for AnnounceGame: the AI bids only when its best possible game type compares
        /// greater than or equal to this value.
        /// </summary>
        private SCHAFKOPFGAMETYPE lowestGameToPlay = SCHAFKOPFGAMETYPE.ACEGAME;

        /// <summary>
        /// Game being played. It selects the heuristic in GetCardToPlay and ChooseContra, and
        /// switches every trump/non-trump filter between the Wenz rule (rank 11) and the
        /// gentlemen-plus-trumpSuit rule. UNDEFINED sends GetCardToPlay to its random fallback.
        /// </summary>
        private SCHAFKOPFGAMETYPE chosenGametype = SCHAFKOPFGAMETYPE.UNDEFINED;

        /// <summary>
        /// Chooses between the two halves of the ace-game lead logic; only SetCalledAceFallen
        /// changes it.
        /// </summary>
        private bool calledAceFallen;

        /// <summary>
        /// Number of reported cards that counted as trump at the moment they were reported;
        /// OpponentsMightHaveTrumpInHands adds it to the player's own trump count.
        /// </summary>
        private int fallenTrumps = 0;

        /// <summary>
        /// Only stores the game; no manager or region is read until a decision method is called.
        /// </summary>
        public SchafkopfAI(BaseGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Prepares for a new round. calledSuit and calledAceFallen are not reset
        /// here, so callers must set or overwrite them before the next round.
        /// </summary>
        public void ResetAI()
        {
            trumpSuit = SUIT.NONE;
            fallenTrumps = 0;
            players.Clear();
            deck.Clear();
            playedCards.Clear();
            // Restores the default bidding threshold, so a threshold raised through
            // SetLowestGameToPlay lasts only until the next reset.
            lowestGameToPlay = SCHAFKOPFGAMETYPE.ACEGAME;
            chosenGametype = SCHAFKOPFGAMETYPE.UNDEFINED;
        }

        /**
         * Setter and Getter
         */
        public void SetTrumpSuit(SUIT s)
        {
            trumpSuit = s;
        }

        public void SetCalledSuit(SUIT s)
        {
            calledSuit = s;
        }

        /// <summary>
        /// Copies the list, so later Add or Remove calls on the caller's list do not change the
        /// deck used for unplayed-card checks; the card objects themselves are shared.
        /// </summary>
        public void SetDeck(List<IRegionObject> d)
        {
            deck = new List<IRegionObject>(d);
        }

        public void SetLowestGameToPlay(SCHAFKOPFGAMETYPE gametype)
        {
            lowestGameToPlay = gametype;
        }

        /// <summary>
        /// Must be set before any card is reported, because CardThrownByPlayer classifies trumps
        /// with the game type in force at that moment; changing it later does not recount
        /// fallenTrumps.
        /// </summary>
        public void SetChosenGametype(SCHAFKOPFGAMETYPE gametype)
        {
            chosenGametype = gametype;
        }

        public void SetCalledAceFallen(bool calledAceFallen)
        {
            this.calledAceFallen = calledAceFallen;
        }

        /// <summary>
        /// Records the card for GetUnplayedCards and raises fallenTrumps when
        /// SchafkopfUtil.CardIsTrump calls it trump under the current chosenGametype and trumpSuit.
        /// Reporting the same card twice adds it twice and counts it twice.
        /// </summary>
        public void CardThrownByPlayer(IRegionObject card, CobraPlayer p, IRegion region)
        {
            playedCards.Add(card);
            if (SchafkopfUtil.CardIsTrump(card, chosenGametype, trumpSuit))
            {
                fallenTrumps++;
            }
        }

        /// <summary>
        /// Reads the shared "table" region fresh on each call; its card count tells the heuristics
        /// whether the player leads (0) or follows (1 to 3). The legal-card filter gets calledSuit
        /// in ace games, SUIT.NONE in Wenz games and trumpSuit in solos.
        /// </summary>
        public IRegionObject GetCardToPlay(CobraPlayer p, IRegion hand)
        {
            List<IRegionObject> table = game.CGManager.GetRegion("table").GetRegionObjectList();

            switch (chosenGametype)
            {

                case SCHAFKOPFGAMETYPE.ACEGAME:

                    List<IRegionObject> acegamecards = SchafkopfUtil.GetPossibleCardsToPlay((ClassicCardGameManager)game.CGManager, chosenGametype, p, table, calledSuit);
                    return GetCardToPlayForAceGame(p, table, acegamecards);

                case SCHAFKOPFGAMETYPE.WENZ:
                case SCHAFKOPFGAMETYPE.WENZTOUT:

                    List<IRegionObject> wenzcards = SchafkopfUtil.GetPossibleCardsToPlay((ClassicCardGameManager)game.CGManager, chosenGametype, p, table, SUIT.NONE);
                    return GetCardToPlayForWenz(p, table, wenzcards);

                case SCHAFKOPFGAMETYPE.SUITSOLO:
                case SCHAFKOPFGAMETYPE.SUITSOLOTOUT:

                    List<IRegionObject> suitsolocards = SchafkopfUtil.GetPossibleCardsToPlay((ClassicCardGameManager)game.CGManager, chosenGametype, p, table, trumpSuit);
                    return GetCardToPlayForSuitSolo(p, table, suitsolocards);

                default:

                    // Any other game type, UNDEFINED included, returns a random card from the
                    // player's whole hand, without the legality filter used in the cases above.
                    return game.CGManager.GetRegion(p, "hand").GetRegionObjectList().GetRandom<IRegionObject>();
            }
        }

        /**
         * Karte ermitteln Rufspiel
         */

        private IRegionObject GetCardToPlayForAceGame(CobraPlayer player, List<IRegionObject> table, List<IRegionObject> validcards)
        {
            // With more than one card in hand, the choice depends on table size. An empty table
            // uses the ace-game lead heuristic; one to three cards use the Wenz follower
            // heuristics. Those still read chosenGametype and trumpSuit, so their trump filters
            // follow the gentlemen-plus-trumpSuit rule here. A table of four or more leaves card
            // null.
            List<IRegionObject> hand = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();

            IRegionObject card = null;

            if (hand.Count > 1)
            {
                if(table.Count == 0)
                {
                    card = GetCardToPlayForAceGameWithZeroCardsOnTable(player, validcards);
                }
                else if(table.Count == 1 || table.Count == 2)
                {
                    card = GetCardToPlayForWenzWithOneOrTwoCardsOnTable(player, table, validcards);
                }
                else if(table.Count == 3)
                {
                    card = GetCardToPlayForWenzWithThreeCardsOnTable(player, table, validcards);
                }
            }
            else
            {
                // With one card left it is played directly; the validity check below still applies
                // to it.
                card = hand[0];
            }

            // A pick that is null or not in validcards, such as a Find that matched nothing, is
            // replaced by a random legal card and a warning is logged.
            if (card != null && validcards.Contains(card))
            {
                return card;
            }

            DebugConsole.LogWarning("card found by ai was null, returning a random valid card!");

            return validcards.GetRandom<IRegionObject>();
        }

        /// <summary>
        /// Leads a trick in an ace game. The branch depends first on calledAceFallen, then on
        /// whether the player belongs to TeamList[0], and, for that team before the ace falls, on
        /// whether the player is its first member. Each path returns a card from validcards or
        /// null; GetCardToPlayForAceGame turns null into a random legal card.
        /// </summary>
        private IRegionObject GetCardToPlayForAceGameWithZeroCardsOnTable(CobraPlayer player, List<IRegionObject> validcards)
        {
            if (calledAceFallen)
            {
                // Members of TeamList[0] after the called ace has fallen.
                if (game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]))
                {
                    // find a trump not more then Ten and play it
                    List<IRegionObject> validTrumps = new List<IRegionObject>(validcards);
                    // Drops trumpSuit cards of rank 10 and rank 1 from the copy, so the
                    // highest-trump lead below never spends those two. Example: holding the
                    // trumpSuit rank 1, the trumpSuit rank 10 and one gentlemen card, only the
                    // gentlemen card stays as a trump to lead.
                    validTrumps.RemoveAll(c => ((ClassicCard)c.GetData()).Suit == trumpSuit && (((ClassicCard)c.GetData()).Rank == 10 || ((ClassicCard)c.GetData()).Rank == 1));
                    if (SchafkopfUtil.TrumpInCards(validTrumps, trumpSuit, chosenGametype))
                    {
                        return GetHighestTrumpInCards(validTrumps);
                    }

                    // Reaching here means that any trump still held is a trumpSuit rank 1 or rank
                    // 10 card.
                    if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                    {

                        // if opponent has trump already played and has Ace or Six, play lowest
                        if (OpponentsMightHaveTrumpInHands(player))
                        {

                            // play lowest trump 
                            if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype) && ((ClassicCard)GetLowestTrumpInCards(validcards).GetData()).Rank == 10)
                            {
                                // When the lowest trump held is the trumpSuit rank 10, the highest
                                // plain card is led instead of the lowest one.
                                return GetHighestCardOfNonTrumpInCards(validcards);
                            }
                            else
                            {
                                return GetLowestCardOfNonTrumpInCards(validcards);
                            }
                        }
                        else
                        {

                            // The opponents hold no trumps here, so this card can only lose to a
                            // higher card of its own suit. HigherCardsOfSuitThenCardRemaining
                            // checks every unplayed card, the player's own hand included.
                            IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);

                            if (HigherCardsOfSuitThenCardRemaining(card))
                            {
                                // play lowest or trump, since higher cards exist
                                if (SchafkopfUtil.CardInCards(validcards, 1, trumpSuit) || SchafkopfUtil.CardInCards(validcards, 10, trumpSuit))
                                {
                                    // Only reached when the player holds the trumpSuit rank 1 or
                                    // rank 10. GetHighestTrumpInCards also considers gentlemen
                                    // cards, so whichever trump has the largest InternalValue is
                                    // led.
                                    return GetHighestTrumpInCards(validcards);
                                }
                                else
                                {
                                    return GetLowestCardOfNonTrumpInCards(validcards);
                                }
                            }
                            else
                            {
                                return card;
                            }
                        }
                    }
                    else
                    {
                        // No plain card left, so the cheapest trump is led.
                        return GetLowestTrumpInCards(validcards);
                    }

                }
                else
                {

                    // Players outside TeamList[0] after the called ace has fallen: holding a
                    // rank-1 card outside trumpSuit among the legal cards triggers a rank-1 lead.
                    if (validcards.Exists(c => (((ClassicCard)c.GetData()).Rank == 1) && (!(((ClassicCard)c.GetData()).Suit == trumpSuit))))
                    {
                        // play highest Ace
                        return validcards.Find(c => ((ClassicCard)c.GetData()).Rank == 1);
                    }
                    else
                    {

                        // With no trumps among the opponents, the highest plain card is led when
                        // nothing higher of its suit is still unplayed; otherwise the lowest trump
                        // or the lowest plain card is led.
                        if (!OpponentsMightHaveTrumpInHands(player))
                        {

                            if (!SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                return GetLowestTrumpInCards(validcards);
                            }

                            IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);

                            if (HigherCardsOfSuitThenCardRemaining(card))
                            {
                                if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                                {
                                    // play lowest trump 
                                    return GetLowestTrumpInCards(validcards);
                                }
                                else
                                {
                                    return GetLowestCardOfNonTrumpInCards(validcards);
                                }
                            }
                            else
                            {
                                return card;
                            }
                        }
                        else
                        {

                            // Opponents may still trump, so a plain card worth under 10 is given
                            // up first to keep the points of a lost trick low. Example: with plain
                            // cards of Value 0 and Value 11 the test holds, and the plain card
                            // with the lowest InternalValue is played.
                            if (validcards.Exists(c => ((ClassicCard)c.GetData()).Value < 10 && (!(((ClassicCard)c.GetData()).Suit == trumpSuit))))
                            {
                                return GetLowestCardOfNonTrumpInCards(validcards);
                            }
                            else
                            {
                                if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                                {
                                    return GetLowestTrumpInCards(validcards);
                                }
                                else
                                {
                                    // play lowest non Trump
                                    return GetLowestCardOfNonTrumpInCards(validcards);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Before the called ace has fallen, members of TeamList[0].
                if (game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]))
                {

                    int nrOfGentleMen;
                    int nrOfCalledSuitCards;
                    bool tenIsCalled;
                    List<IRegionObject> noTrumpCards;

                    // The first member of TeamList[0] leads the called suit unless the hand is
                    // heavy in trumps.
                    if (game.CGManager.TeamList[0].MemberList[0].Player == player)
                    {

                        // if has a lot of gentlemen get highest trump and play it
                        if (SchafkopfUtil.GetNumberOfGentleMenCards(validcards) > 3 && SchafkopfUtil.GetNumberOfCardsOfSuit(trumpSuit, validcards) > 5)
                        {
                            // Taken with more than three gentlemen cards and more than five
                            // trumpSuit cards among the legal cards, for example 4 and 6; three
                            // gentlemen cards never qualify.
                            return GetHighestTrumpInCards(validcards);
                        }

                        // nrOfGentleMen here holds the count of calledSuit cards in validcards.
                        nrOfGentleMen = SchafkopfUtil.GetNumberOfCardsOfSuit(calledSuit, validcards);

                        tenIsCalled = validcards.Exists(c => ((ClassicCard)c.GetData()).Suit == calledSuit && ((ClassicCard)c.GetData()).Rank == 10);

                        if (nrOfGentleMen == 1)
                        {
                            // A single calledSuit card that is the rank 10 is led while the hand
                            // still has more than six cards; otherwise the lowest calledSuit card,
                            // excluding gentlemen cards, is led.
                            if (tenIsCalled && game.CGManager.GetRegion(player, "hand").GetRegionObjectList().Count > 6)
                            {
                                return validcards.Find(c => ((ClassicCard)c.GetData()).Suit == calledSuit && ((ClassicCard)c.GetData()).Rank == 10);
                            }
                        }

                        // get lowest gentlemen and play it
                        return GetLowestCardOfSuitInCards(calledSuit, validcards);
                    }
                    else
                    {

                        // play gentlemen
                        if (validcards.Exists(c => (((ClassicCard)c.GetData()).Rank == 1) && (!(((ClassicCard)c.GetData()).Suit == trumpSuit))))
                        {
                            // play ace
                            return validcards.Find(c => ((ClassicCard)c.GetData()).Rank == 1 && (!(((ClassicCard)c.GetData()).Suit == trumpSuit)));
                        }
                        else
                        {

                            // Other members of TeamList[0] with no plain-suit ace lead a trump
                            // when they hold one, preferring cards worth under 10. Without trumps,
                            // the calledSuit rank-1 card is looked up, and a failed Find yields
                            // null.
                            if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                            {

                                noTrumpCards = new List<IRegionObject>(validcards);

                                // Keeps only cards with Value below 10; for example Value 2 and 3
                                // stay, Value 10 and 11 go. The highest trump is then sought among
                                // the cards that are left.
                                noTrumpCards.RemoveAll(c => ((ClassicCard)c.GetData()).Value >= 10);

                                if (noTrumpCards.Count > 0)
                                {
                                    return GetHighestTrumpInCards(noTrumpCards);
                                }
                                else
                                {
                                    return GetHighestTrumpInCards(validcards);
                                }
                            }
                            else
                            {

                                // play called card
                                return validcards.Find(c => ((ClassicCard)c.GetData()).Suit == calledSuit && ((ClassicCard)c.GetData()).Rank == 1);
                            }
                        }
                    }

                }
                else
                {

                    // has enough other card and has ace left and has no trump
                    if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                    {
                        // Players outside TeamList[0] who hold plain cards lead a rank-1 card when
                        // they have more than five cards in hand and a plain-suit ace.
                        if (game.CGManager.GetRegion(player, "hand").GetRegionObjectList().Count > 5 && validcards.Exists(c => (((ClassicCard)c.GetData()).Rank == 1) && (!(((ClassicCard)c.GetData()).Suit == trumpSuit))))
                        {
                            return validcards.Find(c => ((ClassicCard)c.GetData()).Rank == 1);
                        }

                        // find lowest non trump card
                        var noTenNoAceCards = new List<IRegionObject>(validcards);
                        // Removes rank 1 and rank 10 cards from the copy. If what is left has no
                        // plain card but has a trump, the lowest of those trumps is led; otherwise
                        // the lowest plain card of the full list is led.
                        noTenNoAceCards.RemoveAll(c => ((ClassicCard)c.GetData()).Rank == 1 || ((ClassicCard)c.GetData()).Rank == 10);
                        if (!SchafkopfUtil.NonTrumpInCards(noTenNoAceCards, trumpSuit, chosenGametype))
                        {
                            // play lowest trump, while aces are in team partners hand
                            if (SchafkopfUtil.TrumpInCards(noTenNoAceCards, trumpSuit, chosenGametype))
                            {
                                // play lowest trump
                                return GetLowestTrumpInCards(noTenNoAceCards);
                            }
                        }
                        return GetLowestCardOfNonTrumpInCards(validcards);
                    }
                    else
                    {
                        // find card into which Teammember can switch Suit

                        // play gentlemen with odd value
                        List<IRegionObject> noGentleMenCards = new List<IRegionObject>(validcards);
                        // No plain cards here, so cards worth 10 or more are set aside and the
                        // lowest trump comes from the cheaper ones when possible. Example: trumps
                        // of Value 0, 2 and 11 leave 0 and 2, and the one with the lower
                        // InternalValue is led.
                        noGentleMenCards.RemoveAll(c => ((ClassicCard)c.GetData()).Value >= 10);

                        if (noGentleMenCards.Count > 0)
                        {
                            return GetLowestTrumpInCards(noGentleMenCards);
                        }
                        else
                        {
                            // play lowest trump
                            return GetLowestTrumpInCards(validcards);
                        }
                    }
                }
            }
        }

        /**
         * Karte ermitteln Wenz
         */

        private IRegionObject GetCardToPlayForWenz(CobraPlayer player, List<IRegionObject> table, List<IRegionObject> validcards)
        {
            // Same dispatch as the ace game: lead on an empty table, follow with one or two or
            // three cards, and play the last card directly. A null pick, a pick outside
            // validcards, or a table of four or more falls back to a random legal card.
            List<IRegionObject> hand = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();

            IRegionObject card = null;

            if (hand.Count > 1)
            {
                if (table.Count == 0)
                {
                    card = GetCardToPlayForWenzWithZeroCardsOnTable(player, validcards);
                }
                else if (table.Count == 1 || table.Count == 2)
                {
                    card = GetCardToPlayForWenzWithOneOrTwoCardsOnTable(player, table, validcards);
                }
                else if (table.Count == 3)
                {
                    card = GetCardToPlayForWenzWithThreeCardsOnTable(player, table, validcards);
                }
            }
            else
            {
                card = hand[0];
            }

            if (card != null && validcards.Contains(card))
            {
                return card;
            }

           DebugConsole.LogWarning("card found by ai was null, returning a random valid card!");

            return validcards.GetRandom<IRegionObject>();
        }

        /// <summary>
        /// Leads in a Wenz-type game. Members of TeamList[0] and other players each split on
        /// OpponentsMightHaveTrumpInHands, then on whether a higher card of the chosen plain card's
        /// suit is still unplayed. The short-suit helper picks the cards to throw away.
        /// </summary>
        private IRegionObject GetCardToPlayForWenzWithZeroCardsOnTable(CobraPlayer player, List<IRegionObject> validcards)
        {
            if (game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]))
            {
                // Opponents may still hold trumps: the highest trump is led if one is held.
                // Otherwise the highest plain card is led only when nothing of its suit outranks
                // it.
                if (OpponentsMightHaveTrumpInHands(player))
                {
                    if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                    {
                        return GetHighestTrumpInCards(validcards);
                    }
                    else
                    {
                        // play highest non trump
                        IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);
                        if (HigherCardsOfSuitThenCardRemaining(card))
                        {
                            // play lowest card
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                        else
                        {
                            return card;
                        }
                    }
                }
                else
                {

                    // The opponents are out of trumps, so a plain card that no unplayed card
                    // outranks wins the trick.
                    IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);

                    if (HigherCardsOfSuitThenCardRemaining(card))
                    {

                        // With more than two rank-11 cards among the legal cards the lowest trump
                        // is led; three qualify, two do not.
                        if (validcards.Count(c => ((ClassicCard)c.GetData()).Rank == 11) > 2)
                        {
                            return GetLowestTrumpInCards(validcards);
                        }

                        // With fewer than four cards in hand, a trump is led whenever one is held.
                        if (game.CGManager.GetRegion(player, "hand").GetRegionObjectList().Count < 4)
                        {
                            if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                return GetLowestTrumpInCards(validcards);
                            }
                        }

                        // Prefers the lowest card worth under 10 from the shortest suit. If none
                        // qualifies, a trump is led, or else the lowest card of the shortest suit
                        // whatever its value.
                        card = GetLowestNonTrumpOfSuitWithLeastAmountOfCards(validcards, true);
                        if (card == null)
                        {

                            if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                return GetLowestTrumpInCards(validcards);
                            }
                            return GetLowestNonTrumpOfSuitWithLeastAmountOfCards(validcards, false);
                        }
                        else
                        {
                            return card;
                        }
                    }
                    else
                    {
                        // player still has higher cards of suit on hand, chances are Wenz is made if plays card
                        return card;
                    }
                }
            }
            else
            {
                // Players outside TeamList[0] use the same plain-card test. Without plain cards,
                // the highest trump is led only when no unplayed trump outranks it; otherwise the
                // lowest trump is led.
                if (OpponentsMightHaveTrumpInHands(player))
                {
                    IRegionObject card = null;
                    if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                    {
                        card = GetHighestCardOfNonTrumpInCards(validcards);

                        if (HigherCardsOfSuitThenCardRemaining(card))
                        {
                            // The card is outranked, so the lowest card of the shortest suit is
                            // led, whatever its value.
                            return GetLowestNonTrumpOfSuitWithLeastAmountOfCards(validcards, false);
                        }
                        else
                        {
                            return card;
                        }
                    }
                    else
                    {
                        card = GetHighestTrumpInCards(validcards);

                        if (HigherTrumpCardsThenCardRemaining(card))
                        {
                            return GetLowestTrumpInCards(validcards);
                        }
                        else
                        {
                            return card;
                        }
                    }
                }
                else
                {
                    // Opponents are out of trumps: the same plain-card choice applies, and with
                    // only trumps in hand the lowest one goes.
                    if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                    {
                        IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);

                        if (HigherCardsOfSuitThenCardRemaining(card))
                        {
                            return GetLowestNonTrumpOfSuitWithLeastAmountOfCards(validcards, false);
                        }
                        else
                        {
                            return card;
                        }
                    }
                    else
                    {
                        return GetLowestTrumpInCards(validcards);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the second or third card of a trick. It serves Wenz games, and ace games through
        /// GetCardToPlayForAceGame, with trump tests following chosenGametype. Members of
        /// TeamList[0] try the card that would win the trick as it stands. Other players first ask
        /// SchafkopfUtil.TeamIsWinning about their own team and check which cards are still
        /// unplayed.
        /// </summary>
        private IRegionObject GetCardToPlayForWenzWithOneOrTwoCardsOnTable(CobraPlayer player, List<IRegionObject> table, List<IRegionObject> validcards)
        {
            if (game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]))
            {

                // CanFollowLeadingSuit tells whether the legal cards hold a match for the lead
                // card, which means any trump when the lead is a trump.
                if (CanFollowLeadingSuit(table[0], validcards))
                {

                    // is able to follow Suit, play highest
                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {
                        IRegionObject card = GetHighestTrumpInCards(validcards);
                        // Simulates the trick with the highest trump added. CalculateWinningCard
                        // on the copy tells whether that card would take the trick now; the
                        // players still to come are not considered.
                        List<IRegionObject> currentTable = new List<IRegionObject>(table);
                        currentTable.Add(card);

                        if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                        {
                            return card;
                        }
                        else
                        {
                            // play lowest trump, since opponent is already winning
                            return GetLowestTrumpInCards(validcards);
                        }
                    }
                    else
                    {
                        // For a plain lead, the highest card of the lead suit, excluding
                        // trump-rank cards, is tried in the same way.
                        IRegionObject card = GetHighestCardOfSuitInCards(((ClassicCard)table[0].GetData()).Suit, validcards);
                        List<IRegionObject> currentTable = new List<IRegionObject>(table);
                        currentTable.Add(card);

                        if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                        {
                            return card;
                        }
                        else
                        {
                            // play lowest card, since opponent is already winning
                            return GetLowestCardOfSuitInCards(((ClassicCard)table[0].GetData()).Suit, validcards);
                        }
                    }
                }
                else
                {
                    // is not able to follow suit 
                    if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                    {

                        // Sums the point Value of the cards on the table. For example Value 11
                        // plus Value 0 gives 11, which reaches the threshold of 10 and makes the
                        // trick worth trumping.
                        int trickpoints = 0;
                        table.ForEach(c => trickpoints += ((ClassicCard)c.GetData()).Value);

                        if (trickpoints >= 10)
                        {
                            // play highest trump 
                            IRegionObject card = GetHighestTrumpInCards(validcards);
                            // Even for a valuable trick, the highest trump is held back while a
                            // higher trump is still unplayed.
                            if (HigherTrumpCardsThenCardRemaining(card))
                            {
                                // play lowest trump if higher trump still remain
                                return GetLowestTrumpInCards(validcards);
                            }
                            else
                            {
                                return card;
                            }
                        }
                        else
                        {

                            if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                // Cheap trick: throws the lowest card worth under 10 from the
                                // shortest suit. Failing that, it throws the lowest plain card if
                                // it is worth under 10, otherwise the lowest trump.
                                IRegionObject card = GetLowestNonTrumpOfSuitWithLeastAmountOfCards(validcards, true);
                                if (card != null)
                                {
                                    return card;
                                }
                                else
                                {
                                    // if card otherwise had value 0, play it otherwise trump
                                    card = GetLowestCardOfNonTrumpInCards(validcards);
                                    if (((ClassicCard)card.GetData()).Value < 10)
                                    {
                                        return card;
                                    }
                                    else
                                    {
                                        return GetLowestTrumpInCards(validcards);
                                    }
                                }

                            }
                            else
                            {
                                // stuck with valuable trumpcards, wich are not needed anymore, play lowest
                                return GetLowestTrumpInCards(validcards);
                            }
                        }
                    }
                    else
                    {
                        // play lowest card, since trick valuable trick anyway
                        return GetLowestCardOfNonTrumpInCards(validcards);
                    }

                }

            }
            else
            {

                // Players outside TeamList[0].
                if (CanFollowLeadingSuit(table[0], validcards))
                {
                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {

                        // Trump lead: when the player's own team is not winning, the highest trump
                        // goes only if no unplayed trump beats it. In every other case the lowest
                        // trump goes.
                        if (!SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit))
                        {
                            IRegionObject card = GetHighestTrumpInCards(validcards);
                            if (!HigherTrumpCardsThenCardRemaining(card))
                            {
                                return card;
                            }
                        }

                        return GetLowestTrumpInCards(validcards);
                    }
                    else
                    {
                        if (SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit))
                        {
                            // Plain lead with the player's own team ahead: if no unplayed card of
                            // the winning card's suit beats it, the highest card of the lead suit
                            // is added to the trick.
                            if (!HigherCardsOfSuitThenCardRemaining(SchafkopfUtil.CalculateWinningCard(table, chosenGametype, trumpSuit)))
                            {
                                return GetHighestCardOfSuitInCards(((ClassicCard)table[0].GetData()).Suit, validcards);
                            }
                        }

                        IRegionObject card = GetHighestCardOfSuitInCards(((ClassicCard)table[0].GetData()).Suit, validcards);
                        // Otherwise the highest card of the lead suit is played when nothing
                        // unplayed of that suit beats it; if something does, the lowest card of
                        // the suit is played.
                        if (!HigherCardsOfSuitThenCardRemaining(card))
                        {
                            return card;
                        }

                        return GetLowestCardOfSuitInCards(((ClassicCard)table[0].GetData()).Suit, validcards);
                    }
                }
                else
                {
                    if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                    {
                        // Holding trump but no card of the lead suit: the lowest trump is played
                        // whenever the player's team is not winning.
                        if (SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit))
                        {
                            // With the team winning and a card on the table owned by a member of
                            // TeamList[0], the highest plain card is added, or the lowest trump
                            // when only trumps are held.
                            if (table.Exists(c => game.CGManager.PlayerIsPartOfTeam(c.GetOwner(), game.CGManager.TeamList[0])))
                            {
                                if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                                {
                                    return GetHighestCardOfNonTrumpInCards(validcards);
                                }
                                else
                                {
                                    return GetLowestTrumpInCards(validcards);
                                }
                            }
                            else
                            {
                                // Otherwise the current winning card is tested for an unplayed
                                // card that beats it, using the trump test or the suit test as it
                                // requires. If one exists the lowest trump is played; if not, the
                                // highest plain card, or the lowest trump when no plain card is
                                // held.
                                var winningcard = SchafkopfUtil.CalculateWinningCard(table, chosenGametype, trumpSuit);
                                bool higher = false;
                                if (SchafkopfUtil.CardIsTrump(winningcard, chosenGametype, trumpSuit))
                                {
                                    higher = HigherTrumpCardsThenCardRemaining(winningcard);
                                }
                                else
                                {
                                    higher = HigherCardsOfSuitThenCardRemaining(winningcard);
                                }

                                if (higher)
                                {
                                    return GetLowestTrumpInCards(validcards);
                                }
                                else
                                {

                                    if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                                    {
                                        return GetHighestCardOfNonTrumpInCards(validcards);
                                    }
                                    else
                                    {
                                        return GetLowestTrumpInCards(validcards);
                                    }
                                }
                            }

                        }
                        else
                        {
                            return GetLowestTrumpInCards(validcards);
                        }
                    }
                    else
                    {
                        // No trump and no card of the lead suit, so only plain cards can be
                        // thrown. The highest goes when the team is winning and either a member of
                        // TeamList[0] has played, or no trump is on the table and nothing unplayed
                        // beats the winning card. Otherwise the lowest goes.
                        if (SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit))
                        {
                            if (table.Exists(c => game.CGManager.PlayerIsPartOfTeam(c.GetOwner(), game.CGManager.TeamList[0])))
                            {
                                return GetHighestCardOfNonTrumpInCards(validcards);
                            }
                            else
                            {
                                if (SchafkopfUtil.TrumpInCards(table, trumpSuit, chosenGametype))
                                {
                                    return GetLowestCardOfNonTrumpInCards(validcards);
                                }
                                else
                                {
                                    IRegionObject winningCard = SchafkopfUtil.CalculateWinningCard(table, chosenGametype, trumpSuit);
                                    if (!HigherCardsOfSuitThenCardRemaining(winningCard))
                                    {
                                        return GetHighestCardOfNonTrumpInCards(validcards);
                                    }
                                    else
                                    {
                                        return GetLowestCardOfNonTrumpInCards(validcards);
                                    }
                                }
                            }

                        }
                        else
                        {
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                    }
                }
            }
        }

        private IRegionObject GetCardToPlayForWenzWithThreeCardsOnTable(CobraPlayer player, List<IRegionObject> table, List<IRegionObject> validcards)
        {

            // Suit of the lead card, passed to IsCardHigher so that comparisons follow the lead.
            SUIT firstCardsuit = ((ClassicCard)table[0].GetData()).Suit;
            // Best card of the three already on the table; candidates are compared with it
            // directly, with no simulated trick.
            IRegionObject winningCard = SchafkopfUtil.CalculateWinningCard(table, chosenGametype, trumpSuit);

            if (game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]))
            {
                // Members of TeamList[0] who can follow play their highest matching card if it
                // beats winningCard, otherwise their lowest, whoever is currently winning.
                if (CanFollowLeadingSuit(table[0], validcards))
                {

                    // is able to follow Suit, play highest
                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {
                        IRegionObject card = GetHighestTrumpInCards(validcards);
                        if (SchafkopfUtil.IsCardHigher((ClassicCard)card.GetData(), (ClassicCard)winningCard.GetData(), trumpSuit, chosenGametype, firstCardsuit))
                        {
                            return card;
                        }
                        else
                        {
                            // play lowest trump, since opponent is already winning
                            return GetLowestTrumpInCards(validcards);
                        }
                    }
                    else
                    {
                        IRegionObject card = GetHighestCardOfSuitInCards(firstCardsuit, validcards);
                        if (SchafkopfUtil.IsCardHigher((ClassicCard)card.GetData(), (ClassicCard)winningCard.GetData(), trumpSuit, chosenGametype, firstCardsuit))
                        {
                            return card;
                        }
                        else
                        {
                            // play lowest card, since opponent is already winning
                            return GetLowestCardOfSuitInCards(firstCardsuit, validcards);
                        }
                    }
                }
                else
                {
                    // is not able to follow suit 
                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {
                        // The player cannot follow a trump lead, so no trump is held and the
                        // lowest plain card is thrown.
                        return GetLowestCardOfNonTrumpInCards(validcards);
                    }
                    else
                    {
                        if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                        {
                            // A trump is winning a plain lead. The player overtrumps with the
                            // highest trump if it beats that trump. Otherwise a plain card is
                            // thrown if one worth under 10 exists, else the lowest trump.
                            if (SchafkopfUtil.CardIsTrump(winningCard, chosenGametype, trumpSuit))
                            {
                                // expensive card went through team members hand for nothing, play higher trump or card
                                IRegionObject card = GetHighestTrumpInCards(validcards);
                                if (SchafkopfUtil.IsCardHigher((ClassicCard)card.GetData(), (ClassicCard)winningCard.GetData(), trumpSuit, chosenGametype, firstCardsuit))
                                {
                                    return card;
                                }
                                else
                                {

                                    // exclude gentle men and arise value
                                    List<IRegionObject> noGentleMenCards = new List<IRegionObject>(validcards);
                                    // Removes cards worth 10 or more from the copy, which the
                                    // check on the next line tests.
                                    noGentleMenCards.RemoveAll(c => ((ClassicCard)c.GetData()).Value >= 10);
                                    if (SchafkopfUtil.NonTrumpInCards(noGentleMenCards, trumpSuit, chosenGametype))
                                    {
                                        return GetLowestCardOfNonTrumpInCards(validcards);
                                    }
                                    else
                                    {
                                        return GetLowestTrumpInCards(validcards);
                                    }
                                }
                            }
                            else
                            {
                                // A plain card is winning a plain lead that the player cannot
                                // follow, so the lowest trump is played to take the trick.
                                return GetLowestTrumpInCards(validcards);
                            }
                        }
                        else
                        {
                            // No trump and no card of the lead suit, so the lowest plain card is
                            // thrown.
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                    }
                }
            }
            else
            {
                if (CanFollowLeadingSuit(table[0], validcards))
                {
                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {
                        // Players outside TeamList[0]: with their own team winning a trump lead
                        // they give the lowest trump; otherwise the highest trump if it beats
                        // winningCard, else the lowest.
                        if (SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit))
                        {
                            return GetLowestTrumpInCards(validcards);
                        }
                        else
                        {
                            IRegionObject card = GetHighestTrumpInCards(validcards);
                            if (SchafkopfUtil.IsCardHigher((ClassicCard)card.GetData(), (ClassicCard)winningCard.GetData(), trumpSuit, chosenGametype, firstCardsuit))
                            {
                                return card;
                            }
                            else
                            {
                                return GetLowestTrumpInCards(validcards);
                            }
                        }
                    }
                    else
                    {
                        IRegionObject card = GetHighestCardOfSuitInCards(firstCardsuit, validcards);

                        // The lowest card of the lead suit goes only when the player's own team is
                        // losing and the highest card cannot win; in every other case the highest
                        // card of the suit is played.
                        if (!SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit) && !SchafkopfUtil.IsCardHigher((ClassicCard)card.GetData(), (ClassicCard)winningCard.GetData(), trumpSuit, chosenGametype, firstCardsuit))
                        {
                            return GetLowestCardOfSuitInCards(firstCardsuit, validcards);
                        }
                        else
                        {
                            return card;
                        }
                    }
                }
                else
                {
                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {
                        // Cannot follow a trump lead: the highest plain card is added when the
                        // player's own team is winning, otherwise the lowest is thrown.
                        if (SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit))
                        {
                            return GetHighestCardOfNonTrumpInCards(validcards);
                        }
                        else
                        {
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                    }
                    else
                    {
                        // Plain lead that the player cannot follow: with the team winning, the
                        // highest plain card is added when one is held. When losing, a trump that
                        // beats winningCard is played, else the lowest plain card, or the lowest
                        // trump when no plain card is held.
                        if (SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit))
                        {
                            if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                return GetHighestCardOfNonTrumpInCards(validcards);
                            }
                            else
                            {
                                return GetLowestCardOfNonTrumpInCards(validcards);
                            }
                        }
                        else
                        {
                            if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                IRegionObject card = GetHighestTrumpInCards(validcards);
                                if (SchafkopfUtil.IsCardHigher((ClassicCard)card.GetData(), (ClassicCard)winningCard.GetData(), trumpSuit, chosenGametype, firstCardsuit))
                                {
                                    return card;
                                }
                                else if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                                {
                                    return GetLowestCardOfNonTrumpInCards(validcards);
                                }
                                else
                                {
                                    return GetLowestTrumpInCards(validcards);
                                }
                            }
                            else
                            {
                                return GetLowestCardOfNonTrumpInCards(validcards);
                            }
                        }
                    }
                }
            }
        }

        /**
         * Karte ermitteln normals Spiel
         */

        private IRegionObject GetCardToPlayForSuitSolo(CobraPlayer player, List<IRegionObject> table, List<IRegionObject> validcards)
        {
            // Same dispatch as the other games, with follower heuristics of its own. Only a null
            // pick is replaced by a random legal card, so a card returned here is not checked
            // against validcards.
            List<IRegionObject> hand = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();

            IRegionObject card = null;

            if (hand.Count > 1)
            {
                if (table.Count == 0)
                {
                    card = GetCardToPlayForSuitSoloWithZeroCardsOnTable(player, validcards);
                }
                else if (table.Count == 1 || table.Count == 2)
                {
                    card = GetCardToPlayForSuitSoloWithOneOrTwoCardsOnTable(player, table, validcards);
                }
                else if (table.Count == 3)
                {
                    card = GetCardToPlayForSuitSoloWithThreeCardsOnTable(player, table, validcards);
                }
            }
            else
            {
                card = hand[0];
            }

            if (card != null)
            {
                return card;
            }

            DebugConsole.LogWarning("card found by ai was null, returning a random valid card!");

            return validcards.GetRandom<IRegionObject>();
        }

        /// <summary>
        /// Leads in a solo. Members of TeamList[0] lead trumps while opponents may hold some, using
        /// the count of gentlemen cards outside their own hand. Other players lead their highest
        /// plain card when nothing unplayed of that suit beats it.
        /// </summary>
        private IRegionObject GetCardToPlayForSuitSoloWithZeroCardsOnTable(CobraPlayer player, List<IRegionObject> validcards)
        {
            if (game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]))
            {
                if (OpponentsMightHaveTrumpInHands(player))
                {

                    if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                    {

                        IRegionObject card = GetHighestTrumpInCards(validcards);
                        // The highest trump is led only when no unplayed trump outranks it;
                        // otherwise the gentlemen count decides what is led.
                        if (HigherTrumpCardsThenCardRemaining(card))
                        {

                            int nrOfGentleMenInPlayersHand = SchafkopfUtil.GetNumberOfGentleMenCards(validcards);
                            int nrOfTotoalGentleMenRemaining = SchafkopfUtil.GetNumberOfGentleMenCards(GetUnplayedCards());
                            // The unplayed cards include the player's own hand, so this difference
                            // is the number of gentlemen cards neither played nor held here.
                            // Example: 2 held and 5 unplayed gives 3.
                            var nrOfGentleMenInTeamPartnersHand = nrOfTotoalGentleMenRemaining - nrOfGentleMenInPlayersHand;

                            if (nrOfGentleMenInTeamPartnersHand > 0)
                            {

                                if (validcards.Exists(c => SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData())))
                                {

                                    List<IRegionObject> gentleMenCards = validcards.FindAll(c => SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()));
                                    // An ascending sort by InternalValue followed by Reverse
                                    // leaves the gentlemen card with the largest InternalValue at
                                    // index 0.
                                    gentleMenCards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
                                    gentleMenCards.Reverse();

                                    // play highest gentle men
                                    return gentleMenCards[0];
                                }
                                else
                                {
                                    // play lowest trump
                                    return GetLowestTrumpInCards(validcards);
                                }
                            }
                            else
                            {
                                // play lowest trump
                                return GetLowestTrumpInCards(validcards);
                            }
                        }
                        else
                        {
                            return card;
                        }

                    }
                    else
                    {
                        // play highest non trump
                        IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);
                        // No trumps held: the highest plain card is led unless an unplayed card of
                        // its suit beats it, in which case the lowest plain card is led.
                        if (HigherCardsOfSuitThenCardRemaining(card))
                        {
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                        else
                        {
                            return card;
                        }
                    }

                }
                else
                {

                    // Opponents are out of trumps. With only trumps in hand the lowest is led;
                    // otherwise the highest plain card goes, unless an unplayed card of its suit
                    // beats it. In that case the lowest trump, or the lowest plain card when no
                    // trump is held, is led.
                    if (!SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                    {
                        return GetLowestTrumpInCards(validcards);
                    }

                    IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);

                    if (HigherCardsOfSuitThenCardRemaining(card))
                    {
                        if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                        {
                            return GetLowestTrumpInCards(validcards);
                        }
                        else
                        {
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                    }
                    else
                    {
                        return card;
                    }
                }
            }
            else
            {
                // Players outside TeamList[0] lead plain cards while they have any.
                if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                {
                    IRegionObject card = GetHighestCardOfNonTrumpInCards(validcards);
                    if (HigherCardsOfSuitThenCardRemaining(card))
                    {
                        card = GetLowestCardOfNonTrumpInCards(validcards);
                        // The lowest plain card is replaced by the lowest trump when the plain
                        // card is worth more than 9 and that trump is worth under 10. Example: a
                        // plain card of Value 10 and a trump of Value 3 lead the trump; a trump of
                        // Value 10 keeps the plain card.
                        if (((ClassicCard)card.GetData()).Value > 9 && SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                        {
                            IRegionObject trumpCard = GetLowestTrumpInCards(validcards);
                            if (((ClassicCard)trumpCard.GetData()).Value < 10)
                            {
                                return trumpCard;
                            }
                        }
                        return card;
                    }
                    else
                    {
                        return card;
                    }
                }
                else
                {
                    if (OpponentsMightHaveTrumpInHands(player))
                    {
                        IRegionObject card = GetLowestTrumpInCards(validcards);

                        // Only trumps held and opponents may still have trump: if even the lowest
                        // trump is worth more than 9 and a gentlemen card is held, the gentlemen
                        // card with the largest InternalValue is led.
                        if (((ClassicCard)card.GetData()).Value > 9 && SchafkopfUtil.GetNumberOfGentleMenCards(validcards) > 0)
                        {
                            List<IRegionObject> gentleMenCards = validcards.FindAll(c => SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()));
                            gentleMenCards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
                            gentleMenCards.Reverse();

                            return gentleMenCards[0];
                        }
                        return card;
                    }
                    else
                    {
                        return GetLowestTrumpInCards(validcards);
                    }
                }
            }
        }

        /// <summary>
        /// Plays the second or third card of a trick in a solo. Members of TeamList[0] play high
        /// only with a card that wins the trick as it stands and that no unplayed card can beat.
        /// Other players split on whether a member of TeamList[0] has already played and, if so,
        /// whether TeamList[0] is currently winning.
        /// </summary>
        private IRegionObject GetCardToPlayForSuitSoloWithOneOrTwoCardsOnTable(CobraPlayer player, List<IRegionObject> table, List<IRegionObject> validcards)
        {
            // Suit of the lead card; the plain-lead branches use it to pick cards of that suit.
            SUIT currentleadingsuit = ((ClassicCard)table[0].GetData()).Suit;

            if (game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]))
            {

                if (CanFollowLeadingSuit(table[0], validcards))
                {

                    // is able to follow Suit, play highest
                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {
                        IRegionObject card = GetHighestTrumpInCards(validcards);
                        List<IRegionObject> currentTable = new List<IRegionObject>(table);
                        currentTable.Add(card);

                        // The card wins the trick as it stands, but it is still held back while a
                        // higher trump is unplayed.
                        if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                        {
                            if (!HigherTrumpCardsThenCardRemaining(card))
                            {
                                return card;
                            }
                        }

                        // play lowest trump, since opponent is already winning
                        return GetLowestTrumpInCards(validcards);
                    }
                    else
                    {
                        IRegionObject card = GetHighestCardOfSuitInCards(currentleadingsuit, validcards);
                        List<IRegionObject> currentTable = new List<IRegionObject>(table);
                        currentTable.Add(card);

                        if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                        {
                            if (!HigherCardsOfSuitThenCardRemaining(card))
                            {
                                return card;
                            }
                        }

                        // play lowest card, since opponent is already winning
                        return GetLowestCardOfSuitInCards(currentleadingsuit, validcards);
                    }
                }
                else
                {
                    // is not able to follow suit 
                    if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                    {

                        // No card of the lead suit but trumps in hand. If opponents may hold
                        // trump, the highest trump goes only when it wins now and no higher trump
                        // is unplayed. Failing that, a plain card worth under 10 is thrown, then
                        // the lowest trump.
                        if (OpponentsMightHaveTrumpInHands(player))
                        {

                            IRegionObject card = GetHighestTrumpInCards(validcards);
                            List<IRegionObject> currentTable = new List<IRegionObject>(table);
                            currentTable.Add(card);

                            if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                            {
                                if (!HigherTrumpCardsThenCardRemaining(card))
                                {
                                    return GetHighestTrumpInCards(validcards);
                                }
                            }

                            // if non trump remaining play lowest of these, since valueless
                            if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                            {

                                // The lowest plain card is thrown only if it is worth under 10,
                                // for example Value 0 or 4; a card worth 10 or 11 falls through to
                                // the lowest trump.
                                card = GetLowestCardOfNonTrumpInCards(validcards);
                                if (((ClassicCard)card.GetData()).Value < 10)
                                {
                                    return card;
                                }

                            }

                            return GetLowestTrumpInCards(validcards);
                        }
                        else
                        {
                            // play lowest trump, since valuable trick anyway
                            return GetLowestTrumpInCards(validcards);
                        }
                    }
                    else
                    {
                        // play lowest card, since valuable trick anyway - might be overruled by higher trump
                        return GetLowestCardOfNonTrumpInCards(validcards);
                    }

                }

            }
            else
            {
                // Players outside TeamList[0] first check whether any card on the table is owned
                // by a member of TeamList[0].
                if (table.Exists(c => game.CGManager.PlayerIsPartOfTeam(c.GetOwner(), game.CGManager.TeamList[0])))
                {

                    // team is winning
                    // is able to follow Suit
                    if (SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.TeamList[0], chosenGametype, trumpSuit))
                    {
                        // TeamList[0] currently winning: when following a trump lead, the highest
                        // trump is tried in the simulated trick and held back if an unplayed trump
                        // beats it. A plain lead gets the lowest card of its suit.
                        if (CanFollowLeadingSuit(table[0], validcards))
                        {

                            if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                            {

                                IRegionObject card = GetHighestTrumpInCards(validcards);
                                List<IRegionObject> currentTable = new List<IRegionObject>(table);
                                currentTable.Add(card);

                                if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                                {
                                    if (!HigherTrumpCardsThenCardRemaining(card))
                                    {
                                        return GetHighestTrumpInCards(validcards);
                                    }
                                }

                                return GetLowestTrumpInCards(validcards);
                            }
                            else
                            {
                                return GetLowestCardOfSuitInCards(currentleadingsuit, validcards);
                            }
                        }
                        else
                        {
                            // Cannot follow with TeamList[0] winning: the lowest plain card on a
                            // trump lead; on a plain lead the lowest trump if held, else the
                            // lowest plain card.
                            if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                            {
                                return GetLowestCardOfNonTrumpInCards(validcards);
                            }
                            else
                            {
                                if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                                {
                                    return GetLowestTrumpInCards(validcards);
                                }
                                else
                                {
                                    return GetLowestCardOfNonTrumpInCards(validcards);
                                }
                            }
                        }
                    }
                    else
                    {

                        // A member of TeamList[0] has played but is not winning.
                        if (CanFollowLeadingSuit(table[0], validcards))
                        {

                            if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                            {

                                // remove all gentle men, to increment winning chances
                                List<IRegionObject> validNonGentleMenTrumps = new List<IRegionObject>(validcards);
                                // Removes gentlemen cards, so the highest trump comes from
                                // trumpSuit cards. Example: one gentlemen card and two trumpSuit
                                // cards leave the two, and the one with the larger InternalValue
                                // is played.
                                validNonGentleMenTrumps.RemoveAll(c => SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()));

                                if (validNonGentleMenTrumps.Count > 0)
                                {
                                    // play highest trump, if possible
                                    return GetHighestTrumpInCards(validNonGentleMenTrumps);
                                }
                                else
                                {
                                    // play lowest gentle men trumps
                                    return GetLowestTrumpInCards(validcards);
                                }
                            }
                            else
                            {
                                // Plain lead that can be followed: the highest non-trump among the
                                // legal cards is played.
                                return GetHighestCardOfNonTrumpInCards(validcards);
                            }
                        }
                        else
                        {
                            // Cannot follow: the highest plain card when one is held, otherwise
                            // the lowest trump.
                            if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                return GetHighestCardOfNonTrumpInCards(validcards);
                            }
                            else
                            {
                                // play possibly higher trump
                                return GetLowestTrumpInCards(validcards);
                            }
                        }
                    }
                }
                else
                {

                    // No card of TeamList[0] on the table yet. Following a trump lead uses the
                    // wins-now-and-unbeatable test; a plain lead gets the lowest card of its suit.
                    // Without a matching card, a trump answers a plain lead and a plain card
                    // answers a trump lead.
                    if (CanFollowLeadingSuit(table[0], validcards))
                    {

                        if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                        {

                            IRegionObject card = GetHighestTrumpInCards(validcards);
                            var currentTable = new List<IRegionObject>(table);
                            currentTable.Add(card);

                            if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                            {
                                if (!HigherTrumpCardsThenCardRemaining(card))
                                {
                                    return card;
                                }
                            }

                            return GetLowestTrumpInCards(validcards);
                        }
                        else
                        {
                            return GetLowestCardOfSuitInCards(currentleadingsuit, validcards);
                        }
                    }
                    else
                    {
                        if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                        {
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                        else
                        {
                            if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                            {
                                return GetLowestTrumpInCards(validcards);
                            }
                            return GetLowestCardOfNonTrumpInCards(validcards);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Plays the fourth card of a trick in a solo. Members of TeamList[0], and other players
        /// whose team is not winning, try to take the trick by simulating it with their highest
        /// matching card. Other players whose team is winning add points or give cheap cards.
        /// </summary>
        private IRegionObject GetCardToPlayForSuitSoloWithThreeCardsOnTable(CobraPlayer player, List<IRegionObject> table, List<IRegionObject> validcards)
        {
            SUIT startsuit = ((ClassicCard)table[0].GetData()).Suit;
            bool playerIsInMyteam = game.CGManager.PlayerIsPartOfTeam(player, game.CGManager.TeamList[0]);

            // True for every member of TeamList[0], and for any other player whose own team, by
            // TeamIsWinning, is not ahead.
            if (playerIsInMyteam || (!playerIsInMyteam && !SchafkopfUtil.TeamIsWinning(game.CGManager, table, game.CGManager.GetTeamByPlayer(player), chosenGametype, trumpSuit)))
            {

                if (CanFollowLeadingSuit(table[0], validcards))
                {

                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {

                        IRegionObject card = GetHighestTrumpInCards(validcards);
                        List<IRegionObject> currentTable = new List<IRegionObject>(table);
                        currentTable.Add(card);

                        if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                        {
                            return card;
                        }
                        else
                        {
                            // play lowest trump, since opponent is already winning
                            return GetLowestTrumpInCards(validcards);
                        }
                    }
                    else
                    {

                        IRegionObject card = GetHighestCardOfSuitInCards(startsuit, validcards);
                        List<IRegionObject> currentTable = new List<IRegionObject>(table);
                        currentTable.Add(card);

                        if (SchafkopfUtil.CalculateWinningCard(currentTable, chosenGametype, trumpSuit).GetOwner() == player)
                        {
                            return card;
                        }
                        else
                        {
                            // play lowest card, since opponent is already winning
                            return GetLowestCardOfSuitInCards(startsuit, validcards);
                        }
                    }
                }
                else
                {
                    // is not able to follow suit 
                    if (SchafkopfUtil.TrumpInCards(validcards, trumpSuit, chosenGametype))
                    {

                        // Point Value total of the three cards on the table; for example Value 4,
                        // 3 and 0 give 7, which still counts as cheap.
                        int trickpoints = 0;
                        table.ForEach(c => trickpoints += ((ClassicCard)c.GetData()).Value);

                        // At 7 or less, a plain card worth under 10 is thrown instead of trumping.
                        // Otherwise, or when that card is worth 10 or more, the trick is trumped.
                        if (trickpoints <= 7 && SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                        {
                            // trick has no big value, play lowest
                            IRegionObject card = GetLowestCardOfNonTrumpInCards(validcards);
                            if (((ClassicCard)card.GetData()).Value < 10)
                            {
                                // play even card with no value
                                return card;
                            }
                        }

                        // play highest trump
                        IRegionObject trumpCard = GetCardInCards(validcards, 1, trumpSuit);

                        // Trumps with the trumpSuit rank 1 card, else the trumpSuit rank 10 card,
                        // else the lowest trump; GetCardInCards returns null when a card is
                        // missing.
                        if (trumpCard == null)
                        {
                            trumpCard = GetCardInCards(validcards, 10, trumpSuit);
                        }

                        if (trumpCard == null)
                        {
                            return GetLowestTrumpInCards(validcards);
                        }
                        else
                        {
                            return trumpCard;
                        }
                    }
                    else
                    {
                        // play lowest card, since trick has no value
                        return GetLowestCardOfNonTrumpInCards(validcards);
                    }
                }
            }
            else
            {

                // A player outside TeamList[0] whose team is winning gives the lowest trump on a
                // trump lead and the highest card of the lead suit on a plain lead. Without a
                // match, the highest plain card goes, or the lowest trump when no plain card is
                // held.
                if (CanFollowLeadingSuit(table[0], validcards))
                {

                    if (SchafkopfUtil.CardIsTrump(table[0], chosenGametype, trumpSuit))
                    {
                        return GetLowestTrumpInCards(validcards);
                    }
                    else
                    {
                        return GetHighestCardOfSuitInCards(startsuit, validcards);
                    }
                }
                else
                {

                    if (SchafkopfUtil.NonTrumpInCards(validcards, trumpSuit, chosenGametype))
                    {
                        return GetHighestCardOfNonTrumpInCards(validcards);
                    }
                    else
                    {
                        return GetLowestTrumpInCards(validcards);
                    }

                }
            }
        }
        

        /// <summary>
        /// Bids when the best game the hand allows compares at least equal to lowestGameToPlay in
        /// the declared order of SCHAFKOPFGAMETYPE; an UNDEFINED result is compared in the same
        /// way.
        /// </summary>
        public bool AnnounceGame(CobraPlayer player)
        {
            List<IRegionObject> cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
            SCHAFKOPFGAMETYPE gametype = GetHighestGametypePossibleToPlay(cards);

            return gametype >= lowestGameToPlay;
        }

        /// <summary>
        /// Returns the same evaluation as AnnounceGame without the threshold, so it can return
        /// UNDEFINED.
        /// </summary>
        public SCHAFKOPFGAMETYPE ChooseGametype(CobraPlayer player)
        {
            List<IRegionObject> cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
            return GetHighestGametypePossibleToPlay(cards);
        }


        /// <summary>
        /// Chooses the suit to call from those that SchafkopfUtil.GetPossibleSuitsToPlayAceGame
        /// allows for the hand.
        /// </summary>
        public SUIT CallAce(CobraPlayer player)
        {
            List<IRegionObject> cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
            List<SUIT> possibleCallSuits = SchafkopfUtil.GetPossibleSuitsToPlayAceGame(cards);

            // A single option is returned without counting cards.
            if (possibleCallSuits.Count == 1)
            {
                return possibleCallSuits[0];
            }

            // Counts the hand's cards in each callable suit.
            Dictionary<SUIT, int> numberOfCardsBySuit = new Dictionary<SUIT, int>();
            possibleCallSuits.ForEach(s =>
            {
                numberOfCardsBySuit.Add(s, SchafkopfUtil.GetNumberOfCardsOfSuit(s, cards));
            });

            // Keeps suits with one or two cards in hand, one of which is that suit's rank 10 card.
            // Example: callable suits with counts 1 (holding its 10), 2 (holding its 10) and 3
            // keep the first two.
            var numberOfCardsBetween1and2 = numberOfCardsBySuit.Where(kvp => kvp.Value <= 2 && kvp.Value > 0 && cards.Exists(c => ((ClassicCard)c.GetData()).Suit == kvp.Key && ((ClassicCard)c.GetData()).Rank == 10)).ToList();

            // Among the kept suits a single-card suit is preferred, else the first kept one in
            // enumeration order. With none kept, the Aggregate below returns the suit with the
            // fewest cards, with ties going to the later entry: counts 2 and 2 pick the second. An
            // empty dictionary makes Aggregate throw InvalidOperationException.
            if (numberOfCardsBetween1and2.Count > 0)
            {

                if (numberOfCardsBetween1and2.Exists(kvp => kvp.Value == 1))
                {
                    // play with one card
                    var sut = numberOfCardsBetween1and2.Find(kvp => kvp.Value == 1);
                    return sut.Key;
                }
                else
                {
                    // play with two cards
                    var sut = numberOfCardsBetween1and2[0];
                    return sut.Key;
                }
            }
            else
            {
                // play with lowest number of cards
                return numberOfCardsBySuit.Aggregate((s1, s2) => s1.Value >= s2.Value ? s2 : s1).Key;
            }
        }

        /// <summary>
        /// Counts hand cards for every SUIT value, NONE included, and returns the suit with the
        /// most. Ties go to the later value in enumeration order, so two suits with 3 cards each
        /// give the later one.
        /// </summary>
        public SUIT ChooseSuit(CobraPlayer player)
        {
            List<IRegionObject> cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();

            var numberOfCardsBySuit = new Dictionary<SUIT, int>();
            Enum.GetValues(typeof(SUIT)).Cast<SUIT>().ToList().ForEach(s =>
            {
                numberOfCardsBySuit.Add(s, SchafkopfUtil.GetNumberOfCardsOfSuit(s, cards));
            });

            // pick biggest group of suits
            return numberOfCardsBySuit.Aggregate((s1, s2) => s1.Value <= s2.Value ? s2 : s1).Key;
        }

        /// <summary>
        /// Dispatches on chosenGametype to a hand-strength test; UNDEFINED and any other value
        /// decline. Only the player's hand and the deck are read, not the cards already played.
        /// </summary>
        public bool ChooseContra(CobraPlayer player)
        {
            List<IRegionObject> cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();

            switch (chosenGametype)
            {
                case SCHAFKOPFGAMETYPE.SUITSOLOTOUT:
                    return ContraInSuitSoloTout(cards);

                case SCHAFKOPFGAMETYPE.WENZTOUT:
                    return ContraInWenzTout(cards);

                case SCHAFKOPFGAMETYPE.SUITSOLO:
                    return ContraInSuitSolo(cards);

                case SCHAFKOPFGAMETYPE.WENZ:
                    return ContraInWenz(cards);

                case SCHAFKOPFGAMETYPE.ACEGAME:
                    return ContraInAceGame(cards);
            }
            return false;
        }

        public bool ChooseRetour(CobraPlayer player)
        {
            return false;
        }

        /// <summary>
        /// Gate: gentlemen cards plus hearts cards must reach 3, for example 2 + 1. Contra is then
        /// said if the hand passes NumberOfHighestObersInCards(2, ...) against deck and holds no
        /// calledSuit card; otherwise gentlemen plus trumpSuit cards must reach 6.
        /// </summary>
        private bool ContraInAceGame(List<IRegionObject> cards)
        {

            if (SchafkopfUtil.GetNumberOfGentleMenCards(cards) + SchafkopfUtil.GetNumberOfCardsOfSuit(SUIT.HEARTS, cards) >= 3)
            {

                if (SchafkopfUtil.NumberOfHighestObersInCards(2, cards, deck) && SchafkopfUtil.GetNumberOfCardsOfSuit(calledSuit, cards) == 0)
                {
                    return true;
                }
                else
                {
                    return SchafkopfUtil.GetNumberOfGentleMenCards(cards) + SchafkopfUtil.GetNumberOfCardsOfSuit(trumpSuit, cards) >= 6;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs at least two rank-11 cards and the NumberOfHighestUntersInCards(2, ...) test, then
        /// either one rank-1 card or all four rank-11 cards. SUIT.NONE is passed as the suit
        /// argument to the rank counter.
        /// </summary>
        private bool ContraInWenz(List<IRegionObject> cards)
        {

            if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) >= 2)
            {
                if (SchafkopfUtil.NumberOfHighestUntersInCards(2, cards, deck))
                {
                    return SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) >= 1 || SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) == 4;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs at least one gentlemen card and at least 4 gentlemen plus trumpSuit cards. A total
        /// of 6 or more always says contra; 4 or 5 need two rank-1 cards counted with trumpSuit.
        /// Example: 1 gentlemen card and 4 trumpSuit cards total 5, so the rank-1 count decides.
        /// </summary>
        private bool ContraInSuitSolo(List<IRegionObject> cards)
        {

            if (SchafkopfUtil.GetNumberOfGentleMenCards(cards) >= 1 && SchafkopfUtil.GetNumberOfGentleMenCards(cards) + SchafkopfUtil.GetNumberOfCardsOfSuit(trumpSuit, cards) >= 4)
            {
                if (SchafkopfUtil.GetNumberOfGentleMenCards(cards) + SchafkopfUtil.GetNumberOfCardsOfSuit(trumpSuit, cards) >= 6)
                {
                    return true;
                }
                else
                {
                    return SchafkopfUtil.NumberOfCardsOfRankInCards(trumpSuit, 1, cards) >= 2;
                }
            }
            return false;
        }

        /// <summary>
        /// With two or more rank-11 cards, three rank-1 cards are required; with fewer, the
        /// highest-Unters test alone decides.
        /// </summary>
        private bool ContraInWenzTout(List<IRegionObject> cards)
        {

            if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) >= 2)
            {
                return SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) >= 3;
            }
            else
            {
                return SchafkopfUtil.NumberOfHighestUntersInCards(2, cards, deck);
            }
        }

        /// <summary>
        /// Needs a gentlemen card and at least five trumpSuit cards; for example 1 and 5 pass,
        /// while 3 and 4 fail.
        /// </summary>
        private bool ContraInSuitSoloTout(List<IRegionObject> cards)
        {
            return SchafkopfUtil.GetNumberOfGentleMenCards(cards) >= 1 && !(SchafkopfUtil.GetNumberOfCardsOfSuit(trumpSuit, cards) < 5);
        }


        /// <summary>
        /// Tries the game types from SUITSOLOTOUT down to ACEGAME and returns the first whose test
        /// passes, or UNDEFINED if none does. The tests read only the given cards, the deck and
        /// SchafkopfUtil.
        /// </summary>
        private SCHAFKOPFGAMETYPE GetHighestGametypePossibleToPlay(List<IRegionObject> cards)
        {
            if (PlaySuitSoloTout(cards))
            {
                return SCHAFKOPFGAMETYPE.SUITSOLOTOUT;
            }
            else if (PlayWenzTout(cards))
            {
                return SCHAFKOPFGAMETYPE.WENZTOUT;
            }
            else if (PlaySuitSolo(cards))
            {
                return SCHAFKOPFGAMETYPE.SUITSOLO;
            }
            else if (PlayWenz(cards))
            {
                return SCHAFKOPFGAMETYPE.WENZ;
            }
            else if (PlayAceGame(cards))
            {
                return SCHAFKOPFGAMETYPE.ACEGAME;
            }
            return SCHAFKOPFGAMETYPE.UNDEFINED;
        }

        /// <summary>
        /// Requires at least four gentlemen cards and passing both the highest-Obers and the
        /// highest-Unters tests against deck.
        /// </summary>
        private bool PlaySuitSoloTout(List<IRegionObject> cards)
        {
            int nrOfGentleMen = SchafkopfUtil.GetNumberOfGentleMenCards(cards);

            if (nrOfGentleMen >= 4)
            {
                if (SchafkopfUtil.NumberOfHighestObersInCards(2, cards, deck))
                {
                    if (SchafkopfUtil.NumberOfHighestUntersInCards(2, cards, deck))
                    {

                        // has 4 higher obers and untern and play suitsolo, if all cards are possible trumps
                        if (SchafkopfUtil.AllCardsArePossibleTrump(cards))
                        {
                            return true;
                        }
                        else
                        {
                            // Otherwise the best possible trump suit must give at least 6 trumps.
                            // At exactly 7, either a rank 1 or a rank 10 card of that suit, by
                            // NonTrumpCardOfRankInCards, is enough. At any other count from 6 up,
                            // both are needed, or two rank-1 cards by NumberOfCardsOfRankInCards.
                            if (SchafkopfUtil.MaxNumberOfPossibleTrumps(cards, false) >= 6)
                            {

                                SUIT trump = SchafkopfUtil.GetPossibleTrumpWithMaxNumberOfTrumps(cards);

                                if (SchafkopfUtil.MaxNumberOfPossibleTrumps(cards, false) == 7)
                                {

                                    if (SchafkopfUtil.NonTrumpCardOfRankInCards(trump, 1, cards) || SchafkopfUtil.NonTrumpCardOfRankInCards(trump, 10, cards))
                                    {
                                        return true;
                                    }
                                    else
                                    {
                                        return false;
                                    }

                                }
                                else
                                {

                                    if (SchafkopfUtil.NonTrumpCardOfRankInCards(trump, 1, cards) && SchafkopfUtil.NonTrumpCardOfRankInCards(trump, 10, cards))
                                    {
                                        return true;
                                    }

                                    if (SchafkopfUtil.NumberOfCardsOfRankInCards(trump, 1, cards) == 2)
                                    {
                                        return true;
                                    }

                                    return false;
                                }
                            }
                            return false;
                        }
                    }
                    return false;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Requires three or more rank-11 cards. With all four and fewer than two rank-1 cards,
        /// CardsInHandOfSameRank over ranks 1, 10 and 13 alone decides. Otherwise three rank-1
        /// cards, or CardsInHandOfSameRank over ranks 1 and 10, are enough. Example: 4 rank-11 and
        /// 2 rank-1 cards skip the first test and need a third rank-1 card or the ranks 1 and 10
        /// test.
        /// </summary>
        private bool PlayWenzTout(List<IRegionObject> cards)
        {
            if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) >= 3)
            {

                if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) == 4)
                {

                    if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) < 2)
                    {

                        List<int> ranks = new List<int>();
                        ranks.Add(1);
                        ranks.Add(10);
                        ranks.Add(13);

                        if (SchafkopfUtil.CardsInHandOfSameRank(ranks, cards))
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }

                if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) >= 3)
                {
                    return true;
                }

                List<int> ranks2 = new List<int>();
                ranks2.Add(1);
                ranks2.Add(10);

                if (SchafkopfUtil.CardsInHandOfSameRank(ranks2, cards))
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

        /// <summary>
        /// With three or more rank-12 cards, at least 3 possible trumps pass, while exactly 2 also
        /// need a rank-1 card of the best trump suit by NonTrumpCardOfRankInCards. With exactly two
        /// rank-12 cards and a rank-11 card, three rank-11 cards or at least 2 possible trumps
        /// pass. Any other hand fails.
        /// </summary>
        private bool PlaySuitSolo(List<IRegionObject> cards)
        {
            if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 12, cards) >= 3)
            {

                if (SchafkopfUtil.MaxNumberOfPossibleTrumps(cards, true) >= 2)
                {

                    if (SchafkopfUtil.MaxNumberOfPossibleTrumps(cards, true) >= 3)
                    {
                        return true;
                    }
                    else
                    {
                        SUIT trump = SchafkopfUtil.GetPossibleTrumpWithMaxNumberOfTrumps(cards);

                        if (SchafkopfUtil.NonTrumpCardOfRankInCards(trump, 1, cards))
                        {
                            return true;
                        }

                        return false;
                    }
                }
                return false;
            }
            else if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 12, cards) == 2 && SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) >= 1)
            {

                if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) >= 3)
                {
                    return true;
                }

                if (SchafkopfUtil.MaxNumberOfPossibleTrumps(cards, true) >= 2)
                {
                    return true;
                }

                return false;
            }
            return false;
        }

        /// <summary>
        /// Needs two or more rank-11 cards. With three or more, two rank-1 cards suffice. With
        /// exactly two, the highest-Unters test and two rank-1 cards are needed.
        /// </summary>
        private bool PlayWenz(List<IRegionObject> cards)
        {
            if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) >= 2)
            {
                if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 11, cards) >= 3)
                {
                    if (SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) >= 2)
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    if (SchafkopfUtil.NumberOfHighestUntersInCards(2, cards, deck) && SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) >= 2)
                    {
                        return !(SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) == 2 && SchafkopfUtil.NumberOfCardsOfRankInCards(SUIT.NONE, 1, cards) < 1);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Needs CanPlayAceGameWithHand and at least three gentlemen cards. It then passes with
        /// five gentlemen cards, or two hearts cards, or one hearts card that is a rank 1 card by
        /// NonTrumpCardOfRankInCards. Holding 3 or 4 gentlemen cards and no hearts card fails.
        /// </summary>
        private bool PlayAceGame(List<IRegionObject> cards)
        {

            if (SchafkopfUtil.CanPlayAceGameWithHand(cards) && SchafkopfUtil.GetNumberOfGentleMenCards(cards) >= 3)
            {
                if (SchafkopfUtil.GetNumberOfGentleMenCards(cards) >= 5)
                {
                    return true;
                }
                else if (SchafkopfUtil.GetNumberOfCardsOfSuit(SUIT.HEARTS, cards) >= 2)
                {
                    return true;
                }
                else if (SchafkopfUtil.GetNumberOfCardsOfSuit(SUIT.HEARTS, cards) == 1)
                {
                    return SchafkopfUtil.NonTrumpCardOfRankInCards(SUIT.HEARTS, 1, cards);
                }
            }
            return false;
        }


        /**
         * 
         * 
         * Sonstige Hilfsmethoden
         * 
         * 
         */

        private List<IRegionObject> GetUnplayedCards()
        {

            // Removes each played card once from a copy of deck, so the result holds every card
            // not yet reported, including the player's own hand. List.Remove skips cards that are
            // not in deck.
            List<IRegionObject> unplayedCards = new List<IRegionObject>(deck);
            foreach (IRegionObject card in playedCards)
            {
                unplayedCards.Remove(card);
            }

            return unplayedCards;
        }

        /// <summary>
        /// For a trump lead any trump follows. For a plain lead only a non-trump card of the lead
        /// card's suit does, so a card of that suit that CardIsTrump counts as trump does not
        /// follow.
        /// </summary>
        private bool CanFollowLeadingSuit(IRegionObject firstCardOnTable, List<IRegionObject> validcards)
        {

            if (SchafkopfUtil.CardIsTrump(firstCardOnTable, chosenGametype, trumpSuit))
            {
                // must play trump
                return validcards.Exists(c => SchafkopfUtil.CardIsTrump(c, chosenGametype, trumpSuit));
            }
            return validcards.Exists(c => !SchafkopfUtil.CardIsTrump(c, chosenGametype, trumpSuit) && ((ClassicCard)c.GetData()).Suit == ((ClassicCard)firstCardOnTable.GetData()).Suit);
        }

        public IRegionObject GetHighestCardOfNonTrumpInCards(List<IRegionObject> cards)
        {
            List<IRegionObject> noTrumpcards = new List<IRegionObject>(cards);
            // In Wenz only the Unters are trumps. In other games all Obers/Unters are removed
            // here, and cards of the trump suit too while a plain card is left.
            noTrumpcards.RemoveAll(c => chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT ? SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()) : ((ClassicCard)c.GetData()).Rank == 11);
            if (chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT && noTrumpcards.Exists(c => ((ClassicCard)c.GetData()).Suit != trumpSuit))
                noTrumpcards.RemoveAll(c => ((ClassicCard)c.GetData()).Suit == trumpSuit);
            // The ascending sort by InternalValue followed by Reverse puts the highest first. The
            // list must keep at least one card, or the index throws ArgumentOutOfRangeException.
            noTrumpcards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            noTrumpcards.Reverse();

            return noTrumpcards[0];
        }

        public IRegionObject GetLowestCardOfNonTrumpInCards(List<IRegionObject> cards)
        {
            List<IRegionObject> noTrumpcards = new List<IRegionObject>(cards);
            // Same filter as the highest variant; the ascending sort leaves the smallest
            // InternalValue at index 0.
            noTrumpcards.RemoveAll(c => chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT ? SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()) : ((ClassicCard)c.GetData()).Rank == 11);
            if (chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT && noTrumpcards.Exists(c => ((ClassicCard)c.GetData()).Suit != trumpSuit))
                noTrumpcards.RemoveAll(c => ((ClassicCard)c.GetData()).Suit == trumpSuit);
            noTrumpcards.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));

            return noTrumpcards[0];
        }

        /// <summary>
        /// Keeps cards of the given suit, then drops gentlemen cards, or rank-11 cards in Wenz
        /// games, so trump-rank cards are never returned as suit cards. After the reversed sort,
        /// index 0 is the highest; the suit must keep at least one card.
        /// </summary>
        public IRegionObject GetHighestCardOfSuitInCards(SUIT suit, List<IRegionObject> cards)
        {
            List<IRegionObject> cardsofsuit = new List<IRegionObject>(cards);
            cardsofsuit.RemoveAll(c => !(((ClassicCard)c.GetData()).Suit == suit));
            cardsofsuit.RemoveAll(c => chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT ? SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()) : ((ClassicCard)c.GetData()).Rank == 11);
            cardsofsuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            cardsofsuit.Reverse();

            return cardsofsuit[0];
        }

        /// <summary>
        /// Same filter in ascending order, lowest first; the suit must keep at least one card after
        /// gentlemen or rank-11 cards are removed.
        /// </summary>
        public IRegionObject GetLowestCardOfSuitInCards(SUIT suit, List<IRegionObject> cards)
        {
            List<IRegionObject> cardsofsuit = new List<IRegionObject>(cards);
            cardsofsuit.RemoveAll(c => !(((ClassicCard)c.GetData()).Suit == suit));
            cardsofsuit.RemoveAll(c => chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT ? SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()) : ((ClassicCard)c.GetData()).Rank == 11);
            cardsofsuit.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));

            return cardsofsuit[0];
        }

        /// <summary>
        /// Keeps gentlemen and trumpSuit cards outside Wenz games, and only rank-11 cards in Wenz
        /// games, then returns the one with the largest InternalValue. Example in a Wenz: three
        /// rank-11 cards and two others leave three candidates.
        /// </summary>
        public IRegionObject GetHighestTrumpInCards(List<IRegionObject> cards)
        {

            List<IRegionObject> trumps = new List<IRegionObject>(cards);
            trumps.RemoveAll(c => chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT ? !SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()) && !(((ClassicCard)c.GetData()).Suit == trumpSuit) : !(((ClassicCard)c.GetData()).Rank == 11));
            trumps.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));
            trumps.Reverse();

            return trumps[0];
        }

        /// <summary>
        /// Same trump filter; the smallest InternalValue comes first, and at least one trump must
        /// be in cards.
        /// </summary>
        public IRegionObject GetLowestTrumpInCards(List<IRegionObject> cards)
        {

            List<IRegionObject> trumps = new List<IRegionObject>(cards);
            trumps.RemoveAll(c => chosenGametype != SCHAFKOPFGAMETYPE.WENZ && chosenGametype != SCHAFKOPFGAMETYPE.WENZTOUT ? !SchafkopfUtil.IsGentleMenCard((ClassicCard)c.GetData()) && !(((ClassicCard)c.GetData()).Suit == trumpSuit) : !(((ClassicCard)c.GetData()).Rank == 11));
            trumps.Sort((x, y) => ((ClassicCard)x.GetData()).InternalValue.CompareTo(((ClassicCard)y.GetData()).InternalValue));

            return trumps[0];
        }

        /// <summary>
        /// Returns the first card with the given rank and suit, or null when List.Find matches
        /// none.
        /// </summary>
        public IRegionObject GetCardInCards(List<IRegionObject> cards, int rank, SUIT suit)
        {
            try
            {
                return cards.Find(c => ((ClassicCard)c.GetData()).Rank == rank && ((ClassicCard)c.GetData()).Suit == suit);
            }
            catch (Exception e)
            {
                return null;
            }

        }

        /// <summary>
        /// Answers false only when the player's own trumps plus fallenTrumps equal exactly 14. For
        /// example, 5 held and 9 fallen give false, while 5 and 8 give true. The target of 14 does
        /// not change with chosenGametype.
        /// </summary>
        public bool OpponentsMightHaveTrumpInHands(CobraPlayer player)
        {

            int playersTrumps = GetNumberOfTrumpsInHand(player);

            return !((playersTrumps + fallenTrumps) == 14);
        }

        /// <summary>
        /// Counts the whole hand, not just the legal cards, with CardIsTrump under the current game
        /// type and trump suit.
        /// </summary>
        public int GetNumberOfTrumpsInHand(CobraPlayer player)
        {
            List<IRegionObject> cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();

            return cards.Count(c => SchafkopfUtil.CardIsTrump(c, chosenGametype, trumpSuit));

        }


        /// <summary>
        /// Searches the unplayed cards, own hand included, for a non-trump of the card's suit that
        /// IsCardHigher ranks above it, passing SUIT.NONE as the lead suit. With an empty deck
        /// there are no unplayed cards and the answer is false.
        /// </summary>
        public bool HigherCardsOfSuitThenCardRemaining(IRegionObject card)
        {
            List<IRegionObject> unplayedCards = new List<IRegionObject>(GetUnplayedCards());

            SUIT suit = ((ClassicCard)card.GetData()).Suit;

            unplayedCards.RemoveAll(c => (!(((ClassicCard)c.GetData()).Suit == suit)));
            unplayedCards.RemoveAll(c => SchafkopfUtil.CardIsTrump(c, chosenGametype, trumpSuit));
            return unplayedCards.Exists(c => SchafkopfUtil.IsCardHigher((ClassicCard)c.GetData(), (ClassicCard)card.GetData(), trumpSuit, chosenGametype, SUIT.NONE));
        }

        /// <summary>
        /// Same search restricted to trumps; the card itself is among the unplayed cards only when
        /// deck contains it and it has not been reported.
        /// </summary>
        public bool HigherTrumpCardsThenCardRemaining(IRegionObject card)
        {

            List<IRegionObject> unplayedCards = new List<IRegionObject>(GetUnplayedCards());

            unplayedCards.RemoveAll(c => !SchafkopfUtil.CardIsTrump(c, chosenGametype, trumpSuit));

            return unplayedCards.Exists(c => SchafkopfUtil.IsCardHigher((ClassicCard)c.GetData(), (ClassicCard)card.GetData(), trumpSuit, chosenGametype, SUIT.NONE));
        }

        /// <summary>
        /// Walks the suits from fewest to most cards, skipping counts of zero, and takes the lowest
        /// card of each through GetLowestCardOfSuitInCards. That helper drops gentlemen or rank-11
        /// cards but not trumpSuit cards. With the flag set, the first such card worth under 10 is
        /// returned, else null after the loop; without the flag, the first suit's card is returned.
        /// An empty list returns null.
        /// </summary>
        public IRegionObject GetLowestNonTrumpOfSuitWithLeastAmountOfCards(List<IRegionObject> cards, bool valueLowerThen10IfPossible)
        {
            if (cards.Count > 0)
            {
                // OrderBy is stable, so suits with equal counts keep the order
                // GetNumberOfCardsBySuit gives them. Example: counts 1 and 3, where the single
                // card is worth 11 and the other suit's lowest is worth 0, return the latter when
                // the flag is set.
                var suitsByAmount = SchafkopfUtil.GetNumberOfCardsBySuit(cards).Where(pair => pair.Value > 0).OrderBy(pair => pair.Value);
                foreach (KeyValuePair<SUIT, int> pair in suitsByAmount)
                {
                    IRegionObject card = GetLowestCardOfSuitInCards(pair.Key, cards);

                    if (valueLowerThen10IfPossible)
                    {
                        if (((ClassicCard)card.GetData()).Value < 10)
                        {
                            return card;
                        }
                    }
                    else
                    {
                        return card;
                    }
                }
            }
            return null;
        }
    }
}
