/*
 * Drives the Schafkopf bidding dialog, with one Show method for each decision step: announcing a
 * game, choosing its type, calling an ace or solo suit, and answering contra or retour. Each step
 * sets Interactable, then passes a language key and a set of buttons to the base ShowScreen. The
 * "being chosen" and "being announced" variants show no buttons and turn interaction off while
 * another player decides. Allowed game types and suits are turned into buttons through fixed
 * lookup tables. The suits offered come from SchafkopfUtil's checks on the player's hand.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Jalvanor.Thylacine.Commons.Managers;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Schafkopf
{
    public class SchafkopfTrumpScreen : BaseGameScreen
    {
		/// <summary>
		/// There is one button per game type. GetGameButtonsByGameTypes maps each SCHAFKOPFGAMETYPE
		/// to one of these.
		/// </summary>
		public BaseGameButton AceGameButton;
		public BaseGameButton WenzGameButton;
		public BaseGameButton SuitSoloGameButton;
		public BaseGameButton WenzToutGameButton;
		public BaseGameButton SuitSoloToutGameButton;
		public BaseGameButton SieGameButton;

		public void ShowAnnounceGame(SCHAFKOPFGAMETYPE minimalGameToPlay)
        {
            Interactable = true;

            // Below SUITSOLO no minimum game is named. SIE names SUITSOLOTOUT as the minimum text.
            // Any other type names itself through its localized description.
            if (minimalGameToPlay < SCHAFKOPFGAMETYPE.SUITSOLO)
			{
				ShowScreen(new BaseGameButton[] { StartGameButton, PassButton }, 
				           string.Format("game.schafkopf.announcegame", string.Empty));
			}
			else if (minimalGameToPlay == SCHAFKOPFGAMETYPE.SIE)
            {
				ShowScreen(new BaseGameButton[] { StartGameButton, PassButton },
							string.Format("game.schafkopf.announcegame", string.Format("game.schafkopf.minimalgametoplay", 
				                      LanguageManager.Singleton.GetValue(SchafkopfGameTypeHelper.GetDescription(SCHAFKOPFGAMETYPE.SUITSOLOTOUT)))));
            }
			else
			{
				ShowScreen(new BaseGameButton[] { StartGameButton, PassButton },
							string.Format("game.schafkopf.announcegame", string.Format("game.schafkopf.minimalgametoplay", 
				                      LanguageManager.Singleton.GetValue(SchafkopfGameTypeHelper.GetDescription(minimalGameToPlay)))));
			}

        }

		/// <summary>
		/// This is a wait screen: null buttons and no interaction while another player announces.
		/// </summary>
		public void ShowGameBeingAnnounced()
		{
			Interactable = false;
			
			ShowScreen(null, "game.schafkopf.gamebeingannounces");
		}

		public void ShowChooseGameTypeToPlay(List<SCHAFKOPFGAMETYPE> gameTypes)
        {
            Interactable = true;

            ShowScreen(GetGameButtonsByGameTypes(gameTypes), string.Format("game.schafkopf.announcegametype"));
        }

		/// <summary>
		/// Only suits that SchafkopfUtil allows for an ace call with this hand get a button.
		/// </summary>
		public void ShowCallingAceScreen(List<IRegionObject> hand)
        {
            Interactable = true;

            List<SUIT> possibleSuits = SchafkopfUtil.GetPossibleSuitsToPlayAceGame(hand);

            ShowScreen(GetGameButtonsBySuits(possibleSuits), "game.schafkopf.callaceofsuit");

        }

        public void ShowChooseSoloSuit(List<IRegionObject> hand)
        {
            Interactable = true;

            List<SUIT> possibleSuits = SchafkopfUtil.GetPossibleSuitsToPlaySuitSolo(hand);

            ShowScreen(GetGameButtonsBySuits(possibleSuits), "game.schafkopf.choosesolosuit");
        }

        /// <summary>
        /// The player gets the current game type's button plus RaiseButton, so the choice is to
        /// accept or raise.
        /// </summary>
        public void ShowChooseContraScreen(SCHAFKOPFGAMETYPE gametype)
        {
            Interactable = true;

            List<SCHAFKOPFGAMETYPE> options = new List<SCHAFKOPFGAMETYPE>();
            options.Add(gametype);
            List<BaseGameButton> buttons = new List<BaseGameButton>(GetGameButtonsByGameTypes(options));
            buttons.Add(RaiseButton);

            ShowScreen(buttons.ToArray(), "game.schafkopf.playcontra");
        }


		public void ShowContraBeingChosen()
		{
			Interactable = false;

			ShowScreen(null, "game.schafkopf.retourbeingchosen");
		}

        /// <summary>
        /// This builds the same buttons as the contra screen, under the retour text key.
        /// </summary>
        public void ShowChooseRetourScreen(SCHAFKOPFGAMETYPE gametype)
        {
            Interactable = true;

            List<SCHAFKOPFGAMETYPE> options = new List<SCHAFKOPFGAMETYPE>();
            options.Add(gametype);
            List<BaseGameButton> buttons = new List<BaseGameButton>(GetGameButtonsByGameTypes(options));
            buttons.Add(RaiseButton);

            ShowScreen(buttons.ToArray(), "game.schafkopf.playretour");
        }


		public void ShowRetourBeingChosen()
		{
			Interactable = false;

			ShowScreen(null, "game.schafkopf.retourbeingchosen");
		}


		/// <summary>
		/// The table is rebuilt on every call from the current button fields. A type outside these
		/// six makes the indexer throw KeyNotFoundException.
		/// </summary>
		private BaseGameButton[] GetGameButtonsByGameTypes(List<SCHAFKOPFGAMETYPE> gameTypes)
        {
            Dictionary<SCHAFKOPFGAMETYPE, BaseGameButton> buttonsByGameType = new Dictionary<SCHAFKOPFGAMETYPE, BaseGameButton>();
            buttonsByGameType.Add(SCHAFKOPFGAMETYPE.ACEGAME, AceGameButton);
            buttonsByGameType.Add(SCHAFKOPFGAMETYPE.WENZ, WenzGameButton);
            buttonsByGameType.Add(SCHAFKOPFGAMETYPE.SUITSOLO, SuitSoloGameButton);
            buttonsByGameType.Add(SCHAFKOPFGAMETYPE.WENZTOUT, WenzToutGameButton);
            buttonsByGameType.Add(SCHAFKOPFGAMETYPE.SUITSOLOTOUT, SuitSoloToutGameButton);
            buttonsByGameType.Add(SCHAFKOPFGAMETYPE.SIE, SieGameButton);

            List<BaseGameButton> buttons = new List<BaseGameButton>();

            // Buttons come out in the order of the input list, and a duplicate type yields a
            // duplicate button.
            gameTypes.ForEach((gameType) =>
            {
                buttons.Add(buttonsByGameType[gameType]);
            });

            return buttons.ToArray();
        }

		/// <summary>
		/// Each of the four suits maps to its suit button. The output keeps the input order, and an
		/// unmapped suit throws KeyNotFoundException.
		/// </summary>
		private BaseGameButton[] GetGameButtonsBySuits(List<SUIT> suits)
        {
			Dictionary<SUIT, BaseGameButton> buttonsBySuit = new Dictionary<SUIT, BaseGameButton>();
			buttonsBySuit.Add(SUIT.DIAMONDS, DiamondsButton);
			buttonsBySuit.Add(SUIT.SPADES, SpadesButton);
			buttonsBySuit.Add(SUIT.HEARTS, HeartsButton);
        	buttonsBySuit.Add(SUIT.CLUBS, ClubsButton);

            List<BaseGameButton> buttons = new List<BaseGameButton>();

            suits.ForEach((suit) =>
            {
                buttons.Add(buttonsBySuit[suit]);
            });

            return buttons.ToArray();
        }

    }
}
