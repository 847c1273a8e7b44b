/*
 * Keeps a running point total per player, keyed by player Id, and scores each finished round from
 * the winning bid. Reset seeds every player with the start capital. ResolvePays then reads trick
 * counts from the game manager's teams and room players, moves points from losers to winners, and
 * returns the round multiplier to 1. The multiplier is shared state: Multiply raises it and
 * SoftReset returns it to 1, so raises made before a ResolvePays call apply only to that call.
 */
using System;
using UnityEngine;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager.Classic;
using JalvaNor.Cobra.Game.Model;
using System.Collections.Generic;

namespace Baccarat
{
    public class PointManager
    {
        /// <summary>
        /// Supplies TeamList and Room.Players; in challenge bids team 0 receives the computed
        /// points and team 1 pays them.
        /// </summary>
        private ClassicCardGameManager _ccgManager; 
        /// <summary>
        /// Totals by player Id. Only Ids added by Reset can ever change, because AddPoints skips
        /// unknown Ids.
        /// </summary>
        private Dictionary<int, int> _playerPoints = new Dictionary<int, int>();

        // start multiplier
        private int _multiplier = 1;

        public PointManager(ClassicCardGameManager ccgMan)
        {
            this._ccgManager = ccgMan;
        }

        // Reset dictionary of points for each player to the start capital
        public void Reset(List<CobraPlayer> players, int startCapital)
        {
            // Cleared first so players from an earlier game are dropped. Dictionary.Add throws if
            // two players share an Id.
            this._playerPoints.Clear();

            foreach(CobraPlayer player in players)
            {
                this._playerPoints.Add(player.Id(), startCapital);
            }

            SoftReset();
        }

        // Reset multiplier to 1
        public void SoftReset()
        {
            this._multiplier = 1;
        }

        /// <summary>
        /// Adds one to the factor rather than doubling it, so two calls from 1 give 3. Every payout
        /// in ResolvePays is scaled by it.
        /// </summary>
        public void Multiply()
        {
            this._multiplier++;
        }

        /// <summary>
        /// Checks if, and how many points are to be added to each player after a round
        /// </summary>
        public void ResolvePays(BidWrapper bids)
        {
            // If team 0 takes all 13 tricks on AskAccept or Solo, the multiplier rises before any
            // payout is computed, so this round is already scaled.
            switch (bids.WinningBid.type)
            {
                case Bid.Type.AskAccept:
                case Bid.Type.Solo:
                    if (Utils.CountTeamTricks(this._ccgManager.TeamList[0]) == 13)
                    {
                        Multiply();
                    }
                    break;
                default:
                    break;
            }

            switch (bids.WinningBid.type)
            {
                case Bid.Type.AskAccept:
                case Bid.Type.Troel:
                    
                    int p1Tricks = Utils.CountTeamTricks(this._ccgManager.TeamList[0]);
                    int p1TargetTricks = bids.WinningBid.tricks;

                    int challengeBonusPerTrick = 2;
                    int challengeMalusPerTrick = 1;
                    // Each trick over or under the target is worth 1, plus 2 for making the target
                    // or minus 2 for missing it. Example: target 8 and 10 tricks gives (2*1+2)*1 =
                    // 4; 6 tricks gives (-2-2)*1 = -4; exactly 8 gives 2.
                    int challengeBonus = p1Tricks < p1TargetTricks ? (-1) * challengeBonusPerTrick : challengeBonusPerTrick;

                    int challengePoints = (
                        ((p1Tricks - p1TargetTricks) * challengeMalusPerTrick) 
                        + challengeBonus
                        )
                        * this._multiplier;

                    // The exchange is zero-sum: each member of team 0 gains the amount and each
                    // member of team 1 loses it.
                    AddPoints(challengePoints, this._ccgManager.TeamList[0]);
                    AddPoints(challengePoints * -1, this._ccgManager.TeamList[1]);
                    break;

                case Bid.Type.Solo:
                case Bid.Type.SmallMisere:
                case Bid.Type.Piccolo:
                case Bid.Type.Abondance:
                case Bid.Type.GrandMisere:
                case Bid.Type.OpenMisere:
                case Bid.Type.Slam:
                    foreach (CobraPlayer player in this._ccgManager.Room.Players)
                    {
                        // Players for whom BidSuccesfull returns null are not scored; the sign of
                        // the margin decides gain or loss.
                        int? tricksMargin = bids.BidSuccesfull(player);

                        if (tricksMargin != null)
                        {
                            // The 5 is only a fallback, since each listed bid type sets its own
                            // base. Solo grows with the margin, e.g. a margin of 2 gives 4, and a
                            // negative margin turns the base into a loss.
                            int multiplier = 5;

                            switch (bids.WinningBid.type)
                            {
                                case Bid.Type.Solo:
                                    multiplier = 2 + Mathf.Abs(tricksMargin.Value);
                                    break;
                                case Bid.Type.SmallMisere:
                                    multiplier = 3;
                                    break;
                                case Bid.Type.Piccolo:
                                    multiplier = 4;
                                    break;
                                case Bid.Type.GrandMisere:
                                    multiplier = 5;
                                    break;
                                case Bid.Type.OpenMisere:
                                    multiplier = 10;
                                    break;
                                case Bid.Type.Abondance:
                                    multiplier = 3;
                                    break;
                                case Bid.Type.Slam:
                                    multiplier = 20;
                                    break;
                            }

                            if (tricksMargin.Value < 0)
                            {
                                multiplier *= -1;
                            }

                            multiplier *= this._multiplier;

                            // The scored player is paid once for each other player in the room,
                            // and each of them pays that amount. Example: Solo, margin 1,
                            // multiplier 1, four players: base 3, the player gains 9 and each
                            // other player loses 3.
                            foreach (CobraPlayer player2 in this._ccgManager.Room.Players)
                            {
                                if (player2 != player)
                                {
                                    AddPoints(multiplier, player);
                                    AddPoints(multiplier * -1, player2);
                                }
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

            // Clears any multiplier raised for this round so it does not carry into the next.
            SoftReset();
        }

        /// <summary>
        /// Team payouts reach the per-player totals through each member in turn.
        /// </summary>
        private void AddPoints(int p, Team t)
        {   
            foreach(var member in t.MemberList)
            {
                AddPoints(p, member.Player);
            }
        }

        public void AddPoints(int p, CobraPlayer plyr)
        {
            if(this._playerPoints.ContainsKey(plyr.Id()))
            {
                this._playerPoints[plyr.Id()] += p;
            }
        }

        /// <summary>
        /// Players never seeded by Reset read as 0 instead of throwing.
        /// </summary>
        public int GetTotal(CobraPlayer plyr)
        {
            if(this._playerPoints.ContainsKey(plyr.Id()))
            {
                return this._playerPoints[plyr.Id()];
            }

            return 0;
        }

        public int GetRound(CobraPlayer plyr)
        {
            return 0;
        }
    }
}
