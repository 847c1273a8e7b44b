/*
 * Deals a fixed set of hands for a four-player Schieber Jass test instead of a shuffled deal.
 * Execute checks that it runs from a DealState and starts the DealCards coroutine. DealCards
 * activates the dealer, moves thirty-six named cards into the four hands, hands out whatever is
 * left, waits one second and then calls FinishDeal. FinishDeal activates the next players and
 * returns the deal state's next state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
namespace JalvaNor.Cobra.StateGame.General.Controller
{
	using JalvaNor.Cobra.Game.Controller;
	using JalvaNor.Cobra.Game.Model;
	using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
	public class TestSchieberJassDealAction : DealAction
	{
		public TestSchieberJassDealAction()
		{
		}

		public override void Execute(GameState currentState, GamePlayer player, bool sim)
		{
			CardGame game = currentState.GameData;
			DealState dealInfo = currentState as DealState;

			// Only a DealState provides the FromRegion and NextState used below, so any other
			// state is rejected with an ArgumentException.
			if (dealInfo == null)
				throw new System.ArgumentException("The given state could not be parsed, DealAllCardsAction is probably not called from the DealState", "currentState");

			StartCoroutine(DealCards(game, dealInfo), sim);
		}

		#region private methods

		private IEnumerator DealCards( CardGame game, DealState info )
		{
			if( game.Dealer != null )
				game.ActivatePlayer( game.Dealer, true );

			CardRegion deck = info.FromRegion;
			// Players 0 to 3 must exist, each with a hand region.
			CardRegion playerOneRegion = game.GetRegion( "hand", game.Players[0] );
			CardRegion playerTwoRegion = game.GetRegion( "hand", game.Players[1] );
			CardRegion playerThreeRegion = game.GetRegion( "hand", game.Players[2] );
			CardRegion playerFourRegion = game.GetRegion( "hand", game.Players[3] );

			// Each block sets one player's nine cards by id, moving them out of the deck by
			// assigning Region.
			deck.GetCard( "1_hearts_eight" ).Region = playerTwoRegion;
			deck.GetCard( "1_clubs_one" ).Region = playerTwoRegion;
			deck.GetCard( "1_clubs_king" ).Region = playerTwoRegion;
			deck.GetCard( "1_clubs_ten" ).Region = playerTwoRegion;
			deck.GetCard( "1_spades_queen" ).Region = playerTwoRegion;
			deck.GetCard( "1_spades_jack" ).Region = playerTwoRegion;
			deck.GetCard( "1_spades_ten" ).Region = playerTwoRegion;
			deck.GetCard( "1_spades_nine" ).Region = playerTwoRegion;
			deck.GetCard( "1_spades_eight" ).Region = playerTwoRegion;

			deck.GetCard( "1_hearts_one" ).Region = playerThreeRegion;
			deck.GetCard( "1_hearts_king" ).Region = playerThreeRegion;
			deck.GetCard( "1_hearts_jack" ).Region = playerThreeRegion;
			deck.GetCard( "1_hearts_nine" ).Region = playerThreeRegion;
			deck.GetCard( "1_clubs_jack" ).Region = playerThreeRegion;
			deck.GetCard( "1_diamonds_queen" ).Region = playerThreeRegion;
			deck.GetCard( "1_diamonds_nine" ).Region = playerThreeRegion;
			deck.GetCard( "1_diamonds_eight" ).Region = playerThreeRegion;
			deck.GetCard( "1_spades_king" ).Region = playerThreeRegion;

			deck.GetCard( "1_hearts_seven" ).Region = playerFourRegion;
			deck.GetCard( "1_hearts_six" ).Region = playerFourRegion;
			deck.GetCard( "1_clubs_nine" ).Region = playerFourRegion;
			deck.GetCard( "1_diamonds_king" ).Region = playerFourRegion;
			deck.GetCard( "1_diamonds_jack" ).Region = playerFourRegion;
			deck.GetCard( "1_diamonds_seven" ).Region = playerFourRegion;
			deck.GetCard( "1_diamonds_six" ).Region = playerFourRegion;
			deck.GetCard( "1_spades_one" ).Region = playerFourRegion;
			deck.GetCard( "1_spades_six" ).Region = playerFourRegion;

			deck.GetCard( "1_hearts_queen" ).Region = playerOneRegion;
			deck.GetCard( "1_hearts_ten" ).Region = playerOneRegion;
			deck.GetCard( "1_clubs_queen" ).Region = playerOneRegion;
			deck.GetCard( "1_clubs_eight" ).Region = playerOneRegion;
			deck.GetCard( "1_clubs_seven" ).Region = playerOneRegion;
			deck.GetCard( "1_clubs_six" ).Region = playerOneRegion;
			deck.GetCard( "1_diamonds_one" ).Region = playerOneRegion;
			deck.GetCard( "1_diamonds_ten" ).Region = playerOneRegion;
			deck.GetCard( "1_spades_seven" ).Region = playerOneRegion;

			// The loop relies on assigning Region to take a card out of the deck, so Cards[0]
			// changes on each pass. Leftovers fill hands up to nine in the order player one, two,
			// three, and the rest go to player four. If the hands started empty, every hand
			// already holds nine after the fixed 36 cards, so four extra cards would all go to
			// player four, and a 36-card deck skips the loop.
			while ( deck.CardCount > 0 )
			{
				if(playerOneRegion.CardCount < 9)
					deck.Cards[0].Region = playerOneRegion;
				else if(playerTwoRegion.CardCount < 9)
					deck.Cards[0].Region = playerTwoRegion;
				else if(playerThreeRegion.CardCount < 9)
					deck.Cards[0].Region = playerThreeRegion;
				else
					deck.Cards[0].Region = playerFourRegion;
			}

			yield return WaitForSeconds( 1.0f );

			FinishDeal( game, info );
		}

		private void FinishDeal( CardGame game, DealState info )
		{
			// With no next players listed, all players are deactivated instead.
			if( info.NextPlayers == null || info.NextPlayers.Count == 0 )
				game.DeactivateAllPlayers();
			else
				game.ActivatePlayers( info.NextPlayers, true );

			ReturnState( info.NextState );
		}
		#endregion
	}
}
