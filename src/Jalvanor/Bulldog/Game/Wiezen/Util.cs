using System;
using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Wiezen
{
    /// <summary>
    /// The rules of one Wiezen game read from its regions: the trick winner, the cards a player may
    /// play, trick and card counts, and the troel check.
    /// </summary>
    public class Util
    {
        private WiezenGame game;

        /// <summary>
        /// Raised when the local player may play, so the game marks the playable hand cards.
        /// </summary>
        public event Action AdjustPossibleCardsToPlay;

        public Util(WiezenGame game)
        {
            this.game = game;
        }

        /// <summary>
        /// Once a trump lies on the table only a higher trump takes over; before that, a card of
        /// the suit led beats a lower one and any other card loses.
        /// </summary>
        public IRegionObject GetWinningCard(List<IRegionObject> cards, SUIT trump)
        {
            IRegionObject retVal = null;
            ClassicCard card = null;
            foreach (IRegionObject c in cards)
            {
                ClassicCard cc = c.GetData() as ClassicCard;
                if (card == null || IsHigherCard(cc, card, trump))
                {
                    retVal = c;
                    card = cc;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Within a suit the ace is highest, then king down to two; of two suits only a trump wins.
        /// </summary>
        public bool IsHigherCard(ClassicCard card1, ClassicCard card2, SUIT trump)
        {
            if (card1.Suit != card2.Suit)
            {
                return trump != SUIT.NONE && card1.Suit == trump;
            }
            return RankValue(card1.Rank) > RankValue(card2.Rank);
        }

        private static int RankValue(int rank)
        {
            return rank == 1 ? 14 : rank;
        }

        public void EnableCardsPlaying(bool enable)
        {
            // The drop flag is set first, then the handler marks which hand cards are playable.
            game.CGManager.GetRegion(BaseGame.REGION_ID_TABLE).GetData().CanDropCards = enable;
            if (enable)
            {
                if (AdjustPossibleCardsToPlay != null)
                {
                    AdjustPossibleCardsToPlay();
                }
            }
            else
            {
                IRegion handRegion = game.CGManager.GetRegion(game.CGManager.Me, BaseGame.REGION_NAME_HAND);
                if (handRegion != null)
                {
                    foreach (IRegionObject currentCard in handRegion.GetRegionObjectList())
                    {
                        game.EnableCard(currentCard);
                    }
                }
            }
        }

        /// <summary>
        /// A player must follow the suit led when able. In the first trick of a troel, a player
        /// holding the ace of the suit led (or, leading, the ace of a suit) must play that ace.
        /// </summary>
        public List<IRegionObject> GetPossibleCardsToPlay(CobraPlayer player, List<IRegionObject> tableCards)
        {
            List<IRegionObject> playerCards = new List<IRegionObject>(game.CGManager.GetRegion(player, BaseGame.REGION_NAME_HAND).GetRegionObjectList());
            bool troelFirstTrick = game.CardsPlayed < 4 && game.Bids.WinningBid != null && game.Bids.WinningBid.type == Bid.Type.Troel;
            List<IRegionObject> retVal = new List<IRegionObject>();
            if (tableCards.Count == 0)
            {
                if (!troelFirstTrick)
                {
                    return playerCards;
                }
                foreach (IRegionObject card in playerCards)
                {
                    ClassicCard cc = card.GetData() as ClassicCard;
                    if (cc.Rank == 1 || CountCardsOfSuitAndRank(playerCards, cc.Suit, 1) == 0)
                    {
                        retVal.Add(card);
                    }
                }
                return retVal;
            }

            SUIT ledSuit = (tableCards[0].GetData() as ClassicCard).Suit;
            bool hasLedSuit = CountCardsOfSuit(playerCards, ledSuit) > 0;
            bool mustPlayAce = troelFirstTrick && CountCardsOfSuitAndRank(playerCards, ledSuit, 1) > 0;
            foreach (IRegionObject card in playerCards)
            {
                ClassicCard cc = card.GetData() as ClassicCard;
                if (mustPlayAce)
                {
                    if (cc.Suit == ledSuit && cc.Rank == 1)
                    {
                        retVal.Add(card);
                    }
                }
                else if (!hasLedSuit || cc.Suit == ledSuit)
                {
                    retVal.Add(card);
                }
            }
            return retVal;
        }

        public int CountCardsOfSuit(List<IRegionObject> cards, SUIT suit)
        {
            return cards.FindAll(card => (card.GetData() as ClassicCard).Suit == suit).Count;
        }

        public int CountCardsOfRank(List<IRegionObject> cards, int rank)
        {
            return cards.FindAll(card => (card.GetData() as ClassicCard).Rank == rank).Count;
        }

        public int CountCardsOfSuitAndRank(List<IRegionObject> cards, SUIT suit, int rank)
        {
            return cards.FindAll(card => (card.GetData() as ClassicCard).Suit == suit && (card.GetData() as ClassicCard).Rank == rank).Count;
        }

        public int CountAces(CobraPlayer player)
        {
            return CountCardsOfRank(game.CGManager.GetRegion(player, BaseGame.REGION_NAME_HAND).GetRegionObjectList(), 1);
        }

        /// <summary>
        /// The player holding three or four aces, who must bid troel; null when nobody does.
        /// </summary>
        public CobraPlayer CheckTroel()
        {
            foreach (CobraPlayer player in game.CGManager.Room.Players)
            {
                if (CountAces(player) >= 3)
                {
                    return player;
                }
            }
            return null;
        }

        public int CountTeamTricks(Team t)
        {
            int retVal = 0;
            foreach (TeamMember tm in t.MemberList)
            {
                retVal += CountPlayerTricks(tm.Player);
            }
            return retVal;
        }

        /// <summary>
        /// Every trick won puts four cards on the winner's discard pile.
        /// </summary>
        public int CountPlayerTricks(CobraPlayer p)
        {
            return game.CGManager.GetRegion(p, BaseGame.REGION_NAME_DISCARD_PILE).GetRegionObjectList().Count / 4;
        }

        public bool HasThrownCard(CobraPlayer player)
        {
            foreach (IRegionObject card in game.CGManager.GetRegion(BaseGame.REGION_ID_TABLE).GetRegionObjectList())
            {
                if (card.GetOwner().Id() == player.Id())
                {
                    return true;
                }
            }
            return false;
        }
    }
}
