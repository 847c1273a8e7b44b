using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Bulldog.StateGame.Romme;
using UnityEngine;

namespace JalvaNor.Cobra.StateGame.General.Controller
{
	public class TestRommeDealAction : DealAction
	{
		/// <summary>
		/// Constructoir
		/// Use this constructoir in testing scnearios.
		/// </summary>
		public TestRommeDealAction()
		{

		}

		public override void Execute(GameState currentState, GamePlayer player, bool sim)
		{
			CardGame game = currentState.GameData;
			DealState info = currentState as DealState;
			// This action only works from a DealState, because it reads the deal's source and
			// target regions from it.
			if (info == null) { throw new ArgumentException("The given state could not be parsed, DealAllCardsAction is probably not called from the DealState", "currentState"); }

			StartCoroutine(DealCards(game, info), sim);
		}

		private IEnumerator DealCards(CardGame game, DealState info)
		{
			//if dealer is known activate dealer before dealing time
			if (game.Dealer != null)
			{
				game.ActivatePlayer(game.Dealer, true);
			}

			CardRegion deck = info.FromRegion;
			// Scripted hand: player one gets spades two to ten before the normal deal, so a long
			// run is ready to test.
			CardRegion playerOneRegion = game.GetRegion("hand", game.Players[0]);


			deck.GetCard("2_spades_two_1").Region = playerOneRegion;
			deck.GetCard("3_spades_three_1").Region = playerOneRegion;
			deck.GetCard("4_spades_four_1").Region = playerOneRegion;
			deck.GetCard("5_spades_five_1").Region = playerOneRegion;
			deck.GetCard("6_spades_six_1").Region = playerOneRegion;
			deck.GetCard("7_spades_seven_1").Region = playerOneRegion;
			deck.GetCard("8_spades_eight_1").Region = playerOneRegion;
			deck.GetCard("9_spades_nine_1").Region = playerOneRegion;
			deck.GetCard("10_spades_ten_1").Region = playerOneRegion;

			foreach (CardRegion p in info.ToRegions)
			{
				// Starting at each region's current count tops it up to DealTimes, so player one
				// gets no more cards than the others.
				for (int i = p.CardCount; i < info.DealTimes; i++)
				{
					deck.Cards.Last().Region = p;
				}
			}

			// Deal the last card to the next player
			deck.Cards.Last().Region = game.GetRegion("hand", game.GetNextPlayer());
			yield return WaitForSeconds(info.DelayBetweenEachCard);

			// All remaining deck cards go to the stock pile; moving each card removes it from the
			// deck, which ends the loop.
			while (deck.Cards.Count > 0)
			{
				deck.Cards.First().Region = game.GetRegion(RommeDefines.StockPileId);
			}

			FinishDeal(game, info);

		}

		/// <summary>
		/// Finishes the deal.
		/// </summary>
		/// <param name="game"></param>
		/// <param name="info"></param>
		private void FinishDeal(CardGame game, DealState info)
		{
			//Activate/deactivate players after the deal completed.
			if (info.NextPlayers == null || info.NextPlayers.Count == 0)
			{
				//If no collection of players is given, deactivate all players
				game.DeactivateAllPlayers();
			}
			else
			{
				//Else activate just the given player(s)
				game.ActivatePlayers(info.NextPlayers, true);
			}

			ReturnState(info.NextState);
		}
	}
}
