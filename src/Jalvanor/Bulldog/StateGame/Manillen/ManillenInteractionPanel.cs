/*
 * Maps the Manillen trump and raise actions to button keys, sprites and pass flags, and maps the
 * raise and trump-choice states to localisation keys. Any other action throws, and any other state
 * gives an empty string.
 */
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;
using JalvaNor.Cobra.Game.View;

namespace JalvaNor.Bulldog.StateGame.Manillen {

	public class ManillenInteractionPanel : DefaultInteractionPanel {

		public ManillenInteractionPanel (InteractionPanel iaPanel) : base (iaPanel) {}

		public override void Show (GameState currentState, GamePlayer player, params GameAction[] actions) {
            base.Show (currentState, player, actions);
        }

		public override ActionButtonInfo GetButtonInfo (GameAction act, GameState currentState, GamePlayer player) {
            if (act is DecideTrumpAction) {
				var action = (DecideTrumpAction) act;
                string icon = "notrump";
                var tekst = SuitHelper.NameFromSuit(action.TrumpSuit);
                // A DecideTrumpAction with SUIT.NONE is the no-trump choice. Its key uses
                // "notrump", while its sprite still comes from the suit name, and it is flagged as
                // a pass.
                var isPass = true;
                if (action.TrumpSuit != SUIT.NONE) {
                    icon = SuitHelper.NameFromSuit(action.TrumpSuit);
                    isPass = false;
                }
                return new ActionButtonInfo ("game.button." + icon, SpriteDictionary.GameIcons.Get (tekst), isPass);
            } else if (act is RaiseAction) {
                return new ActionButtonInfo ("game.button.raise", SpriteDictionary.GameIcons.Get ("go_along"));
            } else if (act is NoRaiseAction) {
                // Declining to raise is shown with the current trump's key and icon, read from the
                // game data, and it is not flagged as a pass.
                var currentTrump = ((ManillenGame) currentState.GameData).Trump;
                var tekst = SuitHelper.NameFromSuit(currentTrump);
                return new ActionButtonInfo ("game.button."+ tekst, SpriteDictionary.GameIcons.Get(tekst), false);
            }

            throw new System.Exception ("ActionButtonInfo not found for action: " + act);
		}

        public override string GetStateInfo(GameState state) {
            if (state is RaiseState) {
                return "game.manillen.goalong";
            } else if (state is DecideTrumpState) {
                return "game.manillen.choosetrumps";
            }
            return string.Empty;
        }
    }
}
