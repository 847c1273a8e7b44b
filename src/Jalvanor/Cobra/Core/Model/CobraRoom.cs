/*
 * Tracks a game room: its id, player counts, owner, player list, the local player and its
 * variables. When online, variables come from the Multiplayer service by room id; when the room is
 * offline, they come from an in-memory CobraObject. Player changes such as adding an AI or
 * replacing a player are handed to that service. The constructor and Update both end with
 * UpdateMasterAndMe, so Me follows the current player list.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraRoom
	{
		private int id;
		private int numPlayers;
		private int numTotalPlayers;
		private CobraPlayer owner;
		private List<CobraPlayer> players;
		private Services services;
		private bool offline;
		private CobraPlayer master;
		private CobraPlayer previousMaster;
		private CobraPlayer me;
		/// <summary>
		/// Variables for offline rooms only, filled through SetOfflineRoomVariable since the
		/// service is not consulted offline.
		/// </summary>
		private CobraObject offlineRoomVars;
	
		public CobraRoom(int id, Services services, int numPlayers, int numTotalPlayers, List<CobraPlayer> players, CobraPlayer owner) : this(id, services, numPlayers, numTotalPlayers, players, owner, false)
		{
		}
		public CobraRoom(int id, Services services, int numPlayers, int numTotalPlayers, List<CobraPlayer> players, CobraPlayer owner, bool offline)
		{
			this.id = id;
			this.services = services;
			this.numPlayers = numPlayers;
			this.numTotalPlayers = numTotalPlayers;
			this.players = players;
			this.owner = owner;
			this.offline = offline;
			offlineRoomVars = new CobraObject();
			UpdateMasterAndMe();
		}
		
		public void SetOfflineRoomVariable(CobraObject data)
		{
			// Merges into the existing variables: each key in data overwrites a same-named entry,
			// and other entries are kept.
			foreach (string key in data.Keys)
			{
				offlineRoomVars.Put(data.Get(key));
			}
		}
	
		public void Update(int numPlayers, int numTotalPlayers, List<CobraPlayer> players, CobraPlayer owner)
		{
			this.numPlayers = numPlayers;
			this.numTotalPlayers = numTotalPlayers;
			this.players = players;
			this.owner = owner;
			UpdateMasterAndMe();
		}
	
		public void AddAIPlayer(string name)
		{
			AddAIPlayer(CobraPlayer.CreateAIPlayer(name));
		}
		
		public void AddAIPlayer(CobraPlayer player)
		{
			services.Multiplayer.AddAIPlayer(this, player);
		}
		
		public void ReplacePlayer(CobraPlayer oldPlayer, CobraPlayer newPlayer)
		{
			services.Multiplayer.ReplacePlayer(this, oldPlayer, newPlayer);
		}
	
		public string Name
		{
			get
			{
				return GetStringVariable("name");
			}
		}
		
		public int Id
		{
			get
			{
				return id;
			}
		}
	
		public int NumPlayers
		{
			get
			{
				return numPlayers;
			}
		}
	
		public int NumTotalPlayers
		{
			get
			{
				return numTotalPlayers;
			}
		}
		
		public CobraPlayer Master
		{
			get
			{
				return master;
			} 
			set
			{
				master = value;
			}
		}
		
		public CobraPlayer PreviousMaster
		{
			get
			{
				return previousMaster;
			} 
			set
			{
				previousMaster = value;
			}
		}
		
		public CobraPlayer Me
		{
			get
			{
				return me;
			}
		}
	
		public System.Object GetVariable(string key)
		{
			if (IsOffline)
			{
				// The offline lookup uses CobraObject.Get, so an unknown key throws
				// KeyNotFoundException; call ContainsVariable first.
				return offlineRoomVars.Get(key).Value;
			}
			return services.Multiplayer.GetRoomVariable(id, key);	
		}
		
		public int GetIntVariable(string key)
		{
			return (int)GetVariable(key);
		}
		public string GetStringVariable(string key)
		{
			return (string)GetVariable(key);
		}
		public double GetDoubleVariable(string key)
		{
			return (double)GetVariable(key);
		}
		public bool GetBoolVariable(string key)
		{
			return (bool)GetVariable(key);
		}
		public CobraObject GetCobraObjectVariable(string key)
		{
			return (CobraObject)GetVariable(key);
		}
		public CobraObject[] GetCobraObjectArrayVariable(string key)
		{
			return (CobraObject[])GetVariable(key);
		}
		
		public bool ContainsVariable(string key)
		{
			if (IsOffline)
			{
				return offlineRoomVars.ContainsKey(key);
			}
			return services.Multiplayer.ContainsRoomVariable(id, key);	
		}
	
		public CobraPlayer Owner
		{
			get
			{
				return owner;
			}
		}
	
		public List<CobraInvitee> Invitees
		{
			get
			{
				try
				{
					// Expects an "invitees" array whose entries each hold an "invitee" object and
					// a "status" string. Any failure along the way, such as a missing key or wrong
					// type, is logged and the getter returns null rather than a partial list.
					CobraObject[] a = GetCobraObjectArrayVariable("invitees");
					List<CobraInvitee> result = new List<CobraInvitee>();
					foreach (CobraObject o in a)
					{
						CobraBuddy invitee = CobraBuddy.FromCobraObject(o.GetObject("invitee"));
						string status = o.GetString("status");
						result.Add(new CobraInvitee(invitee, status));
					}
					return result;
				}
				catch (Exception e)
				{
					services.LogException(e);
				}
				return null;
			}
		}
	
		public List<CobraPlayer> Players
		{
			get
			{
				return players;
			}
		}
	
		public CobraPlayer GetPlayerById(int id)
		{
			// Linear scan of the current players; returns null when no id matches.
			foreach (CobraPlayer player in players)
			{
				if (player.Id() == id)
				{
					return player;
				}
			}
			return null;
		}
	
		public int NumRealPlayers
		{
			get
			{
				// Counts every player whose IsAI is false, so a single player counts as real; for
				// example, two humans and one AI give 2.
				int count = 0;
				foreach (CobraPlayer player in players)
				{
					if (!player.IsAI())
					{
						count++;
					}
				}
				return count;
			}
		}
	
		public bool IsOffline
		{
			get
			{
				return offline;
			}
		}
		
		public override string ToString()
		{
			return "[CobraRoom{Id=" + id + ", NumPlayers=" + numPlayers + ", NumTotalPlayers=" + numTotalPlayers + ", Owner=" + owner + "}]";
		}
	
		public void UpdateMasterAndMe()
		{
			// Sets me to the last player reporting IsMe; if none does, me keeps its earlier value,
			// which is null for a new room. Master and PreviousMaster are not touched here and
			// change only through their setters.
			foreach(CobraPlayer p in Players)
			{
				if(p.IsMe())
				{
					me = p;
				}
			}
		}
	}
	
}
