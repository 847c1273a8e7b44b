/*
 * Chooses moves for a computer player in a card game with four table rows named "row-1" to
 * "row-4". GetCardToPlay picks a card from the player's hand by working out which row each card
 * would land on and how risky that landing is. GetRowToChoose picks which row to take, using card
 * values and a replay of the cards played after this player's card. The only state kept between
 * calls is the cards reported through CardThrownByPlayer, which GetCardToPlay uses to discount
 * ranks already seen; ResetAI clears it together with the player and deck lists.
 */
using UnityEngine;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.AI;
using System.Linq;

namespace JalvaNor.Bulldog.Game.SixNimmt
{
    public class SixNimmtAI : IAIBehaviour
    {
        #region Properties
        private BaseGame game;
        private List<PlayerAIData> players = new List<PlayerAIData>();
        protected List<IRegionObject> deck = new List<IRegionObject>();
        /// <summary>
        /// Filled by CardThrownByPlayer and read in GetCardToPlay to count ranks that can no longer
        /// arrive between a row's top card and a candidate card.
        /// </summary>
        private List<IRegionObject> playedCards = new List<IRegionObject>();
        #endregion

        #region Public methods
        public SixNimmtAI(BaseGame game)
        {
            this.game = game;
        }

        public void ResetAI()
        {
            players.Clear();
            deck.Clear();
            playedCards.Clear();
        }

        public void SetDeck(List<IRegionObject> d)
        {
            // Takes a copy, so later changes to the caller's list do not alter this deck.
            this.deck = new List<IRegionObject>(d);
        }

        public void CardThrownByPlayer(IRegionObject card, CobraPlayer player, IRegion region)
        {
            playedCards.Add(card);
        }

