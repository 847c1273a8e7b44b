/*
 * Loops baccarat hands on top of the card game manager. Start lays out the table, binds room
 * players to seat regions relative to the local player and reports readiness. Manager events then
 * chain StartGame to shuffle, OnShuffleFinished to deal and OnDealFinished to PlayRound. PlayRound
 * stakes a fixed bet, applies the drawing rules to both hands and starts EndRound. EndRound pays
 * out, discards, then either deals again or refills and reshuffles, restarting the chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace Baccarat
{
	public class Core : MonoBehaviour
	{
		//----------------------------------------------------------
		// Private Vars
		//----------------------------------------------------------
		private static float DELAY_BETWEEN_EACH_DEALT_REGION = 0.1f;
		private static float DELAY_BETWEEN_EACH_DEALT_CARD = 0.05f;
		private static float DELAY_BEFORE_DISCARDING = 1.25f;

		/// <summary>
		/// These codes are both bet locations and the winner CheckWinner returns, so PayoutBet
		/// compares them directly.
		/// </summary>
		private static int DEALER_BET = 0;
		private static int PLAYER_BET = 1;
		private static int TIE_BET = 2;

		/// <summary>
		/// Net winnings per unit staked: a winning 100 returns 195 on the dealer, 200 on the player
		/// and 900 on a tie.
		/// </summary>
		private static float DEALER_BET_PAYOUT = 0.95f;
		private static float PLAYER_BET_PAYOUT = 1f;
		private static float TIE_BET_PAYOUT	= 8f;

		private static string _startRegion = "deck";

		private int currentCapital = 1000;
		private int currentBet;
		private int currentBetLocation;

		//----------------------------------------------------------
		// Componets
		//----------------------------------------------------------
		public GameObject _gameContainer;

		//----------------------------------------------------------
		// Properties
		//----------------------------------------------------------
		private ClassicCardGameManager _ccgManager;

		public ClassicCardGameManager CcgManager { get { return _ccgManager; } }

		//----------------------------------------------------------
		// Methods
		//----------------------------------------------------------
		void Start()
		{
			_ccgManager = ClassicCardGameManager.Init();
			_ccgManager.Service = BulldogAppManager.Singleton.Service;

			_ccgManager.SuitSortIndex = new List<SUIT>{SUIT.SPADES, SUIT.HEARTS, SUIT.CLUBS, SUIT.DIAMONDS};
			_ccgManager.RankSortIndex = new List<int>{1, 13, 12, 11, 10, 9, 8, 7, 6, 5, 4, 3, 2};
			_ccgManager.LayoutGame(_gameContainer, _startRegion, BulldogAppManager.TARGET_HEIGHT);

			Utils.ccgManager = _ccgManager;

			_ccgManager.OnAllClientsAreReady	+= StartGame;
			_ccgManager.OnShuffleFinished		+= OnShuffleFinished;
			_ccgManager.OnDealFinished			+= OnDealFinished;

			CobraRoom room = GameManager.Singleton.CurrentRoom;
			_ccgManager.Room = room;

			int currId = -1;

			for (int i = 0; i < room.Players.Count; i++)
			{
				if (room.Players[i].IsMe())
				{
					currId = i;
					break;
				}
			}

			// Rotates seats so the local player gets region set 0: with four players and the local
			// one at index 2, players 0 to 3 get 2, 3, 0, 1.
			for (int i = 0; i < room.Players.Count; i++)
			{
				int pos = (i - currId);
				if (pos < 0) { pos += room.Players.Count; }

				List<IRegion> reg = _ccgManager.GetRegionsByPlayerId(pos);

				foreach (IRegion r in reg)
				{
					r.SetPlayer(room.Players[i]);
				}
			}
			_ccgManager.NotifyClientIsReady(null);
		}

		private void StartGame(Dictionary<CobraPlayer, string> competitions)
		{
			// Moves the dealer on one seat each game.
			_ccgManager.Dealer = _ccgManager.GetNextPlayer(_ccgManager.Dealer);
			_ccgManager.ShuffleCards(_startRegion, ShuffleType.FULL);
		}

		private void OnShuffleFinished()
		{
			_ccgManager.Deal(_startRegion, 1, new int[]{1, 1}, Utils.GetDealRegions("hand").ToArray(),
				DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
		}

		private void OnDealFinished(IRegion fromRegion)
		{
			PlayRound();
		}

		private void PlayRound()
		{
			SetBet(100, DEALER_BET); // bet at dealer
			// player-1 holds the player hand and player-2 the dealer hand.
			int playerValue = GetHandValue("player-1");
			int dealerValue = GetHandValue("player-2");

			int winner = -1;

			// first check for naturals
			if (playerValue > 7 || dealerValue > 7)
			{
				// A total of 8 or 9 on either side settles the hand without draws.
				winner = CheckWinner(playerValue, dealerValue);
			}
			else
			{
				// player draws first
				if (playerValue == 6 || playerValue == 7)
				{
					// The player stands on 6 or 7, and the dealer draws only on 5 or less.
					if (dealerValue < 6)
					{
						DealCard("player-2");
						dealerValue = GetHandValue("player-2");
					}
					winner = CheckWinner(playerValue, dealerValue);
				}
				else
				{
					// Otherwise the player draws, and the dealer decides by that card's value: on
					// 4 the dealer draws for 2 to 7, on 6 only for 6 or 7, and stands on 7.
					int playerCard = DealCard("player-1");
					playerValue = GetHandValue("player-1");
				
					if (dealerValue < 3)
					{
						DealCard("player-2");
					}
					else if (dealerValue == 3 && playerCard != 8)
					{
						DealCard("player-2");
					}
					else if (dealerValue == 4 && playerCard > 1 && playerCard < 8)
					{
						DealCard("player-2");
					}
					else if (dealerValue == 5 && playerCard > 3 && playerCard < 8)
					{
						DealCard("player-2");
					}
					else if (dealerValue == 6 && playerCard > 5 && playerCard < 8)
					{
						DealCard("player-2");
					}
					dealerValue = GetHandValue("player-2");
					winner = CheckWinner(playerValue, dealerValue);
				}
			}
			StartCoroutine(EndRound(winner));
		}

		IEnumerator EndRound(int winner)
		{
			yield return new WaitForSeconds(1f);
			PayoutBet(winner);
			yield return new WaitForSeconds(DELAY_BEFORE_DISCARDING);
			DiscardHands();

			yield return new WaitForSeconds(2f);

			IRegion deck = _ccgManager.GetRegion("deck");

			// Below 20 cards the discard pile is moved back and reshuffled, and OnShuffleFinished
			// deals next. Each loop takes the first card until the pile is empty, so
			// SetCurrentRegion must remove it from the pile.
			if (deck.GetRegionObjectList().Count < 20)
			{
				while (_ccgManager.GetRegion("discardPile").GetRegionObjectList().Count > 0)
				{
					IRegionObject card = _ccgManager.GetRegion("discardPile").GetRegionObjectList()[0];
					card.SetCurrentRegion(deck);
				}
				
				_ccgManager.ShuffleCards(_startRegion, ShuffleType.FULL);
			}
			else
			{
				_ccgManager.Deal(_startRegion, 1, new int[]{1, 1}, Utils.GetDealRegions("hand").ToArray(),
					DELAY_BETWEEN_EACH_DEALT_REGION, DELAY_BETWEEN_EACH_DEALT_CARD, true, false, false);
			}
		}

		private void DiscardHands()
		{
			// Empties both hands into the discard pile by repeatedly moving the first card.
			IRegion hand = _ccgManager.GetRegion("player-1");

			while (hand.GetRegionObjectList().Count > 0)
			{
				IRegionObject card = hand.GetRegionObjectList()[0];
				card.SetCurrentRegion(_ccgManager.GetRegion("discardPile"));
			}

			hand = _ccgManager.GetRegion("player-2");

			while (hand.GetRegionObjectList().Count > 0)
			{
				IRegionObject card = hand.GetRegionObjectList()[0];
				card.SetCurrentRegion(_ccgManager.GetRegion("discardPile"));
			}

			_ccgManager.GetRegion("discardPile").SortAndLayout();
		}

		private int CheckWinner(int playerValue, int dealerValue)
		{
			if (playerValue > dealerValue)
			{
				return PLAYER_BET;
			}

			if (dealerValue > playerValue)
			{
				return DEALER_BET;
			}

			return TIE_BET;
		}

		private void PayoutBet(int winner)
		{
			// If SetBet refused the stake, currentBet is 0 and every branch pays nothing.
			int winningMoney = 0;

			if (currentBetLocation == DEALER_BET && winner == DEALER_BET)
			{
				// Rounded, then cast: a dealer win on a stake of 5 pays 5 + round(4.75) = 10.
				winningMoney = currentBet + (int)Math.Round(currentBet * DEALER_BET_PAYOUT);
			}
			else if (currentBetLocation == PLAYER_BET && winner == PLAYER_BET)
			{
				winningMoney = currentBet + (int)Math.Round(currentBet * PLAYER_BET_PAYOUT);
			}
			else if (currentBetLocation == TIE_BET && winner == TIE_BET)
			{
				winningMoney = currentBet + (int)Math.Round(currentBet * TIE_BET_PAYOUT);
			}
			else if (winner == TIE_BET)
			{
				// A tie returns the stake of a bet on the dealer or the player.
				winningMoney = currentBet;
			}

			currentCapital += winningMoney;
			currentBet = 0;
			currentBetLocation = 0;
		}

		private void SetBet(int ammount, int location)
		{
			// The stake must be strictly below capital, so with 100 left a bet of 100 is refused.
			if (ammount < currentCapital)
			{
				currentCapital = currentCapital - ammount;
				currentBet = ammount;
				currentBetLocation = location;
			}
		}

		private int GetHandValue(string target)
		{
			List<IRegionObject> hand = _ccgManager.GetRegion(target).GetRegionObjectList();
			int value = 0;

			foreach (IRegionObject card in hand)
			{
				value += ((ClassicCard)card.GetData()).InternalValue;
			}

			// Only the last digit counts: internal values 7 and 8 give 15 % 10 = 5.
			return value % 10;
		}

		private int DealCard(string target)
		{
			// Moves the deck's first card into the hand and returns its internal value for the
			// dealer's drawing rule.
			IRegionObject card = _ccgManager.GetRegion("deck").GetRegionObjectList()[0];
			card.SetCurrentRegion(_ccgManager.GetRegion(target));

			_ccgManager.GetRegion(target).SortAndLayout();
			return ((ClassicCard)card.GetData()).InternalValue;
		}
	}
}
