using System.Collections.Generic;
using JalvaNor.Cobra.Core;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Bulldog.Game.Wiezen.Model;

/// <summary>
/// StateUtil for Wiezen, to record a game-state related to the game.
/// </summary>
namespace JalvaNor.Bulldog.Game.Wiezen
{
    /// <summary>
    /// Records the bids and the winning bid of one Wiezen game into the base state so a game can be
    /// reviewed afterwards.
    /// </summary>
    public class WiezenStateUtil : GameStateUtil
    {
        protected JSONObject _bidList;
        protected int _biddingRound = 0;

        public WiezenStateUtil(string version) : base("wiezen", version)
        {
            // The same object is held in the field and added under "bid-list", so later Add calls
            // on the field show up in the state.
            _bidList = new JSONObject();
            state.AddField("bid-list", _bidList);
        }

        /// <summary>
        /// Record a bid into the state-list.
        /// </summary>
        /// <param name="player">Player that reaches the bid</param>
        /// <param name="bid">The bid the player has reached</param>
        public void Bid(CobraPlayer player, Bid bid)
        {
            // Bids are skipped rather than throwing when the list is missing.
            if (_bidList != null)
            {
                var bidJSON = new JSONObject();
                // A human player is keyed by user key and an AI by its id; a player that is
                // neither gets an entry with no player field.
                if (player.User != null)
                {
                    bidJSON.AddField("user-key", player.User.Key);
                }
                else if (player.IsAI())
                {
                    bidJSON.AddField("ai", player.Id());
                }

                bidJSON.AddField("time", time);
                // The bidding round tells apart bids made before and after each redeal, since the
                // list is never cleared.
                bidJSON.AddField("bid-round", _biddingRound);
                bidJSON.AddField("type", bid.type.ToString());
                bidJSON.AddField("suit", bid.suit.ToString());
                bidJSON.AddField("tricks", bid.tricks);

                _bidList.Add(bidJSON);
            }
        }

        /// <summary>
        /// Add the winning bid to the state.
        /// </summary>
        /// <param name="bid">The winning bid</param>
        /// <param name="players">The players that won the bidding contest</param>
        /// <param name="successfull">Whether the bid was successfull</param>
        public void AddWinningBid(Bid bid, List<CobraPlayer> players, bool successfull)
        {
            // Unlike bids, which go into the shared list, the winning bid becomes its own node
            // under "game-end".
            var winningBidNode = CreateNode("game-end", "winning-bid", "set-winning-bid", null);

            winningBidNode.AddField("type", bid.type.ToString());
            winningBidNode.AddField("suit", bid.suit.ToString());
            winningBidNode.AddField("tricks", bid.tricks);

            var playerList = new JSONObject();
            // An empty player list still writes an empty "bidding-players" entry.
            foreach (var p in players)
            {
                var playerJSON = new JSONObject();
                if (p.User != null)
                {
                    playerJSON.AddField("user-key", p.User.Key);
                }
                else if (p.IsAI())
                {
                    playerJSON.AddField("ai", p.Id());
                }

                playerList.Add(playerJSON);
            }
            winningBidNode.AddField("bidding-players", playerList);

            // Whether the bid was succesfull or not
            winningBidNode.AddField("successfull", successfull);

            AddNode(winningBidNode);
        }

        /// <summary>
        /// Keeps track of how often we had to redo the bidding.
        /// </summary>
        public void Redeal()
        {
            // Only the round counter moves; bids from earlier rounds stay in the list.
            _biddingRound++;
        }
    }
}
