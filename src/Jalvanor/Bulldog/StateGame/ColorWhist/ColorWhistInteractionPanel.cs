/*
 * Adds a Color Whist bidding screen to the default interaction panel. When the local player is in
 * a BidState, Show hands the actions to BiddingPanel, passing itself as the handler that
 * selections return to, and activates it. Every other case uses the default behaviour. Hide hides
 * both panels.
 */
using System;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;

namespace JalvaNor.Bulldog.StateGame.ColorWhist
{
    public class ColorWhistInteractionPanel : DefaultInteractionPanel
    {
        public ColorWhistInteractionPanel(InteractionPanel iaPanel) : base(iaPanel)
        {
        }

        /// <summary>
        /// Must be assigned before Show is reached for a local bid; Hide tolerates it being null.
        /// </summary>
        public ColorWhistBiddingPanel BiddingPanel;

        public override void Show(GameState currentState, GamePlayer player, params GameAction[] actions)
        {
            // The bid check applies only to the local player; other players' bid turns go to the
            // default panel.
            if (player.IsMe && currentState is BidState)
            {
                BiddingPanel.SetActions(actions, this, currentState, player);
                BiddingPanel.gameObject.SetActive(true);
                return;
            }
            
            base.Show(currentState, player, actions);
        }

        public override void Hide()
        {
            base.Hide();

            if (BiddingPanel != null)
            {
                BiddingPanel.Hide();
            }
        }

        public override ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            // Throws for every action, so any button info must come from BiddingPanel.
            throw new Exception("ActionButtonInfo not found for action: " + act);
        }

        public override string GetStateInfo(GameState state)
        {
            // Only bid states get a prompt key; every other state gets an empty string.
            if (state is BidState)
            {
                return "game.kleurenwiezen.askbid";
            }

            return string.Empty;
        }
    }
}
