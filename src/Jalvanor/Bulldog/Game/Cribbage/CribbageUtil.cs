using System;
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Cribbage
{
	/// <summary>
	/// A set of Utilities that are specific for Cribbage
	/// </summary>
	public class CribbageUtil
	{
		private ClassicCardGameManager _ccgManager;

		private bool _isDebugging;

		public CribbageUtil(ClassicCardGameManager ccgManager, bool isDebugging = false){
			_ccgManager = ccgManager;
			_isDebugging = isDebugging;
		}

		/// <summary>
		/// Returns the score items that the owner of the cards in 'cardsRegionId' (or the dealer,
		/// for the crib) earns in the Show phase, counted together with the start card.
		/// </summary>
		public List<CribbageScoreData> CalculateShowScore(string cardsRegionId, string startRegion){
			Log ("Starting CalculateShowScore()");
			var showScores = new List<CribbageScoreData> ();


			// Gather list
			List<IRegionObject> listOfCardsToScore = new List<IRegionObject>(_ccgManager.GetRegion (cardsRegionId).GetRegionObjectList ());
			CobraPlayer p = listOfCardsToScore [0].GetOwner ();
			IRegionObject startCardObject = _ccgManager.GetRegion (startRegion).GetRegionObjectList () [0];
			// The crib is scored for the dealer, not for whoever threw the cards in.
			if (cardsRegionId.Contains ("crib")) {
				p = _ccgManager.Dealer;
			}
			if (HisKnobs (listOfCardsToScore, startCardObject) > 0) {
				// Add Knob Score item
				showScores.Add (new CribbageScoreData (p, CribbageScoreData.HIS_KNOBS, HisKnobs (listOfCardsToScore, startCardObject)));
			}

			// Calculate flush
			if (cardsRegionId.Contains ("crib")) {
				listOfCardsToScore.Add(startCardObject);
				Log("Adding " + (CombinationUtil.AreAllOfSameSuit(listOfCardsToScore) ? 5 : 0) + " points for SameSuit");
				if( CombinationUtil.AreAllOfSameSuit(listOfCardsToScore)){
					// Add score item
					showScores.Add(new CribbageScoreData(p, CribbageScoreData.FLUSH, 5));
				}
			} else {
				Log("Adding " + (CombinationUtil.AreAllOfSameSuit(listOfCardsToScore) ? 5 : 0) + " points for SameSuit");
				if( CombinationUtil.AreAllOfSameSuit(listOfCardsToScore)){
					// Add score item
					showScores.Add(new CribbageScoreData(p, CribbageScoreData.FLUSH, ((ClassicCard)startCardObject.GetData()).Suit == ((ClassicCard)listOfCardsToScore[0].GetData()).Suit ? 5 : 4));
				}
				listOfCardsToScore.Add(startCardObject);
			}

			// Calculate 15s
			if( Calculate15Scores(listOfCardsToScore) > 0){
				Log ("Adding " + Calculate15Scores (listOfCardsToScore) + " points for 15's");
				// Add score item
				showScores.Add(new CribbageScoreData(p, CribbageScoreData.FIFTEEN, Calculate15Scores (listOfCardsToScore)));
			}

			// Pairs
			if( CombinationUtil.AmountOfPairs (listOfCardsToScore) != 0){
				Log("Adding " + (CombinationUtil.AmountOfPairs (listOfCardsToScore) * 2) + " points for pairs");
				// Add score item
				showScores.Add(new CribbageScoreData(p, CribbageScoreData.PAIR, CombinationUtil.AmountOfPairs (listOfCardsToScore) * 2));
			}

			// Runs
			if( CombinationUtil.AmountOfCardsInAllRuns (listOfCardsToScore, 3) != 0){
				Log("Adding " + CombinationUtil.AmountOfCardsInAllRuns (listOfCardsToScore, 3) + " points for runs");
				// Add score item
				showScores.Add(new CribbageScoreData(p, CribbageScoreData.RUN, CombinationUtil.AmountOfCardsInAllRuns (listOfCardsToScore, 3)));
			}


			return showScores;
		}

		/// <summary>
		/// Estimates a four-card hand without a start card, for choosing discards. The result is a
		/// double so it can take the fractional jack bonus.
		/// </summary>
		public double CalculateShowScoreFromHand(List<IRegionObject> cardsInHand){
			double totalScore = 0;
			totalScore += CombinationUtil.AmountOfPairs (cardsInHand) * 2;
			totalScore += CombinationUtil.AmountOfCardsInAllRuns (cardsInHand, 3);
			totalScore += CombinationUtil.AreAllOfSameSuit (cardsInHand) ? 4 : 0;
			totalScore += Calculate15ScoresForFourCards (cardsInHand);
			foreach (var card in cardsInHand) {
				//If the player has jacks add a bit of score for buying a jack to add to his crib
				if (((ClassicCard)card.GetData ()).Rank == 11)
					totalScore += 0.25;
			}
			return totalScore;
		}

		/// <summary>
		/// Assumes 'cards' holds five cards.
		/// </summary>
		private int Calculate15Scores(List<IRegionObject> cards){
			Log ("Cards for calculate15scores: " + CombinationUtil.CardsToString (cards));
			// Start with 0 score
			var score = 0;
			// The total value of the cards in a combination
			var combination = 0;
			// Check if all 5 cards add to 15
			foreach( IRegionObject card in cards){
				combination += ((ClassicCard)card.GetData ()).Value;
			}
			if (combination == 15) {
				score += 2;
			}

			// Check each combination of 4 cards (all cards but one)
			for( int i = 0; i < 5; i++){
				combination = 0;
				foreach (IRegionObject card in cards) {
					if (cards.IndexOf (card) != i) {
						combination += ((ClassicCard)card.GetData ()).Value;
					}
				}
				if (combination == 15) {
					score += 2;
				}
			}
			// Check each combination of 3 cards (all cards but two)
			for( int i = 0; i < 5; i++){
				for( int j = i + 1; j < 5; j++){
					combination = 0;
					foreach (IRegionObject card in cards) {
						if (cards.IndexOf (card) != i && cards.IndexOf(card) != j) {
							combination += ((ClassicCard)card.GetData ()).Value;
						}
					}
					if (combination == 15) {
						score += 2;
					}
				}
			}

			// Check each combination of 2 cards in the order of (0,1)(0,2)..(0,4)
			// (1,2)(1,3)..(1,4)(2,3)..(3,4)
			for (int i = 0; i < 5; i++) {
				for (int j = i + 1; j < 5; j++) {
					combination = ((ClassicCard)cards [i].GetData ()).Value + ((ClassicCard)cards [j].GetData ()).Value;
					if (combination == 15) {
						score += 2;
					}
				}
			}
			return score;
		}

		/// <summary>
		/// Needs exactly four cards. The nested loops cover every pair and triple, and the final
		/// sum covers all four.
		/// </summary>
		private int Calculate15ScoresForFourCards(List<IRegionObject> cards){
			var score = 0;
			int combination;
			// r keeps j starting just after i, so each pair (i, j) and triple (i, j, k) is visited
			// once.
			int r = 1;
			for (int i = 0; i < 4; i++) {
				for (int j = r; j < 4; j++) {
					for (int k = j + 1; k < 4; k++) {
						combination = ((ClassicCard)cards [i].GetData ()).Value + ((ClassicCard)cards [j].GetData ()).Value + ((ClassicCard)cards [k].GetData ()).Value;
						if (combination == 15) {
							score += 2;
						}
					}
					combination = ((ClassicCard)cards [i].GetData ()).Value + ((ClassicCard)cards [j].GetData ()).Value;
					if (combination == 15) {
						score += 2;
					}
				}
				r++;
			}
			combination = ((ClassicCard)cards [0].GetData ()).Value + ((ClassicCard)cards [1].GetData ()).Value + ((ClassicCard)cards [2].GetData ()).Value + ((ClassicCard)cards [3].GetData ()).Value;
			if (combination == 15) {
				score += 2;
			}
			return score;
		}

		/// <summary>
		/// Checks whether there are any cards with rank jack of the same suit as the starter card is.
		/// </summary>
		/// <returns>1 if there are any or 0 if there are none</returns>
		/// <param name="cards">Cards the player has to add scores from</param>
		/// <param name="startCard">The starting card that was previously drawn from the deck</param>
		private int HisKnobs(List<IRegionObject> cards, IRegionObject startCard){
			foreach (var card in cards) {
				if (((ClassicCard)card.GetData ()).Rank == 11 && ((ClassicCard)startCard.GetData()).Suit == ((ClassicCard)card.GetData()).Suit) {
					Log ("Adding 1 point for his knob");
					return 1;
				}
			}
			return 0;
		}

		/// <summary>
		/// Scores the last card played. The list is reversed so that index 0 is the newest card and
		/// its owner gets every point found here.
		/// </summary>
		public List<CribbageScoreData> CalculatePlayPhaseScore(List<IRegionObject> tableCards){
			List<IRegionObject> listOfTableCards = new List<IRegionObject>(tableCards);
			var playPhaseScore = new List<CribbageScoreData> ();
			listOfTableCards.Reverse ();
			CobraPlayer p = listOfTableCards [0].GetOwner ();

			Log ("Starting CalculatePlayPhaseScore()");

			//If the total value of the cards on the table is 15 this results in 2 points
			if (GetTableValue () == 15) {
				Log ("Adding 2 points for tableValue 15");
				//Add score
				playPhaseScore.Add(new CribbageScoreData(p, CribbageScoreData.FIFTEEN, 2));
			} else if (GetTableValue () == 31) {
				Log ("Adding 1 point for tableValue 31");
				//Add score
				playPhaseScore.Add(new CribbageScoreData(p, CribbageScoreData.THIRTY_ONE, 1));
			}

			//If the last card played is part of an extreme length group, like 3 or 4 of a kind, these scores
			//are much higher...
			if (listOfTableCards.Count >= 4 && CombinationUtil.IsFourOfAKind (listOfTableCards.GetRange (0,4))) {
				Log ("Adding 12 points for 4 of a kind");
				//Add score + hardcoded answer
				playPhaseScore.Add(new CribbageScoreData(p, CribbageScoreData.DOUBLE_ROYAL_PAIR, 12));
			} else if (listOfTableCards.Count >= 3 && CombinationUtil.IsThreeOfAKind (listOfTableCards.GetRange (0,3))) {
				Log ("Adding 6 points for 3 of a kind");
				//Add score + hardcoded answer
				playPhaseScore.Add(new CribbageScoreData(p, CribbageScoreData.ROYAL_PAIR, 6));
			} else if (listOfTableCards.Count >= 2 && CombinationUtil.IsPair (listOfTableCards.GetRange (0, 2))) {
				Log ("Adding 2 points for pair");
				//Add score
				playPhaseScore.Add(new CribbageScoreData(p, CribbageScoreData.PAIR, 2));
			}
			// Takes repeated ranks out of the working list so a run check is not broken by a
			// duplicate.
			List<IRegionObject> removedSameRankCards = FilterOutSameRank(listOfTableCards);

			//Runs as well as the 15's above happen each time a card is played, also if it wasn't the card by the player
			//that had to complete the respective group, in which case the player still gets the awards(points) for it!
			bool runFound = false;
			// Drops the oldest card until the remaining newest three or more form a run, so the
			// longest run ending at the last card scores. With 4-6-5 on the table the result is 3.
			while (!runFound && listOfTableCards.Count >= 3) {
				if (CombinationUtil.AreAllSequentialCards (listOfTableCards)) {
					Log ("Adding " + listOfTableCards.Count + " points for a run");
					// Add score
					playPhaseScore.Add(new CribbageScoreData(p, CribbageScoreData.RUN, listOfTableCards.Count));
					runFound = true;
				} else {
					listOfTableCards.RemoveAt (listOfTableCards.Count - 1);
				}
			}
			// This only adds cards back to the local copy and does not change the result.
			foreach (var card in removedSameRankCards) {
				listOfTableCards.Add(card);
			}
			return playPhaseScore;
		}

		/// <summary>
		/// Removes the first card whose rank is already in the list, and every card after it, from
		/// cardList itself and returns the removed cards. Ranks must be 1 to 13.
		/// </summary>
		private List<IRegionObject> FilterOutSameRank(List<IRegionObject> cardList){
			bool[] cardInCardList = new bool[13];
			IRegionObject[] cards = cardList.ToArray();
			var dupeCards = new List<IRegionObject>();
			bool dupeFound = false;

			for (int k = 0; k < 13; k++) {
				cardInCardList [k] = false;
			}

			foreach (var card in cards) {
				var rank = ((ClassicCard)card.GetData()).Rank - 1;
				if (dupeFound || cardInCardList [rank]) {
					cardList.Remove (card);
					dupeCards.Add (card);
					dupeFound = true;
				} else {
					cardInCardList[rank] = true;
				}
			}
			return dupeCards;
		}

		/// <summary>
		/// Gives the total card value for the whole table region.
		/// </summary>
		public int GetTableValue(){
			var totalValue = 0;
			var allTableObjects = _ccgManager.GetRegion ("table").GetRegionObjectList ();
			foreach (var card in allTableObjects) {
				totalValue += ((ClassicCard)card.GetData ()).Value;
			}
			return totalValue;
		}

		/// <summary>
		/// Returns null, not an empty list, when the start card is not a jack, so callers must
		/// check for null.
		/// </summary>
		public List<CribbageScoreData> HisHeels(IRegionObject startCard){
			Log ("Hisheels returning: " + (((ClassicCard)startCard.GetData ()).Rank == 11 ? "2" : "0"));
			var startCardScore = new List<CribbageScoreData> ();
			if (((ClassicCard)startCard.GetData ()).Rank == 11) {
				startCardScore.Add(new CribbageScoreData(_ccgManager.Dealer, CribbageScoreData.HIS_HEELS, 2));
				return startCardScore;
			}
			return null;
		}

		/// <summary>
		/// Checks if the player has any cards that he can play without making the score total exceed 31.
		/// </summary>
		/// <returns><c>true</c>, if the player has enough cards that can still be played, <c>false</c> otherwise.</returns>
		/// <param name="cardsInHand">The cards the player has in his hand</param>
		public bool HasValidCards(List<IRegionObject> cardsInHand){
			int tableValue = GetTableValue ();
			foreach (var card in cardsInHand) {
				if (((ClassicCard)card.GetData ()).Value + tableValue <= 31) {
					return true;
				}
			}
			return false;
		}

		private void Log(string message){
			if (_isDebugging) {
				DebugConsole.Log ("CribageUtil: " + message);;
			}
		}
	}
}
