/*
 * Adapts an InteractionPanel component to the IHumanInteraction interface: layout, show, hide and
 * lookup calls are forwarded to the wrapped panel, and its action-selected event is raised again
 * from this object, so listeners subscribe here instead of on the component. Virtual members let
 * subclasses replace the button and state text that the panel displays.
 */
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;
using JalvaNor.Cobra.Game.View;

namespace JalvaNor.Bulldog.StateGame
{
    /**
     * Wrapper class for the default (or custom) InteractionPanel
     */
    public class DefaultInteractionPanel: IHumanInteraction
    {
        public event ActionSelected OnActionSelected;

        public DefaultInteractionPanel(InteractionPanel iaPanel) {
            this.InteractionPanel = iaPanel;
            // Subscribing here means every action the panel reports passes through
            // HandleOnActionSelected; this class has no unsubscribe, so the panel keeps a
            // reference to this wrapper.
            iaPanel.OnActionSelected += new ActionSelected(HandleOnActionSelected);
        }
        public InteractionPanel InteractionPanel
        {
            get;
            private set;
        }

        protected void HandleOnActionSelected(GameAction action)
        {
            // Raising an event with no subscribers would throw, so it is only invoked when someone
            // listens.
            if(OnActionSelected!=null){
                OnActionSelected(action);
            }
        }
        /**
         * Uses the SetMaxColumns on the actual interaction panel.
         */
        public void SetMaxColumns(int count)
        {
            InteractionPanel.SetMaxColumns(count);
        }
        /**
         * Uses the SetHorizontalSpacing on the actual interaction panel.
         */
        public void SetHorizontalSpacing(float spacing)
        {
            InteractionPanel.SetHorizontalSpacing(spacing);
        }
        /**
         * Uses the SetVerticalSpacing on the interaction panel.
         */
        public void SetVerticalSpacing(float spacing)
        {
            InteractionPanel.SetVerticalSpacing(spacing);
        }
        public virtual void Show(string key) {
            InteractionPanel.Show(key);
        }
        public virtual void Show(GameState currentState, GamePlayer player, params GameAction[] actions) {
            // An empty action list returns before touching the panel, so whatever the panel showed
            // before stays as it was.
            if (actions.Length <= 0) {
                return;
            }
            InteractionPanel.Show(currentState, player, actions);
        }
        public virtual void Hide() {
            InteractionPanel.Hide();
        }
        public void SelectAction(GameAction action)
        {
            InteractionPanel.SelectAction(action);
        }
        public virtual ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player)
        {
            return InteractionPanel.GetButtonInfo(act, currentState, player);
        }
        public virtual string GetStateInfo(GameState currentState)
        {
            return InteractionPanel.GetStateInfo(currentState);
        }
    }
}
