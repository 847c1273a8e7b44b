using System.Collections.Generic;
using JalvaNor.Bulldog.Game.Wiezen.Model;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Model;

namespace JalvaNor.Bulldog.Game.Wiezen
{
    /// <summary>
    /// Settles one Wiezen round into the point manager. Every round is zero-sum.
    /// </summary>
    public static class PointsUtil
    {
        private const int MIN_TRICK_VALUE = 2;

        /// <summary>
        /// Ask/accept, alone and troel are played by team 0 against the passers: the team scores
        /// the tricks over (or under) the bid plus 2 (minus 2 when failed), doubled for troel and
        /// raised once more for all 13 tricks; the passers pay it. The other contracts are settled
        /// for each bidder on their own: every other player pays the contract's value to a bidder
        /// who made it and is paid it by one who failed.
        /// </summary>
        public static void CalculateScores(WiezenGame game)
        {
            Bid winningBid = game.Bids.WinningBid;
            PointManager pointManager = GameManager.Singleton.PointManager;
            List<CobraPlayer> players = game.CGManager.Room.Players;

            switch (winningBid.type)
            {
                case Bid.Type.AskAccept:
                case Bid.Type.Alone:
                case Bid.Type.Troel:
                    {
                        List<Team> teams = game.CGManager.TeamList;
                        Team playingTeam = teams[0];
                        Team passTeam = teams[teams.Count - 1];
                        int tricks = game.Util.CountTeamTricks(playingTeam);
                        int multiplier = winningBid.type == Bid.Type.Troel ? 2 : 1;
                        if (tricks == WiezenGame.MAX_TRICKS)
                        {
                            multiplier += 1;
                        }
                        int points = ((tricks - winningBid.tricks) + (tricks < winningBid.tricks ? -MIN_TRICK_VALUE : MIN_TRICK_VALUE)) * multiplier;
                        // One player alone against three wins or pays three times.
                        int memberPoints = points * passTeam.MemberList.Count / playingTeam.MemberList.Count;
                        foreach (TeamMember member in playingTeam.MemberList)
                        {
                            pointManager.AddPoints(member.Player, memberPoints);
                        }
                        foreach (TeamMember member in passTeam.MemberList)
                        {
                            pointManager.AddPoints(member.Player, -points);
                        }
                        break;
                    }
                default:
                    foreach (CobraPlayer player in players)
                    {
                        Bid bid = game.Bids.GetBid(player);
                        int? success = game.Bids.BidSuccesfull(player);
                        if (bid == null || success == null)
                        {
                            continue;
                        }
                        int points = GetContractValue(bid);
                        if (success.Value < 0)
                        {
                            points = -points;
                        }
                        foreach (CobraPlayer other in players)
                        {
                            if (other != player)
                            {
                                pointManager.AddPoints(player, points);
                                pointManager.AddPoints(other, -points);
                            }
                        }
                    }
                    break;
            }
        }

        private static int GetContractValue(Bid bid)
        {
            switch (bid.type)
            {
                case Bid.Type.Piccolo:
                    return 4;
                case Bid.Type.Misere:
                    return 5;
                case Bid.Type.OpenMisere:
                    return 10;
                case Bid.Type.Abondance:
                    // 3 for nine tricks, one more for each trick above.
                    return bid.tricks - 6;
                case Bid.Type.Solo:
                    return 15;
                case Bid.Type.Slam:
                    return 20;
                default:
                    return 0;
            }
        }
    }
}
