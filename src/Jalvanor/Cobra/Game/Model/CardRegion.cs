/*
 * Holds the ordered cards of one game region and can keep them ordered through an optional
 * ISortBehaviour, with the global alias on this line letting other files name the nested
 * ShuffleType directly. Enter appends a card, points its Region here, raises OnCardEnter and
 * re-sorts. Leave, ChangeCardIndex, Shuffle and DoSort each raise their own event so listeners can
 * follow the list. __UpdateCardList and the face-up helpers raise none. ToCobraObject and
 * FromCobraObject turn a region into a few keys and back by looking the region up in the CardGame,
 * not by building a new one.
 */
global using ShuffleType = JalvaNor.Cobra.Game.Model.CardRegion.ShuffleType;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.Region.Sort;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using System.Text;

namespace JalvaNor.Cobra.Game.Model
{
    public class CardRegion : IEquatable<CardRegion>
    {
        public event Action<CardRegion, Card> OnCardEnter;
        public event Action<CardRegion, Card> OnCardExit;
        public event Action<CardRegion, Card, int, int> OnCardIndexChanged; // region, card, old index, new index
        public event Action<CardRegion> OnCardsShuffled;
		public event Action<CardRegion> OnCardsSorted;

        public CardGame Game { get; private set; }

		public string Id { get; private set; }

		public string Name { get; private set; }

		private GamePlayer owner;
		public GamePlayer Owner
		{
			get{ return this.owner; }
            set{ this.owner = value; }
		}

        private GameTeam team;
        public GameTeam Team
        {
            get { return this.team; }
            set { this.team = value; }
        }

		private List<Card> cards;
		/// <summary>
		/// Wraps the list that is current at call time. The SPLIT and SPLIT_SHUFFLE modes assign a
		/// fresh list, so a wrapper fetched before one of them keeps showing the old order.
		/// </summary>
		public ReadOnlyCollection<Card> Cards
		{
			get { return this.cards.AsReadOnly(); }
		}

		public int CardCount
		{
			get { return this.cards.Count; }
		}

        private ISortBehaviour sort;
        
        public ISortBehaviour Sort
		{
            get{ return this.sort; }
            // Assigning the same instance does nothing. Any other value, null included, is stored
            // and DoSort runs at once; with null it returns without sorting.
            set
			{
				if(this.sort == value)
				{
					return;
				}

				this.sort = value;
				this.DoSort();
			}
		}

        public CardRegion(CardGame game, string id, string name, GamePlayer owner, GameTeam team)
        {
            this.Game = game;

            this.Id = id;
            this.Name = name;
            this.Owner = owner;
            this.Team = team;

            this.cards = new List<Card>();
        }

        /// <summary>
        /// Copies a region into another CardGame. Id, name, owner and team are shared by reference,
        /// while each card is rebuilt through new Card(c, this) so it belongs to the copy. Sort is
        /// set last, so the copied cards are sorted under the source's behaviour straight away.
        /// </summary>
        public CardRegion(CardRegion region, CardGame game)
        {
            this.Game = game;

            this.Id = region.Id;
            this.Name = region.Name;
            this.Owner = region.Owner;
            this.Team = region.Team;

            this.cards = new List<Card>(region.cards.Count);

            foreach(Card c in region.cards)
            {
                this.cards.Add(new Card(c, this));
            }

            this.Sort = region.Sort;
        }

		/// <summary>
		/// Exposed for network-sync purposes ONLY: Do not use.
		/// </summary>
		public void __UpdateCardList(IEnumerable<Card> cardList)
		{
			// Replaces the contents without raising enter, exit or sort events and without setting
			// each card's Region.
			this.cards.Clear();
			this.cards.AddRange(cardList);
		}

        /// <summary>
        /// Linear search that returns the first card whose Data.Id matches, or null when none does.
        /// </summary>
        public Card GetCard(string id)
        {
            foreach (Card c in this.cards)
            {
                if (c.Data.Id == id)
                    return c;
            }

            return null;
        }

        public void FaceCardsUp() { FaceCards(true); }
        public void FaceCardsDown() { FaceCards(false); }

        private void FaceCards(bool up)
        {
            foreach (Card c in this.cards)
            {
                c.IsFacingUp = up;
            }
        }

        /// <summary>
        /// Lists the data of every card in this region.
        /// </summary>
        /// <returns>The resultion of cards in a string, seperated by lines.</returns>
        public string PrintCardList()
        {
            StringBuilder strBldr = new StringBuilder();
            cards.ForEach(delegate(Card c)
            {
                strBldr.AppendLine(c.Data.ToString());
            });

            return strBldr.ToString();
        }

