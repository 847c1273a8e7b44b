/*
 * Records blackjack events into the GameStateUtil log as JSON nodes: player and dealer stand or
 * take moves, with the drawn card for takes, and the dealer's cards at game start. Dealer nodes
 * pass no player and instead carry a "player" field set to "Dealer".
 */
using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View.RegionObject;


namespace JalvaNor.Bulldog.Game.Blackjack
{
	public class BlackjackStateUtil : GameStateUtil {
		/// <summary>
		/// Registers the log under the game name "Blackjack" with the given version.
		/// </summary>
		public BlackjackStateUtil(string version) : base("Blackjack", version ) {
		}

		public void AddStandNode(CobraPlayer player)
		{
			JSONObject node = CreateNode("StandOrTake", null, "stand", player);
			AddNode(node);
		}
		
		public void AddTakeNode(CobraPlayer player, IRegionObject card)
		{
			JSONObject node = CreateNode("StandOrTake", null, "take", player);
			node.AddField("card", CreateCardNode(card));
			AddNode(node);
		}
		
		public void AddDealerTakeNode(IRegionObject card)
		{
			JSONObject node = CreateNode("StandOrTake", null, "take", null);
			node.AddField("player", "Dealer");
			node.AddField("card", CreateCardNode(card));
			AddNode(node);
		}
		
		public void AddDealerStandNode()
		{
			JSONObject node = CreateNode("StandOrTake", null, "stand", null);
			node.AddField("player", "Dealer");
			AddNode(node);
		}

		public void SetDealerInfo(CardGameManager ccgManager)
		{
			JSONObject node = CreateNode("game-startup", null, "dealer-info", null);
			JSONObject cardlist = new JSONObject();
			// Lists every card in the dealer region at the time of the call, including any not yet
			// turned up.
			foreach (var card in ccgManager.GetRegion(BlackjackGame.DEALER_REGION).GetRegionObjectList())
			{
				cardlist.Add(CreateCardNode(card));
			}
			node.AddField("card-list", cardlist);
			AddNode(node);
		}
	}
}
