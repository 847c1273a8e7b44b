/*
 * Shows the French Tarot bidding prompts: the bid buttons a human player may still choose,
 * messages while another player bids or the taker removes cards, redeal notices, and the yes/no
 * poignee offer. Every method ends in the inherited ShowScreen, passing either a set of buttons or
 * null for a message-only screen. Messages that include a player name or a value are first
 * resolved through LanguageManager so the argument can be filled in. Fixed messages pass their key
 * straight to ShowScreen.
 */
using UnityEngine;


using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Core.Model;

namespace JalvaNor.Bulldog.Game.FrenchTarot {
	public class FrenchTarotBidScreen : BaseGameScreen {
		[SerializeField]
		protected BaseGameButton PetiteButton;
		[SerializeField]
		protected BaseGameButton GardeButton;
		[SerializeField]
		protected BaseGameButton GardeSansLeChienButton;
		[SerializeField]
		protected BaseGameButton GardeContreLeChienButton;
		
		[SerializeField]
		protected BaseGameButton YesButton;
		[SerializeField]
		protected BaseGameButton NoButton;
		
		/// <summary>
		/// Offers only the bids ranked above the current highest one, plus Pass. For example, after
		/// PETIT, Petite is dropped and Garde, Garde sans le chien, Garde contre le chien and Pass
		/// are shown. A bid value with no case here shows no screen.
		/// </summary>
		public void ShowChooseBid(FrenchTarotGame.BID bid) {
			
			Vector3 position = new Vector3(0f, 0.2f, 0f);
			// The wider spacing is used only while this screen is built; afterwards it is set to
			// 0.24, whatever its earlier value.
			HorizontalButtonSpacing = 0.28f;
			
			switch (bid) {
				case FrenchTarotGame.BID.NONE:
					base.ShowScreen(new BaseGameButton[]{ PetiteButton, GardeButton, GardeSansLeChienButton, GardeContreLeChienButton, PassButton }, "game.frenchtarot.chooseyourbid", position);
					break;
				case FrenchTarotGame.BID.PETIT:
					base.ShowScreen(new BaseGameButton[]{ GardeButton, GardeSansLeChienButton, GardeContreLeChienButton, PassButton }, "game.frenchtarot.chooseyourbid", position);
					break;
				case FrenchTarotGame.BID.GARDE:
					base.ShowScreen(new BaseGameButton[]{ GardeSansLeChienButton, GardeContreLeChienButton, PassButton }, "game.frenchtarot.chooseyourbid", position);
					break;
				case FrenchTarotGame.BID.GARDESANSCHIEN:
					base.ShowScreen(new BaseGameButton[]{ GardeContreLeChienButton, PassButton }, "game.frenchtarot.chooseyourbid", position);
					break;
			}
			
			HorizontalButtonSpacing = 0.24f;
		}
		
		public void ShowBidBeingChosenScreen(CobraPlayer player) {
			string message = LanguageManager.Singleton.GetValue("game.frenchtarot.ischoosingabid", new object[]{player.Name()});
			
			base.ShowScreen(null, message);
		}
		
		public void ShowNoBidsHadBeenMadeRedeal() {
			base.ShowScreen(null, "game.frenchtarot.redeal");
		}
		
		public void RedealPlayerWithOneTrump() {
			base.ShowScreen(null, "game.frenchtarot.redealOneTrump");	
		}
		
		public void ShowTakerIsRemovingCards(CobraPlayer player) {
			string message = LanguageManager.Singleton.GetValue("game.frenchtarot.takerisremoving6cards", new object[]{player.Name()});
			
			base.ShowScreen(null, message);
		}

		internal void DeclaringPoignee() {
			base.ShowScreen(null, "game.frenchtarot.lookingforpoignee");
		}

		/// <summary>
		/// v is inserted into the youhavepoignee text, and the player answers with the Yes or No
		/// button.
		/// </summary>
		internal void showChooseIfYouWantPoigneeBonus(string v) {
			
			string message = LanguageManager.Singleton.GetValue("game.frenchtarot.youhavepoignee", new object[]{v});
			
			base.ShowScreen(new BaseGameButton[]{ YesButton, NoButton}, message);
		}
	}
}
