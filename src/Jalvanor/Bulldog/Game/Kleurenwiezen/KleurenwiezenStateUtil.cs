/*
 * Records a kleurenwiezen game's bidding history and result into the shared game-state JSON built
 * by the base state utility. The bid list is attached to the state once, in the constructor, and
 * each Bid call appends to it. Redeal advances the bidding-round counter stamped on later bids.
 * AddWinningBid writes a separate game-end node with the final bid, the players behind it and
 * whether it succeeded.
 */
using JalvaNor.Bulldog.Game.Kleurenwiezen.Model;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;

namespace JalvaNor.Bulldog.Game.Kleurenwiezen
{
	public class KleurenwiezenStateUtil : GameStateUtil {
		protected JSONObject _bidList;
		protected int _biddingRound;
		
		public KleurenwiezenStateUtil(string version) : base("kleurenwiezen", version)
        {
			_bidList = new JSONObject();
			// The list is attached here while still empty, so every later Add in Bid shows up in
			// the state without being re-added.
			state.AddField("bid-list", _bidList);
		}

		public void Bid(CobraPlayer player, Bid bid) {
			if (_bidList != null) {
				JSONObject nBid = new JSONObject();
				// A human player is identified by user key and an AI by its id; a player that is
				// neither gets no identity field.
				if (player.User != null) {
					nBid.AddField("user-key", player.User.Key);
				} else if (player.IsAI()) {
					nBid.AddField("ai", player.Id());
				}
				nBid.AddField("time", time);
				// Starts at 0 and only Redeal raises it, so bids from the first deal carry round
				// 0.
				nBid.AddField("bid-round", _biddingRound);
				nBid.AddField("type", bid.type.ToString());
				nBid.AddField("suit", bid.suit.ToString());
				nBid.AddField("tricks", bid.tricks);

				_bidList.Add(nBid);
			}
		}

		public void AddWinningBid(Bid bid, List<CobraPlayer> players, bool successfull) {
			JSONObject winningBid = CreateNode("game-end", "winning-bid", "set-winning-bid", null);
			winningBid.AddField("type", bid.type.ToString());
			winningBid.AddField("suit", bid.suit.ToString());
			winningBid.AddField("tricks", bid.tricks);

			JSONObject biddingPlayers = new JSONObject();
			// Players are written in the order given, with the same identity rule as Bid.
			foreach (var obj in players) {
				JSONObject aPlayer = new JSONObject();
				if (obj.User != null) {
					aPlayer.AddField("user-key", obj.User.Key);
				} else if (obj.IsAI()) {
					aPlayer.AddField("ai", obj.Id());
				}
				biddingPlayers.Add(aPlayer);
			}

			winningBid.AddField("bidding-players", biddingPlayers);
			winningBid.AddField("successfull", successfull);

			AddNode(winningBid);
		}

		public void Redeal() {
			_biddingRound++;
		}
	}
}
