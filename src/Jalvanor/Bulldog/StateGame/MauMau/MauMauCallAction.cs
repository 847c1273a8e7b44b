/*
 * An automated penalty for the marked mau-mau candidate. After CheckStock(1), it moves the last
 * stock card into that player's hand by setting the card's Region. It then clears the candidate
 * and the prevent flag and returns a PlayerState without changing the active player.
 */
using System.Linq;
using JalvaNor.Cobra.StateGame.General.Controller;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame.MauMau {
    public class MauMauCallAction : AutomatedAction {
		
		public MauMauCallAction () {
		}

        public override void Execute (GameState currentState, GamePlayer player, bool sim) {
            var gameData = (MauMauGame)currentState.GameData;
            //give the user a card for not saying mau
            gameData.CheckStock(1);
            gameData.StockPile.Cards.Last().Region = gameData.GetRegion ("hand", gameData.MauMauPlayer);

            gameData.MauMauPlayer = null;
            gameData.PreventMauMauPlayer = false;

            ReturnState(new PlayerState(gameData));
        }
	}
}
