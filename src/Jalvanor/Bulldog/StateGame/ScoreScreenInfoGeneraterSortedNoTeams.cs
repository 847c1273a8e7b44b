using System;
using System.Collections.Generic;
using UnityEngine;
using JalvaNor.Cobra.Game.Controller;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.StateGame
{
    /**
     * By default the GameController’s currentScore is a single point value that represents the current score for all players and teams.
     * But for many games, the score needs to be broken down, and show different values for each player or each team.
     * The ScoreScreenInfoGenerater is the class that is responsible for showing the current score on the scoreScreen.
     * This class is used by the GameController when calling game.generateScoreScreenInfo().
     * Here the player points are sorted by low to high or high to low.
     */
    public class ScoreScreenInfoGeneraterSortedNoTeams: IScoreScreenInfoGenerater
    {
        /// <summary>
        /// Always replaced by the constructor argument.
        /// </summary>
        private bool reversed = true;

        /**
         * @param highToLow should the output list be in Z-A order, or A-Z
         */
        public ScoreScreenInfoGeneraterSortedNoTeams(bool highToLow)
        {
            this.reversed = highToLow;
        }

        public GameScore.ScreenInfo Generate(CardGame game, int rankingPoints)
        {
            // Each player becomes a team of one member, so the score screen lists players just as
            // it would list teams.
            GameScore.ScreenInfo ret = new GameScore.ScreenInfo(rankingPoints);
            ret.showTotal = true;

            List<GamePlayer> sortedPlayers = new List<GamePlayer>(game.Players);
            // Sorts ascending by total points. List.Sort is not stable, so the order of players
            // with equal points is not fixed.
            sortedPlayers.Sort(delegate(GamePlayer x, GamePlayer y) 
            {
                return GameManager.Singleton.PointManager.GetPoints(x.Data).CompareTo(GameManager.Singleton.PointManager.GetPoints(y.Data));
            });
            if(this.reversed)
            {
                // With highToLow set, points 5, 12, 8 are listed as 12, 8, 5; otherwise as 5, 8,
                // 12.
                sortedPlayers.Reverse();
            }
            foreach(GamePlayer player in sortedPlayers)
            {
                GameScore.TeamInfo teamInfo = new GameScore.TeamInfo();
                // line1 holds the points from the last round, and total1 holds the running total.
                teamInfo.line1 = GameManager.Singleton.PointManager.GetPointsLastRound(player.Data).ToString();
                teamInfo.total1 = GameManager.Singleton.PointManager.GetPoints(player.Data).ToString();
                {
                    GameScore.MemberInfo memberInfo = new GameScore.MemberInfo();
                    {
                        memberInfo.player = player.Data;
                        teamInfo.members.Add(memberInfo);
                        ret.teams.Add(teamInfo);
                    }
                }
            }
            return ret;
        }

    }
}
