/*
 * Supplies Mau Mau button labels and icons and adjusts the interaction panel's layout. Show
 * restyles the panel when a PlayerState offers a SkipAction. GetButtonInfo turns each offered
 * action into a localization key plus a sprite, and builds color-choice icons through
 * MauMauGame.GetCardColorName.
 */
using UnityEngine;
using JalvaNor.Bulldog.StateGame.MauMau;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.Model.RegionObject.Classic;

namespace JalvaNor.Bulldog.StateGame.MauMau {
    public class MauMauInteractionPanel : DefaultInteractionPanel {

        public MauMauInteractionPanel(InteractionPanel iaPanel): base(iaPanel) {
            // 175/255 gives an opacity of about 0.69.
            InteractionPanel.SetBackgroundOpacity(175f / 255f);
        }

        /// <summary>
        /// The base panel is set up first. Then, during a PlayerState, the first SkipAction found
        /// hides the title and background and moves the buttons to the lower right; the break stops
        /// the scan there.
        /// </summary>
        public override void Show(GameState currentState, GamePlayer player, params GameAction[] actions) {
            base.Show (currentState, player, actions);

            if (currentState is PlayerState) {

                foreach (GameAction a in actions) {
                    if (a is SkipAction) {
                        InteractionPanel.HideTitleAndBackground();
                        InteractionPanel.SetButtonAlignment(TextAnchor.LowerRight);
                        break;
                    }

                }
            }
        }

        /// <summary>
        /// For a ChooseColorAction with CLUBS, the label key is "game.maumau." plus the suit name
        /// and the icon is "maumau_blue". Any action other than ChooseColorAction or SkipAction
        /// throws, so a new action kind needs a case here.
        /// </summary>
        public override ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player) {
            if (act is ChooseColorAction) {
                ChooseColorAction chooseColorAction = (ChooseColorAction)act;
                string colorName = ((MauMauGame)currentState.GameData).GetCardColorName(chooseColorAction.Color);
                return new ActionButtonInfo("game.maumau." + SuitHelper.NameFromSuit(chooseColorAction.Color), SpriteDictionary.GameIcons.Get("maumau_" + colorName), false, false);
            } else if (act is SkipAction) {
                return new ActionButtonInfo("game.button.pass", SpriteDictionary.GameIcons.Get("pass"));
            }
            throw new System.Exception("ActionButtonInfo not found for action: " + act);
        }

        /// <summary>
        /// No state text is shown for any state.
        /// </summary>
        public override string GetStateInfo(GameState state) {
            return string.Empty;
        }
    }
}
