/*
 * Drives a computer player for a Jass card game. It picks a trump mode from hand-strength scores,
 * records what melds and its own played cards reveal, and chooses a card for each trick. The game
 * manager supplies hands, rank orders, the deck lookup and the active mode and trump suit. SetDeck
 * and Init (run by SetTrump and ResetAI) must run before cards are played, because card tracking
 * indexes the RemainingCards tracker and the per-suit indices they create. GetCardToPlay routes
 * each choice to a leading or a following strategy, and CardThrownByPlayer updates the tracking
 * after this seat's card lands on the table. The tracker, the per-player info list and the
 * best-rank indices are static, so every instance reads and writes the same copies.
 */
using JalvaNor.Bulldog.Game.Jass.AI;
using JalvaNor.Bulldog.Game.Jass.Manager;
using JalvaNor.Bulldog.Game.Jass.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace JalvaNor.Bulldog.Game.Jass
{
    public class JassAI : IAIBehaviour
    {
        /// <summary>
        /// Game manager owning the room, teams, regions, the deck lookup, the active trump mode and
        /// trump suit, and the rank-order lists read by getRankAtPosition and
        /// CanWinAllRemainingMoves.
        /// </summary>
        JassGameManager _ccgManager;
        /// <summary>
        /// Unplayed-card tracker built by SetDeck; it stays null until then, so CardThrownByPlayer
        /// and CanWinAllRemainingMoves need SetDeck to have run. Being static, the latest SetDeck
        /// from any instance replaces it for all.
        /// </summary>
        static RemainingCards _remainingCards = null;
        /// <summary>
        /// One entry per room player with known cards, the suits that player is still marked as
        /// holding, the suits they signalled, and their teammate. Static and filled by
        /// PreparePlayerFindings, so entries made by one instance are found and reused by the
        /// others.
        /// </summary>
        static List<PlayerCardInfo> _cardInfo = new List<PlayerCardInfo>();
        /// <summary>
        /// This seat's entry in _cardInfo; CardThrownByPlayer looks it up again before use, because
        /// a ResetAI on any instance replaces the list's entries with new objects.
        /// </summary>
        PlayerCardInfo _myCardInfo;
        CobraPlayer _me;
        CobraPlayer _teamMate;

        /// <summary>
        /// Per suit, the position in that suit's rank order (see getRankAtPosition) of the best
        /// card not yet accounted for, where position 0 is the top rank. Init sets every suit to 0,
        /// and CardThrownByPlayer moves a suit on by one when this seat plays the card at that
        /// position. Entries exist only after Init, so indexing a suit earlier throws.
        /// </summary>
        static Dictionary<SUIT, int> _bestIndexOfRankOfSuitLeft = new Dictionary<SUIT, int>();

        List<SUIT> _highCardsToSign = new List<SUIT>();

        public JassAI(JassGameManager ccgmanager, CobraPlayer p)
        {
            this._ccgManager = ccgmanager;
            this._me = p;
            // GetNextPlayerByTeams is applied twice, taking the seat two steps along the team
            // order from _me; that seat is treated as the partner for signals and for checks on
            // who owns the winning card.
            _teamMate = ccgmanager.GetNextPlayerByTeams(_me);
            _teamMate = ccgmanager.GetNextPlayerByTeams(_teamMate);

            PreparePlayerFindings();
        }

        /// <summary>
        /// Prepares a new deal: clears the static info list, dropping the entries of every
        /// instance, rebuilds it for all room players and sets every suit's best-rank index back to
        /// 0. Other instances keep their old _myCardInfo object until they look it up again.
        /// </summary>
        public void ResetAI()
        {
            _highCardsToSign.Clear();
            _cardInfo.Clear();
            PreparePlayerFindings();
            Init();
        }

        /// <summary>
        /// Adds a PlayerCardInfo for each room player that has none yet, so running it repeatedly
        /// or from several instances creates no duplicates, and points _myCardInfo at this seat's
        /// entry whether it was new or already present.
        /// </summary>
        public void PreparePlayerFindings()
        {
            foreach (CobraPlayer o in _ccgManager.Room.Players)
            {
                PlayerCardInfo ci = PlayerCardInfo.FindPlayerInList(_cardInfo, o);
                if (ci == null)
                {
                    ci = new PlayerCardInfo(o);
                    Team t = _ccgManager.GetTeamByPlayer(o);
                    ci.player = o;
                    // The teammate comes from the player's team: MemberList[0], or MemberList[1]
                    // when the first member is the player itself; only the first two members are
                    // ever looked at.
                    ci.teamMate = t.MemberList[0].Player;
                    if (o.Id() == ci.teamMate.Id())
                    {
                        ci.teamMate = t.MemberList[1].Player;
                    }
                    _cardInfo.Add(ci);
                }
                if (o.Id() == _me.Id())
                {
                    _myCardInfo = ci;
                }
            }
        }

        /// <summary>
        /// Replaces the shared tracker with one built from the given deck; it must run before any
        /// card is thrown, since CardThrownByPlayer calls UseCard on it.
        /// </summary>
        public void SetDeck(List<IRegionObject> deck)
        {
            _remainingCards = new RemainingCards(deck);
        }

        /// <summary>
        /// One player decides the trump (can be an automatic response with no real player behing it)
        /// </summary>
        public void SetTrump(TRUMPMODE mode, SUIT trump)
        {
            // The choice is written straight into the manager, which every mode-dependent method
            // here reads, and the best-rank indices restart at 0 because the rank order depends on
            // the mode.
            _ccgManager.trumpMode = mode;
            _ccgManager.trump = trump;
            Init();
        }

        /// <summary>
        /// Turns a meld announcement into cards that player must hold, stored through AddKnownCard.
        /// A marriage in trump mode yields trump ranks 12 and 13 even when the run is shorter than
        /// three, after which the method stops.
        /// </summary>
        public void SetVote(CobraPlayer player, MeldInfo info)
        {
            if (info.hasMarriage && _ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                AddKnownCard(player, _ccgManager.trump, 12);
                AddKnownCard(player, _ccgManager.trump, 13);
            }
            if (info.followingCards < 3)
            {
                return;
            }
            //Found something -> either stock of 3 of same card or followingCards
            if (info.followingCards == 4)
            {
                // A four-card report worth more than 50 is read as bestCardRank in all four suits.
                // Execution then continues into the run loops below with the same report.
                if (info.meld > 50)
                {
                    List<SUIT> suits = new List<SUIT>() { SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES };
                    foreach (SUIT s in suits)
                    {
                        AddKnownCard(player, s, info.bestCardRank);
                    }
                }
            }
            // In UNDENUFE the run counts upward from bestCardRank, wrapping 13 to 1; for example
            // rank 6 with followingCards 3 adds 6, 7 and 8 of bestCardSuit.
            if (_ccgManager.trumpMode == TRUMPMODE.UNDENUFE)
            {
                int currentRank = info.bestCardRank;
                for (int i = 0; i < info.followingCards; i++)
                {
                    AddKnownCard(player, info.bestCardSuit, currentRank);
                    currentRank++;
                    if (currentRank > 13)
                    {
                        currentRank = 1;
                    }
                }
            }
            else
            {
                // Every other mode counts downward, wrapping below 1 to 13, so rank 1 sits above
                // 13: bestCardRank 1 with followingCards 3 adds 1, 13 and 12.
                int currentRank = info.bestCardRank;
                for (int i = 0; i < info.followingCards; i++)
                {
                    AddKnownCard(player, info.bestCardSuit, currentRank);
                    currentRank--;
                    if (currentRank < 1)
                    {
                        currentRank = 13;
                    }
                }
            }
        }

        /// <summary>
        /// Fetches the card from the manager's deck and adds it to the player's knownCards only
        /// when absent, so a repeated announcement adds nothing twice. The player must already have
        /// an entry in _cardInfo, since the lookup result is used directly.
        /// </summary>
        void AddKnownCard(CobraPlayer player, SUIT suit, int rank)
        {
            JassCard card = _ccgManager.getCardFromDeck(suit, rank);
            PlayerCardInfo ci = PlayerCardInfo.FindPlayerInList(_cardInfo, player);
            if (!ci.knownCards.Contains(card))
            {
                ci.knownCards.Add(card);
            }
        }

        /// <summary>
        /// Creates or resets each suit's entry at position 0, the top of its rank order; every
        /// lookup into _bestIndexOfRankOfSuitLeft depends on this having run.
        /// </summary>
        public void Init()
        {
            SUIT[] suits = new SUIT[] { SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES };
            foreach (SUIT suit in suits)
            {
                _bestIndexOfRankOfSuitLeft[suit] = 0;
            }
        }

        /// <summary>
        /// Get rank at a given position
        /// </summary>
        /// <param name="position"></param>
        /// <param name="suit"></param>
        /// <returns></returns>
        public int getRankAtPosition(int position, SUIT suit = SUIT.NONE)
        {
            // In TRUMP mode the trump suit reads TrumpRankSortIndex and other suits RankSortIndex;
            // OBENABE and UNDENUFE use one list for all suits. Any other mode returns 0, and so
            // does any exception, such as a position past the end of the list. The ranks this file
            // works with are 1 and 6 to 13, so a comparison with that 0 never matches and callers
            // find no best or second-best card once a suit's order runs out.
            try
            {
                switch (_ccgManager.trumpMode)
                {
                    case TRUMPMODE.TRUMP:
                        if (suit == _ccgManager.trump)
                        {
                            return _ccgManager.TrumpRankSortIndex[position];
                        }
                        else
                        {
                            return _ccgManager.RankSortIndex[position];
                        }
                    case TRUMPMODE.OBENABE:
                        return _ccgManager.ObenabeRankSortIndex[position];
                    case TRUMPMODE.UNDENUFE:
                        return _ccgManager.UndenufeRankSortIndex[position];
                    default:
                        return 0;
                }
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Returns the legal moves that beat the winning card, in possibleMoves order, empty when
        /// none do. In TRUMP mode a same-suit card needs a higher TrumpInternalValue (winning suit
        /// is trump) or InternalValue, and any trump beats a non-trump winner. OBENABE compares
        /// ObenabeInternalValue within the suit; UNDENUFE and any other mode fall to the last
        /// branch and compare UndenufeInternalValue within the suit.
        /// </summary>
        public List<IRegionObject> getBetterCards(IRegionObject winningCardObject, List<IRegionObject> possibleMoves)
        {
            List<IRegionObject> betterCards = new List<IRegionObject>();
            JassCard winningCard = (JassCard)winningCardObject.GetData();
            if (_ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                bool winningCardIsTrump = _ccgManager.trump == winningCard.Suit;
                foreach (IRegionObject cardObject in possibleMoves)
                {
                    JassCard card = (JassCard)cardObject.GetData();
                    if (card.Suit == winningCard.Suit)
                    {
                        if (winningCardIsTrump)
                        {
                            if (card.TrumpInternalValue > winningCard.TrumpInternalValue)
                                betterCards.Add(cardObject);
                        }
                        else
                        {
                            if (card.InternalValue > winningCard.InternalValue)
                                betterCards.Add(cardObject);
                        }
                    }
                    else if (!winningCardIsTrump && card.Suit == _ccgManager.trump)
                    {
                        betterCards.Add(cardObject);
                    }
                }
            }
            else if (_ccgManager.trumpMode == TRUMPMODE.OBENABE)
            {
                foreach (IRegionObject cardObject in possibleMoves)
                {
                    JassCard card = (JassCard)cardObject.GetData();
                    if (card.Suit == winningCard.Suit && card.ObenabeInternalValue > winningCard.ObenabeInternalValue)
                    {
                        betterCards.Add(cardObject);
                    }
                }
            }
            else
            {
                foreach (IRegionObject cardObject in possibleMoves)
                {
                    JassCard card = (JassCard)cardObject.GetData();
                    if (card.Suit == winningCard.Suit && card.UndenufeInternalValue > winningCard.UndenufeInternalValue)
                    {
                        betterCards.Add(cardObject);
                    }
                }
            }
            return betterCards;
        }

        /// <summary>
        /// Only this seat's own cards thrown onto the table are processed; other seats' cards and
        /// other regions return at once, so the tracking below learns only from this seat's plays
        /// and the table as it stands.
        /// </summary>
        public void CardThrownByPlayer(IRegionObject cv, CobraPlayer p, IRegion region)
        {
            if (p.Id() != _me.Id())
                return;
            if (region.GetData().Id != "table")
                return;
            // Because _cardInfo is static, a ResetAI on another instance rebuilds it; looking the
            // entry up again keeps this reference pointing at the list's current object, falling
            // back to the old one if none is found.
            _myCardInfo = PlayerCardInfo.FindPlayerInList(_cardInfo, _me) ?? _myCardInfo;
            List<IRegionObject> tableCards = region.GetRegionObjectList();
            JassCard card = (JassCard)cv.GetData();
            // tableCards[0] is the card that opened the trick, so this variable holds the lead
            // suit, not necessarily the card currently winning.
            JassCard winningCard = (JassCard)tableCards[0].GetData();

            // Marks the card as played in the shared tracker, so remaining-card queries stop
            // counting it.
            _remainingCards.UseCard(card);
            // Not following the lead suit records that this seat is out of it. In TRUMP mode a
            // trump is not taken as proof of a void, so only a non-trump discard records it there.
            if (card.Suit != winningCard.Suit)
            {
                if (_ccgManager.trumpMode != TRUMPMODE.TRUMP)
                {
                    _myCardInfo.SetHasMoreCardsOfSuit(winningCard.Suit, false);
                }
                else
                {
                    if (card.Suit != _ccgManager.trump)
                    {
                        _myCardInfo.SetHasMoreCardsOfSuit(winningCard.Suit, false);
                    }
                }
            }

            // The card has left the hand, so it also leaves the set learned from melds.
            _myCardInfo.knownCards.Remove(card);
            // The index moves along the rank order of the card's suit, so in trump mode trump
            // cards follow the trump rank order.
            if (card.Rank == getRankAtPosition(_bestIndexOfRankOfSuitLeft[card.Suit], card.Suit))
            {
                // Moves by one position only: if this seat plays the rank at position 0, the next
                // certainty check looks at position 1. Other seats' cards never move it, since the
                // method returned early for them.
                _bestIndexOfRankOfSuitLeft[card.Suit]++;
            }
            // A single card on the table means this seat led; leading a suit the teammate
            // signalled answers that signal, so the suit is dropped from their signedHighSuits.
            if (tableCards.Count == 1)
            {
                PlayerCardInfo pci = PlayerCardInfo.FindPlayerInList(_cardInfo, _teamMate);
                pci.signedHighSuits.Remove(card.Suit);
                //We are starting the round, which means we have to throw the smallest card if there is no clear sign we can see.
            }
            else
            {
                // Otherwise the most recently placed card is examined as a possible discard
                // signal.
                GetMeaningOfSignedCard(tableCards);
                //We are checking if this card is a sorte-chopfe
            }

            // Once the tracker holds no card of this suit, every player, this seat included, is
            // marked as out of it.
            if (_remainingCards.getNumberOfCardsOfSuitLeft(card.Suit) == 0)
            {
                foreach (PlayerCardInfo pci in _cardInfo)
                {
                    pci.SetHasMoreCardsOfSuit(card.Suit, false);
                }
            }
        }

        /// <summary>
        /// Here we have our first AI logic calculations
        /// </summary>
        /// <param name="p"></param>
        /// <param name="region"></param>
        /// <returns></returns>
        public IRegionObject GetCardToPlay(CobraPlayer p, IRegion region)
        {

            // Only the table region gets a choice; any other region yields null.
            if (region.GetData().Id != "table")
            {
                return null;
            }

            List<IRegionObject> tableCards = region.GetRegionObjectList();
            List<IRegionObject> hand = _ccgManager.GetRegion(p, "hand").GetRegionObjectList();
            // JassUtil decides which cards of p's hand are legal on this table; an empty result
            // yields null and a single legal card is played without further checks.
            List<IRegionObject> possibleMoves = JassUtil.GetPossibleMoves(hand, tableCards, _ccgManager);

            if (possibleMoves.Count == 0)
            {
                return null;
            }
            if (possibleMoves.Count == 1)
            {
                return possibleMoves[0];
            }
            // A null winning card means the table is empty, so this seat leads.
            IRegionObject winningCardObject = JassUtil.GetWinningCard(tableCards, _ccgManager);
            //If no card is on the table we have to play a card which we can signal a infos for the teammate. Not the highest or lowest card.
            if (winningCardObject == null)
            {
                return GetCardToPlayForStartingPlayer(winningCardObject, possibleMoves);
            }
            else
            {
                return GetCardToPlayForNextPlayer(winningCardObject, possibleMoves, tableCards);
            }
        }

        /// <summary>
        /// Chooses a card when following. Holding the lead suit with the teammate winning, it
        /// overtakes only when every legal card would or CanWinAllRemainingMoves is true, otherwise
        /// it plays a smart non-overtaking card; against an opponent it overtakes at random when it
        /// can. Without the lead suit it prefers signal cards. Every path that picks nothing ends
        /// in GetSmartNextMove over all legal cards.
        /// </summary>
        IRegionObject GetCardToPlayForNextPlayer(IRegionObject winningCardObject, List<IRegionObject> possibleMoves, List<IRegionObject> tableCards)
        {
            int r = 0;
            // Falls back to leading when the table is empty.
            if (tableCards.Count == 0)
            {
                return GetCardToPlayForStartingPlayer(winningCardObject, possibleMoves);
            }
            SUIT cardSuit = ((JassCard)tableCards[0].GetData()).Suit;
            bool canFollowSuit = false;
            foreach (IRegionObject o in possibleMoves)
            {
                JassCard cNext = (JassCard)o.GetData();
                if (cNext.Suit == cardSuit)
                {
                    canFollowSuit = true;
                    break;
                }
            }
            if (canFollowSuit) //If we can follow suit
            {
                DebugConsole.Log("I can follow suit");
                if (winningCardObject.GetOwner() == _teamMate) //If my teammate is winning
                {
                    DebugConsole.Log("Teammate is winning");
                    List<IRegionObject> betterCards = getBetterCards(winningCardObject, possibleMoves);
                    if (betterCards.Count > 0)
                    {
                        // When every legal card beats the teammate, overtaking cannot be avoided,
                        // so any one is taken at random.
                        if (betterCards.Count == possibleMoves.Count)
                        {
                            DebugConsole.Log("All moves are better");
                            r = UnityEngine.Random.Range(0, betterCards.Count); //Select a random move, don't select smallest as the other players are really good :(
                            return betterCards[r];
                        }
                        else
                        {
                            if (CanWinAllRemainingMoves())
                            {
                                DebugConsole.Log("Take the trick");
                                r = UnityEngine.Random.Range(0, betterCards.Count);
                                return betterCards[r];
                            }
                            else
                            {
                                DebugConsole.Log("Don't take the trick");
                                //Remove all better cards from possible moves and do a smart next move after that
                                List<IRegionObject> cP = new List<IRegionObject>(possibleMoves);
                                foreach (IRegionObject betterCardsItem in betterCards)
                                {
                                    cP.Remove(betterCardsItem);
                                }
                                return GetSmartNextMove(winningCardObject, cP);
                            }
                        }
                    }
                }
                else
                {
                    // Against an opponent any beating card is chosen at random; with none, control
                    // falls through to the smart move at the end.
                    List<IRegionObject> betterCards = getBetterCards(winningCardObject, possibleMoves);
                    if (betterCards.Count > 0)
                    {
                        DebugConsole.Log("I've got better cards");
                        r = UnityEngine.Random.Range(0, betterCards.Count);
                        return betterCards[r];
                    }
                }
            }
            else
            {
                DebugConsole.Log("I can't follow suit");
                // Zero-value cards of suits this seat wants to point its teammate toward; see
                // GetCardsToSign.
                List<IRegionObject> suitCards = GetCardsToSign(possibleMoves);
                if (winningCardObject.GetOwner() != _teamMate) //If someone else is winning
                {
                    DebugConsole.Log("Teammate is not winning");
                    //First try if we can at least use the signing cards to make other entering friends be able to help
                    List<IRegionObject> betterCards = getBetterCards(winningCardObject, suitCards);
                    if (betterCards.Count > 0)
                    {
                        DebugConsole.Log("Do better sign move");
                        r = UnityEngine.Random.Range(0, betterCards.Count);
                        return betterCards[r];
                    }
                    else
                    {
                        //If we can't at least check if we can hand over to the other team on the next move by putting a number card.
                        //But it would be even better if we check for it's value
                        betterCards = getBetterCards(winningCardObject, possibleMoves);
                        if (betterCards.Count > 0)
                        {
                            DebugConsole.Log("Do better move");
                            r = UnityEngine.Random.Range(0, betterCards.Count);
                            return betterCards[r];
                        }
                    }
                }
                // Also reached with the teammate winning or nothing able to beat: a signal card is
                // discarded through GetSmartNextMove, which only chooses within the list it is
                // given, so the signal is kept.
                if (suitCards.Count > 0)
                {
                    DebugConsole.Log("Do smart sign move");
                    return GetSmartNextMove(winningCardObject, suitCards);
                }
            }

            // Reached when holding the lead suit but no beating card is chosen, or when no signal
            // card exists.
            DebugConsole.Log("Do smart possible move");
            return GetSmartNextMove(winningCardObject, possibleMoves);
        }

        /// <summary>
        /// Chooses a lead card by priority: in TRUMP mode pull trumps with the best trump while
        /// opponents are still marked as holding trumps; else lead a best-remaining card,
        /// non-trumps first; else lead a lower card of a suit where this hand holds the second-best
        /// rank; else a suit the teammate signalled; else a random card, avoiding trumps when a
        /// non-trump exists.
        /// </summary>
        IRegionObject GetCardToPlayForStartingPlayer(IRegionObject winningCardObject, List<IRegionObject> possibleMoves)
        {
            DebugConsole.Log("Starting player");
            // Legal cards of the manager's trump suit, gathered in every mode; outside TRUMP mode
            // they matter only for the random fallback below.
            List<IRegionObject> trumps = JassUtil.GetTrumps(possibleMoves, _ccgManager.trump);
            int r = 0;

            if (_ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                DebugConsole.Log("Mode: trump");
                if (trumps.Count > 0)
                {
                    DebugConsole.Log("Trumps found");
                    if (CheckIfOtherTeamHasTrumpsLeft())
                    {
                        DebugConsole.Log("Opposing team has trumps left");
                        // FindBestTrumpCard may return null, in which case the certain-win checks
                        // take over.
                        IRegionObject c = JassUtil.FindBestTrumpCard(trumps);
                        if (c != null)
                        {
                            DebugConsole.Log("Best trump");
                            return c;
                        }
                    }
                }
            }
            DebugConsole.Log("Calculate certain wins");
            List<IRegionObject> certainCards = new List<IRegionObject>();
            foreach (IRegionObject o in possibleMoves)
            {
                JassCard cNext = (JassCard)o.GetData();
                // A card is certain when its rank is the one at its suit's best-rank index,
                // meaning no higher card of the suit is unaccounted for by this seat's tracking.
                if (cNext.Rank == getRankAtPosition(_bestIndexOfRankOfSuitLeft[cNext.Suit], cNext.Suit))
                {
                    certainCards.Add(o);
                }
            }
            if (certainCards.Count > 0) //We have clear info that this card is the biggest of this suit remaining
            {
                DebugConsole.Log("We've got certain wins");
                if (_ccgManager.trumpMode == TRUMPMODE.TRUMP)
                {
                    //We first try not to lose any trump for no reason
                    List<IRegionObject> nonTrumpCertainCards = new List<IRegionObject>();
                    foreach (IRegionObject o in certainCards)
                    {
                        JassCard cNext = (JassCard)o.GetData();
                        if (cNext.Suit != _ccgManager.trump)
                        {
                            nonTrumpCertainCards.Add(o);
                        }
                    }

                    if (nonTrumpCertainCards.Count > 0)
                    {
                        DebugConsole.Log("I can do a non trump certain move");
                        r = UnityEngine.Random.Range(0, nonTrumpCertainCards.Count);
                        return nonTrumpCertainCards[r];
                    }
                }

                //else we try to do a card signing move
                DebugConsole.Log("I do a random certain move");
                r = UnityEngine.Random.Range(0, certainCards.Count);
                return certainCards[r];
            }
            else
            {
                DebugConsole.Log("Calculate almost certain wins");
                // Offset 1 looks one position below the best remaining rank, giving suits where
                // this hand holds the second-best card.
                List<SUIT> certainSuits = GetCertainWinSuits(possibleMoves, 1);
                if (certainSuits.Count > 0)
                {
                    //Are there cards we know will be winning sometime?
                    DebugConsole.Log("We've got almost certain wins");
                    List<IRegionObject> almostCertainCards = new List<IRegionObject>();
                    foreach (IRegionObject o in possibleMoves)
                    {
                        JassCard cNext = (JassCard)o.GetData();
                        // Every card of such a suit except the second-best one qualifies; for
                        // example if position 1 of hearts is rank 13 and the hand holds hearts 13
                        // and 7, only the 7 is a candidate.
                        if (certainSuits.Contains(cNext.Suit) && cNext.Rank != getRankAtPosition(_bestIndexOfRankOfSuitLeft[cNext.Suit] + 1, cNext.Suit))
                        {
                            //We remove the card because that would be a complete waste . I mean you always play the highest card first -.-
                            almostCertainCards.Add(o);
                        }
                    }
                    if (almostCertainCards.Count > 0)
                    {
                        //Playing highest card first so we remove the winning card position. 
                        DebugConsole.Log("We've got cards to try to make certain wins");
                        r = UnityEngine.Random.Range(0, almostCertainCards.Count);
                        return almostCertainCards[r];
                    }
                }

                List<IRegionObject> cP = new List<IRegionObject>();
                // The teammate's signalled suits come from GetMeaningOfSignedCard; legal cards of
                // those suits are gathered as leads.
                PlayerCardInfo pciTM = PlayerCardInfo.FindPlayerInList(_cardInfo, _teamMate);
                if (pciTM.signedHighSuits.Count > 0)
                {
                    DebugConsole.Log("Teammate signed moves");
                    foreach (IRegionObject o in possibleMoves)
                    {
                        JassCard c = (JassCard)o.GetData();
                        if (pciTM.signedHighSuits.Contains(c.Suit))
                        {
                            cP.Add(o);
                        }
                    }
                }
                if (cP.Count > 0)
                {
                    DebugConsole.Log("I can do a move the teammate signed");
                    r = UnityEngine.Random.Range(0, cP.Count);
                    return cP[r];

                }
                else
                {
                    cP = new List<IRegionObject>(possibleMoves);
                    //If we can't guarantee a winning move and we can't try, lets try to make all other players loose their trumps
                    if (cP.Count > trumps.Count) //If our card possibilities are not only trumps
                    {
                        //Don't play trumps
                        DebugConsole.Log("Removing trumps from random move");
                        // trumps is a subset of possibleMoves, so when cP held more cards than
                        // trumps, at least one non-trump survives the removal and the random pick
                        // below has a card.
                        foreach (IRegionObject o in trumps)
                        {
                            cP.Remove(o);
                        }
                    }
                    DebugConsole.Log("Do random move");
                    r = UnityEngine.Random.Range(0, cP.Count);
                    return cP[r];
                }
            }
        }

        /// <summary>
        /// Returns the suit of each card whose rank sits at its suit's best-rank index plus offset,
        /// in input order: offset 0 finds suits where the hand holds the best remaining card,
        /// offset 1 the second-best.
        /// </summary>
        List<SUIT> GetCertainWinSuits(List<IRegionObject> possibleMoves, int offset = 0)
        {
            List<SUIT> suits = new List<SUIT>();
            foreach (IRegionObject o in possibleMoves)
            {
                JassCard cNext = (JassCard)o.GetData();
                if (cNext.Rank == getRankAtPosition(_bestIndexOfRankOfSuitLeft[cNext.Suit] + offset, cNext.Suit))
                {
                    suits.Add(cNext.Suit);
                }
            }
            return suits;
        }

        /// <summary>
        /// Picks from the given list by point value, skipping trumps in TRUMP mode. When the
        /// teammate's winning card is the best remaining of its suit it feeds them the
        /// highest-value card; otherwise it sheds the lowest-value card. Ties are broken at random.
        /// </summary>
        IRegionObject GetSmartNextMove(IRegionObject winningCardObject, List<IRegionObject> possibleMoves)
        {
            if (possibleMoves.Count == 1)
            {
                return possibleMoves[0];
            }

            if (winningCardObject.GetOwner() == _teamMate)
            {
                JassCard winningCard = (JassCard)winningCardObject.GetData();
                // Requires the index past 0; for example with hearts at index 1, a teammate
                // winning with the rank at position 1 counts as holding the best remaining heart.
                if (_bestIndexOfRankOfSuitLeft[winningCard.Suit] > 0 && winningCard.Rank == getRankAtPosition(_bestIndexOfRankOfSuitLeft[winningCard.Suit], winningCard.Suit))
                {
                    //The other teammate moved the highest card of this suit. Well thanks, now I can usually give him points and do whatever I want
                    List<IRegionObject> cPHigh = new List<IRegionObject>();
                    // Starting at 0 lets zero-value cards tie with the start, so when nothing
                    // scores, every non-trump card becomes a candidate.
                    int currentValue = 0;
                    foreach (IRegionObject o in possibleMoves)
                    {
                        JassCard c = (JassCard)o.GetData();
                        if (_ccgManager.trumpMode != TRUMPMODE.TRUMP || _ccgManager.trump != c.Suit)
                        {
                            int cardValue = GetCardValue(c);
                            if (currentValue < cardValue)
                            {
                                currentValue = cardValue;
                                cPHigh.Clear();
                                cPHigh.Add(o);
                            }
                            else if (currentValue == cardValue)
                            {
                                cPHigh.Add(o);
                            }
                        }
                    }
                    if (cPHigh.Count > 0)
                    {
                        int r = UnityEngine.Random.Range(0, cPHigh.Count);
                        return cPHigh[r];
                    }
                }
            }

            List<IRegionObject> cPLow = new List<IRegionObject>();
            int minValue = 9999; //Seems like infinity
            foreach (IRegionObject o in possibleMoves)
            {
                JassCard c = (JassCard)o.GetData();
                if (_ccgManager.trumpMode != TRUMPMODE.TRUMP || _ccgManager.trump != c.Suit)
                {
                    int cardValue = GetCardValue(c);
                    if (minValue > cardValue)
                    {
                        minValue = cardValue;
                        cPLow.Clear();
                        cPLow.Add(o);
                    }
                    else if (minValue == cardValue)
                    {
                        cPLow.Add(o);
                    }
                }
            }
            // When every card was skipped as a trump, a random card from the whole list is played
            // instead.
            if (cPLow.Count > 0)
            {
                //Lets do the smallest possible card, the other team will probably win it otherwise because they are so damn good
                int r = UnityEngine.Random.Range(0, cPLow.Count);
                return cPLow[r];
            }
            else
            {
                DebugConsole.Log("Possible move size: " + possibleMoves.Count);
                int r = UnityEngine.Random.Range(0, possibleMoves.Count);
                return possibleMoves[r];
            }
        }

        /// <summary>
        /// Point value under the current mode: TrumpValue for the trump suit and Value for others
        /// in TRUMP mode, ObenabeValue or UndenufeValue in those modes, and 0 in any other mode.
        /// </summary>
        int GetCardValue(JassCard card)
        {
            switch (_ccgManager.trumpMode)
            {
                case TRUMPMODE.TRUMP:
                    if (card.Suit == _ccgManager.trump)
                    {
                        return card.TrumpValue;
                    }
                    else
                    {
                        return card.Value;
                    }
                case TRUMPMODE.OBENABE:
                    return card.ObenabeValue;
                case TRUMPMODE.UNDENUFE:
                    return card.UndenufeValue;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Estimates whether this hand could take the remaining tricks if it led; a true answer
        /// lets GetCardToPlayForNextPlayer overtake its own teammate. A suit needs checking when
        /// opponents are marked as holding trumps or that suit; with nothing to check the answer is
        /// true.
        /// </summary>
        bool CanWinAllRemainingMoves()
        {
            bool b = true;
            List<IRegionObject> cardsInHand = _ccgManager.GetRegion(_me, "hand").GetRegionObjectList();
            List<PlayerCardInfo> infoOfOtherPlayers = new List<PlayerCardInfo>();


            // Opponents are the entries whose player is neither this seat nor _teamMate.
            foreach (PlayerCardInfo p in _cardInfo)
            {
                if (p.player.Id() != _me.Id() && p.player.Id() != _teamMate.Id())
                {
                    //Not my team
                    infoOfOtherPlayers.Add(p);
                }
            }

            //Check if I would win all remaining cards if I will be the starting player
            List<SUIT> suits = new List<SUIT>() { SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES };
            List<SUIT> suitsToCheck = new List<SUIT>();
            foreach (SUIT s in suits)
            {
                bool suitHasAllCardsInHand = true;
                // This test gives the same answer for each suit, so when opponents may hold trumps
                // all four suits go into suitsToCheck.
                if (CheckIfOtherTeamHasTrumpsLeft())
                {
                    suitHasAllCardsInHand = false; //They can always win by taking a trump
                }
                else
                {
                    foreach (PlayerCardInfo ci in infoOfOtherPlayers)
                    {
                        if (ci.HasMoreCardsOfSuit(s))
                        {
                            DebugConsole.Log("Suits to check " + SuitHelper.NameFromSuit(s));
                            suitHasAllCardsInHand = false;
                            break;
                        }
                    }
                }
                if (!suitHasAllCardsInHand)
                {
                    suitsToCheck.Add(s);
                }
            }
            if (suitsToCheck.Count == 0)
            {
                return true;
            }
            Dictionary<SUIT, List<JassCard>> remainingInformingPlayerCards = new Dictionary<SUIT, List<JassCard>>();
            Dictionary<SUIT, List<JassCard>> remainingMyCards = new Dictionary<SUIT, List<JassCard>>();

            //Preapre all my suits which might win something
            foreach (SUIT s in suitsToCheck)
            {
                // Each checked suit's pool starts as a new list of the tracker's remaining cards,
                // so the removals below leave the tracker alone; taking out this hand's cards
                // leaves the cards held elsewhere, the teammate's included.
                remainingInformingPlayerCards[s] = new List<JassCard>(_remainingCards.getRemainingCardsOfSuit(s));
            }

            //Get all signed cards of my cards
            foreach (IRegionObject o in cardsInHand)
            {
                JassCard c = (JassCard)o.GetData();
                if (suitsToCheck.Contains(c.Suit))
                {
                    DebugConsole.Log("Removed card: suit: " + c.Suit + " rank: " + c.Rank);
                    remainingInformingPlayerCards[c.Suit].Remove(c);
                    if (!remainingMyCards.ContainsKey(c.Suit))
                    {
                        remainingMyCards[c.Suit] = new List<JassCard>();
                    }
                    remainingMyCards[c.Suit].Add(c);
                }
            }

            //Check for all remaining suits to count the non other player cards and my cards of this suit
            foreach (SUIT s in suitsToCheck)
            {
                DebugConsole.Log("Checking SUIT: " + s);
                List<int> ranking = null;
                bool trump = false;
                if (_ccgManager.trumpMode == TRUMPMODE.TRUMP)
                {
                    if (s == _ccgManager.trump)
                    {
                        ranking = _ccgManager.TrumpRankSortIndex;
                        trump = true;
                    }
                    else
                    {
                        ranking = _ccgManager.RankSortIndex;
                    }
                }
                else if (_ccgManager.trumpMode == TRUMPMODE.OBENABE)
                {
                    ranking = _ccgManager.ObenabeRankSortIndex;
                }
                else if (_ccgManager.trumpMode == TRUMPMODE.UNDENUFE)
                {
                    ranking = _ccgManager.UndenufeRankSortIndex;
                }
                // A non-trump suit this hand lacks is skipped. The trump suit is always examined,
                // and lacking it while it needs checking returns false at once through the else
                // branch below.
                if (!trump && !remainingMyCards.ContainsKey(s))
                {
                    DebugConsole.Log("Not a relevant suit for this player");
                    continue;
                }
                List<JassCard> remainingOponentCards = remainingInformingPlayerCards[s];
                JassUtil.SortBySuitAndRank(ref remainingOponentCards, ranking, suits);
                remainingInformingPlayerCards[s] = remainingOponentCards;
                // Only suits where the pool outnumbers this hand's cards are compared; otherwise
                // the suit passes.
                if (remainingMyCards.ContainsKey(s))
                {
                    if (remainingInformingPlayerCards[s].Count > remainingMyCards[s].Count)
                    {
                        //Other Players could have stronger remaining cards so we sort of my risk for the comparison
                        List<JassCard> remainingMy = remainingMyCards[s];
                        JassUtil.SortBySuitAndRank(ref remainingMy, ranking, suits);

                        remainingMyCards[s] = remainingMy;
                        int sucess = 0;
                        // Both lists are sorted with the same ranking, where a lower index is
                        // stronger, as position 0 is the top. Paired position by position, sucess
                        // counts this hand's cards in a row that are at least as strong as the
                        // pool card at the same position, stopping at the first weaker one.
                        for (int i = 0; i < remainingMyCards[s].Count; i++)
                        {
                            int idxNonMy = ranking.IndexOf(remainingInformingPlayerCards[s][i].Rank);
                            //Init card does have a higher power
                            if (ranking.IndexOf(remainingMyCards[s][i].Rank) > idxNonMy)
                            {
                                DebugConsole.Log("Better cards of " + SuitHelper.NameFromSuit(s) + ": " + i);
                                break;
                            }
                            else
                            {
                                sucess++;
                            }
                        }
                        //IF lest than half cards are missing we only get sucess == 1 or 0 which leads to a connection based loose
                        if (sucess < remainingInformingPlayerCards[s].Count / 2)
                        {
                            //Don't do it, loose the risk
                            b = false;
                            // The threshold uses integer halving: a pool of 5 needs at least 2
                            // successes and a pool of 3 at least 1; fewer sets the answer to false
                            // and ends the scan.
                            break;
                        }
                    }
                }
                else
                {
                    //This player has cards of this suit so no way we will win them if we set the trump ourselves
                    return false;
                }
            }

            return b;
        }

        /// <summary>
        /// True only in TRUMP mode when some entry belonging neither to this seat nor to its
        /// partner, judged by the entry's own teamMate field, is still marked as holding the trump
        /// suit.
        /// </summary>
        bool CheckIfOtherTeamHasTrumpsLeft()
        {
            bool b = false;
            if (_ccgManager.trumpMode == TRUMPMODE.TRUMP)
            {
                foreach (PlayerCardInfo ci in _cardInfo)
                {
                    if (ci.player.Id() != _me.Id() && ci.teamMate.Id() != _me.Id() && ci.HasMoreCardsOfSuit(_ccgManager.trump))
                    {
                        b = true;
                        break;
                    }
                }
            }
            return b;
        }

        /// <summary>
        /// Counts the cards of one suit in a plain card list.
        /// </summary>
        int CountCardsOfSuit(List<JassCard> cards, SUIT suit)
        {
            int c = 0;
            foreach (JassCard card in cards)
            {
                if (card.Suit == suit)
                {
                    c++;
                }
            }
            return c;
        }

        /// <summary>
        /// Get the best card of the given suit that we don't have and which is not known by getting rid of all the cards allready thrown.
        /// </summary>
        /// <param name="suit"></param>
        /// <returns></returns>
        JassCard GetHighestRemainingCardOfSuit(SUIT suit)
        {
            // Ranks the tracker's remaining cards of the suit by TrumpInternalValue when the suit
            // equals the manager's trump, whatever the mode, and by InternalValue otherwise; null
            // when no card has a value above 0.
            int biggestValue = 0;
            JassCard bestCard = null;
            foreach (JassCard c in _remainingCards.getRemainingCards())
            {
                if (c.Suit == suit)
                {
                    if (suit == _ccgManager.trump)
                    {
                        int tempBv = c.TrumpInternalValue;
                        if (tempBv > biggestValue)
                        {
                            biggestValue = tempBv;
                            bestCard = c;
                        }
                    }
                    else
                    {
                        if (c.InternalValue > biggestValue)
                        {
                            biggestValue = c.InternalValue;
                            bestCard = c;
                        }
                    }
                }
            }
            return bestCard;
        }

        /// <summary>
        /// Sums point values of the suit's cards, using TrumpValue when that suit is the manager's
        /// trump and Value otherwise, regardless of the mode.
        /// </summary>
        int GetValueOfCardsOfSuit(List<IRegionObject> cards, SUIT suit)
        {
            int v = 0;
            foreach (IRegionObject c in cards)
            {
                JassCard card = (JassCard)c.GetData();
                if (card.Suit == suit)
                {
                    if (suit == _ccgManager.trump)
                    {
                        v += card.TrumpValue;
                    }
                    else
                    {
                        v += card.Value;
                    }
                }
            }
            return v;
        }

        /// <summary>
        /// Finds discard signals. Each suit where the whole hand holds the best remaining card
        /// yields its partner suit (hearts with diamonds, clubs with spades), the pairing
        /// GetMeaningOfSignedCard reads back; with exactly three such suits the fourth suit is used
        /// instead. Only suits the teammate is still marked as holding are kept, and only
        /// zero-value legal cards of those suits are returned.
        /// </summary>
        List<IRegionObject> GetCardsToSign(List<IRegionObject> validCards)
        {
            List<IRegionObject> cardsToSign = new List<IRegionObject>();
            List<IRegionObject> cardsInHand = _ccgManager.GetRegion(_me, "hand").GetRegionObjectList();
            List<SUIT> wonSuits = GetCertainWinSuits(cardsInHand);

            List<SUIT> suitsToSign = new List<SUIT>();
            if (wonSuits.Count == 3)
            {
                suitsToSign = new List<SUIT>() { SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES };
                foreach (SUIT s in wonSuits)
                {
                    suitsToSign.Remove(s);
                }
            }
            else
            {
                foreach (SUIT ws in wonSuits)
                {
                    switch (ws)
                    {
                        case SUIT.HEARTS:
                            {
                                DebugConsole.Log("Need hearts");
                                suitsToSign.Add(SUIT.DIAMONDS);
                                break;
                            }
                        case SUIT.DIAMONDS:
                            {
                                DebugConsole.Log("Need diamonds");
                                suitsToSign.Add(SUIT.HEARTS);
                                break;
                            }
                        case SUIT.CLUBS:
                            {
                                DebugConsole.Log("Need spades");
                                suitsToSign.Add(SUIT.SPADES);
                                break;
                            }
                        case SUIT.SPADES:
                            {
                                DebugConsole.Log("Need clubs");
                                suitsToSign.Add(SUIT.CLUBS);
                                break;
                            }
                    }
                }
            }

            PlayerCardInfo pciTM = PlayerCardInfo.FindPlayerInList(_cardInfo, _myCardInfo.teamMate);
            List<SUIT> suitsToSign2 = new List<SUIT>();
            foreach (SUIT s in suitsToSign)
            {
                if (pciTM.HasMoreCardsOfSuit(s))
                {
                    suitsToSign2.Add(s);
                }
            }
            foreach (IRegionObject o in validCards)
            {
                JassCard c = (JassCard)o.GetData();
                if (suitsToSign2.Contains(c.Suit) && GetCardValue(c) == 0)
                {
                    cardsToSign.Add(o);
                }
            }
            return cardsToSign;
        }

        /// <summary>
        /// Reads the last table card as a possible signal. A trump-suit card, or one that followed
        /// the lead suit, is none; a zero-value off-suit card adds the partner suit to its owner's
        /// signedHighSuits, so a zero-value hearts discard on a clubs lead records diamonds.
        /// Returns true only when a signal is recorded.
        /// </summary>
        public bool GetMeaningOfSignedCard(List<IRegionObject> cards)
        {
            DebugConsole.Log("Get meaning of signed card");
            IRegionObject o = cards[cards.Count - 1];
            JassCard card = (JassCard)o.GetData();
            if (card.Suit == _ccgManager.trump)
            {
                return false;
            }

            if (card.Suit == ((JassCard)cards[0].GetData()).Suit)
            {
                return false;
            }

            PlayerCardInfo ci = PlayerCardInfo.FindPlayerInList(_cardInfo, o.GetOwner());
            if (GetCardValue(card) == 0)
            {
                //Only low cards can be signed
                DebugConsole.Log("Signed card found, last player: " + ci.player);
                switch (card.Suit)
                {
                    case SUIT.HEARTS:
                        ci.signedHighSuits.Add(SUIT.DIAMONDS);
                        return true;
                    case SUIT.DIAMONDS:
                        ci.signedHighSuits.Add(SUIT.HEARTS);
                        return true;
                    case SUIT.CLUBS:
                        ci.signedHighSuits.Add(SUIT.SPADES);
                        return true;
                    case SUIT.SPADES:
                        ci.signedHighSuits.Add(SUIT.CLUBS);
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scores each suit with GetTrumpCardsInHandValue; a best score of 9 or more makes that
        /// suit trump, e.g. ranks 9, 11 and 1 of one suit give 4 + 4 + 3 = 11. Below 9, strong high
        /// or low cards choose OBENABE or UNDENUFE. Failing that, a player who may pass returns
        /// NONE unless exactly one suit scores 0 and it is hearts or diamonds; one who must choose
        /// takes hearts or diamonds, whichever scores higher, diamonds on a tie.
        /// </summary>
        public TrumpModeInfo GetTrumpMode(CobraPlayer p, bool canPass)
        {

            Dictionary<SUIT, int> trumpCards = new Dictionary<SUIT, int>();
            trumpCards[SUIT.CLUBS] = GetTrumpCardsInHandValue(p, SUIT.CLUBS);
            trumpCards[SUIT.DIAMONDS] = GetTrumpCardsInHandValue(p, SUIT.DIAMONDS);
            trumpCards[SUIT.HEARTS] = GetTrumpCardsInHandValue(p, SUIT.HEARTS);
            trumpCards[SUIT.SPADES] = GetTrumpCardsInHandValue(p, SUIT.SPADES);

            SUIT bestSuit = SUIT.NONE;
            // Ties settle by order: diamonds wins only when strictly above all three, hearts must
            // beat clubs and spades, then clubs must beat spades, so four equal scores give
            // spades.
            if (trumpCards[SUIT.DIAMONDS] > trumpCards[SUIT.CLUBS] &&
              trumpCards[SUIT.DIAMONDS] > trumpCards[SUIT.HEARTS] &&
              trumpCards[SUIT.DIAMONDS] > trumpCards[SUIT.SPADES])
            {
                bestSuit = SUIT.DIAMONDS;
            }
            else if (trumpCards[SUIT.HEARTS] > trumpCards[SUIT.CLUBS] && trumpCards[SUIT.HEARTS] > trumpCards[SUIT.SPADES])
            {
                bestSuit = SUIT.HEARTS;
            }
            else
            {
                if (trumpCards[SUIT.CLUBS] > trumpCards[SUIT.SPADES])
                {
                    bestSuit = SUIT.CLUBS;
                }
                else
                {
                    bestSuit = SUIT.SPADES;
                }
            }
            if (trumpCards[bestSuit] < 9)
            {
                //If the best suit has less than 3 cards we try to play obenabe or undenufe
                int highCardVal = GetHighCardsInHandValue(p);
                int lowCardVal = GetLowCardsInHandValue(p);

                // OBENABE needs the high score above both the low score and 20; UNDENUFE then
                // needs a low score above 20, which can only happen when it is at least equal to
                // the high score.
                if (highCardVal > lowCardVal && highCardVal > 20)
                {
                    return new TrumpModeInfo(TRUMPMODE.OBENABE, SUIT.NONE);
                }
                else if (lowCardVal > 20)
                {
                    return new TrumpModeInfo(TRUMPMODE.UNDENUFE, SUIT.NONE);
                }

                if (canPass) //If we are not forced to play, check if this is something we would like to
                {
                    //Now check if we've got really bad cards and try to avoid it.
                    List<SUIT> suitsWithNoCards = new List<SUIT>();
                    foreach (SUIT s in trumpCards.Keys)
                    {
                        if (trumpCards[s] == 0)
                        {
                            suitsWithNoCards.Add(s);
                        }
                    }
                    if (suitsWithNoCards.Count == 1 && (suitsWithNoCards[0] == SUIT.HEARTS || suitsWithNoCards[0] == SUIT.DIAMONDS))
                    {
                        //Althoug we have none cards in one suit we still prefer to play trump
                        return new TrumpModeInfo(TRUMPMODE.TRUMP, bestSuit);
                    }
                    else
                    {
                        //Lets not play with this shitty cards we've got and give it to the other players
                        return new TrumpModeInfo(TRUMPMODE.NONE, SUIT.NONE);
                    }
                }
                //Else check if it's best to play this mode with Hearts or Diamonds
                if (trumpCards[SUIT.HEARTS] > trumpCards[SUIT.DIAMONDS])
                {
                    bestSuit = SUIT.HEARTS;
                }
                else
                {
                    bestSuit = SUIT.DIAMONDS;
                }
            }

            //Else simply play trump
            return new TrumpModeInfo(TRUMPMODE.TRUMP, bestSuit);
        }

        /// <summary>
        /// Returns the best Meld we've got which might get points for the game
        /// </summary>
        /// <param name="p">P.</param>
        public MeldInfo GetMeld(CobraPlayer p)
        {
            //For multiplayer we've got to notifiy all players about the found stock or meld.

            List<IRegionObject> cards = _ccgManager.GetRegion(p, "hand").GetRegionObjectList();
            return JassUtil.CalculateBestMeld(cards, _ccgManager);
        }

        /// <summary>
        /// Get value of trump cards in hand
        /// </summary>
        /// <returns>The trump cards in hand value.</returns>
        /// <param name="p">P.</param>
        /// <param name="trump">Trump.</param>
        public int GetTrumpCardsInHandValue(CobraPlayer p, SUIT trump)
        {
            // Per card of the given suit: 9 and 11 score 4, 10 and 1 score 3, 12 and 13 score 2, 6
            // to 8 score 1; other suits add nothing.
            List<IRegionObject> cards = _ccgManager.GetRegion(p, "hand").GetRegionObjectList();

            int val = 0;
            foreach (IRegionObject o in cards)
            {
                JassCard c = (JassCard)o.GetData();
                if (c.Suit == trump)
                {
                    switch (c.Rank)
                    {
                        case 9:
                            val += 4;
                            break;
                        case 10:
                            val += 3;
                            break;
                        case 11:
                            val += 4;
                            break;
                        case 12:
                            val += 2;
                            break;
                        case 13:
                            val += 2;
                            break;
                        case 1:
                            val += 3;
                            break;
                        case 6:
                        case 7:
                        case 8:
                            val += 1;
                            break;
                    }
                }

            }
            return val;
        }

        /// <summary>
        /// Scores every card for UNDENUFE regardless of suit: 6 and 7 score 3, 8 and 9 score 2, 10
        /// and 11 score 1, other ranks 0.
        /// </summary>
        public int GetLowCardsInHandValue(CobraPlayer p)
        {
            List<IRegionObject> cards = _ccgManager.GetRegion(p, "hand").GetRegionObjectList();

            int val = 0;
            foreach (IRegionObject o in cards)
            {
                JassCard c = (JassCard)o.GetData();
                switch (c.Rank)
                {
                    case 6:
                        val += 3;
                        break;
                    case 7:
                        val += 3;
                        break;
                    case 8:
                        val += 2;
                        break;
                    case 9:
                        val += 2;
                        break;
                    case 10:
                        val += 1;
                        break;
                    case 11:
                        val += 1;
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// Scores every card for OBENABE regardless of suit: 13 and 1 score 3, 11 and 12 score 2, 9
        /// and 10 score 1; for example four 1s and four 13s reach 24, above GetTrumpMode's
        /// threshold of 20.
        /// </summary>
        public int GetHighCardsInHandValue(CobraPlayer p)
        {
            List<IRegionObject> cards = _ccgManager.GetRegion(p, "hand").GetRegionObjectList();

            int val = 0;
            foreach (IRegionObject o in cards)
            {
                JassCard c = (JassCard)o.GetData();
                switch (c.Rank)
                {
                    case 9:
                        val += 1;
                        break;
                    case 10:
                        val += 1;
                        break;
                    case 11:
                        val += 2;
                        break;
                    case 12:
                        val += 2;
                        break;
                    case 13:
                        val += 3;
                        break;
                    case 1:
                        val += 3;
                        break;
                }
            }
            return val;
        }
    }
}
