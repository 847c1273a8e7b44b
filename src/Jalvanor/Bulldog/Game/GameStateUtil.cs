/*
 * Builds a JSON log of one card game. The root object holds the version and game type plus three
 * collections: game-data for timed event nodes, trick-list for each trick's winner, and
 * game-result for duration and each player's outcome. Callers add events through CreateNode or the
 * AddNode overloads, which stamp each node with the elapsed time kept by Update, and finish with
 * GameEnded; ToString serializes the whole root. Players are identified by user key when they have
 * a user and by id when they are AI, and may get both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using JalvaNor.Cobra.Core.Model;
using JalvaNor.Cobra.Game.Manager;
using JalvaNor.Cobra.Game.View;
using JalvaNor.Cobra.Game.View.Region;
using JalvaNor.Cobra.Game.View.RegionObject;

namespace JalvaNor.Bulldog.Game
{
	public class GameStateUtil
	{
		/// <summary>
		/// Root object; the constructor attaches the other three collections to it, so later
		/// methods write to those fields directly.
		/// </summary>
		protected JSONObject state;
		protected JSONObject gameData;
		protected JSONObject trickList;
		protected JSONObject gameResult;
		/// <summary>
		/// Seconds elapsed, built up from frame deltas by Update; it starts at zero when the log is
		/// created.
		/// </summary>
		protected float time;

		public GameStateUtil(string gameType, string version)
		{
			this.time = 0;
			this.state = new JSONObject();
			this.gameData = new JSONObject();
			this.trickList = new JSONObject();
			this.gameResult = new JSONObject();
			this.state.AddField("version", version);
			this.state.AddField("game-type", gameType);
			this.state.AddField("game-data", this.gameData);
			this.state.AddField("trick-list", this.trickList);
			this.state.AddField("game-result", this.gameResult);
		}

		public void Update()
		{
			// Each call adds the current frame's delta, so the clock advances only as calls are
			// made; AddNode and GameEnded call it before reading the time.
			this.time += Time.deltaTime;
		}

		public void GameStarted(CobraPlayer player)
		{
			this.AddNode("game-startup", null, "game-started", player);
		}

		/// <summary>
		/// Records the duration first, then one entry per dictionary key; for example, a human
		/// winner and an AI loser give two entries, each with its result plus user-key and/or ai.
		/// </summary>
		public void GameEnded(Dictionary<CobraPlayer, string> result)
		{
			this.Update();
			this.gameResult.AddField("duration", this.time);
			JSONObject resultObj = new JSONObject();
			foreach (CobraPlayer player in result.Keys)
			{
				JSONObject obj = new JSONObject();
				obj.AddField("result", result[player]);
				if (player.User != null)
				{
					obj.AddField("user-key", player.User.Key);
				}
				if (player.IsAI())
				{
					obj.AddField("ai", player.Id());
				}
				resultObj.Add(obj);
			}
			this.gameResult.AddField("result", resultObj);
		}

		public virtual void SetPlayerInfo(CardGameManager ccgManager, bool addCardList)
		{
			CobraRoom currentRoom = ccgManager.Room;
			JSONObject node = this.CreateNode("game-startup", null, "player-info", null);
			JSONObject playerList = new JSONObject();
			// The room is checked after the node is created but before anything is added to the
			// log, so a missing room leaves game-data unchanged.
			if (currentRoom == null)
			{
				throw new Exception("Should contain room");
			}
			int idExt = 0;
			foreach (CobraPlayer player in currentRoom.Players)
			{
				JSONObject playerInfo = new JSONObject();
				if (player.User != null)
				{
					playerInfo.AddField("user-key", player.User.Key);
				}
				if (player.IsAI())
				{
					playerInfo.AddField("ai", player.Id());
				}
				if (ccgManager.TeamList != null) {
					int teamId = ccgManager.GetTeamIndex(ccgManager.GetTeamByPlayer(player));
					playerInfo.AddField("team", teamId);
				}
				if (addCardList)
				{
					JSONObject cardList = new JSONObject();
					int myPlayerId = currentRoom.Players.IndexOf(GameManager.Singleton.Me);
					// Turns the room index into a position counted from the local player. With 4
					// players and the local player at index 2, the player at index 0 maps to
					// (0+4-2)%4 = 2, and the local player maps to 0.
					int playerId = (idExt + currentRoom.Players.Count - myPlayerId) % currentRoom.Players.Count;
					List<IRegion> regionList = ccgManager.GetRegionsByPlayerId(playerId);
					foreach (IRegion region in regionList)
					{
						foreach (IRegionObject regionObject in region.GetRegionObjectList())
						{
							cardList.Add(CreateCardNode(regionObject));
						}
					}
					playerInfo.AddField("card-list", cardList);
				}
				playerList.Add(playerInfo);
				idExt++;
			}
			node.AddField("player-list", playerList);
			this.AddNode(node);
		}

		public void PlayerReplaced(CobraPlayer newPlayer, CobraPlayer oldPlayer)
		{
			JSONObject node = this.CreateNode("event", null, "player-replaced", null);
			node.AddField("new-player", newPlayer.Id());
			// The old player must still have a user, whose key is recorded; the new player is
			// recorded by id.
			node.AddField("old-player", oldPlayer.User.Key);
			this.AddNode(node);
		}

		public JSONObject AddNode(string contextName, string contextValue, string action, CobraPlayer player)
		{
			return this.AddNode(contextName, contextValue, action, player, null);
		}

		public JSONObject AddNode(string contextName, string contextValue, string action, CobraPlayer player, params string[] extra)
		{
			JSONObject node = this.CreateNode(contextName, contextValue, action, player);
			if (extra != null)
			{
				// Extra holds alternating keys and values, so an odd count throws before the node
				// reaches the log.
				if (extra.Length % 2 != 0)
				{
					throw new Exception("Extra should be 'key-value' > so an odd number of items is not possible");
				}
				// Steps by two; for example, {"card","7","slot","2"} adds card=7 and slot=2.
				for (int i = 0; i < extra.Length; i++, i++)
				{
					node.AddField(extra[i], extra[i + 1]);
				}
			}
			this.AddNode(node);
			return node;
		}

		public void AddNode(JSONObject node)
		{
			// A node that already has a time keeps it; otherwise the clock is advanced and its
			// current value is stamped.
			if (!node.HasField("time"))
			{
				this.Update();
				node.AddField("time", this.time);
			}
			this.gameData.Add(node);
		}

		public void AddDataToNode(JSONObject node, Dictionary<string, object> extra)
		{
			// Only string, int and JSONObject values are accepted; any other type, such as a float
			// or bool, throws, and fields already added to the node stay there.
			foreach (KeyValuePair<string, object> entry in extra)
			{
				if (entry.Value is string)
				{
					node.AddField(entry.Key, (string)entry.Value);
				}
				else if (entry.Value is int)
				{
					node.AddField(entry.Key, (int)entry.Value);
				}
				else if (entry.Value is JSONObject)
				{
					node.AddField(entry.Key, (JSONObject)entry.Value);
				}
				else
				{
					throw new Exception("could not add " + entry.Key + " to this node.");
				}
			}
		}

		public int GetNumTricks()
		{
			// Counts every trick node, including ones added without a winner.
			if (this.trickList != null && this.trickList.list != null) {
				return this.trickList.list.Count;
			}
			return 0;
		}

		public JSONObject AddTrickNode(CobraPlayer winningPlayer)
		{
			JSONObject trickNode = new JSONObject();
			if (winningPlayer != null)
			{
				JSONObject winningPlayerNode = new JSONObject();
				if (winningPlayer.User != null)
				{
					winningPlayerNode.AddField("user-key", winningPlayer.User.Key);
				}
				if(winningPlayer.IsAI())
				{
					winningPlayerNode.AddField("ai", winningPlayer.Id());
				}
				// The index is the number of tricks recorded before this one, so the first trick
				// gets 0. A null winner adds an empty node that still counts toward later indexes.
				trickNode.AddField("trick", this.trickList.list == null ? 0 : this.trickList.list.Count);
				trickNode.AddField("winner", winningPlayerNode);
			}
			this.trickList.Add(trickNode);
			return trickNode;
		}

		public JSONObject CreateCardNode(IRegionObject card)
		{
			JSONObject node = new JSONObject();
			foreach (KeyValuePair<string, string> entry in card.GetData().Properties)
			{
				// Front and back entries are left out; every other card property is copied as a
				// string.
				if (entry.Key == "front" || entry.Key == "back")
				{
					continue;
				}
				node.AddField(entry.Key, entry.Value);
			}
			return node;
		}

		public JSONObject CreateNode(string contextName, string contextValue, string action, CobraPlayer player)
		{
			JSONObject node = new JSONObject();
			JSONObject context = new JSONObject();
			context.AddField("name", contextName);
			// The context value is written only when one is given, while the action is always
			// written.
			if (contextValue != null)
			{
				context.AddField("value", contextValue);
			}
			node.AddField("context", context);
			node.AddField("action", action);
			if (player != null)
			{
				if (player.User != null)
				{
					node.AddField("user-key", player.User.Key);
				}
				if (player.IsAI())
				{
					node.AddField("ai", player.Id());
				}
			}
			return node;
		}

		public override string ToString()
		{
			return this.state.ToString();
		}
	}
}
