/*
 * Static helpers that read each IRegionObject's data as a ClassicCard and test or group cards by
 * rank and suit: kinds, flushes, full houses, straights, same-suit runs and same-rank sets.
 * Several methods count ranks in 13-slot arrays indexed by Rank - 1, so they expect ranks 1 to 13.
 * ContainsFlushOfX and CountFollowingCardsOfSameSuit sort the caller's list in place, so callers
 * see it reordered. Further helpers format cards as rich-text strings with colour and size tags,
 * and pair up cards of equal value and suit colour. No state is shared between calls.
 */
using JalvaNor.Bulldog.Game;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;
using System;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game
{
	public class CombinationUtil
	{
		
		public static bool IsPair(List<IRegionObject> cards)
		{
			return cards.Count == 2 && ContainsPair(cards);
		}
		
		public static bool ContainsPair(List<IRegionObject> cards)
		{
			return ContainsXOfAKind(cards, 2);
		}
		
		/// <summary>
		/// Counts every unordered pair of cards with equal rank, not disjoint pairs. Three of a
		/// rank give 3 pairs and four give 6.
		/// </summary>
		public static int AmountOfPairs(List<IRegionObject> cards)
		{
			int pairCount = 0;
			for (int i = 0; i < cards.Count - 1; i++)
			{
				for (int j = i + 1; j < cards.Count; j++)
				{
					List<IRegionObject> pair = new List<IRegionObject> ();
					pair.Add(cards[i]);
					pair.Add(cards[j]);
					if(IsPair(pair))
					{
						pairCount++;
					}
				}
			}
			return pairCount;
		}
		
		public static bool IsThreeOfAKind(List<IRegionObject> cards)
		{
			return cards.Count == 3 && ContainsThreeOfAKind(cards);
		}
		
		public static bool ContainsThreeOfAKind(List<IRegionObject> cards)
		{
			return ContainsXOfAKind(cards, 3);
		}
		
		public static bool IsFourOfAKind(List<IRegionObject> cards)
		{
			return cards.Count == 4 && ContainsFourOfAKind(cards);
		}
		
		public static bool ContainsFourOfAKind(List<IRegionObject> cards)
		{
			return ContainsXOfAKind(cards, 4);
		}
		
		/// <summary>
		/// Tallies ranks and returns as soon as any rank reaches amount. For ranks 5, 9, 5 and
		/// amount 2, it returns true on the third card. A rank outside 1 to 13 falls outside the
		/// array.
		/// </summary>
		public static bool ContainsXOfAKind(List<IRegionObject> cards, int amount)
		{
			if(cards.Count < amount)
			{
				return false;
			}
			
			int[] cardCounts = new int[13];
			for (int i = 0; i<13; i++)
				cardCounts[i] = 0;
			
			foreach (IRegionObject card in cards)
			{
				int rank = ((ClassicCard)card.GetData()).Rank - 1;

				cardCounts[rank]++;
				
				if(cardCounts[rank] == amount)
				{
					return true;
				}	
			}
			return false;
		}
		
		/// <summary>
		/// Sorting by suit makes cards of one suit contiguous, so x of a suit exist exactly when
		/// some card and the card x-1 places later share a suit. With suits H,H,S,S,S and x = 3,
		/// index 2 and index 4 are both S, so it returns true.
		/// </summary>
		public static bool ContainsFlushOfX(List<IRegionObject> myCards, int x)
		{
			myCards.Sort(delegate (IRegionObject a, IRegionObject b) { return ((ClassicCard)(a.GetData())).Suit.CompareTo(((ClassicCard)(b.GetData())).Suit); });
			for(int i=0;i<(myCards.Count-(x-1));i++){
				if(((ClassicCard)(myCards[i].GetData())).Suit == ((ClassicCard)(myCards[i+(x-1)].GetData())).Suit)
				{
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Needs a rank with three or more copies and another rank with exactly two. Two ranks of
		/// three each therefore return false.
		/// </summary>
		public static bool ContainsFullHouse(List<IRegionObject> myCards){
			//checking if a full house is possible

			if(myCards.Count<5){
				return false;
			}
			
			int[] cardCounts = new int[13];
			bool foundThreeCard = false;
			for (int i = 0; i < 13; i++)
				cardCounts[i] = 0;
			
			foreach (IRegionObject card in myCards)
			{
				int rank = ((ClassicCard)card.GetData()).Rank - 1;
				
				cardCounts[rank]++;
				
				if(cardCounts[rank] >= 3)
				{
					foundThreeCard=true;
				}		
			}
			if(foundThreeCard){
				foreach(int count in cardCounts){
					if(count >= 2 && count < 3){
						return true;
					}
				}
			}
			return false;
		}
		
		public static bool AreAllOfSameSuit(List<IRegionObject> cards)
		{
			// First() throws on an empty list.
			ClassicCard firstCard = (ClassicCard) cards.First().GetData();
			
			foreach (IRegionObject card in cards)
			{
				if(firstCard.Suit != ((ClassicCard) card.GetData()).Suit)
				{
					return false;
				}
			}
			return true;
		}
		
		/// <summary>
		/// Ranks are laid out linearly from 1 to 13, so a sequence cannot wrap from 13 back to 1.
		/// </summary>
		public static bool IsStraight(List<IRegionObject> cards)
		{
			return cards.Count == 5 && CountOfFollowingCards(cards) == 5;
		}
		
		public static bool AreAllSequentialCards(List<IRegionObject> cards)
		{
			// Duplicate ranks make the longest sequence shorter than the card count, so any
			// duplicate gives false. An empty list gives 0 == 0, which is true.
			return cards.Count == CountOfFollowingCards(cards);
		}
		
		public static int CountOfFollowingCards(List<IRegionObject> cards)
		{
			//saving the cards in a int array with size 13 (number of cards in one suit)
			int sizeofAllCards = 13;
			bool[] cardsExist = new bool[sizeofAllCards];
			for (int i = 0; i < sizeofAllCards; i++)
				cardsExist[i] = false;
			
			foreach (IRegionObject card in cards)
			{
				int rank = ((ClassicCard)card.GetData()).Rank - 1;
				
				cardsExist[rank] = true;		
			}
			
			//find the longest sequence
			int currentSubCardCount=0;
			int maxFollowingCardCount=0;
			for(int i=0;i<sizeofAllCards;i++){
				//find the beginning
				bool foundBeginning=false;
				
				// This loop leaves i one past the first present rank, which is why the count
				// starts at 1 and the next loop resumes at i. For ranks 3, 4, 5, the start is
				// found at index 2 and i becomes 3. Indices 3 and 4 raise the count to 3, and
				// index 5 ends the run.
				for(;!foundBeginning&&i<sizeofAllCards;i++){
					foundBeginning = cardsExist[i];
				}
				if(!foundBeginning){
					i=sizeofAllCards;
				}
				else{
					currentSubCardCount = 1;
				}

				//count the following cards from there
				for(int k=i;k<sizeofAllCards;k++){
					if(cardsExist[k]){
						currentSubCardCount++;
					}
					else{
						// Resuming the outer scan at the empty slot k lets the outer i++ step past
						// it to look for the next run.
						i=k;
						k=sizeofAllCards;
					}
				}
				
				if(currentSubCardCount>maxFollowingCardCount){
					maxFollowingCardCount = currentSubCardCount;
				}
			}
			return maxFollowingCardCount;
		}
		
		/// <summary>
		/// Uses the default suit order and discards the reported card.
		/// </summary>
		public static int CountFollowingCardsOfSameSuit(List<IRegionObject> cards, List<int> rankOrder)
		{
			ClassicCard preDefined = null;
			return CountFollowingCardsOfSameSuit(cards,rankOrder, new List<SUIT>{SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS, SUIT.SPADES, SUIT.NONE}, ref preDefined);
		}
		
		/// <summary>
		/// After sorting, a streak continues while the suit stays the same and the rank is the
		/// entry that follows the previous rank in rankOrder. highestCard receives the card that
		/// opened the longest streak in sort order. It is left untouched if no streak is recorded,
		/// for example on an empty list.
		/// </summary>
		public static int CountFollowingCardsOfSameSuit(List<IRegionObject> cards, List<int> rankOrder, List<SUIT> suitOrder, ref ClassicCard highestCard)
		{
			
			// Sort works on the caller's list object, so the caller's order changes too.
			SortBySuitAndRank(ref cards,rankOrder, suitOrder);
			SUIT lastSuit = SUIT.NONE;
			int lastSuitIdx = -1;
			int currentIdx = -1;

			
			int currentStreak = 0;
			int longestStreak = 0;
			ClassicCard lastCard = null;
			foreach (IRegionObject card in cards){
				bool continuesStreak = true;
				ClassicCard cardData = (ClassicCard)card.GetData();
				if(lastSuit == SUIT.NONE){					
					lastSuit = cardData.Suit;
					currentIdx = cardData.Rank;
					lastSuitIdx = rankOrder.IndexOf(currentIdx);
					lastCard = cardData;
				}
				else{
					if(lastSuit == cardData.Suit){
						// Past the end of rankOrder no next rank exists, and -1 never matches a
						// real rank, so the streak breaks. A rank missing from rankOrder gives
						// IndexOf -1, which makes rankOrder[0] the expected next rank.
						if(lastSuitIdx + 1 < rankOrder.Count){
							currentIdx = rankOrder[lastSuitIdx+1];
						}
						else{
							currentIdx = -1;
						}
						// A second card of the same suit and rank also breaks the streak here. For
						// rankOrder 1..13 and hearts 3, 4, 6, the 4 extends the streak to 2. The 6
						// was expected to be a 5, so it starts a new streak.
						if(currentIdx != cardData.Rank){
							currentIdx = cardData.Rank;
							continuesStreak = false;	
						}
						lastSuitIdx = rankOrder.IndexOf(currentIdx);
						
					}
					else{
						lastSuit = cardData.Suit;
						currentIdx = cardData.Rank;
						lastSuitIdx = rankOrder.IndexOf(currentIdx);
						continuesStreak = false;
					}
					
				}
				if(!continuesStreak){
					if(currentStreak > longestStreak){
						longestStreak = currentStreak;
						highestCard = lastCard;
					}
					currentStreak = 1;
					lastCard = cardData;
					
					// This is an early exit once a closed streak covers at least half the hand.
					// With 10 cards, a closed streak of 5 returns at once.
					if(longestStreak * 2 >= cards.Count){
						return longestStreak;
					}
				}
				else{
					currentStreak ++;
				}	
							
			}
			// A streak that runs to the last card is never closed inside the loop, so it is
			// compared here.
			if(currentStreak > longestStreak){
						longestStreak = currentStreak;
						highestCard = lastCard;
					}
			return longestStreak;	
		}			
		
		/// <summary>
		/// Each card's rank group leaves out cards already counted, so each card counts at most
		/// once. Ranks 7, 7, 7, 2 with a minimum of 3 give 3.
		/// </summary>
		public static int AmountOfCardsInSameRankCombinations(List<IRegionObject> cards, int minAmountOfCards){
			List<IRegionObject> foundCards = new List<IRegionObject>();
			for (int i = 0; i < cards.Count; i++)
			{
				int rank = ((ClassicCard)cards[i].GetData()).Rank;
				List<IRegionObject> currentSet =  cards.FindAll((cardVar) => 
																			((ClassicCard)cardVar.GetData()).Rank.Equals(rank) 
																			&& !foundCards.Contains(cardVar)
																			);
				
				if(currentSet.Count >= minAmountOfCards)
				{
					foundCards.AddRange(currentSet);
				}

			}
			return foundCards.Count;		
		}
		
		public static List<List<IRegionObject>> CreateSameRankCombinations(List<IRegionObject> cards, int minAmountOfCards = 3){
			List<List<IRegionObject>> newSets = new List<List<IRegionObject>>();
			for (int i = 0; i < cards.Count; i++)
			{
				int rank = ((ClassicCard)cards[i].GetData()).Rank;
				List<IRegionObject> currentSet =  cards.FindAll((cardVar) => 
																			((ClassicCard)cardVar.GetData()).Rank.Equals(rank) 
																			&& !newSets.Any((pSet) => pSet.Contains(cardVar))
																			);
				
				if(currentSet.Count >= minAmountOfCards)
				{
					newSets.Add(currentSet);	
				}

			}
			return newSets;		
		}
		
		/// <summary>
		/// Returns every card in cards with the same rank, including card itself if it is there,
		/// with no minimum size.
		/// </summary>
		public static List<IRegionObject> CreateSameRankCombinationWithCard(IRegionObject card, List<IRegionObject> cards){
			int rank = ((ClassicCard)card.GetData()).Rank;
			List<IRegionObject> currentSet =  cards.FindAll((cardVar) => 
																		((ClassicCard)cardVar.GetData()).Rank.Equals(rank) 
																		);	
			return currentSet;			
		}
		
		public static int AmountOfCardsInSuitSequenceCombinations(List<IRegionObject> cards, int minAmountOfCards){
			List<IRegionObject> foundCards = new List<IRegionObject>();
			for (int i = 0; i < cards.Count; i++)
			{
				SUIT startSuit = ((ClassicCard)cards[i].GetData()).Suit;
				
				int j = i;
				List<IRegionObject> run = new List<IRegionObject>();					
				while(j != -1)
				{
					run.Add(cards[j]);		
					// The run grows by the first card of the start suit whose rank differs by
					// exactly 1 from any card already in it. A second copy of a rank can therefore
					// join through a neighbour. Hearts 4, 5, 6 chain from the 4 into a run of 3,
					// even with a spade 6 between them.
					j = cards.FindIndex((cardVar) => 
											((ClassicCard)cardVar.GetData()).Suit.Equals(startSuit) 
											&& run.FindIndex((runCard)=>1==(UnityEngine.Mathf.Abs(((ClassicCard)runCard.GetData()).Rank - ((ClassicCard)cardVar.GetData()).Rank)))!=-1
											&& !foundCards.Contains(cardVar)
											&& !run.Contains(cardVar)
									);
				}
				
				if(run.Count >= minAmountOfCards)
				{
					foundCards.AddRange(run);
				}

			}
			return foundCards.Count;		
		}
		
		public static List<List<IRegionObject>> CreateSameSuitSequenceCombinations(List<IRegionObject> cards, int minAmountOfCards = 3){
			List<List<IRegionObject>> newRuns = new List<List<IRegionObject>>();
			for (int i = 0; i < cards.Count; i++)
			{
				SUIT startSuit = ((ClassicCard)cards[i].GetData()).Suit;
				
				int j = i;
				List<IRegionObject> run = new List<IRegionObject>();					
				while(j != -1)
				{
					run.Add(cards[j]);		
					j = cards.FindIndex((cardVar) => 
											((ClassicCard)cardVar.GetData()).Suit.Equals(startSuit) 
											&& run.FindIndex((runCard)=>1==(UnityEngine.Mathf.Abs(((ClassicCard)runCard.GetData()).Rank - ((ClassicCard)cardVar.GetData()).Rank)))!=-1
											&& !newRuns.Any((pSet) => pSet.Contains(cardVar))
											&& !run.Contains(cardVar)
									);
				}
				
				if(run.Count >= minAmountOfCards)
				{
					// Runs are collected in discovery order, so they are sorted by rank before
					// being stored.
					run = run.OrderBy(x => ((ClassicCard)x.GetData()).Rank).ToList();
					newRuns.Add(run);	
				}

			}
			return newRuns;		
		}
		
		public static List<IRegionObject> CreateSameSuitSequenceCombinationWithCard(IRegionObject card, List<IRegionObject> cards){
			SUIT startSuit = ((ClassicCard)card.GetData()).Suit;
				
			// -2 marks the first pass, so the given card seeds the run even when cards does not
			// contain it. The result has no minimum length.
			int j = -2;
			List<IRegionObject> run = new List<IRegionObject>();					
			while(j != -1)
			{
				if(j==-2){
					run.Add(card);	
				}else{
				
					run.Add(cards[j]);		
				}
				j = cards.FindIndex((cardVar) => 
										((ClassicCard)cardVar.GetData()).Suit.Equals(startSuit) 
										&& run.FindIndex((runCard)=>1==(UnityEngine.Mathf.Abs(((ClassicCard)runCard.GetData()).Rank - ((ClassicCard)cardVar.GetData()).Rank)))!=-1
										&& !run.Contains(cardVar)
								);
			}

			return run;		
		}
		
		public static void SortBySuitAndRank(ref List<IRegionObject> cards, List<int> rankSortIndex, List<SUIT> suitSortIndex){
			cards.Sort(delegate (IRegionObject x, IRegionObject y) { 
				SUIT xsuit = ((ClassicCard)(x.GetData())).Suit;
				SUIT ysuit = ((ClassicCard)(y.GetData())).Suit;
				
				// Cards are ordered by suit position, then rank position, in the given lists.
				// Values missing from a list get IndexOf -1 and sort before all listed ones.
				if(suitSortIndex.IndexOf(xsuit) > suitSortIndex.IndexOf(ysuit))
                    return 1;
                if(suitSortIndex.IndexOf(xsuit) < suitSortIndex.IndexOf(ysuit))
                    return -1;
				
				if(rankSortIndex.IndexOf(((ClassicCard)(x.GetData())).Rank) > rankSortIndex.IndexOf(((ClassicCard)(y.GetData())).Rank))
                    return 1;
                if(rankSortIndex.IndexOf(((ClassicCard)(x.GetData())).Rank) < rankSortIndex.IndexOf(((ClassicCard)(y.GetData())).Rank))
                    return -1;
				
				return 0;
			});			
		}
		
		/// <summary>
		/// For each stretch of consecutive ranks of at least minimalAmount, adds its length times
		/// the product of the copy counts of its ranks. Ranks 3, 4, 4, 5 form a stretch of 3 with
		/// multi 2, giving 6.
		/// </summary>
		public static int AmountOfCardsInAllRuns(List<IRegionObject> cards, int minimalAmount = 3){
			//saving the cards in a int array with size 13 (number of cards in one suit)
			int sizeofAllCards = 13;
			int[] cardsExist = new int[sizeofAllCards];
			for (int i = 0; i < sizeofAllCards; i++)
				cardsExist[i] = 0;
			
			foreach (IRegionObject card in cards)
			{
				int rank = ((ClassicCard)card.GetData()).Rank - 1;
				
				cardsExist[rank] += 1;		
			}
			
			int returnRetun = 0;
			
			int position=0;
			while(position<sizeofAllCards){
				//find the beginning
				bool foundBeginning=false;
				
				for(;!foundBeginning&&position<sizeofAllCards;position++){
					foundBeginning = cardsExist[position] > 0;
				}
				
				int currentSubCardCount=0;
				int multi=1;//multi for current run, if there are more then one card per rank
				if(!foundBeginning){
					position=sizeofAllCards;
				}
				else{
					// The search loop stops one past the found rank, so this steps back onto it.
					position=position-1;
				}

				for(int k=position;k<sizeofAllCards;k++){
					if(cardsExist[k]>0){
						currentSubCardCount++;
						if(cardsExist[k]>1){
							multi*= cardsExist[k];
						}
					}
					else{
						position=k;
						k=sizeofAllCards;
					}
					// A stretch that reaches the last rank never meets an empty slot, so position
					// is pushed to the end to stop the outer loop.
					if(k==sizeofAllCards-1){
						position=sizeofAllCards;
					}
						
				}
				if(currentSubCardCount >= minimalAmount){
					returnRetun += multi*currentSubCardCount;
				}
			}
			return returnRetun;
		}

		public static string CardToString(IRegionObject card)
		{
			if(card == null)
			{
				return "?<size=\"14\">♥</size>";
			}	
			string val;
			val = ((ClassicCard)card.GetData()).Rank.ToString();
			SUIT suit = ((ClassicCard)card.GetData()).Suit;
			
			// Ranks 11, 12 and 13 become letters. All other ranks, including 1, stay numeric.
			if (val == "11") {
				val = "V";
			}
			if (val == "12") {
				val = "D";
			}
			if (val == "13") {
				val = "R";
			}
			// Rich-text colour and size tags wrap the value, black for clubs and spades and red
			// for diamonds and hearts.
			switch (suit) {
			case SUIT.CLUBS:
				return "<color=black>"+val+"<size=\"14\">♣</size></color>";
			case SUIT.SPADES:
				return "<color=black>"+val+"<size=\"14\">♠</size></color>";
			case SUIT.DIAMONDS:
				return "<color=red>"+val+"<size=\"14\">♦</size></color>";
			case SUIT.HEARTS:
				return "<color=red>"+val+"<size=\"14\">♥</size></color>";
			default:
				return "?♥";
			}
		}
		
		public static string CardsToString(List<IRegionObject> cards)
		{
			if(cards.Count == 0)
			{
				return "?<size=\"14\">♠</size>?<size=\"14\">♥</size>?<size=\"14\">♦</size>?<size=\"14\">♣</size>";
			}
			string s = string.Empty;
			foreach (IRegionObject card in cards)
			{
				s = s + CardToString(card) + ", ";
			}
			// Removes the trailing ", " left after the last card.
			if(s.Length>3)
			return s.Substring(0, s.Length-2);
			return s;
		}
		
		public static List<IRegionObject[]> GetPairsWithSameColor(IRegion region, CobraPlayer owner)
		{
			List<IRegionObject> cardList = new List<IRegionObject> ();
			foreach (IRegionObject card in region.GetRegionObjectList())
			{
				// Keeps only cards whose owner has the same Id as owner. Unowned cards are
				// skipped.
				if(card.GetOwner() != null && card.GetOwner().Id() == owner.Id()){
				cardList.Add(card);
				}
			}
			return GetPairsWithSameColor (cardList);	
		}
		
		/// <summary>
		/// Pairs greedily: each unpaired card takes the first other card with equal Value, the same
		/// suit colour, a different Id and no pair yet. Each card Id appears in at most one pair.
		/// </summary>
		public static List<IRegionObject[]> GetPairsWithSameColor(List<IRegionObject> cardList)
		{
			List<IRegionObject[]> returnValue = new List<IRegionObject[]> ();
			
			Dictionary<string,bool> foundPairs = new Dictionary<string,bool>();
			
			foreach (IRegionObject card in cardList) {
				ClassicCard currentCardData = (ClassicCard)card.GetData();
				if(foundPairs.ContainsKey(currentCardData.Id)){
					continue;
				}
				
				foreach (IRegionObject nextCard in cardList) {					
					ClassicCard nextCardData = (ClassicCard)nextCard.GetData();
					
					if( currentCardData.Value == nextCardData.Value 
					   && SuitHelper.SameColor(currentCardData.Suit, nextCardData.Suit)
					   && currentCardData.Id != nextCardData.Id
					   && !foundPairs.ContainsKey(nextCardData.Id)){
						foundPairs.Add(currentCardData.Id, true);
						foundPairs.Add(nextCardData.Id, true);
						returnValue.Add(new IRegionObject[2] { card, nextCard });
						//if found, add and skip
						break;
					}
				}
			}
			
			return returnValue;
		}
	}
}
