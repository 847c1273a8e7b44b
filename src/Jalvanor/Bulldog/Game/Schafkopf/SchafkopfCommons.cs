/*
 * Holds two Schafkopf helpers: enum extensions that read a game type's display text and step
 * between ranked game types, and a score-screen generator. The generator reads per-player scores
 * and a multiplier from the shared game data in GameManager. It builds one team entry per team.
 * Each entry shows last-round points, the stored round score and each member's running total. The
 * local player's team is always placed first.
 */
using System.Collections.Generic;
using System.Linq;
using JalvaNor.Bulldog.Game;
using System.ComponentModel;
using System;
using Jalvanor.Thylacine.Commons.Managers;

namespace JalvaNor.Bulldog.Game.Schafkopf
{
    public static class SchafkopfGameTypeHelper
    {
        /// <summary>
        /// Finds the member named by the value's ToString via reflection and returns its
        /// DescriptionAttribute text. If no such member or attribute exists, it returns ToString
        /// itself, so the result is never null.
        /// </summary>
        public static string GetDescription<T>(this T enumerationValue) where T : struct
        {
            Type type = enumerationValue.GetType();
            System.Reflection.MemberInfo[] memberInfo = type.GetMember(enumerationValue.ToString());
            if (memberInfo != null && memberInfo.Length > 0)
            {
                object[] attributes = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

                if (attributes != null && attributes.Length > 0)
                {
                    //Pull out the description value
                    return ((DescriptionAttribute)attributes[0]).Description;
                }
            }
            //If we have no description attribute, just return the ToString of the enum
            return enumerationValue.ToString();
        }


		/// <summary>
		/// Enum.GetValues lists values in ascending order, so First returns the next value above
		/// gameType. For the highest value nothing matches and First throws
		/// InvalidOperationException.
		/// </summary>
		public static SCHAFKOPFGAMETYPE GetHigherGameType(this SCHAFKOPFGAMETYPE gameType)
        {
            return Enum.GetValues(typeof(SCHAFKOPFGAMETYPE)).Cast<SCHAFKOPFGAMETYPE>().First(value => value > gameType);
        }

        public static SCHAFKOPFGAMETYPE GetLowerGameType(SCHAFKOPFGAMETYPE gameType)
        {
            // Reversing the ascending list makes First return the nearest value below gameType.
            // For the lowest value it throws InvalidOperationException.
            return Enum.GetValues(typeof(SCHAFKOPFGAMETYPE)).Cast<SCHAFKOPFGAMETYPE>().Reverse().First(value => value < gameType);
        }

    }

    public class ScoreScreenInfoGeneraterTeamsSchafkopf : BaseGame.IScoreScreenInfoGenerater
    {
        /// <summary>
        /// The game cost comes from the local player's entry data. The dictionaries default to
        /// empty and the multiplier to 1 unless stored values are found.
        /// </summary>
        public GameScore.ScreenInfo Generate(BaseGame game)
        {
            int gameCost = game.GetGameEntryDataValue1(game.CGManager.Me);
			GameScore.ScreenInfo info = new GameScore.ScreenInfo(gameCost);
            info.showTotal = true;
            Dictionary<int, int> totalScoreByPlayer = new Dictionary<int, int>();
            Dictionary<int, int> scoreByPlayer = new Dictionary<int, int>();
            int multiplier = 1;

			// All three stored values are read only when the game data holds an entry under the
			// current theme's key.
			if (GameManager.Singleton.GameData.ContainsKey(GameManager.Singleton.CurrentGame.Theme.Key))
			{
                totalScoreByPlayer = (Dictionary<int, int>)GameManager.Singleton.GameData["totalScoreByPlayer"];
                scoreByPlayer = (Dictionary<int, int>)GameManager.Singleton.GameData["scoreByPlayer"];
                multiplier = (int)GameManager.Singleton.GameData["multiplier"];
            }

            foreach (var team in game.CGManager.TeamList)
            {
                bool myTeam = team.Contains(game.CGManager.Me);

                // The team's round score is keyed by its first member's id, so scoreByPlayer must
                // hold that id or First throws.
                KeyValuePair<int, int> kvpLast = scoreByPlayer.First(kvp => kvp.Key == team.MemberList[0].Player.Id());
                int amountLast = kvpLast.Value;
                string line2 = amountLast.ToString();
                if (multiplier > 1)
                {
					// The stored amount already includes the multiplier, so it is divided back out
					// with integer division. For example, 12 with multiplier 3 shows "4 x 3".
					line2 = string.Format("{0} x {1}", amountLast / multiplier, multiplier);
                }

				GameScore.TeamInfo teamInfo = new GameScore.TeamInfo
                {
                    line1 = GameManager.Singleton.PointManager.GetPointsLastRound(team.MemberList[0].Player).ToString(),
                    line2 = line2,                   
                };
                teamInfo.sharedTotal = false;

                foreach (var member in team.MemberList)
                {
					GameScore.MemberInfo memberInfo = new GameScore.MemberInfo();
                    memberInfo.player = member.Player;
                    // Totals are per member, and sharedTotal is false, so each member shows their
                    // own running total.
                    memberInfo.total1 = totalScoreByPlayer[member.Player.Id()].ToString();

                    teamInfo.members.Add(memberInfo);
                }

                if (myTeam)
                {
                    // Inserting at index 0 puts the local player's team first, ahead of teams
                    // already added.
                    info.teams.Insert(0, teamInfo);
                }
                else
                {
                    info.teams.Add(teamInfo);
                }
            }

            return info;
        }

    }

}
