using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Cobra.Game.Controller
{
    /// <summary>
    /// Times a player's turn for the DelayedActor: StartTiming gives the time left (-1: not timed).
    /// </summary>
    public interface IPlayerTimer
    {
        float StartTiming(GamePlayer player, GameState state);
        void StopTiming(GamePlayer player);
        float GetRemainingTime(GamePlayer player);
    }
}
