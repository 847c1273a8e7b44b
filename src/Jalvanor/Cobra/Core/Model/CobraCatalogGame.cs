/*
 * Describes one game in a catalog: its key, name, stored playtime and player range.
 * ParseListFromXMLElement receives a catalog element, locates its first game-list and parses each
 * game descendant with ParseFromXMLElement. After that the values are only read back through
 * properties.
 */
using System.Collections.Generic;
using System.Xml;

namespace JalvaNor.Cobra.Core.Model
{
	public class CobraCatalogGame
	{
		private string key;
		private string name;
		private int playtime;
		private int minPlayers;
		private int maxPlayers;
		
		public CobraCatalogGame(string key, string name, int playtime, int minPlayers, int maxPlayers) {
			this.key = key;
			this.name = name;
			this.playtime = playtime;
			this.minPlayers = minPlayers;
			this.maxPlayers = maxPlayers;
		}

		public static List<CobraCatalogGame> ParseListFromXMLElement(XmlElement  element) {
			List<CobraCatalogGame> gameList = new List<CobraCatalogGame>();
			// A catalog without a game-list element throws NullReferenceException here, because
			// the indexer returns null.
			XmlNodeList nodeList = ((XmlElement) element.GetElementsByTagName("game-list")[0]).GetElementsByTagName("game");
			foreach(XmlNode node in nodeList) {
				gameList.Add(ParseFromXMLElement((XmlElement) node));
			}
			return gameList;
		}

		public static CobraCatalogGame ParseFromXMLElement(XmlElement element) {
			string key = element.GetAttribute("key");
			string name = element.GetElementsByTagName("name")[0].InnerText;
			// playtime, min-players and max-players are required. An empty or non-numeric value
			// throws FormatException.
			int playtime = int.Parse(element.GetAttribute("playtime"));
			int minPlayers = int.Parse(element.GetAttribute("min-players"));
			int maxPlayers = int.Parse(element.GetAttribute("max-players"));
			return new CobraCatalogGame(key, name, playtime, minPlayers, maxPlayers);
		}
		
		public string Key {
			get {
				return key;
			}
		}

		public string Name {
			get {
				return name;
			}
		}

		public int PlaytimeInMinutes {
			get {
				// Integer division truncates, so a stored 95 gives 9 and a stored 5 gives 0.
				return playtime / 10;
			}
		}
		
		public int MinPlayers {
			get {
				return minPlayers;
			}
		}
		
		public int MaxPlayers {
			get {
				return maxPlayers;
			}
		}
		
		public override string ToString () {
			return "[Game{key=" + key + ", name=" + name + ", playtime=" + playtime + ", minPlayers=" + minPlayers + ", maxPlayers=" + maxPlayers + "}]";
		}
	}
}
