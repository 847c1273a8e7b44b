/*
 * Runs the base CardAction execution and then applies the MauMau rules to the discarded card. It
 * ends the game when the hand is empty and marks a player left with one card as the mau-mau
 * candidate. It then updates the draw penalty and direction and chooses the next state.
 */
using System;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Controller;
using UnityEngine;

namespace JalvaNor.Bulldog.StateGame.MauMau {

	public class DiscardCardAction : CardAction {
		public DiscardCardAction () {
		}

		public DiscardCardAction (Card card, CardRegion region) : base (card, region) {
		}

		public override void Execute (GameState currentState, GamePlayer player, bool sim) {
			base.Execute (currentState, player, sim);
			// assume currentstate is a MauMauState
			var gameData = (MauMauGame)currentState.GameData;
            // The previous candidate is cleared on every discard, so a candidate only lasts until
            // the next discard.
            gameData.MauMauPlayer = null;
			if (gameData.GetRegion ("hand", player).CardCount == 0) {
				gameData.DeactivateAllPlayers();
				ReturnState(new DelayedFinishedState(gameData, 3f));
                return;
			}
            //if user only have 1 card then move them to candidates and check if they call MauMau of not else reset his state in queue
            if(gameData.GetRegion ("hand", player).CardCount == 1 && !gameData.PreventMauMauPlayer) {
                gameData.MauMauPlayer = player;
            }
            // PreventMauMauPlayer suppresses marking for this one discard only.
            gameData.PreventMauMauPlayer = false;

            Card card = CardList[0];
			MauMauGame.State cardType = gameData.GetCardType(card);
			gameData.CurrentState = cardType;
			// Penalties stack: a TAKE_2_CARDS followed by a TAKE_4_CARDS gives 6, and any other
			// card type resets the count to 0.
			if (cardType == MauMauGame.State.TAKE_2_CARDS) {
				gameData.TakeCardCount += 2;
			} else if (cardType == MauMauGame.State.TAKE_4_CARDS) {
				gameData.TakeCardCount += 4;
			} else {
				gameData.TakeCardCount = 0;
			}
			if (!sim) {
				Debug.Log ("Take card count : "+gameData.TakeCardCount);
			}
			// For these two states, setting the colour and changing the turn are left to
			// ChooseColorAction. A direction change flips ClockWise and returns to NORMAL before
			// the next player is activated.
			if (cardType == MauMauGame.State.COLOR_CHANGE || cardType == MauMauGame.State.TAKE_4_CARDS) {
				ReturnState(new ChooseColorState(gameData));
			} else {
				if (cardType == MauMauGame.State.DIRECTION_CHANGE) {
					gameData.ClockWise = !gameData.ClockWise;
					gameData.CurrentState = MauMauGame.State.NORMAL;
				}
				gameData.SetColor(gameData.GetCardColor(card), false);
				gameData.ActivateNextPlayer();
				ReturnState(new PlayerState(gameData));
			}
		}

		public override string ToString() {
			return (CardList.Count == 1) ? string.Format ("[DiscardCardAction: {0}, {1}]", CardList[0], ToRegion) : string.Format ("[DiscardCardAction: {0}, {1}]", CardList.Count, ToRegion);
		}
	}
}