        public IRegionObject GetCardToPlay(CobraPlayer player, IRegion region)
        {
            // find out all cards for the current player
            var rowsList = new List<SixNimmtRowUtil>();
            rowsList.Add(new SixNimmtRowUtil(((SixNimmtGame)game).CGManager.GetRegion("row-1").GetRegionObjectList(), "row-1"));
            rowsList.Add(new SixNimmtRowUtil(((SixNimmtGame)game).CGManager.GetRegion("row-2").GetRegionObjectList(), "row-2"));
            rowsList.Add(new SixNimmtRowUtil(((SixNimmtGame)game).CGManager.GetRegion("row-3").GetRegionObjectList(), "row-3"));
            rowsList.Add(new SixNimmtRowUtil(((SixNimmtGame)game).CGManager.GetRegion("row-4").GetRegionObjectList(), "row-4"));
            var cards = game.CGManager.GetRegion(player, "hand").GetRegionObjectList();
            var validCards = new List<KeyValuePair<IRegionObject, string>>();
            var choice = new List<IRegionObject>();
            var cardsPlayableInRowCount = new List<IRegionObject>();
            IRegionObject hasPromisingCard = null;
            double hasPromisingCardRatio = 0;
            foreach (var card in cards)
            {
                var cardRank = card.GetData().GetPropertyAsInt("rank");
                var rowForCard = string.Empty;
                // determine in which row the card can be placed
                foreach (var item in rowsList)
                {
                    // A card can only follow a row whose highest card is lower; among such rows
                    // the one with the smallest gap wins, and on equal gaps the earlier row is
                    // kept because the test is strict.
                    if (cardRank > item.highestCard)
                    {
                        if (rowForCard == string.Empty)
                        {
                            rowForCard = item.id;
                        }
                        else if (cardRank - item.highestCard < cardRank - rowsList.Find(item2 => item2.id == rowForCard).highestCard)
                        {
                            rowForCard = item.id;
                        }
                    }
                }

                // No row has a lower top card, so playing this card means taking a row; the empty
                // row id marks it that way in validCards.
                if (rowForCard == string.Empty)
                {
                    // card fits in no row, a row will have to be taken
                    choice.Add(card);
                    validCards.Add(new KeyValuePair<IRegionObject, string>(
                        card,
                        string.Empty
                        )); // any row is a valid choice
                }
                else if (rowsList.Find(item2 => item2.id == rowForCard).numberOfCards == 5)
                {
                    choice.Add(card); // if the choice is to take a row, may as well take, an empty one, we'll have to do it anyway, and we don't loose any points.
                    validCards.Add(new KeyValuePair<IRegionObject, string>(
                        card,
                        rowForCard
                        )); // this is a valid choice
                }
                else
                {
                    // how many cards can be played in a row?
                    var maxNumberOfCardsPlayable = cardRank - rowsList.Find(item2 => item2.id == rowForCard).highestCard - 1;
                    // whatch out for the cards already played
                    var playedInRow = playedCards.FindAll(item => item.GetData().GetPropertyAsInt("rank") > rowsList.Find(item2 => item2.id == rowForCard).highestCard && item.GetData().GetPropertyAsInt("rank") < cardRank).Count;
                    // Removes ranks already played and caps the result at the number of other
                    // players, since at most one card per opponent can arrive before this one.
                    int numberOfCardsPlayableInRow = maxNumberOfCardsPlayable - playedInRow >= GameManager.Singleton.CurrentRoom.Players.Count - 1 ? GameManager.Singleton.CurrentRoom.Players.Count - 1 : maxNumberOfCardsPlayable - playedInRow;
                    // if the card fits and there is not too many cards in the row, then it is a valid choice
                    if (numberOfCardsPlayableInRow + 1 + rowsList.Find(item2 => item2.id == rowForCard).numberOfCards < 6)
                    {
                        cardsPlayableInRowCount.Add(card);
                    }
                    // try to find out if the card has promises, ie: if the card could become one of the highest cards now.
                    if (hasPromisingCard == null)
                    {
                        hasPromisingCard = card;
                        // Both operands are int, so the quotient is truncated before it is stored;
                        // a gap of 2 over 3 free places gives 0.
                        hasPromisingCardRatio = (maxNumberOfCardsPlayable - playedInRow) / (6 - rowsList.Find(item2 => item2.id == rowForCard).numberOfCards);
                    }
                    else
                    {
                        double currentRatio = (maxNumberOfCardsPlayable - playedInRow) / (6 - rowsList.Find(item2 => item2.id == rowForCard).numberOfCards);
                        // The lowest ratio wins, and a tie keeps the earlier card.
                        if (currentRatio < hasPromisingCardRatio)
                        {
                            hasPromisingCard = card;
                            hasPromisingCardRatio = currentRatio;
                        }
                    }

                }
            }
            // Of the cards judged safe, the lowest rank is played.
            if (cardsPlayableInRowCount.Count > 0)
            {
                //  return the lowest card that can be played
                return cardsPlayableInRowCount.OrderBy(item => item.GetData().GetPropertyAsInt("rank")).First();
            }

            // if no card fits, return the most promising card
            if (hasPromisingCard != null)
            {
                return hasPromisingCard;
            }

            // Reached only when every card would take a row, either through no fitting row or
            // through a full one.
            try
            {
                var nonEmptyRows = validCards.FindAll(item => item.Value != string.Empty);
                // The row with the lowest rowPoints among all four, whether or not any card
                // targets it.
                var bestScored = rowsList.OrderBy(item2 => item2.rowPoints).First();
                // Picks the highest-ranked card whose target is that cheapest full row; Last
                // throws when no card targets it, which sends control to the catch below.
                return nonEmptyRows.OrderBy(item => item.Key.GetData().GetPropertyAsInt("rank")).Last(item=>item.Value== bestScored.id).Key;
                
            }
            catch
            {
                try
                {
                    // Falls back to the lowest card that fits no row; First throws when there is
                    // none, and the inner catch returns the lowest card in the hand.
                    var emptyRows = validCards.FindAll(item => item.Value == string.Empty);
                    var temp = emptyRows.OrderBy(item => item.Key.GetData().GetPropertyAsInt("rank")).First().Key;
                    if (temp != null)
                    {
                        return temp;
                    }

                    return cards.OrderBy(item => item.GetData().GetPropertyAsInt("rank")).First();
                }
                catch
                {
                    return cards.OrderBy(item => item.GetData().GetPropertyAsInt("rank")).First();
                }
            }
        }

