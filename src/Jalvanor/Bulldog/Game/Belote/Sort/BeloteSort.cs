/*
 * Orders a hand for display, first by the manager's SuitSortIndex and then by rank position within
 * each suit. TrumpRankSortIndex is used for the current trump suit and RankSortIndex for the
 * others. The comparer reads trump from the manager each time Sort runs, so sorting again after
 * trump is chosen changes the order.
 */
using UnityEngine;
using System.Collections.Generic;

using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.View.Region.Sort;

using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

using JalvaNor.Bulldog.Game.Belote.Model;
using JalvaNor.Bulldog.Game.Belote.Manager;

using JalvaNor.Cobra.Game.View.RegionObject;
using JalvaNor.Cobra.Game.Model;


namespace JalvaNor.Bulldog.Game.Belote.Sort
{
	public class BeloteSort : ISortBehaviour
	{
		
		public BeloteSort ()
		{
		}
		
		public void Sort(CardGameManager cgManager, List<IRegionObject> cards)
		{
			BeloteGameManager gameManager = (BeloteGameManager)cgManager;
			
			cards.Sort(
				(IRegionObject x, IRegionObject y) =>
				{
					SUIT suit1 = ((BeloteCard)x.GetData()).Suit;
					SUIT suit2 = ((BeloteCard)y.GetData()).Suit;
					
					// IndexOf returns -1 for a suit missing from SuitSortIndex, so such a suit
					// sorts before every listed suit; missing ranks behave the same way.
					if( gameManager.SuitSortIndex.IndexOf(suit1) > gameManager.SuitSortIndex.IndexOf(suit2))
					{
						return 1;
					}
					
					else if( gameManager.SuitSortIndex.IndexOf(suit1) < gameManager.SuitSortIndex.IndexOf(suit2))
					{
						return -1;
					}
					
					int rank1 = ((BeloteCard)x.GetData()).Rank;
					int rank2 = ((BeloteCard)y.GetData()).Rank;
					
					// The suit indexes are equal here, so both cards share a suit and checking
					// suit1 is enough.
					if(suit1 == gameManager.trump)
					{
						if( gameManager.TrumpRankSortIndex.IndexOf(rank1) > gameManager.TrumpRankSortIndex.IndexOf(rank2))
						{
							return 1;
						}
						
						else if( gameManager.TrumpRankSortIndex.IndexOf(rank1) < gameManager.TrumpRankSortIndex.IndexOf(rank2))
						{
							return -1;
						}
						else
						{
							return 0;
						}
					}
					else
					{
						if( gameManager.RankSortIndex.IndexOf(rank1) > gameManager.RankSortIndex.IndexOf(rank2))
						{
							return 1;
						}
						
						else if( gameManager.RankSortIndex.IndexOf(rank1) < gameManager.RankSortIndex.IndexOf(rank2))
						{
							return -1;
						}
						else
						{
							return 0;
						}
					}
				}
			);
		}
		
		public void Sort(CardGame game, List<Card> cardList)
		{
		}
	}
}
