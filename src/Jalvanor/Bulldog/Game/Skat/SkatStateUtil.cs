/*
 * Records skat game events as JSON nodes through the GameStateUtil base. Each Add method builds a
 * node with CreateNode, adds a value field or child card nodes, and appends it with AddNode. Bids,
 * passes, follows and trump choices all use the "bid" type and are told apart by their action
 * string. A pass writes "pass" into the same "value" field that holds a bid number.
 */
using System;
using JalvaNor.Cobra.Core.Model;
using System.Collections.Generic;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game.Skat
{
	public class SkatStateUtil:GameStateUtil
	{
		public SkatStateUtil(string version) : base("skat", version)
		{
			
		}

		public void AddBidNode(CobraPlayer player, int value)
		{
			JSONObject node = CreateNode("bid", null, "bid-or-pass", player);
			node.AddField("value", value);

			this.AddNode(node);
		}

		private void AddSkatNode(List<IRegionObject> skatCards)
		{
			// Passes null as the player because the dealt skat belongs to no one; each card
			// becomes a child node.
			JSONObject node = CreateNode("bid", null, "generate-skat", null);
			foreach (IRegionObject card in skatCards)
			{
				node.Add(CreateCardNode(card));
			}

			this.AddNode(node);
		}

		public void AddPassFollowNode(CobraPlayer player)
		{
			JSONObject node = CreateNode("bid", null, "follow-or-pass", player);
			node.AddField("value", "pass");

			this.AddNode(node);
		}

		public void AddPassBidNode(CobraPlayer player)
		{
			JSONObject node = CreateNode("bid", null, "bid-or-pass", player);
			node.AddField("value", "pass");

			this.AddNode(node);
		}

		public void AddFollowNode(CobraPlayer player)
		{
			JSONObject node = CreateNode("bid", null, "follow-or-pass", player);
			// Writes "follow", so the log can tell a follow apart from a pass.
			node.AddField("value", "follow");

			this.AddNode(node);
		}

		public void AddChooseSkatNode(CobraPlayer player, Boolean choice)
		{
			JSONObject node = CreateNode("skat", null, "take-skat-or-not", player);
			// Stores the bool as the string "yes" or "no".
			node.AddField("value", choice ? "yes" : "no");

			this.AddNode(node);
		}

		public void AddTakeSkatNode(CobraPlayer player, List<IRegionObject> skatCards)
		{
			JSONObject node = CreateNode("takeSkat", null, "take-skat", player);
			foreach (IRegionObject card in skatCards)
			{
				node.Add(CreateCardNode(card));
			}

			this.AddNode(node);	
		}

		public void AddChooseTrumpNode(CobraPlayer player, Dictionary<string, object> trumpDictionary)
		{
			JSONObject node = CreateNode("bid", null, "choose-trump", player);
			// Each key must exist and hold the cast type, or the indexer throws
			// KeyNotFoundException or the cast throws InvalidCastException.
			node.AddField("suit",(string) trumpDictionary["suit"]);
			node.AddField("schneider",(bool) trumpDictionary["schneider"]);
			node.AddField("schwarz",(bool) trumpDictionary["schwarz"]);
			node.AddField("open",(bool) trumpDictionary["open"]);

			this.AddNode(node);
		}

		public void AddRestartNode()
		{
			// Carries no player and no value fields.
			JSONObject node = CreateNode("restart-game", null, "restart-game", null);
			this.AddNode(node);
		}
	}
}
