/*
 * Builds a cribbage game-state packet tagged "cribbage" with a version, using the base class
 * helpers CreateNode, CreateCardNode and AddNode. Each Add method builds one JSON node and appends
 * it to the packet. Crib throws, the start card with its score, the play of each trick card and
 * the show scores all become separate nodes.
 */
using System.Collections.Generic;
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Cribbage
{
	/// <summary>
	/// Utility for creating game state packets
	/// </summary>
	public class CribbageStateUtil : GameStateUtil
	{
		public CribbageStateUtil (string version) : base ("cribbage", version)
		{
		}

		public void AddCribNode(IRegionObject card, CobraPlayer player){
			var throwCardObject = CreateNode ("crib", null, "throw-card", player);
			throwCardObject.AddField ("card", CreateCardNode (card));
			AddNode (throwCardObject);
		}

		public void AddStartCardNode(IRegionObject card, CobraPlayer player, int score){
			var startCardObject = CreateNode ("startcard", null, "generate-start-card", player);
			// Here the card node is added as an unnamed element, unlike the crib and trick nodes,
			// which store it under a "card" field.
			startCardObject.Add (CreateCardNode (card));
			// The score is always labelled "HisHeels" and carries the caller's amount, even when
			// that amount is 0.
			var scoreObj = CreateScoreNode (score, "HisHeels");
			startCardObject.AddField ("score", scoreObj);
			AddNode (startCardObject);
		}

		private JSONObject CreateScoreNode(int score, string scoreName){
			var scoreObject = new JSONObject ();
			scoreObject.AddField ("name", scoreName);
			scoreObject.AddField ("amount", score);
			return scoreObject;
		}

		public void AddPlayCardNode(int sequenceNumber, CobraPlayer player, IRegionObject card, int score){
			// The sequence number is converted to a string to identify the trick node.
			var playCardObject = CreateNode ("trick", sequenceNumber + string.Empty, "throw-card", player);
			playCardObject.AddField ("card", CreateCardNode (card));
			playCardObject.AddField ("score", CreateScoreNode (score, "play"));
			AddNode (playCardObject);
		}

		public void AddShowScoreNode(Dictionary<CobraPlayer, int> dictionary){
			var dictionaryObject = new JSONObject ();
			// Adds one entry per player, in the dictionary's enumeration order.
			foreach (CobraPlayer key in dictionary.Keys) {
				dictionaryObject.Add (CreateShowScoreNode (key, dictionary[key]));
			}
			var showScoreObject = new JSONObject ();
			showScoreObject.AddField ("ShowScore", dictionaryObject);
			AddNode (showScoreObject);
		}

		private JSONObject CreateShowScoreNode(CobraPlayer player, int score){
			var scoreObject = new JSONObject ();
			// An entry may carry a user-key, an ai id, both or neither, but always has a value
			// field.
			if (player.User != null) {
				scoreObject.AddField ("user-key", player.User.Key);
			}
			if (player.IsAI ()) {
				scoreObject.AddField ("ai", player.Id ());
			}
			scoreObject.AddField ("value", score);
			return scoreObject;
		}

	}
}