        /// <summary>
        /// Gets all the Cards of this region with the provided rank.
        /// </summary>
        /// <param name="rank">The rank of the card.</param>
        /// <returns>Returns all Cards of this region with the provided rank.</returns>
        public List<Card> GetCardsOfRank(int rank)
        {
            List<Card> cardsWithRank = new List<Card>();
            foreach (Card c in this.cards)
            {
                // Only cards whose data is a ClassicCard can match; all others are skipped.
                if (c.Data is ClassicCard && ((ClassicCard)c.Data).Rank == rank)
                {
                    cardsWithRank.Add(c);
                }
            }

            return cardsWithRank;
        }

        /// <summary>
        /// Gets all the Cards of this region with the provided suit.
        /// </summary>
        /// <param name="suit">The suit of the card.</param>
        /// <returns>Returns all Cards of this region with the provided suit.</returns>
        public List<Card> GetCardsOfSuit(SUIT suit)
        {
            List<Card> cardsOfSuit = new List<Card>();
            foreach (Card c in this.cards)
            {
                if (c.Data is ClassicCard && ((ClassicCard)c.Data).Suit == suit)
                {
                    cardsOfSuit.Add(c);
                }
            }
            
            return cardsOfSuit;
        }

        public Card GetCardOfSuitAndRank(SUIT suit, int rank)
        {
            foreach (Card c in this.cards)
            {
                if (c.Data is ClassicCard)
                {
                    ClassicCard card = (ClassicCard)c.Data;
                    if (card.Suit == suit && card.Rank == rank)
                    {
                        return c;
                    }
                }
            }

            return null;
        }

		public enum ShuffleType { FULL = 0, SPLIT_SHUFFLE = 1, SPLIT = 2, NO_SHUFFLE = 3 }

		/// <summary>
		/// Reorders the cards by the chosen mode and then raises OnCardsShuffled. NO_SHUFFLE falls
		/// to the default branch, keeps the order and still raises the event.
		/// </summary>
		public void Shuffle(ShuffleType type)
        {
            switch (type)
            {
                case ShuffleType.SPLIT_SHUFFLE:
                    int splitRepeat = 0;
                    int cardCount = this.cards.Count;
                    List<Card> cardListCopy = this.cards, newList;
                    System.Random rnd = new System.Random();
                    // Makes 3 to 5 cuts, since Next's upper bound is exclusive. A cut at p rotates
                    // the list so that the cards from p onward come first: A B C D E cut at 2
                    // gives C D E A B. Each cut builds a new list with GetRange, so this.cards is
                    // not touched before the final assignment.
                    for(int splitTimes = rnd.Next(3, 6); splitRepeat < splitTimes; splitRepeat++)
                    {
                        // On an empty list Next(0) returns 0 and both ranges are empty, so every
                        // cut changes nothing.
                        int splitPosition = rnd.Next(cardListCopy.Count);
                        newList = cardListCopy.GetRange(splitPosition, cardListCopy.Count - splitPosition);
                        newList.AddRange(cardListCopy.GetRange(0, splitPosition));
                        cardListCopy = newList;
                    }
                    this.cards = cardListCopy.GetRange(0, cardCount);
                    break;
                // One cut at a position from 4 to count-5, leaving at least 4 cards on each side.
                // Example: 10 cards cut at 4 or 5. Below 8 cards the cut falls at the middle.
                case ShuffleType.SPLIT:
                    int minSplit = 4;
                    int count = this.cards.Count;
                    System.Random random = new System.Random();
                    // For 20 cards this is Next(4, 16), a cut from 4 to 15. For 6 cards both
                    // bounds are 3, and Next(3, 3) returns 3.
                    int splitPos = random.Next(Math.Min(minSplit, count / 2), Math.Max(count - minSplit, count / 2));
                    List<Card> tempList = this.cards.GetRange(splitPos, count - splitPos);
                    tempList.AddRange(this.cards.GetRange(0, splitPos));
                    this.cards = tempList;
                    break;
                default:
                    if (type == ShuffleType.FULL)
                    {
                        // FULL shuffles the existing list in place through the Extensions.Shuffle
                        // method.
                        this.cards.Shuffle();
                    }
                    break;
            }

            // Notify all listeners that the cards have been shuffled and it's safe to sort this region.
            if (OnCardsShuffled != null)
                OnCardsShuffled(this);
        }

