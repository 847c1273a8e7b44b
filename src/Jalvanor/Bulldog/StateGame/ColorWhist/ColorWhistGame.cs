/*
 * Holds the state of a color whist deal on top of the base card game: bidding through a
 * BidWrapper, rules for trick play, trick counting and scoring. Bids go in through PlaceBid, which
 * raises OnBidPlaced. Once a Troel is the winning bid, the first card played fixes that bid's suit
 * and trick target and raises OnTroelPartnerSet. During play, GetValidCards limits which cards may
 * be played, CalculateWinningCard picks a trick's winner with the winning bid's suit as trump, and
 * tricks are counted from each player's discard pile. CurrentReward turns the winning bid and the
 * tricks taken into points per player.
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.TrickGame.Model;
using System;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    //=========================================================
    public class ColorWhistGame : BaseGame, ITrickGame
    {
        //=====================================================
        public ColorWhistGame() : base() {
            // The wrapper is given this game as its owner.
            this.Bids = new BidWrapper(this);
        }
        public event Action<GamePlayer, Bid> OnBidPlaced;

        //=====================================================
        public ColorWhistGame(ColorWhistGame game)
							: base(game)
        {
            // A new wrapper bound to this copy is built from the source game's bids.
            Bids = new BidWrapper(game.Bids, this);
        }

        //=====================================================
        public override Type CardDataType
        {
            get
            {
                return typeof(ClassicCard);
            }
        }

        //=====================================================
        public bool Finished
        {
            get
            {
                // Only the first player's hand is checked; the deal also counts as finished once
                // the wrapper's CheckEarlyFail returns true.
                CardRegion hand = GetRegion("hand", Players[0]);
                bool ended = hand.Cards.Count <= 0;
                return (ended || Bids.CheckEarlyFail());
            }
        }


        //=====================================================
        public CardRegion Table
        {
            get
            {
                return GetRegion("table");
            }
        }
        //=====================================================
        public BidWrapper Bids { get; private set; }


        #region BaseGame Overrides
        //=====================================================
        public override CardGame Copy()
        {
            // Copying goes through the copy constructor, so the bids come along.
            return new ColorWhistGame(this);
        }
        #endregion

        #region CardGame Overrides

        //=====================================================
        public override int CurrentReward(GamePlayer forPlayer)
        {
            // Every player starts at 0, so winning types with no case below (Pass, Wait, Unknown)
            // score nothing. WinningBid must be set before this is called.
            Dictionary<GamePlayer, int> playerRewards = new Dictionary<GamePlayer, int>();
            foreach (GamePlayer player in Players)
            {
                playerRewards.Add(player, 0);
            }
            // The multiplier becomes 2 for a Troel, or for AskAccept or Solo when Teams[0] took
            // all 13 tricks.
            int rewardMultiplier = 1;
            // double points for troel
            if (Bids.WinningBid.type == Bid.Type.Troel)
                rewardMultiplier++;

            switch (Bids.WinningBid.type)
            {
                case Bid.Type.AskAccept:
                case Bid.Type.Solo:
                    // double points for a whist
                    if (CountTeamTricks(Teams[0]) == 13)
                        rewardMultiplier++;
                    break;
            }

            int bidReward = 0;
            switch (Bids.WinningBid.type)
            {
                // '60' games (small misere/piccolo)
                case Bid.Type.SmallMisere:
                case Bid.Type.Piccolo:
                case Bid.Type.Solo:
                case Bid.Type.Abondance:
                case Bid.Type.GrandMisere:
                case Bid.Type.OpenMisere:
                case Bid.Type.SmallSlam:
                case Bid.Type.GrandSlam:
                    foreach (GamePlayer player in Players)
                    {
                        // A player whose BidSuccesfull result is null is skipped. The sign of the
                        // result decides win or loss, and for Solo its absolute value is added to
                        // the base of 2.
                        int? bidSolved = Bids.BidSuccesfull(player);
                        if (bidSolved != null)
                        {
                            bidReward = 5;
                            switch (Bids.WinningBid.type)
                            {
                                case Bid.Type.SmallMisere: bidReward = 3; break;
                                case Bid.Type.Piccolo: bidReward = 4; break;
                                // '120' games (solo/abondance/grand misere/open misere/grand slam/small slam)
                                case Bid.Type.Solo: bidReward = 2 + Math.Abs(bidSolved.Value); break;
                                case Bid.Type.GrandMisere: bidReward = 5; break;
                                case Bid.Type.OpenMisere: bidReward = 10; break;
                                case Bid.Type.Abondance: bidReward = 3; break;
                                case Bid.Type.SmallSlam: bidReward = 15; break;
                                case Bid.Type.GrandSlam: bidReward = 20; break;
                            }
                            // A negative result turns the reward into a loss for that player.
                            if (bidSolved < 0) bidReward *= -1;

                            // The player collects the reward once from every other player. Example
                            // with four players: a successful SmallMisere (3) gives that player +9
                            // and each other player -3.
                            foreach (GamePlayer p in Players)
                            {
                                if (p != player)
                                {
                                    playerRewards[player] += bidReward;
                                    playerRewards[p] += bidReward * -1;
                                }
                            }
                        }
                    }
                    break;
                // rewards for normal bids (troel/ask-accept)
                case Bid.Type.AskAccept:
                case Bid.Type.Troel:
                    // Teams[0] is treated as the side that made the bid and Teams[1] as the side
                    // playing against it.
                    GameTeam maker = Teams[0];
                    GameTeam attacker = Teams[1];
                    // Example: Troel for 8 tricks with 10 taken gives diff 2 and (2 + 2) × 2 = 8.
                    // AskAccept for 8 with 7 taken gives (-1 - 2) × 1 = -3. Making the bid exactly
                    // gives 2 times the multiplier.
                    int diff = CountTeamTricks(Teams[0]) - Bids.WinningBid.tricks;
                    int difFactor = diff < 0 ? -1 : 1;
                    int diffMultiplier = 2;
                    int baseValue = 1;
                    bidReward = (diff * baseValue + difFactor * diffMultiplier) * rewardMultiplier;
                    // Both sides are assigned, not added to, so makers and attackers get the same
                    // amount with opposite signs.
                    foreach (GamePlayer player in maker.PlayerList)
                        playerRewards[player] = bidReward;
                    foreach (GamePlayer player in attacker.PlayerList)
                        playerRewards[player] = bidReward * -1;
                    break;
            }

            return playerRewards[forPlayer];
        }

        //=====================================================
        public override int MaxReward(GamePlayer p)
        {
            // The maximum reward is a fixed 60 for every player.
            return 60;
        }
        #endregion

        #region GameMoveHelper

        //=====================================================
        protected override List<CardRegion> GetRandomizeRegions(GamePlayer player)
        {
            List<CardRegion> regions = new List<CardRegion>();
            regions.Add(GetRegion("deck"));

            // The null checks let this run before Bids exists or before a winning bid is set.
            bool isOpenMisere = Bids != null 
                && Bids.WinningBid != null 
                && Bids.WinningBid.type == Bid.Type.OpenMisere;

            // When OpenMisere is the winning bid, other players' hands are left out and only the
            // deck is returned.
            if (isOpenMisere == false) {
                foreach (GamePlayer other in Players) {
                    if (other != player) {
                        regions.Add(GetRegion("hand", other));
                    }
                }
            }
            return regions;
        }

        /// <summary>
        /// Calculates the winner of a trick
        /// </summary>
        /// <param name="cards">All given cards (to evaluate)</param>
        //=====================================================
        public Card CalculateWinningCard(IList<Card> cards)
        {
            Card winningCard = null;
            ClassicCard winningClassicCard = null;
            bool trumpPlayed = false;
            // Trump is the winning bid's suit; with NONE, no card can beat a card of another suit.
            SUIT trump = Bids.WinningBid.suit;
            foreach (Card card in cards)
            {
                ClassicCard classicCard = (ClassicCard)card.Data;
                if (classicCard.Suit == trump)
                    trumpPlayed = true;

                // Cards are scanned in play order, and the first card starts as the winner. Before
                // any trump appears, a higher card of the same suit takes over; after that, only a
                // higher trump can. Example: a spade is led, then a higher spade, a trump, and
                // another spade. The higher spade takes over, the trump takes over, and the last
                // spade is skipped. An empty list returns null.
                if (winningClassicCard == null ||
                    ((trumpPlayed && classicCard.Suit == trump) || !trumpPlayed) &&
                    IsHigherCard(classicCard, winningClassicCard, trump))
                {
                    winningCard = card;
                    winningClassicCard = classicCard;
                }
            }
            return winningCard;
        }

        //=====================================================
        private bool IsHigherCard(ClassicCard card1, ClassicCard card2, SUIT trump)
        {
            // A card of another suit wins only if it is trump, so off-suit discards never win.
            if (card1.Suit != card2.Suit)
            {
                if (trump == SUIT.NONE) return false;
                return card1.Suit == trump;
            }
            // Cards of the same suit compare by Value, falling back to Rank only when both Values
            // are 0.
            return card1.Value > card2.Value || (card1.Value == 0 && card2.Value == 0 && card1.Rank > card2.Rank);
        }

        //=====================================================
        public CardRegion GetPlayerDiscardPile(GamePlayer player)
        {
            return GetRegion("discard-pile", player);
        }

        //=====================================================
        /// <summary>
        /// Gives the valid cards for a player in the current round.
        /// </summary>
        /// <param name="player">The player</param>
        /// <returns>The valid set of cards for the given player</returns>
        public IList<Card> GetValidCards(GamePlayer player)
        {
            CardRegion playerCards = GetRegion("hand", player);
            IList<Card> playerHand = playerCards.Cards;
            IList<Card> table = GetRegion("table").Cards;
            List<Card> validCards = new List<Card>();

            // has the player to follow up?
            if (table.Count == 0)
            {
                // In a Troel, while fewer than four cards have been played, a leader holding the
                // rank-1 card of a suit may lead only that card from the suit. Cards from suits
                // without one are all allowed.
                if (CardsPlayed < 4 
                    && Bids.WinningBid != null 
                    && Bids.WinningBid.type == Bid.Type.Troel)
                {
                    var aces = playerCards.GetCardsOfRank(1);
                    foreach (Card card in playerHand)
                    {
                        ClassicCard c = (ClassicCard)card.Data;
                        bool hasAce = false;
                        foreach (Card cardAce in aces)
                        {
                            hasAce = ((ClassicCard)cardAce.Data).Suit == c.Suit;
                            if (hasAce)
                                break;
                        }
                        if ((hasAce && c.Rank == 1) || !hasAce)
                            validCards.Add(card);
                    }
                    return validCards;
                }

                // Outside that case the leader may play any card in hand.
                return playerHand;
            }
            // The first card on the table sets the suit that must be followed.
            ClassicCard tableCard = (ClassicCard)table[0].Data;
            bool hasSuit = false;
            bool hasTroelSuit = false;

            foreach (Card card in playerHand)
            {
                ClassicCard classicCard = (ClassicCard)card.Data;
                if (classicCard.Suit == tableCard.Suit)
                {
                    hasSuit = true;
                    // Early in a Troel, holding the rank-1 card of the led suit forces that card
                    // to be played.
                    if (CardsPlayed < 4 && Bids.WinningBid.type == Bid.Type.Troel
                        && classicCard.Rank == 1)
                    {
                        hasTroelSuit = true;
                    }
                }
            }

            foreach (Card card in playerHand)
            {
                ClassicCard classicCard = (ClassicCard)card.Data;
                if (CardsPlayed < 4 && Bids.WinningBid.type == Bid.Type.Troel && hasTroelSuit)
                {
                    if (classicCard.Suit == tableCard.Suit && classicCard.Rank == 1)
                    {
                        validCards.Add(card);
                    }
                }
                else
                {
                    // Otherwise the player must follow suit when possible; with no card of that
                    // suit, any card is valid.
                    if (hasSuit == false || (hasSuit && classicCard.Suit == tableCard.Suit))
                    {
                        validCards.Add(card);
                    }
                }
            }
            return validCards;
        }
        #endregion

        #region Bidding

        //=====================================================
        public int CardsPlayed
        {
            get
            {
                // Counts cards on the table, in the small-misere discard pile and in every
                // player's discard pile.
                int cardsPlayed = GetRegion("table").CardCount;
                cardsPlayed += GetRegion("discard-pile-smallmisere").CardCount;
                foreach (GamePlayer player in Players)
                {
                    cardsPlayed += GetRegion("discard-pile", player).CardCount;
                }
                return cardsPlayed;
            }
        }
        //=====================================================
        public int CountTeamTricks(GameTeam team)
        {
            int result = 0;
            foreach (GamePlayer player in team.PlayerList)
            {
                result += CountPlayerTricks(player);
            }

            return result;
        }

        //=====================================================
        public int CountPlayerTricks(GamePlayer player)
        {
            // Each trick is counted as four cards and any remainder is dropped; for example, 12
            // cards give 3 tricks.
            int tricks = GetRegion("discard-pile", player).CardCount / 4;
            return tricks;
        }
        //=====================================================
        public event Action<GamePlayer, Bid> OnTroelPartnerSet;

        //=====================================================
        public void PlaceBid(GamePlayer player, Bid bid)
        {
            // The event fires after the wrapper has taken the bid, and only if handlers are
            // attached.
            Bids.PlaceBid(player, bid);
            if (OnBidPlaced != null)
                OnBidPlaced(player, bid);
        }
        #endregion

        /// <summary>
        /// This runs on every card move; the checks pick out the first card played under a winning
        /// Troel, arriving in an empty region.
        /// </summary>
        protected override void HandleOnCardEnterRegion(CardRegion region, Card card)
        {
            // Detect called card for troel game
            if (Bids.WinningBid != null 
                && Bids.WinningBid.type == Bid.Type.Troel 
                && CardsPlayed == 1 
                && region.CardCount == 1)
            {
                ClassicCard c = (ClassicCard)card.Data;
                // The card's owner is recorded with the winning bid. That bid's suit becomes the
                // played card's suit, and its target becomes 8 tricks for a rank-1 card or 9
                // otherwise.
                Bids.SetBid(card.Owner, Bids.WinningBid);
                Bids.WinningBid.suit = c.Suit;
                Bids.WinningBid.tricks = c.Rank == 1 ? 8 : 9;
                if (OnTroelPartnerSet != null)
                    OnTroelPartnerSet(card.Owner, Bids.WinningBid);
            }
        }
    }
}
