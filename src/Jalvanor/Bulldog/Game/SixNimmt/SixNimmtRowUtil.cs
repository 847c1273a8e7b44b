/*
 * Holds a copy of one row's card list and recomputes the card count, the sum of data values and
 * the highest "rank" property whenever the list is assigned. The read-only getters therefore
 * reflect the last assignment, including the one made in the constructor.
 */
using System.Collections.Generic;
using System.Linq;

using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.SixNimmt
{
	internal class SixNimmtRowUtil
	{
		string Id;
		int NumberOfCards = 0;
		int RowPoints = 0;
		int HighestCard = 0;
		List<IRegionObject> Cards;

		public SixNimmtRowUtil(List<IRegionObject> cards, string id)
		{
			this.Id = id;

			this.cards = new List<IRegionObject>(cards);
		}

		public string id
		{
			get{
				return Id;
			}
		}

		public int numberOfCards
		{
			get{
				return NumberOfCards;
			}
		}

		public int rowPoints
		{
			get{
				return RowPoints;
			}
		}

		public int highestCard
		{
			get{
				return HighestCard;
			}
		}

		public List<IRegionObject> cards
		{
			get{
				return Cards;
			}
			set{
				Cards = value;
				NumberOfCards = cards.Count;
				RowPoints = Cards.Sum((IRegionObject item) => {
					return item.GetData().Value;
				});
				// Sorting by rank and taking the last card gives the largest rank, so ranks 3, 41
				// and 17 give 41. An empty list makes Last() throw, so a row needs at least one
				// card.
				HighestCard = cards.OrderBy((IRegionObject item) => {
					return item.GetData().GetPropertyAsInt("rank");
				}).Last().GetData().GetPropertyAsInt("rank");
			}
		}
	}
}
