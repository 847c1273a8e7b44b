/*
 * Old Maid button panel: every Show hides the title and background and puts the buttons at the
 * lower right. Only PassAction has button info, with the pass label and icon; any other action
 * throws, and no state text is shown.
 */
using UnityEngine;

using JalvaNor.Bulldog.StateGame.OldMaid;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.OldMaid {
    public class OldMaidInteractionPanel : DefaultInteractionPanel {

        public OldMaidInteractionPanel(InteractionPanel iaPanel) : base(iaPanel) { }

        public override void Show(GameState currentState, GamePlayer player, params GameAction[] actions) {
            base.Show(currentState, player, actions);

            InteractionPanel.HideTitleAndBackground();
            InteractionPanel.SetButtonAlignment(TextAnchor.LowerRight);
        }

        public override ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player) {
            if (act is PassAction) {
                return new ActionButtonInfo("game.button.pass", SpriteDictionary.GameIcons.Get("pass"));
            }
            throw new System.Exception("ActionButtonInfo not found for action: " + act);
        }

        public override string GetStateInfo(GameState state) {
            return string.Empty;
        }
    }
}
