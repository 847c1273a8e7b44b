/*
 * Represents one participant in a game: the local single player, an AI, or a networked player.
 * Variables for AI and single players live in a local CobraObject, while a networked player's
 * variables are read from and written to the Multiplayer service. The isAI and isSinglePlayer
 * flags therefore decide the path of every Get/SetVariable call. ToCobraObject and FromCobraObject
 * turn a player into a CobraObject and back, and FromCobraObject recomputes isMe instead of
 * reading it.
 */
using UnityEngine;
using System;
using JalvaNor.Cobra.Core.Service;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraPlayer
	{
		private int id;
		private string name;
		private bool isMe;
		private bool isAI;
		private bool isSinglePlayer;
		private bool isPaused;
		private Services services;
		private CobraObject data;
		private CobraUser user;
		
		/// <summary>
		/// Shared counter for locally created players: each Create call takes the current value and
		/// then decrements it. Starting from -1, the first created player gets -1 and the next gets
		/// -2.
		/// </summary>
		public static int aiPlayerId = -1;

		public CobraPlayer()
		{
			data = new CobraObject();
		}
		public CobraPlayer(int id, string name, bool isMe, Services services) : this(id, name, isMe, false, false, services)
		{
		}
		public CobraPlayer(int id, string name, bool isMe, bool isAI, bool isSinglePlayer, Services services) : this()
		{
			this.id = id;
			this.name = name;
			this.isMe = isMe;
			this.isAI = isAI;
			this.isSinglePlayer = isSinglePlayer;
			this.isPaused = false;
			this.services = services;
		}
		public CobraPlayer(CobraObject data, Services services) : this()
		{
			FromCobraObject(data, services);
		}
		
		public CobraUser User
		{
			get
			{
				return user;
			}
		}

		public int Id()
		{
			return id;
		}
		public string Name()
		{
			return name;
		}
		public bool IsMe()
		{
			return isMe;
		}
		public bool IsAI()
		{
			return isAI;
		}
		public bool IsSinglePlayer()
		{
			return isSinglePlayer;
		}
		public bool IsPaused()
		{
			return isPaused;
		}
		
		public object GetVariable(string key)
		{
			// Local players read their own data and yield null for an unknown key; GetIntVariable,
			// GetDoubleVariable and GetBoolVariable then throw when unboxing that null.
			if (isAI || isSinglePlayer)
			{
				if (data.ContainsKey(key))
				{
					return data.Get(key).Value;
				}
				return null;
			}
			else
			{
				return services.Multiplayer.GetUserVariable(id, key);
			}
		}
		public void SetVariable(string key, System.Object value)
		{	
			if (key == "internal_cobra_command_link_user_to_player")
			{
				// This reserved key attaches a CobraUser to the player rather than storing a
				// variable; it is how CreateSinglePlayer links its user.
				user = (CobraUser)value;
				return;
			}
			
			// Only int, string, double and bool are accepted; anything else, including null or a
			// float, throws NotSupportedException.
			if (value is int || value is string || value is double || value is bool)
			{
				if (isAI || isSinglePlayer)
				{
					if (value is int)
					{
						data.Put(key, (int)value);
					}
					else if (value is string)
					{
						data.Put(key, (string)value);
					}
					else if (value is double)
					{
						data.Put(key, (double)value);
					}
					else if (value is bool)
					{
						data.Put(key, (bool)value);
					}
				}
				else
				{
					// Networked players send a one-entry CobraObject to the Multiplayer service
					// instead of keeping the value locally.
					CobraObject o = new CobraObject();
					if (value is int)
					{
						o.Put(key, (int)value);
					}
					else if (value is string)
					{
						o.Put(key, (string)value);
					}
					else if (value is double)
					{
						o.Put(key, (double)value);
					}
					else if (value is bool)
					{
						o.Put(key, (bool)value);
					}
					services.Multiplayer.SetUserVariables(o);
				}
			}
			else
			{
                throw new NotSupportedException("Unsupported type for key '" + key + "'");
			}
		}

		public int GetIntVariable(string key)
		{
			return (int)GetVariable(key);
		}
		public void SetIntVariable(string key, int value)
		{
			SetVariable(key, value);
		}

		public string GetStringVariable(string key)
		{
			return (string)GetVariable(key);
		}
		public void SetStringVariable(string key, string value)
		{
			SetVariable(key, value);
		}

		public double GetDoubleVariable(string key)
		{
			return (double)GetVariable(key);
		}
		public void SetDoubleVariable(string key, double value)
		{
			SetVariable(key, value);
		}

		public bool GetBoolVariable(string key)
		{
			return (bool)GetVariable(key);
		}
		public void SetBoolVariable(string key, bool value)
		{
			SetVariable(key, value);
		}
		
		public virtual CobraObject ToCobraObject()
		{
			CobraObject po = new CobraObject();
			po.Put("id", id);
			po.Put("name", name);
			po.Put("isMe", isMe);
			po.Put("isAI", isAI);
			po.Put("isSinglePlayer", isSinglePlayer);
			po.Put("data", data);
			po.Put("isPaused", isPaused);
			if (user != null)
			{
				po.Put("user", user.ToCobraObject());
			}
			return po;
		}
	
		public CobraBuddy ToCobraBuddy()
		{
			if (user != null)
			{
				return user.ToCobraBuddy();
			}
			return null;
		}
	
		public void FromCobraObject(CobraObject o, Services services)
		{
			// Reads id, name, isAI, isSinglePlayer and data with no presence check, so each must
			// be in o; isPaused and user are optional.
			this.id = o.GetInt("id");
			this.name = o.GetString("name");
			this.isAI = o.GetBool("isAI");
			this.isSinglePlayer = o.GetBool("isSinglePlayer");
			data = o.GetObject("data");
			
			// isMe should only be true for the acutal player, even in singleplayer
			if (isSinglePlayer)
			{
				isMe = true;
			} 
			else if (isAI)
			{
				isMe = false;
			}
			else
			{
				// Only this branch uses services, so it must be non-null when loading a networked
				// player.
				isMe = services.Multiplayer.IsMe(id);
			}
			
			if (o.ContainsKey("isPaused"))
			{
				isPaused = o.GetBool("isPaused");
			}
			
			if (o.ContainsKey("user"))
			{
				user = CobraUser.FromCobraObject(o.GetObject("user"));
			}
			
			this.services = services;
		}
	
		public static CobraPlayer CreateSinglePlayer(CobraUser user)
		{
			return CreateSinglePlayer(user, "single");
		}
		public static CobraPlayer CreateSinglePlayer(CobraUser user, string name)
		{
			// Passes null services, which works because AI and single players never reach the
			// Multiplayer service in GetVariable or SetVariable.
			CobraPlayer player = new CobraPlayer(aiPlayerId--, name, true, false, true, null);
			player.SetVariable("internal_cobra_command_link_user_to_player", user);
			return player;
		}
		
		public static CobraPlayer CreateAIPlayer(string name)
		{
			return new CobraPlayer(aiPlayerId--, name, false, true, false, null);
		}
		
		public override string ToString()
		{
			return "[CobraPlayer{Id=" + id + ", Name=" + name + ", IsMe=" + isMe + ", IsAI=" + isAI + ", isSinglePlayer=" + isSinglePlayer + "}]";
		}
	}
	
}
