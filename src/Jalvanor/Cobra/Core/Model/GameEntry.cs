/*
 * Describes one played game as a mutable record of keys, counts, optional state and participants,
 * built through setters and AddUser or restored from JSON. ToJSON writes the fields under short
 * names such as numplayers, and FromJSON reads those same names back, rebuilding each participant
 * with GameEntryUser.FromJSON. ParseKeyFromXml pulls only the gameentry-key value out of a server
 * reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class GameEntry
	{
		private string _key = string.Empty;
		private string _context = string.Empty;
		private string _game = string.Empty;
		private string _competition = string.Empty;
		private int _playerCount;
		private int _playmode;
		private int _playtime;
		/// <summary>
		/// This has no initializer, so it stays null until set, and ToJSON then leaves it out.
		/// </summary>
		private string _gameState;
		
		private List<GameEntryUser> _users = new List<GameEntryUser>();

			public GameEntry(){
		}
		
		public GameEntry(string key, string context, string game, string competition, 
		                 int playerCount, int playmode, int playtime, String gameState, List<GameEntryUser> userList)
		{
			_key = key;
			_context = context;
			_game = game;
			_competition = competition;
			_playerCount = playerCount;
			_playmode = playmode;
			_playtime = playtime;
			_gameState = gameState;
			// The caller's list is stored as it is rather than copied, so later AddUser calls also
			// change that list.
			_users = userList;
		}
		
		public string GetKey()
		{
			return _key;
		}
		
		public string GetContext()
		{
			return _context;
		}

		public void SetKey(string key)
		{
			_key = key;
		}

		public  void SetContext(string context)
		{
			_context = context;
		}

		public void SetGame(string game)
		{
			_game = game;
		}

		public void SetCompetition(string competition){
			_competition = competition;
		}

		public string GetCompetition(){
			return _competition;
		}

		public void SetPlayerCount(int playerCount)
		{
			_playerCount = playerCount;
		}
		
		public int GetPlayerCount()
		{
			return _playerCount;
		}
		
		public void SetPlaymode(int playmode)
		{
			_playmode = playmode;
		}

		public void SetPlaytime(int playtime)
		{
			_playtime = playtime;
		}

		public void AddUser(GameEntryUser user)
		{
			_users.Add(user);
		}

		public void SetGameState(string gameState){
			_gameState = gameState;
		}
		
		public string ToJSONString()
		{
			return ToJSON().ToString();
		}

		public JSONObject ToJSON()
		{
			JSONObject entry= new JSONObject();
			JSONObject users = new JSONObject();
			
			entry.AddField("key", _key);
			entry.AddField("context", _context);
			entry.AddField("game", _game);
			entry.AddField("competition", _competition);
			entry.AddField("numplayers", _playerCount);
			entry.AddField("playmode", _playmode);
			entry.AddField("playtime", _playtime);
			// A null or empty state is omitted, and FromJSON then restores it as null.
			if (_gameState != null && _gameState != string.Empty) {
				entry.AddField("gamestate", _gameState);
			}
			
			for (int i=0; i<_users.Count; i++)
			{
				// Users are written in list order, and FromJSON reads them back by index in the
				// same order.
				users.Add(_users[i].ToJSON());
			}	
			
			entry.AddField("users", users);
			return entry;
		}
		
		public static GameEntry FromJSON(JSONObject o)
		{
			List<GameEntryUser> users = new List<GameEntryUser>();
			JSONObject usersObj = o["users"];
			
			for (int i=0; i<usersObj.Count; i++)
			{
				users.Add(GameEntryUser.FromJSON(usersObj[i]));
			}
			
			string gameState = null;
			
			// Gamestate is the only optional field read here; every other field is read without a
			// presence check.
			if (o.HasField("gamestate")) {
				gameState = o["gamestate"].str;
			}

			// Numbers are read as floats and cast to int, which drops any fraction, so 4.0 becomes
			// 4 and 2.7 becomes 2.
			return new GameEntry(o["key"].str, o["context"].str, o["game"].str, o["competition"].str,
			                     (int) o["numplayers"].f, (int) o["playmode"].f, (int) o["playtime"].f, gameState, users);
		}


		public static string ParseKeyFromXml(XmlDocument xml){
			string key = string.Empty;
							
			// The document text is re-read with a forward-only reader. ReadToFollowing stops at
			// the first gameentry-key element at any depth, and if there is none the following
			// read throws.
			using (XmlReader reader = XmlReader.Create(new StringReader(xml.OuterXml)))
			{  
				reader.ReadToFollowing("gameentry-key");
				key = reader.ReadElementContentAsString();
			}
			
			return key;
			


		}
	}
}