        /// <summary>
        /// A card already in the list is ignored, with no event and no re-sort. Otherwise listeners
        /// get OnCardEnter while the card is still at the end, before DoSort may move it.
        /// </summary>
        public void Enter(Card c)
        {
            if (this.cards.Contains(c))
            {
                return;
            }

            this.cards.Add(c);

            c.Region = this;

            if (this.OnCardEnter != null)
            {
                this.OnCardEnter(this, c);
            }

            this.DoSort();
        }

        /// <summary>
        /// Removes the first equal card and raises OnCardExit whether or not the card was present.
        /// The card's Region is not changed and no sort runs.
        /// </summary>
        public void Leave(Card c)
        {
            this.cards.Remove(c);

            if (this.OnCardExit != null)
            {
                this.OnCardExit(this, c);
            }
        }

        /// <summary>
        /// A card that is not in the region leaves the list untouched and raises nothing.
        /// </summary>
        public void ChangeCardIndex(Card c, int index, bool sort = true)
        {
            int oldIndex = this.cards.IndexOf(c);

            // The clamp uses the count before removal, so after RemoveAt the index Count-1 is one
            // past the end and Insert appends. Example: with 5 cards and index 9, newIndex is 4;
            // after removal 4 remain and the card goes last.
            int newIndex = Math.Min(Math.Max(index, 0), this.cards.Count - 1);

            if (oldIndex < 0)
            {
                return;
            }

            this.cards.RemoveAt(oldIndex);
            this.cards.Insert(newIndex, c);

            if (this.OnCardIndexChanged != null)
            {
                this.OnCardIndexChanged(this, c, oldIndex, newIndex);
                UnityEngine.Debug.Log(c.Data.Id + " from index " + oldIndex + " to " + newIndex);
            }
            // When a sort behaviour is set, sorting can move the card again, so pass false to keep
            // a manual position.
            if (sort)
            {
                this.DoSort();
            }
        }

        /// <summary>
        /// Sorts this region using its current ISortBehaviour, if one is set,
        /// and notifies the listeners afterwards.
        /// </summary>
        public void DoSort()
        {
            if (this.Sort == null)
                return;

            this.Sort.Sort(this.Game, this.cards);

            if (this.OnCardsSorted != null)
                this.OnCardsSorted(this);
        }

        /// <summary>
        /// The id is always written. Name, owner id and team id are written only for a region with
        /// an owner or a team, matching FromCobraObject, which resolves such regions by name plus
        /// owner or team.
        /// </summary>
        public CobraObject ToCobraObject()
        {
            CobraObject cobraObj = new CobraObject();
            cobraObj.Put("id", this.Id);

            if (this.Owner != null || this.Team != null)
            {
                cobraObj.Put("name", this.Name);

                if (this.Owner != null)
                {
                    cobraObj.Put("owner", this.Owner.Data.Id());
                }

                if (this.Team != null)
                {
                    cobraObj.Put("team", this.Team.Id);
                }
            }
            return cobraObj;
        }

        /// <summary>
        /// Finds an existing region in the game. An owner that matches a game player wins: the
        /// lookup uses name and player, otherwise name and team. If neither id matches anyone, or
        /// that lookup yields null, the plain id decides, and the result is whatever GetRegion(id)
        /// returns.
        /// </summary>
        public static CardRegion FromCobraObject(CobraObject data, CardGame game)
        {
            CardRegion region = null;

            GamePlayer player = null;
            GameTeam team = null;
            string name = null;
            string id = null;

            if (data.ContainsKey("owner"))
            {
                int ownerId = data.GetInt("owner");
                player = game.Players.Find(p => p.Data.Id() == ownerId);
            }

            if (data.ContainsKey("team"))
            {
                int teamId = data.GetInt("team");
                team = game.Teams.Find(t => t.Id == teamId);
            }

            if (player != null || team != null)
            {
                name = data.GetString("name");
                if (player != null)
                {
                    region = game.GetRegion(name, player);
                }
                else
                {
                    region = game.GetRegion(name, team);
                }
            }

            if (region == null)
            {
                id = data.GetString("id");
                region = game.GetRegion(id);
            }

            return region;
        }

        #region IEquatable implementation
        /// <summary>
        /// Regions are equal when their Ids are equal, whatever their cards, owner or game.
        /// GetHashCode uses the same Id, so the two agree in hashed collections.
        /// </summary>
        public bool Equals(CardRegion other)
        {
            if (other == null)
                return false;

            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as CardRegion);
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }

        #endregion

        public override string ToString()
        {
            return owner == null 
                ? string.Format("[{0}, Cards: {1}]", this.Id, this.cards.Count)
                : string.Format("[{0}, Cards: {1}, Owner={2}]", this.Id, this.cards.Count, this.Owner);
        }
        
    }
}
