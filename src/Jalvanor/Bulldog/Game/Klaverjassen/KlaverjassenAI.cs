using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Klaverjassen.AI;
using JalvaNor.Bulldog.Game.Klaverjassen.Manager;
using JalvaNor.Bulldog.Game.Klaverjassen.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.AI;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Klaverjassen
{
    /// <summary>
    /// Computer opponent for one seat. Decides whether to take the offered trump, which trump to
    /// choose, and which card to play, using the cards seen so far and what it has inferred about
    /// every player's hand.
    /// </summary>
    public class KlaverjassenAI : IAIBehaviour
    {
        /// <summary>
        /// A suit is taken or chosen as trump from this hand value on (GetTrumpCardsInHandValue).
        /// </summary>
        const int MIN_TRUMP_VALUE = 9;

        static readonly SUIT[] SUITS = new SUIT[] { SUIT.CLUBS, SUIT.DIAMONDS, SUIT.HEARTS, SUIT.SPADES };

        KlaverjassenGameManager _ccgManager;
        RemainingCards _remainingCards;
        List<PlayerCardInfo> _cardInfo = new List<PlayerCardInfo>();
        PlayerCardInfo _myCardInfo;
        CobraPlayer _me;
        CobraPlayer _teamMate;

        public KlaverjassenAI(KlaverjassenGameManager ccgManager, CobraPlayer p)
        {
            _ccgManager = ccgManager;
            _me = p;
            // Two steps through the team order from this player give the partner.
            _teamMate = ccgManager.GetNextPlayerByTeams(ccgManager.GetNextPlayerByTeams(_me));

            PreparePlayerFindings();
        }

        public void ResetAI()
        {
            _cardInfo.Clear();
            PreparePlayerFindings();
            Init();
        }

        /// <summary>
        /// One PlayerCardInfo per player in the room, with the partner taken from the player's team.
        /// </summary>
        void PreparePlayerFindings()
        {
            foreach (CobraPlayer o in _ccgManager.Room.Players)
            {
                PlayerCardInfo ci = new PlayerCardInfo(o);
                Team t = _ccgManager.GetTeamByPlayer(o);
                ci.teamMate = t.MemberList[0].Player;
                if (o.Id() == ci.teamMate.Id())
                {
                    ci.teamMate = t.MemberList[1].Player;
                }
                _cardInfo.Add(ci);
                if (o.Id() == _me.Id())
                {
                    _myCardInfo = ci;
                }
            }
        }

        public void SetDeck(List<IRegionObject> deck)
        {
            _remainingCards = new RemainingCards(deck);
        }

        /// <summary>
        /// Starts a new hand: every player may hold every suit again.
        /// </summary>
        public void Init()
        {
            foreach (PlayerCardInfo ci in _cardInfo)
            {
                foreach (SUIT suit in SUITS)
                {
                    ci.SetHasMoreCardsOfSuit(suit, true);
                }
                ci.signedHighSuits.Clear();
            }
        }

        /// <summary>
        /// The trump is chosen (by anyone); the game manager already holds it.
        /// </summary>
        public void SetTrump(SUIT trump)
        {
            _ccgManager.trump = trump;
        }

        /// <summary>
        /// The suit this player would choose as trump: the one with the highest hand value. Ties go
        /// to the earlier suit of clubs, diamonds, hearts, spades.
        /// </summary>
        public SUIT GetTrump(CobraPlayer p)
        {
            SUIT bestSuit = SUITS[0];
            int bestValue = -1;
            foreach (SUIT suit in SUITS)
            {
                int value = GetTrumpCardsInHandValue(p, suit);
                if (value > bestValue)
                {
                    bestValue = value;
                    bestSuit = suit;
                }
            }
            return bestSuit;
        }

        /// <summary>
        /// Whether this player plays with the offered trump.
        /// </summary>
        public bool TakeTrump(CobraPlayer p, SUIT trumpToPick)
        {
            return GetTrumpCardsInHandValue(p, trumpToPick) >= MIN_TRUMP_VALUE;
        }

        /// <summary>
        /// Hand value of a suit as trump: jack and nine weigh most, then ace and ten, then king and
        /// queen, and the eight and seven 1 each.
        /// </summary>
        public int GetTrumpCardsInHandValue(CobraPlayer p, SUIT trump)
        {
            int val = 0;
            foreach (IRegionObject o in _ccgManager.GetRegion(p, "hand").GetRegionObjectList())
            {
                KlaverjassenCard c = (KlaverjassenCard)o.GetData();
                if (c.Suit != trump)
                {
                    continue;
                }
                switch (c.Rank)
                {
                    case 11:
                    case 9:
                        val += 4;
                        break;
                    case 1:
                    case 10:
                        val += 3;
                        break;
                    case 13:
                    case 12:
                        val += 2;
                        break;
                    default:
                        val += 1;
                        break;
                }
            }
            return val;
        }

        /// <summary>
        /// Follows every card thrown onto the table: the card is no longer out, a player who does
        /// not follow suit has no more of the led suit, and a worthless off-suit card is read as a
        /// signal.
        /// </summary>
        public void CardThrownByPlayer(IRegionObject cv, CobraPlayer p, IRegion region)
        {
            if (region.GetData().Id != "table")
                return;
            List<IRegionObject> tableCards = region.GetRegionObjectList();
            KlaverjassenCard card = (KlaverjassenCard)cv.GetData();
            KlaverjassenCard leadCard = (KlaverjassenCard)tableCards[0].GetData();
            PlayerCardInfo ci = PlayerCardInfo.FindPlayerInList(_cardInfo, p);

            if (_remainingCards != null)
            {
                _remainingCards.UseCard(card);
            }

            if (card.Suit != leadCard.Suit && ci != null)
            {
                ci.SetHasMoreCardsOfSuit(leadCard.Suit, false);
            }

            if (tableCards.Count == 1)
            {
                // The leader's partner signal for this suit is used up.
                PlayerCardInfo pci = ci == null ? null : PlayerCardInfo.FindPlayerInList(_cardInfo, ci.teamMate);
                if (pci != null)
                {
                    pci.signedHighSuits.Remove(card.Suit);
                }
            }
            else
            {
                GetMeaningOfSignedCard(tableCards);
            }

            if (_remainingCards != null && _remainingCards.getNumberOfCardsOfSuitLeft(card.Suit) == 0)
            {
                foreach (PlayerCardInfo pci in _cardInfo)
                {
                    pci.SetHasMoreCardsOfSuit(card.Suit, false);
                }
            }
        }

        /// <summary>
        /// Reads the last card on the table as a signal: an off-suit, non-trump card of no value
        /// means its player is strong in the other suit of the same colour.
        /// </summary>
        bool GetMeaningOfSignedCard(List<IRegionObject> cards)
        {
            IRegionObject o = cards[cards.Count - 1];
            KlaverjassenCard card = (KlaverjassenCard)o.GetData();
            if (card.Suit == _ccgManager.trump || card.Suit == ((KlaverjassenCard)cards[0].GetData()).Suit)
            {
                return false;
            }
            PlayerCardInfo ci = PlayerCardInfo.FindPlayerInList(_cardInfo, o.GetOwner());
            if (ci == null || GetCardValue(card) != 0)
            {
                return false;
            }
            SUIT signed = OtherSuitOfSameColor(card.Suit);
            if (signed != SUIT.NONE && !ci.signedHighSuits.Contains(signed))
            {
                ci.signedHighSuits.Add(signed);
                return true;
            }
            return false;
        }

        static SUIT OtherSuitOfSameColor(SUIT suit)
        {
            switch (suit)
            {
                case SUIT.HEARTS:
                    return SUIT.DIAMONDS;
                case SUIT.DIAMONDS:
                    return SUIT.HEARTS;
                case SUIT.CLUBS:
                    return SUIT.SPADES;
                case SUIT.SPADES:
                    return SUIT.CLUBS;
            }
            return SUIT.NONE;
        }

        public IRegionObject GetCardToPlay(CobraPlayer p, IRegion region)
        {
            if (region.GetData().Id != "table")
            {
                return null;
            }

            List<IRegionObject> tableCards = region.GetRegionObjectList();
            List<IRegionObject> hand = _ccgManager.GetRegion(p, "hand").GetRegionObjectList();
            List<IRegionObject> possibleMoves = KlaverjassenUtil.GetPossibleMoves(hand, tableCards, _ccgManager.trump);

            if (possibleMoves.Count == 0)
            {
                return null;
            }
            if (possibleMoves.Count == 1)
            {
                return possibleMoves[0];
            }
            IRegionObject winningCardObject = KlaverjassenUtil.GetWinningCard(tableCards, _ccgManager.trump);
            if (winningCardObject == null)
            {
                return GetCardToPlayForStartingPlayer(hand, possibleMoves);
            }
            return GetCardToPlayForNextPlayer(winningCardObject, possibleMoves, tableCards);
        }

        /// <summary>
        /// Chooses the lead: a high trump while the opponents may still hold trumps, else a sure
        /// winner outside trump, else a suit the partner signalled, else the cheapest non-trump card.
        /// </summary>
        IRegionObject GetCardToPlayForStartingPlayer(List<IRegionObject> hand, List<IRegionObject> possibleMoves)
        {
            List<IRegionObject> trumps = KlaverjassenUtil.GetTrumps(possibleMoves, _ccgManager.trump);
            List<IRegionObject> certainCards = new List<IRegionObject>();
            foreach (IRegionObject o in possibleMoves)
            {
                if (IsHighestRemaining((KlaverjassenCard)o.GetData(), hand))
                {
                    certainCards.Add(o);
                }
            }

            if (trumps.Count > 0 && CheckIfOtherTeamHasTrumpsLeft())
            {
                foreach (IRegionObject o in trumps)
                {
                    if (certainCards.Contains(o))
                    {
                        return o;
                    }
                }
            }

            List<IRegionObject> nonTrumpCertain = certainCards.FindAll(o => !trumps.Contains(o));
            if (nonTrumpCertain.Count > 0)
            {
                return nonTrumpCertain[UnityEngine.Random.Range(0, nonTrumpCertain.Count)];
            }

            PlayerCardInfo pciTM = PlayerCardInfo.FindPlayerInList(_cardInfo, _teamMate);
            if (pciTM != null && pciTM.signedHighSuits.Count > 0)
            {
                List<IRegionObject> signed = possibleMoves.FindAll(o => pciTM.signedHighSuits.Contains(((KlaverjassenCard)o.GetData()).Suit));
                if (signed.Count > 0)
                {
                    return GetLowestValueCard(signed);
                }
            }

            List<IRegionObject> cP = possibleMoves.FindAll(o => !trumps.Contains(o));
            if (cP.Count == 0)
            {
                cP = possibleMoves;
            }
            return GetLowestValueCard(cP);
        }

        /// <summary>
        /// Chooses a card after the lead. With the partner winning it adds points without taking
        /// the trick from him; with an opponent winning it wins as cheaply as it can, or else plays
        /// its cheapest card (a signal card first when it cannot follow suit).
        /// </summary>
        IRegionObject GetCardToPlayForNextPlayer(IRegionObject winningCardObject, List<IRegionObject> possibleMoves, List<IRegionObject> tableCards)
        {
            List<IRegionObject> betterCards = getBetterCards(winningCardObject, possibleMoves);
            bool partnerWins = winningCardObject.GetOwner() != null && winningCardObject.GetOwner().Id() == _teamMate.Id();
            bool lastToPlay = tableCards.Count == _ccgManager.Room.Players.Count - 1;

            if (partnerWins)
            {
                List<IRegionObject> notBetter = possibleMoves.FindAll(o => !betterCards.Contains(o));
                List<IRegionObject> choice = notBetter.Count > 0 ? notBetter : possibleMoves;
                // The partner's card holds when it is the highest left or nobody plays after us.
                if (lastToPlay || IsHighestRemaining((KlaverjassenCard)winningCardObject.GetData(), null))
                {
                    return GetHighestValueCard(choice.FindAll(o => ((KlaverjassenCard)o.GetData()).Suit != _ccgManager.trump), choice);
                }
                return GetLowestValueCard(choice);
            }

            if (betterCards.Count > 0)
            {
                // Playing last, the cheapest winner is enough; otherwise the strongest one.
                return lastToPlay ? GetLowestValueCard(betterCards) : GetStrongestCard(betterCards);
            }

            SUIT ledSuit = ((KlaverjassenCard)tableCards[0].GetData()).Suit;
            if (!possibleMoves.Exists(o => ((KlaverjassenCard)o.GetData()).Suit == ledSuit))
            {
                List<IRegionObject> signCards = GetCardsToSign(possibleMoves);
                if (signCards.Count > 0)
                {
                    return signCards[UnityEngine.Random.Range(0, signCards.Count)];
                }
            }
            return GetLowestValueCard(possibleMoves);
        }

        /// <summary>
        /// The legal moves that would beat the current winning card: any trump beats a non-trump
        /// card, a trump only loses to a higher trump, otherwise a higher card of the same suit.
        /// </summary>
        List<IRegionObject> getBetterCards(IRegionObject winningCardObject, List<IRegionObject> possibleMoves)
        {
            List<IRegionObject> betterCards = new List<IRegionObject>();
            KlaverjassenCard winningCard = (KlaverjassenCard)winningCardObject.GetData();
            bool winningCardIsTrump = winningCard.Suit == _ccgManager.trump;
            foreach (IRegionObject cardObject in possibleMoves)
            {
                KlaverjassenCard card = (KlaverjassenCard)cardObject.GetData();
                if (card.Suit == winningCard.Suit)
                {
                    if (winningCardIsTrump ? card.TrumpInternalValue > winningCard.TrumpInternalValue : card.InternalValue > winningCard.InternalValue)
                    {
                        betterCards.Add(cardObject);
                    }
                }
                else if (!winningCardIsTrump && card.Suit == _ccgManager.trump)
                {
                    betterCards.Add(cardObject);
                }
            }
            return betterCards;
        }

        /// <summary>
        /// Worthless cards of the suits whose partner suit (same colour) this player will surely
        /// win, while the partner may still follow them.
        /// </summary>
        List<IRegionObject> GetCardsToSign(List<IRegionObject> validCards)
        {
            List<IRegionObject> cardsInHand = _ccgManager.GetRegion(_me, "hand").GetRegionObjectList();
            PlayerCardInfo pciTM = PlayerCardInfo.FindPlayerInList(_cardInfo, _teamMate);
            List<SUIT> suitsToSign = new List<SUIT>();
            foreach (IRegionObject o in cardsInHand)
            {
                KlaverjassenCard c = (KlaverjassenCard)o.GetData();
                if (c.Suit != _ccgManager.trump && IsHighestRemaining(c, cardsInHand))
                {
                    SUIT sign = OtherSuitOfSameColor(c.Suit);
                    if (pciTM == null || pciTM.HasMoreCardsOfSuit(sign))
                    {
                        suitsToSign.Add(sign);
                    }
                }
            }
            return validCards.FindAll(o =>
            {
                KlaverjassenCard c = (KlaverjassenCard)o.GetData();
                return suitsToSign.Contains(c.Suit) && c.Suit != _ccgManager.trump && GetCardValue(c) == 0;
            });
        }

        /// <summary>
        /// True when every card of the suit that ranks above this one has been played, or is in
        /// the given hand.
        /// </summary>
        bool IsHighestRemaining(KlaverjassenCard card, List<IRegionObject> hand)
        {
            if (_remainingCards == null)
            {
                return false;
            }
            List<int> ranking = GetRanking(card.Suit);
            int position = ranking.IndexOf(card.Rank);
            for (int i = 0; i < position; i++)
            {
                int rank = ranking[i];
                if (_remainingCards.isCardUsed(card.Suit, rank))
                {
                    continue;
                }
                if (hand != null && hand.Exists(o => ((KlaverjassenCard)o.GetData()).Suit == card.Suit && ((KlaverjassenCard)o.GetData()).Rank == rank))
                {
                    continue;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rank order of a suit, strongest first.
        /// </summary>
        List<int> GetRanking(SUIT suit)
        {
            return suit == _ccgManager.trump ? _ccgManager.TrumpRankSortIndex : NON_TRUMP_RANKING;
        }

        static readonly List<int> NON_TRUMP_RANKING = new List<int> { 1, 10, 13, 12, 11, 9, 8, 7 };

        /// <summary>
        /// True while an opponent is not known to have run out of trumps.
        /// </summary>
        bool CheckIfOtherTeamHasTrumpsLeft()
        {
            foreach (PlayerCardInfo ci in _cardInfo)
            {
                if (ci.player.Id() != _me.Id() && ci.player.Id() != _teamMate.Id() && ci.HasMoreCardsOfSuit(_ccgManager.trump))
                {
                    return true;
                }
            }
            return false;
        }

        int GetCardValue(KlaverjassenCard card)
        {
            return card.Suit == _ccgManager.trump ? card.TrumpValue : card.Value;
        }

        /// <summary>
        /// Card of the lowest point value, the weakest of those on a tie; trumps count as worth more
        /// than any plain card.
        /// </summary>
        IRegionObject GetLowestValueCard(List<IRegionObject> cards)
        {
            IRegionObject best = null;
            int bestScore = int.MaxValue;
            foreach (IRegionObject o in cards)
            {
                KlaverjassenCard c = (KlaverjassenCard)o.GetData();
                int score = GetCardValue(c) * 100 + Strength(c) + (c.Suit == _ccgManager.trump ? 10000 : 0);
                if (score < bestScore)
                {
                    bestScore = score;
                    best = o;
                }
            }
            return best;
        }

        /// <summary>
        /// Card of the highest point value from the preferred cards, or from all when none.
        /// </summary>
        IRegionObject GetHighestValueCard(List<IRegionObject> preferred, List<IRegionObject> all)
        {
            List<IRegionObject> cards = preferred.Count > 0 ? preferred : all;
            IRegionObject best = null;
            int bestValue = -1;
            foreach (IRegionObject o in cards)
            {
                int value = GetCardValue((KlaverjassenCard)o.GetData());
                if (value > bestValue)
                {
                    bestValue = value;
                    best = o;
                }
            }
            return best;
        }

        IRegionObject GetStrongestCard(List<IRegionObject> cards)
        {
            IRegionObject best = null;
            int bestStrength = -1;
            foreach (IRegionObject o in cards)
            {
                KlaverjassenCard c = (KlaverjassenCard)o.GetData();
                int strength = Strength(c) + (c.Suit == _ccgManager.trump ? 100 : 0);
                if (strength > bestStrength)
                {
                    bestStrength = strength;
                    best = o;
                }
            }
            return best;
        }

        /// <summary>
        /// Strength of a card within its suit, higher is stronger.
        /// </summary>
        int Strength(KlaverjassenCard c)
        {
            return c.Suit == _ccgManager.trump ? c.TrumpInternalValue : c.InternalValue;
        }
    }
}
