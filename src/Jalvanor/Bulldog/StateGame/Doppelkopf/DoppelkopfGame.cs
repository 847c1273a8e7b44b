using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.StateGame.TrickGame.Model;
using Assets.Games.Doppelkopf.Scripts;

namespace JalvaNor.Bulldog.StateGame.Doppelkopf
{
    /// <summary>
    /// A normal Doppelkopf round as a trick game. The deck data marks every trump with the suit
    /// "trump" (SUIT.NONE) and ranks it in trump order, as the classic game's deck does, so the
    /// classic DoppelkopfUtil rules apply card by card. The two holders of the queen of clubs are
    /// the Re party, the others Kontra.
    /// </summary>
    public class DoppelkopfGame : BaseGame, ITrickGame
    {
        public const string QueenOfClubs = "clubs_12";

        /// <summary>
        /// Who played each card onto the table: a played queen of clubs still tells its party.
        /// </summary>
        private Dictionary<string, GamePlayer> playedBy = new Dictionary<string, GamePlayer>();

        public DoppelkopfGame()
        {
        }

        public DoppelkopfGame(DoppelkopfGame game) : base(game)
        {
            playedBy = new Dictionary<string, GamePlayer>(game.playedBy);
        }

        public override Type CardDataType
        {
            get { return typeof(ClassicCard); }
        }

        public bool Finished
        {
            get { return Players.All(p => GetRegion("hand", p).Cards.Count == 0); }
        }

        public CardRegion Table
        {
            get { return GetRegion("table"); }
        }

        public override CardGame Copy()
        {
            return new DoppelkopfGame(this);
        }

        protected override void HandleOnCardEnterRegion(CardRegion region, Card card)
        {
            if (region == Table)
            {
                playedBy[card.Data.Id] = card.Owner;
            }
            base.HandleOnCardEnterRegion(region, card);
        }

        /// <summary>
        /// The players of the Re party: those holding, or having played, a queen of clubs. One
        /// player with both queens plays alone against three.
        /// </summary>
        public List<GamePlayer> RePlayers
        {
            get
            {
                List<GamePlayer> re = new List<GamePlayer>();
                foreach (Card c in GetCardList().Where(c => c.Data.Id.StartsWith(QueenOfClubs)))
                {
                    GamePlayer holder = null;
                    if (c.Region != null && c.Region.Name == "hand")
                    {
                        holder = c.Region.Owner;
                    }
                    else
                    {
                        playedBy.TryGetValue(c.Data.Id, out holder);
                    }
                    if (holder != null && !re.Contains(holder))
                    {
                        re.Add(holder);
                    }
                }
                return re;
            }
        }

        public List<GamePlayer> KontraPlayers
        {
            get
            {
                List<GamePlayer> re = RePlayers;
                return Players.Where(p => !re.Contains(p)).ToList();
            }
        }

        /// <summary>
        /// The card points (the cards' "value") won by a party; all 48 cards make 240.
        /// </summary>
        public int GetCardPoints(IList<GamePlayer> party)
        {
            int points = 0;
            foreach (GamePlayer p in party)
            {
                foreach (Card c in GetPlayerDiscardPile(p).Cards)
                {
                    points += c.Data.Value;
                }
            }
            return points;
        }

        public override int CurrentReward(GamePlayer player)
        {
            List<GamePlayer> re = RePlayers;
            return GetCardPoints(re.Contains(player) ? re : KontraPlayers);
        }

        public override int MaxReward(GamePlayer forPlayer)
        {
            return 240;
        }

        /// <summary>
        /// In play order a later card must be strictly higher to take the trick
        /// (DoppelkopfUtil.IsCardHigher), so the first of two equal cards wins.
        /// </summary>
        public Card CalculateWinningCard(IList<Card> cards)
        {
            Card winner = null;
            foreach (Card c in cards)
            {
                if (DoppelkopfUtil.IsCardHigher((ClassicCard)c.Data, winner == null ? null : (ClassicCard)winner.Data, SUIT.NONE))
                {
                    winner = c;
                }
            }
            return winner;
        }

        public CardRegion GetPlayerDiscardPile(GamePlayer player)
        {
            return GetRegion("discard-pile", player);
        }

        /// <summary>
        /// The classic game's follow rule (DoppelkopfUtil.GetPossibleCardsToPlay): the first table
        /// card sets the suit, trump being its own suit; without it any card.
        /// </summary>
        public IList<Card> GetValidCards(GamePlayer player)
        {
            IList<Card> hand = GetRegion("hand", player).Cards;
            IList<Card> table = Table.Cards;
            if (table.Count == 0)
            {
                return new List<Card>(hand);
            }
            SUIT led = ((ClassicCard)table[0].Data).Suit;
            List<Card> valid = hand.Where(c => ((ClassicCard)c.Data).Suit == led).ToList();
            if (valid.Count == 0)
            {
                valid = new List<Card>(hand);
            }
            return valid;
        }
    }
}
