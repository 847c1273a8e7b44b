using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame
{
    /// <summary>
    /// Builds what Game_Score shows from the finished game and the person's ranking points.
    /// </summary>
    public interface IScoreScreenInfoGenerater
    {
        GameScore.ScreenInfo Generate(CardGame game, int rankingPoints);
    }
}