        /// <summary>
        /// Returns the id of the row to take, as a "row-" name.
        /// </summary>
        public string GetRowToChoose(CobraPlayer player)
        {
            //Determine which row is the closest and how many cards it contains
            Dictionary<string, int> rowPoints = new Dictionary<string, int>();
            Dictionary<string, int> rowSize = new Dictionary<string, int>();
            Dictionary<string, int> rowHighest = new Dictionary<string, int>();

            // Copies of the rows, changed below by the replay without touching the table.
            List<List<IRegionObject>> rows = new List<List<IRegionObject>>();
            rows.Add(new List<IRegionObject>(((SixNimmtGame)game).CGManager.GetRegion("row-1").GetRegionObjectList()));
            rows.Add(new List<IRegionObject>(((SixNimmtGame)game).CGManager.GetRegion("row-2").GetRegionObjectList()));
            rows.Add(new List<IRegionObject>(((SixNimmtGame)game).CGManager.GetRegion("row-3").GetRegionObjectList()));
            rows.Add(new List<IRegionObject>(((SixNimmtGame)game).CGManager.GetRegion("row-4").GetRegionObjectList()));

            List<string> emptyRows = new List<string>();

            for (int i = 1; i < 5; i++)
            {
                int rowPointsValue = 0;
                var item = ((SixNimmtGame)game).CGManager.GetRegion("row-" + i).GetRegionObjectList();
                foreach (IRegionObject card in item)
                {
                    // A row's cost is the sum of its cards' Value.
                    rowPointsValue += card.GetData().Value;
                }
                rowPoints.Add("row-" + i, rowPointsValue);
                rowSize.Add("row-" + i, item.Count);
                rowHighest.Add("row-" + i, item.OrderBy(item2 => item2.GetData().GetPropertyAsInt("rank")).Last().GetData().GetPropertyAsInt("rank"));
            }

            // sort through played cards (undesirable ones)
            var plCards = ((SixNimmtGame)game).getPlayedCards();
            // Replays only the cards after this player's own played card in getPlayedCards; if
            // that card is not in the list, IndexOf gives -1 and the replay starts from the first
            // card.
            for (int i = plCards.IndexOf(((SixNimmtGame)game).CGManager.GetRegion(player, "played-card").GetRegionObjectList().First()) + 1; i < plCards.Count; i++)
            {
                var item = plCards[i];
                // determine the row for the card
                var rowForCard = -1;
                for (int j = 0; j < rows.Count; j++)
                {
                    // Placement here compares the cards' Id values parsed as integers, using the
                    // last card of each copied row.
                    if (int.Parse(item.GetData().Id) > int.Parse(rows[j].Last().GetData().Id))
                    {
                        if (rowForCard == -1)
                        {
                            rowForCard = j;
                        }
                        else if (int.Parse(item.GetData().Id) - int.Parse(rows[j].Last().GetData().Id) < int.Parse(item.GetData().Id) - int.Parse(rows[rowForCard].Last().GetData().Id))
                        {
                            rowForCard = j;
                        }
                    }
                }
                if (rowForCard == -1)
                {
                    // A card below every row's last card would make its player take a row, which
                    // the replay does not model, so it is skipped.
                    continue;
                }

                // determine where should it be placed
                if (rows[rowForCard].Count == 5)
                {
                    emptyRows.Add("row-" + (rowForCard + 1));
                    rows[rowForCard].Clear();
                    rows[rowForCard].Add(plCards[i]);
                }
                else
                {
                    rows[rowForCard].Add(plCards[i]);
                }
            }

            // choose row
            if (emptyRows.Count == 0)//no empty rows
            {
                var minowPoints = rowPoints.OrderBy(item => item.Value).First();
                return minowPoints.Key;
            }
            else if (!emptyRows.Contains(rowPoints.OrderBy(item => item.Value).First().Key))
            {
                var minowPoints = rowPoints.OrderBy(item => item.Value).First();
                return minowPoints.Key;
            }
            else
            {
                var minValue = rowPoints.OrderBy(item => item.Value).First().Value;
                var minKey = rowPoints.OrderBy(item => item.Value).First().Key;
                var nextMinValue = -1;
                var nextMinKey = string.Empty;
                var sortedRows = rowPoints.OrderBy(item => item.Value).ToList();
                // Walks rows from cheapest up to find the cheapest one the replay leaves alone.
                for (int i = 0; i < sortedRows.Count; i++)
                {
                    if (!emptyRows.Contains(sortedRows.Skip(i).Take(1).First().Key))
                    {
                        nextMinValue = sortedRows.Skip(i).Take(1).First().Value;
                        nextMinKey = sortedRows.Skip(i).Take(1).First().Key;
                        break;
                    }
                }
                // Every row is refilled in the replay, so the cheapest is taken.
                if (nextMinValue == -1)
                {
                    return minKey;
                }
                if(nextMinValue==minValue)
                {
                    return nextMinKey;
                }
                else if(nextMinValue-minValue<3)
                {
                    return nextMinKey;
                }
                else
                {
                    return rowPoints.OrderBy(item => item.Value).First().Key;
                }
            }
        }
        #endregion
    }
}
