/*
 * Shows the current Skat contract in a Unity panel. Setup binds a SkatGame, hides the trump
 * visual, clears the description and subscribes to the game's contract-set event; OnDestroy
 * removes that subscription. When a contract is set, the handler shows the trump visual, picks an
 * icon for suit and grand games, and builds a lowercased, multi-line localized description from
 * the game's state.
 */
namespace JalvaNor.Bulldog.StateGame.Skat
{
	using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
	using Jalvanor.Thylacine.Commons.Managers;
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	public class  SkatScorePanel : MonoBehaviour
	{
		#region Inspector Variables

		[SerializeField]
		private GameObject trumpVisual;
		[SerializeField]
		private Image trumpIcon;
		[SerializeField]
		private LocalizedUIText gameDescription;

		#endregion

		#region Variables

		/// <summary>
		/// Set by Setup; the handler reads hand/skat state, announcements and bid value from it.
		/// </summary>
		private SkatGame game;

		#endregion

		#region Setup

		/// <summary>
		/// Setups the specified game.
		/// </summary>
		/// <param name="game">The game.</param>
		public void Setup(SkatGame game)
		{
			this.game = game;
			this.trumpVisual.SetActive(false);

			this.gameDescription.Key = string.Empty;

			game.OnContractSet += HandleOnContractSet;
		}

		/// <summary>
		/// Called when [destroy].
		/// </summary>
		private void OnDestroy()
		{
			// Null when Setup never ran, so there is nothing to unsubscribe.
			if (this.game != null)
				this.game.OnContractSet -= HandleOnContractSet;
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Handles the contract being set.
		/// </summary>
		/// <param name="contract">The contract.</param>
		/// <param name="schneider">if set to <c>true</c> [schneider].</param>
		/// <param name="schwarz">if set to <c>true</c> [schwarz].</param>
		/// <param name="open">if set to <c>true</c> [open].</param>
		private void HandleOnContractSet(SkatContract contract, bool schneider, bool schwarz, bool open)
		{
			string description = null;

			this.trumpVisual.SetActive(true);

			// Any other contract is described as a null game and keeps whatever sprite the trump
			// icon already had.
			if (contract.IsSuitGame || contract.Grand)
			{
				description = LanguageManager.Singleton.GetValue(!this.game.IsSkatGame ? "game.skat.handGame" : "game.skat.skatGame");

				// Grand keeps "grand"; a suit game uses SuitHelper's name for its suit, which is
				// also the icon lookup key.
				string iconType = "grand";
				if (contract.IsSuitGame)
					iconType = SuitHelper.NameFromSuit(contract.Suit);
				
				Sprite icon = SpriteDictionary.GameIcons.Get(iconType);
				this.trumpIcon.sprite = icon;

				SkinnableItem skinnableItem = this.trumpIcon.GetComponent<SkinnableItem>();
				if (skinnableItem != null)
				{
					SkinnableItem.ColorType colorType = SkinnableItem.ColorType.SECONDARY;
					// Icon names listed here turn the skin tint off (NONE); any other name keeps
					// SECONDARY.
					switch (iconType)
					{
						case "grand":
						case "spades":
						case "hearts":
						case "diamonds":
						case "clubs":
						case "batons":
						case "sword":
						case "cups":
						case "coins":
						case "schilden":
						case "rosen":
						case "eickel":
						case "schellen":
							colorType = SkinnableItem.ColorType.NONE;
							break;
					}

					skinnableItem.BaseColor = Color.white;
					skinnableItem.Type = colorType;
				}


				// Open overrides Schwarz, which overrides Schneider, so only one announcement line
				// is added; these come from the game, not the handler's parameters.
				if (this.game.HasAnnouncedSomething)
				{
					string gameDesc = "game.skat.schneider";
					if (this.game.Schwarz)
						gameDesc = "game.skat.schwarz";
					if (this.game.Open)
						gameDesc = "game.skat.open";

					gameDesc = LanguageManager.Singleton.GetValue(gameDesc);
					description += "\n" + gameDesc;
				}
			}
			else
			{
				description = LanguageManager.Singleton.GetValue(!contract.Null ? "game.skat.nullouvert" : "game.skat.null");
			}
			
			// The bid line is appended for every contract type unless the bid equals BID_PASS.
			if (game.BidValue != SkatGame.BID_PASS)
				description += "\n" + LanguageManager.Singleton.GetValue("game.skat.bidValue", game.BidValue);

			this.gameDescription.Key = description.ToLower();
		}

		#endregion
	}
}
