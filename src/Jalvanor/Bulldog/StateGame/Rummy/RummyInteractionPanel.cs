/*
 * Adapts the default interaction panel for Rummy. Showing the panel is left entirely to the base
 * class. A pass action maps to its button label key and icon, and no state text is produced. Any
 * other action type makes GetButtonInfo throw, so button info must only be requested for pass
 * actions.
 */
using System;
using UnityEngine;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.StateGame.General;
using JalvaNor.Cobra.StateGame.General.Controller;

namespace JalvaNor.Bulldog.StateGame.Rummy
{

    public class RummyInteractionPanel : DefaultInteractionPanel
    {

        public RummyInteractionPanel(InteractionPanel iaPanel)
            : base(iaPanel)
        {
        }

        /**
        * \brief 
        * Shows the InteractionPanel's buttons and buttons' description
        * corresponding to the possible actions
        *
        * \param currentState
        * \param player
        * \param actions
        */
        public override void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
        {
            base.Show(currentState, player, actions);
        }


        public override ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            // This is a type test, so subclasses of PassAction also get the pass button.
            if (act is PassAction)
                return new ActionButtonInfo("game.button.pass", SpriteDictionary.GameIcons.Get("pass"));
            // Reaching this line means the action has no button. The message includes the action's
            // ToString output.
            throw new Exception("ActionButtonInfo not found for action: " + act);
        }


        public override string GetStateInfo(GameState state)
        {
            // Returns an empty string rather than null, so callers get no state text for any Rummy
            // state.
            return string.Empty;
        }
    }

}
