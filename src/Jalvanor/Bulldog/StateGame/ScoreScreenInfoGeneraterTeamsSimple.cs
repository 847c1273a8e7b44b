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
     */
    public class ScoreScreenInfoGeneraterTeamsSimple: IScoreScreenInfoGenerater
    {
        /// <summary>
        /// By default teams share one total and are titled from the local player's view.
        /// </summary>
        public ScoreScreenInfoGeneraterTeamsSimple() : this(true, true)
        {
        }

        private bool sharedTotal = true;
        private bool teamNames = true;

        public ScoreScreenInfoGeneraterTeamsSimple(bool sharedTotal, bool teamNames)
        {
            this.sharedTotal = sharedTotal;
            this.teamNames = teamNames;
        }

        public virtual GameScore.ScreenInfo Generate(CardGame game, int rankingPoints)
        {
            GameScore.ScreenInfo ret = new GameScore.ScreenInfo(rankingPoints);
            ret.showTotal = true;
	
            // The local player decides which team counts as "us". Only the first player marked
            // IsMe is used.
            GamePlayer me = null;
            foreach (GamePlayer player in game.Players)
            {
                if(player.IsMe)
                {
                    me = player;
                    break;
                }
            }
            foreach (GameTeam team in game.Teams)
            {
                bool containsThis = team.Contains(me);
                GameScore.TeamInfo teamInfo = new GameScore.TeamInfo();
                teamInfo.sharedTotal = this.sharedTotal;
                // The team's values are read from its first member, so every team needs at least
                // one player.
                teamInfo.line1 = GameManager.Singleton.PointManager.GetPointsLastRound(team.PlayerList[0].Data).ToString();
                teamInfo.total1 = GameManager.Singleton.PointManager.GetPoints(team.PlayerList[0].Data).ToString();
                if (this.teamNames)
                {
                    teamInfo.title = containsThis ? "game.scorescreen.us" : "game.scorescreen.them";
                }
                foreach (GamePlayer player in team.PlayerList)
                {
                    GameScore.MemberInfo memberInfo = new GameScore.MemberInfo();
                    {
                        memberInfo.player = player.Data;
                        // Each member also shows their own total beside the team figures.
                        memberInfo.total1 = GameManager.Singleton.PointManager.GetPoints(player.Data).ToString();
                        teamInfo.members.Add(memberInfo);
					}
                }
                if (containsThis)
                {
                    // The local player's team always comes first. Other teams keep the order of
                    // game.Teams.
                    ret.teams.Insert(0, teamInfo);
                }
                else
                {
                    ret.teams.Add(teamInfo);
                }
            }
            return ret;
        }
    }
}
