using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.View
{
    public delegate void ActionSelected(GameAction action);

    /// <summary>
    /// What the person's actor shows the possible actions on, and hears the chosen one from.
    /// </summary>
    public interface IHumanInteraction
    {
        event ActionSelected OnActionSelected;

        void Show(string key);
        void Show(GameState currentState, GamePlayer player, params GameAction[] actions);
        void Hide();
        void SelectAction(GameAction action);
        ActionButtonInfo GetButtonInfo(GameAction act, GameState currentState, GamePlayer player);
        string GetStateInfo(GameState currentState);
    }
}
