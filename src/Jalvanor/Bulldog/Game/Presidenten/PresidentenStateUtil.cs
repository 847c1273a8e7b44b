/*
 * Records the course of a Presidenten game as JSON nodes through the GameStateUtil base, building
 * each with CreateNode and appending it with AddNode. SetPlayerOrder writes the seat order at
 * startup, and the switch, throw and pass methods log each action as it happens. trickCount ties
 * throw and pass entries to the open trick until NextTrick closes it.
 */
namespace JalvaNor.Bulldog.Game.Presidenten
{
	using JalvaNor.Cobra.Core.Model;
	using JalvaNor.Cobra.Game.Manager;
	using JalvaNor.Cobra.Game.View.RegionObject;
	using JalvaNor.Bulldog.Game.Presidenten.Utils;
	using System.Collections.Generic;

	public class PresidentenStateUtil : GameStateUtil
	{
		/// <summary>
		/// Index of the open trick, written as a string into each throw and pass node; it starts at
		/// 0 and only NextTrick advances it.
		/// </summary>
		private int trickCount;

		public PresidentenStateUtil() : base("presidenten", "1.0")
		{
		}

		public void SetPlayerOrder(CardGameManager ccgManager, RoomData roomData)
		{

			JSONObject playerOrderNode = CreateNode("game-startup", null, "player-order", null);
			JSONObject playerList = new JSONObject();
			foreach (int id in roomData.PlayOrderByID)
			{
				JSONObject player = new JSONObject();
				CobraPlayer p = ccgManager.GetPlayerById(id);
				if (p.User != null)
				{
					player.AddField("user-key", p.User.Key);
				} else if (p.IsAI())
				{
					player.AddField("ai", p.Id());
				}

				// Ranks are written only from the second round on, when PlayOrderByID already
				// holds the previous finishing order, so index 0 is the player who went out first.
				if (GameManager.Singleton.PointManager.CurrentRound > 0)
				{
					int order = roomData.PlayOrderByID.IndexOf(id);
					if (order == 0)
					{
						player.AddField("rank", "president");
					}
					else if (order == 1)
					{
						player.AddField("rank", "vice-president");
					}
					else if (order == roomData.PlayOrderByID.Count - 1)
					{
						player.AddField("rank", "scum");
					}
					else
					{
						player.AddField("rank", "citizen");
					}
				}
				playerList.Add(player);
			}
			playerOrderNode.AddField("players", playerList);
			AddNode(playerOrderNode);
		}

		public void SwitchCard(string action, IRegionObject card)
		{
			JSONObject switchNode = CreateNode("switch-cards", null, action, null);
			switchNode.AddField("card", CreateCardNode(card));
			AddNode(switchNode);
		}

		public void ThrowCards(List<IRegionObject> cards)
		{
			// The first card's owner is logged as the actor, so an empty list throws.
			JSONObject throwCardsNode = CreateNode("trick", trickCount + string.Empty, "throw-card", cards[0].GetOwner());
			JSONObject cardList = new JSONObject();
			foreach (IRegionObject cob in cards)
			{
				cardList.Add(CreateCardNode(cob));
			}
			throwCardsNode.AddField("card-list", cardList);
			AddNode(throwCardsNode);
		}

		public void Pass(CobraPlayer player)
		{
			JSONObject passNode = CreateNode("trick", trickCount + string.Empty, "pass", player);
			AddNode(passNode);
		}

		public void NextTrick(CobraPlayer trickWinningPlayer)
		{
			AddTrickNode(trickWinningPlayer);
			// The counter moves only after the closing node is added, so later throws and passes
			// land under the next trick number.
			trickCount++;
		}

	}
}
