/*
 * Classifies a list of playing cards as a rummy meld and scores it. The constructor copies the
 * list, then runs the sequence check and the group check in that order. Each check may set
 * MeldType, so a later match overwrites an earlier one and the group check has the last word.
 * Points scores according to MeldType and CardList, and ToString reports both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.Romme
{
	/// <summary>
	/// This class represents a set of cards that can be groupend into a meld.
	/// </summary>
	public class CardCombination
	{
		public CardCombination(CardCombination combination) : this(combination.CardList) { }
		public CardCombination(List<Card> cardList)
		{
			// The list is copied, so later changes to the caller's list don't alter the
			// classification; the Card objects themselves are shared.
			this.CardList = new List<Card>(cardList);
			this.MeldType = MeldTypeEnum.NONE;
			this.ValidSequenceCheck();
			this.ValidGroupCheck();
		}

		public List<Card> CardList
		{
			get;
			private set;
		}

		public MeldTypeEnum MeldType
		{
			get;
			private set;
		}

		/// <summary>
		/// Checks whether the cards form a sequence of a single suit.
		/// </summary>
		private void ValidSequenceCheck()
		{
			// Fewer than three cards never form a sequence, so MeldType stays NONE.
			if (this.CardList.Count < 3)
			{
				return;
			}

			// Every card's Data is cast to ClassicCard. Cards whose suit is none of these four are
			// not counted, so they don't stop a single-suit run.
			int clubsCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.CLUBS);
			int spadesCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.SPADES);
			int diamondsCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.DIAMONDS);
			int heartsCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.HEARTS);

			int suitsCount = 
				((clubsCount > 0) ? 1 : 0) + 
				((spadesCount > 0) ? 1 : 0) + 
				((diamondsCount > 0) ? 1 : 0) + 
				((heartsCount > 0) ? 1 : 0);
			
			if (suitsCount > 1)
			{
				return;
			}

			// Two rank orders are tried: ace below two, and ace above king. A card's index in each
			// list is its slot in the run.
			List<int> numbersAceFirst = new List<int>() { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13 };
			List<int> numbersAceLast = new List<int>() { 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 1 };

			// -1000 marks that no ranked card has been seen yet. Cards whose rank is not in the
			// list add 1 but leave it negative until a ranked card anchors it.
			int numberPositionAceFirst = -1000;
			int numberPositionAceLast = -1000;

			bool isSequenceAceFirst = true;
			bool isSequenceAceLast = true;

			for (int i = 0; i < this.CardList.Count; i++)
			{
				
				
				var classicCard = ((ClassicCard)this.CardList[i].Data);
				if (isSequenceAceFirst)
				{
					if (numbersAceFirst.IndexOf(classicCard.Rank) >= 0)
					{						
						if (numberPositionAceFirst < 0)
						{
							numberPositionAceFirst = numbersAceFirst.IndexOf(classicCard.Rank);

							// The first ranked card at index i needs at least i slots below it for
							// the unranked cards before it. For example, in [rank 0, 3, 4] the 3
							// sits at slot 2, which is at least 1, so the run still holds.
							if (numbersAceFirst.IndexOf(classicCard.Rank) < i)
							{
								isSequenceAceFirst = false;
							}
						}
						else if (numberPositionAceFirst + 1 == numbersAceFirst.IndexOf(classicCard.Rank))
						{
							numberPositionAceFirst = numbersAceFirst.IndexOf(classicCard.Rank);
						}
						else
						{
							isSequenceAceFirst = false;
						}
					}else{
						// After anchoring, an unranked card takes the next slot, so it fills a gap
						// in the run.
						numberPositionAceFirst++;
					}
				}

				if (isSequenceAceLast)
				{
					if (numbersAceLast.IndexOf(classicCard.Rank) >= 0)
					{
						if (numberPositionAceLast < 0)
						{
							numberPositionAceLast = numbersAceLast.IndexOf(classicCard.Rank);

							if (numbersAceLast.IndexOf(classicCard.Rank) < i)
							{
								isSequenceAceLast = false;
							}
						}
						else if (numberPositionAceLast + 1 == numbersAceLast.IndexOf(classicCard.Rank))
						{
							numberPositionAceLast = numbersAceLast.IndexOf(classicCard.Rank);
						}
						else
						{
							isSequenceAceLast = false;
						}
					}
					else
					{
						numberPositionAceLast++;
					}
				}
				
			}
			
			// A position of 13 or more means unranked cards ran past the top. Q, K, X fails here
			// in ace-first order (slot 13) but passes the ace-last order with X at slot 12 as the
			// ace.
			if (isSequenceAceFirst && numberPositionAceFirst < numbersAceFirst.Count)
			{
				this.MeldType = MeldTypeEnum.SEQUENCE_ACE_FIRST;
			}

			// This is checked second, so a run valid in both orders, such as 2, 3, 4, ends as
			// SEQUENCE_ACE_LAST. SEQUENCE_ACE_FIRST survives only when the ace-last order fails,
			// as with A, 2, 3.
			if (isSequenceAceLast && numberPositionAceLast < numbersAceLast.Count)
			{
				this.MeldType = MeldTypeEnum.SEQUENCE_ACE_LAST;
			}

			
		}

		private void ValidGroupCheck()
		{
			// Groups hold three or four cards.
			if (this.CardList.Count < 3 || this.CardList.Count > 4)
			{
				return;
			}

			int clubsCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.CLUBS);
			int spadesCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.SPADES);
			int diamondsCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.DIAMONDS);
			int heartsCount = this.CardList.Count(value => ((ClassicCard)value.Data).Suit == SUIT.HEARTS);

			// No suit may appear twice; suitless cards are not counted.
			if (clubsCount > 1 || spadesCount > 1 || diamondsCount > 1 || heartsCount > 1)
			{
				return;	
			}

			int lastNumber = 0;

			for (int i = 0; i < this.CardList.Count; i++)
			{
				var classicCard = ((ClassicCard)this.CardList[i].Data);

				// The first nonzero rank becomes the reference. Rank-0 cards match anything, and
				// any other differing rank ends the check with no group.
				if (lastNumber == 0 && classicCard.Rank != 0)
				{
					lastNumber = classicCard.Rank;
				}
				

				if (classicCard.Rank != 0 && classicCard.Rank != lastNumber)
				{
					return;
				}

				
			}

			this.MeldType = MeldTypeEnum.GROUP;
		}

		public int Points
		{
			get
			{
				// A group scores the InternalValue of its first suited card times the card count,
				// so three cards of value 10 give 30. With no suited card the loop falls through
				// and 0 is returned.
				if (this.MeldType == MeldTypeEnum.GROUP)
				{
					for (int i = 0; i < this.CardList.Count; i++)
					{
						var classicCard = ((ClassicCard)this.CardList[i].Data);
						if (classicCard.Suit != SUIT.NONE)
						{
							return classicCard.InternalValue * this.CardList.Count;
						}
						
					}
				}

				if (this.MeldType == MeldTypeEnum.SEQUENCE_ACE_FIRST)
				{
					int value = 0;

					for (int i = 0; i < this.CardList.Count; i++)
					{
						var classicCard = ((ClassicCard)this.CardList[i].Data);
						// Suitless cards take a rank from RommeGame.GetJokerRank, clamped to
						// 1..10: a rank of 12 scores 10, and a rank of 0 scores 1.
						if (classicCard.Suit == SUIT.NONE)
						{
							int jokerRank = RommeGame.GetJokerRank(this.CardList[i], this.CardList);
							value += (Math.Max(1, Math.Min(10, jokerRank)));

						}else if (classicCard.Rank == 1)
						{
							// An ace at the low end of the run is worth 1.
							value++;
						}
						else
						{
							value += classicCard.InternalValue;
						}
					}

					return value;
				}

				if (this.MeldType == MeldTypeEnum.SEQUENCE_ACE_LAST)
				{
					int value = 0;

					for (int i = 0; i < this.CardList.Count; i++)
					{
						var classicCard = ((ClassicCard)this.CardList[i].Data);
						if (classicCard.Suit == SUIT.NONE)
						{
							int jokerRank = RommeGame.GetJokerRank(this.CardList[i], this.CardList);
							// In an ace-high run, an ace, or a suitless card ranked 1, is worth
							// 11.
							if(jokerRank == 1)
							{
								value += 11;
							} else
							{
								value += (Math.Max(1, Math.Min(10, jokerRank)));
							}
						}
						else if (classicCard.Rank == 1)
						{
							value += 11;
						}
						else
						{
							value += classicCard.InternalValue;
						}
					}

					return value;
				}

				return 0;
			}
			
		}

		public override string ToString()
		{
			// The format is [MeldType][Points: n][Length: n], followed by each card's Data.Id in
			// brackets. Reading Points here reruns the scoring.
			string cardList = "[" + this.MeldType + "]" + "[Points: " + this.Points + "]" + "[Length: " + this.CardList.Count + "]";
			foreach (Card card in this.CardList)	
			{
				cardList += "[" + card.Data.Id + "]";
			}

			return cardList;
		}

		public enum MeldTypeEnum
		{
			/// <summary>
			/// This is the default before any check matches; Points returns 0 for it.
			/// </summary>
			NONE,
			GROUP,
			SEQUENCE_ACE_FIRST,
			SEQUENCE_ACE_LAST
		}
	}
}
